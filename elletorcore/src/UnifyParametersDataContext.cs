/*
 * Backs a parameter picker with three lists. The first is the full list of parameter names. The
 * second is a filtered copy that is rebuilt every time SearchText changes. The third is an ordered
 * list whose items can be shifted one place up or down. ParamName, SearchText and
 * FilteredAvailableParameters raise PropertyChanged so bound controls refresh, and reordering
 * relies on the collection events that ObservableCollection raises itself.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Runtime.CompilerServices;

namespace elletor.core {
    public class UnifyParametersDataContext : INotifyPropertyChanged {

        public Document Document { get; set; }

        // AvailableParameters
        public List<string> AvailableParameters { get; set; }

        // ParamName
        private string _paramName;
        public string ParamName {
            get => _paramName;
            set {
                _paramName = value;
                OnNotifyPropertyChanged();
            }
        }

        // FilteredAvailableParameters
        private ObservableCollection<string> _filteredAvailableParameters;
        public ObservableCollection<string> FilteredAvailableParameters {
            get => _filteredAvailableParameters;
            set {
                _filteredAvailableParameters = value;
                OnNotifyPropertyChanged();
            }
        }

        // SearchText
        private string _searchText;
        /// <summary>
        /// The setter notifies first and then filters, so FilteredAvailableParameters is replaced
        /// and announces its own change; AvailableParameters must already be set at that point.
        /// </summary>
        public string SearchText {
            get => _searchText;
            set {
                _searchText = value;
                OnNotifyPropertyChanged();
                FilterItems();
            }
        }

        public ObservableCollection<string> SortedParameters { get; set; }

        /// <summary>
        /// Matches by case-insensitive substring, using ToLower on both sides, so the search "mat"
        /// keeps both "Material" and "Format". A null or empty search copies the whole list back.
        /// </summary>
        private void FilterItems()
        {
            if (string.IsNullOrEmpty(SearchText)) {
                FilteredAvailableParameters = new ObservableCollection<string>(AvailableParameters);
            } else {
                FilteredAvailableParameters = new ObservableCollection<string>(AvailableParameters.Where(item => item.ToLower().Contains(SearchText.ToLower())));
            }
        }

        public void ClearSearch() {
            SearchText = "";
        }

        /// <summary>
        /// Shifts the item one slot toward the start. Lists of zero or one item are left alone, as
        /// is an item that is already first or is not found (IndexOf gives -1).
        /// </summary>
        public void MoveUp(string selectedString) {
            if (SortedParameters.Count <= 1) return;

            if (CanMoveUp(selectedString)) {
                var Index = SortedParameters.IndexOf(selectedString);
                SortedParameters.Move(Index, Index - 1);
            }
        }

        private bool CanMoveUp(string selectedString) {
            return SortedParameters.IndexOf(selectedString) > 0;
        }

        public void MoveDown(string selectedString) {
            if (SortedParameters.Count <= 1) return;

            if (CanMoveDown(selectedString)) {
                var Index = SortedParameters.IndexOf(selectedString);
                SortedParameters.Move(Index, Index + 1);
            }
        }

        /// <summary>
        /// A null selection is rejected up front. Otherwise an item can move down while it sits
        /// before the last slot: in [A, B, C], "B" is at index 1, which is below 2, so it moves and
        /// gives [A, C, B].
        /// </summary>
        private bool CanMoveDown(string selectedString) {
            if (selectedString is null) return false;
            return SortedParameters.IndexOf(selectedString) < SortedParameters.Count - 1;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnNotifyPropertyChanged([CallerMemberName]string memberName = "") {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
