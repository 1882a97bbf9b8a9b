/*
 * Runs the batch rename, sheet renumber and auto-numbering services with the values their windows
 * pass. A rename collects rows and previews them with options that set each row's new name and
 * status. After unticking or changing options, the preview runs again, and execute applies only
 * the ticked rows that have no conflict. General renames fail row by row, while one refused sheet
 * undoes the whole sheet batch. Numbering builds work items from a category, its target
 * parameters, a scope and a sort direction, then writes them.
 */
using System.Collections.Generic;
using System.Linq;
using App.Sorting;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Xunit;

namespace CYSAREX.Tests
{
    // BatchRenameMasterWindow (tabs 1, 2) and AutoNumberingWindow are WPF: their jobs run through the
    // service calls the windows make, with the values the windows pass.
    public class RenameNumberingTests
    {
        private static Category Cat(Document doc, BuiltInCategory bic) => Category.GetCategory(doc, bic);
        private static void Commit(Document doc, System.Action change)
        {
            using (var t = new Transaction(doc, "test")) { t.Start(); change(); t.Commit(); }
        }

        // What the window's apply does: the preview with its options, then execute when no ticked row has a conflict.
        private static List<GeneralRenameItem> Preview(Document doc, GeneralRenameTarget target, string sub, GeneralRenameOptions opts)
        {
            var items = BatchRenamer.CollectRenameItems(doc, target, sub);
            BatchRenamer.PreviewGeneralRename(doc, items, opts, target);
            return items;
        }

        [Fact]
        public void Tab1_renames_families_types_views_levels_grids_and_rooms_and_a_name_conflict_blocks_apply()
        {
            var doc = new Document();
            Category doors = Cat(doc, BuiltInCategory.OST_Doors), windows = Cat(doc, BuiltInCategory.OST_Windows);
            doc.Add(new Family { Name = "Door A", FamilyCategory = doors });
            doc.Add(new Family { Name = "Door B", FamilyCategory = doors });
            doc.Add(new Family { Name = "Window", FamilyCategory = windows });
            doc.Add(new FamilySymbol { Name = "900", FamilyName = "Door A", Category = doors });
            doc.Add(new FamilySymbol { Name = "1000", FamilyName = "Door A", Category = doors });
            doc.Add(new FamilySymbol { Name = "600", FamilyName = "Window", Category = windows });
            doc.Add(new View { Name = "Plan 1" });
            doc.Add(new View { Name = "Plan 2" });
            // A section already named N-Plan 2 makes the prefixed Plan 2 collide.
            doc.Add(new View { Name = "N-Plan 2", ViewType = ViewType.Section });
            doc.Add(new Level { Name = "L1", Elevation = 0 });
            doc.Add(new Level { Name = "L2", Elevation = 10 });
            doc.Add(new Grid { Name = "A" });
            doc.Add(new Grid { Name = "B" });
            doc.Add(new Room { Name = "Office", Number = "1", Category = Cat(doc, BuiltInCategory.OST_Rooms), Location = new LocationPoint(XYZ.Zero) });
            doc.Add(new Room { Name = "Hall", Number = "2", Category = Cat(doc, BuiltInCategory.OST_Rooms), Location = new LocationPoint(XYZ.BasisX) });
            var opts = new GeneralRenameOptions { Prefix = "N-" };

            // Views, "Floor Plans": "Plan 2" would take the section's name, so apply is blocked until it is unticked.
            var views = Preview(doc, GeneralRenameTarget.Views, "Floor Plans", opts);
            // The Floor Plans subset holds only the two plan views. The section is not a row, but
            // its name still counts for conflicts.
            Assert.Equal(new[] { "Plan 1", "Plan 2" }, views.Select(i => i.OriginalName));
            Assert.Equal(new[] { false, true }, views.Select(i => i.HasConflict));
            Assert.Equal("Name conflict with existing element", views[1].Status);
            views[1].IsSelected = false;
            // The preview runs again after unticking, so the statuses are recomputed before
            // execute.
            BatchRenamer.PreviewGeneralRename(doc, views, opts, GeneralRenameTarget.Views);
            // Only Plan 1 is renamed; Plan 2 keeps its name, as the final name list shows.
            Assert.Equal(1, BatchRenamer.ExecuteGeneralRename(doc, views, GeneralRenameTarget.Views).Updated);
            // "Door A" would take the name "Door B" still holds when it is renamed.
            var families = Preview(doc, GeneralRenameTarget.Families, "Doors", new GeneralRenameOptions { FindText = "A", ReplaceText = "B" });
            // Door B contains no A, so its name stays as it is and it is reported OK. This preview
            // is never executed.
            Assert.Equal(new[] { "Name conflict with existing element", "OK" }, families.Select(i => i.Status));

            // Each subset holds two rows: the two door families, the door types 900 and 1000 (the
            // window's 600 is outside Doors), both levels, both grids and both rooms.
            var runs = new[] { (GeneralRenameTarget.Families, "Doors"), (GeneralRenameTarget.FamilyTypes, "Doors"), (GeneralRenameTarget.Levels, "All"), (GeneralRenameTarget.Grids, "All"), (GeneralRenameTarget.Rooms, "All") };
            foreach (var (target, sub) in runs)
            {
                var items = Preview(doc, target, sub, opts);
                Assert.True(items.Count == 2 && items.All(i => i.Status == "OK"), target.ToString());
                var result = BatchRenamer.ExecuteGeneralRename(doc, items, target);
                Assert.Equal((2, 2, 0), (result.Total, result.Updated, result.Failed));
            }
            var names = new FilteredElementCollector(doc).Select(e => e.Name).ToList();
            // Window, 600 and Plan 2 keep their names, and the rest carry the N- prefix.
            foreach (var n in new[] { "N-Door A", "N-Door B", "Window", "N-900", "N-1000", "600", "N-Plan 1", "Plan 2", "N-Plan 2", "N-L1", "N-L2", "N-A", "N-B", "N-Office", "N-Hall" })
                Assert.Contains(n, names);
        }

