/*
 * One pump type filter entry: Type holds its name and setting isChecked raises PropertyChanged,
 * while writing _isChecked directly changes the value silently.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace elletor.core
{
    public class PumpType: INotifyPropertyChanged
    {
        public string Type { get; set; }
        public bool _isChecked { get; set; }
        public bool isChecked { get { return _isChecked; } set { _isChecked = value; OnNotifyPropertyChanged("isChecked"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
