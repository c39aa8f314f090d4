/*
 * Connects the web page in the Chromium browser with local devices and dialogs. The constructor
 * starts the barcode readers and the paper sensor that the config names, and registers this object
 * as bridgeToNative so page script can call its public methods asynchronously. Data also flows the
 * other way: readers and the sensor push their input into the page by running script functions
 * such as handleCodeInput and PaperNearEndCallback in the main frame. An optional customer display
 * shares the same bridge and gets receipt updates through it.
 */
using System;
using System.Linq;
using System.Text;
using Comleser;
using CefSharp;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Newtonsoft.Json;
using System.Drawing.Imaging;

namespace SparkleClient
{
    class JSBridge
    {
        private CefSharp.WinForms.ChromiumWebBrowser browser;
        private SparkleClientConfig config;
        /// <summary>
        /// May be null, and every customer-display method returns silently in that case.
        /// </summary>
        private KundenDisplay kundenDisplay;
        public Connector paperNearEndComPort;

        public JSBridge(CefSharp.WinForms.ChromiumWebBrowser browser, SparkleClientConfig config, KundenDisplay kundenDisplay)
        {
            this.browser = browser;
            this.config = config;
            this.kundenDisplay = kundenDisplay;
            // Each reader starts only when its settings are non-empty. The TSS and serial readers
            // pass each code straight to handleCodeInput, while the network reader goes through
            // prepareHandleCodeInput so its data can be split into codes.
            if (!String.IsNullOrEmpty(config.TSSComPort)) // läuft im Hintergrund, funkt also nicht auch mit kundendisplay, ist unabhängig davon
            {
                TSSRead.TSS tss = new TSSRead.TSS();
                tss.setPort(config.TSSComPort);
                tss.setCallback(new Action<string>(handleCodeInput));
                tss.setLogCallback(new Action<string>(Logger.info));
                tss.start();
            }
            if (!String.IsNullOrEmpty(config.NetzwerkleserPort) && !String.IsNullOrEmpty(config.NetzwerkleserIP))  // läuft im Hintergrund, funkt also nicht auch mit kundendisplay, ist unabhängig davon
            {
                Netzwerkleser.Leser leser = new Netzwerkleser.Leser();
                leser.setConnection(config.NetzwerkleserIP, Convert.ToInt32(config.NetzwerkleserPort));
                leser.registerOnDataCallback(new Action<string>(prepareHandleCodeInput));
                leser.start();
            }
            if (!String.IsNullOrEmpty(config.ComPort) && !String.IsNullOrEmpty(config.ComBaud)) // Muss im mainframe und im kundendisplay sein
            {
                // If opening or configuring the serial scanner fails, for example because ComBaud
                // is not a number, the error is logged and construction continues.
                try
                {
                    Connector serialConnection = new Connector();
                    serialConnection.setPort(config.ComPort);
                    serialConnection.setBaud(Convert.ToInt32(config.ComBaud));
                    serialConnection.registerOnDataCallback(new Action<string>(handleCodeInput));
                    serialConnection.registerOnLogCallback(new Action<string>(Logger.error));
                    serialConnection.start();
                }
                catch (Exception ex)
                {
                    Logger.error("Scanner: " + ex.Message);
                }
            }

            if (config.paperNearEndComPort != "")
            {
                try
                {
                    // The sensor connector is kept in a field so getPaperNearEndSensorData can
                    // write to it later, and its replies go to paperNearEndCallback.
                    paperNearEndComPort = new Connector();
                    paperNearEndComPort.setPort(config.paperNearEndComPort);
                    paperNearEndComPort.registerOnDataCallback(new Action<string>(paperNearEndCallback));
                    paperNearEndComPort.registerOnLogCallback(new Action<string>(Logger.error));
                    paperNearEndComPort.start();
                }
                catch (Exception ex)
                {
                    Logger.error("Papiersensor: " + ex.Message);
                }
            }
            browser.JavascriptObjectRepository.Register("bridgeToNative", this, isAsync: true, options: BindingOptions.DefaultBinder);
            if (kundenDisplay != null)
            {
                // The bridge is registered on the customer display only while that browser is not
                // yet initialized, so one instance serves both pages.
                if (!kundenDisplay.browser.IsBrowserInitialized)
                {
                    this.kundenDisplay.browser.JavascriptObjectRepository.Register("bridgeToNative", this, isAsync: true, options: BindingOptions.DefaultBinder);
                }
            }
        }

        public bool hasLocalBondrucker()
        {
            // A non-empty printer name in config means receipts can be printed locally.
            return config.bondrucker != "";
        }

        public void printBon(string rawPrintData)
        {
            // The page sends raw printer data as Base64, and the decoded bytes go unchanged to the
            // named printer.
            byte[] bytes = Convert.FromBase64String(rawPrintData);
            PrintDirect.Print(config.bondrucker, bytes, "Bon");
        }

        public void handleCodeInput(string code)
        {
            // SerializeObject turns the code into a quoted script string literal with any quotes
            // inside it escaped, so the code reaches handleCodeInput as one string argument.
            browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(String.Format("handleCodeInput({0});", JsonConvert.SerializeObject(code)));
        }

