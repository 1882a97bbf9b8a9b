/*
 * Splits floors along the structural framing that supports them. A floor's sketch profile becomes
 * FloorRegions (outer polygons with their holes); every beam on the floor's level whose location
 * line runs across a region from one edge to another cuts it in two along that line. A beam that
 * stops short of an edge, or whose line meets an opening, does not cut. Each region becomes a new
 * floor of the same type and level with its holes, optionally marked and joined with the beams
 * along its edges; the original is then deleted if asked. One transaction per floor, all in one
 * group, so the run is one undo and a floor that fails is left as it was, reported and shaded red
 * in the active view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Sorting;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CYSAREX.Localization;

namespace CYSAREX
{
    public static class SeparateFloorsEngine
    {
        /// <summary>
        /// In feet, this is the distance within which points count as equal and a point counts as
        /// on a beam line; Tol² = 0.0001 sq ft is the smallest area a piece may have.
        /// </summary>
        private const double Tol = 0.01; // feet
        /// <summary>
        /// Square feet to square metres (0.3048²). For example, 100 sq ft becomes 9.29 m² after the
        /// rounding in Report.
        /// </summary>
        private const double SqFtToSqM = 0.09290304;

        /// <summary>The floors in scope: the selected floors, else the active view's (ActiveView), or all (EntireProject).</summary>
        public static List<Floor> CollectFloors(Document doc, SeparateFloorsOptions options)
        {
            // The selection counts only in the ActiveView scope, and selected floors take the
            // place of the view's floors.
            if (options.Scope == SelectionScope.ActiveView)
            {
                // Selected elements that are not floors are dropped. If no floors are left, the
                // code falls back to the view.
                var selected = new UIDocument(doc).Selection.GetElementIds().Select(doc.GetElement).OfType<Floor>().ToList();
                if (selected.Count > 0) return selected;
            }
            // With no active view, the ActiveView scope falls back to the whole document.
            var collector = options.Scope == SelectionScope.ActiveView && doc.ActiveView != null
                ? new FilteredElementCollector(doc, doc.ActiveView.Id) : new FilteredElementCollector(doc);
            return collector.OfClass(typeof(Floor)).WhereElementIsNotElementType().Cast<Floor>().ToList();
        }

        public static SeparateFloorsResult SeparateFloors(Document doc, SeparateFloorsOptions options, Action<string, int> progress)
        {
            var result = new SeparateFloorsResult();
            var floors = CollectFloors(doc, options);
            // Only straight beams are kept: a framing instance with no location curve or with a
            // curved one is left out, which is why TrySplit can cast the curve to Line. They are
            // collected once and filtered per floor.
            var beams = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_StructuralFraming).OfClass(typeof(FamilyInstance))
                .WhereElementIsNotElementType().Cast<FamilyInstance>().Where(b => (b.Location as LocationCurve)?.Curve is Line).ToList();
            // The running mark number moves on only after a floor's transaction commits, so a
            // failed floor uses up no numbers.
            int mark = options.MarkStartNumber;
            using (var group = new TransactionGroup(doc, Strings.SEPARAR_PISOS_BTN_SEPARAR))
            {
                group.Start();
                for (int i = 0; i < floors.Count; i++)
                {
                    var floor = floors[i];
                    // The percentage uses integer division: floor 3 of 8 gives 300/8 = 37.
                    progress?.Invoke($"{Strings.SEPARAR_PISOS_BTN_SEPARAR} {i + 1}/{floors.Count}: {floor.Id}", (i + 1) * 100 / floors.Count);
                    var level = doc.GetElement(floor.LevelId) as Level;
                    string typeName = floor.FloorType?.Name ?? "";
                    var created = new List<FloorItemReport>();
                    string failure = null;
                    // A floor with no sketch, or with no loop of at least three points, gives no
                    // regions.
                    var regions = Regions(doc.GetElement(floor.SketchId) as Sketch);
                    // The region count before any cut; a floor counts as split only if the count
                    // grows.
                    int start = regions.Count;
                    // Records, for each region, the beams lying along its edges, for the optional
                    // join later.
                    var edges = regions.ToDictionary(r => r, r => new List<FamilyInstance>());
                    // Beams are matched by reference level; a beam without that parameter yields
                    // null and drops out.
                    foreach (var beam in beams.Where(b => b.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM)?.AsElementId() == floor.LevelId))
                    {
                        for (int k = 0; k < regions.Count; k++)
                        {
                            // When a cut is made, region k becomes piece a and piece b goes to the
                            // end of the list. The k-- step tries the same beam on a again, for a
                            // line that crosses the shape more than once, and b is reached later
                            // because the list has grown.
                            if (!TrySplit(regions[k], (Line)((LocationCurve)beam.Location).Curve, out var a, out var b)) continue;
                            // The beams that were along the old region, plus this cutting beam,
                            // are kept only for the pieces that really have an edge on them.
                            var around = edges[regions[k]].Concat(new[] { beam }).ToList();
                            edges[a] = around.Where(x => Along(a, x)).ToList();
                            edges[b] = around.Where(x => Along(b, x)).ToList();
                            regions[k] = a;
                            regions.Add(b);
                            k--;
                        }
                    }
                    // Counted whether or not the floor ends up split.
                    result.SlabsProcessedCount++;
                    if (regions.Count > start)
                    {
                        try
                        {
                            using (var t = new Transaction(doc, Strings.SEPARAR_PISOS_BTN_SEPARAR))
                            {
                                t.SetFailureHandlingOptions(t.GetFailureHandlingOptions().SetFailuresPreprocessor(new WarningSuppressor()));
                                t.Start();
                                // The mark is held locally and copied back only after a commit, so
                                // a rolled-back floor does not move it on.
                                int nextMark = mark;
                                // The new sketch lies at the level's elevation, or at 0 when the
                                // floor has no level.
                                double z = level?.Elevation ?? 0;
                                foreach (var region in regions)
                                {
                                    // The outer loop comes first, then the holes. Each region also
                                    // keeps its built CurveLoop in Loop.
                                    var profile = new[] { region }.Concat(region.Holes).Select(r => r.Loop = ToLoop(r.PolygonPts, z)).ToList();
                                    var piece = Floor.Create(doc, profile, floor.GetTypeId(), floor.LevelId);
                                    // Without automatic marks, the report shows whatever mark the
                                    // new floor has.
                                    string markName = piece.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.AsString() ?? "";
                                    if (options.AutoAssignMark)
                                    {
                                        // For example, prefix "L1" and number 5 give "L1-5"; an
                                        // empty prefix gives just "5".
                                        markName = string.IsNullOrEmpty(options.MarkPrefix) ? nextMark.ToString() : options.MarkPrefix + "-" + nextMark;
                                        piece.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.Set(markName);
                                        nextMark++;
                                    }
                                    if (options.AutoJoinWithFraming)
                                    {
                                        // Only beams not yet joined to the piece are tried. A pair
                                        // Revit refuses with an ArgumentException stays unjoined
                                        // and does not fail the floor.
                                        foreach (var beam in edges[region].Where(b => !JoinGeometryUtils.AreElementsJoined(doc, piece, b)))
                                        {
                                            try { JoinGeometryUtils.JoinGeometry(doc, piece, beam); }
                                            catch (Autodesk.Revit.Exceptions.ArgumentException) { }
                                        }
                                    }
                                    created.Add(Report(piece, markName, typeName, level, region, "Creado", true));
                                }
                                // The original is deleted inside the same transaction, so a
                                // rollback brings it back together with the removal of the pieces.
                                if (options.DeleteOriginalElements) doc.Delete(floor.Id);
                                // Commit can end in another status when Revit's failure handling
                                // rolls back; the floor is then reported as unsplit.
                                if (t.Commit() == TransactionStatus.Committed)
                                {
                                    mark = nextMark;
                                    if (options.DeleteOriginalElements) result.SlabsDeletedCount++;
                                }
                                else failure = "Error: Revit revirtió la separación";
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception leaves the transaction uncommitted. When the using
                            // block disposes it, the floor's changes are rolled back.
                            failure = "Error: " + ex.Message;
                        }
                    }
                    else failure = regions.Count == 0 ? "Sin contorno de boceto" : "Ninguna viga lo atraviesa de borde a borde";

                    // Created pieces are numbered from 1 across all floors, in the order they were
                    // created.
                    if (failure == null)
                    {
                        foreach (var rep in created)
                        {
                            rep.Index = result.CreatedReports.Count + 1;
                            result.CreatedReports.Add(rep);
                            result.SlabsCreatedCount++;
                            result.TotalAreaSqM += rep.AreaSqM;
                        }
                    }
                    else
                    {
                        // The report for an unsplit floor covers the whole floor: the area is the
                        // sum over its regions, and the sample point is taken from the first
                        // region (null if there is none).
                        var whole = new FloorRegion { AreaSqFt = regions.Sum(r => r.AreaSqFt), InternalSamplePoint = regions.FirstOrDefault()?.InternalSamplePoint };
                        var rep = Report(floor, floor.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.AsString() ?? "", typeName, level, whole, failure, false);
                        rep.Index = result.UnsplitReports.Count + 1;
                        result.UnsplitReports.Add(rep);
                    }
                }
                // Shading runs in its own transaction inside the group, and only when there is an
                // active view and at least one failure.
                if (doc.ActiveView != null && result.UnsplitReports.Count > 0) MarkUnsplit(doc, result.UnsplitReports);
                // Assimilate merges every transaction of the run into one undo step.
                group.Assimilate();
            }
            result.TotalAreaSqM = Math.Round(result.TotalAreaSqM, 2);
            return result;
        }

        /// <summary>
        /// Shades the unsplit floors red in the active view (projection lines, and the solid fill
        /// that ElevationCheckService finds for the surface), for the report's clear button to reset.
        /// </summary>
        private static void MarkUnsplit(Document doc, List<FloorItemReport> unsplit)
        {
            // An element that cannot be overridden in the view is skipped, and the others are
            // still shaded.
            var red = new Color(255, 0, 0);
            var ogs = new OverrideGraphicSettings().SetProjectionLineColor(red);
            ElementId solid = ElevationCheckService.FindSolidFillPatternId(doc);
            if (solid != ElementId.InvalidElementId) ogs.SetSurfaceForegroundPatternId(solid).SetSurfaceForegroundPatternColor(red);
            using (var t = new Transaction(doc, Strings.SEPARAR_PISOS_BTN_SEPARAR))
            {
                t.Start();
                foreach (var rep in unsplit)
                {
                    try { doc.ActiveView.SetElementOverrides(RevitIdUtils.Create(rep.ElementIdVal), ogs); }
                    catch { }
                }
                t.Commit();
            }
        }

        /// <summary>
        /// The area is rounded to two decimals; for example, 215.3 sq ft × 0.09290304 = 20.002…
        /// gives 20.00. The sample point is placed at the level's elevation.
        /// </summary>
        private static FloorItemReport Report(Element floor, string mark, string typeName, Level level, FloorRegion region, string status, bool success) => new FloorItemReport
        {
            ElementIdText = RevitIdUtils.ValueText(floor.Id),
            ElementIdVal = RevitIdUtils.Value(floor.Id),
            MarkName = mark,
            CategoryName = floor.Category?.Name ?? "",
            FloorTypeName = typeName,
            LevelName = level?.Name ?? "",
            AreaSqM = Math.Round(region.AreaSqFt * SqFtToSqM, 2),
            Status = status,
            IsSuccess = success,
            Coordinate = region.InternalSamplePoint == null ? null : new XYZ(region.InternalSamplePoint.X, region.InternalSamplePoint.Y, level?.Elevation ?? 0),
        };

        /// <summary>
        /// The sketch's loops as regions: a loop inside an even number of other loops is an outer
        /// boundary, one inside an odd number is a hole of the smallest boundary around it.
        /// </summary>
        private static List<FloorRegion> Regions(Sketch sketch)
        {
            // Loops with fewer than three distinct points are dropped.
            var loops = sketch?.Profile?.Select(Polygon).Where(p => p.Count >= 3).ToList() ?? new List<List<Point2D>>();
            // Depth counts the other loops that contain this loop's first point. A slab boundary
            // has depth 0, an opening 1, and an island inside the opening 2, so the island is
            // again an outer boundary.
            int Depth(List<Point2D> p) => loops.Count(q => q != p && Inside(q, p[0]));
            var outers = loops.Where(p => Depth(p) % 2 == 0).ToList();
            var holes = loops.Where(p => Depth(p) % 2 == 1).ToList();
            // Each hole goes to the smallest-area outer loop that contains its first point, so an
            // opening inside an island belongs to the island and not to the slab.
            return outers.Select(o => Region(o, holes.Where(h => outers.Where(x => Inside(x, h[0])).OrderBy(x => Math.Abs(Area(x))).First() == o)
                .Select(h => new FloorRegion { PolygonPts = h }).ToList())).ToList();
        }

        private static FloorRegion Region(List<Point2D> outer, List<FloorRegion> holes)
        {
            var r = new FloorRegion { PolygonPts = outer, IsOuter = true, Holes = holes };
            // The net area is the outer area minus the holes, all as absolute values, so winding
            // direction does not matter.
            r.AreaSqFt = Math.Abs(Area(outer)) - holes.Sum(h => Math.Abs(Area(h.PolygonPts)));
            // A point inside: the middle of the widest inside span of a horizontal line across the region.
            double y = outer.Min(p => p.Y) + (outer.Max(p => p.Y) - outer.Min(p => p.Y)) * 0.5137;
            // These are the x values where the horizontal line crosses any edge of the outer loop
            // or the holes, sorted. Edges that do not cross y, horizontal ones included, are
            // skipped, so no division is by zero.
            var xs = new[] { outer }.Concat(holes.Select(h => h.PolygonPts)).SelectMany(p => p.Select((a, i) => (a, b: p[(i + 1) % p.Count])))
                .Where(e => (e.a.Y > y) != (e.b.Y > y)).Select(e => e.a.X + (y - e.a.Y) * (e.b.X - e.a.X) / (e.b.Y - e.a.Y)).OrderBy(x => x).ToList();
            // Under the even-odd rule, the pairs (xs[0], xs[1]), (xs[2], xs[3]) and so on are
            // inside spans. For xs = [0, 4, 6, 20] the spans are 4 and 14, so the second one wins
            // and the point is at x = 13.
            var span = Enumerable.Range(0, xs.Count / 2).OrderByDescending(i => xs[2 * i + 1] - xs[2 * i]).First();
            r.InternalSamplePoint = new Point2D((xs[2 * span] + xs[2 * span + 1]) / 2, y);
            return r;
        }

        /// <summary>A loop's corners; a curved edge gives eight points along it.</summary>
        private static List<Point2D> Polygon(IEnumerable<Curve> loop)
        {
            var pts = new List<Point2D>();
            foreach (var c in loop)
            {
                // A line adds only its start point, because its end is the next curve's start. Any
                // other curve adds eight points at normalized parameters 0 to 7/8, leaving its end
                // to the next curve as well.
                foreach (var p in c is Line ? new[] { c.GetEndPoint(0) } : Enumerable.Range(0, 8).Select(i => c.Evaluate(i / 8.0, true)))
                {
                    var q = new Point2D(p.X, p.Y);
                    // Consecutive points within Tol are merged.
                    if (pts.Count == 0 || !pts[pts.Count - 1].IsEqualTo(q, Tol)) pts.Add(q);
                }
            }
            // The closing point is dropped when it repeats the first, so the polygon is stored
            // open.
            if (pts.Count > 1 && pts[0].IsEqualTo(pts[pts.Count - 1], Tol)) pts.RemoveAt(pts.Count - 1);
            return pts;
        }

        /// <summary>
        /// Closes the polygon with straight lines, from the last point back to the first, so curved
        /// edges come back as chords.
        /// </summary>
        private static CurveLoop ToLoop(List<Point2D> pts, double z)
        {
            var loop = new CurveLoop();
            for (int i = 0; i < pts.Count; i++)
                loop.Append(Line.CreateBound(new XYZ(pts[i].X, pts[i].Y, z), new XYZ(pts[(i + 1) % pts.Count].X, pts[(i + 1) % pts.Count].Y, z)));
            return loop;
        }

        /// <summary>Whether one of the region's edges lies on the beam's line.</summary>
        private static bool Along(FloorRegion r, FamilyInstance beam)
        {
            XYZ s = ((LocationCurve)beam.Location).Curve.GetEndPoint(0), e = ((LocationCurve)beam.Location).Curve.GetEndPoint(1);
            double dx = e.X - s.X, dy = e.Y - s.Y, len = Math.Sqrt(dx * dx + dy * dy);
            // The cross product divided by len is the perpendicular distance to the beam's
            // infinite line. For a beam from (0,0) to (10,0), the point (3, 0.005) gives |−0.05| <
            // 0.1 and so lies on it.
            bool On(Point2D p) => Math.Abs((p.X - s.X) * dy - (p.Y - s.Y) * dx) < Tol * len;
            // An edge counts when both of its ends lie on the line, even if the edge lies beyond
            // the beam's own ends.
            return r.PolygonPts.Where((p, i) => On(p) && On(r.PolygonPts[(i + 1) % r.PolygonPts.Count])).Any();
        }

        /// <summary>
        /// This is the shoelace formula: the signed area, positive when the points run
        /// counter-clockwise. The square (0,0), (2,0), (2,2), (0,2) gives (0+4+4+0)/2 = 4.
        /// </summary>
        private static double Area(List<Point2D> p) => p.Select((a, i) => a.X * p[(i + 1) % p.Count].Y - p[(i + 1) % p.Count].X * a.Y).Sum() / 2;

        /// <summary>
        /// An even-odd ray cast toward +X. A point lying exactly on an edge may come out either
        /// way.
        /// </summary>
        private static bool Inside(List<Point2D> poly, Point2D pt)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Y > pt.Y) != (poly[j].Y > pt.Y) && pt.X < poly[j].X + (pt.Y - poly[j].Y) * (poly[i].X - poly[j].X) / (poly[i].Y - poly[j].Y))
                    inside = !inside;
            return inside;
        }

        /// <summary>
        /// Cuts the region along the beam's line where the line runs through the region from one
        /// point of its outer edge to another, with no opening on the way, and the beam spans that
        /// whole stretch.
        /// </summary>
        private static bool TrySplit(FloorRegion r, Line beam, out FloorRegion a, out FloorRegion b)
        {
            a = b = null;
            XYZ s = beam.GetEndPoint(0), e = beam.GetEndPoint(1);
            double dx = e.X - s.X, dy = e.Y - s.Y, len = Math.Sqrt(dx * dx + dy * dy);
            // A beam shorter than Tol in plan, such as a vertical one, cuts nothing.
            if (len < Tol) return false;
            // Where the beam's line meets each edge: (parameter along the beam, loop, edge index, point).
            var hits = new List<(double t, List<Point2D> loop, int edge, Point2D p)>();
            foreach (var loop in new[] { r.PolygonPts }.Concat(r.Holes.Select(h => h.PolygonPts)))
            {
                for (int i = 0; i < loop.Count; i++)
                {
                    Point2D p = loop[i], q = loop[(i + 1) % loop.Count];
                    double ex = q.X - p.X, ey = q.Y - p.Y, den = dx * ey - dy * ex;
                    // An edge parallel to the beam gives no hit, even when it lies on the beam's
                    // line.
                    if (Math.Abs(den) < 1e-12) continue;
                    // t runs along the beam (0 at its start, 1 at its end, and may fall outside
                    // that range), and u runs along the edge. For a beam (0,0)–(10,0) and an edge
                    // (4,−1)–(4,1): den = 20, t = 0.4 and u = 0.5, which is a hit at (4,0).
                    double t = ((p.X - s.X) * ey - (p.Y - s.Y) * ex) / den, u = ((p.X - s.X) * dy - (p.Y - s.Y) * dx) / den;
                    // The small slack keeps hits that land exactly on an edge's endpoints.
                    if (u < -1e-9 || u > 1 + 1e-9) continue;
                    var x = new Point2D(s.X + dx * t, s.Y + dy * t);
                    // A corner is shared by two edges but is kept only once, under the first edge
                    // that found it.
                    if (!hits.Any(h => h.p.IsEqualTo(x, Tol))) hits.Add((t, loop, i, x));
                }
            }
            hits.Sort((h1, h2) => h1.t.CompareTo(h2.t));
            // Neighbouring hits along the beam are tried as cut lines. A hole crossing between two
            // outer hits breaks the pair, and that is why a beam through an opening does not cut.
            for (int k = 0; k + 1 < hits.Count; k++)
            {
                var h1 = hits[k];
                var h2 = hits[k + 1];
                var mid = new Point2D((h1.p.X + h2.p.X) / 2, (h1.p.Y + h2.p.Y) / 2);
                // Both hits must be on the outer loop, and the beam must reach both: t·len is the
                // distance from the beam's start, which must lie within [−Tol, len + Tol].
                if (h1.loop != r.PolygonPts || h2.loop != r.PolygonPts || h1.t * len < -Tol || h2.t * len > len + Tol) continue;
                // On a concave outline, two neighbouring hits can bound a stretch outside the
                // floor or inside an opening; the midpoint test rejects these.
                if (!Inside(r.PolygonPts, mid) || r.Holes.Any(h => Inside(h.PolygonPts, mid))) continue;
                var pa = Walk(r.PolygonPts, h1.p, h1.edge, h2.p, h2.edge);
                var pb = Walk(r.PolygonPts, h2.p, h2.edge, h1.p, h1.edge);
                // Slivers are refused: a piece needs at least three points and an area of at least
                // 0.0001 sq ft.
                if (pa.Count < 3 || pb.Count < 3 || Math.Abs(Area(pa)) < Tol * Tol || Math.Abs(Area(pb)) < Tol * Tol) continue;
                // Holes whose first point lies inside piece a go to a, and all the rest go to b.
                a = Region(pa, r.Holes.Where(h => Inside(pa, h.PolygonPts[0])).ToList());
                b = Region(pb, r.Holes.Where(h => !Inside(pa, h.PolygonPts[0])).ToList());
                // Only the first valid cut is made; the caller tries again on the pieces.
                return true;
            }
            return false;
        }

        /// <summary>The outline from one cut point forward along the edges to the other, closed by the cut.</summary>
        private static List<Point2D> Walk(List<Point2D> pts, Point2D from, int fromEdge, Point2D to, int toEdge)
        {
            var walk = new List<Point2D> { from };
            // The walk passes the vertices after fromEdge up to vertex toEdge, which is the start
            // of the edge holding the other cut. On a square with from on edge 0 and to on edge 2,
            // this gives from, p1, p2, to; the reverse call gives to, p3, p0, from.
            for (int i = (fromEdge + 1) % pts.Count; ; i = (i + 1) % pts.Count)
            {
                if (!walk[walk.Count - 1].IsEqualTo(pts[i], Tol)) walk.Add(pts[i]);
                if (i == toEdge) break;
            }
            if (!walk[walk.Count - 1].IsEqualTo(to, Tol)) walk.Add(to);
            // Drops a closing point that repeats the start, matching the open polygons made by
            // Polygon.
            if (walk.Count > 1 && walk[0].IsEqualTo(walk[walk.Count - 1], Tol)) walk.RemoveAt(walk.Count - 1);
            return walk;
        }
    }
}
