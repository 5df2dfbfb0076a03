/*
 * Builds two per-user paths: a "velrito core\LantaVan" folder under roaming application data, and
 * a Downloads folder under the UserProfile environment variable. Neither folder is created here.
 */
using System;
using System.IO;

namespace LantaVan
{
    class Folders
    {
        public static string ApplicationData()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Path.Combine("velrito core", "LantaVan"));
        }

        public static string Downloads()
        {
            // http://stackoverflow.com/a/570960
            return Path.Combine(Environment.GetEnvironmentVariable("UserProfile"), "Downloads");
        }
    }
}
