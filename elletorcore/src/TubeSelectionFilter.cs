/*
 * A Revit pick filter that accepts an element only when it is a Pipe. It never accepts a reference
 * such as an edge, face or point.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;

namespace elletor.core
{
    /// <summary>
    /// Lets only pipes be picked.
    /// </summary>
    public class TubeSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem is Pipe;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
