using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// Hides the families pane; run when a document is opened or created.
    /// </summary>
    public class HidePanelCommand
    {
        public Result Execute(UIApplication application)
        {
            application.GetDockablePane(RegisterFamilyPageCommand.PaneId).Hide();
            return Result.Succeeded;
        }
    }
}
