/*
 * Holds the print settings read from the JSON "config" object: offsets, paper and page size,
 * printer, paper preset name, font names and flags. loadFonts turns Font and BoldFont into
 * FontFamily objects when they name .otf or .ttf files. It looks for these files in the working
 * directory, and a missing file is first downloaded from the server into that directory. Family
 * fields stay null when a name is not a font file or the file cannot be obtained.
 * PrintBlock.makeFont then uses the plain name as an installed family name instead.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using SparkleClient;

namespace SparkleGutscheinPrint3
{
    class Config
    {
        public float X_offset;
        public float Y_offset;
        public float Page_Width;
        public float Paper_Width;
        public float Paper_Height;
        public string Font;
        public string BoldFont;
        public string Printer;
        public string PaperSizePreset;
        public bool Print_EinloeseKaestchen;
        public bool drawFrame;

        public FontFamily regularFontFamily;
        public FontFamily boldFontFamily;

        /// <summary>
        /// Font and BoldFont must be non-null, since IndexOf is called on them directly. A name
        /// like "Roboto.ttf" is loaded from disk, while a name like "Arial" leaves its family field
        /// untouched.
        /// </summary>
        public void loadFonts()
        {
            PrivateFontCollection customRegularFont = new PrivateFontCollection();
            if (Font.IndexOf(".otf") != -1 || Font.IndexOf(".ttf") != -1)
            {
                string customRegularFontPath = Path.Combine(Directory.GetCurrentDirectory(), Font);

                if (File.Exists(customRegularFontPath))
                {
                    customRegularFont.AddFontFile(customRegularFontPath);
                    // The collection holds only this one file, so its first family is the font
                    // just added.
                    regularFontFamily = customRegularFont.Families[0];
                }
                else
                {
                    // After a successful download the whole method starts again, so the file now
                    // takes the File.Exists branch. The return skips the bold section, because the
                    // restarted call already handled it.
                    if (downloadFont(Font)) {
                        loadFonts();
                        return;
                    }
                }
            }

            PrivateFontCollection customBoldFont = new PrivateFontCollection();
            if (BoldFont.IndexOf(".otf") != -1 || BoldFont.IndexOf(".ttf") != -1)
            {
                string customBoldFontPath = Path.Combine(Directory.GetCurrentDirectory(), BoldFont);

                if (File.Exists(customBoldFontPath))
                {
                    customBoldFont.AddFontFile(customBoldFontPath);
                    boldFontFamily = customBoldFont.Families[0];
                }
                else
                {
                    if (downloadFont(BoldFont))
                    {
                        // The restarted call also reloads the regular font, building a new
                        // collection for it.
                        loadFonts();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the URL as protokoll + server + "/SparkleClientInstaller/" + filename and saves
        /// the file under the same name in the working directory. It returns false, after showing a
        /// message box, when the name is rejected or the download throws.
        /// </summary>
        private bool downloadFont(string filename) {
            SparkleClientConfig sparkleClientConfig = new SparkleClientConfig();
            using WebClient webClient = new WebClient();
            string uri = sparkleClientConfig.protokoll + sparkleClientConfig.server + "/SparkleClientInstaller/" + filename;
            string baseDirectory = Directory.GetCurrentDirectory();
            string filePath = Path.Combine(baseDirectory, filename);
            // A name such as "..\x.ttf" resolves outside the working directory and is refused
            // before any request is made.
            if (!isInsideDirectory(filePath, baseDirectory)) {
                MessageBox.Show("Ungültiger Dateiname: " + filename);
                return false;
            }
            try {
                webClient.DownloadFile(uri, filePath);
                return true;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + " " + uri);
            }
            return false;
        }

        /// <summary>
        /// Adding a trailing separator to the base stops a sibling folder like "C:\app2" from
        /// matching the base "C:\app". The comparison ignores case.
        /// </summary>
        private static bool isInsideDirectory(string path, string baseDirectory) {
            string fullBase = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
