/*
 * Passes CEF's page title changes to CefWebBrowser on the control's UI thread, so TitleChanged
 * handlers run there.
 */
namespace LantaVan.Browser
{
    using Xilium.CefGlue;
    using Xilium.CefGlue.WindowsForms;

    internal sealed class CefWebDisplayHandler : CefDisplayHandler
    {
        private readonly CefWebBrowser _core;

        public CefWebDisplayHandler(CefWebBrowser core)
        {
            _core = core;
        }

        protected override void OnTitleChange(CefBrowser browser, string title)
        {
            _core.InvokeIfRequired(() => _core.OnTitleChanged(new TitleChangedEventArgs(title)));
        }
    }
}
