/*
 * Holds a pressurizer's name, flow rate and pressure for two-way binding. Flow rate and pressure
 * each keep the text as typed alongside its parsed double. The string property accepts text that
 * parses in the current culture, and it clears to "" and 0 on null or empty input. Any other text
 * is ignored.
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
using System.Globalization;

namespace elletor.core
{
    public class PressurizerSystemInfo : INotifyPropertyChanged
    {
        public string NameP { get; set; }
        /// <summary>
        /// Name wraps NameP, so writing NameP directly skips the notification.
        /// </summary>
        public string Name
        {
            get => NameP;
            set
            {
                NameP = value;
                OnNotifyPropertyChanged();
            }
        }

        public double FlowRateD { get; set; }
        public string FlowRateP { get; set; } = "";
        public string FlowRate
        {
            get
            {
                return FlowRateP;
            }
            set
            {
                if (FlowRateP != value)
                {
                    // Parsing uses the current culture with NumberStyles.Number, so "1,5" gives
                    // 1.5 where comma is the decimal separator but 15 where comma is a group
                    // separator.
                    if (double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out double r))
                    {
                        FlowRateP = value;
                        FlowRateD = r;
                        OnNotifyPropertyChanged();

                    }
                    // TryParse fails on null or empty, so this branch never overlaps the one
                    // above. Text that neither parses nor is empty leaves FlowRateP and FlowRateD
                    // unchanged and raises nothing.
                    if (string.IsNullOrEmpty(value))
                    {
                        FlowRateP = "";
                        FlowRateD = 0;
                        OnNotifyPropertyChanged();
                    }

                }

            }
        }
        public double PressureD { get; set; }
        public string PressureP { get; set; } = "";
        public string Pressure
        {
            get
            {
                return PressureP;
            }
            set
            {
                // Pressure follows the same rules as FlowRate. Null input is normalized to "", so
                // the getter does not return null after a clear.
                if (PressureP != value)
                {
                    if (double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out double r))
                    {
                        PressureP = value;
                        PressureD = r;
                        OnNotifyPropertyChanged();

                    }
                    if (string.IsNullOrEmpty(value))
                    {
                        PressureP = "";
                        PressureD = 0;
                        OnNotifyPropertyChanged();
                    }

                }

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "") =>
       PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
}
