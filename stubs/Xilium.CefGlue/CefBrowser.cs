// Stand-in for the CEF browser that Xilium.CefGlue drives: a page is fetched with an HTTP GET, its
// <title> reported and its <script> bodies run as calls of the page's global functions. Every callback
// is posted to the SynchronizationContext of the thread that created the browser, as CEF calls back on
// its own thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

namespace Xilium.CefGlue
{
    public sealed class CefBrowser
    {
        private readonly SynchronizationContext _context;
        private readonly CefFrame _mainFrame;
        private readonly CefBrowserHost _host = new CefBrowserHost();

        internal CefBrowser(CefClient client, SynchronizationContext context)
        {
            Client = client;
            _context = context;
            _mainFrame = new CefFrame(this);
        }

        internal CefClient Client { get; private set; }

        public CefFrame GetMainFrame()
        {
            return _mainFrame;
        }

        public CefBrowserHost GetHost()
        {
            return _host;
        }

        public void Reload()
        {
            Post(() => _mainFrame.Load(_mainFrame.Url));
        }

        /// <summary>
        /// The target is ignored, and the message goes straight to this browser's own client on the
        /// calling thread, as if sent from the renderer; CEF delivers it asynchronously to another
        /// process.
        /// </summary>
        public bool SendProcessMessage(CefProcessId target, CefProcessMessage message)
        {
            return Client.ProcessMessageReceived(this, CefProcessId.Renderer, message);
        }

        internal void Post(Action action)
        {
            _context.Post(state => action(), null);
        }
    }

    public sealed class CefBrowserHost
    {
        internal CefBrowserHost()
        {
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url)
        {
            CefBrowser browser = new CefBrowser(client, SynchronizationContext.Current ?? new SynchronizationContext());
            browser.Post(() =>
            {
                if (client.LifeSpanHandler != null)
                {
                    client.LifeSpanHandler.AfterCreated(browser);
                }
                browser.GetMainFrame().Load(url);
            });
        }

        public void ShowDevTools(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings browserSettings, CefPoint inspectElementAt)
        {
            // Only prints a line, where CEF opens a developer tools window.
            Console.WriteLine("[cef] devtools");
        }

        public void SetFocus(bool focus)
        {
        }

        /// <summary>
        /// Always IntPtr.Zero here, so there is no window for SetWindowPos to move; CEF returns the
        /// browser's native window handle.
        /// </summary>
        public IntPtr GetWindowHandle()
        {
            return IntPtr.Zero;
        }
    }

    public sealed class CefFrame
    {
        private const string Text = @"'(?:[^'\\]|\\.)*'|""(?:[^""\\]|\\.)*""";
        private const string Argument = "(?:" + Text + "|null)";
        private static readonly Regex Statement = new Regex("(?:" + Text + @"|[^;\n'""])+");
        private static readonly Regex Call = new Regex(@"^([\w$.]+)\s*\(\s*(" + Argument + @"(?:\s*,\s*" + Argument + @")*)?\s*\)$");

        private readonly CefBrowser _browser;

        internal CefFrame(CefBrowser browser)
        {
            _browser = browser;
        }

        public CefV8Context V8Context { get; private set; }

        public string Url { get; private set; }

        /// <summary>
        /// Always true, since this stub has a single frame; CEF answers per frame.
        /// </summary>
        public bool IsMain
        {
            get { return true; }
        }

        public void LoadUrl(string url)
        {
            _browser.Post(() => Load(url));
        }

        /// <summary>
        /// The url and line arguments are ignored, and only call statements run; CEF evaluates any
        /// script and uses url and line in error reports.
        /// </summary>
        public void ExecuteJavaScript(string code, string url, int line)
        {
            _browser.Post(() => Run(code));
        }

        internal void Load(string url)
        {
            Url = url;
            CefClient client = _browser.Client;
            string html;
            int status;
            try
            {
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)WebRequest.Create(url).GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                }
                using (response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    status = (int)response.StatusCode;
                    html = reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                if (client.LoadHandler != null)
                {
                    client.LoadHandler.LoadError(_browser, this, ErrorCode(e as WebException), e.Message, url);
                }
                return;
            }

