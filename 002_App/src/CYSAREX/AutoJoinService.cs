/*
 * Joins or unjoins the geometry of model elements by category-pair rules, for AutoJoinWindow.
 * Auto join: for each enabled rule, each primary element in scope is joined to each secondary
 * element in scope whose geometry meets it, the primary cutting; a pair already joined has its
 * order switched when the primary does not cut and SwitchOrderIfJoined is on. The first rule that
 * reaches a pair decides it. Batch unjoin: every joined pair among the elements in scope is
 * unjoined. Each run is one transaction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Resources;

namespace CYSAREX
{
    /// <summary>One rule: elements of the primary category cut those of the secondary one they meet.</summary>
    [DataContract]
    public class JoinRuleItem
    {
        /// <summary>
        /// Both categories must be among SupportedCategories, because ExecuteAutoJoin looks up the
        /// collected elements by these values and the dictionary holds no other keys.
        /// </summary>
        [DataMember] public JoinCategory PrimaryCategory { get; set; }
        [DataMember] public JoinCategory SecondaryCategory { get; set; }
        /// <summary>
        /// Disabled rules are dropped before a run starts. The order of the enabled ones still
        /// matters, because a pair reached by an earlier rule is never looked at again.
        /// </summary>
        [DataMember] public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// ExecuteAutoUnjoin reads only ScopeMode from these options; the other three settings matter
    /// to ExecuteAutoJoin alone.
    /// </summary>
    public class AutoJoinOptions
    {
        public AutoJoinScopeMode ScopeMode { get; set; }
        /// <summary>
        /// This acts only on pairs that are already joined and in which the primary element is not
        /// the cutting one. A pair that is already joined the right way is left alone and is not
        /// counted.
        /// </summary>
        public bool SwitchOrderIfJoined { get; set; }
        /// <summary>Compare bounding boxes before the geometry.</summary>
        public bool UseFastFilter { get; set; }
        /// <summary>
        /// Must not be null, since ExecuteAutoJoin filters it with LINQ before anything else.
        /// </summary>
        public List<JoinRuleItem> Rules { get; set; }
    }

    /// <summary>
    /// A join run leaves UnjoinedCount at zero, and an unjoin run leaves JoinedCount and
    /// OrderSwitchedCount at zero.
    /// </summary>
    public class AutoJoinStats
    {
        public long ElapsedMilliseconds { get; set; }
        /// <summary>
        /// The sum of all collected elements in every supported category, including categories that
        /// no enabled rule uses.
        /// </summary>
        public int TotalScanned { get; set; }
        public int JoinedCount { get; set; }
        public int OrderSwitchedCount { get; set; }
        /// <summary>
        /// Counts pairs whose join, switch or unjoin call threw; the run goes on past them.
        /// </summary>
        public int FailedCount { get; set; }
        public int UnjoinedCount { get; set; }
    }

    public static class AutoJoinService
    {
        /// <summary>
        /// Its order sets the order of collection, and its entries are the only keys that
        /// CollectElementsByCategory puts in its dictionary.
        /// </summary>
        public static List<JoinCategoryItem> SupportedCategories { get; } = new List<JoinCategoryItem>
        {
            Item(JoinCategory.StructuralFraming, UiStrings.CategoryStructuralFraming(), BuiltInCategory.OST_StructuralFraming),
            Item(JoinCategory.Walls, UiStrings.CategoryWalls(), BuiltInCategory.OST_Walls),
            Item(JoinCategory.Floors, UiStrings.CategoryFloors(), BuiltInCategory.OST_Floors),
            Item(JoinCategory.StructuralColumns, UiStrings.CategoryStructuralColumns(), BuiltInCategory.OST_StructuralColumns),
            Item(JoinCategory.StructuralFoundation, UiStrings.CategoryStructuralFoundation(), BuiltInCategory.OST_StructuralFoundation),
            Item(JoinCategory.Roofs, UiStrings.CategoryRoofs(), BuiltInCategory.OST_Roofs),
            Item(JoinCategory.Ceilings, UiStrings.CategoryCeilings(), BuiltInCategory.OST_Ceilings),
            Item(JoinCategory.Stairs, UiStrings.CategoryStairs(), BuiltInCategory.OST_Stairs),
            Item(JoinCategory.Columns, UiStrings.CategoryColumns(), BuiltInCategory.OST_Columns),
        };

        private static JoinCategoryItem Item(JoinCategory c, string name, BuiltInCategory bic) => new JoinCategoryItem { Category = c, DisplayName = name, BuiltInCat = bic };

        /// <summary>Columns cut beams, beams cut floors and walls, floors cut walls.</summary>
        public static List<JoinRuleItem> GetDefaultRules() => new[]
        {
            Tuple.Create(JoinCategory.StructuralColumns, JoinCategory.StructuralFraming),
            Tuple.Create(JoinCategory.StructuralColumns, JoinCategory.Floors),
            Tuple.Create(JoinCategory.StructuralColumns, JoinCategory.Walls),
            Tuple.Create(JoinCategory.StructuralFraming, JoinCategory.Floors),
            Tuple.Create(JoinCategory.StructuralFraming, JoinCategory.Walls),
            Tuple.Create(JoinCategory.Floors, JoinCategory.Walls),
        }.Select(p => new JoinRuleItem { PrimaryCategory = p.Item1, SecondaryCategory = p.Item2, IsEnabled = true }).ToList();

        /// <summary>The model elements of each supported category in the active view, the selection or the whole model.</summary>
        public static Dictionary<JoinCategory, List<Element>> CollectElementsByCategory(UIDocument uidoc, AutoJoinScopeMode scope)
        {
            Document doc = uidoc.Document;
            // A null value marks a scope other than the selection; a non-null value, even an empty
            // one, means the selection scope.
            ICollection<ElementId> selected = scope == AutoJoinScopeMode.SelectedElements ? uidoc.Selection.GetElementIds() : null;
            var result = new Dictionary<JoinCategory, List<Element>>();
            foreach (var item in SupportedCategories)
            {
                // An empty selection gives every category an empty list without building a
                // collector from no ids.
                if (selected != null && selected.Count == 0)
                {
                    result[item.Category] = new List<Element>();
                    continue;
                }
                // A new collector is made for each category because filters added to a
                // FilteredElementCollector stay on it.
                var collector = selected != null ? new FilteredElementCollector(doc, selected)
                    : scope == AutoJoinScopeMode.ActiveView ? new FilteredElementCollector(doc, uidoc.ActiveView.Id)
                    : new FilteredElementCollector(doc);
                // Dropping element types leaves only placed instances.
                result[item.Category] = collector.OfCategory(item.BuiltInCat).WhereElementIsNotElementType().ToElements().ToList();
            }
            return result;
        }

        public static int CountElements(Dictionary<JoinCategory, List<Element>> elements) => elements.Values.Sum(l => l.Count);

        public static AutoJoinStats ExecuteAutoJoin(UIDocument uidoc, AutoJoinOptions options, Action<double, string> progress)
        {
            var watch = Stopwatch.StartNew();
            Document doc = uidoc.Document;
            var elements = CollectElementsByCategory(uidoc, options.ScopeMode);
            var stats = new AutoJoinStats { TotalScanned = CountElements(elements) };
            // The enabled rules keep their list order, which decides which rule reaches a pair
            // first.
            var rules = options.Rules.Where(r => r.IsEnabled).ToList();
            // Pair stores each pair unordered, so Floors→Walls and a later Walls→Floors rule share
            // one key and only the first rule acts.
            var done = new HashSet<Tuple<ElementId, ElementId>>();
            using (var t = new Transaction(doc, ModelUpKeepText.JoinWindowTitle))
            {
                t.Start();
                for (int i = 0; i < rules.Count; i++)
                {
                    // Progress is reported before each rule: with 4 rules, the third rule starts
                    // at 2/4 = 0.5.
                    progress?.Invoke((double)i / rules.Count, ModelUpKeepText.JoinStatusRunning);
                    // The secondary ids are gathered once per rule. A rule whose secondary
                    // category is empty in scope is skipped.
                    var secondaryIds = elements[rules[i].SecondaryCategory].Select(e => e.Id).ToList();
                    if (secondaryIds.Count == 0) continue;
                    foreach (Element primary in elements[rules[i].PrimaryCategory])
                    {
                        // Each primary element needs its own collector, because the intersection
                        // filters added below would otherwise pile up across primaries.
                        var collector = new FilteredElementCollector(doc, secondaryIds);
                        // The box is null when the fast filter is off or the element has no
                        // bounding box; then only the geometry filter runs.
                        BoundingBoxXYZ box = options.UseFastFilter ? primary.get_BoundingBox(null) : null;
                        // The quick box test runs first and trims the candidates before the slower
                        // solid-intersection filter.
                        if (box != null) collector.WherePasses(new BoundingBoxIntersectsFilter(new Outline(box.Min, box.Max)));
                        foreach (Element secondary in collector.WherePasses(new ElementIntersectsElementFilter(primary)).ToElements())
                        {
                            // The pair is marked before the try, so a pair that fails is not
                            // retried by a later rule either.
                            if (!done.Add(Pair(primary.Id, secondary.Id))) continue;
                            try
                            {
                                if (!JoinGeometryUtils.AreElementsJoined(doc, primary, secondary))
                                {
                                    JoinGeometryUtils.JoinGeometry(doc, primary, secondary);
                                    stats.JoinedCount++;
                                }
                                else if (options.SwitchOrderIfJoined && !JoinGeometryUtils.IsCuttingElementInJoin(doc, primary, secondary))
                                {
                                    JoinGeometryUtils.SwitchJoinOrder(doc, primary, secondary);
                                    stats.OrderSwitchedCount++;
                                }
                            }
                            catch (Exception)
                            {
                                // A failed pair is only counted; the joins that worked are still
                                // committed with the transaction below.
                                stats.FailedCount++;
                            }
                        }
                    }
                }
                t.Commit();
            }
            // The final report is 1 regardless of how many rules ran, including none.
            progress?.Invoke(1, ModelUpKeepText.JoinStatusRunning);
            // The elapsed time includes element collection as well as the transaction.
            stats.ElapsedMilliseconds = watch.ElapsedMilliseconds;
            return stats;
        }

        /// <summary>The rules play no part: every join between two elements in scope goes.</summary>
        public static AutoJoinStats ExecuteAutoUnjoin(UIDocument uidoc, AutoJoinOptions options, Action<double, string> progress)
        {
            var watch = Stopwatch.StartNew();
            Document doc = uidoc.Document;
            // The elements of all categories are flattened into one list, because unjoining
            // ignores the rules.
            var elements = CollectElementsByCategory(uidoc, options.ScopeMode).Values.SelectMany(l => l).ToList();
            var stats = new AutoJoinStats { TotalScanned = elements.Count };
            // Joins to elements outside the scope are kept, since only ids in this set are
            // unjoined.
            var inScope = new HashSet<ElementId>(elements.Select(e => e.Id));
            // Each pair is handled once: the join is seen from both of its elements, and a pair
            // that failed from one side is not tried again from the other.
            var done = new HashSet<Tuple<ElementId, ElementId>>();
            using (var t = new Transaction(doc, ModelUpKeepText.JoinBatchUnjoinMode))
            {
                t.Start();
                for (int i = 0; i < elements.Count; i++)
                {
                    // Progress here is per element, so with 200 elements the 51st reports 50/200 =
                    // 0.25.
                    progress?.Invoke((double)i / elements.Count, ModelUpKeepText.JoinStatusUnjoinRunning);
                    // GetJoinedElements returns the ids joined to this element at the time of the
                    // call.
                    foreach (ElementId otherId in JoinGeometryUtils.GetJoinedElements(doc, elements[i]))
                    {
                        if (!inScope.Contains(otherId) || !done.Add(Pair(elements[i].Id, otherId))) continue;
                        try
                        {
                            JoinGeometryUtils.UnjoinGeometry(doc, elements[i], doc.GetElement(otherId));
                            stats.UnjoinedCount++;
                        }
                        catch (Exception)
                        {
                            stats.FailedCount++;
                        }
                    }
                }
                t.Commit();
            }
            progress?.Invoke(1, ModelUpKeepText.JoinStatusUnjoinRunning);
            stats.ElapsedMilliseconds = watch.ElapsedMilliseconds;
            return stats;
        }

        /// <summary>
        /// Orders the two ids so that (12, 7) and (7, 12) both become (7, 12), which gives one key
        /// per pair in the HashSet.
        /// </summary>
        private static Tuple<ElementId, ElementId> Pair(ElementId a, ElementId b) => a.CompareTo(b) < 0 ? Tuple.Create(a, b) : Tuple.Create(b, a);
    }
}
