/*
 * Duplicates the selected views or sheets a given number of times inside one transaction group,
 * which Assimilate merges into a single undo step. Each copy runs in its own transaction, so a
 * failing copy rolls back alone while earlier copies stay. Existing view names and sheet numbers
 * are collected once into case-insensitive sets, which every new name is checked against and then
 * added to, so copies made in the same run stay distinct. BuildName makes each candidate from
 * find/replace, prefix, suffix and a number, and MakeUnique appends a counter when the candidate
 * is taken. Outcomes are counted in the DuplicateReport, which is then written to a log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CYSAREX;

namespace App.Sorting
{
    internal static class ViewDuplicator
    {
        /// <summary>
        /// Throws when there is no active document; otherwise it always returns a report, and a
        /// failing copy is counted instead of thrown.
        /// </summary>
        public static DuplicateReport DuplicateSelectedViews(UIDocument uiDocument, DuplicateOptions options)
        {
            if (uiDocument == null || uiDocument.Document == null)
            {
                throw new InvalidOperationException(Resources.UiStrings.gd());
            }

            Document document = uiDocument.Document;
            DuplicateReport report = new DuplicateReport();
            HashSet<string> viewNames = CollectViewNames(document);
            HashSet<string> sheetNumbers = CollectSheetNumbers(document);
            // The auto number is shared by every copy of every selected element and is never below
            // 1: with start 0 and two views at 3 copies each, the copies get 1–3 and 4–6.
            int number = Math.Max(1, options.AutoNumberStart);

            using (TransactionGroup group = new TransactionGroup(document, Resources.UiStrings.Mj())) 
            {
                group.Start();
                foreach (ElementId id in options.SelectedIds)
                {
                    Element element = document.GetElement(id);
                    ViewSheet sheet = element as ViewSheet;
                    View view = element as View;
                    // An id that is not a View takes no number and no transaction; it is only
                    // counted as skipped.
                    if (view == null)
                    {
                        report.Skipped++;
                        report.Messages.Add(Resources.UiStrings.mh() + RevitIdUtils.ValueText(id));
                        continue;
                    }

                    // copy is 1-based; BuildName adds a copy suffix only from copy 2 on, so copy 1
                    // keeps the plain built name when auto numbering is off.
                    for (int copy = 1; copy <= options.NumberOfCopies; copy++)
                    {
                        using (Transaction transaction = new Transaction(document, Resources.UiStrings.mI()))
                        {
                            try
                            {
                                transaction.Start();
                                if (sheet != null)
                                {
                                    // Sheets and views take separate paths, and each path skips
                                    // the methods that belong to the other kind.
                                    DuplicateSheet(document, sheet, options, copy, number, viewNames, sheetNumbers, report);
                                }
                                else
                                {
                                    DuplicateView(document, view, options, copy, number, viewNames, report);
                                }
                                transaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                // A failure before Start leaves no transaction to roll back, so
                                // RollBack only runs when the transaction has started.
                                if (transaction.HasStarted())
                                {
                                    transaction.RollBack();
                                }

                                report.Failed++;
                                report.Messages.Add(Resources.UiStrings.bE() + Describe(view) + Resources.UiStrings.mc() + ex.Message);
                            }

                            // Runs after both success and failure, so a failed or skipped copy
                            // still uses up its number.
                            number++;
                        }
                    }
                }
                group.Assimilate();
            }

            // LogPath is null when the log can't be written.
            report.LogPath = DuplicationLogWriter.WriteDuplicationLog(report);
            return report;
        }

        private static void DuplicateView(Document document, View view, DuplicateOptions options, int copyIndex, int number, HashSet<string> viewNames, DuplicateReport report)
        {
            // The sheet methods don't apply to a plain view, so the view is skipped without a
            // transaction error.
            if (options.Method == DuplicateOption.EmptySheet ||
                options.Method == DuplicateOption.SheetWithViews ||
                options.Method == DuplicateOption.SheetWithViewsDetailing)
            {
                report.Skipped++;
                report.Messages.Add(Resources.UiStrings.mi() + Describe(view));
                return;
            }

            ViewDuplicateOption option = ToViewDuplicateOption(options.Method);
            // Checking first turns an unsupported option, such as dependent copies of a type that
            // doesn't allow them, into a skip rather than an exception.
            if (!CanDuplicate(view, option))
            {
                report.Skipped++;
                report.Messages.Add(Resources.UiStrings.mJ() + Describe(view) + Resources.UiStrings.mc() + option);
                return;
            }

            ElementId newId = view.Duplicate(option);
            View newView = document.GetElement(newId) as View;
            if (newView == null)
            {
                report.Failed++;
                report.Messages.Add(Resources.UiStrings.mj() + Describe(view));
                return;
            }

            ApplyUniqueViewName(newView, BuildName(view.Name, options, copyIndex, number), viewNames);
            report.Created++;
        }

        private static void DuplicateSheet(Document document, ViewSheet sheet, DuplicateOptions options, int copyIndex, int number, HashSet<string> viewNames, HashSet<string> sheetNumbers, DuplicateReport report)
        {
            // Only the three sheet methods are accepted; a view method chosen for a sheet is
            // reported as skipped.
            if (options.Method != DuplicateOption.EmptySheet &&
                options.Method != DuplicateOption.SheetWithViews &&
                options.Method != DuplicateOption.SheetWithViewsDetailing)
            {
                report.Skipped++;
                report.Messages.Add(Resources.UiStrings.mK() + sheet.SheetNumber);
                return;
            }

            // When the source has no title block, InvalidElementId is passed to ViewSheet.Create.
            ElementId titleBlockTypeId = GetTitleBlockTypeId(document, sheet);
            ViewSheet newSheet = ViewSheet.Create(document, titleBlockTypeId);
            string sheetNumber = BuildName(sheet.SheetNumber, options, copyIndex, number);
            // Sheet numbers get the isSheetNumber form of MakeUnique, and the result is added to
            // the set so later copies in this run avoid it.
            string uniqueNumber = MakeUnique(sheetNumber, sheetNumbers, true);
            newSheet.SheetNumber = uniqueNumber;
            sheetNumbers.Add(uniqueNumber);

            string sheetName = BuildName(sheet.Name, options, copyIndex, number);
            // Sheet names are not checked for uniqueness; a name that is empty or whitespace
            // leaves the new sheet with the name Create gave it.
            if (!string.IsNullOrWhiteSpace(sheetName))
            {
                newSheet.Name = sheetName;
            }

            if (options.Method == DuplicateOption.SheetWithViews || options.Method == DuplicateOption.SheetWithViewsDetailing)
            {
                // Viewports are copied before schedules; both use the same copy index and number,
                // so placed copies share their sheet's suffix.
                CopyViewports(document, sheet, newSheet, options, copyIndex, number, viewNames, report);
                CopySchedules(document, sheet, newSheet, options, copyIndex, number, viewNames, report);
            }

            // The sheet counts as created even when some of its viewports or schedules were
            // skipped.
            report.Created++;
        }

        private static void CopyViewports(Document document, ViewSheet source, ViewSheet target, DuplicateOptions options, int copyIndex, int number, HashSet<string> viewNames, DuplicateReport report)
        {
            foreach (ElementId viewportId in source.GetAllViewports())
            {
                Viewport viewport = document.GetElement(viewportId) as Viewport;
                if (viewport == null)
                    continue;

                View placedView = document.GetElement(viewport.ViewId) as View;
                if (placedView == null)
                    continue;

                ElementId viewId = DuplicatePlacedView(document, placedView, options, copyIndex, number, viewNames, report);
                // A placed view that could not be duplicated is left off the new sheet, and the
                // loop moves on.
                if (viewId == null || viewId == ElementId.InvalidElementId)
                    continue;

                try
                {
                    // Placing can fail, for example when a view is already on another sheet, so it
                    // is checked first and reported as skipped.
                    if (!Viewport.CanAddViewToSheet(document, target.Id, viewId))
                    {
                        report.Skipped++;
                        report.Messages.Add(Resources.UiStrings.mk() + placedView.Name);
                        continue;
                    }

                    // The copy is placed at the source viewport's box center, and the source
                    // viewport's type is then applied.
                    Viewport newViewport = Viewport.Create(document, target.Id, viewId, viewport.GetBoxCenter());
                    CopyElementType(viewport, newViewport);
                }
                catch (Exception ex)
                {
                    report.Skipped++;
                    report.Messages.Add(Resources.UiStrings.mL() + placedView.Name + Resources.UiStrings.mc() + ex.Message);
                }
            }
        }

        private static ElementId DuplicatePlacedView(Document document, View view, DuplicateOptions options, int copyIndex, int number, HashSet<string> viewNames, DuplicateReport report)
        {
            // The legend itself is placed, not a copy of it.
            if (view.ViewType == ViewType.Legend)
                return view.Id;

            // Only SheetWithViewsDetailing copies detailing; SheetWithViews makes plain
            // duplicates.
            ViewDuplicateOption option = options.Method == DuplicateOption.SheetWithViewsDetailing ? ViewDuplicateOption.WithDetailing : ViewDuplicateOption.Duplicate;
            if (!CanDuplicate(view, option))
            {
                report.Skipped++;
                report.Messages.Add(Resources.UiStrings.ml() + Describe(view));
                return ElementId.InvalidElementId;
            }

            ElementId newId = view.Duplicate(option);
            View newView = document.GetElement(newId) as View;
            // When the new element is not a View, its id is still returned without a new name.
            if (newView != null)
            {
                ApplyUniqueViewName(newView, BuildName(view.Name, options, copyIndex, number), viewNames);
            }

            return newId;
        }

        private static void CopySchedules(Document document, ViewSheet source, ViewSheet target, DuplicateOptions options, int copyIndex, int number, HashSet<string> viewNames, DuplicateReport report)
        {
            // Only schedule instances on the source sheet are collected; title block revision
            // schedules are left out.
            IList<ScheduleSheetInstance> instances = new FilteredElementCollector(document, source.Id)
                .OfClass(typeof(ScheduleSheetInstance))
                .Cast<ScheduleSheetInstance>()
                .Where(instance => instance != null && !instance.IsTitleblockRevisionSchedule)
                .ToList();

            foreach (ScheduleSheetInstance instance in instances)
            {
                // Starts as the original schedule; it is replaced only when a duplicate is made,
                // so a schedule that can't be duplicated is placed as the original.
                ElementId scheduleId = instance.ScheduleId;
                View schedule = document.GetElement(instance.ScheduleId) as View;

                try
                {
                    if (schedule != null && CanDuplicate(schedule, ViewDuplicateOption.Duplicate))
                    {
                        scheduleId = schedule.Duplicate(ViewDuplicateOption.Duplicate);
                        View newSchedule = document.GetElement(scheduleId) as View;
                        if (newSchedule != null)
                        {
                            ApplyUniqueViewName(newSchedule, BuildName(schedule.Name, options, copyIndex, number), viewNames);
                        }
                    }

                    ScheduleSheetInstance newInstance = ScheduleSheetInstance.Create(
                        document,
                        target.Id,
                        scheduleId,
                        instance.Point);
                    // Position, rotation and type are copied from the source instance.
                    newInstance.Rotation = instance.Rotation;
                    CopyElementType(instance, newInstance);
                }
                catch (Exception ex)
                {
                    report.Skipped++;
                    report.Messages.Add(Resources.UiStrings.mM() + (schedule == null ? RevitIdUtils.ValueText(instance.ScheduleId) : schedule.Name) + Resources.UiStrings.mc() + ex.Message);
                }
            }
        }

        private static ElementId GetTitleBlockTypeId(Document document, ViewSheet sheet)
        {
            // Takes the first title block instance on the sheet; when there are several, which one
            // comes first depends on the collector.
            FamilyInstance titleBlock = new FilteredElementCollector(document, sheet.Id)
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>()
                .FirstOrDefault();

            return titleBlock != null ? titleBlock.GetTypeId() : ElementId.InvalidElementId;
        }

        /// <summary>
        /// Errors are ignored, so a type that can't be applied leaves the target on its current
        /// type.
        /// </summary>
        private static void CopyElementType(Element source, Element target)
        {
            try
            {
                ElementId typeId = source.GetTypeId();
                // The type is changed only when the source has a valid type that differs by
                // numeric value from the target's.
                if (typeId != null && typeId != ElementId.InvalidElementId && !RevitIdUtils.SameId(typeId, target.GetTypeId()))
                {
                    target.ChangeTypeId(typeId);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// ViewWithDetailing and ViewAsDependent map to their Revit options; every other method
        /// falls back to a plain Duplicate.
        /// </summary>
        private static ViewDuplicateOption ToViewDuplicateOption(DuplicateOption method)
        {
            if (method == DuplicateOption.ViewWithDetailing)
            {
                return ViewDuplicateOption.WithDetailing;
            }

            if (method == DuplicateOption.ViewAsDependent)
            {
                return ViewDuplicateOption.AsDependent;
            }

            return ViewDuplicateOption.Duplicate;
        }

        private static bool CanDuplicate(View view, ViewDuplicateOption option)
        {
            try
            {
                // Templates are never duplicated, and any exception from the API check counts as
                // "can't duplicate".
                return view != null && !view.IsTemplate && view.CanViewBeDuplicated(option);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The name that is set is added to the set, so the next copy with the same base gets a
        /// counter.
        /// </summary>
        private static void ApplyUniqueViewName(View view, string name, HashSet<string> viewNames)
        {
            string uniqueName = MakeUnique(name, viewNames, false);
            view.Name = uniqueName;
            viewNames.Add(uniqueName);
        }

        /// <summary>
        /// Example: base "Level 1" with Find "1", Replace "2" and Prefix "A-" gives "A-Level 2";
        /// with AutoNumber on, FA() and the number formatted by mm() are appended, otherwise copy 3
        /// appends mN() and 3.
        /// </summary>
        private static string BuildName(string baseName, DuplicateOptions options, int copyIndex, int number)
        {
            string name = string.IsNullOrEmpty(baseName) ? Resources.UiStrings.LS() : baseName;
            if (!string.IsNullOrEmpty(options.Find))
            {
                // Replace is only used when Find is non-empty, since string.Replace rejects an
                // empty search string; a null Replace removes the matches.
                name = name.Replace(options.Find, options.Replace ?? string.Empty);
            }

            name = (options.Prefix ?? string.Empty) + name + (options.Suffix ?? string.Empty);
            if (options.AutoNumber)
            {
                name = name + Resources.UiStrings.FA() + number.ToString(Resources.UiStrings.mm());
            }
            else if (copyIndex > 1)
            {
                name = name + Resources.UiStrings.mN() + copyIndex;
            }

            return name.Trim();
        }

        /// <summary>
        /// Empty or whitespace input falls back to mn() for sheets or KT() for views; if "X" is
        /// taken, it tries X plus the separator plus 1, then 2, until the set has no match.
        /// </summary>
        private static string MakeUnique(string value, HashSet<string> existing, bool isSheetNumber)
        {
            string baseValue = string.IsNullOrWhiteSpace(value) ? (isSheetNumber ? Resources.UiStrings.mn() : Resources.UiStrings.KT()) : value.Trim();
            string candidate = baseValue;
            int counter = 1;
            while (existing.Contains(candidate))
            {
                // Sheet numbers use the gp() separator and view names use mN(); because the sets
                // ignore case, a candidate that differs only in case also counts as taken.
                candidate = isSheetNumber ? (baseValue + Resources.UiStrings.gp() + counter) : (baseValue + Resources.UiStrings.mN() + counter);
                counter++;
            }

            return candidate;
        }

        private static HashSet<string> CollectViewNames(Document document)
        {
            // OrdinalIgnoreCase makes the set compare names without regard to case.
            return new HashSet<string>(new FilteredElementCollector(document)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(view => view != null)
                .Select(view => view.Name), StringComparer.OrdinalIgnoreCase);
        }

        private static HashSet<string> CollectSheetNumbers(Document document)
        {
            return new HashSet<string>(new FilteredElementCollector(document)
                .OfClass(typeof(ViewSheet))
                .Cast<ViewSheet>()
                .Where(sheet => sheet != null)
                .Select(sheet => sheet.SheetNumber), StringComparer.OrdinalIgnoreCase);
        }

        private static string Describe(View view)
        {
            if (view == null)
            {
                // Null gives the mO() text, so message building never dereferences a null view.
                return Resources.UiStrings.mO();
            }

            ViewSheet sheet = view as ViewSheet;
            if (sheet != null)
            {
                return Resources.UiStrings.mo() + sheet.SheetNumber + Resources.UiStrings.mc() + sheet.Name;
            }

            // Non-sheet views are described by the raw ViewType enum name, not the type labels
            // used in the list.
            return view.ViewType + Resources.UiStrings.mc() + view.Name;
        }
    }
}
