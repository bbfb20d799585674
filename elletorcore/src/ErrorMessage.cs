/*
 * Pairs an error text with the element it concerns and shows it in a Revit task dialog titled
 * "Erro". Choosing the command link brings the element into view and selects it. With a null Id,
 * or when OK is chosen, the dialog simply closes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace elletor.core
{
    public class ErrorMessage
    {
        public string Message { get; set; }
        public ElementId Id { get; set; }

        public ErrorMessage(string message, ElementId id)
        {
            Message = message;
            Id = id;
        }

        public static void Show(ErrorMessage error, UIDocument uidoc)
        {
            TaskDialog td = new TaskDialog("Erro");
            td.MainInstruction = error.Message;
            td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Exibir elemento.");
            td.CommonButtons = TaskDialogCommonButtons.Ok;
            switch (td.Show())
            {
                case TaskDialogResult.CommandLink1:
                    if (error.Id != null)
                    {
                        var ids = new List<ElementId> { error.Id };
                        uidoc.ShowElements(ids);
                        // Replaces whatever was selected before with just this element.
                        uidoc.Selection.SetElementIds(ids);
                    }
                    break;
            }
        }
    }
}
