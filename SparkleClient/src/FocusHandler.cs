/*
 * Keeps WinForms focus and the embedded Chromium browser in step, and ignores popup browsers
 * throughout. When Chromium gains focus, the hosting control is activated. Focus requests caused
 * by navigation are refused, and when focus leaves the page it moves on to the neighbouring
 * WinForms control.
 */
using System.Diagnostics.CodeAnalysis;
using CefSharp;
using CefSharp.WinForms;
using CefSharp.WinForms.Internals;
using CefSharp.Internals;
namespace SparkleClient
{
    class FocusHandler : IFocusHandler
    {
        void IFocusHandler.OnGotFocus(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            if (browser == null || browser.IsPopup)
            {
                return;
            }
            var control = (ChromiumWebBrowser)chromiumWebBrowser;
            // When IsActivating is already set, the flag is reset and Activate is skipped for this
            // one focus event.
            if (control.IsActivating)
            {
                control.IsActivating = false;
                return;
            }
            control.Activate();
        }

        /// <summary>
        /// Returning true cancels the focus change, so only focus triggered by navigation is
        /// blocked, and popups always get focus.
        /// </summary>
        bool IFocusHandler.OnSetFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFocusSource source)
        {
            if (browser.IsPopup)
            {
                return false;
            }
            //Method to prevent the browser being focused when source is navigation
            return source == CefFocusSource.FocusSourceNavigation;
        }

        void IFocusHandler.OnTakeFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, bool next)
        {
            if (browser.IsPopup)
            {
                return;
            }
            var control = (ChromiumWebBrowser)chromiumWebBrowser;
            // next keeps the tab direction: true moves forward and false moves backward.
            control.SelectNextControl(next);
        }
    }
}
