/*
 * Runs the setup program's Main under UiDriver with scripted form steps and dialog answers. The
 * runs happen inside a MachineFolders scope, so the application data the installer writes goes to
 * folders the test can inspect and discard. The form is read through its CheckedListBox of
 * InstallTarget rows. Afterwards the tests check copied files, manifest XML, backups, removed
 * legacy files and the message texts UiDriver collected.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using ZalsaTo;

namespace CYSAREX.Tests
{
    public class InstallerTests
    {
        private static void RunSetup(UiDriver ui) => ui.Run(() => UiDriver.CallStatic(typeof(SetupProgram), "Main"));

        private static CheckedListBox List(Form f) => UiDriver.Find<CheckedListBox>(f);

        private static void CheckOnly(Form f, string version)
        {
            var list = List(f);
            for (int i = 0; i < list.Items.Count; i++)
                list.SetItemChecked(i, ((InstallTarget)list.Items[i]).Version == version);
        }

        [Fact]
        public void Install_writes_the_addin_its_manifests_and_a_backup_and_removes_the_legacy_saver()
        {
            using (var folders = new MachineFolders())
            {
                string addins = Path.GetDirectoryName(MachineFolders.UserManifest("2024"));
                // A legacy saver manifest and folder sit beside the place where the 2024 user
                // manifest goes, and the install must remove both.
                MachineFolders.Write(Path.Combine(addins, "LANDERO_Family_Category_Saver.addin"), "<old/>");
                MachineFolders.Write(Path.Combine(addins, "LANDERO_Family_Category_Saver", "x.dll"), "old");
                // An earlier install wrote the same manifest for this user and for all users.
                string earlier = "<RevitAddIns><AddIn><Assembly>" + Path.Combine(MachineFolders.DataDir("2024"), "CYSAREX.dll") + "</Assembly></AddIn></RevitAddIns>";
                // The earlier manifest's assembly lies in the same data folder the install writes
                // to, and it is written in both the user and the common place.
                MachineFolders.Write(MachineFolders.UserManifest("2024"), earlier);
                MachineFolders.Write(MachineFolders.CommonManifest("2024"), earlier);
                string[] listed = null;
                bool allChecked = false;
                var ui = new UiDriver()
                    .Then(f =>
                    {
                        listed = List(f).Items.Cast<InstallTarget>().Select(t => t.Version).ToArray();
                        allChecked = List(f).CheckedItems.Count == listed.Length;
                        CheckOnly(f, "2024");
                        UiDriver.Click(f, "Install");
                    })
                    .Answer(DialogResult.OK);
                RunSetup(ui);

                Assert.Equal(new[] { "2024" }, listed);
                // Only the 2024 row is offered, and it starts ticked.
                Assert.True(allChecked);
                // The last message names the version that was installed and not one that was never
                // offered.
                Assert.Contains("Revit 2024", ui.Messages.Last());
                Assert.DoesNotContain("Revit 2023", ui.Messages.Last());
                string dir = MachineFolders.DataDir("2024");
                string dll = Path.Combine(dir, "CYSAREX.dll");
                // The installed dll must match, byte for byte, the CYSAREX.dll beside the test
                // assembly.
                Assert.Equal(File.ReadAllBytes(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "CYSAREX.dll")), File.ReadAllBytes(dll));
                Assert.True(File.Exists(Path.Combine(dir, "uninstall.exe")));
                // The earlier common-data manifest is gone. The user manifest and the copy in the
                // data folder both name CYSAREX.App and point at the installed dll.
                Assert.False(File.Exists(MachineFolders.CommonManifest("2024")));
                foreach (var manifest in new[] { MachineFolders.UserManifest("2024"), Path.Combine(dir, "SMOB.addin") })
                {
                    var xml = new XmlDocument();
                    xml.Load(manifest);
                    Assert.Equal("CYSAREX.App", xml.SelectSingleNode("//FullClassName").InnerText);
                    Assert.Equal(dll, xml.SelectSingleNode("//Assembly").InnerText);
                }
                // Exactly one backup snapshot folder is made in this run.
                Assert.Single(Directory.GetDirectories(Path.Combine(dir, "backup")));
                Assert.False(File.Exists(Path.Combine(addins, "LANDERO_Family_Category_Saver.addin")));
                Assert.False(Directory.Exists(Path.Combine(addins, "LANDERO_Family_Category_Saver")));
                Assert.False(Directory.Exists(MachineFolders.DataDir("2023")));
            }
        }

        [Fact]
        public void Install_with_nothing_checked_warns_and_cancel_installs_nothing()
        {
            using (var folders = new MachineFolders())
            {
                var ui = new UiDriver()
                    .Then(f => { CheckOnly(f, "none"); UiDriver.Click(f, "Install"); })
                    .Answer(DialogResult.OK)
                    .Then(f => UiDriver.Click(f, "Cancel"));
                RunSetup(ui);

                // The warning is the only message shown, and no install folder exists under either
                // data root.
                Assert.Equal(new[] { "Please select at least one Revit version to install." }, ui.Messages);
                Assert.False(Directory.Exists(Path.Combine(MachineFolders.Common, "SMOB")));
                Assert.False(Directory.Exists(Path.Combine(folders.UserData, "Autodesk")));
            }
        }

        [Fact]
        public void An_existing_manifest_is_the_only_one_checked_and_its_folder_is_reused()
        {
            using (var folders = new MachineFolders())
            {
                string oldDir = Path.Combine(folders.Root, "old install");
                MachineFolders.Write(Path.Combine(oldDir, "CYSAREX.dll"), "old dll");
                MachineFolders.Write(MachineFolders.CommonManifest("2024"),
                    "<RevitAddIns><AddIn><Assembly>" + Path.Combine(oldDir, "CYSAREX.dll") + "</Assembly></AddIn></RevitAddIns>");
                string[] checkedVersions = null;
                var ui = new UiDriver()
                    .Then(f =>
                    {
                        // These are read before any click, so they show which rows start ticked:
                        // only the version that already has a manifest.
                        checkedVersions = List(f).CheckedItems.Cast<InstallTarget>().Select(t => t.Version).ToArray();
                        UiDriver.Click(f, "Install");
                    })
                    .Answer(DialogResult.OK);
                RunSetup(ui);

                Assert.Equal(new[] { "2024" }, checkedVersions);
                // The install reuses the folder the common manifest points at. The build's dll
                // replaces the old one there, the old dll is kept in a backup subfolder, and no
                // 2024 data folder is made.
                Assert.Equal(File.ReadAllBytes(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "CYSAREX.dll")), File.ReadAllBytes(Path.Combine(oldDir, "CYSAREX.dll")));
                Assert.Equal("old dll", File.ReadAllText(Directory.GetFiles(Path.Combine(oldDir, "backup"), "CYSAREX.dll", SearchOption.AllDirectories).Single()));
                Assert.False(Directory.Exists(MachineFolders.DataDir("2024")));
                var xml = new XmlDocument();
                xml.Load(MachineFolders.CommonManifest("2024"));
                Assert.Equal(Path.Combine(oldDir, "CYSAREX.dll"), xml.SelectSingleNode("//Assembly").InnerText);
                // The common manifest still points at the old folder, and in this case no user
                // manifest is written.
                Assert.False(File.Exists(MachineFolders.UserManifest("2024")));
            }
        }
    }
}
