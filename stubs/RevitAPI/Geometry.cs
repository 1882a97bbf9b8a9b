// Stand-in for the Revit API (not Revit itself): geometry with real vector math, curves, solids made of planar faces, locations, joins.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero { get; } = new XYZ(0, 0, 0);
        public static XYZ BasisX { get; } = new XYZ(1, 0, 0);
        public static XYZ BasisY { get; } = new XYZ(0, 1, 0);
        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);

        public XYZ Add(XYZ v) => new XYZ(X + v.X, Y + v.Y, Z + v.Z);
        public XYZ Subtract(XYZ v) => new XYZ(X - v.X, Y - v.Y, Z - v.Z);
        public XYZ Multiply(double f) => new XYZ(X * f, Y * f, Z * f);
        public XYZ Divide(double f) => new XYZ(X / f, Y / f, Z / f);
        public XYZ Negate() => Multiply(-1);
        public double DotProduct(XYZ v) => X * v.X + Y * v.Y + Z * v.Z;
        public XYZ CrossProduct(XYZ v) => new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() { var l = GetLength(); return l < 1e-12 ? Zero : Divide(l); }
        public double DistanceTo(XYZ p) => Subtract(p).GetLength();
        public bool IsAlmostEqualTo(XYZ p, double tolerance = 1e-9) => DistanceTo(p) <= tolerance;

        public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
        public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
        public static XYZ operator -(XYZ a) => a.Negate();
        public static XYZ operator *(XYZ a, double f) => a.Multiply(f);
        public static XYZ operator *(double f, XYZ a) => a.Multiply(f);
        public static XYZ operator /(XYZ a, double f) => a.Divide(f);
        public override string ToString() => FormattableString.Invariant($"({X:0.000000000}, {Y:0.000000000}, {Z:0.000000000})");
    }

    public partial class Transform
    {
        /// <summary>
        /// Only identity and translation transforms can be made here. Revit also has static
        /// factories such as CreateRotation and CreateReflection, and a public copy constructor.
        /// </summary>
        private Transform() { }
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform Identity => new Transform();
        public static Transform CreateTranslation(XYZ v) => new Transform { Origin = v };

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        public Transform Multiply(Transform right) => new Transform { Origin = OfPoint(right.Origin), BasisX = OfVector(right.BasisX), BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ) };

        public Transform Inverse
        {
            get
            {
                XYZ a = BasisX, b = BasisY, c = BasisZ;
                double det = a.DotProduct(b.CrossProduct(c));
                if (Math.Abs(det) < 1e-12) throw new Exceptions.InvalidOperationException("The transform cannot be inverted.");
                // Rows of the inverse matrix are the cross products over the determinant.
                XYZ r0 = b.CrossProduct(c) / det, r1 = c.CrossProduct(a) / det, r2 = a.CrossProduct(b) / det;
                var inv = new Transform { BasisX = new XYZ(r0.X, r1.X, r2.X), BasisY = new XYZ(r0.Y, r1.Y, r2.Y), BasisZ = new XYZ(r0.Z, r1.Z, r2.Z) };
                inv.Origin = -inv.OfVector(Origin);
                return inv;
            }
        }
    }

    public partial class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
    }

    public partial class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
        public View View { get; set; }
    }

    public abstract partial class GeometryObject
    {
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;
        internal abstract IEnumerable<XYZ> Points(Transform t);
    }

    public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _items;
        /// <summary>
        /// Unlike Revit, where GeometryElement has no public constructor, this stub lets callers
        /// build one from any list of geometry objects.
        /// </summary>
        public GeometryElement(IEnumerable<GeometryObject> objects) { _items = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public GeometryElement GetTransformed(Transform t) => new GeometryElement(_items.Select(o => o is GeometryInstance gi ? new GeometryInstance(gi.SymbolGeometry, t.Multiply(gi.Transform)) : Transformed(o, t)));
        internal override IEnumerable<XYZ> Points(Transform t) => _items.SelectMany(o => o.Points(t));

        private static GeometryObject Transformed(GeometryObject o, Transform t)
        {
            GeometryObject r = o is Curve c ? c.CreateTransformed(t) : o is PolyLine p ? new PolyLine(p.GetCoordinates().Select(t.OfPoint)) : o is Solid s ? s.Transformed(t) : o is GeometryElement g ? (GeometryObject)g.GetTransformed(t) : o;
            r.GraphicsStyleId = o.GraphicsStyleId;
            return r;
        }
    }

    // A placed family symbol or import: its own geometry, and where it is put.
    public partial class GeometryInstance : GeometryObject
    {
        internal readonly GeometryElement SymbolGeometry;
        /// <summary>
        /// Revit offers no public GeometryInstance constructor either; here any symbol geometry and
        /// transform can be paired directly.
        /// </summary>
        public GeometryInstance(GeometryElement symbolGeometry, Transform transform) { SymbolGeometry = symbolGeometry; Transform = transform; }
        public Transform Transform { get; }
        public GeometryElement GetSymbolGeometry() => SymbolGeometry;
        public GeometryElement GetInstanceGeometry() => SymbolGeometry.GetTransformed(Transform);
        internal override IEnumerable<XYZ> Points(Transform t) => SymbolGeometry.Points(t.Multiply(Transform));
    }

    public abstract partial class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        // Point at a normalized (0..1) or raw (length) parameter.
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract Curve CreateTransformed(Transform transform);
        /// <summary>
        /// Revit's Tessellate is public and adapts its point count to the curve. This internal one
        /// always samples 17 points at 16 equal steps of the normalized parameter, and Line
        /// overrides it with its two endpoints.
        /// </summary>
        internal virtual IList<XYZ> Tessellate() => Enumerable.Range(0, 17).Select(i => Evaluate(i / 16.0, true)).ToList();
        internal override IEnumerable<XYZ> Points(Transform t) => Tessellate().Select(t.OfPoint);

    }

    public partial class Line : Curve
    {
        private Line(XYZ origin, XYZ direction, double length) { Origin = origin; Direction = direction; Length = length; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.DistanceTo(endpoint2) < 1.0 / 1024) throw new Exceptions.ArgumentsInconsistentException("The points are too close to make a line.");
            return new Line(endpoint1, (endpoint2 - endpoint1).Normalize(), endpoint1.DistanceTo(endpoint2));
        }

        public XYZ Origin { get; }
        public XYZ Direction { get; }
        public override double Length { get; }
        public override XYZ GetEndPoint(int index) => index == 0 ? Origin : Origin + Direction * Length;
        public override XYZ Evaluate(double parameter, bool normalized) => Origin + Direction * (normalized ? parameter * Length : parameter);
        public override Curve CreateTransformed(Transform t) => CreateBound(t.OfPoint(GetEndPoint(0)), t.OfPoint(GetEndPoint(1)));
        internal override IList<XYZ> Tessellate() => new[] { GetEndPoint(0), GetEndPoint(1) };
    }

    // A circular arc: centre, radius, start direction XVector, YVector towards the arc, and its sweep angle.
    public partial class Arc : Curve
    {
        private Arc() { }
        /// <summary>
        /// Unlike Revit's Arc, this one exposes no Center, Radius, XDirection, YDirection or
        /// Normal; those values stay in these private fields.
        /// </summary>
        private XYZ _center, _x, _y;
        private double _radius, _sweep;

        // The arc through three points: from end0 to end1, passing through pointOnArc.
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = end0 - pointOnArc, b = end1 - pointOnArc, n = a.CrossProduct(b);
            double nn = n.DotProduct(n);
            if (nn < 1e-18) throw new Exceptions.ArgumentException("The points are collinear.");
            // Circumcentre of the triangle (end0, end1, pointOnArc).
            var center = pointOnArc + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(n) / (2 * nn);
            var x = (end0 - center).Normalize();
            var arc = new Arc { _center = center, _radius = center.DistanceTo(end0), _x = x, _y = n.Normalize().CrossProduct(x) };
            if (arc.AngleOf(pointOnArc) > arc.AngleOf(end1)) arc._y = arc._y.Negate();
            arc._sweep = arc.AngleOf(end1);
            return arc;
        }

        private double AngleOf(XYZ p)
        {
            var v = p - _center;
            var t = Math.Atan2(v.DotProduct(_y), v.DotProduct(_x));
            return t < 0 ? t + 2 * Math.PI : t;
        }

        public override double Length => _radius * _sweep;
        public override XYZ GetEndPoint(int index) => Evaluate(index == 0 ? 0 : 1, true);
        // The raw parameter is the angle from the start.
        public override XYZ Evaluate(double parameter, bool normalized)
        {
            double t = normalized ? parameter * _sweep : parameter;
            return _center + _x * (_radius * Math.Cos(t)) + _y * (_radius * Math.Sin(t));
        }
        public override Curve CreateTransformed(Transform t) => new Arc { _center = t.OfPoint(_center), _radius = t.OfVector(_x * _radius).GetLength(), _x = t.OfVector(_x).Normalize(), _y = t.OfVector(_y).Normalize(), _sweep = _sweep };
    }

    public partial class PolyLine : GeometryObject
    {
        private readonly List<XYZ> _points;
        /// <summary>
        /// Revit makes polylines through PolyLine.Create and has no public constructor; this stub
        /// takes the points directly and keeps its own list of them.
        /// </summary>
        public PolyLine(IEnumerable<XYZ> coordinates) { _points = coordinates.ToList(); }
        public IList<XYZ> GetCoordinates() => _points.ToList();
        internal override IEnumerable<XYZ> Points(Transform t) => _points.Select(t.OfPoint);
    }

    public partial class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new List<Curve>();
        public void Append(Curve curve)
        {
            if (_curves.Count > 0 && !_curves.Last().GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0), 1e-6))
                throw new Exceptions.ArgumentException("The curve does not start where the loop ends.");
            _curves.Add(curve);
        }
        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class Face : GeometryObject
    {
        public abstract Mesh Triangulate();
    }

    // A flat polygon face; its vertices go counter-clockwise seen from outside the solid.
    public partial class PlanarFace : Face
    {
        private readonly List<XYZ> _vertices;
        public PlanarFace(IEnumerable<XYZ> vertices)
        {
            _vertices = vertices.ToList();
            var n = XYZ.Zero;
            for (int i = 0; i < _vertices.Count; i++) n += _vertices[i].CrossProduct(_vertices[(i + 1) % _vertices.Count]);
            FaceNormal = n.Normalize();
        }
        public XYZ FaceNormal { get; }
        public XYZ Origin => _vertices[0];
        internal IList<XYZ> Vertices => _vertices;
        /// <summary>
        /// Revit's Triangulate returns a mesh of triangles, which callers can read through
        /// NumTriangles and get_Triangle. Here the mesh holds only the polygon's vertices in order
        /// and has no triangle list at all.
        /// </summary>
        public override Mesh Triangulate() => new Mesh(_vertices);
        internal override IEnumerable<XYZ> Points(Transform t) => _vertices.Select(t.OfPoint);
    }

    public partial class Mesh : GeometryObject
    {
        internal Mesh(IList<XYZ> vertices) { Vertices = vertices.ToList(); }
        public IList<XYZ> Vertices { get; }
        internal override IEnumerable<XYZ> Points(Transform t) => Vertices.Select(t.OfPoint);
    }

    // A closed solid bounded by planar faces; volume and area are computed from them.
    public partial class Solid : GeometryObject
    {
        private readonly List<PlanarFace> _faces;
        /// <summary>
        /// Revit solids come from geometry-creation utilities and have no public constructor; here
        /// any list of planar faces is accepted as a solid.
        /// </summary>
        public Solid(IEnumerable<PlanarFace> faces) { _faces = faces.ToList(); }
        public FaceArray Faces => new FaceArray(_faces);
        public double Volume => _faces.Sum(f => f.Vertices.Skip(1).Zip(f.Vertices.Skip(2), (a, b) => f.Vertices[0].DotProduct(a.CrossProduct(b))).Sum()) / 6;
        internal Solid Transformed(Transform t) => new Solid(_faces.Select(f => new PlanarFace(f.Vertices.Select(t.OfPoint))));
        internal override IEnumerable<XYZ> Points(Transform t) => _faces.SelectMany(f => f.Points(t));
    }

    public partial class FaceArray : IEnumerable<Face>
    {
        private readonly List<Face> _items;
        internal FaceArray(IEnumerable<Face> items) { _items = items.ToList(); }
        public IEnumerator<Face> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class Location { }

    public partial class LocationCurve : Location
    {
        /// <summary>
        /// In Revit, LocationCurve and LocationPoint are read from elements rather than
        /// constructed, and setting their Curve or Point moves the element. Here both are fixed
        /// once built.
        /// </summary>
        public LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; }
    }

    public partial class LocationPoint : Location
    {
        public LocationPoint(XYZ point, double rotation = 0) { Point = point; Rotation = rotation; }
        public XYZ Point { get; }
        public double Rotation { get; }
    }

    public partial class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        internal Reference(Element element, GeometryObject geometry) : this(element) { GeometryObject = geometry; }
        public ElementId ElementId { get; }
        internal GeometryObject GeometryObject;
    }

    public static partial class HostObjectUtils
    {
        // The faces of the host's solids that look up (top) or down (bottom).
        public static IList<Reference> GetTopFaces(HostObject host) => Faces(host, 1);
        public static IList<Reference> GetBottomFaces(HostObject host) => Faces(host, -1);
        private static IList<Reference> Faces(HostObject host, int sign) =>
            (host.Geometry ?? new GeometryElement(new GeometryObject[0])).OfType<Solid>().SelectMany(s => s.Faces.Cast<PlanarFace>())
                .Where(f => f.FaceNormal.Z * sign > 1e-6).Select(f => new Reference(host, f)).ToList();
    }

    // Joins are kept in the document: which element cuts which.
    public static partial class JoinGeometryUtils
    {
        private static List<Tuple<ElementId, ElementId>> Joins(Document d) => d.B.Get("Joins", new List<Tuple<ElementId, ElementId>>());
        private static Tuple<ElementId, ElementId> Find(Document d, Element a, Element b) => Joins(d).FirstOrDefault(j => j.Item1 == a.Id && j.Item2 == b.Id || j.Item1 == b.Id && j.Item2 == a.Id);

        public static bool AreElementsJoined(Document document, Element first, Element second) => Find(document, first, second) != null;

        public static void JoinGeometry(Document document, Element first, Element second)
        {
            if (first.Id == second.Id || AreElementsJoined(document, first, second)) throw new Exceptions.ArgumentException("The elements are already joined or are the same element.");
            BoundingBoxXYZ a = first.get_BoundingBox(null), b = second.get_BoundingBox(null);
            const double tol = 1e-6;
            if (a != null && b != null && (a.Min.X > b.Max.X + tol || b.Min.X > a.Max.X + tol || a.Min.Y > b.Max.Y + tol || b.Min.Y > a.Max.Y + tol || a.Min.Z > b.Max.Z + tol || b.Min.Z > a.Max.Z + tol))
                throw new Exceptions.ArgumentException("The elements do not intersect.");
            document.B.Set("Joins", Joins(document).Concat(new[] { Tuple.Create(first.Id, second.Id) }).ToList());
        }

        public static void UnjoinGeometry(Document document, Element first, Element second)
        {
            var j = Find(document, first, second) ?? throw new Exceptions.ArgumentException("The elements are not joined.");
            document.B.Set("Joins", Joins(document).Where(x => x != j).ToList());
        }

        public static void SwitchJoinOrder(Document document, Element first, Element second)
        {
            var j = Find(document, first, second) ?? throw new Exceptions.ArgumentException("The elements are not joined.");
            document.B.Set("Joins", Joins(document).Select(x => x == j ? Tuple.Create(j.Item2, j.Item1) : x).ToList());
        }

        public static bool IsCuttingElementInJoin(Document document, Element first, Element second)
        {
            var j = Find(document, first, second) ?? throw new Exceptions.ArgumentException("The elements are not joined.");
            return j.Item1 == first.Id;
        }

        public static ICollection<ElementId> GetJoinedElements(Document document, Element element) =>
            Joins(document).Where(j => j.Item1 == element.Id || j.Item2 == element.Id).Select(j => j.Item1 == element.Id ? j.Item2 : j.Item1).Where(id => document.GetElement(id) != null).ToList();
    }
}
