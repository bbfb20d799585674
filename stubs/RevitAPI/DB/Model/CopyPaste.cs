// Stand-in for Revit's API (ElementTransformUtils.CopyElements between documents, CopyPasteOptions;
// model groups: Group, GroupType, Creation.Document.NewGroup). Copying goes through the stand-in's
// document format: the elements are written from the source and read into the destination with the
// types, families and levels they need (those the destination has under the same name are used).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class CopyPasteOptions
    {
        public CopyPasteOptions() { }
    }

    public static class ElementTransformUtils
    {
        /// <summary>Copies elements of one document into another (inside a transaction of the destination) and moves the copies by the transform.</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            if (sourceDocument == null || destinationDocument == null) throw new ArgumentNullException(sourceDocument == null ? nameof(sourceDocument) : nameof(destinationDocument));
            if (elementsToCopy == null || elementsToCopy.Count == 0) throw new ArgumentException("The collection of elements to copy is empty.", nameof(elementsToCopy));
            if (sourceDocument == destinationDocument) throw new ArgumentException("The source and destination documents are the same.");
            destinationDocument.CheckModifiable();
            if (elementsToCopy.Any(id => sourceDocument.GetElement(id) == null)) throw new ArgumentException("An element to copy is not in the source document.", nameof(elementsToCopy));
            var copies = ModelDocumentFile.CopyInto(sourceDocument, elementsToCopy, destinationDocument);
            transform ??= Transform.Identity;
            foreach (var element in copies.Select(destinationDocument.GetElement))
            {
                if (element.Location is LocationPoint point)
                    element.Location = new LocationPoint(transform.OfPoint(point.Point), point.Rotation);
                else if (element.Location is LocationCurve curve && curve.Curve != null)
                    element.Location = new LocationCurve(Line.CreateBound(transform.OfPoint(curve.Curve.GetEndPoint(0)), transform.OfPoint(curve.Curve.GetEndPoint(1))));
            }
            return copies;
        }
    }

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