        [Fact]
        public void Tab1_preview_flags_empty_forbidden_and_duplicate_names_and_execute_skips_those_rows()
        {
            var doc = new Document();
            doc.Add(new Level { Name = "L1", Elevation = 0 });
            doc.Add(new Level { Name = "L2", Elevation = 10 });
            doc.Add(new Level { Name = "l3", Elevation = 20 });
            doc.Add(new Level { Name = "Roof", Elevation = 30 });
            var items = BatchRenamer.CollectRenameItems(doc, GeneralRenameTarget.Levels, "All");
            // The rows come in the order L1, L2, l3, Roof, so this unticks Roof.
            items[3].IsSelected = false;
            BatchRenamer.PreviewGeneralRename(doc, items, new GeneralRenameOptions { RemoveText = "L1", FindText = "3", ReplaceText = "2" }, GeneralRenameTarget.Levels);
            // Removing L1 from L1 leaves an empty name. L2 has no 3 and stays L2. l3 becomes l2,
            // which clashes with L2 even though the case differs. Roof is unticked.
            Assert.Equal(new[] { "Name is empty", "OK", "Name conflict in current rename plan", "Skipped" }, items.Select(i => i.Status));
            var result = BatchRenamer.ExecuteGeneralRename(doc, items, GeneralRenameTarget.Levels);
            // Only the OK row is counted and applied, and its name does not change, so every level
            // keeps its name.
            Assert.Equal((1, 1), (result.Total, result.Updated));
            Assert.Equal(new[] { "L1", "L2", "l3", "Roof" }, new FilteredElementCollector(doc).Select(e => e.Name));

            BatchRenamer.PreviewGeneralRename(doc, items, new GeneralRenameOptions { Suffix = "?" }, GeneralRenameTarget.Levels);
            // The ? suffix is refused on each ticked row; Roof stays unticked and is not among
            // them.
            Assert.All(items.Take(3), i => Assert.Equal("Forbidden character '?'", i.Status));
        }

