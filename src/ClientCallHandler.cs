/*
 * Turns a JavaScript function call in the render process into a LantaVanCall process message for
 * the browser process, with each argument converted to a string at the same index.
 */
using Xilium.CefGlue;
using Newtonsoft.Json;

namespace LantaVan
{
    class ClientCallHandler : CefV8Handler
    {
        private CefBrowser _browser;

        public ClientCallHandler(CefBrowser browser)
        {
            _browser = browser;
        }

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            var message = CefProcessMessage.Create("LantaVanCall");

            for (var i = 0; i < arguments.Length; i++)
            {
                message.Arguments.SetString(i, arguments[i].GetStringValue());
            }

            _browser.SendProcessMessage(CefProcessId.Browser, message);

            // The call returns undefined at once, and no reply from the browser process reaches
            // the JavaScript caller.
            returnValue = CefV8Value.CreateUndefined();
            exception = null;

            return true;
        }
    }
}
