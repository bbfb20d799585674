/*
 * Code-behind for a dockable Revit panel that browses families and groups through the context
 * returned by FamilyPageDataContext.GetInstance. Search text, tag chips and manufacturer chips
 * feed the familyList and groupList filters, and the selected tab decides which list is
 * refiltered. The constructor binds the chip and checkbox controls to collections, so the handlers
 * only change those collections and the bound UI follows. Clicking a family, or pressing the group
 * import button, passes download data to an import event object through Raise. Group selection is
 * kept both in each GroupItem's isChecked flag and in selectedGroupsNames, which is shown as
 * chips.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.Revit.UI;
using System.Windows.Threading;
using elletor.core.Components;

namespace elletor.core
{
    public partial class FamilyPage : IDisposable, IDockablePaneProvider
    {
        /// <summary>
        /// The same context object is also set as DataContext, so XAML bindings and these handlers
        /// act on the same lists.
        /// </summary>
        private readonly FamilyPageDataContext _dataContext;
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();
        private int _counter;
        private readonly ImportFamilyEvent _importFamilyEvent;
        private readonly ImportGroupEvent _importGroupEvent;

        public FamilyPage()
        {
            InitializeComponent();

            var dataContext = FamilyPageDataContext.GetInstance();

            DataContext = dataContext;
            _dataContext = dataContext;
            // The handlers below pass import data to these two objects through Raise rather than
            // importing anything here.
            _importFamilyEvent = new ImportFamilyEvent();
            _importGroupEvent = new ImportGroupEvent();

            // These bindings use a direct Source; the selected-group chips show
            // selectedGroupsNames, which GroupChecked, GroupUnchecked and UncheckGroupFromText
            // keep in step with the checkboxes.
            selectedGroupItems.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = selectedGroupsNames });

            // The group checkboxes list only groups that pass the current group filter, and the
            // active filter chips show familyList.Filters, which both tabs add to.
            groupsCheckboxes.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = dataContext.groupList.FilteredItems });

            activeFiltersItems.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = dataContext.familyList.Filters });
        }

        public void Dispose()
        {
            // Disposing only resets familyList.listSize to 50, the same field that LoadMoreItems
            // compares against.
            _dataContext.familyList.listSize = 50;
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this; // the user interface element of the panel
            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Right; // initial docking position
        }

        private void TabChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from nested selectors such as lists or combo boxes,
            // so only a change raised by a TabControl resets the search.
            if (e.Source is TabControl)
            {
                // Both lists lose their search text and filters, and then only the list of the
                // newly selected tab is refiltered.
                _dataContext.familyList.Search = string.Empty;
                _dataContext.groupList.Search = string.Empty;
                this.searchBar.Clear();
                _dataContext.familyList.Filters.Clear();
                _dataContext.groupList.Filters.Clear();
                if (FamilyGroupTabControl.SelectedIndex == 0)
                {
                    _dataContext.familyList.FilterItems();
                }
                else
                {
                    // On the group tab every tag is also unchecked, so no tag stays marked after
                    // its filter was cleared.
                    foreach (var tag in _dataContext.familyTagList.TagList)
                        tag.isChecked = false;
                    _dataContext.groupList.FilterItems();
                }
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The timer ticks once a second. The counter reaches 4 after four ticks, and the fifth
            // tick hides the warning, resets the counter to 0 and stops the timer, so the warning
            // shows for about five seconds.
            if (_counter == 4)
            {
                _counter = 0;
                NoMoreItemsWarning.Visibility = Visibility.Hidden;
                _dispatcherTimer.Stop();
            }
            else
            {
                _counter += 1;
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel pages searchedscrollviewer sideways: a positive Delta (wheel up) pages
            // left, and anything else pages right. Marking the event handled stops it from also
            // scrolling an outer view.
            if ((sender as ScrollViewer).IsMouseOver)
            {
                if (e.Delta > 0)
                    searchedscrollviewer.PageLeft();
                else
                    searchedscrollviewer.PageRight();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pressing Enter commits the search text as a filter. HandleSearchIconClick runs the same
        /// steps, except that on blank text it also clears groupList.Filters.
        /// </summary>
        public void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // uncheck filters
                FilterBtn.IsChecked = false;
                // add item to the filter if it is not blank
                string newFilter = System.Text.RegularExpressions.Regex.Replace(_dataContext.familyList.Search, @"\s+", " ");
                // The regex has already collapsed each run of whitespace to one space, and
                // trimming then turns "  wall   lamp " into "wall lamp"; both lists and the search
                // bar get that text.
                _dataContext.familyList.Search = newFilter.Trim();
                _dataContext.groupList.Search = newFilter.Trim();
                searchBar.Text = _dataContext.familyList.Search;
                // clear if search is empty
                if (string.IsNullOrWhiteSpace(_dataContext.familyList.Search))
                {
                    _dataContext.familyList.Search = string.Empty;
                    _dataContext.groupList.Search = string.Empty;
                    this.searchBar.Clear();
                    _dataContext.familyList.Filters.Clear();
                    if (FamilyGroupTabControl.SelectedIndex == 0)
                        _dataContext.familyList.FilterItems();
                    else
                        _dataContext.groupList.FilterItems();
                }
                else if (!_dataContext.familyList.Filters.Contains(_dataContext.familyList.Search))
                {
                    // Text already in familyList.Filters is skipped, so committing it twice adds
                    // no duplicate chip. New text is recorded in ListSearch, the list is
                    // refiltered, and only then is the text added to Filters.
                    _dataContext.familyList.ListSearch.Add(_dataContext.familyList.Search);
                    if (FamilyGroupTabControl.SelectedIndex == 0)
                    {
                        _dataContext.familyList.FilterItems();
                        _dataContext.familyList.Filters.Add(_dataContext.familyList.Search);
                    }
                    else
                    {
                        _dataContext.groupList.FilterItems();
                        // On the group tab the text goes into both filter lists, because the chips
                        // are bound to familyList.Filters.
                        _dataContext.familyList.Filters.Add(_dataContext.familyList.Search);
                        _dataContext.groupList.Filters.Add(_dataContext.familyList.Search);
                    }
                }
            }
        }

        public void HandleSearchIconClick(object sender, MouseButtonEventArgs e)
        {
            // uncheck filters
            FilterBtn.IsChecked = false;
            // add item to the filter if it is not blank
            string newFilter = System.Text.RegularExpressions.Regex.Replace(_dataContext.familyList.Search, @"\s+", " ");
            _dataContext.familyList.Search = newFilter.Trim();
            _dataContext.groupList.Search = newFilter.Trim();
            searchBar.Text = _dataContext.familyList.Search;
            // clear if search is empty
            if (string.IsNullOrWhiteSpace(_dataContext.familyList.Search))
            {
                _dataContext.familyList.Search = string.Empty;
                _dataContext.groupList.Search = string.Empty;
                this.searchBar.Clear();
                _dataContext.familyList.Filters.Clear();
                _dataContext.groupList.Filters.Clear();
                if (FamilyGroupTabControl.SelectedIndex == 0)
                    _dataContext.familyList.FilterItems();
                else
                    _dataContext.groupList.FilterItems();
            }
            else if (!_dataContext.familyList.Filters.Contains(_dataContext.familyList.Search))
            {
                _dataContext.familyList.ListSearch.Add(_dataContext.familyList.Search);
                if (FamilyGroupTabControl.SelectedIndex == 0)
                {
                    _dataContext.familyList.FilterItems();
                    _dataContext.familyList.Filters.Add(_dataContext.familyList.Search);
                }
                else
                {
                    _dataContext.groupList.FilterItems();
                    _dataContext.familyList.Filters.Add(_dataContext.familyList.Search);
                    _dataContext.groupList.Filters.Add(_dataContext.familyList.Search);
                }
            }
        }
        /// <summary>
        /// The chip's DataContext holds its filter string, and that string is passed to
        /// ToggleFilter on both lists.
        /// </summary>
        private void UncheckSearchItem(object sender, MouseButtonEventArgs e)
        {
            var searchedItem = (sender as FrameworkElement)?.DataContext as string;

            _dataContext.familyList.ToggleFilter(searchedItem);
            _dataContext.groupList.ToggleFilter(searchedItem);

            if (FamilyGroupTabControl.SelectedIndex == 0)
            {
                // On the family tab, a chip that matches a tag description unchecks that tag.
                // First throws when no tag matches, and the catch then treats the chip as search
                // text: it removes it from ListSearch, clears the search and refilters.
                try
                {
                    FamilyTag tag = _dataContext.familyTagList.TagList.First(x => x.Description == searchedItem);
                    tag.isChecked = false;

                    // If the only remaining filter is the current search text, Filters is emptied
                    // while FilterItems runs, and the search text is then added back as the single
                    // chip.
                    if (_dataContext.familyList.Filters.Count == 1 && _dataContext.familyList.Filters[0] == _dataContext.familyList.Search)
                    {
                        _dataContext.familyList.Filters.Clear();
                        _dataContext.familyList.FilterItems();
                        _dataContext.familyList.Filters.Add(_dataContext.familyList.Search);
                    }
                }
                catch
                {
                    _dataContext.familyList.ListSearch.Remove(searchedItem);
                    this.searchBar.Text = string.Empty;
                    _dataContext.familyList.Search = string.Empty;
                    _dataContext.familyList.FilterItems();
                }
            }
            else
            {
                // On the group tab, removing a chip clears the search text and refilters the
                // groups.
                _dataContext.familyList.Search = string.Empty;
                _dataContext.groupList.Search = string.Empty;
                this.searchBar.Clear();
                _dataContext.groupList.FilterItems();
            }
        }

        private void HandleFilterByTag(object sender, RoutedEventArgs e)
        {
            // A sender whose DataContext is not a FamilyTag is ignored; the filter toggle button
            // is unchecked either way.
            var tag = ((FrameworkElement)sender).DataContext as FamilyTag;
            FilterBtn.IsChecked = false;
            if (tag != null)
                _dataContext.familyList.ToggleFilter(tag.Description);
        }

        private void LoadMoreItems(object sender, RoutedEventArgs e)
        {
            // When FilteredItems has no more entries than listSize, LoadMoreItems still runs, and
            // then the warning appears until the timer hides it.
            if (_dataContext.familyList.FilteredItems.Count() > _dataContext.familyList.listSize)
            {
                _dataContext.familyList.LoadMoreItems();
            }
            else
            {
                _dataContext.familyList.LoadMoreItems();
                NoMoreItemsWarning.Visibility = Visibility.Visible;
                _dispatcherTimer.Start();
                _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                _dispatcherTimer.Tick += dispatcherTimer_Tick;
            }
        }

        private void HandleFilterByManufacturer(object sender, MouseButtonEventArgs e)
        {
            var manufacturer = ((FrameworkElement)sender).DataContext as ManufacturerItem;
            FilterBtn.IsChecked = false;
            if (manufacturer != null)
                _dataContext.familyList.ToggleFilter(manufacturer.Name);
        }

        private void LoadFamily(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens for a null item or for a family the user may not download.
            // familyProperties holds the file name and then the latest download link.
            var family = ((FrameworkElement)sender).DataContext as FamilyItem;

            if (family != null && family.CanUserDownload)
            {
                List<string> familyProperties = new List<string>() { family.FileName, PublicMethods.GetLatestUriDownload(family.downloadLinks) };

                // Without a download link the message appears and nothing is imported.
                if (String.IsNullOrEmpty(familyProperties[1]))
                {
                    System.Windows.MessageBox.Show("Não foi possível baixar essa família devido a um erro no servidor");
                    return;
                }
                // Use is recorded before the import is raised, and isDownloaded becomes Visible as
                // soon as Raise has been called.
                UseInfo.AddFamilyUseInfo(family.Id);
                _importFamilyEvent.Raise(familyProperties);
                family.isDownloaded = Visibility.Visible;
            }

        }

        private void FilterFavorites(object sender, RoutedEventArgs e)
        {
            _dataContext.familyList.FilterFavorite();
        }
        private void UnfilterFavorites(object sender, RoutedEventArgs e)
        {
            // Unchecking the favourites toggle rebuilds the list with the normal FilterItems.
            _dataContext.familyList.FilterItems();
        }

        /// <summary>
        /// Holds the names of the checked groups in the order they were checked; entries are
        /// removed by name.
        /// </summary>
        private readonly ObservableCollection<string> selectedGroupsNames = new ObservableCollection<string>();

        private void GroupChecked(object sender, RoutedEventArgs e)
        {
            // A group the user may not download, or a missing GroupItem, makes the box uncheck
            // itself right away, so no name is added.
            var group = (sender as CheckBox)?.DataContext as GroupItem;
            if (group != null && group.CanUserDownload)
            {
                group.isChecked = true;
                selectedGroupsNames.Add(group.Name);
            }
            else
            {
                (sender as CheckBox).IsChecked = false;
            }
        }

        private void GroupUnchecked(object sender, RoutedEventArgs e)
        {
            var group = ((FrameworkElement)sender).DataContext as GroupItem;
            // The CanUserDownload test matches GroupChecked, because such groups were never added
            // to the names list.
            if (group != null && group.CanUserDownload)
            {
                group.isChecked = false;
                selectedGroupsNames.Remove(group.Name);
            }
        }

        private void UncheckGroupFromText(object sender, MouseButtonEventArgs e)
        {
            var groupName = ((FrameworkElement)sender).DataContext as string;

            // Searches every group, so a chip for a group hidden by the current filter is removed
            // too.
            var group = _dataContext.groupList.Source.FirstOrDefault(x => x.Name == groupName);
            if (group != null)
            {
                group.isChecked = false;
                selectedGroupsNames.Remove(group.Name);
            }
        }

        private void LoadGroups(object sender, RoutedEventArgs e)
        {
            // Every group in Source with isChecked true is imported, even if the current filter
            // hides it; a null Source gives an empty list. Each entry holds the name twice and
            // then the latest download link, and Raise runs even when the list is empty.
            var items = (_dataContext.groupList.Source ?? new List<GroupItem>()).Where(x => x.isChecked == true).ToList();
            var groupsToImport = new List<List<string>>();
            foreach (var group in items)
            {
                groupsToImport.Add(new List<string>() { group.Name, group.Name, PublicMethods.GetLatestUriDownload(group.downloadLinks) });
                UseInfo.AddGroupUseInfo(group.ID);
                group.isChecked = false;
            }
            _importGroupEvent.Raise(groupsToImport);
        }
    }
}
