/*
 * Asks the user to confirm, then for each listed Revit version deletes the add-in manifest from
 * the per-user and the machine-wide add-in folders, and recursively deletes the product's
 * per-version data folder. Versions where something was removed are collected for the report,
 * while data folders that could not be deleted are collected separately. A final message box
 * combines both lists and switches to a warning icon when any folder remains.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace ZalsaTo
{
    internal static class UninstallProgram
    {
        /// <summary>
        /// Each entry becomes both the add-in folder name and the "Revit"+version data folder
        /// suffix, so adding a year extends every deletion step.
        /// </summary>
        private static readonly string[] CandidateVersions = { "2020", "2021", "2022", "2023", "2024", "2025", "2026" };
        private const string ProductName = "SMOB";

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var result = MessageBox.Show(
                "Do you want to completely uninstall SMOB from all Autodesk Revit versions (2020 - 2026)?\n\n" +
                "Your license and custom settings will be safely preserved.",
                "SMOB Uninstaller",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            // Any answer other than Yes exits before touching the file system.
            if (result != DialogResult.Yes) return;

            var removedVersions = new List<string>();
            var keptDirectories = new List<string>();

            foreach (string version in CandidateVersions)
            {
                bool fileRemoved = false;

                // 1. User AppData manifest
                string userManifest = UserManifestPath(version);
                if (TryDelete(userManifest)) fileRemoved = true;

                // 2. ProgramData manifest
                string programDataManifest = ProgramDataManifestPath(version);
                if (TryDelete(programDataManifest)) fileRemoved = true;

                // 3. ProgramData application directory
                string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductName, "Revit" + version);
                if (Directory.Exists(dataDir))
                {
                    // The folder counts as found even when deletion fails, so that failure is
                    // reported through keptDirectories rather than silently ignored.
                    if (!TryDeleteDirectory(dataDir)) keptDirectories.Add(dataDir);
                    fileRemoved = true;
                }

                // A version whose data folder failed is left out of the success list even if its
                // manifests were deleted. For example, if 2023's manifest is removed but its
                // folder is locked, "Revit 2023" appears only under the failed folders.
                if (fileRemoved && !keptDirectories.Contains(dataDir))
                {
                    removedVersions.Add("Revit " + version);
                }
            }

            string message = removedVersions.Count == 0
                ? "No installed SMOB add-in files were found in Autodesk Revit add-in directories."
                : "SMOB add-in has been cleanly uninstalled from:\n\n• " + String.Join("\n• ", removedVersions) + "\n\nPlease restart Autodesk Revit if it is open.";
            if (keptDirectories.Count > 0)
            {
                // The failure list comes first, and the success text is appended only when at
                // least one version was removed.
                message = "SMOB could not remove these folders; close Autodesk Revit and run the uninstaller again:\n\n• " + String.Join("\n• ", keptDirectories) + (removedVersions.Count == 0 ? "" : "\n\n" + message);
            }

            MessageBox.Show(
                message,
                "SMOB Uninstaller",
                MessageBoxButtons.OK,
                keptDirectories.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        private static string UserManifestPath(string version)
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Autodesk", "Revit", "Addins", version, "SMOB.addin");
        }

        private static string ProgramDataManifestPath(string version)
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Autodesk", "Revit", "Addins", version, "SMOB.addin");
        }

        /// <summary>
        /// Returns true only when the file existed and File.Delete did not throw. A missing file or
        /// any exception gives false, and errors are swallowed.
        /// </summary>
        private static bool TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Deletes recursively and returns false on any exception, or when the folder no longer
        /// exists at this check.
        /// </summary>
        private static bool TryDeleteDirectory(string dirPath)
        {
            try
            {
                if (Directory.Exists(dirPath))
                {
                    Directory.Delete(dirPath, true);
                    return true;
                }
            }
            catch { }
            return false;
        }
    }
}
