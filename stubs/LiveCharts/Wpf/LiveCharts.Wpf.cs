// Stand-in for LiveCharts.Wpf (the WPF controls of a chart renderer): only the types and members
// Tablero Comercial calls, as plain WPF elements. Charts, series and axes hold their data; nothing is
// drawn. Properties that the XAML binds are dependency properties.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LiveCharts.Definitions.Series;
using LiveCharts.Helpers;

namespace LiveCharts.Wpf.Charts.Base
{
    public abstract class Chart : UserControl
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(Chart));
        public static readonly DependencyProperty DataClickCommandProperty = DependencyProperty.Register(nameof(DataClickCommand), typeof(ICommand), typeof(Chart));

        public SeriesCollection Series { get => (SeriesCollection)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
        /// <summary>Run with the clicked ChartPoint; nothing is drawn here, so nothing is clicked.</summary>
        public ICommand DataClickCommand { get => (ICommand)GetValue(DataClickCommandProperty); set => SetValue(DataClickCommandProperty, value); }
        public AxesCollection AxisX { get; set; } = new AxesCollection();
        public AxesCollection AxisY { get; set; } = new AxesCollection();
        public LegendLocation LegendLocation { get; set; }
        public UserControl ChartLegend { get; set; }
        public bool DisableAnimations { get; set; }
        public bool Hoverable { get; set; }
        public ScrollMode ScrollMode { get; set; }
        /// <summary>
        /// Zoom has no default value here, so an unset chart reads Y, the first and only
        /// ZoomingOptions value in this stub. In LiveCharts the enum starts with None, so an unset
        /// chart does not zoom.
        /// </summary>
        public ZoomingOptions Zoom { get => (ZoomingOptions)GetValue(ZoomProperty); set => SetValue(ZoomProperty, value); }
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(nameof(Zoom), typeof(ZoomingOptions), typeof(Chart));

        /// <summary>Redraws the chart: there is nothing to draw.</summary>
        public void Update(bool restartView, bool force) { }
    }
}

namespace LiveCharts.Wpf
{
    public class CartesianChart : Charts.Base.Chart { }

    public class PieChart : Charts.Base.Chart { }

    public class DefaultLegend : UserControl { }

    public class Gauge : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(Gauge));

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double From { get; set; }
        public double To { get; set; }
    }

    public class AxesCollection : NoisyCollection<Axis> { }

    public class Separator : FrameworkElement
    {
        public double Step { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(Axis));
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(nameof(Labels), typeof(IList<string>), typeof(Axis));
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(nameof(Foreground), typeof(Brush), typeof(Axis));
        public static readonly DependencyProperty ShowLabelsProperty = DependencyProperty.Register(nameof(ShowLabels), typeof(bool), typeof(Axis), new PropertyMetadata(true));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public IList<string> Labels { get => (IList<string>)GetValue(LabelsProperty); set => SetValue(LabelsProperty, value); }
        public Func<double, string> LabelFormatter { get => (Func<double, string>)GetValue(LabelFormatterProperty); set => SetValue(LabelFormatterProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public Separator Separator { get; set; } = new Separator();
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public bool ShowLabels { get => (bool)GetValue(ShowLabelsProperty); set => SetValue(ShowLabelsProperty, value); }
        /// <summary>NaN: taken from the data.</summary>
        public double MinValue { get => (double)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public double MaxValue { get => (double)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
        public AxisPosition Position { get; set; }
        public bool DisableAnimations { get; set; }
        public double LabelsRotation { get; set; }
    }

    /// <summary>A series: its values, the mapper that turns them into points and how they would look.</summary>
    public abstract class Series : FrameworkElement, ISeriesView
    {
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(nameof(Values), typeof(IChartValues), typeof(Series));
        public static readonly DependencyProperty ConfigurationProperty = DependencyProperty.Register(nameof(Configuration), typeof(object), typeof(Series));
        public static readonly DependencyProperty LabelPointProperty = DependencyProperty.Register(nameof(LabelPoint), typeof(Func<ChartPoint, string>), typeof(Series));

        protected Series() { }

        protected Series(object configuration) { Configuration = configuration; }

        public IChartValues Values { get => (IChartValues)GetValue(ValuesProperty); set => SetValue(ValuesProperty, value); }
        public object Configuration { get => GetValue(ConfigurationProperty); set => SetValue(ConfigurationProperty, value); }
        public Func<ChartPoint, string> LabelPoint { get => (Func<ChartPoint, string>)GetValue(LabelPointProperty); set => SetValue(LabelPointProperty, value); }
        public string Title { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public Brush Foreground { get; set; }
        public bool DataLabels { get; set; }
        public int ScalesYAt { get; set; }
    }

    public class LineSeries : Series
    {
        public LineSeries() { }

        public LineSeries(object configuration) : base(configuration) { }

        public double LineSmoothness { get; set; }
        public Brush PointForeground { get; set; }
        public double PointGeometrySize { get; set; }
    }

    public class ColumnSeries : Series
    {
        public ColumnSeries() { }

        public ColumnSeries(object configuration) : base(configuration) { }

        public double MaxColumnWidth { get; set; }
        public double ColumnPadding { get; set; }
        public BarLabelPosition LabelsPosition { get; set; }
    }

    public class StackedColumnSeries : Series
    {
        public StackedColumnSeries() { }

        public StackedColumnSeries(object configuration) : base(configuration) { }

        public StackMode StackMode { get; set; }
        public double MaxColumnWidth { get; set; }
        public double ColumnPadding { get; set; }
    }

    public class RowSeries : Series
    {
        public BarLabelPosition LabelsPosition { get; set; }
    }

    public class PieSeries : Series
    {
        public PieLabelPosition LabelPosition { get; set; }
    }
}
