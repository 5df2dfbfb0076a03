/*
 * Reports browser creation to CefWebBrowser, and turns each popup request into a separate
 * ClientWindow; both run on the control's UI thread.
 */
namespace LantaVan.Browser
{
    using Xilium.CefGlue;

    internal sealed class CefWebLifeSpanHandler : CefLifeSpanHandler
    {
        private readonly CefWebBrowser _core;

        public CefWebLifeSpanHandler(CefWebBrowser core)
        {
            _core = core;
        }

        /// <summary>
        /// Until this runs, CefWebBrowser.Browser is null and resizes are skipped.
        /// </summary>
        protected override void OnAfterCreated(CefBrowser browser)
        {
            _core.InvokeIfRequired(() => _core.OnBrowserAfterCreated(browser));
        }

        protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
        {
            _core.InvokeIfRequired(() => new ClientWindow(targetUrl, popupFeatures).Show());

            // the popup is our own window: CEF opens none
            return true;
        }
    }
}
