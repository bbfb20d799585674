using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// Opens the numbering window with the fittings, accessories and fixtures of the project and
    /// the saved preferences.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ShowNumberPartWindow : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            var dataContext = new NumerablePartsDataContext(doc);
            dataContext.NumerablePartCategories = dataContext.LoadCategories(doc);

            var window = new NumberPartWindow(dataContext);
            window.ShowDialog();
            return Result.Succeeded;
        }
    }
}