        [Fact]
        public void Tab1_a_row_Revit_refuses_at_execute_fails_alone_and_the_other_renames_are_kept()
        {
            var doc = new Document();
            var doors = Cat(doc, BuiltInCategory.OST_Doors);
            foreach (var n in new[] { "800 W", "900", "1000" }) doc.Add(new FamilySymbol { Name = n, FamilyName = "Door", Category = doors });
            var items = BatchRenamer.CollectRenameItems(doc, GeneralRenameTarget.FamilyTypes, "Doors");
            items.Single(i => i.OriginalName == "800 W").IsSelected = false;
            // 900 turns into 800 W, the name the unticked first type keeps, and 1000 becomes 1000
            // W.
            BatchRenamer.PreviewGeneralRename(doc, items, new GeneralRenameOptions { FindText = "9", ReplaceText = "8", Suffix = " W" }, GeneralRenameTarget.FamilyTypes);
            var result = BatchRenamer.ExecuteGeneralRename(doc, items, GeneralRenameTarget.FamilyTypes);
            // Both ticked rows are attempted. The 900 row is refused on its own, and the 1000
            // rename stays applied.
            Assert.Equal((2, 1, 1), (result.Total, result.Updated, result.Failed));
            Assert.Contains("'900'", result.FailureDetails.Single());
            Assert.Equal(new[] { "800 W", "900", "1000 W" }, new FilteredElementCollector(doc).Select(e => e.Name));
        }

        // The options AutoPreviewSheets builds from the tab's controls (defaults: numbering on, padding "000").
        private static SheetRenumberOptions SheetOpts(string prefix, int start, string format = "000", bool rename = false) => new SheetRenumberOptions
        {
            EnableNumbering = true, Prefix = prefix, StartNumber = start, Step = 1, FormatString = format, Suffix = "",
            EnableNameTransform = rename, NameFind = "", NameReplace = "", NameRemoveText = "", NamePrefix = "", NameSuffix = "", NameCase = TextCaseMode.UpperCase
        };

        private static Document Sheets(params string[] numbers)
        {
            var doc = new Document();
            // Each sheet is named Plan plus its number, so A101 is named Plan A101.
            foreach (var n in numbers) doc.Add(new ViewSheet { SheetNumber = n, Name = "Plan " + n });
            return doc;
        }

        [Fact]
        public void Tab2_renumbers_and_renames_the_sheets_shown_and_a_number_held_by_a_hidden_sheet_blocks_apply()
        {
            var doc = Sheets("A101", "A102", "X-102");
            // The search box "A1" hides X-102; its number still blocks the second row.
            var items = BatchRenamer.CollectSheetRenameItems(doc).Where(i => i.OriginalSheetNumber.Contains("A1")).ToList();
            // Prefix X-, start 101 and padding 000 give A101 the number X-101 and A102 the number
            // X-102, which the hidden sheet holds.
            BatchRenamer.PreviewSheetRenumber(doc, items, SheetOpts("X-", 101, rename: true));
            Assert.Equal(new[] { "OK", "Sheet Number conflict with existing sheets" }, items.Select(i => i.Status));

            // Starting at 201 gives X-201 and X-202, which no sheet holds.
            BatchRenamer.PreviewSheetRenumber(doc, items, SheetOpts("X-", 201, rename: true));
            Assert.DoesNotContain(items, i => i.HasConflict);
            var result = BatchRenamer.ExecuteSheetRename(doc, items);
            Assert.Equal((2, 2, 0), (result.Total, result.Updated, result.Failed));
            // The name transform upper-cases the names, so Plan A101 becomes PLAN A101, and X-102
            // is untouched.
            Assert.Equal(new[] { "X-201 PLAN A101", "X-202 PLAN A102", "X-102 Plan X-102" }, new FilteredElementCollector(doc).Cast<ViewSheet>().Select(s => s.SheetNumber + " " + s.Name));

            // A sheet whose new name is refused keeps its number, so the row that would take it is flagged too.
            doc = Sheets("A101", "A102");
            items = BatchRenamer.CollectSheetRenameItems(doc);
            // Format 0 with start 102 gives A102 and A103. Finding the whole name Plan A102 and
            // replacing it with nothing empties the second sheet's name.
            var opts = SheetOpts("A", 102, "0", rename: true);
            opts.NameFind = "Plan A102";
            BatchRenamer.PreviewSheetRenumber(doc, items, opts);
            Assert.Equal(new[] { "Sheet Number conflict with existing sheets", "Name is empty" }, items.Select(i => i.Status));
        }

