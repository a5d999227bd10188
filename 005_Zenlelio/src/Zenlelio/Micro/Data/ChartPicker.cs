/*
 * Draws a vertical picker line on a chart at a logical X value of its axis, labelled with that
 * value rounded to a whole number, and supports hit testing and moving it by a pixel delta. Its
 * pixel position is kept in horizontalPosition, refreshed on each draw and whenever Value changes
 * while an axis is set. The drawn height is stored in Length and bounds the hit test vertically.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Data
{
    public class ChartPicker : ChartMeasurementTool
    {
        private double value = double.NaN;
        private double horizontalPosition = double.NaN;

        #region Constructor

        public ChartPicker(ChartAxis referentAxis, double value)
            : base(referentAxis)
        {
            // value starts as NaN, which compares unequal to everything, so this assignment always
            // runs the setter and raises Value.
            this.Value = value;
            base.MeasurementType = ChartMeasurementType.ChartPicker;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the 'X' value of the picker.
        /// </summary>
        public double Value
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    if (this.ReferentAxis != null)
                    {
                        // Keeping the pixel position in step here lets HitTest follow a value
                        // change before the next draw.
                        this.horizontalPosition = this.ReferentAxis.GetPixelValue(this.value - this.ReferentAxis.MinValue);
                    }
                    this.RaisePropertyChanged("Value");
                }
            }
        }
        #endregion

        /// <summary>
        /// Draw a picker for chart
        /// </summary>
        /// <param name="dc">Drawing context</param>
        /// <param name="mousePos">The point to show value of picker</param>
        public void DrawPicker(DrawingContext dc, double panoffsetX, double height, Point mousePos, bool showValue)
        {
            if (this.ReferentAxis == null)
            {
                return;
            }

            Length = height;

            //translate from logical to UI coordinates.
            horizontalPosition = ReferentAxis.GetPixelValue(value - ReferentAxis.MinValue);
            Point referenceOrigin = ReferentAxis.StartPoint;

            Point startPoint = new Point(referenceOrigin.X + horizontalPosition + panoffsetX, referenceOrigin.Y);
            Point yEndPoint = new Point(referenceOrigin.X + horizontalPosition + panoffsetX, referenceOrigin.Y - Length);

            dc.DrawLine(this.MeasurePen, startPoint, yEndPoint);

            if (showValue)
            {
                int roundTemporaryValue;

                // Rounds half up. Example: 2.5 becomes 3 and -2.5 becomes -2,
                // and -2.7 becomes -3.
                roundTemporaryValue = (int)System.Math.Floor(value + 0.5);
                FormattedText formattedText = new FormattedText(roundTemporaryValue.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(Chart.FontFamily), 10, Brushes.Red);
                // The red label sits beside the line at the mouse's height, and the same flip
                // rules as the timeline label keep it inside the axis.
                Point formattedTextPnt = new Point(startPoint.X, mousePos.Y);
                if (formattedTextPnt.X + formattedText.Width >= ReferentAxis.EndPoint.X)
                {
                    formattedTextPnt.Offset(-(formattedText.Width + 2), 2);
                }
                else if (formattedTextPnt.Y + formattedText.Height >= ReferentAxis.StartPoint.Y)
                {
                    formattedTextPnt.Offset(2, -(formattedText.Height + 2));
                }
                else
                {
                    formattedTextPnt.Offset(2, 2);
                }
                dc.DrawText(formattedText, formattedTextPnt);
            }
        }

        /// <summary>
        /// Moves by a pixel delta from the cached position with no clamping; the Value setter then
        /// recomputes horizontalPosition from the new value.
        /// </summary>
        public void Offset(double offsetXInPix)
        {
            if (this.ReferentAxis == null)
            {
                return;
            }

            Point refOrigin = this.ReferentAxis.StartPoint;
            double temporaryXCoordinate = refOrigin.X + horizontalPosition;
            temporaryXCoordinate += offsetXInPix;
            horizontalPosition = temporaryXCoordinate - refOrigin.X;
            this.Value = this.ReferentAxis.GetValueFromPixelCoordinate(horizontalPosition);
        }

        public bool HitTest(Point pt)
        {
            // The point comes without the pan: the charts' hit tests remove it before calling.
            Point refOrigin = this.ReferentAxis.StartPoint;
            double offsetXInPix = refOrigin.X + horizontalPosition;

            bool result = false;
            // A hit counts within 2 pixels on either side, inclusive, so a line at X 150 is hit
            // from 148 to 152.
            if (pt.X >= offsetXInPix - 2 && pt.X <= offsetXInPix + 2)
            {
                result = true;
            }

            // Vertically, only the span of the drawn line counts, from its top down to the axis
            // start point.
            if (pt.Y < ReferentAxis.StartPoint.Y - this.Length || pt.Y > ReferentAxis.StartPoint.Y)
            {
                result = false;
            }

            return result;
        }
    }
}
