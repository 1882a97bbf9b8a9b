/*
 * Converts lines on one layer of an imported CAD instance into walls. CreateWalls pulls polylines
 * from that layer and pairs parallel segments of each polyline into centrelines, whose gap becomes
 * the thickness. It can merge collinear pieces that end close together. It then creates the walls
 * inside one transaction wrapped in a group. After creation it can set top constraints and the
 * location line, and join walls whose bounding boxes touch. Internal lengths are in feet, and
 * 304.8 converts to or from millimetres. WarningSuppressor deletes warnings during the commit so
 * that it does not stop on them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace App.Sorting
{
    public static class WallConverter
    {
        public static ImportResult CreateWalls(Document doc, WallImportSettings setup)
        {
            Stopwatch sw = Stopwatch.StartNew();
            ImportResult result = new ImportResult();

            // 1. 提取图纸基元
            List<ExtractedPolyline> polylines = GeometryExtractor.ExtractPolylines(doc, setup.CadInstance, setup.SelectedLayer);
            // With no polylines on the layer, it returns a failure whose message is formatted with
            // the layer name, and no transaction is opened.
            if (polylines.Count == 0)
            {
                result.Success = false;
                result.Message = string.Format(Resources.UiStrings.eM(), setup.SelectedLayer);
                return result;
            }

            // 2. 构造多段线几何骨架拆分与清洗
            List<WallCandidate> actualSegments = new List<WallCandidate>();
            // The base wall type width is in feet, so 0.656 ft becomes 200 mm. This thickness is
            // used only for candidates that were not built from a parallel pair.
            double thicknessMm = setup.BaseWallType.Width * 304.8;

            for (int i = 0; i < polylines.Count; i++)
            {
                var poly = polylines[i];
                var segmentsForPoly = ClassifyAndSplitPolyline(poly, setup, thicknessMm, i);
                actualSegments.AddRange(segmentsForPoly);
            }

            // Polylines were found, but none produced a candidate. The message reports the
            // polyline count and layer.
            if (actualSegments.Count == 0)
            {
                result.Success = false;
                result.Message = string.Format(Resources.UiStrings.em(), polylines.Count, setup.SelectedLayer);
                return result;
            }

            // 4. 优化与清洗几何骨架（合并共线）
            if (setup.MergeCollinearLines)
            {
                actualSegments = MergeCollinearSegmentsStrictly(actualSegments);
            }

            // 5. 执行事务创建墙
            int createdCount = 0;
            HashSet<ElementId> usedTypes = new HashSet<ElementId>();
            double baseOffsetFt = setup.BaseOffsetMm / 304.8;
            // Heights of 100 mm or less fall back to 3000 mm. For example, an entry of 50 gives
            // 3000 / 304.8 ≈ 9.84 ft as the unconnected height.
            double unconnectedHeightFt = setup.UnconnectedHeightMm > 100.0 ? setup.UnconnectedHeightMm / 304.8 : 3000.0 / 304.8; // 默认3000mm / 304.8
            double topOffsetFt = setup.TopOffsetMm / 304.8;
            List<Wall> createdWalls = new List<Wall>();

            // The group wraps a single transaction. Assimilate then merges it into one undo entry.
            using (Autodesk.Revit.DB.TransactionGroup tg = new Autodesk.Revit.DB.TransactionGroup(doc, Resources.UiStrings.eD()))
            {
                tg.Start();

                using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(doc, Resources.UiStrings.eN()))
                {
                    Autodesk.Revit.DB.FailureHandlingOptions failOpts = trans.GetFailureHandlingOptions();
                    // The preprocessor is attached before Start so it applies when this
                    // transaction commits.
                    failOpts.SetFailuresPreprocessor(new WarningSuppressor());
                    trans.SetFailureHandlingOptions(failOpts);

                    trans.Start();

                    foreach (var seg in actualSegments)
                    {
                        try
                        {
                            WallType targetWallType = setup.BaseWallType;
                            
                            // Only paired candidates carry a measured thickness. Single lines
                            // carry the base width, which the resolver is then asked to match.
                            if (setup.AutoDetectThickness && seg.ThicknessMm > 0)
                            {
                                targetWallType = WallTypeResolver.GetOrCreateWallType(doc, setup.BaseWallType, seg.ThicknessMm);
                            }

                            usedTypes.Add(targetWallType.Id);

                            // Each wall is created on the base level with the unconnected height
                            // and base offset, not flipped and not structural. A segment whose
                            // creation throws is skipped and not counted.
                            Wall newWall = Wall.Create(doc, seg.CenterCurve, targetWallType.Id, setup.BaseLevel.Id, unconnectedHeightFt, baseOffsetFt, false, false);
                            
                            if (newWall != null)
                            {
                                // When a top level is chosen and the wall is not left unconnected,
                                // the height type is switched to that level and the top offset is
                                // applied. Otherwise the unconnected height from creation stays.
                                if (!setup.IsUnconnected && setup.TopLevel != null)
                                {
                                    Autodesk.Revit.DB.Parameter topLevelParam = newWall.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.WALL_HEIGHT_TYPE);
                                    if (topLevelParam != null && !topLevelParam.IsReadOnly) topLevelParam.Set(setup.TopLevel.Id);
                                    
                                    Autodesk.Revit.DB.Parameter topOffsetParam = newWall.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.WALL_TOP_OFFSET);
                                    if (topOffsetParam != null && !topOffsetParam.IsReadOnly) topOffsetParam.Set(topOffsetFt);
                                }
                                
                                Autodesk.Revit.DB.Parameter locLineParam = newWall.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.WALL_KEY_REF_PARAM);
                                if (locLineParam != null && !locLineParam.IsReadOnly)
                                {
                                    // The location-line setting is stored as an integer, so the
                                    // setting's numeric values must match what this parameter
                                    // expects.
                                    locLineParam.Set((int)setup.LocationLine);
                                }

                                createdWalls.Add(newWall);
                                createdCount++;
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Joining runs inside the same transaction, before the commit, and only when
                    // at least two walls exist.
                    if (setup.AutoJoinElements && createdWalls.Count > 1)
                    {
                        AutoJoinWalls(doc, createdWalls);
                    }

                    // An error left at commit rolls every wall back, so none counts as created.
                    if (trans.Commit() != Autodesk.Revit.DB.TransactionStatus.Committed)
                    {
                        createdCount = 0;
                        usedTypes.Clear();
                    }
                }

                tg.Assimilate();
            }

            sw.Stop();
            // Success depends only on at least one wall being created. Segments that failed
            // silently are not reported separately.
            result.Success = createdCount > 0;
            result.WallsCreated = createdCount;
            result.WallTypesUsed = usedTypes.Count;
            result.DurationSeconds = sw.Elapsed.TotalSeconds;

            if (createdCount > 0)
            {
                result.Message = string.Format(Resources.UiStrings.en(), createdCount, polylines.Count);
            }
            else
            {
                result.Message = Resources.UiStrings.eO();
            }

            return result;
        }

        /// <summary>
        /// Turns one polyline's segments into wall candidates. Each unhandled segment is paired
        /// with the parallel segment that overlaps it most. For example, lines along y=0 from x=0
        /// to 3000 mm and along y=200 mm from x=500 to 3000 mm overlap by 2500 mm, which is a ratio
        /// of 1. They give a 2500 mm centreline at y=100 mm with a thickness of 200 mm. Both
        /// segments of a pair are marked handled so neither is reused.
        /// </summary>
        private static List<WallCandidate> ClassifyAndSplitPolyline(ExtractedPolyline poly, WallImportSettings setup, double thicknessMm, int polylineIndex)
        {
            List<WallCandidate> results = new List<WallCandidate>();
            var segments = poly.Segments;
            if (segments.Count < 2)
            {
                // A polyline with one segment longer than 0.1 ft becomes a single candidate at the
                // base thickness, without the length filter applied to pairs.
                if (segments.Count == 1 && segments[0].Length > 0.1)
                {
                    results.Add(new WallCandidate { CenterCurve = segments[0], ThicknessMm = thicknessMm, PolylineIndex = polylineIndex });
                }
                return results;
            }

            // The pair gap must lie between 60 mm (or 20 mm when plaster lines are not filtered)
            // and 600 mm. Centrelines must be at least 300 mm long when short lines are filtered,
            // or 0.1 ft otherwise.
            double minDist = setup.FilterPlasterLines ? (60.0 / 304.8) : (20.0 / 304.8);
            double maxDist = 600.0 / 304.8;
            double minOverlap = setup.FilterShortLines ? (300.0 / 304.8) : 0.1;

            HashSet<int> handled = new HashSet<int>();
            for (int i = 0; i < segments.Count; i++)
            {
                if (handled.Contains(i)) continue;

                var line1 = segments[i];
                if (line1.Length < 0.1) continue;

                var dir1 = line1.Direction.Normalize();
                
                int bestIdx = -1;
                double bestOverlap = 0;
                double bestGap = 0;

                for (int j = 0; j < segments.Count; j++)
                {
                    if (i == j || handled.Contains(j)) continue;

                    var line2 = segments[j];
                    if (line2.Length < 0.1) continue;

                    var dir2 = line2.Direction.Normalize();
                    // The cross product of unit directions is the sine of the angle between them,
                    // so 0.1 allows about 5.7°. Opposite directions pass too.
                    double cross = Math.Abs(dir1.CrossProduct(dir2).GetLength());
                    if (cross > 0.1) continue;

                    var p1 = line1.GetEndPoint(0);
                    var p2 = line2.GetEndPoint(0);
                    var diff = p2 - p1;
                    // The gap is the distance from line1's start to line2's start, measured
                    // perpendicular to dir1.
                    var perpDiff = diff - diff.DotProduct(dir1) * dir1;
                    var gap = perpDiff.GetLength();

                    if (gap < minDist || gap > maxDist) continue;

                    // Both segments are projected onto dir1 and sorted into intervals, so their
                    // drawing direction does not matter. The overlap is the intersection of those
                    // intervals, or 0 when they are apart.
                    double start1 = p1.DotProduct(dir1);
                    double end1 = line1.GetEndPoint(1).DotProduct(dir1);
                    double minT1 = Math.Min(start1, end1);
                    double maxT1 = Math.Max(start1, end1);

                    double start2 = p2.DotProduct(dir1);
                    double end2 = line2.GetEndPoint(1).DotProduct(dir1);
                    double minT2 = Math.Min(start2, end2);
                    double maxT2 = Math.Max(start2, end2);

                    double overlapStart = Math.Max(minT1, minT2);
                    double overlapEnd = Math.Min(maxT1, maxT2);
                    double overlap = Math.Max(0, overlapEnd - overlapStart);

                    double minLen = Math.Min(line1.Length, line2.Length);
                    double overlapRatio = (minLen > 0.001) ? (overlap / minLen) : 0;

                    // A candidate must cover over 40% of the shorter segment. Among those, the
                    // largest absolute overlap wins.
                    if (overlapRatio > 0.4 && overlap > bestOverlap)
                    {
                        bestOverlap = overlap;
                        bestIdx = j;
                        bestGap = gap;
                    }
                }

                if (bestIdx >= 0)
                {
                    handled.Add(i);
                    handled.Add(bestIdx);

                    var line2 = segments[bestIdx];
                    Line centerLine = CreateMidLine(line1, line2, dir1);
                    // A pair whose centreline is too short or null is still marked handled, so its
                    // segments are dropped rather than retried.
                    if (centerLine != null && centerLine.Length >= minOverlap)
                    {
                        results.Add(new WallCandidate { CenterCurve = centerLine, ThicknessMm = bestGap * 304.8, PolylineIndex = polylineIndex });
                    }
                }
            }

            // When no pair was found, only the longest segment is kept, at the base thickness, if
            // it meets the minimum length.
            if (results.Count == 0)
            {
                var longestSeg = segments.OrderByDescending(s => s.Length).FirstOrDefault();
                if (longestSeg != null && longestSeg.Length >= minOverlap)
                {
                    results.Add(new WallCandidate { CenterCurve = longestSeg, ThicknessMm = thicknessMm, PolylineIndex = polylineIndex });
                }
            }

            return results;

        }

        /// <summary>
        /// Builds the centreline over the part of the two lines that overlaps along dir1. It moves
        /// along line1's axis to the overlap ends, then shifts by half the perpendicular offset
        /// from line1's start to line2's start. It returns null when the overlap or the result is
        /// under 0.05 ft.
        /// </summary>
        private static Line CreateMidLine(Line line1, Line line2, XYZ dir1)
        {
            var p1A = line1.GetEndPoint(0);
            var p1B = line1.GetEndPoint(1);
            var p2A = line2.GetEndPoint(0);
            var p2B = line2.GetEndPoint(1);

            double start1 = p1A.DotProduct(dir1);
            double end1 = p1B.DotProduct(dir1);
            double start2 = p2A.DotProduct(dir1);
            double end2 = p2B.DotProduct(dir1);

            double minT = Math.Max(Math.Min(start1, end1), Math.Min(start2, end2));
            double maxT = Math.Min(Math.Max(start1, end1), Math.Max(start2, end2));

            if (maxT - minT < 0.05) return null;

            var vec12 = p2A - p1A;
            var perpOffset = 0.5 * (vec12 - vec12.DotProduct(dir1) * dir1);

            var mid1 = p1A + (minT - start1) * dir1 + perpOffset;
            var mid2 = p1A + (maxT - start1) * dir1 + perpOffset;

            // Z is forced to 0, so walls are placed by the base level and offset, not by the CAD
            // elevation.
            mid1 = new XYZ(mid1.X, mid1.Y, 0);
            mid2 = new XYZ(mid2.X, mid2.Y, 0);

            if (mid1.DistanceTo(mid2) < 0.05) return null;

            return Line.CreateBound(mid1, mid2);
        }

        /// <summary>
        /// Merges line candidates in order. Each unmerged line absorbs later lines that are nearly
        /// parallel, lie within 0.15 ft of its axis and have thicknesses within 15 mm. Both the
        /// parallel and the perpendicular test are measured against the first line's direction.
        /// </summary>
        private static List<WallCandidate> MergeCollinearSegmentsStrictly(List<WallCandidate> segments)
        {
            List<WallCandidate> result = new List<WallCandidate>();
            var lines = segments.Where(s => s.CenterCurve is Line).ToList();
            HashSet<int> mergedIndices = new HashSet<int>();

            for (int i = 0; i < lines.Count; i++)
            {
                if (mergedIndices.Contains(i)) continue;

                var l1 = lines[i].CenterCurve as Line;
                double thick1 = lines[i].ThicknessMm;
                var dirA = l1.Direction.Normalize();

                var p1A = l1.GetEndPoint(0);
                var p1B = l1.GetEndPoint(1);

                for (int j = i + 1; j < lines.Count; j++)
                {
                    if (mergedIndices.Contains(j)) continue;

                    double thick2 = lines[j].ThicknessMm;
                    double thickDiff = Math.Abs(thick2 - thick1);

                    // 墙厚差异超过15mm不咬合
                    if (thickDiff > 15.0) continue;

                    var l2 = lines[j].CenterCurve as Line;
                    var dirB = l2.Direction.Normalize();

                    double crossZ = Math.Abs(dirA.CrossProduct(dirB).GetLength());
                    if (crossZ > 0.05) continue;

                    var p2A = l2.GetEndPoint(0);
                    var p2B = l2.GetEndPoint(1);
                    // Only line2's start point is tested for perpendicular distance from line1's
                    // axis.
                    double maxPerp = (p2A - p1A).CrossProduct(dirA).GetLength();

                    // 最大法向偏移超过约45mm不咬合
                    if (maxPerp > 0.15) continue; // 0.15 ft = 45.7mm

                    double distP1BtoP2A = p1B.DistanceTo(p2A);
                    double distP1BtoP2B = p1B.DistanceTo(p2B);
                    double distP1AtoP2A = p1A.DistanceTo(p2A);
                    double distP1AtoP2B = p1A.DistanceTo(p2B);

                    // An endpoint gap under 1 ft (304.8 mm) counts as touching.
                    double snapThreshold = 1.0;
                    if (Math.Min(Math.Min(distP1BtoP2A, distP1BtoP2B), Math.Min(distP1AtoP2A, distP1AtoP2B)) < snapThreshold)
                    {
                        mergedIndices.Add(j);

                        // The extended line spans the two extreme points of all four endpoints
                        // along dirA. Later j are tested against these new ends, so a chain of
                        // pieces can grow step by step. The merged line keeps the first
                        // candidate's thickness.
                        var pts = new List<XYZ> { p1A, p1B, p2A, p2B };
                        pts = pts.OrderBy(p => p.DotProduct(dirA)).ToList();
                        p1A = pts.First();
                        p1B = pts.Last();
                    }
                }

                mergedIndices.Add(i);

                // A merged span of 0.05 ft or less is dropped.
                if (p1A.DistanceTo(p1B) > 0.05)
                {
                    result.Add(new WallCandidate 
                    { 
                        CenterCurve = Line.CreateBound(p1A, p1B), 
                        ThicknessMm = thick1, 
                        PolylineIndex = lines[i].PolylineIndex 
                    });
                }
            }

            // Non-line candidates are appended unchanged after all the merged lines.
            result.AddRange(segments.Where(s => !(s.CenterCurve is Line)));

            return result;
        }

        /// <summary>
        /// Joins geometry for each pair of new walls whose model bounding boxes overlap in plan
        /// once widened by the tolerance. Already-joined pairs are left alone, and a pair that
        /// throws is skipped.
        /// </summary>
        private static void AutoJoinWalls(Document doc, List<Wall> newWalls)
        {
            for (int i = 0; i < newWalls.Count; i++)
            {
                var bboxI = newWalls[i].get_BoundingBox(null);
                if (bboxI == null) continue;

                for (int j = i + 1; j < newWalls.Count; j++)
                {
                    try
                    {
                        var bboxJ = newWalls[j].get_BoundingBox(null);
                        if (bboxJ == null) continue;
                        // The 0.5 ft tolerance (about 152 mm) lets walls that end near, but not
                        // on, each other be tried.
                        double tol = 0.5;

                        if (bboxI.Max.X + tol < bboxJ.Min.X || bboxJ.Max.X + tol < bboxI.Min.X) continue;
                        if (bboxI.Max.Y + tol < bboxJ.Min.Y || bboxJ.Max.Y + tol < bboxI.Min.Y) continue;

                        if (!JoinGeometryUtils.AreElementsJoined(doc, newWalls[i], newWalls[j]))
                        {
                            JoinGeometryUtils.JoinGeometry(doc, newWalls[i], newWalls[j]);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    }

    public class WarningSuppressor : Autodesk.Revit.DB.IFailuresPreprocessor
    {
        /// <summary>
        /// Deletes every warning in the failure set and lets processing continue. Failures of
        /// higher severity are left to Revit's normal handling.
        /// </summary>
        public Autodesk.Revit.DB.FailureProcessingResult PreprocessFailures(Autodesk.Revit.DB.FailuresAccessor failuresAccessor)
        {
            IList<Autodesk.Revit.DB.FailureMessageAccessor> failures = failuresAccessor.GetFailureMessages();
            foreach (Autodesk.Revit.DB.FailureMessageAccessor failure in failures)
            {
                if (failure.GetSeverity() == Autodesk.Revit.DB.FailureSeverity.Warning)
                {
                    failuresAccessor.DeleteWarning(failure);
                }
            }
            return Autodesk.Revit.DB.FailureProcessingResult.Continue;
        }
    }
}
