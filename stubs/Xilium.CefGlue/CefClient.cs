// Stand-in for Xilium.CefGlue's client and handler classes: the members that the client overrides,
// each with an internal call that the stand-in browser makes where CEF would call back.
namespace Xilium.CefGlue
{
    public abstract class CefClient
    {
        protected virtual CefLifeSpanHandler GetLifeSpanHandler() { return null; }

        protected virtual CefDisplayHandler GetDisplayHandler() { return null; }

        protected virtual CefLoadHandler GetLoadHandler() { return null; }

        protected virtual CefRequestHandler GetRequestHandler() { return null; }

        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }

        internal CefLifeSpanHandler LifeSpanHandler { get { return GetLifeSpanHandler(); } }

        internal CefDisplayHandler DisplayHandler { get { return GetDisplayHandler(); } }

        internal CefLoadHandler LoadHandler { get { return GetLoadHandler(); } }

        internal bool ProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return OnProcessMessageReceived(browser, sourceProcess, message);
        }
    }

    public abstract class CefLifeSpanHandler
    {
        protected virtual void OnAfterCreated(CefBrowser browser)
        {
        }

        protected virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
        {
            return false;
        }

        internal void AfterCreated(CefBrowser browser)
        {
            OnAfterCreated(browser);
        }

        internal bool BeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefPopupFeatures popupFeatures)
        {
            CefClient client = browser.Client;
            bool noJavascriptAccess = false;
            // Any change the handler makes to the client, window info, settings or
            // noJavascriptAccess is dropped here. In CEF these shape the popup that CEF opens when
            // the handler returns false, but here no popup opens either way.
            return OnBeforePopup(browser, frame, targetUrl, targetFrameName, popupFeatures, CefWindowInfo.Create(), ref client, new CefBrowserSettings(), ref noJavascriptAccess);
        }
    }

    public abstract class CefDisplayHandler
    {
        protected virtual void OnTitleChange(CefBrowser browser, string title)
        {
        }

        internal void TitleChange(CefBrowser browser, string title)
        {
            OnTitleChange(browser, title);
        }
    }

    public abstract class CefLoadHandler
    {
        protected virtual void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
        }

        protected virtual void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
        }

        internal void LoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
            OnLoadEnd(browser, frame, httpStatusCode);
        }

        internal void LoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            OnLoadError(browser, frame, errorCode, errorText, failedUrl);
        }
    }

    // No renderer or plugin runs here, so nothing crashes and nothing calls these.
    public abstract class CefRequestHandler
    {
        protected virtual void OnPluginCrashed(CefBrowser browser, string pluginPath)
        {
        }

        protected virtual void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status)
        {
        }
    }

    public enum CefErrorCode
    {
        None = 0,
        Failed = -2,
        Aborted = -3,
        TimedOut = -7,
        ConnectionRefused = -102,
        NameNotResolved = -105,
    }

    public enum CefTerminationStatus
    {
        Termination,
        WasKilled,
        ProcessCrashed,
    }

    public enum CefProcessId
    {
        Browser,
        Renderer,
    }
}
