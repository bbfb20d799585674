/*
 * Window for choosing rooms, view templates and disciplines; once all are chosen, it generates
 * views per room from the ViewPerRoomDataContext it was given. The create handler checks the
 * selections in a fixed order and shows the first missing one as a timed warning. When all are
 * present, it calls ViewsPerRooms.Generate with the context and closes the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace elletor.core
{
    public partial class ViewPerRoomWindow
    {
        private readonly DispatcherTimer dispatcherTimer = new DispatcherTimer();

        private int counter;

        private ViewPerRoomDataContext _dataContext;

        public ViewPerRoomWindow(ViewPerRoomDataContext dataContext)
        {
            InitializeComponent();

            _dataContext = dataContext;

            DataContext = _dataContext;

            // An empty room list shows the no-elements warning at once, but the window still
            // opens.
            if(dataContext.Rooms.Count == 0)
            {
                noElementsWarning.Visibility = Visibility.Visible;
            }
        }

        private void CreateViews(object sender, RoutedEventArgs e)
        {
            // The checks stop at the first failure, so only one warning shows: rooms, then view
            // templates, then at least one of isHidro or isElectric, where a null IsChecked counts
            // as unchecked.
            if(!_dataContext.Rooms.Any(x => x.IsChecked))
            {
                ShowError("Selecione pelo menos 1 ambiente!");
            }else if(!_dataContext.ViewTemplates.Any(x => x.IsChecked))
            {
                ShowError("Selecione pelo menos 1 tipo de vista!");
            }
            else if (!isHidro.IsChecked.GetValueOrDefault() && !isElectric.IsChecked.GetValueOrDefault())
            {
                ShowError("Selecione pelo menos 1 disciplina!");
            }
            else
            {
                ViewsPerRooms.Generate(_dataContext);
                this.Close();
            }

        }

        /// <summary>
        /// Each new message replaces the old text, and the timer hides the warning after about five
        /// one-second ticks.
        /// </summary>
        private void ShowError(string message)
        {
            txtWarning.Visibility = Visibility.Visible;
            txtWarning.Text = message;

            dispatcherTimer.Start();
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Tick += dispatcherTimer_Tick;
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

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The counter rises from 1 to 4 over four ticks; the fifth tick hides the warning,
            // resets the counter to 0 and stops the timer.
            if (this.counter == 4)
            {
                this.counter = 0;
                txtWarning.Visibility = Visibility.Hidden;
                this.dispatcherTimer.Stop();
            }
            else
            {
                this.counter += 1;
            }
        }
    }
}
