/*
 * Passes two CEF request-handler notifications, a plugin crash and a render process termination,
 * to the owning CefWebBrowser as event arguments. They go through InvokeIfRequired, so the core
 * raises them on the control's thread even when CEF calls from another one.
 */
namespace LantaVan.Browser
{
    using Xilium.CefGlue;
    using Xilium.CefGlue.WindowsForms;

    internal sealed class CefWebRequestHandler : CefRequestHandler
    {
        private readonly CefWebBrowser _core;

        public CefWebRequestHandler(CefWebBrowser core)
        {
            _core = core;
        }
        
        protected override void OnPluginCrashed(CefBrowser browser, string pluginPath)
        {
            _core.InvokeIfRequired(() => _core.OnPluginCrashed(new PluginCrashedEventArgs(pluginPath)));
        }

        protected override void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status)
        {
            _core.InvokeIfRequired(() => _core.OnRenderProcessTerminated(new RenderProcessTerminatedEventArgs(status)));
        }
    }
}
