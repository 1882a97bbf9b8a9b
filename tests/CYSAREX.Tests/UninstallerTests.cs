/*
 * Runs the uninstaller's Main through UiDriver inside a temporary MachineFolders and answers its
 * dialogs. The tests check that a No answer leaves the files in place, that a Yes answer removes
 * user and common manifests and the data folder of each version, and what the report says when
 * nothing is installed.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;
using ZalsaTo;

namespace CYSAREX.Tests
{
    public class UninstallerTests
    {
        private static void RunUninstall(UiDriver ui) => ui.Run(() => UiDriver.CallStatic(typeof(UninstallProgram), "Main"));

        [Fact]
        public void No_keeps_everything_and_yes_removes_manifests_and_data_of_each_version()
        {
            using (new MachineFolders())
            {
                MachineFolders.Write(MachineFolders.UserManifest("2022"), "<RevitAddIns/>");
                MachineFolders.Write(MachineFolders.CommonManifest("2025"), "<RevitAddIns/>");
                MachineFolders.Write(Path.Combine(MachineFolders.DataDir("2025"), "CYSAREX.dll"), "dll");

                // Only one step is queued, so the run must show only the confirmation dialog after
                // the No answer.
                RunUninstall(new UiDriver().Answer(DialogResult.No));
                Assert.True(File.Exists(MachineFolders.UserManifest("2022")));

                // Yes answers the confirmation and OK closes the report, whose text is
                // Messages[1].
                var ui = new UiDriver().Answer(DialogResult.Yes).Answer(DialogResult.OK);
                RunUninstall(ui);

                // Both versions are listed, even though one has a per-user manifest and the other
                // has a machine-wide manifest.
                Assert.Contains("• Revit 2022\n• Revit 2025\n", ui.Messages[1]);
                Assert.False(File.Exists(MachineFolders.UserManifest("2022")));
                Assert.False(File.Exists(MachineFolders.CommonManifest("2025")));
                Assert.False(Directory.Exists(MachineFolders.DataDir("2025")));
            }
        }

        [Fact]
        public void With_nothing_installed_it_says_none_were_found()
        {
            using (new MachineFolders())
            {
                var ui = new UiDriver().Answer(DialogResult.Yes).Answer(DialogResult.OK);
                RunUninstall(ui);
                Assert.StartsWith("No installed SMOB add-in files were found", ui.Messages[1]);
            }
        }
    }
}
