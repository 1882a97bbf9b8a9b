/*
 * Collects renameable model elements or sheets into row items, previews new names from the user's
 * options, and writes accepted names back in a single transaction. The Collect methods build rows
 * whose new name equals the current name, with status OK. The Preview methods then rewrite each
 * row's new name, status and conflict flag in list order. The Execute methods act only on selected
 * rows without a conflict, and they trust the new name and conflict flag left by the most recent
 * preview. Preview must therefore run again after any selection or option change and before
 * Execute. Name clashes are checked case-insensitively, against other model elements and against
 * earlier rows in the same plan.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;

namespace App.Sorting
{
    public static class BatchRenamer
    {
        /// <summary>
        /// Every previewed name, sheet number and sheet name is rejected if it contains any of
        /// these characters. The status names the first character found, in array order.
        /// </summary>
        private static readonly char[] RevitForbiddenChars =
        {
            '\\', '{', '}', '[', ']', ':', ';', '<', '>', '?', '`', '~', '|'
        };

        /// <summary>
        /// Returns one row per candidate element of the chosen target, sorted for display and
        /// numbered 1, 2, 3… in that order. A null document, or a target with no matching case,
        /// gives an empty list.
        /// </summary>
        public static List<CYSAREX.GeneralRenameItem> CollectRenameItems(Document doc, CYSAREX.GeneralRenameTarget target, string subFilter)
        {
            var items = new List<CYSAREX.GeneralRenameItem>();
            if (doc == null) return items;

            switch (target)
            {
                case CYSAREX.GeneralRenameTarget.Families:
                    {
                        var collector = new FilteredElementCollector(doc).OfClass(typeof(Family)).WhereElementIsNotElementType();
                        var families = collector.Cast<Family>().Where(IsValidFamily).ToList();
                        // An empty subFilter or "All" means no filter. Otherwise the family's
                        // category name must equal subFilter ignoring case, so families with no
                        // category drop out whenever a filter is set.
                        if (!string.IsNullOrEmpty(subFilter) && subFilter != "All")
                            families = families.Where(x => x.FamilyCategory != null && x.FamilyCategory.Name.Equals(subFilter, StringComparison.OrdinalIgnoreCase)).ToList();
                        // Sorts by category name, with "None" for a missing category, then by
                        // family name ignoring case. The order matters because DisplayIndex and
                        // the preview's first-claim duplicate check both follow it.
                        families = families.OrderBy(GetFamilyCategoryName).ThenBy(GetFamilyName, new CaseInsensitiveComparer()).ToList();
                        int i = 1;
                        foreach (var f in families)
                        {
                            // The "None" label is for display only. New and original names both
                            // start as the current family name.
                            string cat = f.FamilyCategory != null ? f.FamilyCategory.Name : "None";
                            items.Add(new CYSAREX.GeneralRenameItem
                            {
                                DisplayIndex = i++,
                                Element = f,
                                ElementId = f.Id,
                                CategoryOrType = cat,
                                OriginalName = f.Name,
                                NewName = f.Name,
                                Status = "OK"
                            });
                        }
                        break;
                    }
                case CYSAREX.GeneralRenameTarget.FamilyTypes:
                    {
                        // OfClass(ElementType) with WhereElementIsElementType gathers every type
                        // in the model, not only family symbols.
                        var collector = new FilteredElementCollector(doc).OfClass(typeof(ElementType)).WhereElementIsElementType();
                        var types = collector.Cast<ElementType>().Where(IsValidElementType).ToList();
                        if (!string.IsNullOrEmpty(subFilter) && subFilter != "All")
                            types = types.Where(x => x.Category.Name.Equals(subFilter, StringComparison.OrdinalIgnoreCase)).ToList();
                        // Sorts by category, then family name, then type name, using the default
                        // string ordering, not the case-insensitive comparer used elsewhere.
                        types = types.OrderBy(GetTypeCategoryName).ThenBy(GetTypeFamilyName).ThenBy(GetTypeName).ToList();
                        int i = 1;
                        foreach (var t in types)
                        {
                            string cat = t.Category != null ? t.Category.Name : "None";
                            items.Add(new CYSAREX.GeneralRenameItem
                            {
                                DisplayIndex = i++,
                                Element = t,
                                ElementId = t.Id,
                                CategoryOrType = cat,
                                OriginalName = t.Name ?? string.Empty,
                                NewName = t.Name ?? string.Empty,
                                Status = "OK"
                            });
                        }
                        break;
                    }
                case CYSAREX.GeneralRenameTarget.Views:
                    {
                        var collector = new FilteredElementCollector(doc).OfClass(typeof(View)).WhereElementIsNotElementType();
                        var views = collector.Cast<View>().Where(IsListableView).ToList();
                        // For views, "All Views" is the no-filter value rather than "All". Any
                        // label that MatchesViewFilter does not recognise keeps every view.
                        if (!string.IsNullOrEmpty(subFilter) && subFilter != "All Views")
                            views = views.Where(x => MatchesViewFilter(x, subFilter)).ToList();
                        // Sorts by the ViewType enum name as text, then by view name ignoring
                        // case. For example, all "FloorPlan" rows come before all "Section" rows.
                        views = views.OrderBy(GetViewTypeName).ThenBy(GetViewName, new CaseInsensitiveComparer()).ToList();
                        int i = 1;
                        foreach (var v in views)
                        {
                            items.Add(new CYSAREX.GeneralRenameItem
                            {
                                DisplayIndex = i++,
                                Element = v,
                                ElementId = v.Id,
                                CategoryOrType = v.ViewType.ToString(),
                                OriginalName = v.Name ?? string.Empty,
                                NewName = v.Name ?? string.Empty,
                                Status = "OK"
                            });
                        }
                        break;
                    }
                case CYSAREX.GeneralRenameTarget.Levels:
                    {
                        var collector = new FilteredElementCollector(doc).OfClass(typeof(Level)).WhereElementIsNotElementType();
                        // Levels take no subFilter and are ordered by ascending elevation, so
                        // DisplayIndex runs bottom to top.
                        var levels = collector.Cast<Level>().Where(IsValidLevel).OrderBy(GetLevelElevation).ToList();
                        int i = 1;
                        foreach (var l in levels)
                        {
                            items.Add(new CYSAREX.GeneralRenameItem
                            {
                                DisplayIndex = i++,
                                Element = l,
                                ElementId = l.Id,
                                CategoryOrType = "Level",
                                OriginalName = l.Name ?? string.Empty,
                                NewName = l.Name ?? string.Empty,
                                Status = "OK"
                            });
                        }
                        break;
                    }
                case CYSAREX.GeneralRenameTarget.Grids:
                    {
                        var collector = new FilteredElementCollector(doc).OfClass(typeof(Grid)).WhereElementIsNotElementType();
                        var grids = collector.Cast<Grid>().Where(IsValidGrid).OrderBy(GetGridName, new CaseInsensitiveComparer()).ToList();
                        int i = 1;
                        foreach (var g in grids)
                        {
                            items.Add(new CYSAREX.GeneralRenameItem
                            {
                                DisplayIndex = i++,
                                Element = g,
                                ElementId = g.Id,
                                CategoryOrType = "Grid",
                                OriginalName = g.Name ?? string.Empty,
                                NewName = g.Name ?? string.Empty,
                                Status = "OK"
                            });
                        }
                        break;
                    }
                case CYSAREX.GeneralRenameTarget.Rooms:
                    {
                        // Rooms are gathered by built-in category rather than by class and then
                        // cast to Room.
                        var collector = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType();
                        // Rooms without a location are left out. Ordering is by room number
                        // ignoring case, not by room name.
                        var rooms = collector.Cast<Autodesk.Revit.DB.Architecture.Room>().Where(IsPlacedRoom).OrderBy(GetRoomNumber, new CaseInsensitiveComparer()).ToList();
                        int i = 1;
                        foreach (var r in rooms)
                        {
                            var nameParam = r.get_Parameter(BuiltInParameter.ROOM_NAME);
                            // The shown name comes from the room-name parameter, with Element.Name
                            // used only when that parameter is absent. Execution writes back
                            // through the same parameter.
                            string roomName = nameParam != null ? nameParam.AsString() : r.Name;
                            items.Add(new CYSAREX.GeneralRenameItem
                            {
                                DisplayIndex = i++,
                                Element = r,
                                ElementId = r.Id,
                                CategoryOrType = "Room",
                                OriginalName = roomName,
                                NewName = roomName,
                                Status = "OK"
                            });
                        }
                        break;
                    }
            }
            return items;
        }

        /// <summary>
        /// Returns one row per sheet, ordered by sheet number ignoring case, with new number and
        /// name equal to the current ones. A null document gives an empty list.
        /// </summary>
        public static List<CYSAREX.SheetRenameItem> CollectSheetRenameItems(Document doc)
        {
            var items = new List<CYSAREX.SheetRenameItem>();
            if (doc == null) return items;

            var collector = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).WhereElementIsNotElementType();
            var sheets = collector.Cast<ViewSheet>().Where(IsValidSheet).OrderBy(GetSheetNumber, new CaseInsensitiveComparer()).ToList();
            int i = 1;
            foreach (var s in sheets)
            {
                items.Add(new CYSAREX.SheetRenameItem
                {
                    DisplayIndex = i++,
                    SheetElement = s,
                    ElementId = s.Id,
                    OriginalSheetNumber = s.SheetNumber ?? string.Empty,
                    OriginalSheetName = s.Name ?? string.Empty,
                    NewSheetNumber = s.SheetNumber ?? string.Empty,
                    NewSheetName = s.Name ?? string.Empty,
                    Status = "OK"
                });
            }
            return items;
        }

        /// <summary>
        /// Maps a filter label to one ViewType. An unrecognised label returns true, so the view is
        /// kept.
        /// </summary>
        private static bool MatchesViewFilter(View v, string filter)
        {
            if (v == null) return false;
            switch (filter)
            {
                case "Floor Plans":   return v.ViewType == ViewType.FloorPlan;
                case "Ceiling Plans": return v.ViewType == ViewType.CeilingPlan;
                case "3D Views":      return v.ViewType == ViewType.ThreeD;
                case "Sections":      return v.ViewType == ViewType.Section;
                case "Elevations":    return v.ViewType == ViewType.Elevation;
                case "Drafting Views":return v.ViewType == ViewType.DraftingView;
                case "Schedules":     return v.ViewType == ViewType.Schedule;
                case "Legends":       return v.ViewType == ViewType.Legend;
            }
            return true;
        }

        /// <summary>
        /// Rewrites each row's NewName, Status and HasConflict from the options. Unselected rows
        /// are reset to their original name and marked "Skipped".
        /// </summary>
        public static void PreviewGeneralRename(Document doc, IList<CYSAREX.GeneralRenameItem> items, CYSAREX.GeneralRenameOptions opts, CYSAREX.GeneralRenameTarget target)
        {
            if (items == null || opts == null) return;
            // Holds names that stay in the model and that selected rows must not take. It is
            // compared ignoring case.
            var existingNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Current names of selected rows, each held until its row is renamed in grid order.
            var heldNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (doc != null)
            {
                // Selected rows are left out because their current names are about to change; they
                // go to heldNames instead. Unselected rows keep their names, so those names stay in
                // the set and can block a new name.
                var idsInGrid = new HashSet<long>(items.Where(IsSelectedWithElement).Select(GetItemElementId));
                // Only Families and Views get an existing-name set. For the other targets, only
                // duplicates within the plan itself are flagged.
                if (target == CYSAREX.GeneralRenameTarget.Families)
                {
                    var collector = new FilteredElementCollector(doc).OfClass(typeof(Family)).WhereElementIsNotElementType();
                    foreach (var fam in collector.Cast<Family>())
                    {
                        // Existing names are trimmed before they are stored. Blank names are
                        // skipped.
                        if (fam != null && !idsInGrid.Contains(CYSAREX.RevitIdUtils.Value(fam.Id)) && !string.IsNullOrEmpty(fam.Name))
                            existingNames.Add(fam.Name.Trim());
                    }
                }
                else if (target == CYSAREX.GeneralRenameTarget.Views)
                {
                    var collector = new FilteredElementCollector(doc).OfClass(typeof(View)).WhereElementIsNotElementType();
                    foreach (var v in collector.Cast<View>())
                    {
                        if (v != null && !idsInGrid.Contains(CYSAREX.RevitIdUtils.Value(v.Id)) && !string.IsNullOrEmpty(v.Name))
                            existingNames.Add(v.Name.Trim());
                    }
                }
                if (target == CYSAREX.GeneralRenameTarget.Families || target == CYSAREX.GeneralRenameTarget.Views)
                    heldNames.UnionWith(items.Where(IsSelectedWithElement).Select(x => x.OriginalName ?? string.Empty));
            }

            // Shared by every row in this pass, so the first selected row to produce a name claims
            // it. Each later row with the same name, ignoring case, is flagged.
            var duplicateTracker = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // Skipped rows never reach ValidateName, so their names are not entered in the
                // duplicate tracker.
                if (!item.IsSelected)
                {
                    item.NewName = item.OriginalName;
                    item.Status = "Skipped";
                    item.HasConflict = false;
                    continue;
                }

                // Transforms run in a fixed order: find/replace, token removal, start/end cuts,
                // prefix/suffix, whitespace collapse, then case. For example, "Wall Old 1" with
                // Find "Old", Replace "New", Prefix "X-" and UpperCase becomes "X-WALL NEW 1".
                string name = item.OriginalName ?? string.Empty;
                if (!string.IsNullOrEmpty(opts.FindText))
                {
                    // With MatchCase, an exact ordinal String.Replace is used. Without it, the
                    // escaped find text goes through a case-insensitive regex, and "$" in the
                    // replacement is doubled so it stays literal rather than acting as a group
                    // reference.
                    if (opts.MatchCase)
                        name = name.Replace(opts.FindText, opts.ReplaceText ?? string.Empty);
                    else
                        name = Regex.Replace(name, Regex.Escape(opts.FindText), (opts.ReplaceText ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
                }

                if (!string.IsNullOrEmpty(opts.RemoveText))
                {
                    // Removal tokens are split on commas or semicolons and trimmed at both ends.
                    // For example, "Copy; old" removes every "Copy" and "old", and obeys MatchCase
                    // in the same way as find/replace.
                    var parts = opts.RemoveText.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 0)
                    {
                        foreach (var p in parts)
                        {
                            var tok = p.Trim();
                            if (string.IsNullOrEmpty(tok)) continue;
                            if (opts.MatchCase)
                                name = name.Replace(tok, string.Empty);
                            else
                                name = Regex.Replace(name, Regex.Escape(tok), string.Empty, RegexOptions.IgnoreCase);
                        }
                    }
                }

                // A cut applies only when the name is strictly longer than the count, so it never
                // empties the name. For example, "A-101" with RemoveStartCount 2 becomes "101",
                // while "AB" with count 2 stays "AB".
                if (opts.RemoveStartCount > 0 && name.Length > opts.RemoveStartCount)
                    name = name.Substring(opts.RemoveStartCount);
                if (opts.RemoveEndCount > 0 && name.Length > opts.RemoveEndCount)
                    name = name.Substring(0, name.Length - opts.RemoveEndCount);

                // The prefix and suffix are added after the cuts, so the start/end counts never
                // remove them.
                if (!string.IsNullOrEmpty(opts.Prefix) || !string.IsNullOrEmpty(opts.Suffix))
                    name = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", opts.Prefix ?? string.Empty, name, opts.Suffix ?? string.Empty);

                // Runs after prefix/suffix, so spaces they bring in are trimmed too. Any run of
                // two or more whitespace characters becomes one space, for example "  A   B "
                // becomes "A B".
                if (opts.TrimExtraWhitespace)
                    name = Regex.Replace(name.Trim(), @"\s{2,}", " ");

                // Case is applied last, so it also changes the prefix and suffix text.
                name = ApplyCase(name, opts.CaseMode);
                item.NewName = name;

                // A failed check stores the error text as the row's status and sets HasConflict.
                // Execution then skips that row.
                // Execution renames in grid order, so a name still held by a later or failing
                // selected row is taken, as an existing name is.
                bool held = heldNames.Contains(name) && !string.Equals(name, item.OriginalName, StringComparison.OrdinalIgnoreCase);
                string err = held ? "Name conflict with existing element" : ValidateName(name, target, existingNames, duplicateTracker);
                if (!string.IsNullOrEmpty(err))
                {
                    item.Status = err;
                    item.HasConflict = true;
                }
                else
                {
                    heldNames.Remove(item.OriginalName ?? string.Empty);
                    item.Status = "OK";
                    item.HasConflict = false;
                }
            }
        }

        /// <summary>
        /// Recomputes each selected sheet's number, and optionally its name, then validates both.
        /// Unselected rows keep their originals, are marked "Skipped", and use up no number.
        /// </summary>
        public static void PreviewSheetRenumber(Document doc, IList<CYSAREX.SheetRenameItem> items, CYSAREX.SheetRenumberOptions opts)
        {
            if (items == null || opts == null) return;
            var existingNumbers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (doc != null)
            {
                var collector = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).WhereElementIsNotElementType();
                // As in the general preview, selected sheets are left out of the existing set
                // because their numbers will change; those left in conflict are checked after the
                // rows. Unselected sheets keep blocking their current numbers.
                var idsInGrid = new HashSet<long>(items.Where(IsSelectedWithSheet).Select(GetSheetItemElementId));
                foreach (var sheet in collector.Cast<ViewSheet>())
                {
                    if (sheet != null && !idsInGrid.Contains(CYSAREX.RevitIdUtils.Value(sheet.Id)) && !string.IsNullOrEmpty(sheet.SheetNumber))
                        existingNumbers.Add(sheet.SheetNumber.Trim());
                }
            }

            int currentNum = opts.StartNumber;
            // A step of zero or less is raised to 1, so numbers always increase. For example, Step
            // 0 gives 1, 2, 3.
            int step = Math.Max(1, opts.Step);

            var duplicateTracker = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (!item.IsSelected)
                {
                    item.NewSheetNumber = item.OriginalSheetNumber;
                    item.NewSheetName = item.OriginalSheetName;
                    item.Status = "Skipped";
                    item.HasConflict = false;
                    continue;
                }

                string num = item.OriginalSheetNumber;
                // With StartNumber 5, Step 10, Prefix "A-", and FormatString null (which falls
                // back to "000"), successive selected rows get "A-005" and then "A-015". The
                // joined result is trimmed.
                if (opts.EnableNumbering)
                {
                    string numPart = currentNum.ToString(opts.FormatString ?? "000");
                    num = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", opts.Prefix ?? string.Empty, numPart, opts.Suffix ?? string.Empty).Trim();
                    // The counter advances only for selected rows and only when numbering is
                    // enabled.
                    currentNum += step;
                }
                // When numbering is off, the original number is kept and still passes through the
                // clash checks.
                item.NewSheetNumber = num;

                string name = item.OriginalSheetName;
                if (opts.EnableNameTransform)
                {
                    name = TransformSheetName(name, opts.NameFind, opts.NameReplace, opts.NameMatchCase, opts.NameRemoveText, opts.NamePrefix, opts.NameSuffix, opts.NameCase);
                }
                item.NewSheetName = name;

                // The number is validated first, and the name is checked only if the number
                // passes, so each row reports at most one error. A number that passes is entered
                // in the tracker even if the name then fails.
                string err = ValidateSheetNumber(num, existingNumbers, duplicateTracker);
                if (string.IsNullOrEmpty(err))
                    err = ValidateSheetName(name);

                if (!string.IsNullOrEmpty(err))
                {
                    item.Status = err;
                    item.HasConflict = true;
                }
                else
                {
                    item.Status = "OK";
                    item.HasConflict = false;
                }
            }

            // A selected sheet left in conflict is not renumbered and keeps its number, so a row
            // that takes that number clashes too.
            for (bool changed = true; changed; )
            {
                changed = false;
                var kept = new HashSet<string>(items.Where(x => x.IsSelected && x.HasConflict).Select(x => x.OriginalSheetNumber ?? string.Empty), StringComparer.OrdinalIgnoreCase);
                foreach (var item in items.Where(x => x.IsSelected && !x.HasConflict && kept.Contains(x.NewSheetNumber ?? string.Empty)))
                {
                    item.Status = "Sheet Number conflict with existing sheets";
                    item.HasConflict = true;
                    changed = true;
                }
            }
        }

        /// <summary>
        /// Same pipeline as the general preview but without start/end cuts or whitespace collapse.
        /// A null name becomes empty, and the match flag governs both find/replace and token
        /// removal.
        /// </summary>
        private static string TransformSheetName(string s, string find, string replace, bool matchCase, string remove, string prefix, string suffix, CYSAREX.TextCaseMode caseMode)
        {
            if (s == null) s = string.Empty;
            string res = s;

            if (!string.IsNullOrEmpty(find))
            {
                if (matchCase)
                    res = res.Replace(find, replace ?? string.Empty);
                else
                    res = Regex.Replace(res, Regex.Escape(find), (replace ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
            }

            if (!string.IsNullOrEmpty(remove))
            {
                var parts = remove.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var p in parts)
                {
                    var tok = p.Trim();
                    if (string.IsNullOrEmpty(tok)) continue;
                    if (matchCase)
                        res = res.Replace(tok, string.Empty);
                    else
                        res = Regex.Replace(res, Regex.Escape(tok), string.Empty, RegexOptions.IgnoreCase);
                }
            }

            if (!string.IsNullOrEmpty(prefix) || !string.IsNullOrEmpty(suffix))
                res = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", prefix ?? string.Empty, res, suffix ?? string.Empty);

            res = ApplyCase(res, caseMode);
            return res;
        }

        /// <summary>
        /// None, or empty text, returns the input unchanged. Upper and lower case use the invariant
        /// culture.
        /// </summary>
        private static string ApplyCase(string text, CYSAREX.TextCaseMode caseMode)
        {
            if (string.IsNullOrEmpty(text) || caseMode == CYSAREX.TextCaseMode.None) return text;
            switch (caseMode)
            {
                case CYSAREX.TextCaseMode.UpperCase:
                    return text.ToUpperInvariant();
                case CYSAREX.TextCaseMode.LowerCase:
                    return text.ToLowerInvariant();
                case CYSAREX.TextCaseMode.TitleCase:
                    // Text is lowercased first because ToTitleCase leaves all-capital words
                    // unchanged. For example, "LEVEL 01" becomes "level 01" and then "Level 01".
                    // Title case uses the current culture.
                    return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());
                default:
                    return text;
            }
        }

        /// <summary>
        /// Checks run in order: blank, forbidden character, clash with an existing name, then clash
        /// with an earlier row. Only the first failure is returned, and null means valid.
        /// </summary>
        private static string ValidateName(string name, CYSAREX.GeneralRenameTarget target, HashSet<string> existingNames, Dictionary<string, int> duplicateTracker)
        {
            if (string.IsNullOrWhiteSpace(name)) return "Name is empty";
            foreach (char c in RevitForbiddenChars)
            {
                if (name.IndexOf(c) >= 0) return string.Format(CultureInfo.InvariantCulture, "Forbidden character '{0}'", c);
            }
            // The lookup uses the exact string, with no trimming.
            if (existingNames.Contains(name)) return "Name conflict with existing element";
            int prev;
            // A repeated name increments its count and fails. A new name is recorded with count 1
            // and passes.
            if (duplicateTracker.TryGetValue(name, out prev)){ duplicateTracker[name] = prev + 1; return "Name conflict in current rename plan"; }
            duplicateTracker[name] = 1; return null;
        }

        /// <summary>
        /// Same sequence as ValidateName, applied to sheet numbers against existing sheets and the
        /// current plan.
        /// </summary>
        private static string ValidateSheetNumber(string number, HashSet<string> existingNumbers, Dictionary<string, int> duplicateTracker)
        {
            if (string.IsNullOrWhiteSpace(number)) return "Sheet number is empty";
            foreach (char c in RevitForbiddenChars)
            {
                if (number.IndexOf(c) >= 0) return string.Format(CultureInfo.InvariantCulture, "Forbidden character '{0}'", c);
            }
            if (existingNumbers.Contains(number)) return "Sheet Number conflict with existing sheets";
            int prev;
            if (duplicateTracker.TryGetValue(number, out prev)){ duplicateTracker[number] = prev + 1; return "Sheet Number conflict in current rename plan"; }
            duplicateTracker[number] = 1; return null;
        }

        /// <summary>
        /// Sheet names are only checked for blanks and forbidden characters, because duplicate
        /// sheet names are never tested here.
        /// </summary>
        private static string ValidateSheetName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "Name is empty";
            foreach (char c in RevitForbiddenChars)
            {
                if (name.IndexOf(c) >= 0) return string.Format(CultureInfo.InvariantCulture, "Forbidden character '{0}'", c);
            }
            return null;
        }

        /// <summary>
        /// Renames every selected row without a conflict inside one transaction. A failing row is
        /// counted and described, and the rest still go ahead and are committed together.
        /// </summary>
        public static CYSAREX.BatchRenameExecutionResult ExecuteGeneralRename(Document doc, IList<CYSAREX.GeneralRenameItem> items, CYSAREX.GeneralRenameTarget target)
        {
            var res = new CYSAREX.BatchRenameExecutionResult();
            if (doc == null || items == null || items.Count == 0) return res;
            // Total counts every selected row without a conflict. Rows whose element is null or no
            // longer valid are then skipped without being counted as updated or failed.
            var validItems = items.Where(IsExecutable).ToList();
            res.Total = validItems.Count;
            if (validItems.Count == 0) return res;

            using (var t = new Transaction(doc, "Batch rename " + target.ToString()))
            {
                // The failure preprocessor must be attached before Start so that it handles
                // failures posted during this transaction.
                var op = t.GetFailureHandlingOptions();
                op.SetFailuresPreprocessor(new App.Sorting.WarningSuppressor());
                t.SetFailureHandlingOptions(op);
                t.Start();
                foreach (var item in validItems)
                {
                    if (item.Element == null || !item.Element.IsValidObject) continue;
                    // Each row has its own try, so one exception records a failure without
                    // aborting the transaction or the remaining rows.
                    try
                    {
                        if (target == CYSAREX.GeneralRenameTarget.Families)
                        {
                            var fam = item.Element as Family;
                            if (fam != null)
                            {
                                fam.Name = item.NewName;
                                res.Updated++;
                            }
                        }
                        else if (target == CYSAREX.GeneralRenameTarget.Rooms)
                        {
                            var room = item.Element as Autodesk.Revit.DB.Architecture.Room;
                            var nameParam = room != null ? room.get_Parameter(BuiltInParameter.ROOM_NAME) : null;
                            // Rooms are renamed through the room-name parameter when it exists and
                            // is writable. Otherwise Element.Name is set, matching how the name
                            // was read at collection.
                            if (nameParam != null && !nameParam.IsReadOnly)
                            {
                                nameParam.Set(item.NewName);
                                res.Updated++;
                            }
                            else
                            {
                                item.Element.Name = item.NewName;
                                res.Updated++;
                            }
                        }
                        else
                        {
                            item.Element.Name = item.NewName;
                            res.Updated++;
                        }
                    }
                    catch (Exception ex)
                    {
                        res.Failed++;
                        res.FailureDetails.Add(string.Format(CultureInfo.InvariantCulture, "Renaming '{0}' failed: {1}", item.OriginalName, ex.Message));
                    }
                }
                // The commit happens even if some rows failed, so successful renames are kept as
                // one undoable step.
                t.Commit();
            }
            return res;
        }

        /// <summary>
        /// Unlike the general rename, this is all or nothing. Any exception rolls back the whole
        /// transaction and reports every row as failed.
        /// </summary>
        public static CYSAREX.BatchRenameExecutionResult ExecuteSheetRename(Document doc, IList<CYSAREX.SheetRenameItem> items)
        {
            var res = new CYSAREX.BatchRenameExecutionResult();
            if (doc == null || items == null || items.Count == 0) return res;
            var validItems = items.Where(IsExecutableSheet).ToList();
            res.Total = validItems.Count;
            if (validItems.Count == 0) return res;

            // Eight hex characters of a fresh GUID make the temporary numbers distinct from
            // ordinary sheet numbers.
            string prefix = System.Guid.NewGuid().ToString("N").Substring(0, 8);

            // The transaction is disposed in the finally block, so it is released on the early
            // returns as well.
            var t = new Transaction(doc, "Batch rename sheets");
            try
            {
                var op = t.GetFailureHandlingOptions();
                op.SetFailuresPreprocessor(new App.Sorting.WarningSuppressor());
                t.SetFailureHandlingOptions(op);
                t.Start();

                // The first pass moves every target sheet to a unique temporary number,
                // "TEMP_<prefix>_<row index>". This frees all old numbers, so swaps such as
                // A101↔A102 do not collide with a number still held by another sheet in the batch.
                for (int i = 0; i < validItems.Count; i++)
                {
                    var item = validItems[i];
                    var sheet = item.SheetElement;
                    if (sheet != null && sheet.IsValidObject)
                    {
                        try
                        {
                            string tempNum = string.Format(CultureInfo.InvariantCulture, "TEMP_{0}_{1}", prefix, i);
                            sheet.SheetNumber = tempNum;
                        }
                        catch (Exception ex)
                        {
                            // Rolling back restores every sheet already moved to a temporary
                            // number.
                            t.RollBack();
                            res.Failed = validItems.Count;
                            res.FailureDetails.Add("Temp sheet number rename failed: " + ex.Message);
                            return res;
                        }
                    }
                }

                // The second pass sets the final numbers, which are now free of clashes within the
                // batch, and the names in the same step.
                for (int i = 0; i < validItems.Count; i++)
                {
                    var item = validItems[i];
                    var sheet = item.SheetElement;
                    if (sheet != null && sheet.IsValidObject)
                    {
                        try
                        {
                            sheet.SheetNumber = item.NewSheetNumber;
                            // An empty new name leaves the sheet's current name unchanged.
                            if (!string.IsNullOrEmpty(item.NewSheetName))
                            {
                                sheet.Name = item.NewSheetName;
                            }
                            res.Updated++;
                        }
                        catch (Exception ex)
                        {
                            t.RollBack();
                            res.Failed = validItems.Count;
                            // Updated is reset to 0 because the rollback undoes the sheets already
                            // counted.
                            res.Updated = 0;
                            res.FailureDetails.Add(string.Format(CultureInfo.InvariantCulture, "Sheet '{0}' rename failed: {1}", item.OriginalSheetNumber, ex.Message));
                            return res;
                        }
                    }
                }

                t.Commit();
            }
            finally
            {
                if (t != null) t.Dispose();
            }
            return res;
        }

        /// <summary>
        /// In-place families and families with an empty name are not offered for renaming.
        /// </summary>
        private static bool IsValidFamily(Family f) { return f != null && !f.IsInPlace && !string.IsNullOrEmpty(f.Name); }
        private static string GetFamilyCategoryName(Family f) { return f.FamilyCategory == null ? "None" : f.FamilyCategory.Name; }
        private static string GetFamilyName(Family f) { return f.Name; }

        private static bool IsValidElementType(ElementType t) { return t != null && t.Category != null && !string.IsNullOrEmpty(t.Name); }
        private static string GetTypeCategoryName(ElementType t) { return t.Category.Name; }
        private static string GetTypeFamilyName(ElementType t) { return t.FamilyName; }
        private static string GetTypeName(ElementType t) { return t.Name; }

        /// <summary>
        /// Excludes view templates, sheets, and drafting views whose name starts with
        /// "TitleBlock_".
        /// </summary>
        private static bool IsListableView(View v) { return v != null && !v.IsTemplate && !(v is ViewSheet) && !(v is ViewDrafting && v.Name.StartsWith("TitleBlock_")); }
        private static string GetViewTypeName(View v) { return v.ViewType.ToString(); }
        private static string GetViewName(View v) { return v.Name; }

        private static bool IsValidLevel(Level l) { return l != null; }
        private static double GetLevelElevation(Level l) { return l.Elevation; }

        private static bool IsValidGrid(Grid g) { return g != null; }
        private static string GetGridName(Grid g) { return g.Name; }

        /// <summary>
        /// Only rooms with a location count as placed. The others are left out of collection.
        /// </summary>
        private static bool IsPlacedRoom(Autodesk.Revit.DB.Architecture.Room r) { return r != null && r.Location != null; }
        private static string GetRoomNumber(Autodesk.Revit.DB.Architecture.Room r) { return r.Number; }

        /// <summary>
        /// Excludes template sheets.
        /// </summary>
        private static bool IsValidSheet(ViewSheet s) { return s != null && !s.IsTemplate; }
        private static string GetSheetNumber(ViewSheet s) { return s.SheetNumber; }

        /// <summary>
        /// Builds the ids of selected rows, which both previews leave out of the existing-name
        /// sets.
        /// </summary>
        private static bool IsSelectedWithElement(CYSAREX.GeneralRenameItem i) { return i.IsSelected && i.Element != null; }
        private static long GetItemElementId(CYSAREX.GeneralRenameItem i) { return CYSAREX.RevitIdUtils.Value(i.Element.Id); }

        private static bool IsSelectedWithSheet(CYSAREX.SheetRenameItem i) { return i.IsSelected && i.SheetElement != null; }
        private static long GetSheetItemElementId(CYSAREX.SheetRenameItem i) { return CYSAREX.RevitIdUtils.Value(i.SheetElement.Id); }

        /// <summary>
        /// Does not require an element. Rows with a null element are skipped later by the execution
        /// loop.
        /// </summary>
        private static bool IsExecutable(CYSAREX.GeneralRenameItem i) { return i.IsSelected && !i.HasConflict; }
        private static bool IsExecutableSheet(CYSAREX.SheetRenameItem i) { return i.IsSelected && !i.HasConflict && i.SheetElement != null; }
    }
}
