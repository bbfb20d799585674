/*
 * External command that shows, in three dialogs, the static versionName and versionNum and the
 * folder of the executing assembly; this class reads those two properties but does not set them.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.IO;
using System.Reflection;

namespace elletor.core
{
    [Transaction(TransactionMode.Manual)]
    public class RevitInfo : IExternalCommand
    {
        public static string pluginVersion {
            get => "1.6.2";
        }

        public static string versionName { get; set; }

        public static int versionNum { get; set; }

        public static string currentPath { get; set; }

        /// <summary>
        /// Fixed machine-wide add-ins folder path, returned the same for every Revit version.
        /// </summary>
        public static string AddinFolder
        {
            get => @"C:\ProgramData\Autodesk\Revit\Addins";
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            TaskDialog.Show("versionName", versionName);
            TaskDialog.Show("versionNum", versionNum.ToString());
            TaskDialog.Show("PATH", System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            return Result.Succeeded;
        }
    }
}
