/*
 * Defines a 2D point with rounded coordinates and tolerance-based comparison. It also defines a
 * floor region that pairs a Revit CurveLoop with its polygon points, area, sample point, outer
 * flag and nested hole regions.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace App.Sorting
{
    public class Point2D
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2D(double x, double y)
        {
            // Rounding to 5 decimals happens only here; assigning X or Y later stores the value
            // unrounded.
            this.X = Math.Round(x, 5);
            this.Y = Math.Round(y, 5);
        }

        public bool IsEqualTo(Point2D other, double tolerance = 0.001)
        {
            if (other == null) return false;
            // Strict less-than per axis: with the default 0.001, (1.0, 2.0) and (1.0005, 2.0) are
            // equal, but (1.0, 2.0) and (1.002, 2.0) are not.
            return Math.Abs(this.X - other.X) < tolerance && Math.Abs(this.Y - other.Y) < tolerance;
        }

        public double DistanceTo(Point2D other)
        {
            // A null point yields MaxValue, so it loses any nearest-distance comparison.
            if (other == null) return double.MaxValue;
            double dx = this.X - other.X;
            double dy = this.Y - other.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public override string ToString()
        {
            // Invariant culture keeps '.' as the decimal separator whatever the system locale.
            return $"({X.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {Y.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
        }
    }

    public class FloorRegion
    {
        public CurveLoop Loop { get; set; }
        public List<Point2D> PolygonPts { get; set; }
        public double AreaSqFt { get; set; }
        public Point2D InternalSamplePoint { get; set; }
        public bool IsOuter { get; set; }
        public List<FloorRegion> Holes { get; set; }

        public FloorRegion()
        {
            // Lists start empty, so callers can add points and holes without null checks.
            PolygonPts = new List<Point2D>();
            Holes = new List<FloorRegion>();
        }
    }
}
