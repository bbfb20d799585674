/*
 * Opens the template window with the whole UI application rather than one document. Only the
 * inactive-account check applies, which sends the user to the login window and returns Cancelled.
 * Use is recorded after the window closes.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ShowTemplateWindow : IExternalCommand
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

            new TemplateWindow(commandData.Application).ShowDialog();
            UseInfo.AddToolUseInfo(ToolsCode.ShowTemplateWindow.ToString());
            return Result.Succeeded;
        }
    }
}
