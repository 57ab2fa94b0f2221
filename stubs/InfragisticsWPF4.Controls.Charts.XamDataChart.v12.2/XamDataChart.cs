// Stand-in for the Infragistics WPF data chart (XamDataChart, v12.2), written from this project's calls.
// A plain renderer: scatter series are drawn as markers or lines over X/Y member paths, column series as
// bars per item (successive column series stack); the first NumericYAxis may fix the Y range.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Controls.Charts
{
    /// <summary>An axis of the chart; NaN bounds follow the data.</summary>
    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register(
            "MinimumValue", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, Redraw));

        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register(
            "MaximumValue", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, Redraw));

        public double MinimumValue
        {
            get { return (double)this.GetValue(MinimumValueProperty); }
            set { this.SetValue(MinimumValueProperty, value); }
        }

        public double MaximumValue
        {
            get { return (double)this.GetValue(MaximumValueProperty); }
            set { this.SetValue(MaximumValueProperty, value); }
        }

        internal static void Redraw(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = LogicalTreeHelper.GetParent(d) as XamDataChart;
            if (chart != null)
            {
                chart.InvalidateVisual();
            }
        }
    }

    public class NumericXAxis : Axis
    {
    }

    public class NumericYAxis : Axis
    {
    }

    public class CategoryXAxis : Axis
    {
    }

    /// <summary>A series: its items and the brush it is drawn with.</summary>
    public abstract class Series : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(Series), new PropertyMetadata(null, Axis.Redraw));

        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
            "Brush", typeof(Brush), typeof(Series), new PropertyMetadata(Brushes.SteelBlue, Axis.Redraw));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public Brush Brush
        {
            get { return (Brush)this.GetValue(BrushProperty); }
            set { this.SetValue(BrushProperty, value); }
        }

        internal IEnumerable<object> Items
        {
            get { return this.ItemsSource == null ? Enumerable.Empty<object>() : this.ItemsSource.Cast<object>(); }
        }

        internal static double Read(object item, string path)
        {
            var property = item.GetType().GetProperty(path ?? string.Empty);
            return property == null ? double.NaN : Convert.ToDouble(property.GetValue(item, null));
        }
    }

    /// <summary>Points at (XMemberPath, YMemberPath), drawn as markers.</summary>
    public class ScatterSeries : Series
    {
        public string XMemberPath { get; set; }

        public string YMemberPath { get; set; }

        internal IList<Point> Points
        {
            get { return this.Items.Select(i => new Point(Read(i, this.XMemberPath), Read(i, this.YMemberPath))).ToList(); }
        }
    }

    /// <summary>Points at (XMemberPath, YMemberPath), joined by lines.</summary>
    public class ScatterLineSeries : ScatterSeries
    {
    }

    /// <summary>One bar per item, of height ValueMemberPath.</summary>
    public class ColumnSeries : Series
    {
        public string ValueMemberPath { get; set; }

        internal IList<double> Values
        {
            get { return this.Items.Select(i => Read(i, this.ValueMemberPath)).ToList(); }
        }
    }

    /// <summary>The chart control.</summary>
    public class XamDataChart : Control
    {
        private readonly ObservableCollection<Axis> axes = new ObservableCollection<Axis>();

        private readonly ObservableCollection<Series> series = new ObservableCollection<Series>();

        public XamDataChart()
        {
            this.axes.CollectionChanged += this.OnChildrenChanged;
            this.series.CollectionChanged += this.OnChildrenChanged;
        }

        public ObservableCollection<Axis> Axes
        {
            get { return this.axes; }
        }

        public ObservableCollection<Series> Series
        {
            get { return this.series; }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return this.axes.Cast<object>().Concat(this.series).GetEnumerator(); }
        }

        private void OnChildrenChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (FrameworkElement child in e.NewItems)
                {
                    this.AddLogicalChild(child);
                }
            }
            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            var area = new Rect(this.Padding.Left, this.Padding.Top,
                Math.Max(0, this.ActualWidth - this.Padding.Left - this.Padding.Right),
                Math.Max(0, this.ActualHeight - this.Padding.Top - this.Padding.Bottom));
            dc.DrawRectangle(this.Background ?? Brushes.White, new Pen(Brushes.Gray, 1), area);

            var scatters = this.series.OfType<ScatterSeries>().ToList();
            var columns = this.series.OfType<ColumnSeries>().ToList();
            var points = scatters.SelectMany(s => s.Points).Where(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y)).ToList();
            int categories = columns.Count == 0 ? 0 : columns.Max(c => c.Values.Count);
            var stacks = Enumerable.Range(0, categories)
                .Select(i => columns.Sum(c => i < c.Values.Count && !double.IsNaN(c.Values[i]) ? c.Values[i] : 0)).ToList();

            double xMin = categories > 0 ? 0 : (points.Count > 0 ? points.Min(p => p.X) : 0);
            double xMax = categories > 0 ? categories : (points.Count > 0 ? points.Max(p => p.X) : 1);
            double yMin = Math.Min(0, points.Count > 0 ? points.Min(p => p.Y) : 0);
            double yMax = Math.Max(points.Count > 0 ? points.Max(p => p.Y) : 0, stacks.Count > 0 ? stacks.Max() : 0);
            var yAxis = this.axes.OfType<NumericYAxis>().FirstOrDefault();
            if (yAxis != null && !double.IsNaN(yAxis.MinimumValue))
            {
                yMin = yAxis.MinimumValue;
            }
            if (yAxis != null && !double.IsNaN(yAxis.MaximumValue))
            {
                yMax = yAxis.MaximumValue;
            }
            if (xMax <= xMin)
            {
                xMax = xMin + 1;
            }
            if (yMax <= yMin)
            {
                yMax = yMin + 1;
            }
            Func<double, double, Point> map = (x, y) => new Point(
                area.Left + (x - xMin) / (xMax - xMin) * area.Width,
                area.Bottom - (y - yMin) / (yMax - yMin) * area.Height);

            foreach (var s in scatters)
            {
                var pen = new Pen(s.Brush, 1.5);
                var pts = s.Points.Where(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y)).Select(p => map(p.X, p.Y)).ToList();
                for (int i = 0; i < pts.Count; i++)
                {
                    if (s is ScatterLineSeries)
                    {
                        if (i > 0)
                        {
                            dc.DrawLine(pen, pts[i - 1], pts[i]);
                        }
                    }
                    else
                    {
                        dc.DrawEllipse(s.Brush, null, pts[i], 4, 4);
                    }
                }
            }

            var bottoms = new double[categories];
            foreach (var c in columns)
            {
                var values = c.Values;
                for (int i = 0; i < values.Count; i++)
                {
                    double v = double.IsNaN(values[i]) ? 0 : values[i];
                    var top = map(i + 0.2, bottoms[i] + v);
                    var bottom = map(i + 0.8, bottoms[i]);
                    dc.DrawRectangle(c.Brush, null, new Rect(top, bottom));
                    bottoms[i] += v;
                }
            }
        }
    }
}
