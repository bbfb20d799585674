using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// "Pressões em tubos": calculates the pressures of every point of use (UT_ fixtures) and opens
    /// the memorial with the results.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PressaoTubos : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            MemorialDataContext memorial = CalculatePressure.GetMemorial(uidoc);
            if (memorial == null)
                return Result.Cancelled;

            HidraulicMemorialWindow window = new HidraulicMemorialWindow(memorial, uidoc);
            window.Show();
            return Result.Succeeded;
        }
    }
}
