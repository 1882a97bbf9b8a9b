// Stand-in for the Revit API (not Revit itself): FilteredElementCollector and the element filters.
// A collector made with a view id holds the elements drawn in that view (OwnerViewId) and, for a model view
// (not a sheet, schedule, drafting view or legend), every model-category element that is not a type or a view:
// the stand-in has no crop regions or visibility settings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _items;

        public FilteredElementCollector(Document document)
        {
            _items = document.Elements.Values.ToList();
        }

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            if (!(document.GetElement(viewId) is View view)) throw new Exceptions.ArgumentException("viewId is not a view.");
            var t = view.ViewType;
            bool model = !(view is ViewSheet) && t != ViewType.Schedule && t != ViewType.DraftingView && t != ViewType.Legend && !view.IsTemplate;
            _items = document.Elements.Values.Where(e => e.OwnerViewId == viewId
                || model && e.OwnerViewId == ElementId.InvalidElementId && !(e is ElementType) && !(e is View) && e.Category?.CategoryType == CategoryType.Model).ToList();
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            _items = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
        }

        public FilteredElementCollector WherePasses(ElementFilter filter) { _items = _items.Where(filter.PassesFilter); return this; }
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector WhereElementIsElementType() { _items = _items.Where(e => e is ElementType); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { _items = _items.Where(e => !(e is ElementType)); return this; }

        public IList<Element> ToElements() => _items.ToList();
        public int GetElementCount() => _items.Count();
        public IEnumerator<Element> GetEnumerator() => _items.ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public partial class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;
        public ElementClassFilter(Type type) { _type = type; }
        public override bool PassesFilter(Element element) => _type.IsInstanceOfType(element);
    }

    public partial class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId _id;
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category)) { }
        public ElementCategoryFilter(ElementId categoryId) { _id = categoryId; }
        public override bool PassesFilter(Element element) => element.Category?.Id == _id;
    }

    public partial class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<ElementId> _ids;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { _ids = new HashSet<ElementId>(categories.Select(c => new ElementId(c))); }
        public override bool PassesFilter(Element element) => element.Category != null && _ids.Contains(element.Category.Id);
    }

    public partial class ElementParameterFilter : ElementFilter
    {
        private readonly IList<FilterRule> _rules;
        public ElementParameterFilter(FilterRule rule) { _rules = new List<FilterRule> { rule }; }
        public override bool PassesFilter(Element element) => _rules.All(r => r.Passes(element));
    }
}
