/*
 * Drives ElevationCheckExternalHandler the way the elevation panel does. Each Run sets a pending
 * mode, or asks for a reset when the mode is null, and raises an external event; the handler's
 * completion callback then records its outcome in _done. Walls are built with bounding boxes set
 * by hand in metres. Each check reads back the elevation text on every element and the sorted
 * names of the filters on the plan view.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace CYSAREX.Tests
{
    // The elevation panel sets PendingMode / IsReset on its ElevationCheckExternalHandler and raises the event.
    public class ElevationCheckTests : IDisposable
    {
        /// <summary>
        /// The file is deleted before and after each test, so no shared parameter file from an
        /// earlier run is present when a check starts.
        /// </summary>
        private static readonly string SharedFile = Path.Combine(Path.GetTempPath(), Resources.UiStrings.CysarexTempSharedParamFileName);
        private readonly Document _doc = new Document();
        private readonly View _view;
        private readonly WallType _wallType;
        private readonly ElevationCheckExternalHandler _handler = new ElevationCheckExternalHandler();
        private (bool ok, string msg) _done;

        public ElevationCheckTests()
        {
            File.Delete(SharedFile);
            new UIApplication(_doc.Application) { ActiveUIDocument = new UIDocument(_doc) };
            _view = _doc.ActiveView = _doc.Add(new View { Name = "Plan" });
            var solid = new FillPatternElement();
            solid.SetFillPattern(new FillPattern { Name = "Solid fill", IsSolidFill = true });
            _doc.Add(solid);
            _wallType = _doc.Add(new WallType { Name = "Generic - 200mm" });
            _handler.OnCompleted = (ok, msg) => _done = (ok, msg);
        }

        public void Dispose() => File.Delete(SharedFile);

        private static double Ft(double m) => m / 0.3048;
        private static BoundingBoxXYZ Box(double z0, double z1) => new BoundingBoxXYZ { Min = new XYZ(0, 0, Ft(z0)), Max = new XYZ(1, 1, Ft(z1)) };

        private Wall AddWall(Level baseLevel, double offsetM, double heightM, Level top, double z0, double z1)
        {
            // The wall runs 10 ft along X. Height and base offset are given in metres and
            // converted, so an offsetM of 0.01 becomes about 0.0328 ft.
            var w = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), _wallType.Id, baseLevel.Id, Ft(heightM), Ft(offsetM), false, false);
            if (top != null) w.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(top.Id);
            // The bounding box is set by hand to z0 to z1 metres, independent of the wall's level,
            // offset and height.
            w.BoundingBox = Box(z0, z1);
            return w;
        }

        private void Run(ElevationCheckMode? mode)
        {
            _handler.PendingMode = mode;
            _handler.IsReset = mode == null;
            // Run clears _done before raising, so a handler that never reports leaves (false, "not
            // run") behind.
            _done = (false, "not run");
            // The assertions right after each Run read the outcome, so the handler has finished by
            // the time Raise returns here.
            ExternalEvent.Create(_handler).Raise();
        }

        private string Value(Element e) => e.LookupParameter(ElevationCheckService.ElevationParameterName)?.AsString();
        private string[] ViewFilters() => _view.GetFilters().Select(id => _doc.GetElement(id).Name).OrderBy(n => n).ToArray();

        [Fact]
        public void Each_mode_clusters_heights_writes_them_and_colours_the_view_then_clear_and_a_template_view_refuses()
        {
            Level l0 = _doc.Add(new Level { Name = "L0", Elevation = 0 }), l1 = _doc.Add(new Level { Name = "L1", Elevation = Ft(3) }), l2 = _doc.Add(new Level { Name = "L2", Elevation = Ft(6) });
            Wall w1, w2, w3;
            FamilyInstance beam;
            using (var t = new Transaction(_doc, "model"))
            {
                t.Start();
                w1 = AddWall(l0, 0, 3, null, 0, 3);
                w2 = AddWall(l0, 0.01, 3, null, 0.01, 3.01);
                w3 = AddWall(l1, 0, 3, l2, 3, 6);
                beam = _doc.Add(new FamilyInstance { Name = "Beam 200x300", Category = Category.GetCategory(_doc, BuiltInCategory.OST_StructuralFraming), BoundingBox = Box(2.7, 3) });
                t.Commit();
            }

            Run(ElevationCheckMode.Base);
            Assert.True(_done.ok, _done.msg);
            // In Base mode, w2's base at 0.01 m is within 2 cm of w1's 0 m, so it shares 0.000 m.
            // w3 sits on L1 at 3 m, and the beam, boxed from 2.7 to 3 m, also reads 3.000 m.
            Assert.Equal(new[] { "0.000 m", "0.000 m", "3.000 m", "3.000 m" }, new Element[] { w1, w2, w3, beam }.Select(Value));
            Assert.Equal(new[] { "SMOB_Elevation_Base_0.000 m", "SMOB_Elevation_Base_3.000 m" }, ViewFilters());
            var low = _view.GetFilters().Single(id => _doc.GetElement(id).Name.EndsWith("0.000 m"));
            var colour = _view.GetFilterOverrides(low).SurfaceForegroundPatternColor;
            Assert.Equal((147, 197, 253), (colour.Red, colour.Green, colour.Blue));
            // w2 passes the 0.000 m filter because the value written to it is the clustered one,
            // not 0.010 m.
            Assert.True(((ParameterFilterElement)_doc.GetElement(low)).GetElementFilter().PassesFilter(w2));
            // The beam also carries a colour override of its own in the view.
            Assert.Equal(134, _view.GetElementOverrides(beam.Id).SurfaceForegroundPatternColor.Red);

            Run(ElevationCheckMode.WallTop);
            // The wall tops are 0 + 3 m, and 0.01 + 3 m clustered down to 3.000 m, while w3 tops
            // out at L2 at 6 m. The beam now reads its box bottom, 2.7 m.
            Assert.Equal(new[] { "3.000 m", "3.000 m", "6.000 m", "2.700 m" }, new Element[] { w1, w2, w3, beam }.Select(Value));
            // Only WallTop filters remain, so running another mode removes the Base filters.
            Assert.Equal(new[] { "SMOB_Elevation_WallTop_2.700 m", "SMOB_Elevation_WallTop_3.000 m", "SMOB_Elevation_WallTop_6.000 m" }, ViewFilters());

            Run(ElevationCheckMode.Top);
            Assert.Equal("3.000 m", Value(beam));
            Assert.Equal(new[] { "SMOB_Elevation_Top_3.000 m", "SMOB_Elevation_Top_6.000 m" }, ViewFilters());

            Run(null);
            Assert.True(_done.ok, _done.msg);
            Assert.Empty(_view.GetFilters());
            Assert.False(_view.GetElementOverrides(w1.Id).SurfaceForegroundPatternColor.IsValid);

            using (var t = new Transaction(_doc, "template"))
            {
                t.Start();
                _view.ViewTemplateId = _doc.Add(new View { Name = "Template", IsTemplate = true }).Id;
                t.Commit();
            }
            // The dialog list is cleared so that Single below sees only the dialog this run shows.
            TaskDialog.Shown.Clear();
            Run(ElevationCheckMode.Base);
            Assert.False(_done.ok);
            Assert.Equal(Tuple.Create(Resources.UiStrings.TitleCYSAREX, Resources.UiStrings.MsgElevationTemplateBlocked), TaskDialog.Shown.Single());
            // The blocked run writes nothing, so the beam keeps the value from the Top run.
            Assert.Equal("3.000 m", Value(beam));
        }

        [Fact]
        public void Heights_cluster_from_the_lowest_within_2_cm_a_ref_beam_counts_by_its_top_and_a_rerun_reuses_the_filters()
        {
            var l0 = _doc.Add(new Level { Name = "L0", Elevation = 0 });
            Wall[] walls;
            FamilyInstance beam;
            using (var t = new Transaction(_doc, "model"))
            {
                t.Start();
                walls = new[] { 3.0, 3.01, 3.03 }.Select(h => AddWall(l0, 0, h, null, 0, h)).ToArray();
                beam = _doc.Add(new FamilyInstance { Name = "Ref Beam", Category = Category.GetCategory(_doc, BuiltInCategory.OST_StructuralFraming), BoundingBox = Box(2.5, 3.01) });
                t.Commit();
            }

            Run(ElevationCheckMode.WallTop);
            Run(ElevationCheckMode.WallTop);

            Assert.True(_done.ok, _done.msg);
            // Clusters anchor on their lowest height. 3.01 is within 2 cm of 3.00, but 3.03 is 3
            // cm above 3.00, so it starts its own value even though it is only 2 cm above 3.01.
            // The beam's top at 3.01 m joins 3.000 m.
            Assert.Equal(new[] { "3.000 m", "3.000 m", "3.030 m", "3.000 m" }, walls.Concat(new Element[] { beam }).Select(Value));
            Assert.Equal(new[] { "SMOB_Elevation_WallTop_3.000 m", "SMOB_Elevation_WallTop_3.030 m" }, ViewFilters());
            // Two filter elements remain after two runs, so the second run reuses the first run's
            // filters instead of adding copies.
            Assert.Equal(2, new FilteredElementCollector(_doc).OfClass(typeof(ParameterFilterElement)).GetElementCount());
        }
    }
}
