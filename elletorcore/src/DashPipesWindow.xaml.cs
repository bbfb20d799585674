using System.Windows;

namespace elletor.core
{
    public partial class DashPipesWindow : Window
    {
        private readonly DashPipesDataContext _dataContext;

        public DashPipesWindow(DashPipesDataContext dataContext)
        {
            InitializeComponent();
            _dataContext = dataContext;
            DataContext = _dataContext;
        }

        /// <summary>
        /// Each ticked side needs its line type; the window closes once the pipes are drawn.
        /// </summary>
        private void DashPipesClick(object sender, RoutedEventArgs e)
        {
            // At least one side must be ticked.
            if (!_dataContext.IsAbove && !_dataContext.IsBelow)
            {
                ShowError("Selecione tubos acima ou abaixo.");
            }
            else if ((_dataContext.IsAbove && _dataContext.SelectedLineTypeAbove == null)
                     || (_dataContext.IsBelow && _dataContext.SelectedLineTypeBelow == null))
            {
                ShowError("Selecione o tipo de linha.");
            }
            else
            {
                DashPipes.Execute(_dataContext);
                // The window closes only after the pipes are drawn. Every error path leaves it
                // open showing the warning.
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
