using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// Imports the family the pane's card asked for; the arguments are its file name and its
    /// download link.
    /// </summary>
    public class ImportFamilyEvent : ExternalEventWrapper<List<string>>
    {
        public override void Execute(UIApplication app, List<string> args)
        {
            UIDocument uiDoc = app.ActiveUIDocument;
            if (uiDoc == null)
            {
                TaskDialog.Show("Erro", "Nenhum documento ativo encontrado");
                return;
            }
            ImportFamily.DownloadAndPlaceFamily(uiDoc, args[0], args[1]);
        }
    }
}
