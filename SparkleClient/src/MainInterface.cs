/*
 * Builds the main till window and places it on the configured main screen, falling back to the
 * primary screen and saving a default when none is configured. When a second screen exists and the
 * customer display is enabled, it creates the KundenDisplay form there, using the same fallback
 * rule. With no server configured it opens the settings dialog first. Otherwise it loads the
 * server page, starts the optional receipt server and runs the external updater in check mode. A
 * positive check sets updateRequested, which FormClosed reads to restart the updater in update
 * mode.
 */
using CefSharp;
using CefSharp.WinForms;
using Comleser;
using Netzwerkleser;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace SparkleClient
{
    public partial class MainInterface : Form
    {
        public ChromiumWebBrowser browser;
        private bool updateRequested = false;
        private ProcessStartInfo updateStartInfo;

        /// <summary>
        /// Static so the same instance can be handed to JSBridge; it stays null when no customer
        /// display is created.
        /// </summary>
        public static KundenDisplay kundenDisplay;
        public static SparkleClientConfig config;
        public BondruckServer bdruckServer;
        public Leser netzwerkleser;
        public Connector comleser;
        public Screen hauptDisplay;
        public Splash splash;

        public MainInterface(string[] args)
        {
            InitializeComponent();
            splash = new Splash();
            splash.Owner = this;
            splash.Show();

            config = new SparkleClientConfig();

            bool forceNonfullscreen = false;
            foreach (string s in args) {
                // Only an exact match counts, so "-NoFullscreen" or "/nofullscreen" are ignored.
                if (s == "-nofullscreen") forceNonfullscreen = true;
            }

            // Im Nicht-Vollbild-Modus muss der Rahmen sichtbar bleiben, damit das Fenster nicht auf dem unsichtbaren Rahmen der installierten Bildschirme landet
            if (!forceNonfullscreen && !config.noFullscreen)
            {
                 this.FormBorderStyle = FormBorderStyle.None;
            }

            if (config.debugConsole)
            {
                DebugConsole.FreeConsole();
                DebugConsole.AllocConsole();
            }

            // Hautpbildschirm finden und setzen
            if (!(config.hauptdisplay.Length > 0))
            {
                // Single assumes exactly one primary screen; the chosen name is saved so later
                // starts reuse it.
                hauptDisplay = Screen.AllScreens.Where(s => s.Primary).Single();
                config.hauptdisplay = hauptDisplay.DeviceName;
                config.Save();
            }

            try
            {
                // Single throws when the saved device is no longer attached, and the catch then
                // falls back to the primary screen without changing the saved name.
                hauptDisplay = Screen.AllScreens.Where(s => s.DeviceName == config.hauptdisplay).Single();
            }
            catch (Exception)
            {
                hauptDisplay = Screen.AllScreens.Where(s => s.Primary).Single();
            }
            this.Bounds = hauptDisplay.Bounds;

            // Kundendisplay
            if (config.showKundenDisplay && Screen.AllScreens.Length > 1)
            {
                Screen kundendisplay;
                if (!(config.kundendisplay.Length > 0))
                {
                    // First cannot fail here because the enclosing check guarantees at least two
                    // screens, so one of them is non-primary.
                    kundendisplay = Screen.AllScreens.Where(s => !s.Primary).First();
                    config.kundendisplay = kundendisplay.DeviceName;
                    config.Save();
                }

                try
                {
                    kundendisplay = Screen.AllScreens.Where(s => s.DeviceName == config.kundendisplay).Single();
                }
                catch (Exception)
                {
                    kundendisplay = Screen.AllScreens.Where(s => !s.Primary).First();
                }

                kundenDisplay = new KundenDisplay(config);
                // Only the command-line switch keeps the customer display's border;
                // config.noFullscreen does not affect it.
                if (!forceNonfullscreen)
                {
                    kundenDisplay.FormBorderStyle = FormBorderStyle.None;
                }
                kundenDisplay.Bounds = kundendisplay.Bounds; // <-- -> Setzt die größe unabhängig von der Primary Display Einstellungen
                kundenDisplay.Location = kundendisplay.WorkingArea.Location;

                // Different scaling on the two screens only produces a warning; start-up
                // continues.
                int hauptDpi = DpiUtils.GetPerMonitorDpiForControl(this);
                int kundenDpi = DpiUtils.GetPerMonitorDpiForControl(kundenDisplay);
                if (hauptDpi != kundenDpi)
                {
                    MessageBox.Show(this,"Bitte Skalierung von Kundendisplay und Haupt-Bildschirm angleichen");
                }
            }

            // On the settings path the browser starts only if the dialog returns OK, and
            // checkForUpdate is not called at all.
            if (config.server == "")
            {
                showSettingsDialog();
            }
            else { 
                startBrowser();
                checkForUpdate();
            }
        }

        private void showSettingsDialog() {
            SettingsDialog sd = new SettingsDialog();
            DialogResult result = sd.ShowDialog();
            switch (result) {
                case DialogResult.OK:
                    startBrowser();
                    break;
            }
        }

        private void browserLoaded(object sender, FrameLoadEndEventArgs e) {
        }

        private void startBrowser() {
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            string path = config.protokoll + config.server + "/SparkleClientRouter.php";

            browser = new ChromiumWebBrowser(path);
            browser.MenuHandler = new CustomMenuHandler();
            // The handler acts only when the event arrives off the UI thread; it marshals onto the
            // UI thread and, once initialized, brings the window forward and gives the browser
            // keyboard focus.
            browser.IsBrowserInitializedChanged += (sender, e) =>
            {
                if (browser.InvokeRequired)
                {
                    browser.Invoke(new MethodInvoker(() =>
                    {
                        if (browser.IsBrowserInitialized)
                        {
                            this.BringToFront();                            
                            this.Activate();
                            browser.GetBrowserHost().SetFocus(true);
                        }
                    }));
                }
            };
            browser.FocusHandler = new SparkleClient.FocusHandler();
            browser.ConsoleMessage += (sender, args) =>
            {
                if (args.Level == LogSeverity.Error)
                {
                    Logger.info(String.Format("Javascript-Meldung {0}({1}): {2}", args.Source, args.Line, args.Message));
                }
            };
            
            // Set Default Font-Size (default: 16)
            BrowserSettings browserSettings = new BrowserSettings();
            System.Diagnostics.Debug.WriteLine("Default Font-Size: " + browserSettings.DefaultFontSize);
            browserSettings.DefaultFontSize = 16;
            browser.BrowserSettings = browserSettings;
            browser.RequestHandler = new SparkleRequestHandler(this);
            browser.LoadHandler = new CEFLoadHandler(this);
            
            
            this.Controls.Add(browser);
            browser.Dock = DockStyle.Fill;
            browser.FrameLoadEnd += browserLoaded;
            
            // kundenDisplay may be null here when no customer display was created.
            JSBridge jsb = new JSBridge(browser, config, kundenDisplay);

            // The local receipt server starts only when a receipt printer is configured. If it
            // fails to start, the error is logged, bdruckServer stays null and the till runs
            // without it. Closing the form tolerates that null.
            if (config.bondrucker != "")
            {
                try
                {
                    // jsb.printBon is passed as the callback for receipts the server receives.
                    bdruckServer = new BondruckServer(new Action<string>(jsb.printBon), 11000);
                }
                catch (Exception ex)
                {
                    Logger.error("Bondruck: " + ex.Message);
                }
            }

            //Kundendisplay
            
            if (kundenDisplay != null) {
                // The customer display is shown only after the main browser exists, and only if
                // the constructor created it.
                kundenDisplay.Show();
            }
            
        }

        /// <summary>
        /// Runs the updater hidden with the server base URL and "check", and reads only the first
        /// line of its output, because the loop always breaks after one pass. int.TryParse leaves 0
        /// when parsing fails, so any output other than "1" means no update.
        /// </summary>
        public void checkForUpdate() {
            updateStartInfo = new ProcessStartInfo
            {
                FileName = "SparkleClientUpdater.exe",
                Arguments = String.Format("{0} {1}", config.protokoll + config.server, " check "),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            try {
                using (Process process = Process.Start(updateStartInfo)) {
                    while (!process.StandardOutput.EndOfStream) {
                        string s = process.StandardOutput.ReadLine();
                        int result;
                        int.TryParse(s, out result);
                        if (result == 1) {
                            // The 2000 ms wait runs on a worker thread. The continuation is
                            // scheduled on the UI context captured here, so updateAvailable
                            // normally runs on the UI thread.
                            Task.Factory.StartNew(() => System.Threading.Thread.Sleep(2000)).ContinueWith((t) =>
                            {
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new Action(() => {
                                        updateAvailable();
                                    }));
                                }
                                else
                                {
                                    updateAvailable();
                                }

                            }, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        break;
                    }
                    process.Close();
                }
            }
            catch (Exception ex) {
                // Any failure to start or read the updater, such as a missing executable, is shown
                // to the user; start-up carries on without an update check.
                MessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// The reload happens only after the user dismisses the modal message.
        /// </summary>
        public void errorMessageBox(string text, String urlToReload)
        {
            MessageBox.Show(this, text);
            browser.Load(urlToReload);
        }

        private void updateAvailable() {
            DialogResult result = MessageBox.Show(this, "Es gibt eine neue Version. Updaten?", "SparkleClient", MessageBoxButtons.YesNo);
            
            if (result == DialogResult.Yes) {
                // FormClosed reads this flag and starts the updater with "update" after the window
                // is gone.
                updateRequested = true;
                this.Close(); // Mono's Application.Exit closes no form, so FormClosed would not start the update
                Application.Exit();
            }
        }
    }
}
