// Stand-in for RulerControl of the absent control library Zenlelio.Micro.CoreControls: a ruler along one edge of an image view that draws ticks in the scaling unit for the visible part of the image.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.CoreControls
{
    public class RulerControl : Control
    {
        public static readonly DependencyProperty MaxPixelScaleProperty = Register("MaxPixelScale", typeof(double), 0.0);

        public static readonly DependencyProperty ScaleUnitProperty = Register("ScaleUnit", typeof(UnitItem), null);

        public static readonly DependencyProperty ViewportOffsetProperty = Register("ViewportOffset", typeof(double), 0.0);

        public static readonly DependencyProperty ViewportSizeProperty = Register("ViewportSize", typeof(double), 0.0);

        public static readonly DependencyProperty ZoomProperty = Register("Zoom", typeof(double), 1.0);

        public static readonly DependencyProperty ViewportMarginProperty = Register("ViewportMargin", typeof(double), 0.0);

        public double MaxPixelScale
        {
            get { return (double)GetValue(MaxPixelScaleProperty); }
            set { SetValue(MaxPixelScaleProperty, value); }
        }

        public UnitItem ScaleUnit
        {
            get { return (UnitItem)GetValue(ScaleUnitProperty); }
            set { SetValue(ScaleUnitProperty, value); }
        }

        public double ViewportOffset
        {
            get { return (double)GetValue(ViewportOffsetProperty); }
            set { SetValue(ViewportOffsetProperty, value); }
        }

        public double ViewportSize
        {
            get { return (double)GetValue(ViewportSizeProperty); }
            set { SetValue(ViewportSizeProperty, value); }
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public double ViewportMargin
        {
            get { return (double)GetValue(ViewportMarginProperty); }
            set { SetValue(ViewportMarginProperty, value); }
        }

        /// <summary>
        /// The value, in the scaling unit, that the image's left (top) edge has; labels count from it.
        /// </summary>
        public double ScaleOrigin { get; set; }

        public ChangeDirection RulerDirection { get; set; }

        public Orientation RulerMode { get; set; }

        public Orientation TextOrientation { get; set; }

        private static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(RulerControl),
                new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            double unitValue = ScaleUnit != null ? ScaleUnit.FormattedValue.Value : 1.0;
            bool horizontal = RulerMode == Orientation.Horizontal;
            double length = horizontal ? ActualWidth : ActualHeight;
            double thickness = horizontal ? ActualHeight : ActualWidth;
            double zoom = Zoom;
            if (!(zoom > 0) || !(unitValue > 0) || !(length > 0))
            {
                return;
            }

            double divSize = 5;
            int divCount = 10, smallDivCount = 5, power = 1;
            RulerHelper.SetScaleBarDistance(length, MaxPixelScale, unitValue, zoom, 12, ref divSize, ref divCount, ref smallDivCount, ref power);
            double tickUnits = divSize / smallDivCount;
            double pixelsPerUnit = zoom / unitValue;
            double startUnits = ViewportOffset * unitValue + ScaleOrigin;
            double endUnits = Math.Min(startUnits + length / pixelsPerUnit, MaxPixelScale > 0 ? MaxPixelScale * unitValue + ScaleOrigin : double.MaxValue);
            Pen pen = new Pen(Brushes.Black, 1);
            long first = (long)Math.Ceiling(startUnits / tickUnits);
            for (long i = first; i * tickUnits <= endUnits; i++)
            {
                double at = ViewportMargin + (i * tickUnits - startUnits) * pixelsPerUnit;
                bool major = i % smallDivCount == 0;
                double tick = thickness * (major ? 0.6 : 0.3);
                if (horizontal)
                {
                    drawingContext.DrawLine(pen, new Point(at, thickness), new Point(at, thickness - tick));
                }
                else
                {
                    drawingContext.DrawLine(pen, new Point(thickness, at), new Point(thickness - tick, at));
                }

                if (major)
                {
                    FormattedText text = new FormattedText((i * tickUnits).ToString("G4", CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, new Typeface("Segoe UI"), FontSize, Brushes.Black);
                    drawingContext.DrawText(text, horizontal ? new Point(at + 2, 0) : new Point(0, at + 2));
                }
            }
        }
    }
}
