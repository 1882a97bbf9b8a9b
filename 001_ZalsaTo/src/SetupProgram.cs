/*
 * Installs an embedded add-in DLL into one or more Revit versions that the user picks. Main stops
 * at once while any process named Revit is running. It then calls DiscoverTargets, which matches
 * CandidateVersions against the assembly's manifest resources, and InstallSelectionForm lets the
 * user tick targets. Install runs once for each ticked target: it takes the install folder from an
 * existing .addin manifest when that manifest names an assembly, backs up the current files,
 * extracts the payload resources, and writes a manifest for Revit plus a copy beside the DLL. Any
 * exception ends the whole run with one error box, and targets already installed stay in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace ZalsaTo
{
    internal static class SetupProgram
    {
        /// <summary>
        /// Used as the caption of every message box that Main shows.
        /// </summary>
        public const string ProductName = "SMOB v1.25";
        /// <summary>
        /// Written in braces as the AddInId of every manifest BuildManifest produces, so all
        /// versions and both manifest folders share one id.
        /// </summary>
        private const string AddinGuid = "47F5D2A8-3DF6-4F92-88B4-63F61A1F5C35";
        /// <summary>
        /// DiscoverTargets checks these in this order, which is also the order of the rows in the
        /// selection list.
        /// </summary>
        public static readonly string[] CandidateVersions = { "2020", "2021", "2022", "2023", "2024", "2025", "2026" };

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                // Checked before anything else, so nothing is written while a Revit process is
                // open.
                if (IsRevitRunning())
                {
                    MessageBox.Show("Revit is currently running. Please close all Autodesk Revit instances before continuing the installation.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                var discoveredTargets = DiscoverTargets();
                if (discoveredTargets.Count == 0)
                {
                    MessageBox.Show("No compatible Revit target versions found in this installer package.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                using (var selectionForm = new InstallSelectionForm(discoveredTargets))
                {
                    // Closing the window, pressing Cancel or ending with an empty selection all
                    // finish the run with no changes and no message.
                    if (selectionForm.ShowDialog() != DialogResult.OK || selectionForm.SelectedTargets.Count == 0)
                    {
                        return; // user cancelled
                    }

                    var installedVersions = new List<string>();
                    // Targets install one after another. An exception from any Install jumps to
                    // the catch below, so later targets are skipped, while earlier ones stay
                    // installed and are not reported.
                    foreach (var target in selectionForm.SelectedTargets)
                    {
                        Install(target);
                        installedVersions.Add("Revit " + target.Version);
                    }

                    MessageBox.Show(
                        "Successfully installed/updated SMOB for:\n\n• " + string.Join("\n• ", installedVersions) + "\n\nPlease launch Revit to use SMOB add-in.",
                        ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Installation failed:\n\n" + ex.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static bool IsRevitRunning()
        {
            return Process.GetProcessesByName("Revit").Length > 0;
        }

        /// <summary>
        /// A candidate version becomes a target when its own payload resource exists, or when any
        /// unversioned payload exists at all. With only an unversioned payload embedded, all seven
        /// candidate versions are offered. RevitInstalled and ExistingManifestPath only steer the
        /// default ticks and labels; they never exclude a version.
        /// </summary>
        private static List<InstallTarget> DiscoverTargets()
        {
            var targets = new List<InstallTarget>();
            var resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();

            foreach (string version in CandidateVersions)
            {
                string payloadName = PayloadName(version);
                bool hasPayload = resourceNames.Contains(payloadName);

                if (!hasPayload)
                {
                    if (resourceNames.Any(IsUnversionedPayload))
                    {
                        hasPayload = true;
                    }
                }

                if (hasPayload)
                {
                    bool revitInstalled = Directory.Exists(RevitInstallDir(version));
                    string existingManifest = FindExistingManifest(version);
                    targets.Add(new InstallTarget(version, revitInstalled, existingManifest));
                }
            }

            return targets;
        }

        /// <summary>
        /// The order matters: the manifest path decides the install folder, the backup copies old
        /// files before WriteResource overwrites them, and the manifests are written last so they
        /// point at a DLL already in place.
        /// </summary>
        private static void Install(InstallTarget target)
        {
            // When discovery found no manifest, the per-user path is used. That file does not
            // exist yet, so ResolveInstallDir falls back to the ProgramData folder.
            string manifestPath = string.IsNullOrEmpty(target.ExistingManifestPath)
                ? DefaultUserManifestPath(target.Version)
                : target.ExistingManifestPath;

            string installDir = ResolveInstallDir(target, manifestPath);
            Directory.CreateDirectory(installDir);

            BackupCurrentVersion(target.Version, installDir, manifestPath);

            string dllPath = Path.Combine(installDir, "CYSAREX.dll");
            string uninstallPath = Path.Combine(installDir, "uninstall.exe");

            string payloadName = PayloadName(target.Version);
            var resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();

            // Mirrors DiscoverTargets: the versioned resource wins, otherwise the first
            // unversioned one is used, and null here means neither exists.
            if (!resourceNames.Contains(payloadName))
            {
                payloadName = resourceNames.FirstOrDefault(IsUnversionedPayload);
            }

            if (string.IsNullOrEmpty(payloadName))
            {
                throw new InvalidOperationException("No embedded CYSAREX.dll payload found for Revit " + target.Version);
            }

            WriteResource(payloadName, dllPath);

            // The uninstaller and logo are optional resources; when one is absent, any copy left
            // by an earlier install stays untouched.
            if (resourceNames.Contains("Payload.uninstall.exe"))
            {
                WriteResource("Payload.uninstall.exe", uninstallPath);
            }

            if (resourceNames.Contains("Payload.smob_logo.jpg"))
            {
                WriteResource("Payload.smob_logo.jpg", Path.Combine(installDir, "smob_logo.jpg"));
            }

            // Write the Add-in manifest in one channel directory: the all-users one when the existing manifest is there, else the
            // user's, removing an all-users copy that an earlier install left beside it
            string primaryManifestPath = DefaultUserManifestPath(target.Version);
            string primaryDir = Path.GetDirectoryName(primaryManifestPath);
            // The per-user Addins folder is created even when the manifest goes to ProgramData.
            Directory.CreateDirectory(primaryDir);
            string pdManifestPath = DefaultProgramDataManifestPath(target.Version);
            // This is plain string equality, so only a manifest found at exactly the ProgramData
            // path selects the all-users branch.
            if (manifestPath != pdManifestPath)
            {
                File.WriteAllText(primaryManifestPath, BuildManifest(dllPath), Encoding.UTF8);
                TryDelete(pdManifestPath);
            }
            else
            {
                // A failure writing the ProgramData manifest, for example from missing write
                // rights, is swallowed, so the run can report success with that manifest
                // unchanged.
                try
                {
                    string pdManifestDir = Path.GetDirectoryName(pdManifestPath);
                    Directory.CreateDirectory(pdManifestDir);
                    File.WriteAllText(pdManifestPath, BuildManifest(dllPath), Encoding.UTF8);
                }
                catch
                {
                    // Best effort only
                }
            }

            // This copy beside the DLL is separate from the Addins manifests; BackupCurrentVersion
            // saves it on the next run.
            File.WriteAllText(Path.Combine(installDir, "SMOB.addin"), BuildManifest(dllPath), Encoding.UTF8);

            // Remove legacy standalone Family Category Saver components
            RemoveLegacyFamilySaver(primaryDir);
        }

        /// <summary>
        /// Example: a manifest in ...\Addins\2023 whose Assembly is SMOB\CYSAREX.dll yields
        /// ...\Addins\2023\SMOB. An absolute Assembly path makes Path.Combine ignore the manifest
        /// folder, so that path's own folder is returned. A missing file, unreadable XML or blank
        /// Assembly falls back to ProgramData\SMOB\Revit plus the version.
        /// </summary>
        private static string ResolveInstallDir(InstallTarget target, string manifestPath)
        {
            if (!string.IsNullOrEmpty(manifestPath) && File.Exists(manifestPath))
            {
                string assemblyPathFromManifest = ReadAssemblyPathFromManifest(manifestPath);
                if (!string.IsNullOrWhiteSpace(assemblyPathFromManifest))
                {
                    return Path.GetDirectoryName(Path.Combine(Path.GetDirectoryName(manifestPath), assemblyPathFromManifest));
                }
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SMOB", "Revit" + target.Version);
        }

        /// <summary>
        /// For version 2023 this gives Payload.Revit2023.CYSAREX.dll.
        /// </summary>
        private static string PayloadName(string version)
        {
            return "Payload.Revit" + version + ".CYSAREX.dll";
        }

        // The fallback payload carries no Revit version, so it never stands in for a versioned build.
        private static bool IsUnversionedPayload(string resourceName)
        {
            // Example: Payload.CYSAREX.dll matches, while Payload.Revit2023.CYSAREX.dll and
            // Payload.uninstall.exe do not.
            return resourceName.StartsWith("Payload.") && !resourceName.StartsWith("Payload.Revit") && resourceName.EndsWith(".CYSAREX.dll");
        }

        /// <summary>
        /// Used only as an existence check that marks a target as installed, so a Revit placed in
        /// another folder reads as not installed.
        /// </summary>
        private static string RevitInstallDir(string version)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Autodesk", "Revit " + version);
        }

        private static string DefaultUserManifestPath(string version)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins", version, "SMOB.addin");
        }

        private static string DefaultProgramDataManifestPath(string version)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "Revit", "Addins", version, "SMOB.addin");
        }

        /// <summary>
        /// The per-user manifest takes precedence when both exist; null means neither was found.
        /// </summary>
        private static string FindExistingManifest(string version)
        {
            string userPath = DefaultUserManifestPath(version);
            if (File.Exists(userPath)) return userPath;

            string commonPath = DefaultProgramDataManifestPath(version);
            if (File.Exists(commonPath)) return commonPath;

            return null;
        }

        /// <summary>
        /// Takes the trimmed text of the first Assembly element anywhere in the document. A missing
        /// file, malformed XML or no such element all give null.
        /// </summary>
        private static string ReadAssemblyPathFromManifest(string manifestPath)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(manifestPath);
                var node = xmlDoc.SelectSingleNode("//Assembly");
                if (node != null)
                {
                    return node.InnerText.Trim();
                }
            }
            catch
            {
                // Ignore parse errors
            }
            return null;
        }

        /// <summary>
        /// Copies into a new folder under installDir named from a fixed prefix, the version and a
        /// yyyyMMdd_HHmmss timestamp, so runs in different seconds get separate folders. The folder
        /// is created even when there is nothing to copy. The Revit manifest is saved as
        /// SMOB.revit.addin so it does not clash with the SMOB.addin copy, and any failure is
        /// ignored so the install proceeds without a backup.
        /// </summary>
        private static void BackupCurrentVersion(string version, string installDir, string manifestPath)
        {
            try
            {
                string backupDir = Path.Combine(installDir, "backup", "before_v1.24_revit" + version + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
                Directory.CreateDirectory(backupDir);

                CopyIfExists(Path.Combine(installDir, "CYSAREX.dll"), Path.Combine(backupDir, "CYSAREX.dll"));
                CopyIfExists(Path.Combine(installDir, "uninstall.exe"), Path.Combine(backupDir, "uninstall.exe"));
                CopyIfExists(Path.Combine(installDir, "SMOB.addin"), Path.Combine(backupDir, "SMOB.addin"));
                CopyIfExists(manifestPath, Path.Combine(backupDir, "SMOB.revit.addin"));
            }
            catch
            {
                // Non-fatal
            }
        }

        private static void CopyIfExists(string source, string destination)
        {
            // Missing sources are skipped silently, so a first install backs up nothing.
            if (!string.IsNullOrEmpty(source) && File.Exists(source))
            {
                File.Copy(source, destination, true);
            }
        }

        /// <summary>
        /// FileMode.Create replaces an existing file at outputPath. A file held open by another
        /// process makes this throw, which stops the whole run in Main.
        /// </summary>
        private static void WriteResource(string resourceName, string outputPath)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream resource = assembly.GetManifestResourceStream(resourceName))
            {
                if (resource == null)
                {
                    throw new InvalidOperationException("Missing embedded resource: " + resourceName);
                }

                using (FileStream fs = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    resource.CopyTo(fs);
                }
            }
        }

        /// <summary>
        /// SecurityElement.Escape turns XML-special characters in the path into entities, so a
        /// folder named A&amp;B still yields well-formed XML. File.WriteAllText with Encoding.UTF8
        /// writes a byte order mark ahead of this text.
        /// </summary>
        private static string BuildManifest(string dllPath)
        {
            string escaped = SecurityElement.Escape(dllPath);
            return "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"no\"?>\r\n" +
                   "<RevitAddIns>\r\n" +
                   "  <AddIn Type=\"Application\">\r\n" +
                   "    <Name>SMOB</Name>\r\n" +
                   "    <Assembly>" + escaped + "</Assembly>\r\n" +
                   "    <AddInId>{" + AddinGuid + "}</AddInId>\r\n" +
                   "    <FullClassName>CYSAREX.App</FullClassName>\r\n" +
                   "    <VendorId>SMOB</VendorId>\r\n" +
                   "    <VendorDescription>SMOB</VendorDescription>\r\n" +
                   "  </AddIn>\r\n" +
                   "</RevitAddIns>\r\n";
        }

        /// <summary>
        /// Install passes only the per-user Addins folder, so legacy files in the ProgramData
        /// Addins folder are left alone. Failures are ignored.
        /// </summary>
        private static void RemoveLegacyFamilySaver(string manifestDir)
        {
            TryDelete(Path.Combine(manifestDir, "LANDERO_Family_Category_Saver.addin"));
            string saverDir = Path.Combine(manifestDir, "LANDERO_Family_Category_Saver");
            try
            {
                if (Directory.Exists(saverDir))
                {
                    Directory.Delete(saverDir, true);
                }
            }
            catch
            {
                // Best effort
            }
        }

        /// <summary>
        /// Errors such as denied access are swallowed, so callers cannot tell whether the file was
        /// removed.
        /// </summary>
        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
                // Best effort
            }
        }
    }

    /// <summary>
    /// Read-only description of one offered version. The selection form displays it through
    /// ToString, and Install reads Version and ExistingManifestPath.
    /// </summary>
    internal class InstallTarget
    {
        public string Version { get; private set; }
        public bool RevitInstalled { get; private set; }
        public string ExistingManifestPath { get; private set; }

        public InstallTarget(string version, bool revitInstalled, string existingManifestPath)
        {
            Version = version;
            RevitInstalled = revitInstalled;
            ExistingManifestPath = existingManifestPath;
        }

        /// <summary>
        /// The CheckedListBox shows this text for each row, and an installed Revit outranks an
        /// existing manifest in the label.
        /// </summary>
        public override string ToString()
        {
            if (RevitInstalled)
            {
                return "Revit " + Version + "  (Installed on System)";
            }
            if (!string.IsNullOrEmpty(ExistingManifestPath))
            {
                return "Revit " + Version + "  (Existing Add-in detected)";
            }
            return "Revit " + Version;
        }
    }

    /// <summary>
    /// Modal checklist dialog. SelectedTargets is filled only when Install is pressed with at least
    /// one row ticked, and Main reads it after ShowDialog returns OK.
    /// </summary>
    internal class InstallSelectionForm : Form
    {
        private readonly CheckedListBox _listBox;

        public List<InstallTarget> SelectedTargets { get; private set; }

        public InstallSelectionForm(List<InstallTarget> targets)
        {
            Text = "SMOB Add-in Setup (Revit 2020 - 2026)";
            Width = 460;
            Height = 360;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            Font = new Font("Segoe UI", 9.25f, FontStyle.Regular);
            BackColor = Color.FromArgb(248, 249, 250);
            SelectedTargets = new List<InstallTarget>();

            var headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 60,
                BackColor = Color.FromArgb(16, 110, 190),
                Padding = new Padding(16, 12, 16, 12)
            };

            var headerLabel = new Label
            {
                Text = "SMOB Multi-Version Installer",
                Font = new Font("Segoe UI", 11.5f, FontStyle.Bold),
                ForeColor = Color.White,
                AutoSize = true,
                Location = new Point(14, 10)
            };

            var subLabel = new Label
            {
                Text = "Select the Autodesk Revit versions to install / update SMOB:",
                Font = new Font("Segoe UI", 8.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(220, 240, 255),
                AutoSize = true,
                Location = new Point(15, 33)
            };

            headerPanel.Controls.Add(headerLabel);
            headerPanel.Controls.Add(subLabel);

            _listBox = new CheckedListBox
            {
                Location = new Point(16, 75),
                Width = 412,
                Height = 175,
                CheckOnClick = true,
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Regular)
            };

            bool anyAutoChecked = false;
            foreach (var target in targets)
            {
                // Rows are pre-ticked when Revit or a previous manifest is present. If no row
                // qualifies, every row is ticked instead, so a non-empty list never opens with
                // nothing ticked.
                bool shouldCheck = target.RevitInstalled || !string.IsNullOrEmpty(target.ExistingManifestPath);
                _listBox.Items.Add(target, shouldCheck);
                if (shouldCheck) anyAutoChecked = true;
            }

            if (!anyAutoChecked && _listBox.Items.Count > 0)
            {
                for (int i = 0; i < _listBox.Items.Count; i++)
                {
                    _listBox.SetItemChecked(i, true);
                }
            }

            var footerPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 55,
                BackColor = Color.FromArgb(240, 242, 245),
                Padding = new Padding(16, 10, 16, 10)
            };

            var btnSelectAll = new Button
            {
                Text = "Select All",
                Location = new Point(16, 12),
                Size = new Size(85, 30),
                FlatStyle = FlatStyle.System
            };
            btnSelectAll.Click += delegate
            {
                for (int i = 0; i < _listBox.Items.Count; i++)
                {
                    _listBox.SetItemChecked(i, true);
                }
            };

            var btnInstall = new Button
            {
                Text = "Install",
                Location = new Point(238, 12),
                Size = new Size(95, 30),
                BackColor = Color.FromArgb(16, 110, 190),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat
            };
            btnInstall.FlatAppearance.BorderSize = 0;
            btnInstall.Click += InstallButton_Click;

            // Setting DialogResult on the button makes a click close the dialog with Cancel, with
            // no handler needed.
            var btnCancel = new Button
            {
                Text = "Cancel",
                Location = new Point(341, 12),
                Size = new Size(85, 30),
                DialogResult = DialogResult.Cancel,
                FlatStyle = FlatStyle.System
            };

            footerPanel.Controls.Add(btnSelectAll);
            footerPanel.Controls.Add(btnInstall);
            footerPanel.Controls.Add(btnCancel);

            Controls.Add(_listBox);
            Controls.Add(headerPanel);
            Controls.Add(footerPanel);
        }

        /// <summary>
        /// Rebuilds SelectedTargets from the ticked rows on every click, so an earlier attempt
        /// leaves nothing behind. With nothing ticked, a warning is shown and the dialog stays
        /// open.
        /// </summary>
        private void InstallButton_Click(object sender, EventArgs e)
        {
            SelectedTargets.Clear();
            foreach (object item in _listBox.CheckedItems)
            {
                var target = item as InstallTarget;
                if (target != null)
                {
                    SelectedTargets.Add(target);
                }
            }

            if (SelectedTargets.Count == 0)
            {
                MessageBox.Show(this, "Please select at least one Revit version to install.", "SMOB Setup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Main checks for this OK result after ShowDialog returns before reading
            // SelectedTargets.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
