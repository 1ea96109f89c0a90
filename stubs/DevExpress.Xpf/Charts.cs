// Stand-in for the DevExpress WPF charts: written from this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Data.Filtering.Helpers;

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// Shows its diagram; CustomDrawSeriesPoint lets a handler colour each point as it is drawn.
    /// </summary>
    public class ChartControl : ContentControl
    {
        public event EventHandler<CustomDrawSeriesPointEventArgs> CustomDrawSeriesPoint;

        internal void OnCustomDrawSeriesPoint(CustomDrawSeriesPointEventArgs e) => CustomDrawSeriesPoint?.Invoke(this, e);
    }

    public class SimpleDiagram2D : System.Windows.Controls.Grid
    {
    }

    /// <summary>
    /// A pie (a ring when HoleRadiusPercent is set) of the DataSource items: each slice sized by the
    /// ValueDataMember property, named by ArgumentDataMember, coloured by ColorDataMember (a Color) or grey.
    /// </summary>
    public class PieSeries2D : FrameworkElement
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(nameof(DataSource), typeof(IEnumerable), typeof(PieSeries2D),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, (d, e) =>
            {
                if (e.NewValue is INotifyCollectionChanged items) items.CollectionChanged += (s, a) => ((PieSeries2D)d).InvalidateVisual();
            }));
        public static readonly DependencyProperty LabelsVisibilityProperty = DependencyProperty.Register(nameof(LabelsVisibility), typeof(bool), typeof(PieSeries2D),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public bool LabelsVisibility
        {
            get => (bool)GetValue(LabelsVisibilityProperty);
            set => SetValue(LabelsVisibilityProperty, value);
        }

        public string ArgumentDataMember { get; set; }

        public string ValueDataMember { get; set; }

        public string ColorDataMember { get; set; }

        public double HoleRadiusPercent { get; set; }

        /// <summary>
        /// At most 120 square, so that the pie shows in a cell sized to its content.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) => new Size(Math.Min(availableSize.Width, 120), Math.Min(availableSize.Height, 120));

        protected override void OnRender(DrawingContext drawingContext)
        {
            DependencyObject chart = this;
            while (chart != null && !(chart is ChartControl)) chart = VisualTreeHelper.GetParent(chart);
            var items = DataSource?.Cast<object>().ToList() ?? new List<object>();
            var values = items.Select(i => Convert.ToDouble(ExpressionEvaluator.Read(i, ValueDataMember), CultureInfo.InvariantCulture)).ToList();
            var total = values.Sum();
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var radius = Math.Min(ActualWidth, ActualHeight) / 2;
            var hole = radius * HoleRadiusPercent / 100;
            var angle = -90.0;
            for (var i = 0; i < items.Count && total > 0; i++)
            {
                var point = new SeriesPoint(Convert.ToString(ExpressionEvaluator.Read(items[i], ArgumentDataMember), CultureInfo.CurrentCulture));
                // Without ColorDataMember every slice is grey in this stub, whereas DevExpress
                // charts take point colours from the chart's palette; a CustomDrawSeriesPoint
                // handler can still replace options.Color before the slice is filled.
                var options = new DrawOptions { Color = ColorDataMember == null ? Colors.Gray : (Color)ExpressionEvaluator.Read(items[i], ColorDataMember) };
                (chart as ChartControl)?.OnCustomDrawSeriesPoint(new CustomDrawSeriesPointEventArgs(point, options));
                var sweep = Math.Min(359.99, 360 * values[i] / total);
                drawingContext.DrawGeometry(new SolidColorBrush(options.Color), null, Slice(center, radius, hole, angle, sweep));
                if (LabelsVisibility)
                {
                    var label = new FormattedText(point.Argument, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, Brushes.Black,
                        VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    var middle = At(center, (radius + hole) / 2, angle + sweep / 2);
                    drawingContext.DrawText(label, new Point(middle.X - label.Width / 2, middle.Y - label.Height / 2));
                }
                angle += sweep;
            }
        }

        private static Geometry Slice(Point center, double radius, double hole, double start, double sweep)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(At(center, radius, start), true, true);
                context.ArcTo(At(center, radius, start + sweep), new Size(radius, radius), 0, sweep > 180, SweepDirection.Clockwise, true, false);
                context.LineTo(At(center, hole, start + sweep), true, false);
                context.ArcTo(At(center, hole, start), new Size(hole, hole), 0, sweep > 180, SweepDirection.Counterclockwise, true, false);
            }
            return geometry;
        }

        private static Point At(Point center, double radius, double degrees) =>
            new Point(center.X + radius * Math.Cos(degrees * Math.PI / 180), center.Y + radius * Math.Sin(degrees * Math.PI / 180));
    }

    /// <summary>
    /// This stub's point carries only its argument text; a DevExpress SeriesPoint also holds the
    /// point's value.
    /// </summary>
    public class SeriesPoint
    {
        public SeriesPoint(string argument)
        {
            Argument = argument;
        }

        public string Argument { get; }
    }

    public class DrawOptions
    {
        public Color Color { get; set; }
    }

    public class CustomDrawSeriesPointEventArgs : EventArgs
    {
        public CustomDrawSeriesPointEventArgs(SeriesPoint seriesPoint, DrawOptions drawOptions)
        {
            SeriesPoint = seriesPoint;
            DrawOptions = drawOptions;
        }

        public SeriesPoint SeriesPoint { get; }

        public DrawOptions DrawOptions { get; }
    }

    /// <summary>
    /// The data context of a point's visual in a point template.
    /// </summary>
    public class SeriesPointPresentationData
    {
        public SeriesPoint SeriesPoint { get; set; }
    }
}
