/*
 * Starts the real client on an STA background thread against a local HTTP server and gives tests
 * ways to drive and observe it. The constructor does the setup: it starts the server, writes drive
 * T's connection info pointing at that server, runs Program.Main, and blocks until the main window
 * shows the page's title. The static helpers marshal work onto the UI thread through
 * MainWindow.instance, poll conditions for about 20 seconds, run JavaScript in the main frame and
 * read the shared client log. Callback puts a function on the page's global object that queues
 * each call's arguments for a test to take.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xilium.CefGlue;
using Xunit;

namespace LantaVan.Tests
{
    // Starts the client as LantaVan.exe T would, with drive T's connection info in the working folder and
    // a local server for the client module page.
    public class ClientFixture
    {
        /// <summary>
        /// The port is fixed when the field is initialised, so the constructor and the connection
        /// info both see the same address.
        /// </summary>
        public readonly string Server = "http://127.0.0.1:" + FreePort();
        /// <summary>
        /// Holds the raw URL of each request the page server gets, in arrival order, so a test can
        /// check the client's first load.
        /// </summary>
        public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();

        public ClientFixture()
        {
            // Every path gets the same reply, so any page the client opens takes the title the
            // startup wait looks for.
            Listen(Server, context =>
            {
                Requests.Add(context.Request.RawUrl);
                Reply(context, "<title>Client module</title>");
            });
            // the Protocol makes the client look for the drive's host, which it can't read here
            File.WriteAllText(@"T:\.$CONN_INFO$.$$$",
                "<ConnInfo><WSSessionId>s 1</WSSessionId><Protocol>https</Protocol><Server>" + Server + "</Server></ConnInfo>");

            // WinForms needs an STA thread, and a background thread does not keep the test process
            // alive after the tests end.
            Thread thread = new Thread(() => Program.Main(new[] { "T" }));
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            WaitFor(() => MainWindow.instance != null && MainWindow.instance.Text == "Client module");
        }

        public static int FreePort()
        {
            // Port 0 makes the OS pick a free port, which is read back and released for the caller
            // to use.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static HttpListener Listen(string prefix, Action<HttpListenerContext> handle)
        {
            HttpListener listener = new HttpListener();
            // HttpListener only accepts prefixes that end in a slash.
            listener.Prefixes.Add(prefix + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    // Requests are handled one at a time, and the handler writes its reply before
                    // the response is closed.
                    HttpListenerContext context = listener.GetContext();
                    handle(context);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public static void Reply(HttpListenerContext context, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public static T OnUi<T>(Func<T> action)
        {
            // Invoke blocks until the delegate has run on the window's thread and returns its
            // result as an object.
            return (T)MainWindow.instance.Invoke(action);
        }

        public static void WaitFor(Func<bool> condition)
        {
            // 200 tries at 100 ms each gives about 20 seconds before the test fails.
            for (int i = 0; i < 200; i++)
            {
                // Invoke needs a created handle, so the window is checked first and the condition
                // always runs on the UI thread.
                if (MainWindow.instance != null && MainWindow.instance.IsHandleCreated && OnUi(condition))
                {
                    return;
                }
                Thread.Sleep(100);
            }
            Assert.Fail("timed out");
        }

        // runs code as the page would
        public static void Run(string code)
        {
            MainWindow.instance.webView.Browser.GetMainFrame().ExecuteJavaScript(code, null, 0);
        }

        public static string Log()
        {
            // ReadWrite sharing lets the log be read while the client still has it open, and
            // OpenOrCreate returns an empty string before the first write.
            using (StreamReader reader = new StreamReader(new FileStream("client.log", FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }

    // a function on the page's global object that the client calls back
    public class Callback : CefV8Handler
    {
        private readonly BlockingCollection<string[]> _calls = new BlockingCollection<string[]>();

        public Callback(string name)
        {
            ClientFixture.OnUi(() => MainWindow.instance.webView.Browser.GetMainFrame().V8Context.GetGlobal()
                .SetValue(name, CefV8Value.CreateFunction(name, this), CefV8PropertyAttribute.None));
        }

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            // Every argument is turned into a string, so a test compares plain string arrays.
            _calls.Add(arguments.Select(argument => argument.GetStringValue()).ToArray());
            returnValue = CefV8Value.CreateUndefined();
            exception = null;
            // Returning true tells CEF the call was handled, and the page gets undefined.
            return true;
        }

        public string[] Wait()
        {
            string[] arguments;
            // Waits up to 20 seconds for the next queued call and fails the test if none comes.
            Assert.True(_calls.TryTake(out arguments, 20000), "no callback");
            return arguments;
        }
    }
}
