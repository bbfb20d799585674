// Stand-in for Revit's API (Autodesk.Revit.DB.ElementSet): a set of elements, as IExternalCommand
// and UIDocument.ShowElements take it. Placed here because the UI needs it and DB/Core lacks it.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public partial class ElementSet : IEnumerable
    {
        private readonly List<Element> elements = new List<Element>();
        public ElementSet() { }
        public bool Insert(Element element)
        {
            if (element == null || elements.Contains(element)) return false;
            elements.Add(element);
            return true;
        }
        public bool Contains(Element element) => elements.Contains(element);
        public int Size => elements.Count;
        public bool IsEmpty => elements.Count == 0;
        public IEnumerator GetEnumerator() => elements.GetEnumerator();
    }
}
