using Autodesk.Revit.DB;

namespace elletor.core.Relatorios
{
    /// <summary>
    /// One row of a report quantity table: the name, its type or description text, the quantity
    /// (a count, or a length in metres for pipes) and the element the row was built from.
    /// </summary>
    public class ElementsInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public double Quantity { get; set; }
        public Element Element { get; set; }
    }
}
