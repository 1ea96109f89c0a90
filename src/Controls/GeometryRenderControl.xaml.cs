/*
 * Draws a donut-chart slice or ring passed in through Data, resized so the stroke stays inside the
 * control and the hole edge moves outward. OnRender clones Data on each pass and derives outer and
 * inner scale ratios from StrokeThickness, the actual size and holeRadius. It then hands the clone
 * to ProcessPathGeometry for a single slice or to ProcessGeometryGroup for a two-ellipse ring, and
 * draws it with Fill and a frozen pen. Data, Fill, Stroke and StrokeThickness are registered with
 * AffectsRender, so changing any of them reruns OnRender. Other geometry types are drawn unscaled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SecurityAssessmentTool.Controls
{
    /// <summary>
    /// Interaction logic for GeometryRenderControl.xaml
    /// </summary>
    public partial class GeometryRenderControl : UserControl
    {
        /// <summary>
        /// Share of the control size taken by the hole; only the inner ratios use it. For width 200
        /// and thickness 1, hRatioInner = 1 + 1 / (0.5 * 200) = 1.01.
        /// </summary>
        private double holeRadius = 0.5;

        public GeometryRenderControl()
        {
            InitializeComponent();
        }

        public Geometry Data
        {
            get { return (Geometry)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
          DependencyProperty.Register("Data", typeof(Geometry), typeof(GeometryRenderControl),
          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(GeometryRenderControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(GeometryRenderControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(GeometryRenderControl),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (Data == null)
                return;

            double thickness = this.StrokeThickness;
            Pen pen = new Pen(this.Stroke, thickness);
            pen.Freeze();

            // Clone gives a modifiable copy, so the in-place edits below leave the bound Data
            // untouched and every render scales from the same shape instead of compounding.
            Geometry geom = Data.Clone();

            double width = this.ActualWidth;
            double height = this.ActualHeight;

            // Shrinks the outer edge toward the centre. For width 200 and thickness 1 the ratio is
            // 1 - 3/200 = 0.985, so a 100 px radius becomes 98.5 px. That leaves the half-pixel
            // stroke plus a 1 px margin inside the control.
            double hRatioOuter = 1 - (thickness + 2) / width;
            double vRatioOuter = 1 - (thickness + 2) / height;
            // Ratios above 1 push the hole edge outward. If that edge sits at holeRadius times
            // half the width, it moves out by thickness/2: 50 px becomes 50.5 px for width 200 and
            // thickness 1.
            double hRatioInner = 1 + (thickness) / (this.holeRadius * width);
            double vRatioInner = 1 + (thickness) / (this.holeRadius * height);

            if (geom is PathGeometry)
            {
                this.ProcessPathGeometry((PathGeometry)geom, hRatioOuter, vRatioOuter, hRatioInner, vRatioInner);
            }
            else if (geom is GeometryGroup)
            {
                this.ProcessGeometryGroup((GeometryGroup)geom, hRatioOuter, vRatioOuter, hRatioInner, vRatioInner);
            }

            drawingContext.DrawGeometry(this.Fill, pen, geom);
        }

        /// <summary>
        /// Arc radii are scaled by the same ratios as their end points so each arc still fits the
        /// points it joins.
        /// </summary>
        private Size MultiplySize(Size size, double hSizeChange, double vSizeChange)
        {
            return new Size(size.Width * hSizeChange, size.Height * vSizeChange);
        }

        /// <summary>
        /// Points on the outer edge go through outerTrans and points on the hole edge through
        /// innerTrans; both scale about the control's centre. The four segments are taken as line
        /// out, outer arc, line in, inner arc.
        /// </summary>
        private void ProcessPathGeometry(PathGeometry pathGeometry, double hRatioOuter, double vRatioOuter, double hRatioInner, double vRatioInner)
        {
            if (pathGeometry.Figures.Count != 1)
                return;

            Transform outerTrans = new ScaleTransform(hRatioOuter, vRatioOuter, this.ActualWidth / 2.0, this.ActualHeight / 2.0);
            Transform innerTrans = new ScaleTransform(hRatioInner, vRatioInner, this.ActualWidth / 2.0, this.ActualHeight / 2.0);

            PathFigure pathFigure = pathGeometry.Figures[0];
            // The start point lies on the inner edge. It is moved before the segment count is
            // checked, so a single-figure path with a different segment count still has its start
            // point scaled.
            pathFigure.StartPoint = innerTrans.Transform(pathFigure.StartPoint);

            if (pathFigure.Segments.Count != 4)
                return;

            LineSegment lineSegmentFirst = (LineSegment)pathFigure.Segments[0];
            ArcSegment arcSegmentFirst = (ArcSegment)pathFigure.Segments[1];
            LineSegment lineSegmentSecond = (LineSegment)pathFigure.Segments[2];
            ArcSegment arcSegmentSecond = (ArcSegment)pathFigure.Segments[3];

            lineSegmentFirst.Point = outerTrans.Transform(lineSegmentFirst.Point);
            arcSegmentFirst.Point = outerTrans.Transform(arcSegmentFirst.Point);
            arcSegmentFirst.Size = this.MultiplySize(arcSegmentFirst.Size, hRatioOuter, vRatioOuter);
            lineSegmentSecond.Point = innerTrans.Transform(lineSegmentSecond.Point);
            arcSegmentSecond.Point = innerTrans.Transform(arcSegmentSecond.Point);
            arcSegmentSecond.Size = this.MultiplySize(arcSegmentSecond.Size, hRatioInner, vRatioInner);
        }

        /// <summary>
        /// For a ring, the first ellipse is scaled as the outer edge and the second as the hole;
        /// only the radii change, not the centres.
        /// </summary>
        private void ProcessGeometryGroup(GeometryGroup geometryGroup, double hRatioOuter, double vRatioOuter, double hRatioInner, double vRatioInner)
        {
            if (geometryGroup.Children.Count != 2)
                return;

            EllipseGeometry ellipseGeomFirst = (EllipseGeometry)geometryGroup.Children[0];
            EllipseGeometry ellipseGeomSecond = (EllipseGeometry)geometryGroup.Children[1];

            ellipseGeomFirst.RadiusX = hRatioOuter * ellipseGeomFirst.RadiusX;
            ellipseGeomFirst.RadiusY = vRatioOuter * ellipseGeomFirst.RadiusY;

            ellipseGeomSecond.RadiusX = hRatioInner * ellipseGeomSecond.RadiusX;
            ellipseGeomSecond.RadiusY = vRatioInner * ellipseGeomSecond.RadiusY;
        }
    }
}
