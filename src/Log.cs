/*
 * Appends timestamped lines to client.log in the current working directory. Errors are also shown
 * in a message box, and debug lines are written only while the static debug flag is set. The
 * exception overloads log the full ToString text, including the stack trace.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace LantaVan
{
    class Log
    {
        public static bool debug = false;

        public static void Error(Exception e)
        {
            Error(e.ToString());
        }

        public static void Warning(Exception e)
        {
            Warning(e.ToString());
        }

        public static void Debug(Exception e)
        {
            Debug(e.ToString());
        }


        public static void Error(string message)
        {
            WriteLog("ERROR", message);
            MessageBox.Show(message, "lantaVan", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        public static void Warning(string message)
        {
            WriteLog("WARNING", message);
        }

        public static void Debug(string message)
        {
            if (!debug)
            {
                return;
            }

            WriteLog("DEBUG", message);
        }


        private static void WriteLog(string severity, string message)
        {
            try
            {
                using (StreamWriter w = File.AppendText("client.log"))
                {
                    // Each line holds a sortable UTC timestamp in invariant culture, then the
                    // severity in brackets, then the message. Any write failure, such as a locked
                    // file, is dropped so that logging itself does not throw.
                    w.WriteLine(DateTime.UtcNow.ToString("s", System.Globalization.CultureInfo.InvariantCulture) + " [" + severity + "] " + message);
                }
            }
            catch (Exception)
            {
                // ignore errors
            }
        }
    }
}
