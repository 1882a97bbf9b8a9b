/*
 * Tests drive the view duplication and view filter tools against an in-memory Revit Document built
 * fresh in each test, then check the elements, reports, log lines and dialog texts that result.
 * Where a form is involved, a UiDriver replays queued steps against each window and records the
 * messages shown; the helpers below reach private form controls by reflection and select entries
 * by matching text. Model setup that needs an open transaction goes through Run. Each test
 * instance owns a MachineFolders that is disposed when the test ends.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Sorting;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;
using View = Autodesk.Revit.DB.View;

namespace CYSAREX.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so every test gets its own MachineFolders and
    /// Dispose releases it after that test.
    /// </summary>
    public class ViewToolsTests : System.IDisposable
    {
        // ViewDuplicator writes its log under the user's application data.
        private readonly MachineFolders _folders = new MachineFolders();
        public void Dispose() => _folders.Dispose();

        /// <summary>
        /// Reads a private instance field by name; if the name is wrong, GetField returns null and
        /// the call throws instead of returning a default.
        /// </summary>
        private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// FindIndex gives -1 when nothing matches, and setting SelectedIndex to -1 clears the
        /// selection rather than throwing.
        /// </summary>
        private static void Pick(ComboBox box, System.Func<object, bool> which) => box.SelectedIndex = box.Items.Cast<object>().ToList().FindIndex(i => which(i));

        private static void Check(CheckedListBox box, params string[] names)
        {
            // Every item is set, so items not named are unchecked. Matching on the end of the
            // display text lets " A" with its leading space pick view A without also matching a
            // name like "BA".
            for (int i = 0; i < box.Items.Count; i++) box.SetItemChecked(i, names.Any(n => box.Items[i].ToString().EndsWith(n)));
        }

        /// <summary>
        /// Commit is reached only if build returns; if it throws, the using block disposes the
        /// transaction uncommitted.
        /// </summary>
        private static void Run(Document doc, System.Action<Transaction> build) { using (var t = new Transaction(doc, "model")) { t.Start(); build(t); t.Commit(); } }

        /// <summary>
        /// SingleOrDefault returns null for a missing name and throws on duplicates, so assertions
        /// built on it also check that names are unique.
        /// </summary>
        private static View Named(Document doc, string name) => new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().SingleOrDefault(v => v.Name == name);

        // Job 1 as the command runs it: the form's options go to ViewDuplicator, which reports and logs.
        [Fact]
        public void Duplicate_form_copies_the_checked_plans_with_detailing_under_built_names_and_logs_the_counts()
        {
            var doc = new Document();
            var l1 = doc.Add(new View { Name = "L1" });
            doc.Add(new View { Name = "L2" });
            doc.Add(new TextNote { Text = "note", OwnerViewId = l1.Id });
            var uidoc = new UIDocument(doc) { ActiveView = l1 };
            DuplicateReport report = null;
            // The steps alternate between actions on the open form and answers to the dialogs
            // those actions raise; ui.Messages collects the dialog texts that are checked below.
            var ui = new UiDriver()
                .Then(f => { UiDriver.Click(f, "MO"); UiDriver.Click(f, "Js"); })
                .Answer(DialogResult.OK)
                .Then(f =>
                {
                    UiDriver.Click(f, "iF");
                    // Selects the combo item whose MethodItem carries ViewWithDetailing.
                    Pick(Field<ComboBox>(f, "_methodComboBox"), i => ((MethodItem)i).Method == DuplicateOption.ViewWithDetailing);
                    Field<NumericUpDown>(f, "_copiesNumeric").Value = 2;
                    Field<TextBox>(f, "_prefixTextBox").Text = "N-";
                    UiDriver.Click(f, "Js");
                });
            ui.Run(() =>
            {
                using (var form = new DuplicateViewsForm(uidoc))
                    if (form.ShowDialog() == DialogResult.OK) report = ViewDuplicator.DuplicateSelectedViews(uidoc, form.Options);
            });

            Assert.Equal(new[] { "ma" }, ui.Messages);
            // Two copies each of L1 and L2 give four views. The first copy gets the plain prefixed
            // name, and the second has "mN2" appended to it.
            foreach (var name in new[] { "N-L1", "N-L1mN2", "N-L2", "N-L2mN2" }) Assert.NotNull(Named(doc, name));
            // L1's note is present in its copy because the detailing method was chosen. L2 had no
            // notes, so its copy has none.
            Assert.Equal(1, new FilteredElementCollector(doc, Named(doc, "N-L1mN2").Id).OfClass(typeof(TextNote)).GetElementCount());
            Assert.Equal(0, new FilteredElementCollector(doc, Named(doc, "N-L2").Id).OfClass(typeof(TextNote)).GetElementCount());
            // 2 views × 2 copies = 4 created, and nothing is skipped or failed.
            Assert.Equal((4, 0, 0), (report.Created, report.Skipped, report.Failed));
            Assert.StartsWith(_folders.UserData, report.LogPath);
            // After two leading lines, the next three log lines carry the same 4, 0, 0 counts as
            // the report.
            Assert.Equal(new[] { "ML4", "lv0", "bE0" }, File.ReadAllLines(report.LogPath).Skip(2).Take(3));
        }

        // The three sheet methods: numbers made unique, placed views and schedules copied (detailing only with it), legends reused.
        [Fact]
        public void Sheet_methods_copy_the_sheet_its_title_block_and_its_views_and_schedules()
        {
            var doc = new Document();
            var tb = doc.Add(new FamilySymbol { Name = "TB", Category = Category.GetCategory(doc, BuiltInCategory.OST_TitleBlocks) });
            var plan = doc.Add(new View { Name = "P1" });
            var legend = doc.Add(new View { Name = "Key", ViewType = ViewType.Legend });
            var schedule = doc.Add(new ViewSchedule { Name = "Doors" });
            doc.Add(new TextNote { OwnerViewId = plan.Id });
            ViewSheet sheet = null;
            Run(doc, t =>
            {
                sheet = ViewSheet.Create(doc, tb.Id);
                sheet.SheetNumber = "A101";
                sheet.Name = "Plans";
                Viewport.Create(doc, sheet.Id, plan.Id, new XYZ(1, 2, 0));
                Viewport.Create(doc, sheet.Id, legend.Id, new XYZ(3, 4, 0));
                ScheduleSheetInstance.Create(doc, sheet.Id, schedule.Id, new XYZ(5, 6, 0));
            });
            var uidoc = new UIDocument(doc);
            // Each method runs once on the same sheet, so later copies must avoid the sheet
            // numbers taken by earlier ones.
            var methods = new[] { DuplicateOption.EmptySheet, DuplicateOption.SheetWithViews, DuplicateOption.SheetWithViewsDetailing };
            foreach (var method in methods)
            {
                var options = new DuplicateOptions { Method = method, NumberOfCopies = 1 };
                options.SelectedIds.Add(sheet.Id);
                Assert.Equal(1, ViewDuplicator.DuplicateSelectedViews(uidoc, options).Created);
            }

            for (int i = 1; i <= 3; i++)
            {
                // The copies are numbered A101gp1 to A101gp3 in method order, and each keeps the
                // name "Plans".
                var copy = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Single(s => s.SheetNumber == "A101gp" + i);
                Assert.Equal("Plans", copy.Name);
                var onSheet = new FilteredElementCollector(doc, copy.Id).ToElements();
                Assert.Equal(tb.Id, onSheet.OfType<FamilyInstance>().Single().GetTypeId());
                // Maps the name of each placed view to its viewport's X centre, so that the
                // location can be compared with the source.
                var placed = onSheet.OfType<Viewport>().ToDictionary(v => doc.GetElement(v.ViewId).Name, v => v.GetBoxCenter().X);
                var schedules = onSheet.OfType<ScheduleSheetInstance>().Select(s => doc.GetElement(s.ScheduleId).Name);
                // The EmptySheet copy holds only the title block.
                if (i == 1) { Assert.Empty(placed); Assert.Empty(schedules); continue; }
                // The legend "Key" is placed as itself, while the plan is placed as a new copy.
                // The suffix is i-1 because the empty sheet made no plan copy: run 2 makes P1mN1
                // and run 3 makes P1mN2.
                Assert.Equal(new[] { "Key", "P1mN" + (i - 1) }, placed.Keys.OrderBy(k => k));
                // X of 1 matches the source viewport placed at (1, 2, 0).
                Assert.Equal(1, placed["P1mN" + (i - 1)]);
                Assert.Equal(new[] { "DoorsmN" + (i - 1) }, schedules);
                // i-2 gives 0 notes for SheetWithViews and 1 for the detailing variant.
                Assert.Equal(i - 2, new FilteredElementCollector(doc, Named(doc, "P1mN" + (i - 1)).Id).OfClass(typeof(TextNote)).GetElementCount());
            }
        }

        // What can't be copied is skipped without a number: a dependent as dependent, a non-view, a sheet by a view
        // method, a view by a sheet method; names follow find/replace and suffix, unique regardless of case.
        [Fact]
        public void Dependent_copies_skip_what_cannot_be_copied_so_and_names_stay_unique_ignoring_case()
        {
            var doc = new Document();
            var level = doc.Add(new Level { Name = "Level 1" });
            var plan = doc.Add(new View { Name = "Plan" });
            doc.Add(new View { Name = "slab-x" });
            ViewSheet sheet = null;
            ElementId dependent = null;
            // The dependent must be created inside a transaction; the sheet is made with an
            // invalid title block id.
            Run(doc, t => { dependent = plan.Duplicate(ViewDuplicateOption.AsDependent); sheet = ViewSheet.Create(doc, ElementId.InvalidElementId); });
            // "Plan" becomes "Slab", and adding "-X" gives "Slab-X". That name clashes with the
            // existing "slab-x" when case is ignored, so both copies take the mN1 and mN2 forms.
            var options = new DuplicateOptions { Method = DuplicateOption.ViewAsDependent, NumberOfCopies = 2, Find = "Plan", Replace = "Slab", Suffix = "-X" };
            options.SelectedIds.AddRange(new[] { plan.Id, dependent, level.Id, sheet.Id });
            var report = ViewDuplicator.DuplicateSelectedViews(new UIDocument(doc), options);

            // Only the plan yields copies (2). The 5 skips are the dependent twice, the level once
            // and the sheet twice, which matches the order of the message prefixes below.
            Assert.Equal((2, 5, 0), (report.Created, report.Skipped, report.Failed));
            Assert.Equal(plan.Id, Named(doc, "Slab-XmN1").GetPrimaryViewId());
            Assert.Equal(plan.Id, Named(doc, "Slab-XmN2").GetPrimaryViewId());
            Assert.Equal(new[] { "mJ", "mJ", "mh", "mK", "mK" }, report.Messages.Select(m => m.Substring(0, 2)));

            options = new DuplicateOptions { Method = DuplicateOption.EmptySheet, NumberOfCopies = 1 };
            options.SelectedIds.Add(plan.Id);
            report = ViewDuplicator.DuplicateSelectedViews(new UIDocument(doc), options);
            // A view under a sheet method creates nothing and counts one skip.
            Assert.Equal((0, 1), (report.Created, report.Skipped));
            Assert.StartsWith("mi", report.Messages[0]);
        }

        // Job 2: copy the chosen filters with overrides and visibility (over one a target has already; the source itself
        // and a view whose template holds its filters add nothing), remove one from a view, delete one from the project.
        [Fact]
        public void Filter_form_copies_removes_and_deletes_filters()
        {
            var doc = new Document();
            var template = doc.Add(new View { Name = "T", IsTemplate = true });
            var a = doc.Add(new View { Name = "A" });
            var b = doc.Add(new View { Name = "B" });
            var c = doc.Add(new View { Name = "C", ViewType = ViewType.Section });
            var d = doc.Add(new View { Name = "D", ViewTemplateId = template.Id });
            // Ids of F1, F2 and F3, in that order.
            var f = new[] { "F1", "F2", "F3" }.Select(n => doc.Add(new ParameterFilterElement { Name = n }).Id).ToArray();
            Run(doc, t =>
            {
                foreach (var id in f) a.AddFilter(id);
                // On A, F1 gets a red override and is hidden, so copying can be checked for both
                // overrides and visibility.
                a.SetFilterOverrides(f[0], new OverrideGraphicSettings().SetCutForegroundPatternColor(new Color(255, 0, 0)));
                a.SetFilterVisibility(f[0], false);
                c.AddFilter(f[0]);
                // C already has F1 with a green override, which the copy must replace.
                c.SetFilterOverrides(f[0], new OverrideGraphicSettings().SetCutForegroundPatternColor(new Color(0, 255, 0)));
            });
            var ui = new UiDriver()
                .Then(w =>
                {
                    // Copies F1 and F2 from A to A, B, C and D. Then F1 is removed from A, and F2
                    // is deleted from the project after a Yes answer.
                    Pick(Field<ComboBox>(w, "_sourceViewComboBox"), i => i.ToString().EndsWith(" A"));
                    Check(Field<CheckedListBox>(w, "_copyFiltersListBox"), "F1", "F2");
                    UiDriver.Click(w, "mx");
                })
                .Answer(DialogResult.OK)
                .Then(w => { Check(Field<CheckedListBox>(w, "_targetViewsListBox"), " A", " B", " C", " D"); UiDriver.Click(w, "mx"); })
                .Answer(DialogResult.OK)
                .Then(w =>
                {
                    UiDriver.Find<TabControl>(w).SelectedIndex = 1;
                    Pick(Field<ComboBox>(w, "_removeViewComboBox"), i => i.ToString().EndsWith(" A"));
                    Check(Field<CheckedListBox>(w, "_removeFiltersListBox"), "F1");
                    UiDriver.Click(w, "NA");
                })
                .Answer(DialogResult.OK)
                .Then(w => { Check(Field<CheckedListBox>(w, "_removeFiltersListBox"), "F2"); UiDriver.Click(w, "Nb"); })
                .Answer(DialogResult.Yes)
                .Answer(DialogResult.OK)
                .Then(w => w.Close());
            // The form is shown modally, and the last queued step closes it, which ends
            // ShowDialog.
            ui.Run(() => { using (var form = new ViewFilterForm(doc, new UIDocument(doc))) form.ShowDialog(); });

            Assert.Equal(new[] { "LH", "ND4", "NF1", "Lg", "Ng1" }, ui.Messages);
            Assert.Null(doc.GetElement(f[1]));
            // A keeps only F3: F1 was removed from it, and F2 was deleted from the project.
            Assert.Equal(new[] { f[2] }, a.GetFilters());
            // D gains nothing, because its filters come from its template.
            Assert.Empty(d.GetFilters());
            foreach (var v in new[] { b, c })
            {
                // B and C end up with only F1, since F2 was deleted. C's green override is
                // replaced by A's red one, and F1 is hidden on both.
                Assert.Equal(new[] { f[0] }, v.GetFilters());
                Assert.False(v.GetFilterVisibility(f[0]));
                Assert.Equal(255, v.GetFilterOverrides(f[0]).CutForegroundPatternColor.Red);
            }
        }
    }
}
