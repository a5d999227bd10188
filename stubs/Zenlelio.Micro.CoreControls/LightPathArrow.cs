// Stand-in for LightPathArrow of the absent control library Zenlelio.Micro.CoreControls: a line from (X1,Y1) to (X2,Y2), with an optional arrowhead, drawn in the arrow brush (dashed, or faded when inactive).
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Zenlelio.Micro.CoreControls
{
    public class LightPathArrow : Shape
    {
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(LightPathArrow), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1", typeof(double), typeof(LightPathArrow), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(LightPathArrow), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof(double), typeof(LightPathArrow), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ArrowBrushProperty = DependencyProperty.Register("ArrowBrush", typeof(Brush), typeof(LightPathArrow), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender, OnAppearanceChanged));

        public static readonly DependencyProperty ArrowShaftThicknessProperty = DependencyProperty.Register("ArrowShaftThickness", typeof(double), typeof(LightPathArrow), new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.AffectsRender, OnAppearanceChanged));

        public static readonly DependencyProperty IsArrowHeadEnabledProperty = DependencyProperty.Register("IsArrowHeadEnabled", typeof(bool), typeof(LightPathArrow), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsArrowHeadMirroredProperty = DependencyProperty.Register("IsArrowHeadMirrored", typeof(bool), typeof(LightPathArrow), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsDashedProperty = DependencyProperty.Register("IsDashed", typeof(bool), typeof(LightPathArrow), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnAppearanceChanged));

        public static readonly DependencyProperty IsFluorescenceWavelengthProperty = DependencyProperty.Register("IsFluorescenceWavelength", typeof(bool), typeof(LightPathArrow), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsInactiveProperty = DependencyProperty.Register("IsInactive", typeof(bool), typeof(LightPathArrow), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnAppearanceChanged));

        public LightPathArrow()
        {
            UpdateAppearance();
        }

        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        public Brush ArrowBrush
        {
            get { return (Brush)GetValue(ArrowBrushProperty); }
            set { SetValue(ArrowBrushProperty, value); }
        }

        public double ArrowShaftThickness
        {
            get { return (double)GetValue(ArrowShaftThicknessProperty); }
            set { SetValue(ArrowShaftThicknessProperty, value); }
        }

        public bool IsArrowHeadEnabled
        {
            get { return (bool)GetValue(IsArrowHeadEnabledProperty); }
            set { SetValue(IsArrowHeadEnabledProperty, value); }
        }

        /// <summary>
        /// The head sits at the start point instead of the end point.
        /// </summary>
        public bool IsArrowHeadMirrored
        {
            get { return (bool)GetValue(IsArrowHeadMirroredProperty); }
            set { SetValue(IsArrowHeadMirroredProperty, value); }
        }

        public bool IsDashed
        {
            get { return (bool)GetValue(IsDashedProperty); }
            set { SetValue(IsDashedProperty, value); }
        }

        public bool IsFluorescenceWavelength
        {
            get { return (bool)GetValue(IsFluorescenceWavelengthProperty); }
            set { SetValue(IsFluorescenceWavelengthProperty, value); }
        }

        public bool IsInactive
        {
            get { return (bool)GetValue(IsInactiveProperty); }
            set { SetValue(IsInactiveProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var start = new Point(X1, Y1);
                var end = new Point(X2, Y2);
                var geometry = new PathGeometry();
                var shaft = new PathFigure { StartPoint = start };
                shaft.Segments.Add(new LineSegment(end, true));
                geometry.Figures.Add(shaft);

                Vector direction = end - start;
                if (IsArrowHeadEnabled && direction.Length > 0)
                {
                    Point tip = IsArrowHeadMirrored ? start : end;
                    direction.Normalize();
                    if (IsArrowHeadMirrored)
                    {
                        direction = -direction;
                    }

                    double size = Math.Max(4.0, 3.0 * ArrowShaftThickness);
                    Vector normal = new Vector(-direction.Y, direction.X);
                    Point back = tip - direction * size;
                    var head = new PathFigure { StartPoint = back + normal * size / 2, IsClosed = true, IsFilled = true };
                    head.Segments.Add(new LineSegment(tip, true));
                    head.Segments.Add(new LineSegment(back - normal * size / 2, true));
                    geometry.Figures.Add(head);
                }

                return geometry;
            }
        }

        private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LightPathArrow)d).UpdateAppearance();
        }

        /// <summary>
        /// Stroke and fill follow the arrow brush; an inactive arrow is drawn faded, a dashed one dashed.
        /// </summary>
        private void UpdateAppearance()
        {
            Stroke = ArrowBrush;
            Fill = ArrowBrush;
            StrokeThickness = ArrowShaftThickness;
            StrokeDashArray = IsDashed ? new DoubleCollection { 2.0, 2.0 } : null;
            Opacity = IsInactive ? 0.3 : 1.0;
        }
    }
}
