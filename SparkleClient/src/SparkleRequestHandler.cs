/*
 * Reacts to a crashed render process by showing an error on the main window's thread. For any form
 * other than MainInterface it does nothing.
 */
using CefSharp;
using System;
using System.Windows.Forms;

namespace SparkleClient
{
    class SparkleRequestHandler : IRequestHandler
    {
        MainInterface mainInterface;

        public SparkleRequestHandler(Form mainInterface)
        {
            // Any other form leaves mainInterface null, and the check below then skips the
            // handler.
            if (mainInterface is MainInterface)
            {
                this.mainInterface = (MainInterface)mainInterface;
            }
        }

        /// <summary>A crashed page is reported and reloaded once the message is acknowledged.</summary>
        public void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status)
        {
            if (mainInterface == null) return;
            // CefSharp calls this on a browser thread, so the message box is marshalled to the
            // window's thread. BeginInvoke returns without waiting for it.
            mainInterface.BeginInvoke(new Action(() =>
            {
                mainInterface.errorMessageBox("Die Kasse wurde unerwartet beendet und wird neu geladen.", chromiumWebBrowser.Address);
            }));
        }
    }
}
