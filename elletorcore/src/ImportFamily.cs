/*
 * Gets a Revit family into the active document and lets the user place it. It fetches the .rfa
 * from the given uri into a res folder beside the executing assembly, and reuses a file already
 * there without downloading. It loads the family, finds a type of it, activates that type and
 * hands it to Revit's interactive placement. Loading and activation run in two separate committed
 * transactions, and placement starts only after both have closed. A failing step shows a dialog
 * and returns Failed, while a user cancelling placement counts as Succeeded.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using elletor.core.Utils;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace elletor.core
{
    public class ImportFamily
    {
        public static Result DownloadAndPlaceFamily(UIDocument uidoc, string _familyName, string uri)
        {
            var doc = uidoc.Document;
            // The sanitized name serves both as the cached file name and as the name searched for
            // when loading reports false.
            string familyName = StringUtils.MakeValidFileName(_familyName);

            // Define o caminho para baixar a família
            string currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\res\\";
            var downloadPath = currentFolder + familyName + ".rfa";

            // Carrega a família
            Family family = null;
            
            if (!File.Exists(downloadPath))
            {
                if (!Api.DownloadFile(uri, downloadPath))
                {
                    return Result.Failed;
                }
            }

            try
            {
                FamilyLoadOptions familyLoadOption = new FamilyLoadOptions();
                using (Transaction loadTr = new Transaction(doc))
                {
                    loadTr.Start("Load Family");
                    // When LoadFamily returns false, an existing Family with the sanitized name is
                    // looked up instead; if none exists the method returns and the uncommitted
                    // transaction is rolled back as the using block disposes it.
                    if (!doc.LoadFamily(downloadPath, familyLoadOption, out family))
                    {
                        family = PublicMethods.FindElementByName(doc, typeof(Family), familyName) as Family;
                        if (family == null)
                        {
                            TaskDialog.Show("Aviso", "Não foi possível carregar a família.");
                            return Result.Failed;
                        }
                    }
                    doc.Regenerate();
                    loadTr.Commit();
                }
            }
            catch (Exception e)
            {
                TaskDialog.Show("Não foi possível carregar a família", e.Message);
                return Result.Failed;
            }

            // Encontra o tipo da família recém carregada
            var collector = new FilteredElementCollector(doc);
            // Takes the first element type whose family name equals the loaded family's name, so a
            // family with several types places whichever one the collector returns first.
            var familySymbol = collector
                .OfClass(typeof(FamilySymbol))
                .WhereElementIsElementType()
                .FirstOrDefault(element => ElementUtils.GetFamilyName(element) == family.Name) as FamilySymbol;
            if (familySymbol == null)
            {
                TaskDialog.Show("Aviso", "Não foi possível carregar a família. Símbolo da família baixada não encontrado.");
                return Result.Failed;
            }

            // Coloca a instância da família
            try
            {

                using (var trans = new Transaction(doc, "Place Family"))
                {
                    trans.Start();
                    // A symbol must be active before instances of it can be placed, and activation
                    // changes the document, so it needs its own transaction.
                    if (!familySymbol.IsActive)
                        familySymbol.Activate();
                    trans.Commit();
                }

                uidoc.PromptForFamilyInstancePlacement(familySymbol);
            }
            catch (Exception e)
            {
                // Cancellation is told apart from real errors only by comparing the exception's
                // message text.
                if (e.Message != "The user aborted the pick operation.")
                {
                    TaskDialog.Show("Não foi possível colocar a família no local selecionado.", e.Message);
                    return Result.Failed;
                }
                else
                {
                    return Result.Succeeded;
                }
            }
            return Result.Succeeded;
        }
    }
}
