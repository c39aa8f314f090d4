/*
 * Hides the main window's splash screen once the browser reports a finished frame load, and leaves
 * every other load callback empty. The handler acts only when it was built with the application's
 * MainInterface form.
 */
using CefSharp;
using System;
using System.Windows.Forms;
namespace SparkleClient
{
    class CEFLoadHandler : ILoadHandler
    {
        MainInterface mainInterface;
        public CEFLoadHandler(Form mainInterface)
        {
            // Any other form leaves mainInterface null, which turns OnFrameLoadEnd into a no-op.
            if (mainInterface is MainInterface)
            {
                this.mainInterface = (MainInterface)mainInterface;
            }
        }
        public void OnFrameLoadEnd(IWebBrowser browserControl, FrameLoadEndEventArgs frameLoadEndArgs)
        {
            if (mainInterface != null)
            {
                // On the new thread InvokeRequired is true once the form's handle exists, so
                // Invoke runs Hide on the form's own thread. The callback fires for every frame,
                // so Hide may run more than once.
                new System.Threading.Thread(() =>
                {
                    if (mainInterface.InvokeRequired)
                    {
                        mainInterface.Invoke(new Action(() =>
                        {
                            mainInterface.splash.Hide();
                        }));
                    }
                }).Start();
            }
        }
        
        public void OnFrameLoadStart(IWebBrowser browserControl, FrameLoadStartEventArgs frameLoadStartArgs)
        {
            
        }

        public void OnLoadError(IWebBrowser browserControl, LoadErrorEventArgs loadErrorArgs)
        {
            
        }

        public void OnLoadingStateChange(IWebBrowser browserControl, LoadingStateChangedEventArgs loadingStateChangedArgs)
        {
            
        }
    }
}
