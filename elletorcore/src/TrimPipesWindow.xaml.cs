/*
 * Binds the window to the given TrimPipesDataContext, where the user edits the values. The same
 * object is then handed to TrimPipes.Trim before the window closes. A left-button press on the
 * window drags it.
 */
using System.Windows;
using System.Windows.Input;

namespace elletor.core
{
    /// <summary>
    /// Edits the commercial length of each material, then cuts the project's pipes to them.
    /// </summary>
    public partial class TrimPipesWindow : Window
    {
        private readonly TrimPipesDataContext _dataContext;

        public TrimPipesWindow(TrimPipesDataContext dataContext)
        {
            InitializeComponent();
            _dataContext = dataContext;
            DataContext = _dataContext;
        }

        private void Trim(object sender, RoutedEventArgs e)
        {
            // Trim runs before Close, so an exception from it leaves the window open.
            TrimPipes.Trim(_dataContext);
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Limited to the left button because WPF's DragMove throws unless that button is down.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
