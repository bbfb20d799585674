/*
 * Holds bindable settings for an above/below choice: a Revit document, a list of line type names,
 * a flag for each side, the selected line type for each side, and a numeric level for each side
 * exposed as text. Every property with a setter body raises PropertyChanged through
 * OnNotifyPropertyChanged. The level setters parse the incoming text and keep the old number when
 * parsing fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace elletor.core
{
    public class DashPipesDataContext:INotifyPropertyChanged
    {
        public Autodesk.Revit.DB.Document Document { get; set; }
        public List<string> LineTypes { get; set; }

        private bool _IsAbove { get;set; }
        public bool IsAbove 
        {
            get { return _IsAbove; }
            set { _IsAbove = value; OnNotifyPropertyChanged(); } 
        }

        public bool _IsBelow { get; set; }
        public bool IsBelow
        {
            get { return _IsBelow; }
            set { _IsBelow = value; OnNotifyPropertyChanged();}
        }

        private string _SelectedLineTypeAbove { get; set; }

        public string SelectedLineTypeAbove
        {
            get { return _SelectedLineTypeAbove; }
            set { _SelectedLineTypeAbove = value; OnNotifyPropertyChanged(); }
        }

        private string _SelectedLineTypeBelow { get; set; }

        public string SelectedLineTypeBelow
        {
            get { return _SelectedLineTypeBelow; }
            set { _SelectedLineTypeBelow = value; OnNotifyPropertyChanged(); }
        }

        public double _LevelBelow { get; set; }
        /// <summary>
        /// Exposed as text so a text box can bind to it, and double.Parse uses the current culture.
        /// On null or unparsable text the exception is only written to the console: _LevelBelow
        /// keeps its old value and no change is raised, so the shown text and the stored number can
        /// differ.
        /// </summary>
        public string LevelBelow
        {
            get { return _LevelBelow.ToString(); }
            set
            {
                try
                {
                    _LevelBelow = double.Parse(value);
                    OnNotifyPropertyChanged();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

        }
        public double _LevelAbove { get; set; }
        /// <summary>
        /// Same parse-or-keep rule as LevelBelow, applied to _LevelAbove.
        /// </summary>
        public string LevelAbove
        {
            get { return _LevelAbove.ToString(); }
            set
            {
                try
                {
                  _LevelAbove = double.Parse(value);
                    OnNotifyPropertyChanged();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            } 
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "IsAbove" when called
        /// from the IsAbove setter; the ?. skips the call when nothing is subscribed.
        /// </summary>
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