        [Fact]
        public void Tab2_two_sheets_moved_in_the_grid_swap_their_numbers()
        {
            var doc = Sheets("A101", "A102");
            var items = BatchRenamer.CollectSheetRenameItems(doc);
            // Reversing the rows hands A101 to sheet A102's row and A102 to sheet A101's row.
            items.Reverse();
            BatchRenamer.PreviewSheetRenumber(doc, items, SheetOpts("A", 101, "0"));
            // Both updates succeed even though, before execute, each new number is held by the
            // other sheet.
            Assert.Equal(2, BatchRenamer.ExecuteSheetRename(doc, items).Updated);
            Assert.Equal(new[] { "A102 Plan A101", "A101 Plan A102" }, new FilteredElementCollector(doc).Cast<ViewSheet>().Select(s => s.SheetNumber + " " + s.Name));
        }

        [Fact]
        public void Tab2_one_sheet_refused_at_execute_rolls_back_every_sheet()
        {
            var doc = Sheets("A101", "A102", "A103");
            var items = BatchRenamer.CollectSheetRenameItems(doc);
            // Start 1 with padding 000 turns A101 to A103 into B-001 to B-003.
            BatchRenamer.PreviewSheetRenumber(doc, items, SheetOpts("B-", 1, rename: true));
            // This sheet is added after the preview and takes the number planned for A103, so the
            // preview saw no conflict.
            doc.Add(new ViewSheet { SheetNumber = "B-003", Name = "Added after the preview" });
            var result = BatchRenamer.ExecuteSheetRename(doc, items);
            // All three rows count as failed and none as updated, because one refusal rolls back
            // the sheets already changed.
            Assert.Equal((3, 0, 3), (result.Total, result.Updated, result.Failed));
            Assert.StartsWith("Sheet 'A103' rename failed", result.FailureDetails.Single());
            // Take(3) leaves out the sheet added above; the three originals keep their numbers and
            // names.
            Assert.Equal(new[] { "A101 Plan A101", "A102 Plan A102", "A103 Plan A103" }, new FilteredElementCollector(doc).Cast<ViewSheet>().Take(3).Select(s => s.SheetNumber + " " + s.Name));
        }

        // The options AutoNumberingWindow.BuildOptions passes (FormatString null: the grouping combo is no number format).
        private static AutoNumberingOptions NumberingOpts(NumberingCategoryItem cat, List<TargetParameterItem> pars, AutoNumberingScope scope, AutoNumberingSortMethod sort, string prefix, string suffix, int start, int step, bool skip) =>
            new AutoNumberingOptions { Category = cat, Scope = scope, SortMethod = sort, TargetParameters = pars.Where(p => p.IsSelected).ToList(), Prefix = prefix, Suffix = suffix, StartNumber = start, Increment = step, FormatString = null, SkipExisting = skip };

