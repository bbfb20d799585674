/*
 * Shows a hydraulic memorial whose MemorialDataContext is also the binding source, and turns
 * button clicks into work on it and on the open Revit document. Clicks can recalculate through a
 * RevitTask, page in more items, select a section's elements, raise view-creation events for
 * pressures or sections, or export to Word. The task and both event objects are created once in
 * the constructor and reused on every click. When nothing is left to load, a warning appears and a
 * one-second DispatcherTimer hides it after five ticks.
 */
using Autodesk.Revit.DB;
using elletor.res;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;

namespace elletor.core
{
    /// <summary>
    /// Lógica interna para HidraulicMemorialWindow.xaml
    /// </summary>
    public partial class HidraulicMemorialWindow : Window
    {
        MemorialDataContext memorial;
        Autodesk.Revit.UI.UIDocument uidoc;

        CreatePressureViewEvent pressureViewEvent;
        CreateSectionsViewEvent sectionsViewEvent;

        /// <summary>
        /// Created once and handed to memorial.Recalculate on each click.
        /// </summary>
        readonly RevitTask recalculateTask;

        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// Counts timer ticks while the no-more-items warning is visible.
        /// </summary>
        int _counter;

        public HidraulicMemorialWindow(MemorialDataContext memorial, Autodesk.Revit.UI.UIDocument uiDoc)
        {
            InitializeComponent();
            DataContext = memorial;
            this.memorial = memorial;
            uidoc = uiDoc;

            recalculateTask = new RevitTask();
            pressureViewEvent = new CreatePressureViewEvent();
            sectionsViewEvent = new CreateSectionsViewEvent();
        }

        #region Button events
        private void Recalculate(object sender, RoutedEventArgs e)
        {
            memorial.Recalculate(recalculateTask);
        }

        private void LoadMoreItems(object sender, RoutedEventArgs e)
        {
            // More items are requested only while Source holds more entries than listSize.
            // Otherwise the warning path runs.
            if (memorial.Source.Count() > memorial.listSize)
                (DataContext as MemorialDataContext).LoadMoreItems();
            else
            {
                NoMoreItemsWarning.Visibility = Visibility.Visible;
                _dispatcherTimer.Start();
                _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                _dispatcherTimer.Tick += dispatcherTimer_Tick;
            }
        }

        private void ShowSection(object sender, RoutedEventArgs e)
        {
            // The clicked row's DataContext is the Section_Data whose elements are shown.
            // ShowElements brings them into view, and SetElementIds also selects them in Revit.
            var section = (sender as FrameworkElement).DataContext as Section_Data;
            var elmSet = new ElementSet();
            section.Elements.ForEach(x => elmSet.Insert(x));
            uidoc.ShowElements(elmSet);
            uidoc.Selection.SetElementIds(section.Elements.Select(x => x.Id).ToList());
        }

        private void ShowElementSections(object sender, RoutedEventArgs e)
        {
            var element = (sender as FrameworkElement).DataContext as SanitaryUnitMemorial;
            // The sections view is not built here. The clicked unit is passed to the event object,
            // which does that work.
            sectionsViewEvent.Raise(element);
        }

        private void ShowPressures(object sender, RoutedEventArgs e)
        {
            pressureViewEvent.Raise(memorial.Source);
        }

        private void ShowElementPressures(object sender, RoutedEventArgs e)
        {
            var element = (sender as FrameworkElement).DataContext as SanitaryUnitMemorial;
            // Wraps the single clicked unit in a new collection so the same event that handles the
            // whole Source also handles one unit.
            pressureViewEvent.Raise(new System.Collections.ObjectModel.ObservableCollection<SanitaryUnitMemorial>() { element });
        }

        private void ExportMemorialWord(object sender, RoutedEventArgs e)
        {
            // The dialog opens on the Desktop and accepts .docx and .doc names.
            var save = new SaveFileDialog { Filter = "Word File (.docx ,.doc)|*.docx;*.doc", InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) };
            if (save.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
            {
                // Export runs only on OK. If Source or WaterDistributionData is null, the
                // null-conditional passes null instead of a list.
                ExportMemorialData.ExportToWord(memorial.Source?.ToList(), save.FileName, memorial.WaterDistributionData?.ToList());
            }
        }
        #endregion

        #region Window events
        /// <summary>
        /// Native user32 call used to move another window to the foreground.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            // Drops the data and event references and forces a collection before the window
            // closes.
            memorial = null;
            pressureViewEvent = null;
            sectionsViewEvent = null;
            GC.Collect();
            Close();
        }

        private void ButtonMinimize(object sender, RoutedEventArgs e)
        {
            // Brings Revit's main window to the front and leaves this window as it is.
            SetForegroundWindow(uidoc.Application.MainWindowHandle);
        }
        #endregion

        // Warning window
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The counter goes 0 to 4 over the first four ticks, and the fifth tick resets it,
            // hides the warning and stops the timer. At a one-second interval that is about five
            // seconds.
            if (_counter == 4)
            {
                _counter = 0;
                NoMoreItemsWarning.Visibility = Visibility.Hidden;
                _dispatcherTimer.Stop();
            }
            else
                _counter += 1;
        }
    }
}
