// Stand-in for Revit's API (Autodesk.Revit.DB.Reference): a reference to an element.
namespace Autodesk.Revit.DB
{
    public partial class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
        public ElementId LinkedElementId => ElementId.InvalidElementId;
    }
}
