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

        public FilteredElementCollector WherePasses(ElementFilter filter) { _items = _items.Where(filter.PassesElement); return this; }
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => WherePasses(new ElementCategoryFilter(categoryId));
        public FilteredElementCollector WhereElementIsElementType() { _items = _items.Where(e => e is ElementType); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { _items = _items.Where(e => !(e is ElementType)); return this; }
        public FilteredElementCollector Excluding(ICollection<ElementId> ids) => WherePasses(new ExclusionFilter(ids));

        public IList<Element> ToElements() => _items.ToList();
        public ICollection<ElementId> ToElementIds() => _items.Select(e => e.Id).ToList();
        public Element FirstElement() => _items.FirstOrDefault();
        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => _items.Count();
        public IEnumerator<Element> GetEnumerator() => _items.ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
        internal bool PassesElement(Element element) => PassesFilter(element);
        public bool PassesFilter(Document document, ElementId id) => document.GetElement(id) is Element e && PassesFilter(e);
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
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) { _ids = new HashSet<ElementId>(categoryIds); }
        public override bool PassesFilter(Element element) => element.Category != null && _ids.Contains(element.Category.Id);
    }

    public partial class ExclusionFilter : ElementFilter
    {
        private readonly HashSet<ElementId> _ids;
        public ExclusionFilter(ICollection<ElementId> ids) { _ids = new HashSet<ElementId>(ids); }
        public override bool PassesFilter(Element element) => !_ids.Contains(element.Id);
    }

    public partial class LogicalOrFilter : ElementFilter
    {
        private readonly IList<ElementFilter> _filters;
        public LogicalOrFilter(ElementFilter a, ElementFilter b) : this(new List<ElementFilter> { a, b }) { }
        public LogicalOrFilter(IList<ElementFilter> filters) { _filters = filters; }
        public override bool PassesFilter(Element element) => _filters.Any(f => f.PassesFilter(element));
    }

    public partial class ElementParameterFilter : ElementFilter
    {
        private readonly IList<FilterRule> _rules;
        public ElementParameterFilter(FilterRule rule) : this(new List<FilterRule> { rule }) { }
        public ElementParameterFilter(IList<FilterRule> rules) { _rules = rules; }
        public override bool PassesFilter(Element element) => _rules.All(r => r.Passes(element));
    }
}
