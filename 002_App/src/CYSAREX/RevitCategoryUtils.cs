/*
 * Finds the document's category object for a built-in category; null when the document has none,
 * so callers can fall back to the built-in value itself.
 */
using Autodesk.Revit.DB;

namespace CYSAREX
{
    internal static class RevitCategoryUtils
    {
        public static Category GetCategory(Document doc, BuiltInCategory builtInCategory)
        {
            return Category.GetCategory(doc, builtInCategory);
        }
    }
}
