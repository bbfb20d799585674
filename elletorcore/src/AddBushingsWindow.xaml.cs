using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.UI;
using elletor.core.Converters;

namespace elletor.core
{
    /// <summary>
    /// One row per plumbing fixture type (thumbnail, DN, checked); the checked rows get brass bushings.
    /// </summary>
    public partial class AddBushingsWindow : Window
    {
        /// <summary>
        /// rowsList displays this very list, so the IsChecked values read when inserting are the
        /// ones set on the rows the window shows.
        /// </summary>
        private readonly List<AddBushingsModel> _rows;
        private readonly UIDocument _uiDocument;

        public AddBushingsWindow(List<AddBushingsModel> rows, UIDocument uiDocument)
        {
            InitializeComponent();
            _rows = rows;
            _uiDocument = uiDocument;
            rowsList.ItemsSource = _rows;
        }

        private void InsertBushings(object sender, RoutedEventArgs e)
        {
            // Only the checked rows are passed on; with none checked, AddBushings.Execute receives
            // an empty list.
            AddBushings.Execute(_rows.Where(x => x.IsChecked).ToList(), _uiDocument);
            Close();
        }

        private void Thumbnail_Loaded(object sender, RoutedEventArgs e)
        {
            var image = (Image)sender;
            // Decoded at 40×40. A row without a thumbnail, or an image whose DataContext is not an
            // AddBushingsModel, gets a null source and shows nothing.
            image.Source = BitmapToBitmapImage.ConvertToBitmapImage((image.DataContext as AddBushingsModel)?.Thumbnail, 40, 40);
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove may only be called while the left button is down; WPF throws otherwise.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
