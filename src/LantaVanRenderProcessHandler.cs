/*
 * Whenever a V8 context is created, adds a read-only global __AC_ClientCall function to the main
 * frame, bound to that browser through ClientCallHandler.
 */
using Xilium.CefGlue;

namespace LantaVan
{
    internal class LantaVanRenderProcessHandler : CefRenderProcessHandler
    {
        protected override void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {

            var global = browser.GetMainFrame().V8Context.GetGlobal();

            // The undefined check means a function that already exists is not replaced.
            if (global.GetValue("__AC_ClientCall").IsUndefined)
                global.SetValue("__AC_ClientCall", CefV8Value.CreateFunction("__AC_ClientCall", new ClientCallHandler(browser)), CefV8PropertyAttribute.ReadOnly);
        }
    }
}
