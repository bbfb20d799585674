/*
 * Opens the schedule window on the active document and records the tool's use after it closes.
 * Only the inactive-account check applies here, with no premium check, and a null user passes it.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    [Transaction(TransactionMode.Manual)]
    internal class ShowSchedulesPage : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var user = LoginResponse.User;
            if (user != null && !user.IsActive)
            {
                TaskDialog.Show("Conta não ativada", "Ative sua conta para utilizar essa ferramenta");
                var loginPage = new LoginPage();
                loginPage.ShowDialog();
                return Result.Cancelled;
            }

            var schedView = new ScheduleWindow(commandData.Application.ActiveUIDocument);
            schedView.ShowDialog();
            UseInfo.AddToolUseInfo(ToolsCode.ShowSchedulesPage.ToString());
            return Result.Succeeded;
        }
    }
}