            V8Context = new CefV8Context();
            if (CefRuntime.App != null && CefRuntime.App.RenderProcessHandler != null)
            {
                CefRuntime.App.RenderProcessHandler.ContextCreated(_browser, this, V8Context);
            }
            if (client.DisplayHandler != null)
            {
                Match title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                client.DisplayHandler.TitleChange(_browser, title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : url);
            }
            foreach (Match script in Regex.Matches(html, "<script[^>]*>(.*?)</script>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                Run(script.Groups[1].Value);
            }
            if (client.LoadHandler != null)
            {
                client.LoadHandler.LoadEnd(_browser, this, status);
            }
        }

        private static CefErrorCode ErrorCode(WebException e)
        {
            switch (e == null ? WebExceptionStatus.UnknownError : e.Status)
            {
                case WebExceptionStatus.ConnectFailure:
                    return CefErrorCode.ConnectionRefused;
                case WebExceptionStatus.NameResolutionFailure:
                    return CefErrorCode.NameNotResolved;
                case WebExceptionStatus.Timeout:
                    return CefErrorCode.TimedOut;
                default:
                    return CefErrorCode.Failed;
            }
        }

        // Runs statements `name(argument, ...)` whose arguments are quoted strings or null; what it
        // can't run is printed, so that a callback the page would run can be read.
        private void Run(string code)
        {
            foreach (Match statement in Statement.Matches(code))
            {
                string text = statement.Value.Trim();
                Match call = Call.Match(text);
                if (text.Length == 0 || (call.Success && Invoke(call.Groups[1].Value, Arguments(call.Groups[2].Value))))
                {
                    continue;
                }
                Console.WriteLine("[page] " + text);
            }
        }

        private static CefV8Value[] Arguments(string list)
        {
            return Regex.Matches(list, Argument).Cast<Match>()
                .Select(a => a.Value == "null" ? CefV8Value.CreateNull() : CefV8Value.CreateString(Regex.Unescape(a.Value.Substring(1, a.Value.Length - 2))))
                .ToArray();
        }

        private bool Invoke(string name, CefV8Value[] arguments)
        {
            CefV8Value function = V8Context == null ? null : V8Context.GetGlobal().GetValue(name);
            if (function != null && function.Handler != null)
            {
                CefV8Value returnValue;
                string exception;
                return function.Handler.Call(function.Name, V8Context.GetGlobal(), arguments, out returnValue, out exception);
            }
            if (name == "window.open" && arguments.Length > 0 && _browser.Client.LifeSpanHandler != null)
            {
                Dictionary<string, int> features = Regex.Matches(arguments.Length > 2 ? arguments[2].GetStringValue() ?? "" : "", @"(\w+)\s*=\s*(\d+)").Cast<Match>()
                    .ToDictionary(f => f.Groups[1].Value.ToLowerInvariant(), f => int.Parse(f.Groups[2].Value));
                _browser.Client.LifeSpanHandler.BeforePopup(_browser, this, arguments[0].GetStringValue(), arguments.Length > 1 ? arguments[1].GetStringValue() : null,
                    new CefPopupFeatures(Feature(features, "left"), Feature(features, "top"), Feature(features, "width"), Feature(features, "height")));
                return true;
            }
            return false;
        }

        private static int? Feature(Dictionary<string, int> features, string name)
        {
            int value;
            return features.TryGetValue(name, out value) ? value : (int?)null;
        }
    }

    public abstract class CefWindowInfo
    {
        public static CefWindowInfo Create()
        {
            return new WindowInfo();
        }

        public void SetAsPopup(IntPtr parentHandle, string name)
        {
        }

        /// <summary>
        /// Parent and rectangle are ignored here, so no child window exists; CEF embeds the browser
        /// in the parent at that rectangle.
        /// </summary>
        public void SetAsChild(IntPtr parentHandle, CefRectangle rect)
        {
        }

        private sealed class WindowInfo : CefWindowInfo
        {
        }
    }

    public struct CefRectangle
    {
        /// <summary>
        /// The values are dropped, unlike CefGlue's rectangle, which keeps them.
        /// </summary>
        public CefRectangle(int x, int y, int width, int height)
        {
        }
    }

    public struct CefPoint
    {
        public CefPoint(int x, int y)
        {
        }
    }

    public sealed class CefBrowserSettings
    {
    }

    public sealed class CefPopupFeatures
    {
        internal CefPopupFeatures(int? x, int? y, int? width, int? height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int? X { get; private set; }

        public int? Y { get; private set; }

        public int? Width { get; private set; }

        public int? Height { get; private set; }
    }
}
