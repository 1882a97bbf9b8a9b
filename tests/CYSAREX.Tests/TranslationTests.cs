/*
 * Tests the translation command and the engine manager window. The first test seeds a language
 * pack and a custom dictionary, runs a whole-project translation over text notes, a room and a
 * drafting view, and checks the new texts, the counts and the CSV. The second test opens MainForm
 * through UiDriver, reads its language grid and presses a button whose install fails with a single
 * message box.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Sorting;
using App.Translation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Xunit;

namespace CYSAREX.Tests
{
    /// <summary>
    /// One user folder for the class: the translation paths are static and are fixed the first time
    /// a test touches them (Mono sets them when the test method is compiled).
    /// </summary>
    public class TranslationTests : IClassFixture<MachineFolders>
    {
        [Fact]
        public void Translate_writes_back_the_texts_the_glossary_and_the_pack_know_leaves_the_rest_and_exports_the_csv()
        {
            // Lines in the pack and the custom dictionary are tab-separated as source text,
            // language code and translation.
            string target = new TranslationOptions().TargetLanguageCode, pack = PackPaths.GetPackPath(target);
            MachineFolders.Write(pack, "Conference hall\t" + target + "\tKaigishitsu\n");
            // A custom line for another language does not answer for this target.
            MachineFolders.Write(PackPaths.CustomDictionaryPath, "Lobby\tko\tRobi\n");
            var doc = new Document();
            var known = doc.Add(new TextNote { Text = "rg" });
            var packed = doc.Add(new TextNote { Text = "Conference hall" });
            var unknown = doc.Add(new TextNote { Text = "Lobby" });
            var room = doc.Add(new Room { Category = Category.GetCategory(doc, BuiltInCategory.OST_Rooms) });
            var view = doc.Add(new ViewDrafting { Name = "rq" });
            using (var t = new Transaction(doc, "model")) { t.Start(); room.Name = "rj"; room.Number = "101"; t.Commit(); }
            var settings = new TranslationSettings { Scope = ProcessScope.EntireProject };
            // Every report category is enabled so that notes, rooms and views are all in scope.
            foreach (ReportCategory c in System.Enum.GetValues(typeof(ReportCategory))) settings.Categories.Add(c);

            TranslationStats stats = TranslateCommand.Translate(new UIDocument(doc), settings, out string csv);

            Assert.Equal(("rH", "Kaigishitsu", "Lobby", "rK", "rR"), (known.Text, packed.Text, unknown.Text, room.Name, view.Name));
            // Of the five texts, four are written back and "Lobby" is counted as skipped because
            // no entry matches the target language.
            Assert.Equal((4, 1, 0, 0), (stats.Translated, stats.Skipped, stats.ReadOnly, stats.Failed));
            string[] lines = File.ReadAllLines(csv);
            Assert.Equal(6, lines.Length);
            Assert.Contains(lines, line => line.Contains("Lobby") && line.Contains("Not translated"));
        }

        [Fact]
        public void Engine_manager_lists_the_languages_and_the_engine_install_fails_with_its_message_without_python()
        {
            // The grid rows and the status label are read inside the dialog step, because the form
            // is closed before Run returns.
            string[][] rows = null;
            string status = null;
            var driver = new UiDriver();
            driver.Then(f =>
            {
                rows = UiDriver.Find<DataGridView>(f).Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray()).ToArray();
                // The message box this click opens is answered by the Answer(OK) step before the
                // status label is read.
                UiDriver.Click(f, "oZ");
                status = f.Controls.OfType<Label>().Last().Text;
                f.Close();
            }).Answer(DialogResult.OK);
            driver.Run(() => { using (var form = new MainForm()) form.ShowDialog(); });

            // Every language pair that the service lists is expected to show as not installed.
            Assert.Equal(TranslationService.GetLanguagePairs().Select(l => l.Name + " " + l.Code + " Not installed"), rows.Select(r => r[0] + " " + r[1] + " " + r[2]));
            Assert.StartsWith("PJ", Assert.Single(driver.Messages));
            Assert.Equal("Pc", status);
        }
    }
}
