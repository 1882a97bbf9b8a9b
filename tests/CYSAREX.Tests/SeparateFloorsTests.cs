/*
 * Tests of SeparateFloorsEngine on an in-memory Revit document. Each test draws rectangular slabs
 * with Slab and structural beams with Beam, runs the engine with the options the window sends, and
 * checks the outcome: which slabs are deleted or kept, the new floors with their marks, areas,
 * joins and type, the report rows, and the red overrides in the active view. The constructor gives
 * every test a level, a floor type, an active view and a solid fill pattern.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace CYSAREX.Tests
{
    public class SeparateFloorsTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test starts from its
        /// own empty document.
        /// </summary>
        private readonly Document _doc = new Document();
        private readonly Level _level;
        private readonly FloorType _type;

        public SeparateFloorsTests()
        {
            _level = _doc.Add(new Level { Name = "L1", Elevation = 0 });
            _type = _doc.Add(new FloorType { Name = "Losa 200" });
            _doc.ActiveView = _doc.Add(new View { Name = "Planta L1" });
            var solid = new FillPatternElement();
            // A solid fill pattern is added because the red shading of an unsplit slab is asserted
            // to use a FillPatternElement.
            solid.SetFillPattern(new FillPattern { Name = "Solid fill", IsSolidFill = true });
            _doc.Add(solid);
        }

        // The options as the window sends them with its boxes left as they open: delete, join, marks with prefix "1".
        private static SeparateFloorsOptions WindowOptions() => new SeparateFloorsOptions { DeleteOriginalElements = true, AutoJoinWithFraming = true, AutoAssignMark = true, MarkPrefix = "1" };

        /// <summary>
        /// Each array is a rectangle as x0, y0, x1, y1 in feet. The first loop is the outer
        /// boundary and any later loop is an opening, as the second test uses it.
        /// </summary>
        private Floor Slab(params double[][] loops)
        {
            using (var t = new Transaction(_doc))
            {
                t.Start();
                var profile = loops.Select(r =>
                {
                    double x0 = r[0], y0 = r[1], x1 = r[2], y1 = r[3];
                    var p = new[] { new XYZ(x0, y0, 0), new XYZ(x1, y0, 0), new XYZ(x1, y1, 0), new XYZ(x0, y1, 0) };
                    var loop = new CurveLoop();
                    // The (i + 1) % 4 index makes the last edge run from the fourth corner back to
                    // the first, which closes the loop.
                    for (int i = 0; i < 4; i++) loop.Append(Line.CreateBound(p[i], p[(i + 1) % 4]));
                    return loop;
                }).ToList();
                var floor = Floor.Create(_doc, profile, _type.Id, _level.Id);
                t.Commit();
                return floor;
            }
        }

        private FamilyInstance Beam(double x0, double y0, double x1, double y1, Level level = null)
        {
            var beam = new FamilyInstance { Category = Category.GetCategory(_doc, BuiltInCategory.OST_StructuralFraming), Location = new LocationCurve(Line.CreateBound(new XYZ(x0, y0, 0), new XYZ(x1, y1, 0))) };
            // The beam's reference level is what the engine can compare with the slab's level; it
            // defaults to the fixture's level.
            beam.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM).Set((level ?? _level).Id);
            return _doc.Add(beam);
        }

        private List<Floor> Floors() => new FilteredElementCollector(_doc).OfClass(typeof(Floor)).Cast<Floor>().ToList();

        [Fact]
        public void A_slab_crossed_by_two_beams_becomes_three_marked_floors_and_a_slab_with_no_beam_is_reported()
        {
            // A 30 by 10 slab crossed at x = 10 and x = 20 splits into three 10 by 10 pieces of
            // 100 sq ft, which is 9.29 m² each and 27.87 m² in total.
            var slab = Slab(new double[] { 0, 0, 30, 10 });
            var lone = Slab(new double[] { 100, 0, 110, 10 });
            var b1 = Beam(10, -1, 10, 11);
            // This beam is drawn from top to bottom, so its direction does not decide whether it
            // cuts.
            var b2 = Beam(20, 11, 20, -1);
            var steps = new List<string>();

            Assert.Equal(2, SeparateFloorsEngine.CollectFloors(_doc, WindowOptions()).Count);
            var result = SeparateFloorsEngine.SeparateFloors(_doc, WindowOptions(), (s, p) => steps.Add(s));

            Assert.Null(_doc.GetElement(slab.Id));
            Assert.Equal(new[] { 1, 3, 1, 1 }, new[] { result.SlabsDeletedCount, result.SlabsCreatedCount, result.SlabsUnsplitCount, result.UnsplitReports[0].Index });
            // The progress callback is expected to be called twice in this run.
            Assert.Equal(2, steps.Count);
            Assert.Equal(new[] { 1, 2, 3 }, result.CreatedReports.Select(r => r.Index));
            var pieces = result.CreatedReports.Select(r => (Floor)_doc.GetElement(RevitIdUtils.Create(r.ElementIdVal))).ToList();
            // The marks are sorted here because only their set is checked; the next line checks
            // that each report's mark matches its floor in report order.
            Assert.Equal(new[] { "1-1", "1-2", "1-3" }, pieces.Select(f => f.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString()).OrderBy(m => m));
            Assert.Equal(result.CreatedReports.Select(r => r.MarkName), pieces.Select(f => f.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString()));
            Assert.All(pieces, f => Assert.Equal((_type.Id, _level.Id), (f.GetTypeId(), f.LevelId)));
            Assert.Equal(new[] { 9.29, 9.29, 9.29 }, result.CreatedReports.Select(r => r.AreaSqM));
            Assert.Equal(27.87, result.TotalAreaSqM);
            // Each piece is joined with the beams along its edges: the middle one with both.
            Assert.Equal(new[] { 1, 1, 2 }, pieces.Select(f => JoinGeometryUtils.GetJoinedElements(_doc, f).Count).OrderBy(n => n));
            Assert.Equal(lone.Id.ToString(), result.UnsplitReports[0].ElementIdText);
            Assert.False(result.UnsplitReports[0].IsSuccess);
            Assert.Same(lone, _doc.GetElement(lone.Id));
            // The unsplit slab is shaded red in the active view, the new floors are not; the rows carry the category.
            var red = _doc.ActiveView.GetElementOverrides(lone.Id);
            Assert.Equal((255, 0, 0, 255, 0, 0), (red.ProjectionLineColor.Red, red.ProjectionLineColor.Green, red.ProjectionLineColor.Blue, red.SurfaceForegroundPatternColor.Red, red.SurfaceForegroundPatternColor.Green, red.SurfaceForegroundPatternColor.Blue));
            Assert.IsType<FillPatternElement>(_doc.GetElement(red.SurfaceForegroundPatternId));
            // A projection line color that is not valid means the view holds no override for that
            // floor.
            Assert.All(pieces, f => Assert.False(_doc.ActiveView.GetElementOverrides(f.Id).ProjectionLineColor.IsValid));
            Assert.All(result.CreatedReports, r => Assert.Equal("Floors", r.CategoryName));
        }

        [Fact]
        public void Only_a_beam_running_edge_to_edge_on_the_slabs_level_cuts_the_selected_slab_and_its_opening_stays()
        {
            var level2 = _doc.Add(new Level { Name = "L2", Elevation = 12 });
            var slab = Slab(new double[] { 0, 0, 20, 10 }, new double[] { 3, 3, 5, 5 });
            var other = Slab(new double[] { 50, 0, 60, 10 });
            // With the opening at 3..5, the left 10 by 10 piece keeps 100 − 4 = 96 sq ft, which is
            // 8.92 m², and the right piece has 100 sq ft, which is 9.29 m².
            Beam(10, 0, 10, 10);   // ends on both edges: cuts
            Beam(15, -1, 15, 6);   // stops short of the far edge
            // This beam crosses the whole slab but is on L2, so it is left out.
            Beam(-1, 8, 21, 8, level2);
            Beam(55, -1, 55, 11);  // crosses the slab that is not selected
            // Selecting only the first slab limits the run to it, so the slab crossed at x = 55
            // stays untouched and one slab is processed.
            new UIDocument(_doc).Selection.SetElementIds(new[] { slab.Id });

            var result = SeparateFloorsEngine.SeparateFloors(_doc, WindowOptions(), null);

            Assert.Equal((1, 2, 0), (result.SlabsProcessedCount, result.SlabsCreatedCount, result.SlabsUnsplitCount));
            Assert.Same(other, _doc.GetElement(other.Id));
            // The piece that keeps the opening has two loops in its sketch profile and the other
            // piece has one.
            var loops = Floors().Where(f => f != other).Select(f => ((Sketch)_doc.GetElement(f.SketchId)).Profile.Count()).OrderBy(n => n);
            Assert.Equal(new[] { 1, 2 }, loops);
            Assert.Equal(new[] { 8.92, 9.29 }, result.CreatedReports.Select(r => r.AreaSqM).OrderBy(a => a));
        }
    }
}
