using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// Opens the window that copies, for every element, the first filled parameter of an ordered
    /// list into one new text parameter.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ShowUnifyParametersWindow : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;

            var dataContext = new UnifyParametersDataContext
            {
                Document = doc,
                AvailableParameters = GetParameterNames(doc),
                SortedParameters = new ObservableCollection<string>()
            };
            dataContext.ClearSearch();

            new UnifyParametersWindow(dataContext).ShowDialog();
            return Result.Succeeded;
        }

        /// <summary>
        /// Distinct names of the parameters of the model's elements and of their types, sorted, as
        /// UnifyParameters looks them up.
        /// </summary>
        private static List<string> GetParameterNames(Document doc)
        {
            return new FilteredElementCollector(doc).WhereElementIsNotElementType()
                .SelectMany(e => e.Parameters.Cast<Parameter>().Concat(doc.GetElement(e.GetTypeId())?.Parameters.Cast<Parameter>() ?? Enumerable.Empty<Parameter>()))
                .Select(p => p.Definition.Name)
                .Distinct()
                .OrderBy(x => x)
                .ToList();
        }
    }
}
