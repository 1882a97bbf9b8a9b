// Stand-in for the Revit API (not Revit itself): an in-memory document of elements by id.
// How to build a model in code: var doc = new Document(); then doc.Add(new Level { Name = "L1", Elevation = 0 }),
// doc.Add(new Wall { Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls), Location = new LocationCurve(line) }) ...
// Add gives the element its id and needs no transaction; once an element is in a document, changing it
// (names, parameter values, view filters, deletes, ...) needs an open Transaction, as in Revit, and a
// rolled-back Transaction or TransactionGroup puts back the element table and every element's state.
// Deleting an element also deletes what depends on it: elements drawn in it (OwnerViewId), instances of a type,
// viewports of a view, the binding of a parameter element; a deleted filter leaves the views that used it.
// Parameters an element carries: the built-in ones of its kind (Parameters.cs), the ones added with
// element.AddParameter(...), and the project parameters bound to its category in doc.ParameterBindings.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    // State of one element (or of the document) kept as values under names, so a transaction can snapshot it.
    internal sealed class Bag
    {
        internal Dictionary<string, object> D = new Dictionary<string, object>();
        internal Func<Document> Doc;
        internal T Get<T>(string key, T def = default(T)) => D.TryGetValue(key, out var v) ? (T)v : def;
        internal void Set(string key, object value)
        {
            Doc()?.CheckModifiable();
            D[key] = value;
        }
    }

    public partial class Document
    {
        internal readonly Dictionary<int, Element> Elements = new Dictionary<int, Element>();
        internal readonly Bag B = new Bag();
        internal int NextId = 1;
        internal int OpenTransactions;

        public Document() : this(new Application()) { }
        public Document(Application application)
        {
            Application = application;
            B.Doc = () => this;
            ParameterBindings = new BindingMap(this);
            Settings = new Settings(this);
        }

        public Application Application { get; }
        public bool IsFamilyDocument => FamilyManager != null;
        public FamilyManager FamilyManager { get; set; }
        public BindingMap ParameterBindings { get; }
        public Settings Settings { get; }
        public View ActiveView { get; set; }
        internal void CheckModifiable()
        {
            if (OpenTransactions == 0) throw new Exceptions.ModificationOutsideTransactionException();
        }

        public T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(NextId++);
            element.Document = this;
            Elements[element.Id.IntegerValue] = element;
            return element;
        }

        internal T Create<T>(T element) where T : Element
        {
            CheckModifiable();
            return Add(element);
        }

        public Element GetElement(ElementId id) => id != null && Elements.TryGetValue(id.IntegerValue, out var e) ? e : null;
        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        public ICollection<ElementId> Delete(ElementId id) => Delete(new List<ElementId> { id });

        public ICollection<ElementId> Delete(ICollection<ElementId> ids)
        {
            CheckModifiable();
            var deleted = new List<ElementId>();
            var todo = new Queue<ElementId>(ids);
            while (todo.Count > 0)
            {
                var e = GetElement(todo.Dequeue());
                if (e == null || deleted.Contains(e.Id)) continue;
                Elements.Remove(e.Id.IntegerValue);
                deleted.Add(e.Id);
                foreach (var o in Elements.Values.Where(o => o.DependsOn(e.Id))) todo.Enqueue(o.Id);
                if (e is ParameterElement pe) ParameterBindings.Drop(pe.GetDefinition());
                foreach (var v in Elements.Values.OfType<View>().Where(v => v.IsFilterApplied(e.Id)).ToList()) v.RemoveFilter(e.Id);
            }
            return deleted;
        }

        // A copy of the whole model state, for rolling back.
        internal object Snapshot() => Tuple.Create(new Dictionary<int, Element>(Elements), Elements.Values.Select(e => e.B).Concat(ExtraBags()).ToDictionary(b => b, b => new Dictionary<string, object>(b.D)), NextId);

        internal void Restore(object snapshot)
        {
            var s = (Tuple<Dictionary<int, Element>, Dictionary<Bag, Dictionary<string, object>>, int>)snapshot;
            Elements.Clear();
            foreach (var kv in s.Item1) Elements[kv.Key] = kv.Value;
            foreach (var kv in s.Item2) kv.Key.D = new Dictionary<string, object>(kv.Value);
            NextId = s.Item3;
        }

        private IEnumerable<Bag> ExtraBags()
        {
            yield return B;
            yield return ParameterBindings.B;
            if (FamilyManager != null) yield return FamilyManager.B;
        }
    }

    public partial class Settings
    {
        internal Settings(Document doc) { Categories = new Categories(doc); }
        public Categories Categories { get; }
    }

    // The categories of a document: one per BuiltInCategory value, made on first use.
    public partial class Categories
    {
        private readonly Document _doc;
        private readonly Dictionary<BuiltInCategory, Category> _all = new Dictionary<BuiltInCategory, Category>();
        internal Categories(Document doc) { _doc = doc; }
        public Category get_Item(BuiltInCategory bic)
        {
            if (bic == BuiltInCategory.INVALID || !Enum.IsDefined(typeof(BuiltInCategory), bic)) return null;
            if (!_all.TryGetValue(bic, out var c)) _all[bic] = c = new Category(bic);
            return c;
        }
    }

    public partial class Category
    {
        private static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
        {
            [BuiltInCategory.OST_CableTray] = "Cable Trays", [BuiltInCategory.OST_CableTrayFitting] = "Cable Tray Fittings",
            [BuiltInCategory.OST_Conduit] = "Conduits", [BuiltInCategory.OST_ConduitFitting] = "Conduit Fittings",
            [BuiltInCategory.OST_CurtainWallPanels] = "Curtain Panels", [BuiltInCategory.OST_DuctAccessory] = "Duct Accessories",
            [BuiltInCategory.OST_DuctCurves] = "Ducts", [BuiltInCategory.OST_DuctFitting] = "Duct Fittings",
            [BuiltInCategory.OST_DuctTerminal] = "Air Terminals", [BuiltInCategory.OST_GenericModel] = "Generic Models",
            [BuiltInCategory.OST_PipeAccessory] = "Pipe Accessories", [BuiltInCategory.OST_PipeCurves] = "Pipes",
            [BuiltInCategory.OST_PipeFitting] = "Pipe Fittings", [BuiltInCategory.OST_Rebar] = "Structural Rebar",
            [BuiltInCategory.OST_SpecialityEquipment] = "Specialty Equipment", [BuiltInCategory.OST_StairsRailing] = "Railings",
            [BuiltInCategory.OST_StructuralFoundation] = "Structural Foundations", [BuiltInCategory.OST_StructuralStiffener] = "Structural Stiffeners",
        };

        internal Category(BuiltInCategory bic)
        {
            BuiltInCategory = bic;
            Id = new ElementId(bic);
            Name = Names.TryGetValue(bic, out var n) ? n : System.Text.RegularExpressions.Regex.Replace(bic.ToString().Substring(4), "(?<=[a-z])(?=[A-Z])", " ");
            CategoryType = bic == BuiltInCategory.OST_TitleBlocks ? CategoryType.Annotation : CategoryType.Model;
        }

        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory { get; }
        public CategoryType CategoryType { get; }
        public bool AllowsBoundParameters => CategoryType == CategoryType.Model;
        public static Category GetCategory(Document doc, BuiltInCategory bic) => doc.Settings.Categories.get_Item(bic);
    }

    public partial class CategorySet : IEnumerable<Category>
    {
        private readonly List<Category> _items = new List<Category>();
        public bool IsEmpty => _items.Count == 0;
        public bool Insert(Category c) { if (c == null || Contains(c)) return false; _items.Add(c); return true; }
        public bool Contains(Category c) => c != null && _items.Any(i => i.Id == c.Id);
        public IEnumerator<Category> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class ElementId : IComparable<ElementId>
    {
        public ElementId(int id) { Value = id; }
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInCategory bic) { Value = (int)bic; }
        public ElementId(BuiltInParameter bip) { Value = (int)bip; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public long Value { get; }
        public int IntegerValue => (int)Value;
        public override bool Equals(object obj) => obj is ElementId o && o.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId other) => Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public partial class ElementSet : IEnumerable<Element>
    {
        private readonly List<Element> _items = new List<Element>();
        public bool Insert(Element e) { if (_items.Contains(e)) return false; _items.Add(e); return true; }
        public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public string SharedParametersFilename { get; set; } = "";
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();

        // Reads the shared parameter file named by SharedParametersFilename (GROUP and PARAM lines); null when there is none.
        public DB.DefinitionFile OpenSharedParameterFile()
        {
            var path = SharedParametersFilename;
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path)) return null;
            return DB.DefinitionFile.Load(path);
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Application
    {
        public DB.InstanceBinding NewInstanceBinding(DB.CategorySet categories) => new DB.InstanceBinding(categories);
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class ApplicationException : System.ApplicationException { public ApplicationException(string message = null) : base(message) { } }
    public partial class ModificationOutsideTransactionException : ApplicationException { public ModificationOutsideTransactionException() : base("Attempt to modify the model outside of transaction.") { } }
    public partial class InvalidOperationException : ApplicationException { public InvalidOperationException(string message = null) : base(message) { } }
    public partial class ArgumentException : ApplicationException { public ArgumentException(string message = null) : base(message) { } }
    public partial class ArgumentsInconsistentException : ArgumentException { public ArgumentsInconsistentException(string message = null) : base(message) { } }
    public partial class OperationCanceledException : ApplicationException { public OperationCanceledException(string message = "The user aborted the pick operation.") : base(message) { } }
}
