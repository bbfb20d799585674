/*
 * Collects the document's rooms and opens ViewPerRoomWindow with a ViewPerRoomDataContext built
 * from them. It first runs the same inactive-account and premium-or-trial checks as the room
 * window command, where a null user passes both.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;

namespace elletor.core
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class ShowViewPerRoomWindow : IExternalCommand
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

            user = LoginResponse.User;
            if (user != null && !user.IsPremium && !user.FreeTrial)
            {
                TaskDialog.Show("Recurso Premium", "Faça o upgrade da sua conta para a versão premium para utilizar essa ferramenta.");
                var becomePremSWindow = new BecomePremiumWindow();
                becomePremSWindow.ShowDialog();
                return Result.Cancelled;
            }


            var revitDoc = commandData.Application.ActiveUIDocument;
            Document doc = revitDoc.Document;

            // Filters by the exact runtime type Room, so other spatial elements such as areas and
            // MEP spaces are dropped, and sorts the rooms by Name with the default string order.
            List<Room> rooms = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(SpatialElement))
                .Where(e => e.GetType() == typeof(Room))
                .Cast<Room>()
                .OrderBy(x => x.Name).ToList();


            var vmodel = new ViewPerRoomDataContext(rooms, doc);
            ViewPerRoomWindow vpwindow = new ViewPerRoomWindow(vmodel);
            vpwindow.ShowDialog();

            // Use is recorded under the ShowRoomWindow tool code, the same code the ShowRoomWindow
            // command records.
            UseInfo.AddToolUseInfo(ToolsCode.ShowRoomWindow.ToString());
            return Result.Succeeded;
        }
    }
}
