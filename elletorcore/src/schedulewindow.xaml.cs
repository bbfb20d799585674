/*
 * Lists every schedule view of a Revit document as checkable items and exports the checked ones to
 * Excel through ExportExcelMethods. The constructor fills the list once from the document. The
 * export button gathers the checked items and either exports them and closes, or shows a warning.
 * A one-second DispatcherTimer hides that warning again, with its ticks counted in counter.
 */
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Autodesk.Revit.DB;

namespace elletor.core
{
    public partial class ScheduleWindow : Window
    {
       
        /// <summary>
        /// Ticks counted since the warning appeared; it goes back to 0 when the warning is hidden,
        /// so the next error starts a fresh count.
        /// </summary>
        private int counter = 0;
        public Document document;
        public UIDocument uidocument;

        private readonly DispatcherTimer dispatcherTimer = new DispatcherTimer();


        public ScheduleWindow(UIDocument uiDoc)
        {
            uidocument = uiDoc;
            document = uiDoc.Document;
            
            InitializeComponent();

            DisplaySchedules();

           
            
        }

        public void DisplaySchedules()
        {
            // Sorting by name before adding makes the list show the schedules alphabetically.
            var list = new FilteredElementCollector(document).OfClass(typeof(ViewSchedule))
               .OrderBy(x => x.Name)
               .ToList();

            // With no schedules the header is hidden and a warning is shown instead, and the list
            // stays empty.
            if (!list.Any())
            {
                selectHeader.Visibility = System.Windows.Visibility.Hidden;
                noElementsWarning.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                foreach (var schedule in list)
                {
                    ViewSchedule viewSchedule = schedule as ViewSchedule;
                    ScheduleItem item = new ScheduleItem() { Name = viewSchedule.Name, viewSchedule = viewSchedule };
                    mySchedules.Items.Add(item);
                }
            }
                
        }

        private void ExportarTabelas(object sender, RoutedEventArgs e)
        {
            // Only checked items are exported, ordered by name whatever order they were checked
            // in.
            var list = mySchedules.Items.OfType<ScheduleItem>().Where(x => x.IsChecked).OrderBy(x => x.Name).ToList();

            var selectedSchedules = list.Select(x=> x.viewSchedule).ToList();

            if(selectedSchedules.Count > 0)
            {
                ExportExcelMethods.ExportSchedules(uidocument, selectedSchedules);

                Close();
            }
            else
            {
                ShowError();
            }



            
        }


        private void selectAll_CheckedChanged(object sender, RoutedEventArgs e)
        {
            var newVal = selectAll.IsChecked == true;
            // A null (indeterminate) select-all state counts as unchecked and clears every item.
            mySchedules.Items.OfType<ScheduleItem>().ToList().ForEach(x => x.IsChecked = newVal);
        }
        private void item_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // This only ever sets select-all to true, once every item is checked; unchecking an
            // item does not clear it here.
            if (mySchedules.Items.OfType<ScheduleItem>().ToList().All(x => x.IsChecked)) selectAll.IsChecked = true;
        }

        private void ShowError()
        {
            txtWarning.Text = "Selecione pelo menos uma tabela!";
            txtWarning.Visibility = System.Windows.Visibility.Visible;
            dispatcherTimer.Start();
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            // Removing the handler before adding it keeps a single subscription when the error is
            // shown repeatedly, so each tick is counted once.
            dispatcherTimer.Tick -= DispatcherTimer_Tick;
            dispatcherTimer.Tick += DispatcherTimer_Tick;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Ticks one to four raise counter from 0 to 4, and the fifth resets it, hides the
            // warning and stops the timer.
            if (counter == 4)
            {
                counter = 0;
                txtWarning.Visibility = System.Windows.Visibility.Hidden;
                dispatcherTimer.Stop();
            }
            else
            {
                counter += 1;
            }
        }
    }

}
