/*
 * Opens the support window modally with UpdatePlugin.updateMsg, with no account checks and no use
 * recorded.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    [Transaction(TransactionMode.Manual)]
    internal class ShowSupportWindow : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            new SupportWindow(UpdatePlugin.updateMsg).ShowDialog();
            return Result.Succeeded;
        }
    }
}
