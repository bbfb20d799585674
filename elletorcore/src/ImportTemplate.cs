using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace elletor.core
{
    /// <summary>
    /// Brings view templates from the project files kept on the templates host into the active
    /// project.
    /// </summary>
    public static class ImportTemplate
    {
        /// <summary>
        /// Downloads the project at url once into the add-in's res folder (as fileName.rvt), opens
        /// it and copies its view template named viewTemplateName into the active document. A
        /// failed download or a missing template leaves the document as it was.
        /// </summary>
        public static void ImportViewConfigTemplate(UIApplication app, string url, string fileName, string viewTemplateName)
        {
            Document doc = app.ActiveUIDocument.Document;
            string currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\res\\";
            string downloadPath = currentFolder + fileName + ".rvt";
            // An existing file is reused, as ImportFamily does.
            if (!File.Exists(downloadPath) && !Api.DownloadFile(url, downloadPath))
            {
                TaskDialog.Show("Aviso", "Não foi possível baixar o modelo de vista.");
                return;
            }

            Document templateDoc = app.Application.OpenDocumentFile(downloadPath);
            try
            {
                View template = new FilteredElementCollector(templateDoc).OfClass(typeof(View)).Cast<View>().FirstOrDefault(x => x.IsTemplate && x.Name == viewTemplateName);
                if (template == null)
                    return;
                using (Transaction transaction = new Transaction(doc, "Import View Template"))
                {
                    transaction.Start();
                    ElementTransformUtils.CopyElements(templateDoc, new List<ElementId> { template.Id }, doc, Transform.Identity, new CopyPasteOptions());
                    transaction.Commit();
                }
            }
            finally
            {
                templateDoc.Close(false);
            }
        }
    }
}
