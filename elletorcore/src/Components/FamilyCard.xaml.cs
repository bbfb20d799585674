/*
 * Code-behind for a family card that opens its hyperlink, shows a drop shadow on hover and toggles
 * its FamilyItem as a favorite. Toggling edits the shared FamilyItemList.FavoriteItems list and
 * records pending changes, relative to the favorites in LoginResponse.User, in
 * FamilyFavorites.AddedItems and RemovedItems.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Navigation;

namespace elletor.core.Components
{
    /// <summary>
    /// Interaction logic for FamilyCard.xaml
    /// </summary>
    public partial class FamilyCard : UserControl
    {
        public FamilyCard()
        {
            InitializeComponent();
        }
        private void link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // An empty URI shows a notice, and a failing Process.Start is reported in a message
            // box rather than thrown.
            if (string.IsNullOrEmpty(e.Uri?.ToString()))
            {
                MessageBox.Show("link inexistente");
            }
            else
            {
                try
                {
                    System.Diagnostics.Process.Start(e.Uri.ToString());
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message,"Não foi possível acessar o link");
                }
            }
        }

        private void CheckFavorite(object sender, RoutedEventArgs e)
        {
            FamilyItem item = this.DataContext as FamilyItem;
            
            // Items are matched by Id, so checking a family that is already listed changes
            // nothing.
            if (!FamilyItemList.FavoriteItems.Any(x => x.Id == item.Id))
            {
                item.isFavorite = true;
                FamilyItemList.FavoriteItems.Add(item);

                // The Id moves out of RemovedItems into AddedItems, so it is never pending in
                // both, and re-checking after an uncheck cancels the removal.
                if (!FamilyFavorites.AddedItems.Contains(item.Id))
                {
                    if (FamilyFavorites.RemovedItems.Contains(item.Id)) FamilyFavorites.RemovedItems.Remove(item.Id);
                    FamilyFavorites.AddedItems.Add(item.Id);
                }
            }
        }

        private void UncheckFavorite(object sender, RoutedEventArgs e)
        {
            FamilyItem item = this.DataContext as FamilyItem;
            item.isFavorite = false;

            // Only a favorite already saved for the user becomes a pending removal; an Id that was
            // only added locally is just dropped from AddedItems.
            if (LoginResponse.User.Favorites.Any(x => x.Id == item.Id)) FamilyFavorites.RemovedItems.Add(item.Id);

            if (FamilyFavorites.AddedItems.Contains(item.Id)) FamilyFavorites.AddedItems.Remove(item.Id);

            FamilyItemList.FavoriteItems.Remove(item);
        }

        private void MouseOver(object sender, MouseEventArgs e)
        {
            // Hover gives MyBorder a soft shadow; leaving replaces it with a shadow of zero blur,
            // depth and opacity.
            MyBorder.Effect = new DropShadowEffect()
            {
                BlurRadius = 5,
                ShadowDepth = 2,
                Opacity = 0.55
            };
        }

        private void NotMouseOver(object sender, MouseEventArgs e)
        {
            MyBorder.Effect = new DropShadowEffect()
            {
                BlurRadius = 0,
                ShadowDepth = 0,
                Opacity = 0
            };
        }
    }
}
