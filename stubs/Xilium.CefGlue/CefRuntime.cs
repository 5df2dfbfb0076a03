// Stand-in for Xilium.CefGlue's runtime and application classes: there is no CEF here, this process
// is the browser process, and the app's render-process handler serves every page that loads.
using System;

namespace Xilium.CefGlue
{
    public static class CefRuntime
    {
        internal static CefApp App;

        public static void Load()
        {
        }

        /// <summary>
        /// Always -1, so every start carries on as the browser process; in CEF a sub-process gets
        /// its exit code here.
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo)
        {
            return -1;
        }

        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            App = application;
        }

        public static void Shutdown()
        {
        }
    }

    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
        }
    }

    public sealed class CefSettings
    {
        public bool MultiThreadedMessageLoop { get; set; }
    }

    public abstract class CefApp
    {
        protected virtual CefRenderProcessHandler GetRenderProcessHandler()
        {
            return null;
        }

        internal CefRenderProcessHandler RenderProcessHandler { get { return GetRenderProcessHandler(); } }
    }

    public abstract class CefRenderProcessHandler
    {
        protected virtual void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
        }

        internal void ContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            OnContextCreated(browser, frame, context);
        }
    }
}
