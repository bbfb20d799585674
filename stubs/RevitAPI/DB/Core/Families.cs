// Stand-in for Revit's API (ElementType, Family, FamilySymbol, FamilyInstance): types belong to a
// family, instances point at their type through GetTypeId().
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ElementType : Element
    {
        public ElementType(Document document) : base(document) { }
        public virtual string FamilyName { get; set; } = "";
    }

    public partial class Family : Element
    {
        public Family(Document document, string name) : base(document) { Name = name; }
        /// <summary>
        /// This is settable here, while Revit exposes IsEditable as read-only.
        /// </summary>
        public bool IsEditable { get; set; } = true;
        public Category FamilyCategory { get; set; }

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }

    public partial class FamilySymbol : ElementType
    {
        public FamilySymbol(Document document, Family family, string name) : base(document)
        {
            Family = family;
            Name = name;
            Category = family?.FamilyCategory;
        }

        public Family Family { get; }
        public override string FamilyName { get => Family?.Name ?? ""; set { if (Family != null) Family.Name = value; } }
        public bool IsActive { get; private set; }
        /// <summary>
        /// This only sets the flag and needs no open transaction, while Revit refuses to activate a
        /// symbol outside one.
        /// </summary>
        public void Activate() { IsActive = true; }
    }

    public partial class FamilyInstance : Element
    {
        public FamilyInstance(Document document, FamilySymbol symbol) : base(document)
        {
            if (symbol != null)
            {
                TypeId = symbol.Id;
                Category = symbol.Category;
                Name = symbol.Name;
            }
        }

        public FamilySymbol Symbol => Document.GetElement(TypeId) as FamilySymbol;
        public override string Name { get => Symbol?.Name ?? base.Name; set => base.Name = value; }
        public Element Host { get; set; }
        public Element SuperComponent { get; set; }
        public ICollection<ElementId> GetSubComponentIds() =>
            Document.Elements.OfType<FamilyInstance>().Where(f => f.SuperComponent == this).Select(f => f.Id).ToList();
    }
}