        /// <summary>
        /// Holds network-reader data received since the last carriage return, because a code can
        /// arrive split across several chunks.
        /// </summary>
        private string tempCodeInput = "";
        public void prepareHandleCodeInput(string code)
        {
            tempCodeInput += code;
            // each code ends at a carriage return; a line feed around it belongs to no code
            while (tempCodeInput.Contains("\r"))
            {
                int end = tempCodeInput.IndexOf("\r");
                // With chunks "AB\r\nC" and then "D\r", the first call sends AB and keeps "\nC".
                // The second call sends "\nCD", which Trim('\n') reduces to CD, and leaves the
                // buffer empty.
                browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(String.Format("handleCodeInput({0});", JsonConvert.SerializeObject(tempCodeInput.Substring(0, end).Trim('\n'))));
                tempCodeInput = tempCodeInput.Substring(end + 1);
            }
        }

        public void callFunction(string func, string jsonArg)
        {
            // func and jsonArg are inserted verbatim, so jsonArg must already be a valid script
            // expression, such as JSON.
            browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(String.Format("{0}({1});", func, jsonArg));
        }

        public string takeMemberFoto()
        {
            CaptureMemberFoto form = new CaptureMemberFoto();
            // ShowDialog blocks this call until the dialog closes. The method then returns the
            // snapshot as Base64 JPEG, or null if the dialog ended with anything other than OK.
            DialogResult result = form.ShowDialog(); // open in the same thread as whole program. Like this user cannot acces the rest.
            form.Activate();
            form.BringToFront();
            string returnfotostring = null;
            if (result == DialogResult.OK)
            {
                Bitmap foto = form.snapshot;
                MemoryStream ms = new MemoryStream();
                foto.Save(ms, ImageFormat.Jpeg);
                byte[] byteArray = ms.ToArray();
                returnfotostring = Convert.ToBase64String(byteArray);
            }
            form.Dispose();
            return returnfotostring;
        }

        public void openSettings()
        {
            new System.Threading.Thread(() => // Open Settings, eigener Thread, damit das Kassensystem nebenher weiterlaufen kann.
            {
                // Invoke creates the dialog on the active form's UI thread, and the new thread
                // waits there until the dialog closes.
                if (Form.ActiveForm.InvokeRequired)
                Form.ActiveForm.Invoke(new Action(() =>
                    {
                        SettingsDialog form = new SettingsDialog();
                        form.ShowDialog();
                    }));
            }).Start();
        }

        public void printGutschein(string JSONGutscheinConfig)
        {
            new SparkleGutscheinPrint3.PrintGutschein(JSONGutscheinConfig);
        }

        public void updateKundenDisplayWithBetriebsart(string JSONBoninfo, string betriebsart)
        {
            if (kundenDisplay == null) return;
            kundenDisplay.updateDisplay(JSONBoninfo, betriebsart);
        }

        public void updateKundenDisplay(string JSONBoninfo)
        {
            if (kundenDisplay == null) return;
            kundenDisplay.updateDisplay(JSONBoninfo, "");
        }

        public void setKundenDisplayIdle()
        {
            if (kundenDisplay == null) return;
            kundenDisplay.setIdle();
        }

        public void callFunctionKundendisplay(string func, string jsonArg)
        {
            if (kundenDisplay == null) return;
            // Works like callFunction, but runs the script in the customer display's browser.
            kundenDisplay.browser.ExecuteScriptAsync(String.Format("{0}({1});", func, jsonArg));
        }

        public void exportOffline()
        {
            new System.Threading.Thread(() => // Open Export offline, eigener Thread, damit das Kassensystem nebenher weiterlaufen kann.
            {
                if (Form.ActiveForm.InvokeRequired)
                Form.ActiveForm.Invoke(new Action(() =>
                    {
                        ExportOffline form = new ExportOffline();
                        // Show is not modal, so the export window stays open beside the main
                        // window.
                        form.Show();
                    }));
            }).Start();
        }

        public void getPaperNearEndSensorData()
        {
            if (paperNearEndComPort == null) return;
            // Sends an empty write to the sensor port, and any data the port returns arrives in
            // paperNearEndCallback.
            paperNearEndComPort.write("");
        }

        public void paperNearEndCallback(string str)
        {
            if (str.Length <= 0) return;

            // Umwandeln von ASCII in bytes. Dann umwandeln von bytes in HEX. Dann umwandeln in Base64 => Wegen Einfachheit beim decodieren im JS
            byte[] bytes = Encoding.ASCII.GetBytes(str);

            string ret = String.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                ret += Convert.ToString(bytes[i], 16).PadLeft(2, '0');
            }

            // For example, a reply "A" gives byte 0x41 and hex "41", so the page receives
            // PaperNearEndCallback('NDE='). Characters outside ASCII become 0x3F.
            browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(String.Format("PaperNearEndCallback('{0}');", Convert.ToBase64String(Encoding.UTF8.GetBytes(ret))));
        }
        
        public void printPDF(string JSONPDFInfo)
        {
            PDFPrint.Config config = JsonConvert.DeserializeObject<PDFPrint.Config>(JSONPDFInfo);

            // The local config shadows the field, so this.config supplies protokoll and server,
            // while the JSON supplies url. The three are joined with nothing in between.
            string uri = this.config.protokoll + this.config.server + config.url;
            // The PDF is downloaded to a new temporary file, printed from there and then deleted.
            string path = Path.GetTempFileName();
            using (System.Net.WebClient Client = new System.Net.WebClient())
                Client.DownloadFile(uri, path);
            PDFPrint.Print.FromFile(path, config, 1);
            File.Delete(path);
        }
    }
}
