using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// "Cortar tubos": opens the lengths window over the active document; the window cuts the pipes.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ShowTrimPipesWindow : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var dataContext = new TrimPipesDataContext(commandData.Application.ActiveUIDocument.Document);
            var window = new TrimPipesWindow(dataContext);
            window.ShowDialog();
            return Result.Succeeded;
        }
    }
}
