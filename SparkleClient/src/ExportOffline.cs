/*
 * Opens a window whose embedded browser shows the server's offline export page. The browser is
 * wired with the client's menu, focus, request and load handlers. Only JavaScript errors from the
 * page reach the log.
 */
using System;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

namespace SparkleClient
{
    /// <summary>The offline export page in a window of its own beside the till.</summary>
    public class ExportOffline : Form
    {
        public ChromiumWebBrowser browser;

        public ExportOffline()
        {
            SparkleClientConfig config = MainInterface.config;
            Text = "Export offline";
            Size = new System.Drawing.Size(1024, 768);

            // The address is plain concatenation with no slash added, so server must hold just the
            // host part, without a trailing slash.
            browser = new ChromiumWebBrowser(config.protokoll + config.server + "/sparkleKasse/exportOffline.php");
            browser.MenuHandler = new CustomMenuHandler();
            browser.FocusHandler = new SparkleClient.FocusHandler();
            BrowserSettings browserSettings = new BrowserSettings();
            browserSettings.DefaultFontSize = 16;
            browser.BrowserSettings = browserSettings;
            browser.ConsoleMessage += (sender, args) =>
            {
                // Only errors are logged, and at info level. Warnings and other console messages
                // are dropped.
                if (args.Level == LogSeverity.Error)
                {
                    Logger.info(String.Format("Javascript-Meldung {0}({1}): {2}", args.Source, args.Line, args.Message));
                }
            };
            // This form is not a MainInterface, so SparkleRequestHandler keeps no reference to it
            // and its crash handling does nothing for this window.
            browser.RequestHandler = new SparkleRequestHandler(this);
            browser.LoadHandler = new CEFLoadHandler(this);
            Controls.Add(browser);
            browser.Dock = DockStyle.Fill;
        }
    }
}
