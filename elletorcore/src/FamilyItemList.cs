using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using elletor.core.Utils;
using GalaSoft.MvvmLight.Messaging;

namespace elletor.core
{
    /// <summary>
    /// The families of the "Importar famílias" pane: the catalogue from the API, narrowed by the
    /// search text and the active filters (terms, tags, manufacturers) as GroupItemList does, shown
    /// listSize at a time.
    /// </summary>
    public class FamilyItemList : INotifyPropertyChanged
    {
        /// <summary>
        /// The favourites of the logged-in user, kept in step by the family cards.
        /// </summary>
        public static ObservableCollection<FamilyItem> FavoriteItems { get; set; } = new ObservableCollection<FamilyItem>();

        /// <summary>
        /// Every family that passes the search and the filters.
        /// </summary>
        public ObservableCollection<FamilyItem> FilteredItems { get; set; } = new ObservableCollection<FamilyItem>();

        private ObservableCollection<FamilyItem> _FilteredItemsLimited = new ObservableCollection<FamilyItem>();

        /// <summary>
        /// The first listSize of FilteredItems, the ones the pane shows.
        /// </summary>
        public ObservableCollection<FamilyItem> FilteredItemsLimited
        {
            get { return _FilteredItemsLimited; }
            set { _FilteredItemsLimited = value; OnNotifyPropertyChanged(); }
        }

        public ObservableCollection<string> Filters { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// The typed search terms among the filters (the others are tags and manufacturers).
        /// </summary>
        public ObservableCollection<string> ListSearch { get; set; } = new ObservableCollection<string>();

        public List<FamilyItem> Source { get; set; }

        public string Search { get; set; }

        public int listSize { get; set; } = 50;

        public FamilyItemList(bool hasInternetConnection)
        {
            if (hasInternetConnection)
                LoadFamilies();
            else
                Source = new List<FamilyItem>();
            Messenger.Default.Register<LoggedInUserChangedMessage>(this, (action) => UpdateAllFamiliesUserChanged(action.user), false);
        }

        private async Task LoadFamilies()
        {
            var items = await Api.Fetch<List<FamilyItem>>("families");
            foreach (var family in items)
                family.isPremium = family.Premium ? Visibility.Visible : Visibility.Collapsed;
            Source = items;
            UpdateAllFamiliesUserChanged(LoginResponse.User);
        }

        /// <summary>
        /// Premium families are downloadable only by premium users, free ones by any logged-in
        /// user; the user's favourites are marked.
        /// </summary>
        public void UpdateAllFamiliesUserChanged(User user)
        {
            if (Source == null) return;
            FavoriteItems.Clear();
            foreach (var family in Source)
            {
                family.CanUserDownload = user != null && (!family.Premium || user.IsPremium);
                family.isFavorite = user?.Favorites?.Any(x => x.Id == family.Id) == true;
                if (family.isFavorite) FavoriteItems.Add(family);
            }
            FilterItems();
        }

        /// <summary>
        /// An item is kept only if it matches the search text and every active filter.
        /// </summary>
        public void FilterItems()
        {
            FilteredItems.Clear();
            Source?.ForEach(item =>
            {
                if (!string.IsNullOrEmpty(Search) && checkSearchFilter(item, Search)) return;
                if (Filters.Any(filter => checkSearchFilter(item, filter))) return;
                FilteredItems.Add(item);
            });
            FilteredItemsLimited = new ObservableCollection<FamilyItem>(FilteredItems.Take(listSize));
        }

        public void FilterFavorite()
        {
            FilteredItems.Clear();
            Source?.Where(x => x.isFavorite).ToList().ForEach(FilteredItems.Add);
            FilteredItemsLimited = new ObservableCollection<FamilyItem>(FilteredItems.Take(listSize));
        }

        public void ToggleFilter(string filter)
        {
            if (Filters.Contains(filter)) Filters.Remove(filter);
            else Filters.Add(filter);
            FilterItems();
        }

        public void LoadMoreItems()
        {
            listSize += 50;
            FilteredItemsLimited = new ObservableCollection<FamilyItem>(FilteredItems.Take(listSize));
        }

        /// <summary>
        /// True when the text is absent from name, description, tags and manufacturer alike;
        /// accents are ignored.
        /// </summary>
        private bool checkSearchFilter(FamilyItem item, string search)
        {
            string text = search.RemoveDiacritics();
            return !(item.Name ?? "").RemoveDiacritics().Contains(text) && !(item.Description ?? "").RemoveDiacritics().Contains(text)
                && !item.Tags.Any(x => (x.Description ?? "").RemoveDiacritics().Contains(text)) && !(item.Manufacturer?.Name ?? "").RemoveDiacritics().Contains(text);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
