/*
 * Holds a pump system's inputs and the head values derived from them, for binding. Setting
 * FlowRate derives ResidualPressure from the flow and the last DnI entry. If a positive
 * temperature is already known, it then takes DH from FluidMechanics.GetDh and sums HM = DH + HG +
 * ResidualPressure. Setting Temperature recomputes DH and HM from the flow already stored. DnI, E,
 * LTotal and HG should therefore be assigned before either text property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class PumpSystemInfo : INotifyPropertyChanged
    {
        private string _Name { get; set; }
        public string Name
        {
            get => _Name;
            set
            {
                // Null or empty throws ApplicationException, so the name is never set to either
                // through this property.
                if (string.IsNullOrEmpty(value))
                    throw new ApplicationException("Nome é obrigatório");
                _Name = value;
                OnNotifyPropertyChanged();
            }
        }
        public string ElementsUpstream { get; set; }
        private List<double> _DnI { get; set; }
        public List<double> DnI
        {
            get => _DnI;
            set
            {
                _DnI = value;
                OnNotifyPropertyChanged();
            }
        }
        public List<double> _E { get; set; }
        public List<double> E
        {
            get => _E;
            set
            {
                _E = value;
                OnNotifyPropertyChanged();
            }
        }
        public List<double> X { get; set; }
        public List<double> _LTotal { get; set; }
        public List<double> LTotal
        {
            get => _LTotal;
            set
            {
                // Notifies only when a different list reference is assigned; changing the current
                // list's contents raises nothing.
                if (_LTotal != value)
                {
                    _LTotal = value;
                    OnNotifyPropertyChanged();
                }
            }
        }
        public double _HG { get; set; }
        public double HG
        {
            get => _HG;
            // HG's own setter raises no notification; only writes through HG_Rounded do.
            set => _HG = value;

        }
        public double HG_Rounded
        {
            get
            {
                return Math.Round(HG, 2);
            }
            set
            {
                if (HG != value)
                {
                    HG = value;
                    OnNotifyPropertyChanged();
                }
            }
        }
        public double _DH { get; set; }
        public double DH
        {
            get => _DH;
            set
            {
                // DH goes through DH_Rounded, which stores the raw value in _DH and notifies
                // DH_Rounded only when the value changed. DH itself is then notified on every
                // assignment; HM does the same.
                DH_Rounded = value;
                OnNotifyPropertyChanged();
            }

        }
        /// <summary>
        /// Rounding happens only on read: setting 1.2345 stores 1.2345, and the getter returns
        /// 1.23.
        /// </summary>
        public double DH_Rounded
        {
            get
            {
                return Math.Round(DH, 2);
            }
            set
            {
                if (_DH != value)
                {
                    _DH = value;
                    OnNotifyPropertyChanged();
                }
            }
        }
        public double _HM { get; set; }
        public double HM
        {
            get => _HM;
            set
            {
                HM_Rounded = value;
                OnNotifyPropertyChanged();

            }
        }
        public double HM_Rounded
        {
            get
            {
                return Math.Round(HM, 2);
            }
            set
            {
                if (_HM != value)
                {
                    _HM = value;
                    OnNotifyPropertyChanged();
                }
            }
        }
        public double _ResidualPressure { get; set; }
        public double ResidualPressure
        {
            get => _ResidualPressure;
            set
            {
                _ResidualPressure = value;
                OnNotifyPropertyChanged();

            }
        }

        /// <summary>
        /// Unlike DH_Rounded, this setter writes through ResidualPressure, so whatever is assigned
        /// here becomes the stored residual pressure itself.
        /// </summary>
        public double ResidualPressure_Rounded
        {
            get
            {
                return Math.Round(ResidualPressure, 2);
            }
            set
            {
                if (ResidualPressure != value)
                {
                    ResidualPressure = value;
                    OnNotifyPropertyChanged();
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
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
                    // Text that fails to parse, including empty text, is ignored;
                    // PressurizerSystemInfo clears on empty instead.
                    if (double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out double r))
                    {
                        FlowRateP = value;
                        FlowRateD = r;
                        // Computes (Q/3600)² divided by 19.62 times the squared area π·d²/4 of the
                        // last DnI entry, so DnI must be non-null and non-empty. Example: Q = 36
                        // and d = 0.1 give 0.01² / (19.62 × 0.007854²) ≈ 0.0826.
                        ResidualPressure = FlowRateD / 3600 * FlowRateD / 3600 / (19.62 * Math.Pow(Math.PI * Math.Pow(DnI.Last(), 2) / 4, 2));
                        // The rounded setter assigns ResidualPressure, so this replaces the raw
                        // result with its 2-decimal value (0.0826 becomes 0.08), and HM below adds
                        // that rounded figure.
                        ResidualPressure_Rounded = Math.Round(ResidualPressure, 2);
                        // Until a temperature greater than zero has been parsed, only the residual
                        // pressure is updated, and DH and HM keep their earlier values.
                        if (!double.IsNaN(TemperatureD) && TemperatureD > 0)
                        {
                            DH = FluidMechanics.GetDh(FlowRateD, E, DnI, LTotal, TemperatureD);
                            HM = DH + HG + ResidualPressure;

                        }

                        OnNotifyPropertyChanged();

                    }
                }

            }
        }
        public double TemperatureD { get; set; }
        public string TemperatureP { get; set; } = "";
        public string Temperature
        {
            get
            {
                return TemperatureP;
            }
            set
            {
                if (TemperatureP != value)
                {
                    if (double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out double r))
                    {
                        TemperatureP = value;
                        TemperatureD = r;
                        // There is no flow guard here: before any flow is parsed, FlowRateD is 0
                        // and GetDh receives 0. HM uses ResidualPressure as FlowRate last left it.
                        DH = FluidMechanics.GetDh(FlowRateD, E, DnI, LTotal, TemperatureD);
                        HM = DH + HG + ResidualPressure;
                        OnNotifyPropertyChanged();

                    }
                }

            }
        }
        public double NPSHD { get; set; }
        public string NPSHP { get; set; }

        /// <summary>
        /// Only stores the text and its parsed value and feeds no calculation here. NPSHP starts as
        /// null rather than "".
        /// </summary>
        public string NPSH
        {
            get
            {
                return NPSHP;
            }
            set
            {
                if (NPSHP != value)
                {
                    if (double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out double r))
                    {
                        NPSHP = value;
                        NPSHD = r;
                        OnNotifyPropertyChanged();
                    }

                }

            }
        }
    }
}
