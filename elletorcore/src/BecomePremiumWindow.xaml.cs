/*
 * Sets a new ProductList as the window's data context, moves the window when it is dragged with
 * the left mouse button, and closes it on the exit button. Clicked hyperlinks are passed to
 * Process.Start, and a message box appears when a link is empty or cannot be opened.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace elletor.core
{
    public partial class BecomePremiumWindow : Window
    {
        public BecomePremiumWindow()
        {
            InitializeComponent();



            this.DataContext = new ProductList();
             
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

        private void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // A null Uri and an empty string both end here, so Process.Start is only reached with
            // a non-empty target.
            if (string.IsNullOrEmpty(e.Uri?.ToString()))
                MessageBox.Show("link inexistente");
            else
            {
                try
                {
                    Process.Start(e.Uri.ToString());
                }
                catch(Exception ex)
                {                   
                    // The exception message is shown to the user instead of leaving the event
                    // handler.
                    MessageBox.Show(ex.Message, "Não foi possível acessar o link");
                }               
            }
        }
    }
}
