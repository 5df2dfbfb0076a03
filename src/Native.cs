/*
 * Lets page JavaScript drive the desktop side. ClientCall names a public method by string, and
 * reflection runs it on this object or on its ClientWindow, passing every argument as a string.
 * The exposed methods show, hide and resize the window, run or open processes, upload, download,
 * write to named pipes and open DevTools. Results go back to the page as a JavaScript call built
 * from a callback name and run in the main frame through Exec. webView is not set in this class,
 * so it must be assigned before any method that touches the browser runs.
 */
namespace LantaVan
{
    using LantaVan.Browser;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Xilium.CefGlue;

    public class Native
    {
        public CefWebBrowser webView;
        /// <summary>
        /// The form that currently shows the browser; Show replaces it with a new ClientWindow
        /// while it is still MainWindow.instance.
        /// </summary>
        public ClientWindow window;


        public Native(ClientWindow window)
        {
            this.window = window;
        }

        [DllImport("User32.dll")]
        public static extern int SetForegroundWindow(int hWnd);

        public void SetForegroundWindow()
        {
            SetForegroundWindow(window.Handle.ToInt32());
            window.Activate();
        }

        /// <summary>
        /// The first list entry is the method name and the rest are its arguments; for example,
        /// ["show", "800", "600"] invokes Show("800", "600"). An empty list is logged and ignored.
        /// </summary>
        public void ClientCall(CefListValue list)
        {
            int count = list.Count;
            if (count <= 0)
            {
                Log.Warning("Invalid Command");
                return;
            }

            string method = list.GetString(0);

            List<string> args = new List<string>();
            for (int i = 1; i < count; i++)
            {
                args.Add(list.GetString(i));
            }

            Log.Debug("Invoking " + method + "(" + String.Join(", ", args.ToArray()) + ")");

            // This object is tried before the window, so a name defined on both resolves to
            // Native's method; the returned value is discarded.
            InvokeStringMethod(new object[] { this, window }, method, args);
        }

        /// <summary>
        /// For each target, it looks for a public instance member and then a public static one,
        /// matching the name case-insensitively, and invokes the first match with the strings.
        /// Binding picks an overload by argument count, since every argument is a string.
        /// Exceptions, such as no overload fitting the count, are logged and the next target is
        /// tried; null comes back if nothing ran.
        /// </summary>
        private static object InvokeStringMethod(object[] targets, string methodName, List<string> stringParam)
        {
            foreach (object target in targets)
            {
                Type type = target.GetType();

                try
                {
                    if (type.GetMember(methodName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod).Length > 0)
                    {
                        return type.InvokeMember(
                            methodName,
                            BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                            null,
                            target,
                            stringParam.ToArray());
                    }
                    
                    if (type.GetMember(methodName, BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod).Length > 0)
                    {
                        return type.InvokeMember(
                            methodName,
                            BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
                            null,
                            null,
                            stringParam.ToArray());
                    }

                }
                catch (Exception e) 
                {
                    Log.Warning(e);
                }
            }

            return null;
        }

        public void Exec(String code)
        {
            webView.Browser.GetMainFrame().ExecuteJavaScript(code, null, 0);
        }

        public void Reload()
        {
            webView.Browser.Reload();
        }

        public void ShowDevTools()
        {
            CefWindowInfo cefInfo = CefWindowInfo.Create();
            cefInfo.SetAsPopup(IntPtr.Zero, "DevTools");
            // DevTools opens in its own popup window, with a bare client that supplies no
            // handlers.
            webView.Browser.GetHost().ShowDevTools(cefInfo, new DevToolsWebClient(), new CefBrowserSettings(), new CefPoint());
        }

        private class DevToolsWebClient : CefClient
        {
        }

        public void Show()
        {
            // Off the UI thread, the call is re-posted with BeginInvoke and returns at once, so
            // the caller does not wait for the window.
            if (window.InvokeRequired)
            {
                window.BeginInvoke((Action)(() => { Show(); }));
                return;
            }
            if (window == MainWindow.instance)
            {
                // The main window is not shown to the page. Instead the browser is added to a
                // fresh ClientWindow, which moves the control to that form and takes the browser's
                // title.
                window = new ClientWindow(webView);
            }
            window.Show();
            SetForegroundWindow();
            this.webView.Browser.GetHost().SetFocus(true);
        }

        public void Show(String width, String height)
        {
            if (window.InvokeRequired)
            {
                window.BeginInvoke((Action)(() => { Show(width, height); }));
                return;
            }
            if (window == MainWindow.instance)
            {
                window = new ClientWindow(webView);
            }
            // Sizing turns off state restore and save for that window. Center comes after it so
            // that the new size is what gets centred.
            window.TryResize(width, height);
            window.Center();
            window.Show();
            SetForegroundWindow();
            this.webView.Browser.GetHost().SetFocus(true);
        }

