// Stand-in for Revit's API (model groups: Group, GroupType, Creation.Document.NewGroup): a group
// keeps its members' ids; its type holds the name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class GroupType : ElementType
    {
        internal GroupType(Document document, string name) : base(document)
        {
            Name = name;
            if (document != null) Category = Category.GetCategory(document, BuiltInCategory.OST_IOSModelGroups);
        }
    }

    public partial class Group : Element
    {
        private readonly List<ElementId> members = new List<ElementId>();

        internal Group(Document document, GroupType type, IEnumerable<ElementId> memberIds) : base(document)
        {
            TypeId = type.Id;
            Category = type.Category;
            members.AddRange(memberIds);
        }

        public GroupType GroupType => Document.GetElement(TypeId) as GroupType;
        public IList<ElementId> GetMemberIds() => members.Where(id => Document.GetElement(id) != null).ToList();
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Document
    {
        /// <summary>Groups the elements into a new model group of a new type named "Grupo N".</summary>
        public Autodesk.Revit.DB.Group NewGroup(ICollection<Autodesk.Revit.DB.ElementId> elementIds)
        {
            if (elementIds == null || elementIds.Count == 0) throw new ArgumentException("The collection of elements to group is empty.", nameof(elementIds));
            document.CheckModifiable();
            if (elementIds.Any(id => document.GetElement(id) == null)) throw new ArgumentException("An element to group is not in the document.", nameof(elementIds));
            int n = document.Elements.OfType<Autodesk.Revit.DB.GroupType>().Count() + 1;
            while (document.Elements.OfType<Autodesk.Revit.DB.GroupType>().Any(t => t.Name == "Grupo " + n)) n++;
            return new Autodesk.Revit.DB.Group(document, new Autodesk.Revit.DB.GroupType(document, "Grupo " + n), elementIds);
        }
    }
}
