// Stand-in for Revit's API (ElementFilter): the base of every filter a collector passes elements through.
namespace Autodesk.Revit.DB
{
    public abstract partial class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
        public bool PassesFilter(Document document, ElementId elementId) => PassesFilter(document.GetElement(elementId));
    }
}
