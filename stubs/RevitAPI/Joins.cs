// Stand-in for the Revit API (not Revit itself): the filters that find elements meeting another one.
// Boxes meet when they overlap or touch. Two elements that both hold solids meet when their solids share
// volume (solids are taken as convex: each is tested as its convex hull); otherwise their boxes are compared.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        public XYZ MinimumPoint { get; }
        public XYZ MaximumPoint { get; }
    }

    public partial class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIntersectsFilter(Outline outline) { _outline = outline; }
        public override bool PassesFilter(Element element)
        {
            var b = element.get_BoundingBox(null);
            return b != null && Meet(b.Min, b.Max, _outline.MinimumPoint, _outline.MaximumPoint, -1e-9);
        }

        // Boxes overlap by more than tol on every axis (a negative tol lets touching boxes meet).
        internal static bool Meet(XYZ amin, XYZ amax, XYZ bmin, XYZ bmax, double tol) =>
            amin.X < bmax.X - tol && bmin.X < amax.X - tol && amin.Y < bmax.Y - tol && bmin.Y < amax.Y - tol && amin.Z < bmax.Z - tol && bmin.Z < amax.Z - tol;
    }

    public partial class ElementIntersectsElementFilter : ElementFilter
    {
        private readonly Element _element;
        public ElementIntersectsElementFilter(Element element) { _element = element; }

        public override bool PassesFilter(Element element)
        {
            if (element.Id == _element.Id) return false;
            List<Solid> a = Solids(_element.Geometry).ToList(), b = Solids(element.Geometry).ToList();
            if (a.Count > 0 && b.Count > 0) return a.Any(x => b.Any(y => Overlap(x, y)));
            BoundingBoxXYZ p = _element.get_BoundingBox(null), q = element.get_BoundingBox(null);
            return p != null && q != null && BoundingBoxIntersectsFilter.Meet(p.Min, p.Max, q.Min, q.Max, 1e-6);
        }

        private static IEnumerable<Solid> Solids(IEnumerable<GeometryObject> g) => g == null ? Enumerable.Empty<Solid>() : g.SelectMany(o =>
            o is Solid s ? new[] { s } : o is GeometryInstance gi ? Solids(gi.GetInstanceGeometry()) : Solids(o as GeometryElement));

        // Separating axes: the solids share volume unless some face normal or edge cross product parts them.
        private static bool Overlap(Solid a, Solid b)
        {
            List<XYZ> pa = a.Points(Transform.Identity).ToList(), pb = b.Points(Transform.Identity).ToList();
            List<XYZ> ea = Edges(a), eb = Edges(b);
            var axes = Normals(a).Concat(Normals(b)).Concat(ea.SelectMany(x => eb.Select(x.CrossProduct))).Where(v => v.GetLength() > 1e-9);
            return axes.All(n =>
            {
                double amin = pa.Min(n.DotProduct), amax = pa.Max(n.DotProduct), bmin = pb.Min(n.DotProduct), bmax = pb.Max(n.DotProduct);
                double tol = 1e-6 * n.GetLength();
                return amin < bmax - tol && bmin < amax - tol;
            });
        }

        private static IEnumerable<XYZ> Normals(Solid s) => s.Faces.Cast<PlanarFace>().Select(f => f.FaceNormal);
        private static List<XYZ> Edges(Solid s) => s.Faces.Cast<PlanarFace>().SelectMany(f => f.Vertices.Select((v, i) => f.Vertices[(i + 1) % f.Vertices.Count] - v)).ToList();
    }
}
