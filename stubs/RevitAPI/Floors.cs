// Stand-in for the Revit API (not Revit itself): floors made from a sketch profile (outer loop and holes),
// floor types, and the level an element stands on.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        public ElementId LevelId => B.Get("LevelId", ElementId.InvalidElementId);
    }

    public partial class FloorType : HostObjAttributes { }

    public partial class Floor
    {
        public FloorType FloorType => Document?.GetElement(GetTypeId()) as FloorType;
        public ElementId SketchId => B.Get("SketchId", ElementId.InvalidElementId);

        // The first loop is the boundary, the others are openings; every loop must be closed.
        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId)
        {
            if (!(document.GetElement(floorTypeId) is FloorType)) throw new Exceptions.ArgumentException("floorTypeId is not a floor type.");
            if (!(document.GetElement(levelId) is Level)) throw new Exceptions.ArgumentException("levelId is not a level.");
            if (profile.Count == 0 || profile.Any(l => !l.Any() || !l.Last().GetEndPoint(1).IsAlmostEqualTo(l.First().GetEndPoint(0), 1e-6)))
                throw new Exceptions.ArgumentException("The profile is not made of closed loops.");
            var floor = document.Create(new Floor { Category = Category.GetCategory(document, BuiltInCategory.OST_Floors) });
            floor.ChangeTypeId(floorTypeId);
            floor.B.Set("LevelId", levelId);
            var sketch = document.Create(new Sketch { Owner = floor.Id });
            sketch.B.Set("Profile", new CurveArrArray(profile.Select(l => new CurveArray(l))));
            floor.B.Set("SketchId", sketch.Id);
            return floor;
        }
    }

    // The sketch of a sketch-based element; it goes when its element is deleted.
    public partial class Sketch : Element
    {
        internal ElementId Owner;
        public CurveArrArray Profile => B.Get<CurveArrArray>("Profile");
        internal override bool DependsOn(ElementId id) => base.DependsOn(id) || Owner == id;
    }

    public partial class CurveArray : IEnumerable<Curve>
    {
        private readonly List<Curve> _items;
        internal CurveArray(IEnumerable<Curve> curves) { _items = curves.ToList(); }
        public IEnumerator<Curve> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class CurveArrArray : IEnumerable<CurveArray>
    {
        private readonly List<CurveArray> _items;
        internal CurveArrArray(IEnumerable<CurveArray> arrays) { _items = arrays.ToList(); }
        public IEnumerator<CurveArray> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
