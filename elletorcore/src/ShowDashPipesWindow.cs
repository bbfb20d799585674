using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// Opens the dash pipes window over the active document, offering its line patterns.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ShowDashPipesWindow : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            // Only the pattern names are passed on, sorted with the default culture-aware string
            // comparison.
            var dataContext = new DashPipesDataContext
            {
                Document = doc,
                LineTypes = new FilteredElementCollector(doc)
                    .OfClass(typeof(LinePatternElement))
                    .Select(x => x.Name)
                    .OrderBy(x => x)
                    .ToList()
            };

            var window = new DashPipesWindow(dataContext);
            // The window is modal, so Execute returns Succeeded only after it closes, whatever the
            // user did in it.
            window.ShowDialog();
            return Result.Succeeded;
        }
    }
}
