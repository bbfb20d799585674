// Stand-in for Revit's API: internal helpers the MEP and room model needs on Document and
// Parameter (quiet removal of an emptied system, copying and writing parameters while building).
namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>Drops an element Revit removes by itself (an emptied or merged piping system).</summary>
        internal void RemoveQuietly(Element element)
        {
            elements.Remove(element);
            byId.Remove(element.Id.IntegerValue);
        }
    }

    public partial class Parameter
    {
        internal Parameter CloneFor(Element owner) => new Parameter(owner, Definition, value, IsReadOnly, valueString);
        /// <summary>Writes the value without the transaction check (the stand-in's model building).</summary>
        internal void SetQuietly(object v) { value = v; }
    }
}
