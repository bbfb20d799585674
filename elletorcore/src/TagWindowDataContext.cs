using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace elletor.core
{
    public class TagWindowDataContext: INotifyPropertyChanged
    {
        /// <summary>
        /// Existing tags that exist in the revit model.
        /// </summary>
        public Dictionary<int, string> Tags { get; set; }
        /// <summary>
        /// The systems
        /// </summary>
        public List<SystemTreeViewModel> PipingSystem { get; set; }

        /// <summary>
        /// Stores the pair as one value.
        /// </summary>
        private (int, string) _SelectedTag { get; set; }

        /// <summary>
        /// The current tag type to be placed with the tags
        /// </summary>
        public (int Id, string Value) SelectedTag
        {
            get { return _SelectedTag; }
            set { _SelectedTag = value; OnNotifyPropertyChanged(); }
        }

        private double _Scale;

        /// <summary>
        /// The scale for the created tags
        /// </summary>
        public double Scale
        {
            get { return _Scale; }
            // Raises a change on every set, even when the value is the same.
            set { _Scale = value; OnNotifyPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }

    }
}
