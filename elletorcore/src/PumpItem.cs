using System;
using System.Collections.Generic;

namespace elletor.core
{
    /// <summary>
    /// A pump of the lists with its work point: the flow Q (m³/h) and head Hm (m) where its curve
    /// meets the system curve, and the power, efficiency and required NPSH there. The inputs of the
    /// system it was selected for are copied onto it for the curve window and the PDF.
    /// </summary>
    public class PumpItem
    {
        public PumpData Pump { get; set; }
        public double Q { get; set; }
        public double Hm { get; set; }
        public double Hg { get; set; }
        /// <summary>
        /// Power at the work point in CV.
        /// </summary>
        public double power { get; set; }
        /// <summary>
        /// Efficiency at the work point in %.
        /// </summary>
        public double efficiency { get; set; }
        public double NPSHr { get; set; }
        /// <summary>
        /// Head loss of the system at the work point, in m, rounded to two decimals.
        /// </summary>
        public double perdaCarga { get; set; }
        public double NPSHInput { get; set; }
        public double TemperatureInput { get; set; }
        public List<double> roughness { get; set; }
        public List<double> diameter { get; set; }
        public List<double> lTotal { get; set; }
        public double HydrantXH1H2 { get; set; }
        public HydrantGraphInfo hydrantGraphInfo { get; set; }

        public double QRound => Math.Round(Q, 2);
        public double HmRound => Math.Round(Hm, 2);
        public double powerRound => Math.Round(power, 2);
        public double efficiencyRound => Math.Round(efficiency, 2);
        public double NPSHrRound => Math.Round(NPSHr, 2);
    }
}
