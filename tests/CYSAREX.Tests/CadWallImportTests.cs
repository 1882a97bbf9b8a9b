/*
 * Checks how WallConverter.CreateWalls turns the line pairs on one layer of an imported drawing
 * into walls. Each test starts from two levels and a 200 mm base wall type. Import wraps the
 * polylines of each layer, given in millimetres, in a block shifted 1000 mm along X, and Settings
 * mirrors the window's defaults. Results are read back from the document's walls, sorted by width,
 * with widths and curves converted from feet to millimetres. The first test covers a missing
 * layer, a base level above the top level and a successful run. The second switches the plaster
 * and short-line filters.
 */
using System.Collections.Generic;
using System.Linq;
using App.Sorting;
using Autodesk.Revit.DB;
using Xunit;

namespace CYSAREX.Tests
{
    // CadWallImportWindow lists the import's layers with GeometryExtractor.GetCategoryNames, builds WallImportSettings
    // from its fields and calls WallConverter.CreateWalls.
    public class CadWallImportTests
    {
        private readonly Document _doc = new Document();
        private readonly Level _l0, _l1;
        private readonly WallType _generic;

        public CadWallImportTests()
        {
            _l0 = _doc.Add(new Level { Name = "L0", Elevation = 0 });
            _l1 = _doc.Add(new Level { Name = "L1", Elevation = 3000 / 304.8 });
            _generic = new WallType { Name = "Generic - 200mm", FamilyName = "Basic Wall" };
            // 10 mm finishes on both sides of a 180 mm core.
            _generic.SetCompoundStructure(new CompoundStructure(new[] { 10 / 304.8, 180 / 304.8, 10 / 304.8 }, 1));
            _doc.Add(_generic);
        }

        /// <summary>
        /// Converts millimetres to the document's feet at z = 0. For example, P(1000, 0) gives
        /// about (3.28 ft, 0, 0).
        /// </summary>
        private static XYZ P(double xMm, double yMm) => new XYZ(xMm / 304.8, yMm / 304.8, 0);

        // An import whose layers hold the given polylines (points in mm), inside a block moved 1000 mm along X.
        private ImportInstance Import(Dictionary<string, double[][]> layers)
        {
            var objects = new List<GeometryObject>();
            using (var t = new Transaction(_doc, "import"))
            {
                t.Start();
                var parent = Category.GetCategory(_doc, BuiltInCategory.OST_GenericModel);
                // Each layer gets a graphics style whose category is a new Generic Model
                // subcategory with the layer's name, and GetCategoryNames later reports that name.
                foreach (var layer in layers)
                {
                    var style = _doc.Add(new GraphicsStyle { GraphicsStyleCategory = _doc.Settings.Categories.NewSubcategory(parent, layer.Key) });
                    // Each flat array holds x, y pairs, so it gives pts.Length / 2 points. The
                    // WALL rectangle {0,0, 4000,0, 4000,200, 0,200, 0,0} gives five points, and
                    // the last one closes back on the first.
                    objects.AddRange(layer.Value.Select(pts => new PolyLine(Enumerable.Range(0, pts.Length / 2).Select(i => P(pts[2 * i], pts[2 * i + 1]))) { GraphicsStyleId = style.Id }));
                }
                t.Commit();
            }
            // All the layers' polylines share this block transform, so an expected wall point sits
            // 1000 mm further along X than the raw coordinate, while Y is unchanged.
            var block = new GeometryInstance(new GeometryElement(objects), Transform.CreateTranslation(P(1000, 0)));
            return _doc.Add(new ImportInstance { Geometry = new GeometryElement(new GeometryObject[] { block }) });
        }

        // What BtnGenerate_Click builds with the window's defaults (all boxes ticked, height box "3000") and a top level chosen.
        private WallImportSettings Settings(ImportInstance cad, string layer, WallLocationLine location) => new WallImportSettings
        {
            CadInstance = cad, SelectedLayer = layer, BaseWallType = _generic, BaseLevel = _l0, BaseOffsetMm = 0,
            IsUnconnected = false, TopLevel = _l1, UnconnectedHeightMm = 3000, TopOffsetMm = 0,
            AutoDetectThickness = true, FilterPlasterLines = true, FilterShortLines = true, MergeCollinearLines = true, AutoJoinElements = true,
            LocationLine = location,
        };

        /// <summary>
        /// Sorting by Width makes index 0 the thinnest wall, and the asserts rely on that to pair
        /// widths with curves.
        /// </summary>
        private List<Wall> Walls() => new FilteredElementCollector(_doc).OfClass(typeof(Wall)).Cast<Wall>().OrderBy(w => w.Width).ToList();
        /// <summary>
        /// Converts feet back to millimetres, rounded to 0.1 mm, so that floating-point residue
        /// such as 199.99999 compares equal to 200.
        /// </summary>
        private static double Mm(double ft) => System.Math.Round(ft * 304.8, 1);

