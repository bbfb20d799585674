/*
 * Code-behind for a pump card that opens its hyperlink externally and, from a button, shows a
 * modal GraphWindow for its PumpItem, whose mode depends on which list hosts the card.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace elletor.core.Components
{
    /// <summary>
    /// Interaction logic for BombaCard.xaml
    /// </summary>
    public partial class BombaCard : UserControl
    {
        public BombaCard()
        {
            InitializeComponent();
        }

        private void link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // An empty or missing URI only shows a notice; otherwise Process.Start receives the
            // URI text, and any exception is shown in a message box instead of being thrown.
            if (string.IsNullOrEmpty(e.Uri?.ToString())) { MessageBox.Show("link inexistente"); }
            else
            {
                try { System.Diagnostics.Process.Start(e.Uri.ToString()); }
                catch (Exception ex) { MessageBox.Show(ex.Message, "Não foi possível acessar o link"); }
            }
        }

        private void CalculateCurve(object sender, RoutedEventArgs e)
        {
            PumpItem item= this.DataContext as PumpItem;

            DependencyObject DepObj = sender as Button;
            // Climbs from the clicked button to the nearest ItemsControl, also stopping at the
            // tree root or at a parent that isn't a FrameworkElement, where the as-cast yields
            // null.
            while (DepObj != null && !(DepObj is System.Windows.Controls.ItemsControl) && VisualTreeHelper.GetParent(DepObj) != null)
            {
                DepObj = VisualTreeHelper.GetParent(DepObj) as FrameworkElement;

            }
            if (DepObj is ItemsControl)
            {
                // Cards hosted in PumpsBinding or PumpsPiscBinding get mode 0 and any other host
                // gets 1; if no ItemsControl was found, nothing opens.
                if (((ItemsControl)DepObj).Name == "PumpsBinding" || ((ItemsControl)DepObj).Name == "PumpsPiscBinding")
                {
                    GraphWindow gw = new GraphWindow(item, 0);
                    gw.ShowDialog();
                }
                else
                {
                    GraphWindow gw = new GraphWindow(item, 1);
                    gw.ShowDialog();
                }
            }
        }
    }
}
