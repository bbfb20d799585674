/*
 * Edits an ordered list of parameter names held in UnifyParametersDataContext. Names chosen in
 * availableList are appended to SortedParameters, and entries can be removed or moved with the
 * context's MoveUp and MoveDown. Unify then checks the new parameter name and the list before
 * handing the whole context to UnifyParameters.Execute. Errors go to txtWarning and keep the
 * window open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace elletor.core
{
    public partial class UnifyParametersWindow : Window
    {
        private readonly UnifyParametersDataContext _dataContext;

        public UnifyParametersWindow(UnifyParametersDataContext dataContext)
        {
            InitializeComponent();

            _dataContext = dataContext;
            DataContext = _dataContext;
        }

        private void AddParameter(object sender, RoutedEventArgs e)
        {
            // Does nothing when there is no selection or the name is already listed, so the list
            // never holds a name twice.
            if (availableList.SelectedItem is string name && !_dataContext.SortedParameters.Contains(name))
                _dataContext.SortedParameters.Add(name);
        }

        private void RemoveParameter(object sender, RoutedEventArgs e)
        {
            if (sortedList.SelectedItem is string name)
                _dataContext.SortedParameters.Remove(name);
        }

        private void MoveUp(object sender, RoutedEventArgs e)
        {
            // Passes null when nothing is selected in sortedList; the data context decides what
            // that does.
            _dataContext.MoveUp(sortedList.SelectedItem as string);
        }

        private void MoveDown(object sender, RoutedEventArgs e)
        {
            _dataContext.MoveDown(sortedList.SelectedItem as string);
        }

        private void ClearSearch(object sender, RoutedEventArgs e)
        {
            _dataContext.ClearSearch();
        }

        /// <summary>
        /// An empty name fails the validation rule and never reaches ParamName, so the box's own
        /// error state is checked as well.
        /// </summary>
        private void Unify(object sender, RoutedEventArgs e)
        {
            // The name is checked before the list, so with both missing only the name message
            // shows.
            if (Validation.GetHasError(paramName) || string.IsNullOrEmpty(_dataContext.ParamName))
            {
                ShowError("Informe o nome do novo parâmetro!");
            }
            else if (_dataContext.SortedParameters.Count == 0)
            {
                ShowError("Selecione pelo menos 1 parâmetro!");
            }
            else
            {
                // Execute runs before Close, so an exception from it leaves the window open with
                // its edits.
                UnifyParameters.Execute(_dataContext);
                this.Close();
            }
        }

        private void ShowError(string message)
        {
            txtWarning.Text = message;
            // The warning is never hidden again in this window; a later error only replaces its
            // text.
            txtWarning.Visibility = Visibility.Visible;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Limited to the left button because WPF's DragMove throws unless that button is down.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
