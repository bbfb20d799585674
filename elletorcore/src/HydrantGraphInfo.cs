/*
 * Holds LiveCharts point series for a pump curve, several system curves and two marker points,
 * each ready to bind to a chart.
 */
using LiveCharts;
using LiveCharts.Defaults;

namespace elletor.core
{
    public class HydrantGraphInfo
    {
        public ChartValues<ObservablePoint> pumpCurve { get; set; }
        public ChartValues<ObservablePoint> systemCurveH1 { get; set; }
        public ChartValues<ObservablePoint> systemCurveH2Update { get; set; }
        public ChartValues<ObservablePoint> systemCurveH2Before { get; set; }
        public ChartValues<ObservablePoint> systemCurveH1H2 { get; set; }
        public ChartValues<ObservablePoint> systemCurveXH1H2 { get; set; }
        public ChartValues<ObservablePoint> systemCurveH1H2Update { get; set; }
        /// <summary>
        /// Intersection and inflection are stored as point series too, so a chart can plot them
        /// alongside the curves.
        /// </summary>
        public ChartValues<ObservablePoint> intersectionPoint { get; set; }
        public ChartValues<ObservablePoint> inflectionPoint { get; set; }
    }
}
