using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// "Usuário": opens the user area, with no account checks.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ShowLoginPage : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            new LoginPage().ShowDialog();
            return Result.Succeeded;
        }
    }
}
