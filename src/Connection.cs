/*
 * Finds the network drive that holds a connection info file, reads session and server details from
 * that XML, and hands them to callers on background threads. BuildUrl polls every five seconds
 * until both a session id and a server are known, then passes a client module URL carrying the
 * session id. Reconnect waits five seconds before each poll and passes only the session id. Both
 * loops return without calling back once Program.ended is set. The drive letter is cached in a
 * shared static field after the first successful search.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Runtime.InteropServices;
using System.Xml;

namespace LantaVan
{
    class Connection
    {
        /// <summary>
        /// Null until FindDrive succeeds; after that it is cut to a single letter such as "Z", to
        /// which ":" or ":\" is appended.
        /// </summary>
        public static string drive = null;

        [DllImport("mpr.dll", EntryPoint = "WNetGetConnection", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);


        public static void BuildUrl(Action<string> callback)
        {
            new Thread(new ThreadStart(delegate
            {
                while (true)
                {
                    if (Program.ended)
                    {
                        return;
                    }

                    XmlDocument connectionInfo = GetConnectionInfo();
                    if (connectionInfo != null)
                    {
                        string sessionId = GetSessionId(connectionInfo);
                        string server = GetServer(connectionInfo);
                        if (sessionId != null && server != null)
                        {
                            callback(AddParameter(server + "/roiwebui/client_module", "sessionId", sessionId));
                            return;
                        }
                    }
                    Thread.Sleep(5000);
                }
            })).Start();
        }

        public static void Reconnect(Action<string> callback)
        {
            new Thread(new ThreadStart(delegate
            {
                while (true)
                {
                    if (Program.ended)
                    {
                        return;
                    }

                    // The wait comes before the first read, unlike BuildUrl, so the first attempt
                    // happens five seconds after the call.
                    Thread.Sleep(5000);
                    XmlDocument connectionInfo = GetConnectionInfo();
                    if (connectionInfo != null)
                    {
                        String sessionId = GetSessionId(connectionInfo);
                        if (sessionId != null)
                        {
                            callback(sessionId);
                            break;
                        }
                    }
                }
            })).Start();
        }

        private static string AddParameter(string url, string parameter, string value)
        {
            // The separator depends on whether a query already exists; only the value is escaped,
            // so parameter names must already be URL-safe.
            if (url.Contains('?'))
            {
                return url + '&' + parameter + '=' + Uri.EscapeDataString(value);
            }
            return url + '?' + parameter + '=' + Uri.EscapeDataString(value);
        }

        private static string GetSessionId(XmlDocument connectionInfo)
        {
            return ReadText(connectionInfo, "//ConnInfo/WSSessionId/text()");
        }

        /// <summary>
        /// Prefers a host taken from the drive's remote name, combined with the file's Protocol and
        /// optional Port. If Protocol is missing, no host is found or anything throws, it falls
        /// back to the file's Server value, which may itself be null.
        /// </summary>
        private static string GetServer(XmlDocument connectionInfo)
        {
            string protocol = ReadText(connectionInfo, "//ConnInfo/Protocol/text()");
            string port = ReadText(connectionInfo, "//ConnInfo/Port/text()");

            if (protocol != null)
            {
                try
                {
                    StringBuilder sb = new StringBuilder(512);
                    int size = sb.Capacity;
                    // The return code is ignored. If nothing is written into the builder, the
                    // empty remote name makes new Uri throw below, which leads to the Server
                    // fallback.
                    WNetGetConnection(drive + ":", sb, ref size);
                    string remoteName = sb.ToString();

                    string host = null;
                    if (remoteName.Contains("\\DavWWWRoot"))
                    {
                        // Win 8
                        foreach (string part in remoteName.Split(new char[] { '\\', '@' }))
                        {
                            if (part.Length > 0)
                            {
                                host = part;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Win 10
                        host = new Uri(remoteName).Host;
                    }

                    if (host != null)
                    {
                        return protocol + "://" + host + (port == null ? "" : ":" + port);
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }

            return ReadText(connectionInfo, "//ConnInfo/Server/text()");
        }

        /// <summary>
        /// Returns null when no drive is found, when the file is absent or when it fails to parse,
        /// and logs parse failures as warnings. Once drive is set it is not searched again, so
        /// later calls return null until the file reappears on that same letter.
        /// </summary>
        private static XmlDocument GetConnectionInfo()
        {
            if (drive == null)
            {
                drive = FindDrive();
            }

            if (drive == null)
            {
                return null;
            }

            if (drive.Length > 0)
            {
                // DriveInfo names look like "Z:\", so only "Z" is kept and the later
                // concatenations can add their own colon.
                drive = drive.Substring(0, 1);
            }

            if (!HasConnectionInfo(drive + ":\\"))
            {
                return null;
            }

            string path = drive + ":\\.$CONN_INFO$.$$$";
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities referenced by the
            // file.
            doc.XmlResolver = null;
            try
            {
                doc.Load(path);
            }
            catch (Exception e)
            {
                Log.Warning(e);
                return null;
            }
            return doc;
        }

        /// <summary>
        /// Returns the first network drive, in enumeration order, whose root holds the info file; a
        /// drive that throws while being queried is skipped.
        /// </summary>
        private static string FindDrive()
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo d in drives)
            {
                try
                {
                    if (d.DriveType == DriveType.Network && HasConnectionInfo(d.Name))
                    {
                        return d.Name;
                    }
                }
                catch
                {
                    // ignore errors
                }
            }
            return null;
        }

        /// <summary>
        /// driveName must already end in a separator, such as "Z:\", because the file name is
        /// appended to it directly.
        /// </summary>
        private static bool HasConnectionInfo(string driveName)
        {
            // Windows 7 does not mount the drives at session start.
            // So we reconnect the drive (by lazy accessing it).
            // Anyway: This change is not critical.
            Reconnect(driveName);

            string path = driveName + ".$CONN_INFO$.$$$";
            return File.Exists(path);
        }

        private static void Reconnect(string driveName)
        {
            try
            {
                // Opening and closing the file is enough to touch the mapped drive. A missing file
                // or any other failure is ignored here, because File.Exists decides the result.
                FileStream stream = File.OpenRead(driveName + ".$CONN_INFO$.$$$");
                stream.Close();
            }
            catch (Exception) {
                // ignore errors
            }
        }
        /// <summary>
        /// The selectors end in text(), so the node's Value is the element's text; the method
        /// returns null when the element or its text is absent.
        /// </summary>
        private static string ReadText(XmlDocument doc, string selector)
        {
            XmlNode n = doc.SelectSingleNode(selector);
            if (n != null)
            {
                return n.Value;
            }
            return null;
        }
    }
}
