using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace elletor.core
{
    /// <summary>
    /// Settings for one isometric view of a room; the room is held as an int while the level is
    /// held as an ElementId.
    /// </summary>
    public class CreateViewParameters
    {
        public BoundingBoxXYZ boundingBox { get; set; }
        public string name { get; set; }
        public BoundingBoxXYZ roomBoundingBox { get; set; }
        public List<Element> elements { get; set; }
        public XYZ average { get; set; }
        public int roomID { get; set; }
        public ElementId levelId { get; set; }
    }

    /// <summary>
    /// Result for one room's view; ShouldDelete says whether View should be removed.
    /// </summary>
    public class CreateIsometricResult {
        public bool ShouldDelete { get; set; }
        public View View { get; set; }
        public int RoomId { get; set; }
    }
}
