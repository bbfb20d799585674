using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// Picks the rooms and disciplines, then creates the per-room schedules or rewrites the room
    /// labels the existing schedules filter on.
    /// </summary>
    public partial class QuantitativeAndViewWindow : Window
    {
        private readonly UIDocument _uidoc;

        private readonly ViewPerRoomDataContext _dataContext;

        public QuantitativeAndViewWindow(UIDocument uidoc, ObservableCollection<string> parameterNames)
        {
            InitializeComponent();

            _uidoc = uidoc;

            // OfClass cannot take Room, so the collector asks for SpatialElement and the exact
            // type check keeps only rooms, leaving out areas and spaces. Unplaced rooms are not
            // filtered out here.
            List<Room> rooms = new FilteredElementCollector(uidoc.Document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(SpatialElement))
                .Where(e => e.GetType() == typeof(Room))
                .Cast<Room>()
                .ToList();

            _dataContext = new ViewPerRoomDataContext(rooms, uidoc.Document);
            DataContext = _dataContext;

            // With no rooms the window still opens with only this warning, and both buttons then
            // stop at the room check in HasChoices.
            if (rooms.Count == 0)
                noElementsWarning.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds a new list on each read, in the order of the data context's rooms.
        /// </summary>
        private List<Room> CheckedRooms => _dataContext.Rooms.Where(x => x.IsChecked).Select(x => x.Room).ToList();

        /// <summary>
        /// The room check comes before the discipline check, so only one message shows at a time.
        /// Once shown, the warning stays visible and a later failure only replaces its text.
        /// </summary>
        private bool HasChoices()
        {
            if (!_dataContext.Rooms.Any(x => x.IsChecked))
                txtWarning.Text = "Selecione pelo menos 1 ambiente!";
            else if (!_dataContext.IsHidraulic && !_dataContext.IsElectric)
                txtWarning.Text = "Selecione pelo menos 1 disciplina!";
            else
                return true;

            txtWarning.Visibility = Visibility.Visible;
            return false;
        }

        private void GenerateQuantitatives(object sender, RoutedEventArgs e)
        {
            if (!HasChoices()) return;
            QuantitativePerRoom.Generate(_uidoc, CheckedRooms, _dataContext.IsHidraulic, _dataContext.IsElectric);
            this.Close();
        }

        private void RefreshQuantitatives(object sender, RoutedEventArgs e)
        {
            if (!HasChoices()) return;
            UpdateQuantitatives.Update(_uidoc, CheckedRooms, _dataContext.IsHidraulic, _dataContext.IsElectric);
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
