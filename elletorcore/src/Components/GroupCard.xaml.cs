/*
 * Code-behind for a group card whose arrows cycle an image slider through positions 0 to 3 and
 * write the position into the bound GroupItem; it also opens the card's hyperlink.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace elletor.core.Components
{
    /// <summary>
    /// Interaction logic for GroupCard.xaml
    /// </summary>
    public partial class GroupCard : UserControl
    {
        /// <summary>
        /// The position is kept per card instance, starts at 0 and is never read back from the
        /// item.
        /// </summary>
        private int sliderIndex;

        public GroupCard()
        {
            InitializeComponent();
        }

        private void link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Uri?.ToString())) { MessageBox.Show("link inexistente"); }
            else
            {
                try { System.Diagnostics.Process.Start(e.Uri.ToString()); }
                catch (Exception ex) { MessageBox.Show(ex.Message, "Não foi possível acessar o link"); }
            }
        }

        private void CheckFavorite(object sender, MouseButtonEventArgs e)
        {
        }

        private void goNext(object sender, MouseButtonEventArgs e)
        {
            GroupItem item = (sender as FrameworkElement).DataContext as GroupItem;

            sliderIndex++;

            // Wraps forward: from 3 the increment gives 4, which resets to 0.
            if (sliderIndex > 3) sliderIndex = 0;

            item.currentImgIndex = sliderIndex;

            // Marking the click handled keeps it from bubbling to elements that contain the arrow.
            e.Handled = true;
        }
        private void goBack(object sender, MouseButtonEventArgs e)
        {
            GroupItem item = (sender as FrameworkElement).DataContext as GroupItem;

            sliderIndex--;

            // Wraps backward: from 0 the decrement gives -1, which becomes 3.
            if (sliderIndex < 0) sliderIndex = 3;

            item.currentImgIndex = sliderIndex;

            e.Handled = true;

        }
    }
}
