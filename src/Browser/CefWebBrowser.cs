/*
 * Embeds a CEF browser in a Windows Forms control whose handle becomes the browser's parent
 * window. The display, life-span and load handler classes report back through the internal On
 * methods, each marshalled onto the UI thread with InvokeIfRequired. Size changes reach the
 * browser window through SetWindowPos. A main-frame load error in the top browser reconnects and
 * reloads the start URL with a new sessionId.
 */
namespace LantaVan.Browser
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Xilium.CefGlue;
    using Xilium.CefGlue.WindowsForms;

    public class CefWebBrowser : Control
    {
        private readonly Native _native;
        private readonly bool _top;
        private bool _created;

        public CefWebBrowser(Native native, string startUrl, bool top)
        {
            _native = native;
            _top = top;
            StartUrl = startUrl;
            // Registers this control with the Native object, which ClientCall forwards page
            // messages to.
            native.webView = this;
        }

        public string StartUrl { get; private set; }

        public string Title { get; private set; }

        public CefBrowser Browser { get; private set; }

        public event EventHandler<TitleChangedEventArgs> TitleChanged;

        [DllImport("User32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // once: Native.Show moves this control into another window
            if (_created)
            {
                return;
            }
            _created = true;

            CefWindowInfo windowInfo = CefWindowInfo.Create();
            // The browser starts at the control's current size; later sizes come through
            // ResizeBrowser.
            windowInfo.SetAsChild(Handle, new CefRectangle(0, 0, Width, Height));
            CefBrowserHost.CreateBrowser(windowInfo, new CefWebClient(this), new CefBrowserSettings(), StartUrl);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ResizeBrowser();
        }

        private void ResizeBrowser()
        {
            // Browser stays null until OnBrowserAfterCreated runs, so earlier resizes are skipped;
            // that method resizes once to catch up.
            if (Browser != null)
            {
                // With SWP_NOZORDER the IntPtr.Zero insert-after argument is ignored, and the
                // browser window fills the control from its top-left corner.
                SetWindowPos(Browser.GetHost().GetWindowHandle(), IntPtr.Zero, 0, 0, Width, Height, 0x0004 /* SWP_NOZORDER */);
            }
        }

        /// <summary>
        /// Called from another thread, this blocks until the action has run on the control's UI
        /// thread.
        /// </summary>
        public void InvokeIfRequired(Action action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        public void ClientCall(CefListValue list)
        {
            _native.ClientCall(list);
        }

        internal void OnBrowserAfterCreated(CefBrowser browser)
        {
            Browser = browser;
            ResizeBrowser();
        }

        internal void OnTitleChanged(TitleChangedEventArgs e)
        {
            Title = e.Title;
            if (TitleChanged != null)
            {
                TitleChanged(this, e);
            }
        }

        internal void OnLoadError(CefErrorCode errorCode, string errorText, string failedUrl)
        {
            Log.Warning("Loading " + failedUrl + " failed: " + errorText + " (" + errorCode + ")");

            // Only the top browser reconnects; any other browser just logs the error.
            if (_top)
            {
                Connection.Reconnect(sessionId =>
                {
                    // Only the sessionId value changes, and the ? or & before it stays. For
                    // example, a?sessionId=old&x=1 with the id "a b" gives a?sessionId=a%20b&x=1.
                    // A URL without sessionId reloads unchanged, and StartUrl itself is never
                    // updated.
                    string url = Regex.Replace(StartUrl, "([?&]sessionId=)[^&#]*", match => match.Groups[1].Value + Uri.EscapeDataString(sessionId));
                    Browser.GetMainFrame().LoadUrl(url);
                });
            }
        }

        internal void OnPluginCrashed(PluginCrashedEventArgs e)
        {
            Log.Warning("Plugin crashed: " + e.PluginPath);
        }

        internal void OnRenderProcessTerminated(RenderProcessTerminatedEventArgs e)
        {
            Log.Warning("Render process terminated: " + e.Status);
            Browser.Reload();
        }
    }
}
