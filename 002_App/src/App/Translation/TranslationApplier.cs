/*
 * Writes the reviewed translations back to the document inside one Transaction wrapped in a
 * TransactionGroup that is assimilated, so the whole batch shows as a single undo step.
 * ApplyTranslations walks the items in order and hands each one to ApplyOne. ApplyOne picks the
 * write path from the item's Operation string (text note text, element rename, or parameter value)
 * and adds to the skipped, read-only, failed or translated counts in TranslationStats. Errors are
 * caught per item, so one failure does not stop the rest of the batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using App.Sorting;
using UiStrings = Resources.UiStrings;

namespace App.Translation
{
    internal static class TranslationApplier
    {
        public static TranslationStats ApplyTranslations(Autodesk.Revit.DB.Document doc, IList<TranslationItem> uiInfos, Action<string, int, int> progress)
        {
            TranslationStats result = new TranslationStats();
            using (Autodesk.Revit.DB.TransactionGroup group = new Autodesk.Revit.DB.TransactionGroup(doc, UiStrings.TransactionGroupName()))
            {
            group.Start();
            using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(doc, UiStrings.TransactionName()))
            {
                transaction.Start();
                for (int index = 0; index < uiInfos.Count; index++)
                {
                    // Reports at indexes 0, 20, 40 and so on as 1, 21, 41 out of the total; the
                    // final total/total report is sent after the group closes.
                    if (progress != null && index % 20 == 0)
                    {
                        progress(UiStrings.ApplyingTranslations(), index + 1, uiInfos.Count);
                    }
                    ApplyOne(doc, uiInfos[index], result);
                }
                transaction.Commit();
            }
            // Assimilate merges the committed transaction into the group as one undo entry.
            group.Assimilate();
            }
            if (progress != null)
                progress(UiStrings.ApplyingTranslations(), uiInfos.Count, uiInfos.Count);
            return result;
        }

        /// <summary>
        /// Gives each item exactly one outcome: Skipped, ReadOnly, Failed or Translated. Any
        /// exception, including the InvalidOperationExceptions thrown below, ends up in the catch
        /// block and counts as Failed.
        /// </summary>
        private static void ApplyOne(Autodesk.Revit.DB.Document doc, TranslationItem info, TranslationStats result)
        {
            try
            {
                // Items already marked read-only, NotSupported or not translated are counted as
                // skipped here, and their existing status text becomes the detail.
                if (info.StatusCode != ItemStatus.Success)
                {
                    result.Skipped++;
                    result.Details.Add(FormatApplyDetail(info, info.Status));
                    return;
                }
                // Blank or identical translations are skipped without a write; StatusCode stays
                // Success and only the status text changes.
                if (string.IsNullOrWhiteSpace(info.Translation) || info.Translation == info.Original)
                {
                    result.Skipped++;
                    info.Status = UiStrings.SkippedStatus();
                    result.Details.Add(FormatApplyDetail(info, UiStrings.TranslationUnchanged()));
                    return;
                }

                // The element may have been deleted since collection, so a missing element counts
                // as Failed.
                Autodesk.Revit.DB.Element element = doc.GetElement(info.ElementId);
                if (element == null)
                {
                    result.Failed++;
                    info.Status = UiStrings.FailedStatus();
                    result.Details.Add(FormatApplyDetail(info, UiStrings.ElementNotFound()));
                    return;
                }

                // The branch depends on the Operation string the collector stored, so these
                // UiStrings values must match the ones used at collection time.
                if (info.Operation == UiStrings.TextNoteOperation())
                {
                    Autodesk.Revit.DB.TextNote textNote = element as Autodesk.Revit.DB.TextNote;
                    if (textNote == null)
                        throw new InvalidOperationException(UiStrings.NotATextNote());
                    textNote.Text = info.Translation;
                }
                else if (info.Operation == UiStrings.RenameOperation())
                {
                    element.Name = info.Translation;
                }
                else
                {
                    Autodesk.Revit.DB.Parameter parameter = FindParameter(element, info);
                    if (parameter == null)
                        throw new InvalidOperationException(UiStrings.ParameterNotFound() + info.ParameterName);
                    // Checked again at write time because the parameter may have become read-only
                    // since collection; this case counts as ReadOnly rather than Skipped.
                    if (parameter.IsReadOnly)
                    {
                        result.ReadOnly++;
                        info.Status = UiStrings.SkippedStatus();
                        result.Details.Add(FormatApplyDetail(info, UiStrings.ReadOnlyParameterDetail()));
                        return;
                    }
                    parameter.Set(info.Translation);
                }

                info.Status = UiStrings.UpdatedStatus();
                info.StatusCode = ItemStatus.Success;
                result.Translated++;
            }
            catch (Exception ex)
            {
                info.Status = UiStrings.FailedStatus();
                info.StatusCode = ItemStatus.Failed;
                result.Failed++;
                result.Details.Add(FormatApplyDetail(info, ex.Message));
            }
        }

        /// <summary>
        /// A stored built-in id gives a direct lookup. Otherwise the parameter must match both by
        /// name (case-insensitive, current culture) and by current value equal to Original
        /// (ordinal). A value edited since collection therefore finds nothing, and ApplyOne reports
        /// ParameterNotFound.
        /// </summary>
        private static Autodesk.Revit.DB.Parameter FindParameter(Autodesk.Revit.DB.Element element, TranslationItem info)
        {
            if (info.BuiltInParameter.HasValue)
            {
                return element.get_Parameter(info.BuiltInParameter.Value);
            }

            foreach (Autodesk.Revit.DB.Parameter parameter in element.Parameters)
            {
                string name = parameter.Definition == null ? string.Empty : parameter.Definition.Name;
                if (string.Equals(name, info.ParameterName, StringComparison.CurrentCultureIgnoreCase) && string.Equals(parameter.AsString(), info.Original, StringComparison.Ordinal))
                    return parameter;
            }
            return null;
        }

        /// <summary>
        /// Builds one report line from the element id, category, original text, translation and the
        /// reason for the outcome.
        /// </summary>
        private static string FormatApplyDetail(TranslationItem info, string detail)
        {
            return UiStrings.IdPrefix() + info.ElementIdText + UiStrings.IdSeparator() + info.Category + UiStrings.CategorySeparator() + info.Original + UiStrings.TranslationArrow() + info.Translation + UiStrings.DetailSeparator() + detail;
        }
    }
}
