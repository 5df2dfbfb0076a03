/*
 * Gives CEF one set of handler objects per browser wrapper and sends renderer messages back to
 * that wrapper. The constructor builds a life-span, display, load and request handler around the
 * same CefWebBrowser. The Get*Handler overrides return those same instances on every call, so
 * every callback for a browser reaches one shared core.
 */
using Xilium.CefGlue;

namespace LantaVan.Browser
{
    public class CefWebClient : CefClient
    {
        private readonly CefWebBrowser _core;

        private readonly CefWebLifeSpanHandler _lifeSpanHandler;
        private readonly CefWebDisplayHandler _displayHandler;
        private readonly CefWebLoadHandler _loadHandler;
        private readonly CefWebRequestHandler _requestHandler;

        public CefWebClient(CefWebBrowser core)
        {
            _core = core;
            _lifeSpanHandler = new CefWebLifeSpanHandler(_core);
            _displayHandler = new CefWebDisplayHandler(_core);
            _loadHandler = new CefWebLoadHandler(_core);
            _requestHandler = new CefWebRequestHandler(_core);
        }

        protected CefWebBrowser Core
        {
            get { return _core; }
        }

        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            return _lifeSpanHandler;
        }

        protected override CefDisplayHandler GetDisplayHandler()
        {
            return _displayHandler;
        }

        protected override CefLoadHandler GetLoadHandler()
        {
            return _loadHandler;
        }

        protected override CefRequestHandler GetRequestHandler()
        {
            return _requestHandler;
        }

        /// <summary>
        /// Only a message named "LantaVanCall" is consumed: its argument list goes to the core's
        /// ClientCall and true marks it handled. Any other name returns false so CEF treats it as
        /// unhandled.
        /// </summary>
        protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            if (message.Name == "LantaVanCall")
            {
                _core.ClientCall(message.Arguments);
                return true;
            }
            return false;
        }

    }

}
