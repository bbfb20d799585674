/*
 * Prepares the data for creating views per room. Each supplied Room is wrapped in a checkable
 * RoomDataContext. Four default view templates (plan, 3D isometric and two sections) are offered,
 * each with its own scale and name suffix. A SelectAll toggle pushes its value to every room item,
 * while the plain boolean options raise no change events.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Runtime.CompilerServices;

namespace elletor.core {
    public class ViewPerRoomDataContext : INotifyPropertyChanged {

        public Document Document { get; set; }

        public ObservableCollection<RoomDataContext> Rooms { get; set; }

        // IsHidraulic
        public bool IsHidraulic { get; set; } = true;
        
        // IsElectric
        public bool IsElectric { get; set; } = true;
        
        // ReplaceWithSameName
        public bool ReplaceWithSameName { get; set; } = false;
        
        // HideSectionsInPlan
        public bool HideSectionsInPlan { get; set; } = true;
        
        // SelectAll
        private bool _selectAll = true;
        /// <summary>
        /// Acts only when the value actually changes, then notifies and copies the new value onto
        /// every room. Checking or unchecking a single room never updates this flag.
        /// </summary>
        public bool SelectAll {
            get => _selectAll;
            set {
                if (_selectAll != value) {
                    _selectAll = value;
                    OnNotifyPropertyChanged();
                    UpdateAllItemsCheckedState();
                }
            }
        }

        // UpdateAllItemsCheckedState
        private void UpdateAllItemsCheckedState() {
            // Requires Rooms to be non-null, which the constructor ensures. Rooms that already
            // match the new value raise nothing, because RoomDataContext.IsChecked only notifies
            // on a change.
            foreach (var item in Rooms) {
                item.IsChecked = _selectAll;
            }
        }

        // ViewTemplates
        public ObservableCollection<ViewTemplatePerRoom> ViewTemplates { get; set; }

        /// <summary>
        /// Every room starts checked, which matches the initial SelectAll value of true. The list
        /// is sorted by the name copied from Room.Name, using the default string comparer.
        /// </summary>
        public ViewPerRoomDataContext(List<Room> rooms, Document doc) {
            Document = doc;
            Rooms = new ObservableCollection<RoomDataContext>(
                rooms.Select(
                       x => new RoomDataContext {
                           IsChecked = true,
                           Name = x.Name,
                           Room = x
                       }
                   )
                   .OrderBy(x => x.Name)
                   .ToList()
            );

            // All four templates start checked at scale 20 with an empty prefix; each carries its
            // own suffix.
            ViewTemplates = new ObservableCollection<ViewTemplatePerRoom>() { 
                new ViewTemplatePerRoom() { Name = "Planta Baixa", IsChecked = true, ViewScale = 20, Prefix = "", Suffix = "PLANTA" },
                new ViewTemplatePerRoom() { Name = "Isométrico (3D)", IsChecked = true, ViewScale = 20, Prefix = "", Suffix = "ISOMÉTRICO" },
                new ViewTemplatePerRoom() { Name = "Corte (Lado Maior)", IsChecked = true, ViewScale = 20, Prefix = "", Suffix = "FRONTAL 1" },
                new ViewTemplatePerRoom() { Name = "Corte (Lado Menor)", IsChecked = true, ViewScale = 20, Prefix = "", Suffix = "FRONTAL 2" }
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnNotifyPropertyChanged([CallerMemberName]string memberName = "") {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(memberName));
        }
    }

    public class RoomDataContext : INotifyPropertyChanged {

        public string Name { get; set; }

        // IsChecked
        private bool _isChecked;
        /// <summary>
        /// Raises PropertyChanged only on a real change, so setting the same value repeatedly stays
        /// silent.
        /// </summary>
        public bool IsChecked {
            get => _isChecked;
            set {
                if (_isChecked != value) {
                    _isChecked = value;
                    OnNotifyPropertyChanged();
                }
            }
        }

        public Room Room { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnNotifyPropertyChanged([CallerMemberName]string memberName = "") {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
