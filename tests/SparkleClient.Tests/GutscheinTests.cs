/*
 * Prints vouchers through PrintGutschein in a temporary working folder for each test, and reads
 * back, through Printer.Pages, the text of the pages the PDF print queue produced. Voucher builds
 * the JSON the printer class takes: a config with page and paper sizes, fonts and printer name,
 * plus a list of blocks. Print escapes and unescapes that JSON once before passing it in. The
 * tests cover a voucher using many block options, a font file fetched from a served folder, a
 * relative font name that is refused, and a font family that is not installed.
 */
using System;
using System.Drawing;
using System.IO;
using Newtonsoft.Json;
using SparkleGutscheinPrint3;
using Xunit;

namespace SparkleClient.Tests
{
    public class GutscheinTests : InFolder
    {
        static string Voucher(string font, string boldFont, params object[] blocks) => JsonConvert.SerializeObject(new
        {
            config = new { X_offset = 0, Y_offset = 0, Page_Width = 80, Paper_Width = 90, Paper_Height = 120, Font = font, BoldFont = boldFont,
                           Printer = Printer.Name, PaperSizePreset = "", Print_EinloeseKaestchen = true, drawFrame = true },
            blocks,
        });

        static object Text(string text) => new { type = "text", text, fontSize = 12, x = 1, y = 1 };

        /// <summary>
        /// EscapeDataString followed by UnescapeDataString gives back the same text, so the
        /// constructor receives the JSON as written.
        /// </summary>
        static string[] Print(string voucher) => Printer.Pages(() => new PrintGutschein(Uri.UnescapeDataString(Uri.EscapeDataString(voucher))));

        [Fact]
        public void A_voucher_prints_one_page_with_its_blocks_and_deletes_the_image()
        {
            // A 20 by 10 bitmap is saved as the image block's file; after printing, that file must
            // be gone.
            string image = File("logo.png");
            using (var bitmap = new Bitmap(20, 10)) bitmap.Save(image);
            // In one voucher the blocks use bold, autoY with margins and maxLines, maxBottomY with
            // a large font, a plain and a rotated barcode, an image and einloesekaestchen.
            var pages = Print(Voucher("DejaVu Sans", "DejaVu Sans",
                Text("Gutschein"),
                new { type = "text", text = "Fett", fontSize = 10, x = 1, y = 20, bold = true },
                new { type = "text", text = "Darunter", autoY = true, marginTop = 2, marginBottom = 1, maxLines = 1, x = 1, y = 0 },
                new { type = "text", text = "Schrumpft", maxBottomY = 60, fontSize = 40, x = 1, y = 50 },
                new { type = "barcode", text = "4711", x = 5, y = 70 },
                new { type = "barcode", text = "0815", x = 50, y = 70, width = 30, rotate = true },
                new { type = "image", text = image, x = 5, y = 100, width = 20 },
                new { type = "einloesekaestchen", text = "3", fontSize = 10, x = 5, y = 110 }));
            Assert.Single(pages);
            Assert.Contains("Gutschein", pages[0]);
            Assert.False(System.IO.File.Exists(image));
        }

        [Fact]
        public void A_font_file_is_downloaded_from_the_server_and_a_name_leaving_the_folder_is_refused()
        {
            string www = Directory.CreateDirectory(File("www/SparkleClientInstaller")).FullName;
            // The system DejaVu font, copied under a new name, is what the server offers; the ini
            // points the client at the served URL, and the downloaded file must appear in the
            // working folder.
            System.IO.File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", Path.Combine(www, "Hausschrift.ttf"));
            using (var server = new StaticServer(File("www")))
            {
                System.IO.File.WriteAllText("SparkleClient.ini", "protokoll=\nserver=" + server.Url);
                var pages = Print(Voucher("Hausschrift.ttf", "Hausschrift.ttf", Text("Geladen")));
                Assert.True(System.IO.File.Exists("Hausschrift.ttf"));
                Assert.Single(pages); // libgdiplus draws no text in a private font on a printer page

                string refused = null;
                // Dialogs.Answer handles every visible form with an empty title, and refused ??
                // keeps only the first message text it reads.
                Dialogs.Answer("", form => { refused = refused ?? Dialogs.Message(form); },
                    () => Print(Voucher("../Fremd.ttf", "DejaVu Sans", Text("Nie"))));
                Assert.Contains("Ungültiger Dateiname: ../Fremd.ttf", refused);
                // Checks that nothing named Fremd.ttf was written one level above the working
                // folder.
                Assert.False(System.IO.File.Exists(Path.Combine(Folder, "../Fremd.ttf")));
            }
        }

        [Fact]
        public void An_uninstalled_font_family_prints_the_font_list_instead()
        {
            // A font family that is not installed makes the printer print the font list in place
            // of the voucher, so the single page names installed fonts and lacks the voucher text.
            var pages = Print(Voucher("Gibtsnicht Sans", "DejaVu Sans", Text("Nie gedruckt")));
            Assert.Contains("verwendet werden", Assert.Single(pages));
            Assert.Contains("DejaVu Sans", pages[0]);
            Assert.DoesNotContain("Nie gedruckt", pages[0]);
        }
    }
}
