// Stand-in for Revit's API (Autodesk.Revit.UI.Selection): the selected ids, and picks that return
// what a test queued beforehand, as if the user had clicked it.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing = 0, Element = 1, PointOnElement = 2, Edge = 3, Face = 4, LinkedElement = 5, Subelement = 6 }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        private readonly Document document;
        private readonly Queue<Reference> picks = new Queue<Reference>();
        private List<ElementId> selected = new List<ElementId>();

        internal Selection(Document document) { this.document = document; }

        public ICollection<ElementId> GetElementIds() => selected.ToList();
        public void SetElementIds(ICollection<ElementId> elementIds) => selected = elementIds?.ToList() ?? new List<ElementId>();

        public Reference PickObject(ObjectType objectType) => PickObject(objectType, null, null);
        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, null);

        /// <summary>
        /// Returns the next queued pick the filter allows; refused ones are skipped, as Revit
        /// refuses such clicks. With nothing left it throws OperationCanceledException, as Esc does.
        /// </summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (picks.Count > 0)
            {
                var reference = picks.Dequeue();
                if (selectionFilter == null) return reference;
                var element = document.GetElement(reference);
                if (!selectionFilter.AllowElement(element)) continue;
                if (objectType != ObjectType.Element && !selectionFilter.AllowReference(reference, null)) continue;
                return reference;
            }
            throw new Autodesk.Revit.Exceptions.OperationCanceledException();
        }

        /// <summary>
        /// Several picks ended with Finish: every queued pick the filter allows. With nothing queued
        /// it throws OperationCanceledException, as Esc does.
        /// </summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            if (picks.Count == 0) throw new Autodesk.Revit.Exceptions.OperationCanceledException();
            var result = new List<Reference>();
            while (picks.Count > 0)
            {
                var reference = picks.Dequeue();
                if (selectionFilter == null || selectionFilter.AllowElement(document.GetElement(reference))) result.Add(reference);
            }
            return result;
        }

        // ---- members of the stand-in that tests use ----

        /// <summary>Queues a click on the element for the next pick.</summary>
        public void QueuePick(Element element) => picks.Enqueue(new Reference(element));
        /// <summary>Queues a click on the reference for the next pick.</summary>
        public void QueuePick(Reference reference) => picks.Enqueue(reference);
        /// <summary>The number of queued clicks not yet picked.</summary>
        public int QueuedPickCount => picks.Count;
        public void ClearQueuedPicks() => picks.Clear();
    }
}
