using System;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// At start, registers the "Importar famílias" pane (FamilyPage) under PaneId, the id that
    /// ShowFamilyPageCommand and HidePanelCommand use.
    /// </summary>
    public class RegisterFamilyPageCommand
    {
        public static readonly DockablePaneId PaneId = new DockablePaneId(new Guid("6F0C3F51-2B6E-4C55-9A7E-3E2D9B1C8A41"));

        public Result Execute(UIControlledApplication application)
        {
            application.RegisterDockablePane(PaneId, "Importar famílias", new FamilyPage());
            return Result.Succeeded;
        }
    }
}