        public void Hide()
        {
            if (window.InvokeRequired)
            {
                window.BeginInvoke((Action)(() => { Hide(); }));
                return;
            }
            if (window == MainWindow.instance)
            {
                // no Hide for MainWindow
            }
            else
            {
                window.Hide();
            }
        }

        public void Open(String path)
        {
            Open(path, null, null);
        }

        public void Open(String path, String arguments)
        {
            Open(path, arguments, null);
        }

        public void Open(String path, String arguments, String verb)
        {
            Open(path, arguments, verb, null);
        }

        /// <summary>
        /// Unlike Start, Open runs on the UI thread, brings this window forward first and leaves
        /// the window style at its default. callback names a JavaScript function that is called
        /// with no arguments when the process exits, for example "done" runs done().
        /// </summary>
        public void Open(String path, String arguments, String verb, String callback)
        {
            if (window.InvokeRequired)
            {
                window.BeginInvoke((Action)(() => { Open(path, arguments, verb, callback); }));
                return;
            }

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = path;
            p.StartInfo.Arguments = arguments;
            p.StartInfo.Verb = verb;
            if (callback != null)
            {
                p.EnableRaisingEvents = true;
                p.Exited += delegate (object sender, EventArgs e)
                {
                    Exec(callback + "()");
                };
            }
            this.SetForegroundWindow();
            Start(p);
        }

        public void Start(String path)
        {
            Start(path, null, null);
        }

        public void Start(String path, String arguments)
        {
            Start(path, arguments, null);
        }

        public void Start(String path, String arguments, String verb)
        {
            Start(path, arguments, verb, null);
        }

        public void Start(String path, String arguments, String verb, String callback)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = path;
            p.StartInfo.Arguments = arguments;
            p.StartInfo.Verb = verb;
            // Start asks for a hidden window and, unlike Open, runs on the calling thread without
            // bringing this window forward.
            p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

            if (callback != null)
            {
                p.EnableRaisingEvents = true;
                p.Exited += delegate (object sender, EventArgs e)
                {
                    Exec(callback + "()");
                };
            }
            Start(p);
        }

        public void Upload(String source, String url, String contentType, String header, String callback)
        {
            // Both values are quoted through Stringify, so an upload that yields an error and no
            // response calls the page as cb('message',null).
            API.Upload(source, url, contentType, header, (error, response) =>
            {
                Exec(callback + "(" + Stringify(error) + "," + Stringify(response) + ")");
            });
        }

        public void Download(String url, String target, String callback)
        {
            API.Download(url, target, (error, path) =>
            {
                Exec(callback + "(" + Stringify(error) + "," + Stringify(path) + ")");
            });
        }

        public void Send(String pipe, String data)
        {
            Send(pipe, data, null);
        }
        
        public void Send(String pipe, String data, String timeout)
        {
            try
            {
                if (timeout == null)
                {
                    // With no timeout given, the send waits 1000 ms. A timeout string that is not
                    // an integer throws and, like any pipe failure, is only logged.
                    PipeClient.Send(pipe, data, 1000 /*ms*/);
                }
                else
                {
                    PipeClient.Send(pipe, data, int.Parse(timeout));
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Disposal depends on whether an exit callback was attached. With one, the process is
        /// disposed from Exited after the callback runs; without one, it is disposed in finally as
        /// soon as the start has been tried. Start failures go through Log.Error, which also shows
        /// a message box, and a Win32Exception, such as a missing file, is reported with the file
        /// name.
        /// </summary>
        private void Start(System.Diagnostics.Process process)
        {
            if (process.EnableRaisingEvents)
            {
                // after the callback, which was added first
                process.Exited += delegate (object sender, EventArgs e)
                {
                    process.Dispose();
                };
            }
            try
            {
                process.Start();
            }
            catch (Win32Exception e)
            {
                Log.Error(e.Message + ": " + process.StartInfo.FileName);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                if (!process.EnableRaisingEvents)
                {
                    process.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a single-quoted JavaScript string literal, or the bare word null. Backslashes are
        /// escaped first so that the escapes added afterwards are not doubled; for example, C:\it's
        /// becomes 'C:\\it\'s'.
        /// </summary>
        private String Stringify(String value)
        {
            if (value == null)
            {
                return "null";
            }
            else
            {
                return "'" + value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n") + "'";
            }
        }
    }
}
