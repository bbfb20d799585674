// Stand-in for Revit's API (Autodesk.Revit.DB.Element): an element of the in-memory model. It keeps
// its parameters by name and by BuiltInParameter; a few built-in parameters are derived from the
// element's type, family and geometry, as Revit derives them.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        internal readonly List<Parameter> parameterList = new List<Parameter>();
        private string name = "";

        /// <summary>Creates the element and adds it to the document, which assigns its id.</summary>
        public Element(Document document)
        {
            Document = document;
            document?.AddElement(this);
        }

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public virtual string Name { get => name; set => name = value ?? ""; }
        private Category category;
        /// <summary>Setting the category gives the element the parameters bound to it.</summary>
        public Category Category
        {
            get => category;
            set { category = value; Document?.ApplyParameterBindings(this); }
        }
        public Document Document { get; }
        public virtual Location Location { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;
        public bool IsValidObject => Document == null || Document.Contains(this);
        /// <summary>The type of this element (GetTypeId); a stand-in member that tests set.</summary>
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public ParameterSet Parameters => new ParameterSet(parameterList);

        public ElementId GetTypeId() => TypeId;
        public virtual ElementId ChangeTypeId(ElementId typeId) { TypeId = typeId; return Id; }
        public virtual bool CanBeHidden(View view) => true;

        /// <summary>The element's type, or null.</summary>
        protected Element TypeElement => Document?.GetElement(TypeId);

        public virtual Parameter get_Parameter(BuiltInParameter parameterId)
        {
            if (parameterId == BuiltInParameter.INVALID) return null;
            var own = parameterList.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);
            if (own != null) return own;
            var derived = DerivedParameter(parameterId);
            if (derived != null) return derived;
            // Type parameters (type mark, manufacturer, comments…) are read through the instance.
            return TypeElement?.parameterList.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);
        }

        public Parameter get_Parameter(System.Guid guid) => parameterList.FirstOrDefault(p => p.Guid == guid);

        public virtual Parameter LookupParameter(string name) =>
            parameterList.FirstOrDefault(p => p.Definition.Name == name);

        public IList<Parameter> GetParameters(string name) =>
            parameterList.Where(p => p.Definition.Name == name).ToList();

        /// <summary>
        /// Built-in parameters that Revit computes from the element (names of its family and
        /// type). Subclasses add their own (a pipe's length and diameter, a view's scale).
        /// </summary>
        protected virtual Parameter DerivedParameter(BuiltInParameter parameterId)
        {
            Element type = this is ElementType ? this : TypeElement;
            string familyName = (type as ElementType)?.FamilyName;
            switch (parameterId)
            {
                case BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM:
                    return type == null ? null : ReadOnly(parameterId, type.Id, familyName + ": " + type.Name);
                case BuiltInParameter.ELEM_FAMILY_PARAM:
                    return type == null ? null : ReadOnly(parameterId, type.Id, familyName);
                case BuiltInParameter.ELEM_TYPE_PARAM:
                case BuiltInParameter.SYMBOL_ID_PARAM:
                    return type == null ? null : ReadOnly(parameterId, type.Id);
                case BuiltInParameter.ALL_MODEL_TYPE_NAME:
                case BuiltInParameter.SYMBOL_NAME_PARAM:
                    return type == null ? null : ReadOnly(parameterId, type.Name);
                case BuiltInParameter.ALL_MODEL_FAMILY_NAME:
                case BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM:
                    return familyName == null ? null : ReadOnly(parameterId, familyName);
                case BuiltInParameter.ELEM_CATEGORY_PARAM:
                    return Category == null ? null : ReadOnly(parameterId, Category.Id, Category.Name);
                default:
                    return null;
            }
        }

        /// <summary>A read-only built-in parameter computed on the fly.</summary>
        protected Parameter ReadOnly(BuiltInParameter parameterId, object value, string valueString = null) =>
            new Parameter(this, new InternalDefinition(parameterId), value, true, valueString);

        // ---- members of the stand-in that tests use to build models ----

        /// <summary>Adds (or replaces) a named parameter with a value: double, int, string or ElementId.</summary>
        public Parameter AddParameter(string name, object value, bool isReadOnly = false)
        {
            parameterList.RemoveAll(p => p.Definition.Name == name);
            var p = new Parameter(this, new InternalDefinition(name), value, isReadOnly);
            parameterList.Add(p);
            return p;
        }

        /// <summary>Adds (or replaces) a built-in parameter with a value.</summary>
        public Parameter AddParameter(BuiltInParameter parameterId, object value, bool isReadOnly = false)
        {
            parameterList.RemoveAll(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);
            var p = new Parameter(this, new InternalDefinition(parameterId), value, isReadOnly);
            parameterList.Add(p);
            return p;
        }

        /// <summary>Adds a parameter with a given definition (shared or project parameters).</summary>
        public Parameter AddParameter(Definition definition, object value, bool isReadOnly = false)
        {
            parameterList.RemoveAll(p => p.Definition.Name == definition.Name);
            var p = new Parameter(this, definition, value, isReadOnly);
            parameterList.Add(p);
            return p;
        }

        public override string ToString() => $"{GetType().Name} {Id} '{Name}'";
    }
}
