using System.Collections.Generic;

namespace elletor.core
{
    /// <summary>
    /// The static part of a pump system: geometric height Hg (m) and the water's temperature (°C).
    /// </summary>
    public class SystemCoeficients
    {
        public double Hg { get; set; }
        public double Temperature { get; set; }
    }

    /// <summary>
    /// One pipe of a pump system: inner diameter and roughness (m) and X = 0.0826·L/D⁵, so that its
    /// head loss is f·X·Q² with Q in m³/s.
    /// </summary>
    public class PipeCoeficients
    {
        public double Diameter { get; set; }
        public double Roughness { get; set; }
        public double X { get; set; }
    }

    /// <summary>
    /// One hydrant's path for the hydrant pump: diameters (mm), total lengths (m), roughness (m),
    /// the minimum pressure at the hydrant (mca) and its geometric height (m).
    /// </summary>
    public class PumpSystemInfoCalculate
    {
        public List<double> diameter { get; set; }
        public List<double> lTotal { get; set; }
        public List<double> roughness { get; set; }
        public double pMin { get; set; }
        public double HG { get; set; }
    }
}
