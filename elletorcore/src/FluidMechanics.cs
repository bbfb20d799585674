using System;
using System.Collections.Generic;
using System.Linq;
using elletor.core.Utils;
using LiveCharts;
using LiveCharts.Defaults;

namespace elletor.core
{
    /// <summary>
    /// Head losses by Darcy-Weisbach, with the friction factor of Swamee-Jain (64/Re when laminar)
    /// from the pipe's roughness and inner diameter (m) and the water's viscosity at its
    /// temperature; and the work point where a pump's cubic head curve meets the system curve.
    /// </summary>
    public static class FluidMechanics
    {
        /// <summary>
        /// 8/(g·π²): a pipe's loss is f · 0.0826 · L/D⁵ · Q², with Q in m³/s.
        /// </summary>
        private const double LossFactor = 0.0826;

        /// <summary>
        /// Kinematic viscosity of water in m²/s (Poiseuille): 1.792e-6 at 0 °C, about 1.0e-6 at 20 °C.
        /// </summary>
        private static double Viscosity(double temperature)
        {
            return 1.792e-6 / (1 + 0.0337 * temperature + 0.000221 * temperature * temperature);
        }

        /// <summary>
        /// Darcy friction factor for a flow in m³/s. With no flow it is the fully rough value, so a
        /// loss coefficient stays finite.
        /// </summary>
        private static double Friction(double flow, double roughness, double diameter, double temperature)
        {
            double relative = roughness / diameter / 3.7;
            double reynolds = 4 * Math.Abs(flow) / (Math.PI * diameter * Viscosity(temperature));
            if (reynolds > 0 && reynolds < 2000)
                return 64 / reynolds;
            double log = Math.Log10(relative + (reynolds > 0 ? 5.74 / Math.Pow(reynolds, 0.9) : 0));
            return 0.25 / (log * log);
        }

        /// <summary>
        /// The system's loss coefficient Σ f·0.0826·L/D⁵ (m per (m³/s)²), with each friction factor
        /// taken at the given flow in L/min.
        /// </summary>
        public static double GetDHSum(double qBeforeinLPM, List<double> e, List<double> dinMeters, List<double> lEquivalente, double temperature)
        {
            double flow = qBeforeinLPM / 60000;
            double sum = 0;
            for (int i = 0; i < lEquivalente.Count; i++)
                sum += Friction(flow, e[i], dinMeters[i], temperature) * LossFactor * lEquivalente[i] / Math.Pow(dinMeters[i], 5);
            return sum;
        }

        /// <summary>
        /// The head loss in m of a flow in m³/h through the pipes.
        /// </summary>
        public static double GetDh(double flow, List<double> e, List<double> dnI, List<double> lTotal, double temperature)
        {
            return GetDHSum(flow * 1000 / 60, e, dnI, lTotal, temperature) * Math.Pow(flow / 3600, 2);
        }

        /// <summary>
        /// The head loss in m along a hydrant's path at 20 °C, each pipe with its own flow (m³/s) as
        /// Methods.PerdaDeCargaUnitaria takes it.
        /// </summary>
        public static double GetDHSumHydrant(List<double> flows, List<double> e, List<double> dnMeters, List<double> totalLength)
        {
            double sum = 0;
            for (int i = 0; i < totalLength.Count; i++)
                sum += Friction(flows[i], e[i], dnMeters[i], 20) * LossFactor * totalLength[i] * flows[i] * flows[i] / Math.Pow(dnMeters[i], 5);
            return sum;
        }

        /// <summary>
        /// 51 flows from 0 to maxFlow in 50 equal steps.
        /// </summary>
        public static List<double> Get50FlowSteps(double maxFlow)
        {
            return Enumerable.Range(0, 51).Select(i => maxFlow * i / 50).ToList();
        }

        /// <summary>
        /// A catalogue curve a·Q³ + b·Q² + c·Q + d at the flow q.
        /// </summary>
        internal static double Cubic(double a, double b, double c, double d, double q)
        {
            return a * q * q * q + b * q * q + c * q + d;
        }

        /// <summary>
        /// The work point of a pump on the system H = Hg + Σ f·X·Q². The cubic
        /// aH·Q³ + (bH − k)·Q² + cH·Q + dH − Hg = 0 is solved for the loss coefficient k of the last
        /// flow found, until the flow changes less than tol. The work point is the smallest positive
        /// real root up to the pump's maximum flow; null when the pump's shut-off head does not exceed
        /// Hg or there is no such root.
        /// </summary>
        public static PumpItem CalculateWorkPoint(PumpData pump, SystemCoeficients system, List<PipeCoeficients> pipes, double tol)
        {
            if (pump.dH <= system.Hg)
                return null;
            double q = pump.maxFlow / 2, k = 0;
            for (int i = 0; i < 100; i++)
            {
                double flow = q / 3600;
                k = pipes.Sum(p => Friction(flow, p.Roughness, p.Diameter, system.Temperature) * p.X) / (3600d * 3600d);
                double? root = MathUtils.Roots3rdDegree(pump.aH, pump.bH - k, pump.cH, pump.dH - system.Hg)
                    .Where(r => Math.Abs(r.Im) < 1e-9 && r.Real > 0 && r.Real <= pump.maxFlow)
                    .Select(r => (double?)r.Real)
                    .Min();
                if (root == null)
                    return null;
                bool done = Math.Abs(root.Value - q) <= tol;
                q = root.Value;
                if (done)
                    break;
            }
            var item = AtFlow(pump, q);
            item.Hg = system.Hg;
            item.TemperatureInput = system.Temperature;
            item.perdaCarga = Math.Round(k * q * q, 2);
            return item;
        }

