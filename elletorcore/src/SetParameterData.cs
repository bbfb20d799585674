/*
 * One parameter value to write, editable by default, with its group defaulting to "Dados de
 * identidade" and optional manufacturer product links.
 */
using Autodesk.Revit.Exceptions;

namespace elletor.core
{
    public class SetParameterData
    {
        public bool IsEditable { get; set; } = true;
        public string Group { get; set; } = "Dados de identidade";
        public string ParamName { get; set; }
        public string Value { get; set; }
        public ManufacturerItem ManufacturerItem { get; set; }
        public string ManufacturerProductName { get; set; }
    }
}
