using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using elletor.core.Utils;

namespace elletor.core
{
    /// <summary>
    /// Downloads a group's file into the add-in's res folder and loads its elements into the active
    /// project as a model group.
    /// </summary>
    public static class ImportGroup
    {
        /// <summary>
        /// The file is saved as groupName; its placed elements are copied where they stand and
        /// grouped, and the group type is named groupTypeName. A project that already has that group type
        /// keeps it.
        /// </summary>
        public static Result ImportGroups(UIApplication app, string uri, string groupName, string groupTypeName)
        {
            var doc = app.ActiveUIDocument.Document;
            if (new FilteredElementCollector(doc).OfClass(typeof(GroupType)).Any(x => x.Name == groupTypeName))
                return Result.Succeeded;

            string downloadPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\res\\" + StringUtils.MakeValidFileName(groupName) + ".rvt";
            if (!Api.DownloadFile(uri, downloadPath))
            {
                TaskDialog.Show("Aviso", "Não foi possível baixar o grupo " + groupName + ".");
                return Result.Failed;
            }

            Document groupDoc = app.Application.OpenDocumentFile(downloadPath);
            try
            {
                var ids = new FilteredElementCollector(groupDoc).WhereElementIsNotElementType()
                    .Where(x => x.Location is LocationPoint || x.Location is LocationCurve).Select(x => x.Id).ToList();
                if (ids.Count == 0)
                {
                    TaskDialog.Show("Aviso", "O arquivo do grupo " + groupName + " não tem elementos.");
                    return Result.Failed;
                }

                using (Transaction tr = new Transaction(doc, "Load Group"))
                {
                    tr.Start();
                    var copies = ElementTransformUtils.CopyElements(groupDoc, ids, doc, Transform.Identity, new CopyPasteOptions());
                    Group group = doc.Create.NewGroup(copies);
                    group.GroupType.Name = groupTypeName;
                    tr.Commit();
                }
            }
            finally
            {
                groupDoc.Close(false);
            }
            return Result.Succeeded;
        }
    }
}
