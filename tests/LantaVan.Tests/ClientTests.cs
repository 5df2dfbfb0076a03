/*
 * Runs xUnit tests against one client, which the shared ClientFixture starts once for the whole
 * class. Most tests make the page call __AC_ClientCall with a command name and string arguments.
 * They then observe the result through page callbacks, throwaway local HTTP listeners or a named
 * pipe, the client log, or the forms that hold the web view. Because the client, its log and its
 * windows persist from test to test, checks count or slice the log relative to earlier output
 * rather than reading it whole.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Windows.Forms;
using Xilium.CefGlue;
using Xunit;
using static LantaVan.Tests.ClientFixture;

namespace LantaVan.Tests
{
    public class ClientTests : IClassFixture<ClientFixture>
    {
        private readonly ClientFixture _client;

        public ClientTests(ClientFixture client)
        {
            _client = client;
        }

        [Fact]
        public void StartLoadsTheClientModuleWithTheEscapedSessionIdFromServer()
        {
            // The first request is the startup load, where the session id "s 1" from the
            // connection info shows up escaped as s%201; the main window stays hidden.
            Assert.Equal("/roiwebui/client_module?sessionId=s%201", _client.Requests.First());
            Assert.False(OnUi(() => MainWindow.instance.Visible));
        }

        [Fact]
        public void PageTitleIsTheWindowTitle()
        {
            Assert.Equal("Client module", OnUi(() => MainWindow.instance.Text));
        }

        [Fact]
        public void EmptyCallOnlyLogsInvalidCommand()
        {
            // The log is shared by every test, so the warnings already there are counted first and
            // the wait is for exactly one more.
            int before = Log().Split('\n').Count(line => line.Contains("[WARNING] Invalid Command"));
            Run("__AC_ClientCall()");
            WaitFor(() => Log().Split('\n').Count(line => line.Contains("[WARNING] Invalid Command")) == before + 1);
        }

        [Fact]
        public void ShowMovesTheMainPageIntoASizedWindowThatHidesAndIsNotClosed()
        {
            Run("__AC_ClientCall('Show', '640', '480')");
            // The web view counts as moved once its form is no longer MainWindow and that new form
            // is visible.
            WaitFor(() => MainWindow.instance.webView.FindForm() != MainWindow.instance && MainWindow.instance.webView.FindForm().Visible);
            Form window = OnUi(() => MainWindow.instance.webView.FindForm());
            Assert.Equal(new Size(640, 480), OnUi(() => window.ClientSize));
            Assert.Equal("Client module", OnUi(() => window.Text));

            Run("__AC_ClientCall('Hide')");
            WaitFor(() => !window.Visible);

            Run("__AC_ClientCall('Show')");
            WaitFor(() => window.Visible);
            // After Close the window is neither visible nor disposed, so closing hides it, and
            // MainWindow stays hidden throughout.
            OnUi(() => { window.Close(); return 0; });
            Assert.False(OnUi(() => window.Visible || window.IsDisposed));
            Assert.False(OnUi(() => MainWindow.instance.Visible));
        }

        [Fact]
        public void ExecRunsCodeShowDevToolsOpensThemAndReloadMakesANewPage()
        {
            Callback executed = new Callback("executed");
            // The escaped quotes reach JavaScript as \' so the executed code is executed('code'),
            // which calls the registered callback.
            Run("__AC_ClientCall('Exec', 'executed(\\'code\\')')");
            Assert.Equal(new[] { "code" }, executed.Wait());

            TextWriter output = Console.Out;
            StringWriter devTools = new StringWriter();
            // Console output is redirected so the "[cef] devtools" line can be seen, then the
            // previous writer is put back.
            Console.SetOut(devTools);
            Run("__AC_ClientCall('ShowDevTools')");
            WaitFor(() => devTools.ToString().Contains("[cef] devtools"));
            Console.SetOut(output);

            CefV8Context page = OnUi(() => MainWindow.instance.webView.Browser.GetMainFrame().V8Context);
            Run("__AC_ClientCall('Reload')");
            // Reload counts as done once the main frame reports a V8 context object other than the
            // one captured before it.
            WaitFor(() => MainWindow.instance.webView.Browser.GetMainFrame().V8Context != page);
        }

        [Fact]
        public void StartAndOpenCallBackWhenTheProgramExits()
        {
            Callback started = new Callback("started");
            Callback opened = new Callback("opened");
            // Both commands run in one script, and each passes the name of the function to call
            // back when /bin/true exits.
            Run("__AC_ClientCall('Start', '/bin/true', '', '', 'started'); __AC_ClientCall('Open', '/bin/true', '', '', 'opened')");
            // Each callback arrives with no arguments.
            Assert.Empty(started.Wait());
            Assert.Empty(opened.Wait());
        }

        [Fact]
        public void UploadPostsHeaderThenFile()
        {
            string body = null;
            string server = "http://127.0.0.1:" + FreePort();
            Listen(server, context =>
            {
                // This runs on the listener thread; the body is read only after the callback, by
                // which time the request has been handled.
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Reply(context, "stored");
            });
            string source = Path.GetTempFileName();
            File.WriteAllText(source, "file");

            Callback uploaded = new Callback("uploaded");
            Run("__AC_ClientCall('Upload', '" + source + "', '" + server + "/upload', 'text/plain', 'header:', 'uploaded')");
            // The callback's first argument is null and the second is the server's reply text.
            Assert.Equal(new string[] { null, "stored" }, uploaded.Wait());
            Assert.Equal("header:file", body);
        }

        [Fact]
        public void DownloadIntoAFolderTakesTheNameFromContentDisposition()
        {
            string server = "http://127.0.0.1:" + FreePort();
            Listen(server, context =>
            {
                // The RFC 5987 filename* form is percent-decoded, so report%201.txt is saved as
                // "report 1.txt" inside the given folder.
                context.Response.AddHeader("Content-Disposition", "attachment; filename*=utf-8''report%201.txt");
                Reply(context, "report");
            });
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            Callback downloaded = new Callback("downloaded");
            Run("__AC_ClientCall('Download', '" + server + "/file', '" + folder + "', 'downloaded')");
            string path = Path.Combine(folder, "report 1.txt");
            Assert.Equal(new string[] { null, path }, downloaded.Wait());
            Assert.Equal("report", File.ReadAllText(path));
        }

        [Fact]
        public void SendWritesToTheNamedPipe()
        {
            // A GUID keeps the pipe name unique for each run.
            string pipe = "lantavan-" + Guid.NewGuid().ToString("N");
            using (NamedPipeServerStream server = new NamedPipeServerStream(pipe, PipeDirection.In))
            {
                // The wait for a connection starts before the command runs, so a client that
                // connects at once is not missed.
                IAsyncResult connection = server.BeginWaitForConnection(null, null);
                // The non-ASCII é checks that the text comes through the pipe unchanged.
                Run("__AC_ClientCall('Send', '" + pipe + "', 'héllo', '5000')");
                Assert.True(connection.AsyncWaitHandle.WaitOne(20000), "no connection");
                server.EndWaitForConnection(connection);
                // ReadToEnd returns only once the client closes its end of the pipe.
                Assert.Equal("héllo", new StreamReader(server).ReadToEnd());
            }
        }

        [Fact]
        public void WindowOpenMakesAWindowAtThePopupsPlaceAndSize()
        {
            string url = _client.Server + "/popup";
            // The left, top, width and height features are expected to become the new window's
            // Location and ClientSize.
            Run("window.open('" + url + "', 'popup', 'left=50,top=60,width=300,height=200')");
            WaitFor(() => Application.OpenForms.OfType<ClientWindow>().Any(form => form.webView.StartUrl == url && form.Visible));
            ClientWindow popup = OnUi(() => Application.OpenForms.OfType<ClientWindow>().First(form => form.webView.StartUrl == url));
            Assert.Equal(new Rectangle(50, 60, 300, 200), OnUi(() => new Rectangle(popup.Location, popup.ClientSize)));
        }

        [Fact]
        public void WindowPlaceIsRestoredForTheSameUrlInAnotherSession()
        {
            string url = _client.Server + "/state?sessionId=";
            // The forms are created and moved on the UI thread, which is where WinForms needs
            // them.
            Point place = OnUi(() =>
            {
                ClientWindow first = new ClientWindow(url + "a", false);
                first.Show();
                // The two URLs differ only in the sessionId value, and the second window is
                // expected to open where the first one was closed.
                first.Location = new Point(123, 77);
                first.Close();

                ClientWindow second = new ClientWindow(url + "b", false);
                second.Show();
                return second.Location;
            });
            Assert.Equal(new Point(123, 77), place);
        }

        [Fact]
        public void FailedMainPageLoadsAgainWithTheSessionIdFromTheDrive()
        {
            // Nothing listens on this port yet, so the first load fails.
            string server = "http://127.0.0.1:" + FreePort();
            // a malformed connection info is read again later, and stops nothing
            string info = File.ReadAllText(@"T:\.$CONN_INFO$.$$$");
            // The malformed connection info makes the client log an XmlException, and the retry
            // still goes ahead.
            File.WriteAllText(@"T:\.$CONN_INFO$.$$$", "<ConnInfo>");
            // The current log length marks where this test's output starts, so the Substring check
            // only searches lines written after it.
            int logged = Log().Length;
            OnUi(() =>
            {
                new ClientWindow(server + "/roiwebui/client_module?sessionId=old", true).Show();
                return 0;
            });
            WaitFor(() => Log().Contains(server + "/roiwebui/client_module?sessionId=old failed"));
            WaitFor(() => Log().Substring(logged).Contains("XmlException"));
            // Restoring the connection info lets the retry read session id "s 1" from the drive.
            File.WriteAllText(@"T:\.$CONN_INFO$.$$$", info);

            System.Collections.Concurrent.BlockingCollection<string> requests = new System.Collections.Concurrent.BlockingCollection<string>();
            // Listening only now means the request taken next comes from the retry, with the
            // escaped id from the drive instead of "old".
            Listen(server, context => requests.Add(context.Request.RawUrl));
            string request;
            Assert.True(requests.TryTake(out request, 20000));
            Assert.Equal("/roiwebui/client_module?sessionId=s%201", request);
        }
    }
}
