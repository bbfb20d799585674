using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using elletor.core.Utils;

namespace elletor.core
{
    /// <summary>
    /// Brings a view template, with the view settings it carries, from a template project on the
    /// server into the active project.
    /// </summary>
    public static class ImportTemplate
    {
        /// <summary>
        /// Downloads the .rvt at url into the res folder as name.rvt and copies its view template
        /// viewTemplateName into the active project. A project that already has a view template of
        /// that name keeps it. False when nothing could be imported.
        /// </summary>
        public static bool ImportViewConfigTemplate(UIApplication app, string url, string name, string viewTemplateName)
        {
            var doc = app.ActiveUIDocument.Document;
            if (FindViewTemplate(doc, viewTemplateName) != null) return true;

            string downloadPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\res\\" + StringUtils.MakeValidFileName(name) + ".rvt";
            if (!Api.DownloadFile(url, downloadPath))
            {
                TaskDialog.Show("Aviso", "Não foi possível baixar o template " + name + ".");
                return false;
            }

            Document templateDoc = app.Application.OpenDocumentFile(downloadPath);
            try
            {
                View viewTemplate = FindViewTemplate(templateDoc, viewTemplateName);
                if (viewTemplate == null)
                {
                    TaskDialog.Show("Aviso", "O template " + name + " não tem o modelo de vista " + viewTemplateName + ".");
                    return false;
                }

                using (Transaction tr = new Transaction(doc, "Import Template"))
                {
                    tr.Start();
                    ElementTransformUtils.CopyElements(templateDoc, new List<ElementId> { viewTemplate.Id }, doc, Transform.Identity, new CopyPasteOptions());
                    tr.Commit();
                }
                return true;
            }
            finally
            {
                templateDoc.Close(false);
            }
        }

        private static View FindViewTemplate(Document doc, string name)
        {
            return new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).Cast<View>().Where(x => x.IsTemplate).FirstOrDefault(x => x.Name == name);
        }
    }
}
