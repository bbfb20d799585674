/*
 * Lets the user pick a tag type in a combo box and tick piping systems in a tree, then raises an
 * InsertTagsEvent with the ticked system names and the tag's id and name. The combo box selection
 * is copied into the data context's SelectedTag, which the insert click later reads. Input errors
 * are written to txtWarning and the event is not raised.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace elletor.core
{
    public partial class TagWindow : Window
    {
        private readonly TagWindowDataContext _dataContext;
        /// <summary>
        /// Created once per window, so every insert click raises the same event object.
        /// </summary>
        private readonly InsertTagsEvent _insertTagsEvent = new InsertTagsEvent();

        public TagWindow(TagWindowDataContext dataContext)
        {
            InitializeComponent();
            _dataContext = dataContext;
            DataContext = _dataContext;
        }

        private void TagSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box items are id-to-name pairs; the pair is stored as an (Id, Value) tuple
            // that InsertTagsClick reads.
            var tag = (KeyValuePair<int, string>)((ComboBox)sender).SelectedItem;
            _dataContext.SelectedTag = (tag.Key, tag.Value);
        }

        /// <summary>
        /// Tags the pipes of the ticked systems (the leaves of the tree) with the chosen tag type.
        /// </summary>
        private void InsertTagsClick(object sender, RoutedEventArgs e)
        {
            var systems = _dataContext.PipingSystem.SelectMany(GetCheckedSystems).ToList();
            // The tag is checked before the systems, so with neither chosen only the tag message
            // shows.
            if (_dataContext.SelectedTag.Value == null)
            {
                ShowError("Selecione uma tag.");
            }
            else if (!systems.Any())
            {
                ShowError("Selecione pelo menos um sistema.");
            }
            else
            {
                _insertTagsEvent.Raise(new TagEventArguments
                {
                    pipingSystemsNames = systems,
                    tagId = _dataContext.SelectedTag.Id,
                    tagName = _dataContext.SelectedTag.Value
                });
            }
        }

        /// <summary>
        /// A node with a positive ID counts as a system and gives its name only when IsChecked is
        /// exactly true; any other node is a group whose children are searched recursively. A group
        /// holding A (ticked) and B (unticked) gives just A.
        /// </summary>
        private static IEnumerable<string> GetCheckedSystems(SystemTreeViewModel node)
        {
            if (node.ID > 0)
                return node.IsChecked == true ? new[] { node.Name } : new string[0];
            return node.Children.SelectMany(GetCheckedSystems);
        }

        private void ShowError(string message)
        {
            // Nothing in this window hides the warning again; a later error only replaces its
            // text.
            txtWarning.Text = message;
            txtWarning.Visibility = Visibility.Visible;
        }
    }
}
