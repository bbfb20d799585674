// Stand-in for Revit's API (LinePatternElement, and the projection line pattern of
// OverrideGraphicSettings): the named line patterns of a document (dashed, hidden…) that a view can
// draw an element's lines with.
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class LinePatternElement : Element
    {
        /// <summary>A line pattern of the document, by name (a stand-in constructor).</summary>
        public LinePatternElement(Document document, string name) : base(document)
        {
            Name = name;
        }

        public static LinePatternElement GetLinePatternElementByName(Document document, string name) =>
            document.Elements.OfType<LinePatternElement>().FirstOrDefault(e => e.Name == name);
    }

    public partial class OverrideGraphicSettings
    {
        public ElementId ProjectionLinePatternId { get; private set; } = ElementId.InvalidElementId;

        public OverrideGraphicSettings SetProjectionLinePatternId(ElementId linePatternId)
        {
            ProjectionLinePatternId = linePatternId ?? ElementId.InvalidElementId;
            return this;
        }
    }
}
