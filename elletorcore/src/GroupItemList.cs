/*
 * Holds the catalog of groups fetched from the "groups" endpoint and exposes the subset that
 * passes a text search and a set of toggled filter terms. The full list lives in Source, and
 * FilterItems rebuilds FilteredItems from it. ToggleFilter and user changes call FilterItems
 * themselves; after setting Search, a caller has to call it. Loading runs asynchronously: the
 * constructor starts it, and each user-change message both refetches and re-marks which groups
 * that user can download. Without a connection, Source starts empty and nothing is fetched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using elletor.core.Utils;
using GalaSoft.MvvmLight.Messaging;

namespace elletor.core
{
    public class GroupItemList
    {
        public ObservableCollection<GroupItem> FilteredItems { get; set; } = new ObservableCollection<GroupItem>();
        public ObservableCollection<string> Filters { get; set; } = new ObservableCollection<string>();

        public GroupItemList(bool hasInternetConnection)
        {
            if (hasInternetConnection)
            {
                LoadGroups();
            }
            else
            {
                Source = new List<GroupItem>();
                FilteredItems = new ObservableCollection<GroupItem>();   
            }
            Messenger.Default.Register<LoggedInUserChangedMessage>(this, (action) => UpdateAllGroupsUserChanged(action.user), false);
            
        }

        private async Task LoadGroups()
        {
            this.Source = await Populate();
            // Passes isFirstTime so this update only marks the groups and does not start another
            // fetch; otherwise every load would trigger the next one endlessly.
            this.UpdateAllGroupsUserChanged(LoginResponse.User, true);
        }

        public void UpdateAllGroupsUserChanged(User user, bool isFirstTime = false)
        {
            // On a user change the groups are fetched again in the background while this loop
            // still marks the current Source. Before the first fetch completes there is none; that
            // fetch marks its groups for the user logged in then.
            if (!isFirstTime) LoadGroups();
            if (this.Source == null) return;
            foreach (GroupItem group in this.Source)
            {
                // A premium group is downloadable only by a premium user, and any other group by
                // any logged-in user; with no user, nothing is downloadable.
                if (user != null)
                {
                    if (group.Premium) group.CanUserDownload = user.IsPremium;
                    else group.CanUserDownload = true;
                }
                else
                {
                    group.CanUserDownload = false;
                }
            }
            this.FilterItems();
        }
        private async Task<List<GroupItem>> Populate()
        {
            List<GroupItem> items = new List<GroupItem>();

            List<GroupItem> groups = await Api.Fetch<List<GroupItem>>("groups");
            foreach (GroupItem group in groups)
            {
                if (group.Premium)
                {
                    group.isPremium = Visibility.Visible;
                }
                else
                {
                    group.isPremium = Visibility.Collapsed;
                }
                // Builds the display text of manufacturer names; for example, names A and B give
                // "A, B".
                group.ManufacturersConcat = string.Join(", ", group.Manufacturers.Select(x => x.Name).ToList());
                items.Add(group);
            }
            return items;
        }

        public List<GroupItem> Source { get; set; }

        public string Search { get; set; }

        public void FilterItems()
        {
            this.FilteredItems.Clear();
            if (Source == null) return;
            
            // An item is kept only if it matches the search text and every toggled filter term;
            // checkSearchFilter returns true on a mismatch, so a true result drops the item.
            this.Source.ForEach(item => {
                // check search
                if (!string.IsNullOrEmpty(Search))
                {
                    if (checkSearchFilter(item, Search)) return;
                }

                // check filters
                if (Filters.Count > 0)
                {
                    if (Filters.Any(filter => checkSearchFilter(item, filter))) return;
                }

                this.FilteredItems.Add(item);
            });
        }

        public void ToggleFilter(string filter)
        {
            // Adds an absent term or removes a present one, then reapplies the filtering at once.
            if (Filters.Contains(filter)) Filters.Remove(filter);
            else Filters.Add(filter);
            FilterItems();
        }

        
        private bool checkSearchFilter(GroupItem item, string search)
        {
            // RemoveDiacritics is applied to both the term and each field before the substring
            // test, and this returns true only when none of the name, the description, the tag
            // descriptions or the keywords contains the term.
            return !item.Name.RemoveDiacritics().Contains(search.RemoveDiacritics()) && !item.Description.RemoveDiacritics().Contains(search.RemoveDiacritics()) && !item.Tags.Any(x => x.Description.RemoveDiacritics().Contains(search.RemoveDiacritics())) && !item.Keywords.Any(x => x.RemoveDiacritics().Contains(search.RemoveDiacritics()));
        }
    }
}