        private static Element Placed(Document doc, BuiltInCategory bic, double x, double y, ElementId typeId = null)
        {
            // The instance is placed by a location point, and a type id, when given, sets its
            // family type.
            var e = new FamilyInstance { Category = Cat(doc, bic), Location = new LocationPoint(new XYZ(x, y, 0)) };
            if (typeId != null) e.ChangeTypeId(typeId);
            return doc.Add(e);
        }

        private static string Mark(Element e) => e.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString();

        [Fact]
        public void Numbering_marks_the_ducts_of_the_current_view_with_the_duct_prefix_suffix_start_and_step()
        {
            var doc = new Document();
            doc.ActiveView = doc.Add(new View { Name = "Level 1" });
            // The ducts are plain elements whose 5 ft location curves start at X 20, 0 and 10, in
            // creation order.
            var ducts = new[] { 20.0, 0, 10 }.Select(x => doc.Add(new Element { Category = Cat(doc, BuiltInCategory.OST_DuctCurves), Location = new LocationCurve(Line.CreateBound(new XYZ(x, 0, 0), new XYZ(x + 5, 0, 0))) })).ToList();
            var uidoc = new UIDocument(doc);
            var cat = AutoNumberingService.GetCategoryItems(doc).Single(c => c.BuiltInCat == BuiltInCategory.OST_DuctCurves);
            Assert.Equal("DU", cat.DefaultPrefix);
            var pars = AutoNumberingService.GetTargetParameters(doc, cat, ParameterScopeFilter.All);
            // Mark is the only target parameter ticked by default.
            Assert.Equal("Mark", pars.Single(p => p.IsSelected).Name);

            // Nothing selected in "selection" scope: no rows, the window keeps Apply off.
            Assert.Empty(AutoNumberingService.BuildWorkItems(uidoc, NumberingOpts(cat, pars, AutoNumberingScope.SelectedElements, AutoNumberingSortMethod.LeftToRightTopToBottom, "DU", "-A", 10, 5, false)));

            var items = AutoNumberingService.BuildWorkItems(uidoc, NumberingOpts(cat, pars, AutoNumberingScope.CurrentView, AutoNumberingSortMethod.LeftToRightTopToBottom, cat.DefaultPrefix, "-A", 10, 5, false));
            // Start 10 and step 5 number the ducts from left to right: X 0 gets DU10-A, X 10 gets
            // DU15-A and X 20 gets DU20-A.
            Assert.Equal(new[] { "DU10-A", "DU15-A", "DU20-A" }, items.Select(i => i.NewValue));
            var result = AutoNumberingService.ApplyNumbering(doc, items);
            Assert.Equal((3, 3, 0), (result.Total, result.Updated, result.Failed));
            // Read in creation order, the marks follow the X positions 20, 0 and 10.
            Assert.Equal(new[] { "DU20-A", "DU10-A", "DU15-A" }, ducts.Select(Mark));
        }

        [Fact]
        public void Numbering_follows_each_sort_direction_the_window_offers()
        {
            var doc = new Document();
            doc.ActiveView = doc.Add(new View { Name = "Level 1" });
            var uidoc = new UIDocument(doc);
            // Two rows of three: A, B and C near Y 10, and D, E and F near Y 0. B and E sit
            // slightly off their rows, which shows which sorts group by row.
            var pts = new Dictionary<string, XYZ> { ["A"] = new XYZ(0, 10, 0), ["B"] = new XYZ(5, 10.5, 0), ["C"] = new XYZ(10, 10, 0), ["D"] = new XYZ(0, 0, 0), ["E"] = new XYZ(5, 0.4, 0), ["F"] = new XYZ(10, 0, 0) };
            var names = pts.ToDictionary(kv => Placed(doc, BuiltInCategory.OST_GenericModel, kv.Value.X, kv.Value.Y).Id, kv => kv.Key);
            var cat = AutoNumberingService.GetCategoryItems(doc).Single(c => c.BuiltInCat == BuiltInCategory.OST_GenericModel);
            var pars = AutoNumberingService.GetTargetParameters(doc, cat, ParameterScopeFilter.InstanceOnly);
            var expected = new Dictionary<AutoNumberingSortMethod, string>
            {
                [AutoNumberingSortMethod.LeftToRightTopToBottom] = "ABCDEF", [AutoNumberingSortMethod.TopToBottom] = "BACEDF",
                [AutoNumberingSortMethod.LeftToRight] = "ADBECF", [AutoNumberingSortMethod.Zigzag] = "ABCFED",
                [AutoNumberingSortMethod.BottomToTop] = "DFEACB", [AutoNumberingSortMethod.RightToLeft] = "CFBEAD",
            };
            foreach (var kv in expected)
            {
                var items = AutoNumberingService.BuildWorkItems(uidoc, NumberingOpts(cat, pars, AutoNumberingScope.EntireModel, kv.Key, "", "", 1, 1, false));
                Assert.Equal(kv.Value, string.Concat(items.Select(i => names[i.Element.Id])));
                // An empty prefix and suffix with start 1 and step 1 give plain 1 to 6 in sort
                // order.
                Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, items.Select(i => i.NewValue));
            }
        }

