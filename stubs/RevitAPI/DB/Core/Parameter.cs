// Stand-in for Revit's API (Autodesk.Revit.DB.Parameter and its definitions): a parameter keeps one
// value (double, int, string or ElementId) and its definition.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None, Integer, Double, String, ElementId }

    public partial class Parameter
    {
        /// <summary>
        /// Revit has no public constructor here; this stub reads StorageType off the value's
        /// runtime type, keeping bool as Integer 1 or 0, float as Double, and null or any unknown
        /// type as String.
        /// </summary>
        private object value;
        private readonly string valueString;

        public Parameter(Element element, Definition definition, object value, bool isReadOnly = false, string valueString = null)
        {
            Element = element;
            Definition = definition;
            IsReadOnly = isReadOnly;
            this.valueString = valueString;
            StorageType = value switch
            {
                double or float => StorageType.Double,
                int or bool => StorageType.Integer,
                ElementId => StorageType.ElementId,
                _ => StorageType.String
            };
            this.value = value is bool b ? (b ? 1 : 0) : value is float f ? (double)f : value;
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; private set; }
        public bool IsReadOnly { get; }
        public bool HasValue => value != null && !(value is string s && s.Length == 0);
        public bool IsShared => Definition is ExternalDefinition;
        /// <summary>
        /// Revit throws InvalidOperationException for a parameter that is not shared; this stub
        /// returns Guid.Empty.
        /// </summary>
        public Guid GUID => (Definition as ExternalDefinition)?.GUID ?? Guid.Empty;
        internal Guid Guid => GUID;
        public ElementId Id => (Definition as InternalDefinition)?.Id ?? ElementId.InvalidElementId;

        public double AsDouble() => value switch { double d => d, int i => i, _ => 0 };
        public int AsInteger() => value switch { int i => i, double d => (int)d, _ => 0 };
        public string AsString() => StorageType == StorageType.String ? value as string : null;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;

        /// <summary>The value as Revit shows it: numbers in the project's units (here as they are), ids as the element's name.</summary>
        public string AsValueString()
        {
            if (valueString != null) return valueString;
            switch (value)
            {
                case double d: return d.ToString("0.##", CultureInfo.InvariantCulture);
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                case ElementId id: return Element?.Document?.GetElement(id)?.Name;
                default: return value as string;
            }
        }

        public bool Set(double v) => Store(v);
        public bool Set(int v) => Store(v);
        public bool Set(string v) => Store(v);
        public bool Set(ElementId v) => Store(v);

        private bool Store(object v)
        {
            if (IsReadOnly) throw new InvalidOperationException("The parameter is read-only.");
            Element?.Document?.CheckModifiable();
            value = v;
            // Revit keeps StorageType fixed by the definition; this stub re-types to each value
            // set, so Set("x") on a Double parameter makes it a String one.
            StorageType = v switch { double => StorageType.Double, int => StorageType.Integer, ElementId => StorageType.ElementId, _ => StorageType.String };
            return true;
        }
    }

    /// <summary>The parameters of an element (Element.Parameters).</summary>
    public partial class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> items;
        internal ParameterSet(IEnumerable<Parameter> parameters) { items = new List<Parameter>(parameters); }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IEnumerator<Parameter> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract partial class Definition
    {
        protected Definition(string name) { Name = name; }
        public string Name { get; }
        public virtual ForgeTypeId GetDataType() => DataType ?? new ForgeTypeId("");
        internal ForgeTypeId DataType { get; set; }
    }

    public partial class InternalDefinition : Definition
    {
        private static int nextId = 900000;

        public InternalDefinition(string name) : base(name) { Id = new ElementId(nextId++); }
        public InternalDefinition(BuiltInParameter parameterId) : base(parameterId.ToString())
        {
            BuiltInParameter = parameterId;
            Id = new ElementId(parameterId);
        }
        public BuiltInParameter BuiltInParameter { get; } = BuiltInParameter.INVALID;
        public ElementId Id { get; internal set; }
    }

    public partial class ExternalDefinition : Definition
    {
        public ExternalDefinition(string name, Guid guid, ForgeTypeId dataType) : base(name)
        {
            GUID = guid;
            DataType = dataType;
        }
        public Guid GUID { get; }
    }
}
