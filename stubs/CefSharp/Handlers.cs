// Plain stand-in for CefSharp (the Chromium browser control): the handler interfaces, event
// arguments and enums with the members the project uses.
using System;

namespace CefSharp
{
    /// <summary>
    /// CefSharp also defines Fatal, which this stub lacks.
    /// </summary>
    public enum LogSeverity { Default, Verbose, Info, Warning, Error, Disable = 99 }
    public enum CefFocusSource { FocusSourceNavigation, FocusSourceSystem }
    /// <summary>
    /// Only NotFound exists here. CefSharp's enum lists the browser's menu commands.
    /// </summary>
    public enum CefMenuCommand { NotFound = -1 }
    [Flags] public enum CefEventFlags { None = 0 }
    public enum CefTerminationStatus { AbnormalTermination, ProcessWasKilled, ProcessCrashed, OutOfMemory }

    public interface IWebBrowser
    {
        string Address { get; }
        void Load(string url);
    }

    public interface IFrame
    {
        void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);
    }

    public interface IBrowser
    {
        bool IsPopup { get; }
        IFrame MainFrame { get; }
    }

    public interface IBrowserHost
    {
        void SetFocus(bool focus);
    }

    public interface IContextMenuParams { }
    public interface IRunContextMenuCallback { }
    public interface IMenuModel
    {
        bool Clear();
    }

    public interface ILoadHandler
    {
        void OnFrameLoadEnd(IWebBrowser browserControl, FrameLoadEndEventArgs frameLoadEndArgs);
        void OnFrameLoadStart(IWebBrowser browserControl, FrameLoadStartEventArgs frameLoadStartArgs);
        void OnLoadError(IWebBrowser browserControl, LoadErrorEventArgs loadErrorArgs);
        void OnLoadingStateChange(IWebBrowser browserControl, LoadingStateChangedEventArgs loadingStateChangedArgs);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IFocusHandler
    {
        void OnGotFocus(IWebBrowser chromiumWebBrowser, IBrowser browser);
        bool OnSetFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFocusSource source);
        void OnTakeFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, bool next);
    }

    public interface IRequestHandler
    {
        void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status);
    }

    public class BrowserSettings
    {
        public int DefaultFontSize;
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IBrowser browser, IFrame frame, int httpStatusCode)
        {
            Browser = browser;
            Frame = frame;
            HttpStatusCode = httpStatusCode;
        }

        public IBrowser Browser { get; }
        public IFrame Frame { get; }
        public int HttpStatusCode { get; }
    }

    public class FrameLoadStartEventArgs : EventArgs { }
    public class LoadErrorEventArgs : EventArgs { }
    public class LoadingStateChangedEventArgs : EventArgs { }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(LogSeverity level, string message, string source, int line)
        {
            Level = level;
            Message = message;
            Source = source;
            Line = line;
        }

        public LogSeverity Level { get; }
        public string Message { get; }
        public string Source { get; }
        public int Line { get; }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>
        /// Works only on this stub's ChromiumWebBrowser, and any other IWebBrowser throws
        /// InvalidCastException. CefSharp runs the script in any browser's main frame.
        /// </summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script) =>
            ((WinForms.ChromiumWebBrowser)browser).GetBrowser().MainFrame.ExecuteJavaScriptAsync(script);

        /// <summary>
        /// Returns the control itself, where CefSharp returns the browser's own host object.
        /// </summary>
        public static IBrowserHost GetBrowserHost(this IWebBrowser browser) => (WinForms.ChromiumWebBrowser)browser;
    }
}
