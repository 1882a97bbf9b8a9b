/*
 * Compares element ids through RevitIdUtils.SameId and hashes them through RevitIdUtils.Value, so
 * Distinct can drop repeated tagged ids. Two nulls are equal and a null id hashes to 0.
 */
using System.Collections.Generic;

namespace App.Translation
{
    internal class ElementIdComparer : IEqualityComparer<Autodesk.Revit.DB.ElementId>
    {
        public bool Equals(Autodesk.Revit.DB.ElementId x, Autodesk.Revit.DB.ElementId y)
        {
            if (x == null || y == null)
                return x == y;
            return CYSAREX.RevitIdUtils.SameId(x, y);
        }

        public int GetHashCode(Autodesk.Revit.DB.ElementId obj)
        {
            return obj == null ? 0 : CYSAREX.RevitIdUtils.Value(obj).GetHashCode();
        }
    }
}
