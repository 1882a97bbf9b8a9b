/*
 * Keeps the translation provider in a key=value text file inside a folder under the user's roaming
 * application data. Load starts from the default values and ignores any error while reading. Save
 * creates the folder and overwrites the file. Export writes the translation results to a new CSV
 * file in a subfolder of the same folder and returns its path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App.Translation
{
    internal class AppSettings
    {
        private static readonly string SettingsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Resources.UiStrings.aX());
        private static readonly string SettingsFile = Path.Combine(SettingsDirectory, Resources.UiStrings.Oi());

        public string Provider = Resources.UiStrings.Oh();

        /// <summary>
        /// Missing, unreadable or broken files never throw from here; the defaults are returned
        /// instead.
        /// </summary>
        public static AppSettings Load()
        {
            AppSettings settings = new AppSettings();

            try
            {
                if (!File.Exists(SettingsFile))
                    return settings;

                foreach (string line in File.ReadAllLines(SettingsFile))
                {
                    int separator = line.IndexOf('=');
                    // Skips lines with no '=' (IndexOf gives -1) and lines whose key would be
                    // empty ('=' at index 0).
                    if (separator <= 0)
                        continue;

                    string key = line.Substring(0, separator).Trim();
                    string value = line.Substring(separator + 1).Trim();

                    if (key == Resources.UiStrings.OH())
                        settings.Provider = value;
                }
            }
            catch
            {
                // Keep default settings when local settings are damaged.
            }

            return settings;
        }

        public void Save()
        {
            // Does nothing if the folder already exists.
            Directory.CreateDirectory(SettingsDirectory);

            List<string> lines = new List<string>();
            lines.Add(Resources.UiStrings.OI() + Provider);

            // Replaces the whole file each time; only the provider line is written.
            File.WriteAllLines(SettingsFile, lines.ToArray(), Encoding.UTF8);
        }

        /// <summary>
        /// Encrypts with DPAPI in CurrentUser scope and returns Base64, so only the same Windows
        /// user can decrypt it. Empty or null input gives an empty string.
        /// </summary>
        private static string ProtectValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            byte[] plain = Encoding.UTF8.GetBytes(value);
            byte[] protectedBytes = ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// Invalid Base64, or data that cannot be decrypted for this user, gives an empty string
        /// instead of an exception.
        /// </summary>
        private static string UnprotectValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            try
            {
                byte[] protectedBytes = Convert.FromBase64String(value);
                byte[] plain = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plain);
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    internal static class TranslationExporter
    {
        public static string ExportTranslations(TranslationStats stats, IList<TranslationItem> items)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Resources.UiStrings.aX(), Resources.UiStrings.OJ());
            Directory.CreateDirectory(folder);

            // The file name includes the current local time in a format taken from resources, so
            // exports made at different times get separate files.
            string path = Path.Combine(folder, Resources.UiStrings.Oj() + DateTime.Now.ToString(Resources.UiStrings.mQ()) + Resources.UiStrings.OK());

            List<string> lines = new List<string>();
            lines.Add(Resources.UiStrings.Ok());

            foreach (TranslationItem item in items)
            {
                lines.Add(Quote(item.ElementIdText) + Resources.UiStrings.hN() +
                    Quote(item.Category) + Resources.UiStrings.hN() +
                    Quote(item.Original) + Resources.UiStrings.hN() +
                    Quote(item.Translation) + Resources.UiStrings.hN() +
                    Quote(item.Status));
            }

            // UTF8Encoding(true) writes a byte order mark at the start of the file.
            File.WriteAllLines(path, lines.ToArray(), new UTF8Encoding(true));

            return path;
        }

        /// <summary>
        /// Treats null as empty. Before the value is wrapped in the quote string, every occurrence
        /// of that string inside it is replaced with the hm() string.
        /// </summary>
        private static string Quote(string value)
        {
            if (value == null)
                value = string.Empty;

            return Resources.UiStrings.hn() + value.Replace(Resources.UiStrings.hn(), Resources.UiStrings.hm()) + Resources.UiStrings.hn();
        }
    }
}
