/*
 * Window that lists families in a grid, where each row has a category box and a subcategory box. A
 * choice in either box is stored on that row's FamilyToUpdate, and the row's button raises an
 * external event with that object. The subcategory box takes its items from the category that is
 * selected when the box loads. The window can be dragged with the left mouse button and is closed
 * by its exit button.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace elletor.core
{
    public partial class FamilyUpdaterWindow : Window
    {
        /// <summary>
        /// A single event object serves every row; UpdateFamily passes it the clicked row's
        /// FamilyToUpdate.
        /// </summary>
        private CreateParametersExternalEvent createParameters;
        public FamilyUpdaterWindow(List<FamilyToUpdate> families, List<FamilyCategory> categories)
        {
            InitializeComponent();

            // Every row's category column draws from the same categories list.
            myGrid.ItemsSource = families;
            categoryColumn.ItemsSource = categories;
            createParameters = new CreateParametersExternalEvent();
        }
        public void HandleSearchIconClick(object sender, MouseButtonEventArgs e)
        {
        }

        public void UpdateFamily(object sender, RoutedEventArgs e)
        {
            var family = ((Button)sender).DataContext as FamilyToUpdate;
            // Rows with no category chosen are ignored, so nothing is raised until
            // ComboboxSelectionChanged has set SelectedCategory.
            if(family?.SelectedCategory != null)
            {
                createParameters.Raise(family);
            }
        }
        private void ComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // A cleared selection (null) leaves the stored category as it was.
            if (comboBox.SelectedItem != null)
            {
                var family = comboBox.DataContext as FamilyToUpdate;
                family.SelectedCategory = comboBox.SelectedItem as FamilyCategory;
            }
        }
        private void ComboboxSubSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox.SelectedItem != null)
            {
                var family = comboBox.DataContext as FamilyToUpdate;
                family.SelectedSubCategory = comboBox.SelectedItem as FamilySubCategory;
            }
        }

        /// <summary>
        /// The item list is set only when the box loads, from the category selected at that moment;
        /// with no category, the box stays empty.
        /// </summary>
        private void ComboboxLoaded(object sender, RoutedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            var family = comboBox.DataContext as FamilyToUpdate;
            if(family.SelectedCategory != null)
            {
                comboBox.ItemsSource = family.SelectedCategory.SubCategories;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove lets a left-button drag anywhere on the window surface move the window.
                this.DragMove();
            }
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
