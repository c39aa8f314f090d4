// Plain stand-in for CefSharp's ChromiumWebBrowser: it paints its address instead of a page, reports
// each load as done (from another thread, as Chromium does) and writes the script that the program
// sends to the page to standard output.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IBrowser, IFrame, IBrowserHost
    {
        internal static ChromiumWebBrowser newest;

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            newest = this;
        }

        public string Address { get; private set; }
        public bool IsBrowserInitialized { get; private set; }
        public bool IsActivating { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IFocusHandler FocusHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public ILoadHandler LoadHandler { get; set; }
        public BrowserSettings BrowserSettings { get; set; }
        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public event EventHandler IsBrowserInitializedChanged;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        /// <summary>
        /// Always false in this stub. CefSharp reports true for a popup browser.
        /// </summary>
        bool IBrowser.IsPopup => false;
        IFrame IBrowser.MainFrame => this;

        public IBrowser GetBrowser() => this;

        public void Load(string url)
        {
            Address = url;
            Invalidate();
            new Thread(ReportLoaded) { IsBackground = true }.Start();
        }

        public void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1)
        {
            Console.WriteLine(Address + ": " + code);
        }

        public void SetFocus(bool focus)
        {
            // SetFocus(false) does nothing here, whereas in CefSharp it takes focus away from the
            // browser.
            if (focus) Focus();
        }

        public void Activate()
        {
            FindForm()?.Activate();
        }

        internal void RaiseConsoleMessage(LogSeverity level, string message)
        {
            ConsoleMessage?.Invoke(this, new ConsoleMessageEventArgs(level, message, Address, 1));
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            new Thread(() =>
            {
                IsBrowserInitialized = true;
                IsBrowserInitializedChanged?.Invoke(this, EventArgs.Empty);
                ReportLoaded();
            }) { IsBackground = true }.Start();
        }

        private void ReportLoaded()
        {
            // The status is always 200 here, whatever the address, while Chromium reports the
            // server's actual HTTP status.
            var args = new FrameLoadEndEventArgs(this, this, 200);
            LoadHandler?.OnFrameLoadEnd(this, args);
            FrameLoadEnd?.Invoke(this, args);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(Address, Font, Brushes.Black, 10, 10);
        }
    }
}

namespace CefSharp.WinForms.Internals
{
    public static class ControlExtensions
    {
        public static void SelectNextControl(this Control control, bool next)
        {
            control.FindForm()?.SelectNextControl(control, next, true, true, true);
        }
    }
}
