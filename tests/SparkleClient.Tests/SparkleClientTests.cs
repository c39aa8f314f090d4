/*
 * Drives the whole till in-process through Till. Each test writes an ini and starts MainInterface
 * on the shared UI thread against a StaticServer. It then calls in the way the page does, sending
 * bridgeToNative JavaScript over the Cef console on port 1337 with Till.Page and receiving the
 * JSON answer. What the program sends to its pages is read from the captured console output, and
 * files it writes are checked in the working folder. Modal dialogs are answered with
 * Dialogs.Answer. Tests run one after another, because parallel runs are switched off and all
 * tills share one UI thread and fixed ports.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using Xunit;

namespace SparkleClient.Tests
{
    public class SparkleClientTests
    {
        /// <summary>
        /// Output prefixes each call with the page address and ': ', so router-page calls contain
        /// this text.
        /// </summary>
        const string Router = "/SparkleClientRouter.php: ";

        [Fact]
        public void Start_without_server_asks_for_settings_which_are_saved_and_opened_again_from_the_page()
        {
            string server = null;
            Till till = Dialogs.Answer("Einstellungen", dialog =>
            {
                dialog.Controls.Find("server", true)[0].Text = server;
                ((Button)dialog.AcceptButton).PerformClick();
            }, () => { using (var probe = new StaticServer(".")) server = probe.Url.Substring(7); return new Till(""); });
            using (till)
            {
                // The browser address joins the ini's protokoll with the entered server, and the
                // ini is rewritten to hold that server.
                Assert.Equal("http://" + server + "/SparkleClientRouter.php", till.Window.browser.Address);
                Assert.Contains("server=" + server, File.ReadAllLines("SparkleClient.ini"));

                // openSettings from the page answers null, and the dialog saves the new receipt
                // printer name into the ini.
                Dialogs.Answer("Einstellungen", dialog =>
                {
                    dialog.Controls.Find("bondrucker", true)[0].Text = "Kasse1";
                    ((Button)dialog.AcceptButton).PerformClick();
                }, () => { Assert.Equal("null", Till.Page("bridgeToNative.openSettings()")); Till.WaitFor(() => File.ReadAllLines("SparkleClient.ini").Contains("bondrucker=Kasse1"), "saved"); });
            }
        }

        [Fact]
        public void The_customer_display_shows_on_the_second_screen_and_gets_the_page_calls()
        {
            using (var till = new Till("server=$SERVER\nshowKundenDisplay=True"))
            {
                // kundenDisplay is static and Till resets it to null before each start, so this is
                // the display of this till.
                KundenDisplay display = MainInterface.kundenDisplay;
                // The display must take the size of the first non-primary screen, so the test
                // needs a second screen.
                Assert.Equal(Screen.AllScreens.First(s => !s.Primary).Bounds.Size, display.Bounds.Size);
                Till.Page("bridgeToNative.updateKundenDisplay(\"{\\\"summe\\\":5}\")");
                Till.Page("bridgeToNative.updateKundenDisplayWithBetriebsart(\"{}\", \"Training\")");
                Till.Page("bridgeToNative.setKundenDisplayIdle()");
                Till.Page("bridgeToNative.callFunctionKundendisplay(\"zeige\", \"[1]\")");
                // Calls are matched against the display's own address. For example,
                // updateKundenDisplay with {"summe":5} must arrive there as
                // kundenDisplay.update('{"summe":5}','').
                string page = display.browser.Address + ": ";
                Assert.EndsWith("/sparkleKasse/kundenDisplay.php: ", page);
                Assert.Contains(page + "kundenDisplay.update('{\"summe\":5}','');", till.Output);
                Assert.Contains(page + "kundenDisplay.update('{}','Training');", till.Output);
                Assert.Contains(page + "kundenDisplay.setIdle();", till.Output);
                Assert.Contains(page + "zeige([1]);", till.Output);
            }
        }

        [Fact]
        public void The_network_reader_hands_each_code_ended_by_CR_to_the_page()
        {
            // The test listens on a free loopback port as the network reader, and the till
            // connects to it from the ini settings.
            var reader = new TcpListener(IPAddress.Loopback, 0);
            reader.Start();
            using (var till = new Till("server=$SERVER\nNetzwerkleserIP=127.0.0.1\nNetzwerkleserPort=" + ((IPEndPoint)reader.LocalEndpoint).Port))
            using (var scanner = reader.AcceptTcpClient())
            {
                // The codes arrive split across writes, "40" then "11\r", so the till must join
                // pieces up to CR: 4011 and 0815 are expected, and 40 or 08 alone are not.
                foreach (string part in new[] { "40", "11\r", "08", "15\r" })
                {
                    scanner.GetStream().Write(Encoding.ASCII.GetBytes(part), 0, part.Length);
                    Thread.Sleep(200);
                }
                // Once 0815 is seen, 4011 is asserted without waiting.
                Till.WaitFor(() => till.Output.Contains(Router + "handleCodeInput(\"0815\");"), till.Output);
                Assert.Contains(Router + "handleCodeInput(\"4011\");", till.Output);
            }
            reader.Stop();
        }

        [Fact]
        public void Receipts_from_the_page_and_from_port_11000_go_to_the_receipt_printer()
        {
            using (var till = new Till("server=$SERVER\nbondrucker=Bondrucker"))
            {
                // With bondrucker set, the page sees a local receipt printer; printBon takes the
                // receipt base64-encoded.
                Assert.Equal("true", Till.Page("bridgeToNative.hasLocalBondrucker()"));
                Assert.Equal("null", Till.Page("bridgeToNative.printBon(\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes("Bon 1\n")) + "\")"));
                // Port 11000 takes base64 text over a plain TCP connection that is closed right
                // after writing.
                using (var client = new TcpClient("127.0.0.1", 11000))
                {
                    byte[] data = Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.ASCII.GetBytes("Bon 2\n")));
                    client.GetStream().Write(data, 0, data.Length);
                }
                // Both receipts must end up in Bondrucker.prn in the working folder, in the order
                // they were sent.
                Till.WaitFor(() => File.Exists("Bondrucker.prn") && File.ReadAllText("Bondrucker.prn") == "Bon 1\nBon 2\n", "receipts");
            }
        }

        [Fact]
        public void Vouchers_and_PDFs_from_the_page_are_printed()
        {
            using (var till = new Till("server=$SERVER"))
            {
                // JsonConvert.ToString quotes the voucher JSON, so it reaches printGutschein as
                // one JavaScript string literal.
                string voucher = "{\"config\": {\"Page_Width\": 80, \"Paper_Width\": 90, \"Paper_Height\": 120, \"Font\": \"DejaVu Sans\", \"BoldFont\": \"DejaVu Sans\", \"Printer\": \"PDF\"}, "
                    + "\"blocks\": [{\"text\": \"Gutschein\", \"fontSize\": 12, \"x\": 1, \"y\": 1}]}";
                Assert.Contains("Gutschein", Assert.Single(Printer.Pages(() => Till.Page("bridgeToNative.printGutschein(" + Newtonsoft.Json.JsonConvert.ToString(voucher) + ")"))));

                // A one-page PDF from the font list is placed in the served www folder, and
                // printPDF with its relative url must produce exactly one print job.
                File.Copy(Assert.Single(Printer.Jobs(() => new FontListPage())), till.File("www/beleg.pdf"));
                Assert.Single(Printer.Jobs(() => Till.Page("bridgeToNative.printPDF(\"{\\\"url\\\": \\\"/beleg.pdf\\\"}\")")));
            }
        }

        /// <summary>Any one-page PDF will do: the font list page.</summary>
        class FontListPage { public FontListPage() { new SparkleGutscheinPrint3.FontList().print(); } }
        [Fact]
        public void The_member_photo_is_the_camera_picture_as_base64_JPEG_or_null_after_Abbrechen()
        {
            using (var till = new Till("server=$SERVER"))
            {
                // The environment variable named by Webcam.Camera.ImageVariable points at a 64 by
                // 48 PNG. The photo must come back as a JSON string holding a base64 JPEG of that
                // same size.
                using (var picture = new Bitmap(64, 48)) picture.Save(till.File("kamera.png"));
                Environment.SetEnvironmentVariable(Webcam.Camera.ImageVariable, till.File("kamera.png"));
                string photo = Dialogs.Answer("Mitgliedsfoto", dialog => dialog.Controls.OfType<Button>().First(b => b.Text == "Foto aufnehmen").PerformClick(),
                    () => Till.Page("bridgeToNative.takeMemberFoto()"));
                using (var jpeg = Image.FromStream(new MemoryStream(Convert.FromBase64String(Newtonsoft.Json.JsonConvert.DeserializeObject<string>(photo)))))
                {
                    Assert.Equal(new Size(64, 48), jpeg.Size);
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, jpeg.RawFormat);
                }
                // Cancelling the dialog makes takeMemberFoto answer null.
                Assert.Equal("null", Dialogs.Answer("Mitgliedsfoto", dialog => ((Button)dialog.CancelButton).PerformClick(),
                    () => Till.Page("bridgeToNative.takeMemberFoto()")));
            }
        }

        [Fact]
        public void Export_offline_opens_its_own_window_on_the_export_page()
        {
            using (var till = new Till("server=$SERVER"))
            {
                // The test waits until an ExportOffline form is open, checks its address, then
                // closes it through Invoke on its own thread.
                Till.Page("bridgeToNative.exportOffline()");
                Till.WaitFor(() => Application.OpenForms.OfType<ExportOffline>().Any(), "export window");
                ExportOffline export = Application.OpenForms.OfType<ExportOffline>().First();
                Assert.Equal(till.Server.Url + "/sparkleKasse/exportOffline.php", export.browser.Address);
                export.Invoke(new Action(export.Close));
            }
        }

        [Fact]
        public void Page_functions_paper_sensor_answers_and_console_errors_reach_their_places()
        {
            // paperNearEndComPort=/dev/null gives the sensor a device to open, and debugConsole
            // sends page console messages to the trace log.
            using (var till = new Till("server=$SERVER\ndebugConsole=True\npaperNearEndComPort=/dev/null"))
            {
                Assert.Equal("null", Till.Page("bridgeToNative.callFunction(\"artikel\", \"{\\\"nr\\\": 7}\")"));
                Assert.Equal("null", Till.Page("bridgeToNative.getPaperNearEndSensorData()"));
                // The bytes 0x01 and 'p' (0x70) reach the router page as the hex text "0170",
                // base64-encoded inside the PaperNearEndCallback call.
                Assert.Equal("null", Till.Page("bridgeToNative.paperNearEndCallback(\"\\u0001p\")"));
                Assert.Equal("null", Till.Page("console.error(\"kaputt\")"));
                Assert.Contains(Router + "artikel({\"nr\": 7});", till.Output);
                Assert.Contains(Router + "PaperNearEndCallback('" + Convert.ToBase64String(Encoding.UTF8.GetBytes("0170")) + "');", till.Output);

                // The first TextWriterTraceListener's writer is flushed and its file is read with
                // FileShare.ReadWrite, because the log stays open for writing.
                var log = (StreamWriter)Trace.Listeners.OfType<TextWriterTraceListener>().First().Writer;
                log.Flush();
                string logged = new StreamReader(new FileStream(((FileStream)log.BaseStream).Name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd();
                Assert.Contains("Javascript-Meldung " + till.Window.browser.Address + "(1): kaputt", logged);
            }
        }

        [Fact]
        public void A_crashed_page_is_reported_and_reloaded()
        {
            using (var till = new Till("server=$SERVER"))
            {
                string reported = null;
                var browser = till.Window.browser;
                Dialogs.Answer("", box => reported = Dialogs.Message(box), () =>
                {
                    // The crash is triggered by calling the browser's request handler directly;
                    // the message box that follows has an empty title, and its text is read
                    // through Dialogs.Message.
                    browser.RequestHandler.OnRenderProcessTerminated(browser, browser.GetBrowser(), CefTerminationStatus.ProcessCrashed);
                    Till.WaitFor(() => reported != null, "message");
                });
                Assert.Equal("Die Kasse wurde unerwartet beendet und wird neu geladen.", reported);
                // After the reload, the browser is back on the router page of this till's server.
                Assert.Equal(till.Server.Url + "/SparkleClientRouter.php", browser.Address);
            }
        }
    }
}