        [Fact]
        public void Numbering_skips_filled_values_without_gaps_and_gives_a_type_parameter_one_number_per_type()
        {
            var doc = new Document();
            var doors = Cat(doc, BuiltInCategory.OST_Doors);
            var typeMark = new InternalDefinition("Type Mark", StorageType.String);
            var t1 = new FamilySymbol { Name = "T1", FamilyName = "Door", Category = doors };
            var t2 = new FamilySymbol { Name = "T2", FamilyName = "Door", Category = doors };
            t1.AddParameter(typeMark, StorageType.String);
            // T1's Type Mark starts empty, while T2's already holds T-9.
            t2.AddParameter(typeMark, StorageType.String, "T-9");
            doc.Add(t1); doc.Add(t2);
            // The doors at X 0 and X 5 use type T1, and the door at X 10 uses T2.
            var d = new[] { Placed(doc, BuiltInCategory.OST_Doors, 0, 0, t1.Id), Placed(doc, BuiltInCategory.OST_Doors, 5, 0, t1.Id), Placed(doc, BuiltInCategory.OST_Doors, 10, 0, t2.Id) };
            Commit(doc, () => d[1].get_Parameter(BuiltInParameter.ALL_MODEL_MARK).Set("M-7"));
            var cat = AutoNumberingService.GetCategoryItems(doc).Single(c => c.BuiltInCat == BuiltInCategory.OST_Doors);
            var pars = AutoNumberingService.GetTargetParameters(doc, cat, ParameterScopeFilter.All);
            pars.Single(p => p.IsTypeParameter && p.Name == "Type Mark").IsSelected = true;

            var items = AutoNumberingService.BuildWorkItems(new UIDocument(doc), NumberingOpts(cat, pars, AutoNumberingScope.EntireModel, AutoNumberingSortMethod.LeftToRight, "", "", 1, 1, true));
            // Rows go door by door, Mark then Type Mark, and draw from one counter. Door 1 gets
            // Mark 1 and T1's Type Mark 2. Door 2 keeps its filled Mark M-7 without using a
            // number, and its Type Mark repeats T1's 2. Door 3 gets Mark 3, and T2 keeps T-9.
            Assert.Equal(new[] { "1", "2", "M-7", "2", "3", "T-9" }, items.Select(i => i.NewValue));
            var result = AutoNumberingService.ApplyNumbering(doc, items);
            // Four writes and two kept values, with T1's Type Mark written on two rows with the
            // same value.
            Assert.Equal((6, 4, 2, 0), (result.Total, result.Updated, result.Skipped, result.Failed));
            Assert.Equal(new[] { "1", "M-7", "3" }, d.Select(Mark));
            Assert.Equal(new[] { "2", "T-9" }, new[] { t1, t2 }.Select(t => t.LookupParameter("Type Mark").AsString()));
        }
    }
}
