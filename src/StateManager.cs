/*
 * Remembers window bounds per URL in a tab-separated file under the application data folder. Save
 * rewrites the whole file with one entry replaced, and Restore applies a saved entry to the form.
 * Any failure in either is logged and otherwise ignored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LantaVan
{
    class StateManager
    {
        // one line a url: the url without its query, then x, y, width, height and maximized
        public static void Save(Form form, string url)
        {
            try
            {
                // For a minimized or maximized form, RestoreBounds gives its normal-size
                // rectangle, which is the one worth saving.
                Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
                Dictionary<string, string> states = Read();
                states[Key(url)] = String.Join("\t", bounds.X, bounds.Y, bounds.Width, bounds.Height, form.WindowState == FormWindowState.Maximized);

                Directory.CreateDirectory(Folders.ApplicationData());
                File.WriteAllLines(FilePath(), states.Select(state => state.Key + "\t" + state.Value));
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        public static void Restore(Form form, string url)
        {
            try
            {
                string state;
                if (Read().TryGetValue(Key(url), out state))
                {
                    string[] values = state.Split('\t');
                    // Without Manual, Windows Forms picks its own start location and ignores the
                    // assigned bounds.
                    form.StartPosition = FormStartPosition.Manual;
                    form.Bounds = new Rectangle(int.Parse(values[0]), int.Parse(values[1]), int.Parse(values[2]), int.Parse(values[3]));
                    if (bool.Parse(values[4]))
                    {
                        form.WindowState = FormWindowState.Maximized;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        private static Dictionary<string, string> Read()
        {
            Dictionary<string, string> states = new Dictionary<string, string>();
            if (File.Exists(FilePath()))
            {
                foreach (string line in File.ReadAllLines(FilePath()))
                {
                    // Splitting only at the first tab keeps the state fields together. Lines with
                    // no tab are skipped, and a later duplicate key wins.
                    string[] parts = line.Split(new char[] { '\t' }, 2);
                    if (parts.Length == 2)
                    {
                        states[parts[0]] = parts[1];
                    }
                }
            }
            return states;
        }

        private static string Key(string url)
        {
            // Dropping the query lets the same page opened with another sessionId share one entry.
            return url.Split('?')[0];
        }

        private static string FilePath()
        {
            return Path.Combine(Folders.ApplicationData(), "windows.txt");
        }
    }
}
