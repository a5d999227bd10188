/*
 * The chart of a TIRF calibration: the measured intensity over the distance (or angle) of the
 * laser position, drawn like an image profile with picker, caliper and zoom rectangle. While
 * ShowCurrentDrawingPosition is set, a vertical line marks the current angle (CurrentDrawingPosition,
 * an X axis value) across the plotting area.
 */
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Data;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Intensity over laser position of a TIRF calibration; TIRFCalibrationChartControl hosts it.
    /// </summary>
    public class TIRFCalibrationChart : ImageProfileChart
    {
        public TIRFCalibrationChart(Rect rc)
            : base(rc)
        {
        }

        /// <summary>
        /// Whether the line at CurrentDrawingPosition is drawn.
        /// </summary>
        public bool ShowCurrentDrawingPosition { get; set; }

        /// <summary>
        /// The X axis value (the slider's current angle) the line marks.
        /// </summary>
        public double CurrentDrawingPosition { get; set; }

        protected override void RenderCore(DrawingContext dc)
        {
            base.RenderCore(dc);

            if (!ShowCurrentDrawingPosition || double.IsNaN(CurrentDrawingPosition))
            {
                return;
            }

            // Same conversion as the plotted points: linear axes count pixels from their minimum.
            double value = CurrentDrawingPosition;
            if (XAxis.ScaleType == ChartScaleType.Linear)
            {
                value -= XAxis.MinValue;
            }

            double x = PlottingArea.Left + XAxis.GetPixelValue(value) + PanTransform.X;
            if (x >= PlottingArea.Left && x <= PlottingArea.Right)
            {
                dc.DrawLine(new Pen(Brushes.Red, 1), new Point(x, PlottingArea.Top), new Point(x, PlottingArea.Bottom));
            }
        }
    }
}