        /// <summary>
        /// The pump's head, efficiency, required NPSH and power (CV, γ = 9810 N/m³) at a flow in m³/h.
        /// </summary>
        private static PumpItem AtFlow(PumpData pump, double q)
        {
            double hm = Cubic(pump.aH, pump.bH, pump.cH, pump.dH, q);
            double efficiency = Cubic(pump.aR, pump.bR, pump.cR, pump.dR, q);
            return new PumpItem
            {
                Pump = pump,
                Q = q,
                Hm = hm,
                efficiency = efficiency,
                NPSHr = Cubic(pump.aNPSH, pump.bNPSH, pump.cNPSH, pump.dNPSH, q),
                power = 9810 * q / 3600 * hm / (efficiency / 100) / 735.5
            };
        }

        /// <summary>
        /// The work point of a hydrant pump. H1's branch is H = HG + pMin + k1·Q², through the head hm
        /// that the hydrant event found for the total minimum flow; H2's branch is H = HG + k2·Q² with k2
        /// from its pipes at that flow. The branches are summed in parallel, then the loss of their
        /// common stretch, xh1h2·Q² (Q in m³/h), is added in series. The work point is where the pump's
        /// curve meets that curve; null when there is none or its flow is below the total minimum flow
        /// (L/min). The curves go into hydrantGraphInfo for the curve window.
        /// </summary>
        public static PumpItem CalculateWorkPointHydrant(PumpItem pump, List<PumpSystemInfoCalculate> pumpSysInfo, double xh1h2, double vazaoMinTotal, double hm)
        {
            var data = pump.Pump;
            double design = vazaoMinTotal * 60 / 1000;
            var first = pumpSysInfo[0];
            var second = pumpSysInfo[1];
            double static1 = first.HG + first.pMin, static2 = second.HG + second.pMin;
            double k1 = design > 0 ? Math.Max(0, hm - static1) / (design * design) : 0;
            double k2 = GetDHSum(vazaoMinTotal, second.roughness, second.diameter.Select(x => x / 1000).ToList(), second.lTotal, 20) / (3600d * 3600d);

            double Branch(double s, double k, double h) => h <= s ? 0 : (k > 0 ? Math.Sqrt((h - s) / k) : double.MaxValue);
            double Parallel(double q)
            {
                double low = Math.Min(static1, static2), high = Math.Max(static1, static2) + 1;
                while (Branch(static1, k1, high) + Branch(static2, k2, high) < q)
                    high = low + (high - low) * 2;
                for (int i = 0; i < 100; i++)
                {
                    double mid = (low + high) / 2;
                    if (Branch(static1, k1, mid) + Branch(static2, k2, mid) < q) low = mid; else high = mid;
                }
                return (low + high) / 2;
            }
            double SystemHead(double q) => Parallel(q) + xh1h2 * q * q;
            double Excess(double q) => Cubic(data.aH, data.bH, data.cH, data.dH, q) - SystemHead(q);

            var flows = Get50FlowSteps(data.maxFlow);
            if (Excess(0) <= 0)
                return null;
            int step = Enumerable.Range(1, flows.Count - 1).FirstOrDefault(i => Excess(flows[i]) <= 0);
            if (step == 0)
                return null;
            double a = flows[step - 1], b = flows[step];
            for (int i = 0; i < 100 && b - a > 1e-12; i++)
            {
                double mid = (a + b) / 2;
                if (Excess(mid) > 0) a = mid; else b = mid;
            }
            double q = (a + b) / 2;
            if (q < design)
                return null;

            ChartValues<ObservablePoint> Curve(Func<double, double> head)
            {
                var values = new ChartValues<ObservablePoint>();
                foreach (var f in flows)
                    values.Add(new ObservablePoint(f, head(f)));
                return values;
            }
            var item = AtFlow(data, q);
            item.Hg = first.HG;
            item.TemperatureInput = 20;
            item.perdaCarga = Math.Round(item.Hm - static1, 2);
            item.hydrantGraphInfo = new HydrantGraphInfo
            {
                pumpCurve = Curve(f => Cubic(data.aH, data.bH, data.cH, data.dH, f)),
                systemCurveH1 = Curve(f => static1 + k1 * f * f),
                systemCurveH2Before = Curve(f => static2 + k2 * f * f),
                systemCurveH1H2 = Curve(Parallel),
                systemCurveXH1H2 = Curve(f => xh1h2 * f * f),
                systemCurveH2Update = Curve(f => static2 + k2 * f * f + xh1h2 * f * f),
                systemCurveH1H2Update = Curve(SystemHead),
                intersectionPoint = new ChartValues<ObservablePoint> { new ObservablePoint(q, item.Hm) },
                inflectionPoint = new ChartValues<ObservablePoint> { new ObservablePoint(Branch(static1, k1, Math.Max(static1, static2)) + Branch(static2, k2, Math.Max(static1, static2)), Math.Max(static1, static2)) }
            };
            return item;
        }
    }
}
