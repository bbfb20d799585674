// Stand-in for LiveCharts.Wpf: the chart control, axes, separators and line series the add-in's
// windows use. CartesianChart is a real WPF control that holds its settings and draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    /// <summary>A series of a chart: its title, points and stroke.</summary>
    public class Series
    {
        /// <summary>
        /// Series is a plain class in this stub, while in LiveCharts.Wpf it is a WPF element.
        /// Values takes any object here, where LiveCharts types it as IChartValues.
        /// </summary>
        public string Title { get; set; }
        public object Values { get; set; }
        public Geometry PointGeometry { get; set; }
        public double StrokeThickness { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
    }

    public class LineSeries : Series
    {
        public double PointGeometrySize { get; set; }
    }

    public static class DefaultGeometries
    {
        public static Geometry Circle { get; } = new EllipseGeometry(new Point(0, 0), 1, 1);
    }

    public class Separator : FrameworkElement
    {
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register(nameof(Step), typeof(double), typeof(Separator), new PropertyMetadata(double.NaN));

        public double Step
        {
            get => (double)GetValue(StepProperty);
            set => SetValue(StepProperty, value);
        }
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(Axis));
        public static readonly DependencyProperty LabelFormatterProperty =
            DependencyProperty.Register(nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis));
        public static readonly DependencyProperty SeparatorProperty =
            DependencyProperty.Register(nameof(Separator), typeof(Separator), typeof(Axis));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Func<double, string> LabelFormatter
        {
            get => (Func<double, string>)GetValue(LabelFormatterProperty);
            set => SetValue(LabelFormatterProperty, value);
        }

        public Separator Separator
        {
            get => (Separator)GetValue(SeparatorProperty);
            set => SetValue(SeparatorProperty, value);
        }
    }

    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    /// <summary>A chart with X and Y axes; it keeps the series it is given and draws nothing.</summary>
    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart));
        public static readonly DependencyProperty LegendLocationProperty =
            DependencyProperty.Register(nameof(LegendLocation), typeof(LegendLocation), typeof(CartesianChart), new PropertyMetadata(LegendLocation.None));

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public LegendLocation LegendLocation
        {
            get => (LegendLocation)GetValue(LegendLocationProperty);
            set => SetValue(LegendLocationProperty, value);
        }

        /// <summary>
        /// AxisX and AxisY are plain properties in this stub, while LiveCharts registers them as
        /// dependency properties. XAML bindings that target them therefore do not work here.
        /// </summary>
        public AxesCollection AxisX { get; set; } = new AxesCollection();
        public AxesCollection AxisY { get; set; } = new AxesCollection();
        public bool DisableAnimations { get; set; }
    }
}
