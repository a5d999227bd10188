/*
 * Adds to a histogram chart two optional vertical marker lines at the MinPosition and MaxPosition
 * axis values, plus a picker marker. A click's screen X is turned into an axis value, stored on
 * the picker and raised through PickerClicked. RenderCore draws the base chart first, then the
 * lines and picker on top, all offset by the current pan.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public class ApoTomeChart : ImageHistogramChart
    {
        public event EventHandler<EventArgs<double>> PickerClicked;
        public ApoTomeChart(Rect rc) : base(rc)
        {
        }
        public bool ShowMaxPosition { get; set; }
        public bool ShowMinPosition { get; set; }
        public double MaxPosition { get; set; }
        public double MinPosition { get; set; }
        public void ProcessPickerClick(Point clickedPoint)
        {
            // MeasurementTool must already be a ChartPicker: the direct cast throws for any other
            // type, and a null tool fails when its Value is set.
            var cp = (ChartPicker)MeasurementTool;
            // The click's X is made relative to the axis by removing the plotting area's left edge
            // and the pan offset. For example, a click at 250 with the left edge at 50 and a pan
            // of -20 gives 220 pixels.
            cp.Value = XAxis.GetValueFromPixelCoordinate(clickedPoint.X - PlottingAreaBoundingRect.Left - PanTransform.X);
            OnPickerClicked(cp.Value);
        }
        #region Overrides of RenderableControl
        protected override void RenderCore(DrawingContext dc)
        {
            base.RenderCore(dc);

            if (ShowMaxPosition)
            {
                var clrPen = new Pen(Brushes.Blue, 1.0);
                // Values are measured from XAxis.MinValue before they are turned into pixels. The
                // axis start and the pan are then added to get an absolute X in the control.
                double pixelPosition = XAxis.GetPixelValue(MaxPosition - XAxis.MinValue);
                double absXLocation = pixelPosition + XAxis.StartPoint.X + PanTransform.X;

                // Make sure the line is not drawn outside the plotting area.
                if (absXLocation >= PlottingArea.Left && absXLocation <= PlottingArea.Right)
                    dc.DrawLine(clrPen, new Point(absXLocation, PlottingArea.Bottom), new Point(absXLocation, PlottingArea.Top));
            }

            if (ShowMinPosition)
            {
                var clrPen = new Pen(Brushes.Blue, 1.0);
                double pixelPosition = XAxis.GetPixelValue(MinPosition - XAxis.MinValue);
                double absXLocation = pixelPosition + XAxis.StartPoint.X + PanTransform.X;

                // Make sure the line is not drawn outside the plotting area.
                if (absXLocation >= PlottingArea.Left && absXLocation <= PlottingArea.Right)
                    dc.DrawLine(clrPen, new Point(absXLocation, PlottingArea.Bottom), new Point(absXLocation, PlottingArea.Top));
            }
            if (MeasurementTool != null && MeasurementTool.MeasurementType == ChartMeasurementType.HorizontalInput)
            {
                var tool = MeasurementTool as ChartPicker;
                if (tool != null)
                {
                    // Make sure the picker is not drawn outside the plotting area.
                    if (tool.Value <= tool.ReferentAxis.MaxValue && tool.Value >= tool.ReferentAxis.MinValue)
                        tool.DrawPicker(dc, PanTransform.X, PlottingArea.Height, new Point(0, 0), false);
                }
            }

        }
        #endregion
        protected void OnPickerClicked(double value)
        {
            // No event is raised when there are no subscribers.
            if (PickerClicked != null)
            {
                PickerClicked(this, new EventArgs<double>(value));
            }
        }

    }
}
