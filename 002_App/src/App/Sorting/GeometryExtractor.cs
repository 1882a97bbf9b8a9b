/*
 * Reads an imported CAD instance's geometry to list its layer names and to pull out the linework
 * on one chosen layer, flattened to Z = 0. Each public method asks Revit for the instance geometry
 * and walks it recursively. At every GeometryInstance it descends with the parent transform
 * multiplied by the instance's own transform, so nested block content lands in model coordinates.
 * An object belongs to the target layer when its graphics style category's short name equals the
 * target, or the full category name ends with it, ignoring case. ExtractPolylines keeps segments
 * grouped per polyline, while ExtractCurves returns loose curves, and any exception ends a walk
 * and returns what was gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace App.Sorting
{
    // ---- Selection filter: ImportInstance only ----
    public class ImportInstanceFilter : ISelectionFilter
    {
        /// <summary>
        /// Only ImportInstance elements can be picked; returning false from AllowReference rules
        /// out picking faces, edges or points.
        /// </summary>
        public bool AllowElement(Element e)
        {
            return e is ImportInstance;
        }
        public bool AllowReference(Reference r, XYZ p) { return false; }
    }

    // ---- Result of a wall import run ----
    public class ImportResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int WallsCreated { get; set; }
        public int WallTypesUsed { get; set; }
        public double DurationSeconds { get; set; }
    }

    // ----------------------------------------------------------------
    // WallCandidate
    // Center curve of a wall together with its thickness.
    // ----------------------------------------------------------------
    public class WallCandidate
    {
        public Curve CenterCurve { get; set; }
        public double ThicknessMm { get; set; }
        public int PolylineIndex { get; set; }
    }

    // ----------------------------------------------------------------
    // ExtractedPolyline
    // Flattened polyline (or single line) read from an ImportInstance.
    // ----------------------------------------------------------------
    public class ExtractedPolyline
    {
        public List<XYZ> Points { get; set; }
        public List<Line> Segments { get; set; }
        public bool IsClosed { get; set; }
        public int SourceIndex { get; set; }
    }

    // ================================================================
    // GeometryExtractor
    // Reads layer names, polylines and curves from an ImportInstance.
    // ================================================================
    public static class GeometryExtractor
    {
        // ----------------------------------------------------------
        // GetCategoryNames
        // Collects unique short layer (graphics style) names from an
        // ImportInstance, sorted by name.
        // ----------------------------------------------------------
        public static List<string> GetCategoryNames(Document doc, ImportInstance importInstance)
        {
            // Case-insensitive set, so "Wall" and "WALL" collapse to whichever spelling is met
            // first.
            HashSet<string> layerNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                Options opt = new Options { ComputeReferences = true, IncludeNonVisibleObjects = false };
                GeometryElement geo = importInstance.get_Geometry(opt);
                if (geo != null)
                    CollectLayerNames(doc, geo, layerNames);
            }
            catch { }

            // Sorted with the default string comparer; an exception during the walk still returns
            // the names found before it.
            return layerNames.OrderBy(n => n).ToList();
        }

        // ----------------------------------------------------------
        // ExtractPolylines
        // Scans ImportInstance for geometry matching targetLayer.
        // Converts each valid polyline into an ExtractedPolyline object.
        // ----------------------------------------------------------
        public static List<ExtractedPolyline> ExtractPolylines(Document doc, ImportInstance importInstance,
            string targetLayer)
        {
            List<ExtractedPolyline> result = new List<ExtractedPolyline>();
            try
            {
                Options opt = new Options { ComputeReferences = true, IncludeNonVisibleObjects = false };
                GeometryElement geo = importInstance.get_Geometry(opt);
                if (geo != null)
                    ExtractFromGeometry(doc, geo, Transform.Identity, targetLayer, result);
            }
            catch { }

            // Empty when the geometry is null, nothing matches, or the first object throws;
            // partially filled when a later object throws.
            return result;
        }

        // ----------------------------------------------------------
        // COLLECT LAYER NAMES
        // ----------------------------------------------------------
        private static void CollectLayerNames(Document doc, GeometryElement geo,
            HashSet<string> layerNames)
        {
            if (geo == null) return;
            foreach (GeometryObject obj in geo)
            {
                // Objects with no graphics style add no name, but a GeometryInstance among them is
                // still descended into below.
                if (obj.GraphicsStyleId != ElementId.InvalidElementId)
                {
                    GraphicsStyle gs = doc.GetElement(obj.GraphicsStyleId) as GraphicsStyle;
                    if (gs != null && gs.GraphicsStyleCategory != null)
                    {
                        string fullName = gs.GraphicsStyleCategory.Name;
                        string shortName = GetShortLayerName(fullName);
                        if (!string.IsNullOrEmpty(shortName))
                            layerNames.Add(shortName);
                    }
                }

                // Recurse into GeometryInstance
                GeometryInstance inst = obj as GeometryInstance;
                if (inst != null)
                {
                    // Nested geometry is read for its style names only, so no transform is needed
                    // here.
                    GeometryElement nested = inst.GetSymbolGeometry();
                    if (nested != null) CollectLayerNames(doc, nested, layerNames);
                }
            }
        }

        // ----------------------------------------------------------
        // ExtractCurves
        // Scans ImportInstance for curves matching targetLayer.
        // Polylines are split into individual line segments.
        // ----------------------------------------------------------
        public static List<Curve> ExtractCurves(Document doc,
            ImportInstance importInstance, string targetLayer)
        {
            List<Curve> result = new List<Curve>();
            try
            {
                Options opt = new Options { ComputeReferences = true, IncludeNonVisibleObjects = false };
                GeometryElement geo = importInstance.get_Geometry(opt);
                if (geo != null)
                    ExtractCurvesFromGeometry(doc, geo, Transform.Identity, targetLayer, result);
            }
            catch { }

            return result;
        }

        // ----------------------------------------------------------
        // EXTRACT MAIN (converts to ExtractedPolyline)
        // ----------------------------------------------------------
        private static void ExtractFromGeometry(
            Document doc, GeometryElement geo,
            Transform transform, string targetLayer,
            List<ExtractedPolyline> result)
        {
            if (geo == null) return;

            foreach (GeometryObject obj in geo)
            {
                bool layerMatch = false;
                if (obj.GraphicsStyleId != ElementId.InvalidElementId)
                {
                    GraphicsStyle gs = doc.GetElement(obj.GraphicsStyleId) as GraphicsStyle;
                    if (gs != null && gs.GraphicsStyleCategory != null)
                    {
                        string shortLayer = GetShortLayerName(gs.GraphicsStyleCategory.Name);
                        // The EndsWith test is looser than the exact match: a target of "WALL"
                        // also accepts a category named "EXTWALL".
                        if (string.Equals(shortLayer, targetLayer, StringComparison.OrdinalIgnoreCase)
                            || gs.GraphicsStyleCategory.Name.EndsWith(targetLayer, StringComparison.OrdinalIgnoreCase))
                        {
                            layerMatch = true;
                        }
                    }
                }

                if (layerMatch)
                {
                    // PolyLine object (most common from DXF import)
                    PolyLine poly = obj as PolyLine;
                    if (poly != null)
                    {
                        IList<XYZ> rawCoords = poly.GetCoordinates();
                        // Polylines with fewer than three coordinates are skipped entirely.
                        if (rawCoords.Count >= 3)
                        {
                            List<XYZ> transformed = new List<XYZ>();
                            List<Line> segments = new List<Line>();

                            for (int i = 0; i < rawCoords.Count; i++)
                            {
                                XYZ tPt = transform.OfPoint(rawCoords[i]);
                                // Z is dropped after transforming, so a block inserted above floor
                                // level still lands at Z = 0.
                                transformed.Add(new XYZ(tPt.X, tPt.Y, 0));
                            }
                            // Steps of 0.005 ft or less become no segment, but their points stay
                            // in Points, so Points can hold more entries than Segments + 1.
                            for (int i = 0; i < transformed.Count - 1; i++)
                                if (transformed[i].DistanceTo(transformed[i + 1]) > 0.005)
                                    segments.Add(Line.CreateBound(transformed[i], transformed[i + 1]));

                            // At least two usable segments are required; a three-point polyline
                            // with one near-zero step is discarded.
                            if (segments.Count >= 2)
                            {
                                // Closed when first and last points lie within 0.05 ft; the
                                // closing segment is not added to Segments.
                                bool isClosed = transformed.First().DistanceTo(transformed.Last()) < 0.05;
                                result.Add(new ExtractedPolyline()
                                {
                                    Points = transformed,
                                    Segments = segments,
                                    IsClosed = isClosed,
                                    SourceIndex = result.Count
                                });
                            }
                        }
                    }
                    else
                    {
                        // Individual Line/Arc
                        Curve curve = obj as Curve;
                        if (curve != null)
                        {
                            Curve transformedCurve = curve.CreateTransformed(transform);
                            Curve safe = SanitizeZToZero(transformedCurve);

                            // Curves of 0.05 ft or less after flattening are dropped.
                            if (safe != null && safe.Length > 0.05)
                            {
                                Line safeLine = safe as Line;
                                // Only lines become entries here; an arc survives only when
                                // SanitizeZToZero fell back to a chord Line, otherwise it is
                                // ignored.
                                if (safeLine != null)
                                {
                                    result.Add(new ExtractedPolyline()
                                    {
                                        Points = new List<XYZ>()
                                        {
                                            safeLine.GetEndPoint(0),
                                            safeLine.GetEndPoint(1)
                                        },
                                        Segments = new List<Line>() { safeLine },
                                        IsClosed = false,
                                        SourceIndex = result.Count
                                    });
                                }
                            }
                        }
                    }
                }

                // Recurse into GeometryInstance (block insert / symbol)
                GeometryInstance inst = obj as GeometryInstance;
                if (inst != null)
                {
                    // Composes outer and inner placement: a block at (10,0) nested in one at
                    // (5,0), both unrotated, maps a local origin to (15,0).
                    Transform nestedTransform = transform.Multiply(inst.Transform);
                    GeometryElement nested = inst.GetSymbolGeometry();
                    if (nested != null)
                        ExtractFromGeometry(doc, nested, nestedTransform, targetLayer, result);
                }
            }
        }

        // ----------------------------------------------------------
        // HELPERS
        // ----------------------------------------------------------
        private static string GetShortLayerName(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return string.Empty;
            // "Drawing.dwg\Walls" gives "Walls"; a name with no backslash, or one ending in a
            // backslash, comes back unchanged.
            int lastSep = fullName.LastIndexOf('\\');
            if (lastSep >= 0 && lastSep < fullName.Length - 1)
                return fullName.Substring(lastSep + 1);
            return fullName;
        }

        /// <summary>
        /// Projects a Line or Arc onto Z = 0; any other curve type returns null and is dropped by
        /// the callers.
        /// </summary>
        private static Curve SanitizeZToZero(Curve c)
        {
            Line line = c as Line;
            if (line != null)
            {
                XYZ p1 = line.GetEndPoint(0);
                XYZ p2 = line.GetEndPoint(1);
                XYZ safeP1 = new XYZ(p1.X, p1.Y, 0.0);
                XYZ safeP2 = new XYZ(p2.X, p2.Y, 0.0);
                // A line that collapses under projection, such as a vertical one, or that ends
                // shorter than the host's short-curve tolerance, returns null rather than throwing
                // in CreateBound.
                if (safeP1.DistanceTo(safeP2) < 0.001) return null;
                try { return Line.CreateBound(safeP1, safeP2); } catch { return null; }
            }

            Arc arc = c as Arc;
            if (arc != null)
            {
                XYZ p1 = arc.GetEndPoint(0);
                XYZ p2 = arc.GetEndPoint(1);
                // Normalized parameter 0.5 gives the arc's midpoint, the third point needed to
                // rebuild it after flattening.
                XYZ pm = arc.Evaluate(0.5, true);
                XYZ safeP1 = new XYZ(p1.X, p1.Y, 0.0);
                XYZ safeP2 = new XYZ(p2.X, p2.Y, 0.0);
                XYZ safePm = new XYZ(pm.X, pm.Y, 0.0);
                try
                {
                    return Arc.Create(safeP1, safeP2, safePm);
                }
                catch
                {
                    // If the three flattened points are collinear, as for an arc drawn in a
                    // vertical plane, Arc.Create throws and the chord is returned instead.
                    return Line.CreateBound(safeP1, safeP2);
                }
            }
            return null;
        }

        private static void ExtractCurvesFromGeometry(Document doc, GeometryElement geo,
            Transform transform, string targetLayer, List<Curve> result)
        {
            if (geo == null) return;
            foreach (GeometryObject obj in geo)
            {
                bool layerMatch = false;
                if (obj.GraphicsStyleId != ElementId.InvalidElementId)
                {
                    GraphicsStyle gs = doc.GetElement(obj.GraphicsStyleId) as GraphicsStyle;
                    if (gs != null && gs.GraphicsStyleCategory != null)
                    {
                        string shortLayer = GetShortLayerName(gs.GraphicsStyleCategory.Name);
                        if (string.Equals(shortLayer, targetLayer, StringComparison.OrdinalIgnoreCase)
                            || gs.GraphicsStyleCategory.Name.EndsWith(targetLayer, StringComparison.OrdinalIgnoreCase))
                            layerMatch = true;
                    }
                }

                if (layerMatch)
                {
                    Curve curve = obj as Curve;
                    if (curve != null)
                    {
                        Curve transformedCurve = curve.CreateTransformed(transform);
                        Curve safeCurve = SanitizeZToZero(transformedCurve);
                        // Unlike ExtractFromGeometry, arcs are kept here as arcs.
                        if (safeCurve != null && safeCurve.Length > 0.05)
                            result.Add(safeCurve);
                    }
                    else
                    {
                        PolyLine poly = obj as PolyLine;
                        if (poly != null)
                        {
                            IList<XYZ> rawCoords = poly.GetCoordinates();
                            // Each polyline is split into separate lines with no minimum point
                            // count; steps of 0.05 ft or less are skipped, leaving a gap in the
                            // chain.
                            for (int i = 0; i < rawCoords.Count - 1; i++)
                            {
                                XYZ tStart = transform.OfPoint(rawCoords[i]);
                                XYZ tEnd = transform.OfPoint(rawCoords[i + 1]);
                                XYZ start = new XYZ(tStart.X, tStart.Y, 0);
                                XYZ end = new XYZ(tEnd.X, tEnd.Y, 0);
                                if (start.DistanceTo(end) > 0.05)
                                    result.Add(Line.CreateBound(start, end));
                            }
                        }
                    }
                }

                GeometryInstance inst = obj as GeometryInstance;
                if (inst != null)
                {
                    Transform nestedTransform = transform.Multiply(inst.Transform);
                    GeometryElement nested = inst.GetSymbolGeometry();
                    if (nested != null)
                        ExtractCurvesFromGeometry(doc, nested, nestedTransform,
                            targetLayer, result);
                }
            }
        }
    }
}
