// Stand-in for Revit's API (Document.ParameterBindings, bindings, ParameterElement and
// SharedParameterElement): binding a definition to categories gives every element of those
// categories (instances or types) the parameter, empty, and records it as a parameter element.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class Binding
    {
        /// <summary>
        /// IsValidObject is fixed at true in this stub, and BindingMap.IsValidObject below is too,
        /// unlike Revit, where it turns false once the object is no longer valid.
        /// </summary>
        public bool IsValidObject => true;
    }

    public abstract partial class ElementBinding : Binding
    {
        protected ElementBinding() : this(new CategorySet()) { }
        protected ElementBinding(CategorySet categories) { Categories = categories ?? throw new ArgumentNullException(nameof(categories)); }
        public CategorySet Categories { get; set; }
        internal bool Covers(Category category) => category != null && Categories != null && Categories.Contains(category);
    }

    public partial class InstanceBinding : ElementBinding
    {
        public InstanceBinding() { }
        public InstanceBinding(CategorySet categorySet) : base(categorySet) { }
    }

    public partial class TypeBinding : ElementBinding
    {
        public TypeBinding() { }
        public TypeBinding(CategorySet categorySet) : base(categorySet) { }
    }

    /// <summary>A project parameter; its definition's Id is the element's id.</summary>
    public partial class ParameterElement : Element
    {
        private readonly InternalDefinition definition;

        internal ParameterElement(Document document, string name, ForgeTypeId dataType) : base(document)
        {
            definition = new InternalDefinition(name) { DataType = dataType, Id = Id };
            Name = name;
        }

        public InternalDefinition GetDefinition() => definition;
    }

    public partial class SharedParameterElement : ParameterElement
    {
        internal SharedParameterElement(Document document, string name, ForgeTypeId dataType, Guid guid) : base(document, name, dataType) { GuidValue = guid; }

        public Guid GuidValue { get; }

        public static SharedParameterElement Create(Document document, ExternalDefinition sharedParameterDefinition)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (sharedParameterDefinition == null) throw new ArgumentNullException(nameof(sharedParameterDefinition));
            if (Lookup(document, sharedParameterDefinition.GUID) != null)
                throw new ArgumentException("A shared parameter with this GUID is already in the document.", nameof(sharedParameterDefinition));
            return new SharedParameterElement(document, sharedParameterDefinition.Name, sharedParameterDefinition.GetDataType(), sharedParameterDefinition.GUID);
        }

        public static SharedParameterElement Lookup(Document document, Guid guidValue) =>
            document.Elements.OfType<SharedParameterElement>().FirstOrDefault(p => p.GuidValue == guidValue);
    }

    /// <summary>The document's bindings, in insertion order (Document.ParameterBindings).</summary>
    public partial class BindingMap : IEnumerable
    {
        internal sealed class Entry
        {
            internal InternalDefinition Key;
            internal Binding Binding;
        }

        private readonly Document document;
        internal readonly List<Entry> Entries = new List<Entry>();
        internal BindingMap(Document document) { this.document = document; }

        public int Size => Entries.Count;
        public bool IsEmpty => Entries.Count == 0;
        public bool IsValidObject => true;

        private Entry Find(Definition definition) => definition == null ? null : Entries.FirstOrDefault(e =>
            ReferenceEquals(e.Key, definition) || e.Key.Name == definition.Name ||
            (definition is InternalDefinition i && i.Id == e.Key.Id) ||
            (definition is ExternalDefinition x && document.GetElement(e.Key.Id) is SharedParameterElement s && s.GuidValue == x.GUID));

        public bool Contains(Definition key) => Find(key) != null;

        public Binding get_Item(Definition key) => Find(key)?.Binding;

        public bool Insert(Definition key, Binding item) => Insert(key, item, GroupTypeId.Data);
        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup) => Insert(key, item, ParameterGroups.ToGroupTypeId(parameterGroup));

        /// <summary>False when the definition is bound already; a shared definition gets its SharedParameterElement.</summary>
        public bool Insert(Definition key, Binding item, ForgeTypeId groupTypeId)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (item == null) throw new ArgumentNullException(nameof(item));
            document.CheckModifiable();
            if (Find(key) != null) return false;
            InternalDefinition definition;
            if (key is ExternalDefinition external)
                definition = (SharedParameterElement.Lookup(document, external.GUID) ?? SharedParameterElement.Create(document, external)).GetDefinition();
            else if (key is InternalDefinition own && document.GetElement(own.Id) is ParameterElement element)
                definition = element.GetDefinition();
            else if (key is InternalDefinition builtIn && builtIn.BuiltInParameter != BuiltInParameter.INVALID)
                throw new ArgumentException("A built-in parameter cannot be bound.", nameof(key));
            else
                definition = new ParameterElement(document, key.Name, key.GetDataType()).GetDefinition();
            definition.ModelGroup = groupTypeId;
            Entries.Add(new Entry { Key = definition, Binding = item });
            document.ApplyParameterBindings();
            return true;
        }

        public bool ReInsert(Definition key, Binding item) => ReInsert(key, item, null);
        public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup) => ReInsert(key, item, ParameterGroups.ToGroupTypeId(parameterGroup));

        public bool ReInsert(Definition key, Binding item, ForgeTypeId groupTypeId)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            var entry = Find(key);
            if (entry == null) return Insert(key, item, groupTypeId ?? GroupTypeId.Data);
            document.CheckModifiable();
            entry.Binding = item;
            if (groupTypeId != null) entry.Key.ModelGroup = groupTypeId;
            RemoveParametersNoLongerBound(entry.Key);
            document.ApplyParameterBindings();
            return true;
        }

        /// <summary>Unbinds the definition; the elements lose the parameter.</summary>
        public bool Remove(Definition key)
        {
            var entry = Find(key);
            if (entry == null) return false;
            document.CheckModifiable();
            Entries.Remove(entry);
            RemoveParametersNoLongerBound(entry.Key);
            return true;
        }

        public void Clear()
        {
            foreach (var entry in Entries.ToList()) Remove(entry.Key);
        }

        private void RemoveParametersNoLongerBound(InternalDefinition key)
        {
            var binding = Entries.FirstOrDefault(e => e.Key == key)?.Binding;
            foreach (var element in document.Elements)
                if (binding == null || !Document.BindingApplies(binding, element))
                    element.parameterList.RemoveAll(p => p.Definition == key);
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(Entries.ToList());
        public DefinitionBindingMapIterator ReverseIterator() { var list = Entries.ToList(); list.Reverse(); return new DefinitionBindingMapIterator(list); }
        public IEnumerator GetEnumerator() => Entries.Select(e => e.Binding).ToList().GetEnumerator();
    }

    public partial class DefinitionBindingMapIterator : IEnumerator
    {
        private readonly List<BindingMap.Entry> entries;
        private int index = -1;
        internal DefinitionBindingMapIterator(List<BindingMap.Entry> entries) { this.entries = entries; }
        public bool MoveNext() => ++index < entries.Count;
        public void Reset() { index = -1; }
        public bool IsDone() => index >= entries.Count;
        private BindingMap.Entry At => index >= 0 && index < entries.Count ? entries[index] : throw new InvalidOperationException("The iterator is not on an item.");
        public Definition Key => At.Key;
        public object Current => At.Binding;
    }

    /// <summary>BuiltInParameterGroup and the group ids of Revit 2022.</summary>
    internal static class ParameterGroups
    {
        /// <summary>
        /// Only PG_DATA, PG_TEXT and PG_IDENTITY_DATA have group ids in this stub. Any other group
        /// gives GroupTypeId.Invalid, and ToBuiltIn gives INVALID back. Revit instead maps the
        /// other built-in groups, such as PG_GEOMETRY, to group ids of their own.
        /// </summary>
        internal static ForgeTypeId ToGroupTypeId(BuiltInParameterGroup group) => group switch
        {
            BuiltInParameterGroup.PG_DATA => GroupTypeId.Data,
            BuiltInParameterGroup.PG_TEXT => GroupTypeId.Text,
            BuiltInParameterGroup.PG_IDENTITY_DATA => GroupTypeId.IdentityData,
            _ => GroupTypeId.Invalid,
        };

        internal static BuiltInParameterGroup ToBuiltIn(ForgeTypeId group) =>
            group == GroupTypeId.Data ? BuiltInParameterGroup.PG_DATA : group == GroupTypeId.Text ? BuiltInParameterGroup.PG_TEXT
            : group == GroupTypeId.IdentityData ? BuiltInParameterGroup.PG_IDENTITY_DATA : BuiltInParameterGroup.INVALID;
    }

    public partial class Definition
    {
        internal ForgeTypeId ModelGroup { get; set; }
        public BuiltInParameterGroup ParameterGroup => ParameterGroups.ToBuiltIn(GetGroupTypeId());
        public ForgeTypeId GetGroupTypeId() => ModelGroup ?? GroupTypeId.Invalid;
    }

    public partial class Parameter
    {
        /// <summary>A parameter with no value yet, kept the way its spec stores values.</summary>
        internal static Parameter ModelEmpty(Element element, Definition definition, StorageType? storage = null)
        {
            var p = new Parameter(element, definition, null);
            p.StorageType = storage ?? SpecNames.StorageOf(definition.GetDataType());
            return p;
        }

        /// <summary>The stored value (null when empty).</summary>
        internal object ModelValue => value;

        /// <summary>Writes the value without the transaction or read-only checks.</summary>
        internal void ModelAssign(object v)
        {
            if (v == null) { value = null; return; }
            value = v is bool b ? (b ? 1 : 0) : v;
            StorageType = value switch { double => StorageType.Double, int => StorageType.Integer, ElementId => StorageType.ElementId, _ => StorageType.String };
        }
    }

    public partial class Document
    {
        private BindingMap modelBindings;

        public BindingMap ParameterBindings => modelBindings ??= new BindingMap(this);

        internal static bool BindingApplies(Binding binding, Element element) =>
            binding is InstanceBinding ib ? !(element is ElementType) && ib.Covers(element.Category)
            : binding is TypeBinding tb && element is ElementType && tb.Covers(element.Category);

        /// <summary>
        /// Gives the bound parameters to every element (after a binding changes or a document is read).
        /// </summary>
        public void ApplyParameterBindings()
        {
            foreach (var element in elements)
                ApplyParameterBindings(element);
        }

        /// <summary>
        /// Gives an element the parameters bound to its category, as Revit does when it is made.
        /// </summary>
        internal void ApplyParameterBindings(Element element)
        {
            if (modelBindings == null) return;
            foreach (var entry in modelBindings.Entries)
                if (BindingApplies(entry.Binding, element) && !element.parameterList.Any(p => p.Definition == entry.Key || p.Definition.Name == entry.Key.Name))
                    element.parameterList.Add(Parameter.ModelEmpty(element, entry.Key));
        }
    }
}
