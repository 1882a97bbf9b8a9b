// Stand-in for the Revit API (not Revit itself): parameters, definitions, shared parameter files, bindings, family parameters, filters by rule.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    // What a parameter is (its value lives in the owner element's state, under the parameter id).
    internal sealed class ParamInfo
    {
        internal Definition Def;
        internal StorageType St;
        internal bool ReadOnly;
        internal ElementId Id;
        internal Guid Guid;
        internal static int NextId = 500000;
    }

    public partial class Element
    {
        private static readonly Dictionary<BuiltInParameter, Tuple<string, StorageType>> Labels = new Dictionary<BuiltInParameter, Tuple<string, StorageType>>
        {
            [BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS] = Tuple.Create("Comments", StorageType.String),
            [BuiltInParameter.ALL_MODEL_MARK] = Tuple.Create("Mark", StorageType.String),
            [BuiltInParameter.WALL_BASE_CONSTRAINT] = Tuple.Create("Base Constraint", StorageType.ElementId),
            [BuiltInParameter.WALL_BASE_OFFSET] = Tuple.Create("Base Offset", StorageType.Double),
            [BuiltInParameter.WALL_HEIGHT_TYPE] = Tuple.Create("Top Constraint", StorageType.ElementId),
            [BuiltInParameter.WALL_TOP_OFFSET] = Tuple.Create("Top Offset", StorageType.Double),
            [BuiltInParameter.WALL_USER_HEIGHT_PARAM] = Tuple.Create("Unconnected Height", StorageType.Double),
            [BuiltInParameter.WALL_KEY_REF_PARAM] = Tuple.Create("Location Line", StorageType.Integer),
            [BuiltInParameter.ROOM_NAME] = Tuple.Create("Name", StorageType.String),
            [BuiltInParameter.ROOM_NUMBER] = Tuple.Create("Number", StorageType.String),
            [BuiltInParameter.FAMILY_BASE_LEVEL_PARAM] = Tuple.Create("Base Level", StorageType.ElementId),
            [BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM] = Tuple.Create("Base Offset", StorageType.Double),
            [BuiltInParameter.FAMILY_TOP_LEVEL_PARAM] = Tuple.Create("Top Level", StorageType.ElementId),
            [BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM] = Tuple.Create("Top Offset", StorageType.Double),
            [BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM] = Tuple.Create("Reference Level", StorageType.ElementId),
        };
        internal static string LabelOf(BuiltInParameter bip) => Labels.TryGetValue(bip, out var l) ? l.Item1 : bip.ToString();

        // The built-in parameters this kind of element carries: model instances have Comments and Mark.
        internal virtual IEnumerable<BuiltInParameter> BuiltIns()
        {
            if (!(this is ElementType) && Category?.CategoryType == CategoryType.Model)
                return new[] { BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, BuiltInParameter.ALL_MODEL_MARK };
            return new BuiltInParameter[0];
        }

        internal IEnumerable<ParamInfo> Infos()
        {
            foreach (var bip in BuiltIns())
                yield return new ParamInfo { Def = new InternalDefinition(Labels[bip].Item1, Labels[bip].Item2) { BuiltInParameter = bip }, St = Labels[bip].Item2, Id = new ElementId(bip) };
            foreach (var p in B.Get("Extra", new List<ParamInfo>())) yield return p;
            if (Document != null) foreach (var p in Document.ParameterBindings.InfosFor(this)) yield return p;
        }

        public ParameterSet Parameters => new ParameterSet(Infos().Select(i => new Parameter(this, i)));
        public Parameter LookupParameter(string name) => Parameters.FirstOrDefault(p => p.Definition.Name == name);
        public Parameter get_Parameter(BuiltInParameter bip) => Parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == bip && bip != BuiltInParameter.INVALID);
        public Parameter get_Parameter(Guid guid) => Parameters.FirstOrDefault(p => p.IsShared && p.GUID == guid);
        public Parameter get_Parameter(Definition definition) => Parameters.FirstOrDefault(p => Definition.Same(p.Definition, definition));

        // Gives the element a parameter of its own (as a loaded family or an add-in would), optionally with a value.
        public Parameter AddParameter(Definition definition, StorageType storageType, object value = null, bool readOnly = false)
        {
            var info = new ParamInfo { Def = definition, St = storageType, ReadOnly = readOnly, Id = new ElementId(ParamInfo.NextId++), Guid = (definition as ExternalDefinition)?.GUID ?? Guid.Empty };
            B.Set("Extra", B.Get("Extra", new List<ParamInfo>()).Concat(new[] { info }).ToList());
            if (value != null) B.Set("P" + info.Id, value is int i && storageType == StorageType.Double ? (double)i : value);
            return new Parameter(this, info);
        }
    }

    public partial class Wall
    {
        internal override IEnumerable<BuiltInParameter> BuiltIns() => base.BuiltIns().Concat(new[] {
            BuiltInParameter.WALL_BASE_CONSTRAINT, BuiltInParameter.WALL_BASE_OFFSET, BuiltInParameter.WALL_HEIGHT_TYPE,
            BuiltInParameter.WALL_TOP_OFFSET, BuiltInParameter.WALL_USER_HEIGHT_PARAM, BuiltInParameter.WALL_KEY_REF_PARAM });
    }

    public partial class FamilyInstance
    {
        internal override IEnumerable<BuiltInParameter> BuiltIns() => base.BuiltIns().Concat(new[] {
            BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, BuiltInParameter.FAMILY_TOP_LEVEL_PARAM,
            BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM });
    }

    public partial class Parameter
    {
        private readonly Element _owner;
        private readonly ParamInfo _info;
        internal Parameter(Element owner, ParamInfo info) { _owner = owner; _info = info; }
        private string Key => "P" + _info.Id;

        public Definition Definition => _info.Def;
        public StorageType StorageType => _info.St;
        public bool IsReadOnly => _info.ReadOnly;
        public ElementId Id => _info.Id;
        public bool IsShared => _info.Guid != Guid.Empty;
        public Guid GUID => IsShared ? _info.Guid : throw new Exceptions.InvalidOperationException("The parameter is not shared.");
        public Element Element => _owner;
        public bool HasValue => _owner.B.D.ContainsKey(Key);
        private object Value => _owner.B.D.TryGetValue(Key, out var v) ? v : null;

        public string AsString() => StorageType == StorageType.String ? (string)Value : null;
        public int AsInteger() => StorageType == StorageType.Integer && Value != null ? (int)Value : 0;
        public double AsDouble() => StorageType == StorageType.Double && Value != null ? (double)Value : 0;
        public ElementId AsElementId() => StorageType == StorageType.ElementId && Value != null ? (ElementId)Value : ElementId.InvalidElementId;

        public string AsValueString()
        {
            switch (StorageType)
            {
                // Doubles are shown as the raw stored number with up to three decimals and no unit
                // symbol, unlike Revit, which formats the value with the document's display units.
                case StorageType.Double: return HasValue ? AsDouble().ToString("0.###", CultureInfo.InvariantCulture) : null;
                case StorageType.Integer: return HasValue ? AsInteger().ToString(CultureInfo.InvariantCulture) : null;
                case StorageType.ElementId: return HasValue ? _owner.Document?.GetElement(AsElementId())?.Name : null;
                default: return AsString();
            }
        }

        public bool Set(string value) => Store(StorageType.String, value);
        public bool Set(int value) => Store(StorageType.Integer, value);
        public bool Set(double value) => Store(StorageType.Double, value);
        public bool Set(ElementId value) => Store(StorageType.ElementId, value);

        private bool Store(StorageType type, object value)
        {
            if (IsReadOnly) throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            if (type != StorageType) return false;
            _owner.B.Set(Key, value);
            return true;
        }
    }

    public partial class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _items;
        internal ParameterSet(IEnumerable<Parameter> items) { _items = items.ToList(); }
        public IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class Definition
    {
        protected Definition(string name, StorageType storageType) { Name = name; StorageType = storageType; }
        public string Name { get; }
        internal StorageType StorageType;
        public BuiltInParameterGroup ParameterGroup { get; set; } = BuiltInParameterGroup.INVALID;
        public ForgeTypeId GetDataType() => SpecTypeId.Of(StorageType);
        internal static bool Same(Definition a, Definition b) => a != null && b != null && (ReferenceEquals(a, b) || a.Name == b.Name);
    }

    public partial class InternalDefinition : Definition
    {
        public InternalDefinition(string name, StorageType storageType) : base(name, storageType) { }
        public BuiltInParameter BuiltInParameter { get; internal set; } = BuiltInParameter.INVALID;
        public ElementId Id { get; internal set; }
    }

    public partial class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, StorageType storageType, Guid guid) : base(name, storageType) { GUID = guid; }
        public Guid GUID { get; }
    }

    public partial class ForgeTypeId
    {
        public ForgeTypeId(string typeId = "") { TypeId = typeId; }
        public string TypeId { get; }
        public override bool Equals(object obj) => obj is ForgeTypeId f && f.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
    }

    public static partial class SpecTypeId
    {
        public static ForgeTypeId Number { get; } = new ForgeTypeId("autodesk.spec:spec.float64-2.0.0");
        public static partial class Int { public static ForgeTypeId Integer { get; } = new ForgeTypeId("autodesk.spec:spec.int64-2.0.0"); }
        public static partial class String { public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:spec.string-2.0.0"); }

        internal static ForgeTypeId Of(StorageType st) => st == StorageType.Integer ? Int.Integer : st == StorageType.Double ? Number : st == StorageType.String ? String.Text : new ForgeTypeId();
        internal static StorageType StorageOf(ForgeTypeId spec) => spec == null ? StorageType.String : spec.Equals(Int.Integer) ? StorageType.Integer : spec.Equals(Number) ? StorageType.Double : StorageType.String;
        internal static string Label(ForgeTypeId spec) => spec.Equals(Int.Integer) ? "Integer" : spec.Equals(Number) ? "Number" : spec.Equals(String.Text) ? "Text" : "";
    }

    public static partial class LabelUtils
    {
        /// <summary>
        /// A built-in parameter missing from the Labels table falls back to its enum member name in
        /// this stub, where Revit gives its own user-visible label.
        /// </summary>
        public static string GetLabelFor(BuiltInParameter bip) => Element.LabelOf(bip);
        /// <summary>
        /// Only PG_DATA has a label in this stub, and any other group throws, unlike Revit, which
        /// has labels for the other parameter groups too (for example Constraints).
        /// </summary>
        public static string GetLabelFor(BuiltInParameterGroup group) => group == BuiltInParameterGroup.PG_DATA ? "Data" : throw new Exceptions.InvalidOperationException("No label for this group.");
        public static string GetLabelForSpec(ForgeTypeId spec) => SpecTypeId.Label(spec);
    }

    // A shared parameter file: GROUP and PARAM lines, tab separated; new groups and definitions are written back.
    public partial class DefinitionFile
    {
        private readonly string Filename;
        internal DefinitionFile(string path) { Filename = path; Groups = new DefinitionGroups(this); }
        public DefinitionGroups Groups { get; }

        /// <summary>
        /// Lines that are malformed or that name an unknown group are skipped. Any data type other
        /// than INTEGER or TEXT is read as Double, so YESNO becomes Double here, where Revit stores
        /// it as an integer, and MATERIAL becomes Double, where Revit stores it as an ElementId.
        /// </summary>
        internal static DefinitionFile Load(string path)
        {
            var file = new DefinitionFile(path);
            var groupIds = new Dictionary<string, DefinitionGroup>();
            foreach (var f in File.ReadAllLines(path).Select(l => l.Split('\t')))
            {
                if (f[0] == "GROUP" && f.Length >= 3) groupIds[f[1]] = file.Groups.Add(f[2]);
                else if (f[0] == "PARAM" && f.Length >= 6 && groupIds.TryGetValue(f[5], out var g) && Guid.TryParse(f[1], out var guid))
                    g.Definitions.Add(new ExternalDefinition(f[2], f[3] == "INTEGER" ? StorageType.Integer : f[3] == "TEXT" ? StorageType.String : StorageType.Double, guid));
            }
            return file;
        }

        /// <summary>
        /// Group IDs are renumbered from 1 in list order. The DATATYPE column can only be INTEGER,
        /// TEXT or NUMBER, so a definition loaded from a LENGTH line is written back as NUMBER,
        /// whereas Revit keeps the definition's own data type.
        /// </summary>
        internal void Save()
        {
            var lines = new List<string> { "# This is a Revit shared parameter file.", "*META\tVERSION\tMINVERSION", "META\t2\t1", "*GROUP\tID\tNAME" };
            var groups = Groups.ToList();
            lines.AddRange(groups.Select((g, i) => "GROUP\t" + (i + 1) + "\t" + g.Name));
            lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOEDIT");
            for (int i = 0; i < groups.Count; i++)
                foreach (ExternalDefinition d in groups[i].Definitions)
                    lines.Add("PARAM\t" + d.GUID + "\t" + d.Name + "\t" + (d.StorageType == StorageType.Integer ? "INTEGER" : d.StorageType == StorageType.String ? "TEXT" : "NUMBER") + "\t\t" + (i + 1) + "\t1\t\t1\t0");
            File.WriteAllLines(Filename, lines);
        }
    }

    public partial class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile _file;
        private readonly List<DefinitionGroup> _items = new List<DefinitionGroup>();
        internal DefinitionGroups(DefinitionFile file) { _file = file; }
        public DefinitionGroup this[string name] => _items.FirstOrDefault(g => g.Name == name);
        internal DefinitionGroup Add(string name) { var g = new DefinitionGroup(name, _file); _items.Add(g); return g; }
        public DefinitionGroup Create(string name)
        {
            if (this[name] != null) throw new Exceptions.ArgumentException("The group already exists.");
            var g = Add(name);
            _file.Save();
            return g;
        }
        public IEnumerator<DefinitionGroup> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DefinitionGroup
    {
        internal DefinitionGroup(string name, DefinitionFile file) { Name = name; Definitions = new Definitions(this, file); }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public partial class Definitions : IEnumerable<Definition>
    {
        private readonly DefinitionGroup _group;
        private readonly DefinitionFile _file;
        private readonly List<Definition> _items = new List<Definition>();
        internal Definitions(DefinitionGroup group, DefinitionFile file) { _group = group; _file = file; }
        public Definition this[string name] => _items.FirstOrDefault(d => d.Name == name);
        internal void Add(Definition d) => _items.Add(d);
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (this[options.Name] != null) throw new Exceptions.ArgumentException("The definition already exists.");
            // StorageOf knows only the integer, number and text specs. Any other spec, such as a
            // length, gives String storage here, unlike Revit, where a length definition holds a
            // double.
            var d = new ExternalDefinition(options.Name, SpecTypeId.StorageOf(options.Type), options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID);
            _items.Add(d);
            _file.Save();
            return d;
        }
        public IEnumerator<Definition> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        public string Name { get; set; }
        public ForgeTypeId Type { get; set; }
        public Guid GUID { get; set; }
    }

    public abstract partial class Binding { }

    public abstract partial class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }

    public partial class InstanceBinding : ElementBinding { public InstanceBinding(CategorySet categories = null) : base(categories) { } }
    public partial class TypeBinding : ElementBinding { public TypeBinding(CategorySet categories = null) : base(categories) { } }

    // Project parameters: definition -> binding; inserting one makes its ParameterElement, as Revit does.
    public partial class BindingMap
    {
        private readonly Document _doc;
        internal readonly Bag B = new Bag();
        internal BindingMap(Document doc) { _doc = doc; B.Doc = () => doc; }
        private List<Tuple<ParameterElement, ElementBinding>> Entries => B.Get("Entries", new List<Tuple<ParameterElement, ElementBinding>>());
        private Tuple<ParameterElement, ElementBinding> Find(Definition d) => Entries.FirstOrDefault(e => Definition.Same(e.Item1.GetDefinition(), d));

        public bool Contains(Definition key) => Find(key) != null;
        public Binding get_Item(Definition key) => Find(key)?.Item2;

        public bool Insert(Definition key, Binding item) => Insert(key, item, BuiltInParameterGroup.INVALID);
        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            if (key == null || !(item is ElementBinding eb) || Contains(key)) return false;
            if (eb.Categories.IsEmpty || eb.Categories.Any(c => !c.AllowsBoundParameters)) throw new Exceptions.ArgumentException("The binding has no categories that allow bound parameters.");
            var def = new InternalDefinition(key.Name, key.StorageType) { ParameterGroup = parameterGroup };
            ParameterElement pe = key is ExternalDefinition ext
                ? new SharedParameterElement { GuidValue = ext.GUID }
                : new ParameterElement();
            pe.B.D["Definition"] = def;
            pe.B.D["Name"] = key.Name;
            def.Id = _doc.Create(pe).Id;
            B.Set("Entries", Entries.Concat(new[] { Tuple.Create(pe, Copy(eb)) }).ToList());
            return true;
        }

        public bool Remove(Definition key)
        {
            var e = Find(key);
            if (e == null) return false;
            B.Set("Entries", Entries.Where(x => x != e).ToList());
            return true;
        }

        internal void Drop(Definition key) { if (Contains(key)) Remove(key); }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(Entries);

        private static ElementBinding Copy(ElementBinding b)
        {
            var cats = new CategorySet();
            foreach (var c in b.Categories) cats.Insert(c);
            return b is TypeBinding ? (ElementBinding)new TypeBinding(cats) : new InstanceBinding(cats);
        }

        // The bound parameters an element has: instance bindings for instances, type bindings for types, by category.
        internal IEnumerable<ParamInfo> InfosFor(Element e)
        {
            if (e.Category == null) yield break;
            foreach (var entry in Entries)
                if (entry.Item2 is TypeBinding == e is ElementType && entry.Item2.Categories.Contains(e.Category))
                    yield return new ParamInfo { Def = entry.Item1.GetDefinition(), St = entry.Item1.GetDefinition().StorageType, Id = entry.Item1.Id, Guid = (entry.Item1 as SharedParameterElement)?.GuidValue ?? Guid.Empty };
        }
    }

    public partial class DefinitionBindingMapIterator
    {
        private readonly List<Tuple<ParameterElement, ElementBinding>> _items;
        private int _index = -1;
        internal DefinitionBindingMapIterator(List<Tuple<ParameterElement, ElementBinding>> items) { _items = items; }
        public bool MoveNext() => ++_index < _items.Count;
        public Definition Key => _items[_index].Item1.GetDefinition();
        public object Current => _items[_index].Item2;
    }

    public partial class ParameterElement : Element
    {
        public InternalDefinition GetDefinition() => B.Get<InternalDefinition>("Definition");
    }

    public partial class SharedParameterElement : ParameterElement
    {
        public Guid GuidValue { get => B.Get<Guid>("Guid"); set => B.Set("Guid", value); }
    }

    public partial class GlobalParameter : ParameterElement { }

    public partial class FamilyManager
    {
        internal readonly Bag B = new Bag();
        private readonly Document _doc;
        /// <summary>
        /// Revit has no public FamilyManager constructor: the manager comes from the family
        /// document's FamilyManager property. This stub builds one and attaches it to the document.
        /// </summary>
        public FamilyManager(Document familyDocument) { _doc = familyDocument; B.Doc = () => familyDocument; familyDocument.FamilyManager = this; }
        public FamilyParameterSet Parameters => new FamilyParameterSet(B.Get("Params", new List<FamilyParameter>()));

        // Adds a family parameter made from a definition (an InternalDefinition for a family one, an ExternalDefinition for a shared one).
        public FamilyParameter AddParameter(Definition definition, bool isInstance)
        {
            // No open transaction is required here, unlike Revit, where adding a family parameter
            // outside a transaction throws.
            if (Parameters.Any(p => p.Definition.Name == definition.Name)) throw new Exceptions.ArgumentException("A parameter with this name already exists.");
            var p = new FamilyParameter(definition, isInstance, new ElementId(ParamInfo.NextId++));
            B.Set("Params", B.Get("Params", new List<FamilyParameter>()).Concat(new[] { p }).ToList());
            return p;
        }

        /// <summary>
        /// No open transaction is required here either, unlike Revit, where removing a family
        /// parameter needs one.
        /// </summary>
        public void RemoveParameter(FamilyParameter familyParameter)
        {
            if (familyParameter.Id.IntegerValue < 0) throw new Exceptions.ArgumentException("Built-in parameters cannot be removed.");
            if (!Parameters.Contains(familyParameter)) throw new Exceptions.ArgumentException("The parameter is not in this family.");
            B.Set("Params", B.Get("Params", new List<FamilyParameter>()).Where(p => p != familyParameter).ToList());
        }
    }

    public partial class FamilyParameter
    {
        internal FamilyParameter(Definition definition, bool isInstance, ElementId id) { Definition = definition; IsInstance = isInstance; Id = id; }
        public Definition Definition { get; }
        public bool IsInstance { get; }
        public ElementId Id { get; }
        public bool IsShared => Definition is ExternalDefinition;
        public Guid GUID => (Definition as ExternalDefinition)?.GUID ?? throw new Exceptions.InvalidOperationException("The parameter is not shared.");
        public StorageType StorageType => Definition.StorageType;
    }

    public partial class FamilyParameterSet : IEnumerable<FamilyParameter>
    {
        private readonly List<FamilyParameter> _items;
        internal FamilyParameterSet(List<FamilyParameter> items) { _items = items.ToList(); }
        public IEnumerator<FamilyParameter> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class FilterElement : Element { }

    public partial class ParameterFilterElement : FilterElement
    {
        internal override bool NameClash(Element other) => other is FilterElement;

        public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories)
        {
            if (doc.Elements.Values.OfType<FilterElement>().Any(e => e.Name == name)) throw new Exceptions.ArgumentException("Name \"" + name + "\" is already in use.");
            var f = new ParameterFilterElement();
            f.B.D["Categories"] = categories.ToList();
            f.B.D["Name"] = name;
            return doc.Create(f);
        }

        public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories, ElementFilter elementFilter)
        {
            var f = Create(doc, name, categories);
            f.SetElementFilter(elementFilter);
            return f;
        }

        public ICollection<ElementId> GetCategories() => B.Get("Categories", new List<ElementId>()).ToList();
        public ElementFilter GetElementFilter() => B.Get<ElementFilter>("Filter");
        public bool SetElementFilter(ElementFilter filter) { B.Set("Filter", filter); return true; }
    }

    public abstract partial class FilterRule
    {
        internal abstract bool Passes(Element e);
    }

    public partial class FilterStringRule : FilterRule
    {
        private readonly ElementId _paramId;
        private readonly string _value;
        private readonly bool _caseSensitive;
        internal FilterStringRule(ElementId paramId, string value, bool caseSensitive) { _paramId = paramId; _value = value; _caseSensitive = caseSensitive; }
        internal override bool Passes(Element e)
        {
            var p = e.Parameters.FirstOrDefault(x => x.Id == _paramId);
            return p != null && string.Equals(p.AsString(), _value, _caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }
    }

    public static partial class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameter, string value, bool caseSensitive) => new FilterStringRule(parameter, value, caseSensitive);
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room
    {
        internal override IEnumerable<BuiltInParameter> BuiltIns() => base.BuiltIns().Concat(new[] { BuiltInParameter.ROOM_NAME, BuiltInParameter.ROOM_NUMBER });
    }
}
