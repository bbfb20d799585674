// Stand-in for Revit's API (Autodesk.Revit.DB.Document): an in-memory model that holds its
// elements in creation order and gives each a new id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Document : IDisposable
    {
        private readonly List<Element> elements = new List<Element>();
        private readonly Dictionary<int, Element> byId = new Dictionary<int, Element>();
        private readonly Dictionary<BuiltInCategory, Category> categories = new Dictionary<BuiltInCategory, Category>();
        private int nextId = 1000;
        internal int OpenTransactions;

        public Document(string pathName = "", Autodesk.Revit.ApplicationServices.Application application = null)
        {
            PathName = pathName ?? "";
            Application = application;
        }

        public string PathName { get; set; }
        public string Title
        {
            get => string.IsNullOrEmpty(title) ? (string.IsNullOrEmpty(PathName) ? "Project1" : Path.GetFileNameWithoutExtension(PathName)) : title;
            set => title = value;
        }
        private string title;
        public bool IsFamilyDocument { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsModifiable => OpenTransactions > 0;
        public bool IsValidObject { get; private set; } = true;
        public View ActiveView { get; set; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; set; }

        /// <summary>Every element of the model, in creation order (a stand-in member).</summary>
        public IReadOnlyList<Element> Elements => elements;

        internal void AddElement(Element element)
        {
            element.Id = new ElementId(nextId++);
            elements.Add(element);
            byId[element.Id.IntegerValue] = element;
        }

        internal bool Contains(Element element) => element.Id != null && byId.TryGetValue(element.Id.IntegerValue, out var e) && ReferenceEquals(e, element);

        public Element GetElement(ElementId id) =>
            id != null && byId.TryGetValue(id.IntegerValue, out var e) ? e : null;

        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        /// <summary>
        /// Only the given element is removed and reported. Revit also deletes the elements that
        /// depend on it and returns their ids too.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            CheckModifiable();
            var deleted = new List<ElementId>();
            var element = GetElement(id);
            if (element == null) return deleted;
            element.OnDeleting();
            elements.Remove(element);
            byId.Remove(id.IntegerValue);
            deleted.Add(id);
            return deleted;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> ids) => ids.ToList().SelectMany(Delete).ToList();

        /// <summary>
        /// This does nothing here, while Revit recomputes the model's derived data and geometry.
        /// </summary>
        public void Regenerate() { }

        internal Category GetCategory(BuiltInCategory builtInCategory)
        {
            if (!categories.TryGetValue(builtInCategory, out var category))
            {
                string name = builtInCategory.ToString();
                category = new Category(builtInCategory, name.StartsWith("OST_") ? name.Substring(4) : name);
                categories[builtInCategory] = category;
            }
            return category;
        }

        /// <summary>Revit refuses changes to a document outside a transaction.</summary>
        internal void CheckModifiable()
        {
            // This throws System.InvalidOperationException, where Revit throws its own
            // ModificationOutsideTransactionException, so catch clauses written for Revit's type
            // do not see it here.
            if (OpenTransactions == 0)
                throw new InvalidOperationException("Attempt to modify the model outside of transaction.");
        }

        public void Dispose() { IsValidObject = false; }
    }

    public partial class Element
    {
        /// <summary>Called before the element leaves the document (connectors unlink themselves).</summary>
        internal virtual void OnDeleting() { }
    }
}
