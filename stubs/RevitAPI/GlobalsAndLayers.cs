// Stand-in for the Revit API (not Revit itself): global parameters, and subcategories such as the layers of a CAD import.
namespace Autodesk.Revit.DB
{
    public partial class GlobalParameter
    {
        public static GlobalParameter Create(Document document, string name, ForgeTypeId spec)
        {
            var g = new GlobalParameter();
            g.B.D["Definition"] = new InternalDefinition(name, SpecTypeId.StorageOf(spec));
            g.B.D["Name"] = name;
            return document.Create(g);
        }
    }

    public partial class Category
    {
        internal Category(Category parent, string name, ElementId id) { BuiltInCategory = BuiltInCategory.INVALID; Id = id; Name = name; CategoryType = parent.CategoryType; }
    }

    public partial class Categories
    {
        public Category NewSubcategory(Category parentCategory, string name)
        {
            _doc.CheckModifiable();
            return new Category(parentCategory, name, new ElementId(_doc.NextId++));
        }
    }
}
