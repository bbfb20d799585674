/*
 * Uses a new TemplateItemList as the window's data context. On import, each template that is
 * checked and that the user may download is brought into the Revit document through
 * ImportTemplate, its use is recorded, and then the window closes.
 */
using System.Linq;
using System.Windows;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// "Importar sistemas": the templates from the API grouped by tag; the checked ones the user may
    /// download are imported into the active project.
    /// </summary>
    public partial class TemplateWindow : Window
    {
        private readonly UIApplication _uiapp;
        private readonly TemplateItemList _templateList;

        public TemplateWindow(UIApplication uiapp)
        {
            InitializeComponent();
            _uiapp = uiapp;
            _templateList = new TemplateItemList();
            DataContext = _templateList;
        }

        private void ImportTemplates(object sender, RoutedEventArgs e)
        {
            // Source is null while the list holds nothing, and the null-conditional turns that
            // into the same "nothing chosen" case as an empty selection.
            var chosen = _templateList.Source?.Where(x => x.isChecked && x.CanUserDownload).ToList();
            if (chosen == null || chosen.Count == 0)
            {
                MessageBox.Show("Selecione ao menos um template.");
                return;
            }
            foreach (var template in chosen)
            {
                // GetLatestUriDownload picks which of the template's download links is used.
                ImportTemplate.ImportViewConfigTemplate(_uiapp, PublicMethods.GetLatestUriDownload(template.downloadLinks), template.Template, template.Item_Name);
                // The use is recorded only after the import call returns; if the import throws,
                // the loop stops there and the window stays open.
                UseInfo.AddTemplateUseInfo(template.ID);
                template.isChecked = false;
            }
            Close();
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
