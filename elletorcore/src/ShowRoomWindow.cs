/*
 * Command that runs account checks and then opens QuantitativeAndViewWindow with the sorted,
 * distinct parameter names found on the document's element types. An inactive account is sent to
 * the login window, and a user who is neither premium nor on trial is sent to the premium window;
 * both cases return Cancelled. A null user passes both checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Collections.ObjectModel;

namespace elletor.core
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class ShowRoomWindow : IExternalCommand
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

            List<string> strings = GetAllSchedulableParameters(revitDoc.Document);
            ObservableCollection<string> stringscol = new ObservableCollection<string>(strings);
            var myWindow = new QuantitativeAndViewWindow(revitDoc,stringscol);
            myWindow.ShowDialog();
            // Runs only after ShowDialog returns, so use is recorded once the window has closed.
            UseInfo.AddToolUseInfo(ToolsCode.ShowRoomWindow.ToString());
            return Result.Succeeded;
        }
        /// <summary>
        /// Walks every ElementType and takes each parameter's definition name, with no test of
        /// whether it can be scheduled. List.Contains keeps names unique, so the cost grows with
        /// names times parameters. The result is sorted with the default culture-aware string
        /// order.
        /// </summary>
        List<string> GetAllSchedulableParameters(Document doc)
        {
            List<string> paramStringList = new List<string>();
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<ElementId> typeIds = collector.OfClass(typeof(ElementType)).ToElementIds();

            foreach (var typeId in typeIds)
            {
                var type = doc.GetElement(typeId) as ElementType;
                if (type != null)
                {
                    var paramSet = type.Parameters;
                    foreach (Parameter param in paramSet)
                    {
                        var paramString = param.Definition.Name;

                        if (paramString != null && !paramStringList.Contains(paramString))
                        {
                            paramStringList.Add(paramString);
                        }
                    }
                }
            }
            return paramStringList.OrderBy(x => x).ToList();
        }
    }
}
