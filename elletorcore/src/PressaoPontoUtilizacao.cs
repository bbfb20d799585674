using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace elletor.core
{
    /// <summary>
    /// "Pressão por ponto": the user picks the points of use (UT_ fixtures) to calculate; the
    /// memorial opens with those points only, and recalculating keeps them.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PressaoPontoUtilizacao : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            List<Element> sanitaryUnits;
            try
            {
                sanitaryUnits = uidoc.Selection.PickObjects(ObjectType.Element, new SanitaryUnitSelectionFilter(), "Selecione os pontos de utilização e clique em Concluir")
                    .Select(x => uidoc.Document.GetElement(x)).ToList();
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }

            MemorialDataContext memorial = CalculatePressure.GetMemorial(uidoc, sanitaryUnits);
            if (memorial == null)
                return Result.Cancelled;
            memorial.IsPerPoint = true;

            HidraulicMemorialWindow window = new HidraulicMemorialWindow(memorial, uidoc);
            window.Show();
            return Result.Succeeded;
        }

        /// <summary>
        /// Lets only points of use be picked: plumbing fixtures of families whose name begins with
        /// "UT_".
        /// </summary>
        private class SanitaryUnitSelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                return elem.IsOfCategory(BuiltInCategory.OST_PlumbingFixtures) && elem.GetFamilyName().StartsWith("UT_");
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }
    }
}
