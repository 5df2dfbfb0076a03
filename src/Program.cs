/*
 * Each launch first offers itself to CEF, which returns an exit code for a sub-process. Otherwise
 * the arguments are read and CEF is started. A splash screen then runs the message loop while
 * Connection builds the start URL, which opens a MainWindow on the UI thread.
 */
using System;
using System.Windows.Forms;
using Xilium.CefGlue;

namespace LantaVan
{
    public class Program
    {
        public static bool ended = false;

        [STAThread]
        public static int Main(string[] args)
        {
            CefRuntime.Load();

            CefMainArgs mainArgs = new CefMainArgs(args);
            LantaVanCefApp app = new LantaVanCefApp();

            int exitCode = CefRuntime.ExecuteProcess(mainArgs, app, IntPtr.Zero);
            if (exitCode != -1)
            {
                // a CEF sub-process
                return exitCode;
            }

            foreach (string arg in args)
            {
                if (arg == "--debug")
                {
                    Log.debug = true;
                }
                else
                {
                    // Any argument other than --debug becomes Connection.drive; with several, the
                    // last one wins.
                    Connection.drive = arg;
                }
            }

            // With a multi-threaded message loop, CEF calls back on its own threads, which is why
            // the browser handlers marshal to the UI thread.
            CefRuntime.Initialize(mainArgs, new CefSettings { MultiThreadedMessageLoop = true }, app, IntPtr.Zero);

            SplashScreen splash = new SplashScreen();
            splash.Load += (sender, e) =>
            {
                Connection.BuildUrl(url => splash.BeginInvoke((Action)(() => { new MainWindow(url); })));
            };
            Application.Run(splash);

            ended = true;
            CefRuntime.Shutdown();
            return 0;
        }
    }
}
