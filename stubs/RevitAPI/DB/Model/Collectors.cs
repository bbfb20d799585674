// Stand-in for Revit's API (FilteredElementCollector): narrows the document's elements with the
// filters applied to it; evaluated each time it is enumerated, over the elements at that moment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document document;
        private readonly View view;
        private readonly List<ElementFilter> filters = new List<ElementFilter>();
        private readonly HashSet<ElementId> sourceIds;

        public FilteredElementCollector(Document document)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));
        }

        /// <summary>The elements visible in the view: not types, not views, not hidden in it, and not owned by another view.</summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            view = document.GetElement(viewId) as View ?? throw new ArgumentException("The id is not the id of a view in this document.", nameof(viewId));
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) : this(document)
        {
            sourceIds = new HashSet<ElementId>(elementIds ?? throw new ArgumentNullException(nameof(elementIds)));
        }

        public bool IsValidObject => document.IsValidObject;

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            filters.Add(filter ?? throw new ArgumentNullException(nameof(filter)));
            return this;
        }

        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => WherePasses(new ElementCategoryFilter(categoryId));
        public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter(false));
        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));
        public FilteredElementCollector WhereElementIsViewIndependent() => WherePasses(new ElementOwnerViewFilter(ElementId.InvalidElementId));
        public FilteredElementCollector OwnedByView(ElementId viewId) => WherePasses(new ElementOwnerViewFilter(viewId));
        public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude) => WherePasses(new ExclusionFilter(idsToExclude));

        public FilteredElementCollector UnionWith(FilteredElementCollector other)
        {
            var union = new HashSet<ElementId>(ToElementIds().Concat(other.ToElementIds()));
            filters.Clear();
            filters.Add(new ElementIdSetFilter(union));
            return this;
        }

        public FilteredElementCollector IntersectWith(FilteredElementCollector other) =>
            WherePasses(new ElementIdSetFilter(other.ToElementIds()));

        public IList<Element> ToElements() => Elements().ToList();
        public ICollection<ElementId> ToElementIds() => Elements().Select(e => e.Id).ToList();
        public Element FirstElement() => Elements().FirstOrDefault();
        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => Elements().Count();

        public IEnumerator<Element> GetEnumerator() => Elements().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public FilteredElementIterator GetElementIterator() => new FilteredElementIterator(Elements().ToList());
        /// <summary>
        /// Dispose does nothing in this stub, and neither does FilteredElementIterator.Dispose,
        /// while in Revit they release the collector's and iterator's native resources.
        /// </summary>
        public void Dispose() { }

        private IEnumerable<Element> Elements()
        {
            if (view == null && sourceIds == null && filters.Count == 0)
                throw new InvalidOperationException("The collector does not have a filter applied. Extraction or iteration of elements is not permitted without a filter.");
            IEnumerable<Element> elements = document.Elements.ToList();
            if (sourceIds != null) elements = elements.Where(e => sourceIds.Contains(e.Id));
            if (view != null) elements = elements.Where(e => IsVisibleIn(e, view));
            return elements.Where(e => filters.All(f => f.PassesFilter(e)));
        }

        private static bool IsVisibleIn(Element e, View view)
        {
            if (e is ElementType || e is View || e.Category == null || !ModelGraphics.IsDrawn(e)) return false;
            var owner = ModelGraphics.OwnerViewId(e);
            if (owner != ElementId.InvalidElementId && owner != view.Id) return false;
            return !e.IsHidden(view);
        }
    }

    public partial class FilteredElementIterator : IEnumerator<Element>
    {
        private readonly IList<Element> elements;
        private int index = -1;
        internal FilteredElementIterator(IList<Element> elements) { this.elements = elements; }
        public Element Current => index >= 0 && index < elements.Count ? elements[index] : null;
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++index < elements.Count;
        public void Reset() { index = -1; }
        public bool IsDone() => index >= elements.Count;
        public ElementId GetCurrentElementId() => Current?.Id ?? ElementId.InvalidElementId;
        public void Dispose() { }
    }

    /// <summary>What the stand-in knows of how elements are drawn.</summary>
    internal static class ModelGraphics
    {
        private static readonly Dictionary<Type, System.Reflection.PropertyInfo> ownerProperties = new Dictionary<Type, System.Reflection.PropertyInfo>();

        /// <summary>The view an annotation belongs to (its OwnerViewId), or the invalid id for model elements.</summary>
        internal static ElementId OwnerViewId(Element e)
        {
            var type = e.GetType();
            System.Reflection.PropertyInfo p;
            lock (ownerProperties)
                if (!ownerProperties.TryGetValue(type, out p))
                    ownerProperties[type] = p = type.GetProperty("OwnerViewId", typeof(ElementId));
            return p?.GetValue(e) as ElementId ?? ElementId.InvalidElementId;
        }

        /// <summary>Elements without graphics of their own (families, phases, parameters, storage, project information).</summary>
        internal static bool IsDrawn(Element e) =>
            !(e is Family || e is Phase || e is ParameterElement || e is ExtensibleStorage.DataStorage || e is ProjectInformation);
    }
}
