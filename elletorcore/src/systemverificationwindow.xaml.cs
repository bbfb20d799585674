/*
 * Shows a list of ProjectFailures, which is set as the window's data context, and lets the user
 * drag the window with the left mouse button and close it with the exit button.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    public partial class SystemVerificationWindow : Window
    {
        public SystemVerificationWindow(List<ProjectFailures> failures)
        {
            this.DataContext = failures;
            this.InitializeComponent();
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






    }
}
