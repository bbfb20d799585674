// Stand-in for LiveCharts' core types (LiveCharts, LiveCharts.Defaults, LiveCharts.Configurations):
// the values, points and mappers the add-in builds; nothing is drawn.
using System;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>The points of one series.</summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
    }

    /// <summary>The series a chart shows.</summary>
    public class SeriesCollection : ObservableCollection<Wpf.Series>
    {
    }

    public enum LegendLocation
    {
        None,
        Bottom
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>A point with X and Y.</summary>
    public class ObservablePoint
    {
        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace LiveCharts.Configurations
{
    /// <summary>Tells a chart how to read X and Y from a point type.</summary>
    public class CartesianMapper<T>
    {
        private Func<T, double> xGetter;
        private Func<T, double> yGetter;

        public CartesianMapper<T> X(Func<T, double> getter)
        {
            xGetter = getter;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> getter)
        {
            yGetter = getter;
            return this;
        }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }
}
