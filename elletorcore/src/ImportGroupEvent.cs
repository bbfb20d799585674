using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using System.IO;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Collections.Generic;
using Autodesk.Revit.UI.Events;
using static System.Net.WebRequestMethods;
using File = System.IO.File;
using Autodesk.Revit.DB.Electrical;
using System.Drawing.Text;
using Autodesk.Revit.Attributes;

namespace elletor.core
{
    /// <summary>
    /// Imports each requested group in turn from the event's argument lists.
    /// </summary>
    public class ImportGroupEvent : ExternalEventWrapper<List<List<string>>>
    {
        public string groupName { get; set; }
        public string groupTypeName { get; set; }
        public string uri { get; set; }

        /// <summary>
        /// Each inner list must hold group name, group type name and URI in that order; fewer than
        /// three entries throws. After the loop the properties hold the last group's values.
        /// </summary>
        public override void Execute(UIApplication app, List<List<string>> args)
        {
            UIDocument uiDoc = app.ActiveUIDocument;
            if (uiDoc == null)
            {
                TaskDialog.Show("Erro", "Nenhum documento ativo encontrado");
                return;
            }
            foreach (List<string> group in args)
            {
                groupName = group[0];
                groupTypeName = group[1];
                uri = group[2];
                elletor.core.ImportGroup.ImportGroups(app, uri, groupName, groupTypeName);
            }
            
        }

    }
}
