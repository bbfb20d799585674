/*
 * Lets the user pick one piping system type from a combo box of names and applies it to a given
 * list of elements by raising a ChangeSystemTypeEvent, then closes. The combo box holds the names
 * in the order of the list passed in. The selection handler maps the chosen name back to its
 * PipingSystemType and keeps it in selectedSystem for the change button.
 */
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using Autodesk.Revit.DB.Plumbing;
using System.Linq;
using System.Windows.Controls;

namespace elletor.core
{
    public partial class SelectSystemTypeWindow : Window
    {
        List<PipingSystemType> pipingSystems = null;
        PipingSystemType selectedSystem = null;
        List<Element> myElements = null;
        /// <summary>
        /// Created once per window, so every click on the change button raises this same instance.
        /// </summary>
        ChangeSystemTypeEvent changeSystemTypeEvent = null;



        public SelectSystemTypeWindow(List<PipingSystemType> _pipingSystems, List<Element> elements)
        {
            this.InitializeComponent();

            pipingSystems = _pipingSystems;
            myElements = elements;
            changeSystemTypeEvent = new ChangeSystemTypeEvent();


            foreach (PipingSystemType pipingSystem in pipingSystems)
            {
                systemsComboBox.Items.Add(pipingSystem.Name);
            }
                

        }

        private void ComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int position = (sender as ComboBox).SelectedIndex;

            // The list has no placeholder entry, so any selected system hides the warning; -1
            // means nothing is chosen.
            if (position >= 0) 
                comboWarning.Visibility = Visibility.Hidden;
            else
                if (comboWarning != null) comboWarning.Visibility = Visibility.Visible;


            try
            {
                string selectedName = (sender as ComboBox).SelectedItem as string;
                // First returns the earliest type with that name, so duplicate names resolve to
                // the first one. If none matches, including when nothing is selected, the
                // exception is swallowed and the previous selectedSystem is kept.
                selectedSystem = pipingSystems.First(x => x.Name == selectedName);
            }
            catch { }
        }



        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void ChangeSystem(object sender, RoutedEventArgs e)
        {
            // The elements from the constructor and the current selection are packed into one
            // model and passed to the event.
            changeSystemTypeEvent.Raise(new ChangeSystemTypeModel()
            {
                Elements = myElements, 
                SystemType = selectedSystem
            });

            Close();
        }


    }
}
