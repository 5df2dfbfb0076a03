/*
 * Forwards load errors to CefWebBrowser on its UI thread, but only those of the main frame; a
 * failing subframe never triggers the reconnect.
 */
namespace LantaVan.Browser
{
    using Xilium.CefGlue;

    internal sealed class CefWebLoadHandler : CefLoadHandler
    {
        private readonly CefWebBrowser _core;

        public CefWebLoadHandler(CefWebBrowser core)
        {
            _core = core;
        }

        protected override void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            if (frame.IsMain)
            {
                _core.InvokeIfRequired(() => _core.OnLoadError(errorCode, errorText, failedUrl));
            }
        }
    }
}
