// Stand-in for LiveCharts (core of a chart renderer): only the types and members Tablero Comercial
// calls. Collections, mappers and points hold their data; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LiveCharts.Definitions.Series;

namespace LiveCharts.Helpers
{
    /// <summary>A list that tells its listeners when it changes.</summary>
    public class NoisyCollection<T> : ObservableCollection<T>
    {
        public NoisyCollection() { }

        public NoisyCollection(IEnumerable<T> collection) : base(collection) { }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items) Add(item);
        }
    }
}

namespace LiveCharts.Defaults
{
    // The program names this namespace in a using but takes no type from it; a namespace is only
    // seen through a type inside it.
    internal static class NamespaceHolder { }
}

namespace LiveCharts.Definitions.Series
{
    public interface ISeriesView
    {
        IChartValues Values { get; set; }
        string Title { get; }
    }
}

namespace LiveCharts.Configurations
{
    /// <summary>Maps each value of type T to its X and Y (index is the value's position).</summary>
    public class CartesianMapper<T>
    {
        public Func<T, int, double> XFn { get; private set; }
        public Func<T, int, double> YFn { get; private set; }

        public CartesianMapper<T> X(Func<T, int, double> predicate) { XFn = predicate; return this; }

        public CartesianMapper<T> Y(Func<T, int, double> predicate) { YFn = predicate; return this; }

        public CartesianMapper<T> Y(Func<T, double> predicate) => Y((value, index) => predicate(value));
    }

    /// <summary>Maps each value of type T to the size of its slice.</summary>
    public class PieMapper<T>
    {
        public Func<T, double> ValueFn { get; private set; }

        public PieMapper<T> Value(Func<T, double> predicate) { ValueFn = predicate; return this; }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();

        public static PieMapper<T> Pie<T>() => new PieMapper<T>();
    }
}

namespace LiveCharts
{
    public interface IChartValues : IList { }

    public class ChartValues<T> : Helpers.NoisyCollection<T>, IChartValues
    {
        public ChartValues() { }

        public ChartValues(IEnumerable<T> collection) : base(collection) { }
    }

    /// <summary>The series of a chart; Configuration is the mapper shared by series that have none.</summary>
    public class SeriesCollection : Helpers.NoisyCollection<ISeriesView>
    {
        public SeriesCollection() { }

        public SeriesCollection(object configuration) { Configuration = configuration; }

        public object Configuration { get; set; }
    }

    /// <summary>One value of a series: its mapped X and Y, the value itself and its series.</summary>
    public class ChartPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public object Instance { get; set; }
        public ISeriesView SeriesView { get; set; }
    }

    public enum StackMode { Values }

    public enum PieLabelPosition { OutsideSlice }

    public enum LegendLocation { None, Top, Right }

    public enum BarLabelPosition { Merged, Parallel }

    public enum ScrollMode { None }

    public enum ZoomingOptions { Y }

    public enum AxisPosition { LeftBottom }
}
