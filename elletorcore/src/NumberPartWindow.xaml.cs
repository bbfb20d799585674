/*
 * Edits the NumerablePartsDataContext it is given, which is also the window's DataContext. Saving
 * writes the settings through SaveToJson and leaves the window open. Numbering checks the
 * selection, runs NumberParts.Execute per category and closes; a failed check shows its message in
 * txtWarning and keeps the window open.
 */
using System.Linq;
using System.Windows;

namespace elletor.core
{
    public partial class NumberPartWindow : Window
    {
        private readonly NumerablePartsDataContext _dataContext;

        public NumberPartWindow(NumerablePartsDataContext dataContext)
        {
            InitializeComponent();
            _dataContext = dataContext;
            DataContext = _dataContext;
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            _dataContext.SaveToJson();
        }

        /// <summary>
        /// Numbers each category that has parts and a general prefix or a system ticked; each of
        /// them needs the name of the parameter to write.
        /// </summary>
        private void NumberClick(object sender, RoutedEventArgs e)
        {
            // A ticked category with no parts per system is dropped here, so it neither counts as
            // a selection nor needs a parameter name.
            var categories = _dataContext.NumerablePartCategories
                .Where(x => x.NumerablePartsPerSystem.Any()
                            && (x.GeneralPrefix.IsChecked || x.NumerablePartsPerSystem.Any(y => y.IsChecked)))
                .ToList();

            if (!categories.Any())
            {
                ShowError("Selecione pelo menos um sistema para numeração.");
            }
            else if (categories.Any(x => string.IsNullOrWhiteSpace(x.ParamName)))
            {
                ShowError("Informe o nome do parâmetro.");
            }
            else
            {
                // Categories are numbered one after another in the context's order, and the window
                // closes only after the last.
                categories.ForEach(NumberParts.Execute);
                Close();
            }
        }

        private void ShowError(string message)
        {
            txtWarning.Text = message;
            txtWarning.Visibility = Visibility.Visible;
        }
    }
}
