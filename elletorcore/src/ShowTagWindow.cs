using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// Opens the pipe tags window with the project's pipe tag types and its piping systems, grouped
    /// by system type.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ShowTagWindow : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;

            // Tag types are keyed by integer element id. Ids are unique, so ToDictionary cannot
            // meet a duplicate key.
            var tags = new FilteredElementCollector(doc)
                .OfClass(typeof(FamilySymbol))
                .OfCategory(BuiltInCategory.OST_PipeTags)
                .OrderBy(x => x.Name)
                .ToDictionary(x => x.Id.IntegerValue, x => x.Name);

            var systems = new FilteredElementCollector(doc)
                .OfClass(typeof(PipingSystem))
                .OrderBy(x => x.Name)
                .GroupBy(x => doc.GetElement(x.GetTypeId())?.Name ?? "")
                .OrderBy(x => x.Key);

            var dataContext = new TagWindowDataContext
            {
                Tags = tags,
                PipingSystem = SystemTreeViewModel.SetTree(systems)
            };

            var window = new TagWindow(dataContext);
            // The window is modeless, so Execute returns at once while the window stays open.
            window.Show();
            return Result.Succeeded;
        }
    }
}
