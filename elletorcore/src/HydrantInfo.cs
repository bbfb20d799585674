/*
 * Holds one hydrant's input values as a bindable data object; only VazaoMin raises
 * PropertyChanged, so listeners see changes to it and to no other property.
 */
using System.Collections.Generic;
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
    public class HydrantInfo : INotifyPropertyChanged
    {
        public string Name { get; set; }      
        private double _VazaoMin;
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the new value equals the old one.
        /// </summary>
        public double VazaoMin
        {
            get => _VazaoMin;
            set
            {
                _VazaoMin = value;
                OnNotifyPropertyChanged();

            }
        }
        public ElementId ID { get; set; }
        public double PressaoMinH { get; set; }
        public double PressaoMinEsg { get; set; }
        public double DiamMangueira { get; set; }
        public double DiamEsguicho { get; set; }
        public double PerdaCargaMangueira { get; set; }
        /// <summary>
        /// These three lists are plain settable references; replacing them or changing their
        /// contents raises no notification.
        /// </summary>
        public List<double> E { get; set; }
        public List<double> DnI { get; set; }
        public List<double> LTotal { get; set; }
        public double HG { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills memberName with the calling member's name, so the call inside
        /// VazaoMin's setter reports "VazaoMin".
        /// </summary>
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));

    }
}
