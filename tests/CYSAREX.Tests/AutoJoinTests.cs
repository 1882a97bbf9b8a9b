/*
 * Tests for AutoJoinService and AutoJoinRuleStorage, run against the stub Revit model. Each join
 * test builds a document with a plan view "L1", adds category-tagged box solids and sometimes
 * commits joins beforehand. It then calls the service with the same option set and checks the
 * counts it returns and the joins left in the document. The rule tests save rules to a file, load
 * them back, and store them as the default list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace CYSAREX.Tests
{
    // AutoJoinWindow is WPF: its jobs run here through the calls it makes, with the options BuildOptions gives.
    public class AutoJoinTests
    {
        /// <summary>
        /// The UIDocument's ActiveView setter writes through to Document.ActiveView, so the
        /// document itself holds the active view "L1".
        /// </summary>
        private static UIDocument Model(out Document doc)
        {
            doc = new Document();
            var uidoc = new UIDocument(doc);
            uidoc.ActiveView = doc.Add(new View { Name = "L1" });
            return uidoc;
        }

        // A parallelepiped from corner o along u, v, w (right-handed), faces counter-clockwise from outside.
        private static Element Add(Document doc, BuiltInCategory bic, XYZ o, XYZ u, XYZ v, XYZ w)
        {
            // The quad runs a, a+b, a+b+c, a+c, so its outward normal is b×c. With u, v, w along
            // X, Y, Z, the bottom face F(o, v, u) gets v×u = −Z, which points down and out of the
            // box.
            PlanarFace F(XYZ a, XYZ b, XYZ c) => new PlanarFace(new[] { a, a + b, a + b + c, a + c });
            var solid = new Solid(new[] { F(o, v, u), F(o + w, u, v), F(o, u, w), F(o + v, w, u), F(o, w, v), F(o + u, v, w) });
            return doc.Add(new FamilyInstance { Category = Category.GetCategory(doc, bic), Geometry = new GeometryElement(new[] { solid }) });
        }

        /// <summary>
        /// Axis-aligned box between two corners. For the wall (0,0,0)-(10,0.5,10) this gives
        /// u=(10,0,0), v=(0,0.5,0) and w=(0,0,10).
        /// </summary>
        private static Element Box(Document doc, BuiltInCategory bic, double x0, double y0, double z0, double x1, double y1, double z1) =>
            Add(doc, bic, new XYZ(x0, y0, z0), new XYZ(x1 - x0, 0, 0), new XYZ(0, y1 - y0, 0), new XYZ(0, 0, z1 - z0));

        private static AutoJoinOptions WindowOptions(AutoJoinScopeMode scope, List<JoinRuleItem> rules) =>
            new AutoJoinOptions { ScopeMode = scope, SwitchOrderIfJoined = true, UseFastFilter = true, Rules = rules };

        /// <summary>
        /// Commits the join in its own transaction, so it already exists in the model before the
        /// service runs.
        /// </summary>
        private static void Join(Document doc, Element a, Element b)
        {
            using (var t = new Transaction(doc, "join")) { t.Start(); JoinGeometryUtils.JoinGeometry(doc, a, b); t.Commit(); }
        }

        [Fact]
        public void Auto_join_joins_what_meets_by_rule_and_switches_a_wrong_order()
        {
            var uidoc = Model(out var doc);
            var wall = Box(doc, BuiltInCategory.OST_Walls, 0, 0, 0, 10, 0.5, 10);
            // The beam spans x 2..8 and y −1..1 at z 8..9, so its body passes through the wall (y
            // 0..0.5, up to z 10). The far beam at x 20..26 is clear of the wall, which ends at x
            // 10.
            var beam = Box(doc, BuiltInCategory.OST_StructuralFraming, 2, -1, 8, 8, 1, 9);
            var farBeam = Box(doc, BuiltInCategory.OST_StructuralFraming, 20, -1, 8, 26, 1, 9);
            // A slanted beam past the wall's end: its box overlaps the wall's box, its body does not.
            var slantBeam = Add(doc, BuiltInCategory.OST_StructuralFraming, new XYZ(9.9, -1.5, 5), new XYZ(2, 2, 0), new XYZ(-0.2, 0.2, 0), new XYZ(0, 0, 1));
            // The floor's z 9.8..10.3 overlaps the top 0.2 of the wall.
            var floor = Box(doc, BuiltInCategory.OST_Floors, -1, -2, 9.8, 11, 2, 10.3);
            // This existing wall-floor join is expected to count as the one order switch, not as a
            // new join.
            Join(doc, wall, floor);
            var rules = new List<JoinRuleItem>
            {
                new JoinRuleItem { PrimaryCategory = JoinCategory.StructuralFraming, SecondaryCategory = JoinCategory.Walls, IsEnabled = true },
                new JoinRuleItem { PrimaryCategory = JoinCategory.Floors, SecondaryCategory = JoinCategory.Walls, IsEnabled = true },
            };
            var progress = new List<double>();

            var stats = AutoJoinService.ExecuteAutoJoin(uidoc, WindowOptions(AutoJoinScopeMode.ActiveView, rules), (p, msg) => progress.Add(p));

            // Five scanned is every element added above. The one new join is beam into wall.
            Assert.Equal((5, 1, 1, 0), (stats.TotalScanned, stats.JoinedCount, stats.OrderSwitchedCount, stats.FailedCount));
            Assert.True(JoinGeometryUtils.IsCuttingElementInJoin(doc, beam, wall));
            Assert.True(JoinGeometryUtils.IsCuttingElementInJoin(doc, floor, wall));
            Assert.Empty(JoinGeometryUtils.GetJoinedElements(doc, farBeam));
            Assert.Empty(JoinGeometryUtils.GetJoinedElements(doc, slantBeam));
            // Progress values are fractions from 0 to 1, and the last report is 1.
            Assert.True(progress.All(p => p >= 0 && p <= 1) && progress.Last() == 1);
        }

        [Fact]
        public void Batch_unjoin_undoes_the_joins_among_the_selected_elements_only()
        {
            var uidoc = Model(out var doc);
            var wall = Box(doc, BuiltInCategory.OST_Walls, 0, 0, 0, 10, 0.5, 10);
            var beam = Box(doc, BuiltInCategory.OST_StructuralFraming, 2, -1, 8, 8, 1, 9);
            var floor = Box(doc, BuiltInCategory.OST_Floors, -1, -2, 9.8, 11, 2, 10.3);
            var column = Box(doc, BuiltInCategory.OST_StructuralColumns, 4, -0.5, 0, 5, 1, 10);
            Join(doc, beam, wall);
            Join(doc, floor, wall);
            Join(doc, column, wall);
            // The column is left out of the selection, so its join with the wall must survive.
            uidoc.Selection.SetElementIds(new List<ElementId> { wall.Id, beam.Id, floor.Id });

            var stats = AutoJoinService.ExecuteAutoUnjoin(uidoc, WindowOptions(AutoJoinScopeMode.SelectedElements, AutoJoinService.GetDefaultRules()), (p, msg) => { });

            // Three scanned are the three selected elements. The two joins removed are beam-wall
            // and floor-wall, and only column-wall remains.
            Assert.Equal((3, 2), (stats.TotalScanned, stats.UnjoinedCount));
            Assert.Equal(new[] { column.Id }, JoinGeometryUtils.GetJoinedElements(doc, wall));
        }

        [Fact]
        public void Exported_rules_import_as_they_were_and_become_the_stored_rules()
        {
            using (var folders = new MachineFolders())
            {
                // Before anything is stored, LoadOrDefaultRules is expected to give null, not a
                // default list.
                Assert.Null(AutoJoinRuleStorage.LoadOrDefaultRules());
                var rules = new List<JoinRuleItem>
                {
                    new JoinRuleItem { PrimaryCategory = JoinCategory.Columns, SecondaryCategory = JoinCategory.Walls, IsEnabled = true },
                    new JoinRuleItem { PrimaryCategory = JoinCategory.Roofs, SecondaryCategory = JoinCategory.Ceilings, IsEnabled = false },
                };
                string file = Path.Combine(folders.Root, "export", "AutoJoinRules.json");

                AutoJoinRuleStorage.SaveRules(rules, file);
                // Writing to an export file leaves the stored rules unset.
                Assert.Null(AutoJoinRuleStorage.LoadOrDefaultRules());
                var imported = AutoJoinRuleStorage.LoadRules(file);
                AutoJoinRuleStorage.SaveDefaultRules(imported);

                // Compares order, categories and flags as text, e.g.
                // "Columns>Walls:True;Roofs>Ceilings:False".
                string Text(IEnumerable<JoinRuleItem> list) => string.Join(";", list.Select(r => r.PrimaryCategory + ">" + r.SecondaryCategory + ":" + r.IsEnabled));
                Assert.Equal(Text(rules), Text(imported));
                Assert.Equal(Text(rules), Text(AutoJoinRuleStorage.LoadOrDefaultRules()));
            }
        }

        [Fact]
        public void Cleared_rules_stay_an_empty_list_and_do_not_fall_back_to_the_defaults()
        {
            using (new MachineFolders())
            {
                // A stored empty list reads back empty, while the test above expects null when
                // nothing was stored.
                AutoJoinRuleStorage.SaveDefaultRules(new List<JoinRuleItem>());
                Assert.Empty(AutoJoinRuleStorage.LoadOrDefaultRules());
            }
        }
    }
}
