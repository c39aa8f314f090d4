/*
 * Shows a customer-facing page from the configured server in an embedded Chromium browser that
 * fills the window, and lets the main window push receipt data to it. The constructor builds the
 * page URL from config.protokoll and config.server, attaches menu, focus, request and load
 * handlers, and logs only JavaScript errors. updateDisplay and setIdle call functions on the
 * page's kundenDisplay object without waiting for them to finish, so neither returns a result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;

namespace SparkleClient
{
    public partial class KundenDisplay : Form
    {
        public ChromiumWebBrowser browser;
        public KundenDisplay(SparkleClientConfig config)
        {
            // This is a process-wide static setting, set before the browser is created;
            // MainInterface sets the same value for its own browser.
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            string path = config.protokoll + config.server + "/sparkleKasse/kundenDisplay.php";

            InitializeComponent();

            browser = new ChromiumWebBrowser(path);
            browser.MenuHandler = new CustomMenuHandler();
            browser.FocusHandler = new SparkleClient.FocusHandler();

            // Set Default Font-Size (default: 16)
            BrowserSettings browserSettings = new BrowserSettings();
            browserSettings.DefaultFontSize = 16;
            browser.BrowserSettings = browserSettings;

            this.Controls.Add(browser);
            browser.Dock = DockStyle.Fill;

            browser.IsBrowserInitializedChanged += (sender,e) => {
            };
            browser.FocusHandler = new SparkleClient.FocusHandler();
            browser.ConsoleMessage += (sender, args) =>
                {
                    if (args.Level == CefSharp.LogSeverity.Error)
                    {
                        // Only the Error level reaches the log; warnings and info messages from
                        // the page are dropped.
                        Logger.info(String.Format("Javascript-Meldung {0}({1}): {2}", args.Source, args.Line, args.Message));
                    }
                };

            // Set Default Font-Size (default: 16)
            browserSettings.DefaultFontSize = 16;
            browser.BrowserSettings = browserSettings;
            browser.RequestHandler = new SparkleRequestHandler(this);
            browser.LoadHandler = new CEFLoadHandler(this);
        }

        public void updateDisplay(string JSONBoninfo, string betriebsart)
        {
            // Both arguments are turned into single-quoted, escaped JavaScript string literals, so
            // the page gets the JSON as text, not as an object; e.g. betriebsart "x" becomes 'x'.
            // "about:blank" and 1 are only the script URL and start line used in error reports.
            browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(String.Format("kundenDisplay.update({0},{1});", JsonConvert.ToString(JSONBoninfo, '\''), JsonConvert.ToString(betriebsart, '\'')),"about:blank",1);
        }

        public void setIdle()
        {
            browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("kundenDisplay.setIdle();","about:blank",1);
        }
    }
}
