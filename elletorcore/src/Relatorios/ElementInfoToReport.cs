/*
 * Plain data holder of five strings describing one report entry, with no logic or validation.
 */
using Autodesk.Revit.DB;

namespace elletor.core.Relatorios
{
    public class ElementInfoToReport
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImgURL { get; set; }
        public string Catalog { get; set; }
        public string Execution { get; set; }
    }
}