        [Fact]
        public void Parallel_pairs_on_the_layer_become_walls_of_their_width_between_the_levels()
        {
            var cad = Import(new Dictionary<string, double[][]>
            {
                ["WALL"] = new[] { new double[] { 0, 0, 4000, 0, 4000, 200, 0, 200, 0, 0 }, new double[] { 6000, 0, 6100, 0, 6100, 3000, 6000, 3000, 6000, 0 } },
                ["TEXT"] = new[] { new double[] { 0, 1000, 3000, 1000, 3000, 1300, 0, 1300, 0, 1000 } },
            });
            // The layers were added WALL first, but they come back as TEXT, WALL.
            Assert.Equal(new[] { "TEXT", "WALL" }, GeometryExtractor.GetCategoryNames(_doc, cad));

            // No layer is named DOOR, so nothing is converted and no wall exists afterwards.
            var missing = WallConverter.CreateWalls(_doc, Settings(cad, "DOOR", WallLocationLine.WallCenterline));
            Assert.False(missing.Success);
            Assert.Empty(Walls());

            // A top level below the base: the walls are refused at commit, so none is reported created.
            var below = Settings(cad, "WALL", WallLocationLine.WallCenterline);
            below.BaseLevel = _l1;
            below.TopLevel = _l0;
            var refused = WallConverter.CreateWalls(_doc, below);
            Assert.Equal((false, 0), (refused.Success, refused.WallsCreated));
            Assert.Empty(Walls());

            var res = WallConverter.CreateWalls(_doc, Settings(cad, "WALL", WallLocationLine.FinishFaceExterior));
            // The run makes two walls and uses two types. The 200 mm pair matches the base type's
            // 200 mm total, and the 100 mm pair gets a type of its own, named after its width.
            Assert.Equal((true, 2, 2), (res.Success, res.WallsCreated, res.WallTypesUsed));
            var walls = Walls();
            Assert.Equal(new[] { 100.0, 200.0 }, walls.Select(w => Mm(w.Width)));
            Assert.Equal("Generic - 100mm", walls[0].WallType.Name);
            var curves = walls.Select(w => ((LocationCurve)w.Location).Curve).ToList();
            // The 100 mm pair spans X 6000 to 6100. Its midline at 6050 moves to 7050 with the
            // block offset and runs the full 3000 mm in Y.
            Assert.True(curves[0].GetEndPoint(0).IsAlmostEqualTo(P(7050, 0)) && curves[0].GetEndPoint(1).IsAlmostEqualTo(P(7050, 3000)));
            // The long sides of the 4000 × 200 rectangle, at Y 0 and Y 200, give a midline at Y
            // 100. It runs from X 0 to 4000, which the block shifts to 1000 to 5000.
            Assert.True(curves[1].GetEndPoint(0).IsAlmostEqualTo(P(1000, 100)) && curves[1].GetEndPoint(1).IsAlmostEqualTo(P(5000, 100)));
            Assert.All(walls, w =>
            {
                // The curves lie on the pairs' midlines, yet the location-line parameter holds the
                // chosen FinishFaceExterior; the base constraint is L0 and the top constraint is
                // L1.
                Assert.Equal((int)WallLocationLine.FinishFaceExterior, w.get_Parameter(BuiltInParameter.WALL_KEY_REF_PARAM).AsInteger());
                Assert.Equal(_l0.Id, w.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).AsElementId());
                Assert.Equal(_l1.Id, w.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId());
            });
        }

        [Theory]
        [InlineData(true, new[] { 200.0 })]
        [InlineData(false, new[] { 40.0, 200.0 })]
        public void Plaster_pairs_and_short_pieces_are_filtered_only_when_asked(bool filter, double[] widths)
        {
            var cad = Import(new Dictionary<string, double[][]>
            {
                ["WALL"] = new[] { new double[] { 0, 0, 2000, 0, 2000, 40, 0, 40 }, new double[] { 0, 1000, 250, 1000, 250, 1200, 0, 1200 } },
            });
            var settings = Settings(cad, "WALL", WallLocationLine.WallCenterline);
            settings.FilterPlasterLines = settings.FilterShortLines = filter;

            WallConverter.CreateWalls(_doc, settings);

            var walls = Walls();
            Assert.Equal(widths, walls.Select(w => Mm(w.Width)));
            // Filtered: the 40 mm pair is no wall, its longest line stands alone at the base width; the 250 mm piece is dropped.
            // Not filtered: the pair gives a 40 mm wall on its centre line and the short piece a 250 mm long wall.
            var lengths = walls.Select(w => Mm(((LocationCurve)w.Location).Curve.Length)).ToArray();
            Assert.Equal(filter ? new[] { 2000.0 } : new[] { 2000.0, 250.0 }, lengths);
            // When filtered, the lone wall starts on the pair's bottom line at Y 0. When not
            // filtered, walls[0] is the 40 mm wall on the midline between Y 0 and Y 40. The
            // block's X shift leaves Y untouched.
            Assert.Equal(filter ? 0 : 20, Mm(((LocationCurve)walls[0].Location).Curve.GetEndPoint(0).Y));
        }
    }
}
