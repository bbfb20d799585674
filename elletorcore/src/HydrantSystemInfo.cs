/*
 * Pairs two HydrantInfo objects with system-level values; replacing FirstHydrant or SecondHydrant
 * raises PropertyChanged for that property, while the doubles are plain and silent.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using System.Windows.Controls;
using Autodesk.Revit.UI.Events;
using System.Windows;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using NPOI.SS.Formula.Functions;

namespace elletor.core
{
    public class HydrantSystemInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// The backing store is a private auto-property rather than a field; reads and writes go
        /// through the public wrapper below.
        /// </summary>
        private HydrantInfo _FirstHydrant { get; set; }
        /// <summary>
        /// Fires only when the reference is reassigned; edits made inside the referenced
        /// HydrantInfo show up only through that object's own event.
        /// </summary>
        public HydrantInfo FirstHydrant
        {
            get => _FirstHydrant;
            set
            {
                _FirstHydrant = value;
                OnNotifyPropertyChanged();
            }
        }
        private HydrantInfo _SecondHydrant { get; set; }
        public HydrantInfo SecondHydrant
        {
            get => _SecondHydrant;
            set
            {
                _SecondHydrant = value;
                OnNotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Setting these five values raises no notification.
        /// </summary>
        public double XH1H2 { get; set; }
        public double VazaoMinH2 { get; set; }
        public double VazaoMinTotal { get; set; }
        public double DH { get; set; }
        public double HM { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
}
