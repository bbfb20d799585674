/*
 * Draws a pressurizer's characteristic curve, in which head is a cubic polynomial of flow with
 * coefficients aH, bH, cH and dH, sampled from zero up to maxFlow, and marks the design flow as a
 * single work point on that curve. The constructor records the use, shows the name, picks the axis
 * Step from maxFlow and then builds SeriesCollection through UpdateChartHm. Formatter and
 * DataContext are set last. The properties raise no change notification, so bindings read their
 * values only when DataContext is assigned.
 */
using elletor.core.wpf.viewmodels;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace elletor.core
{
    /// <summary>
    /// Lógica interna para GraphWindowPressurizer.xaml
    /// </summary>
    public partial class GraphWindowPressurizer : Window, IDisposable
    {

        /// <summary>
        /// Holds both series. It is rebuilt as a new collection on every call to UpdateChartHm.
        /// </summary>
        public SeriesCollection SeriesCollection { get; set; }
        public Func<double, string> Formatter { get; set; }

        public double Step { get; set; }

        private readonly CartesianMapper<ObservablePoint> mapper = Mappers.Xy<ObservablePoint>()
                .X(point => point.X)
                .Y(point => point.Y);

        /// <summary>
        /// Flow samples from the last UpdateChartHm call. Each call replaces the list.
        /// </summary>
        List<double> flows;

        public PressurizerItem pressurizerItem;

        public GraphWindowPressurizer(PressurizerItem pressurizerItem)
        {
            InitializeComponent();
            this.pressurizerItem = pressurizerItem;
            // Records the pressurizer's ID through UseInfo before anything is drawn.
            UseInfo.AddPressurizerUseInfo(pressurizerItem.ID);
            pressurizerName.Text = pressurizerItem.Name;

            double maxFlow = pressurizerItem.maxFlow;

            // The first matching branch wins, so a value above 15 and up to 30 gets 2. For
            // example, maxFlow 12 gives 1, 45 gives 5 and 700 gives 100.
            if (maxFlow <= 8)
                Step = 0.5;
            else if (maxFlow > 8 && maxFlow <= 15)
                Step = 1;
            else if (maxFlow > 5 && maxFlow <= 30)
                Step = 2;
            else if (maxFlow > 30 && maxFlow <= 60)
                Step = 5;
            else if (maxFlow > 60 && maxFlow <= 120)
                Step = 10;
            else if (maxFlow > 120 && maxFlow <= 600)
                Step = 50;
            else
                Step = 100;

            UpdateChartHm(mapper, pressurizerItem);

            // Rounds labels to three decimals, so 2.34567 shows as "2.346".
            Formatter = value => Math.Round(value, 3).ToString();
            DataContext = this;
        }

        /// <summary>
        /// Este método preenche a curva característica do pressurizador
        /// </summary>
        private void UpdateChartHm(CartesianMapper<ObservablePoint> mapper, PressurizerItem pressurizerItem)
        {
            int remain = (int)(pressurizerItem.maxFlow * 100) % 50;
            double finalFlow = pressurizerItem.maxFlow - (remain / 100);
            // The curve is sampled at about 50 points. For maxFlow 7.3 the step is 0.15, giving 0,
            // 0.15, 0.3 and so on. The step is at least 0.01, so a small maxFlow still advances.
            double step = Math.Max(Math.Round(pressurizerItem.maxFlow / 50d, 2), 0.01);

            flows = new List<double>();

            double j = 0;
            // Sampling ends once j passes maxFlow. With maxFlow 7.3 and step 0.15, the last sample
            // is 7.2, because 7.35 is out of range.
            while (j <= pressurizerItem.maxFlow)
            {
                // When a sample lands exactly on finalFlow, maxFlow is stored in its place and
                // sampling stops.
                if (j == finalFlow || finalFlow > pressurizerItem.maxFlow)
                {
                    flows.Add(pressurizerItem.maxFlow);
                    break;
                }
                else
                    flows.Add(j);

                // Rounding to two decimals after each add keeps repeated additions from drifting
                // off the intended grid.
                j = Math.Round(j + step, 2);
            }

            List<double> hms = new List<double>();
            // Each head value sits at the same index as its flow, which lets the loop below pair
            // them by index.
            foreach (var flow in flows)
                hms.Add(pressurizerItem.aH * Math.Pow(flow, 3) + pressurizerItem.bH * Math.Pow(flow, 2) + pressurizerItem.cH * flow + pressurizerItem.dH);

            var values = new ChartValues<ObservablePoint>();
            for (int i = 0; i < flows.Count; i++)
            {
                values.Add(new ObservablePoint(flows[i], hms[i]));
                if (values.Count() > 1 && i == 0)
                    break;
            }

            var workPoint = new ChartValues<ObservablePoint>();
            double designFlow = pressurizerItem.FlowRateD;
            // Uses the same polynomial as the curve, so the marker at FlowRateD lies on the line.
            double designHm = pressurizerItem.aH * Math.Pow(designFlow, 3) + pressurizerItem.bH * Math.Pow(designFlow, 2) + pressurizerItem.cH * designFlow + pressurizerItem.dH;
            workPoint.Add(new ObservablePoint(designFlow, designHm));


            // The curve has no point markers and a transparent fill, so the area under it is not
            // shaded. The work point is a 15-pixel circle.
            SeriesCollection = new SeriesCollection
            {
                new LiveCharts.Wpf.LineSeries
                {
                    Title = "Curva do pressurizador",
                    Values = values,
                    PointGeometry = null,
                    StrokeThickness = 4,
                    Fill = System.Windows.Media.Brushes.Transparent
                },

                new LiveCharts.Wpf.LineSeries
                {
                    Title = "Ponto de trabalho",
                    Values = workPoint,
                    PointGeometry = LiveCharts.Wpf.DefaultGeometries.Circle,
                    PointGeometrySize = 15
                }
            };

        }

        /// <summary>
        /// Holding the left button anywhere on the window drags it.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        #region Buttons

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Disposing only closes the window.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        #endregion

    }
}
