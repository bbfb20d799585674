using System.ComponentModel;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace elletor.core
{
    /// <summary>
    /// One schedule in the export list of ScheduleWindow.
    /// </summary>
    public class ScheduleItem : INotifyPropertyChanged
    {
        public string Name { get; set; }

        public ViewSchedule viewSchedule { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // The event is raised only on a real change, so setting the same value again
                // notifies nothing.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnNotifyPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called from a setter, CallerMemberName fills in that property's name, here
        /// "IsChecked".
        /// </summary>
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
