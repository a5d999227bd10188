/*
 * Draws a vertical marker line on a chart at a logical X value of its ChartAxis. It can add a
 * shaded band of width Range centred on that value and a triangular play head below the axis, and
 * it lets the user drag the line or either edge of the band. The draw methods turn the value into
 * pixels and store that position and the drawn height in fields, which hit testing and dragging
 * then reuse, so a draw has to come first. HitTest(Point) records which part lies under the
 * pointer, and the three-argument Offset acts on that record, so they are called in that order.
 * While a FeedbackTimeLineItem is attached, new Value and Range settings are copied to it and
 * drawing shows its values.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    public class ChartPhysiologyTimeline : BindableBase
    {
        /// <summary>
        /// The part found under the pointer by the last HitTest(Point) call. The three-argument
        /// Offset reads it to decide whether to move the line or resize the band from one edge.
        /// </summary>
        enum HitPosition
        {
            None,
            TimeLine,
            RangeStart,
            RangeEnd
        }

        private ChartAxis refAxis;
        private Brush timelineColor = Brushes.CornflowerBlue;
        private double length;
        /// <summary>
        /// Starts as NaN, which compares unequal to every value, so the constructor's assignment
        /// through Value always passes the change check and IsChanged is already true after
        /// construction.
        /// </summary>
        private double value = double.NaN;
        /// <summary>
        /// Pixel distance of the line from the axis start point, without the pan offset. The draw
        /// methods recompute it, and both Offset overloads and HitTimeLine build on it, so it stays
        /// NaN until the first draw.
        /// </summary>
        private double horizontalPosition = double.NaN;
        /// <summary>
        /// NaN means no band: drawing skips it and both edge hit tests report no hit.
        /// </summary>
        private double range = Double.NaN;
        /// <summary>
        /// Built from timelineColor and strokeThickness. Nothing here changes strokeThickness, so
        /// only a colour change rebuilds the pen.
        /// </summary>
        private Pen pen;
        private double strokeThickness = 2.0;
        private bool isRangeSelectionEnabled;
        /// <summary>
        /// An upper limit that applies only when the line is dragged through the three-argument
        /// Offset; the default leaves that drag effectively unbounded above.
        /// </summary>
        private double maxValue = Double.MaxValue;
        private bool hasSelectionRangeConsistentOpacity = true;
        private HitPosition hitPosition;
        private TimeLineItem feedbackTimeLineItem;



        #region Constructor
        /// <summary>
        /// FeedbackTimeLineItem is still null here, so the initial value is not forwarded anywhere.
        /// </summary>
        public ChartPhysiologyTimeline(ChartAxis referentAxis, double value)
        {
            this.refAxis = referentAxis;
            this.Value = value;
            this.pen = new Pen(timelineColor, strokeThickness);
        }
        #endregion

        #region Properties

        /// <summary>
        /// While set, the draw methods show this item's values, and the Value and Range setters
        /// copy new settings into it. Attaching it copies nothing, and the range-edge hit tests
        /// still use this object's own Value and range.
        /// </summary>
        public TimeLineItem FeedbackTimeLineItem
        {
            get { return feedbackTimeLineItem; }
            set
            {
                if (feedbackTimeLineItem != value)
                {
                    feedbackTimeLineItem = value;
                    OnPropertyChanged("FeedbackTimeLineItem");
                }
            }
        }

        public Brush TimelineColor
        {
            get { return timelineColor; }
            set
            {
                if (timelineColor != value)
                {
                    timelineColor = value;
                    // The pen holds the brush, so it is rebuilt to recolour the line, the band
                    // outlines and the play head.
                    this.pen = new Pen(timelineColor, strokeThickness);
                    OnPropertyChanged("TimelineColor");
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'X' value of the timeline.
        /// </summary>
        public double Value
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    // Both this setter and Range set the flag; nothing in this class clears it.
                    this.IsChanged = true;
                    if (FeedbackTimeLineItem != null)
                    {
                        FeedbackTimeLineItem.Value = value;
                    }
                    OnPropertyChanged("Value");
                }
            }
        }


        public double MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                if (maxValue != value)
                {
                    maxValue = value;
                    OnPropertyChanged("MaxValue");
                }
            }
        }

        public bool IsRangeSelectionEnabled
        {
            get { return isRangeSelectionEnabled; }
            set
            {
                if (isRangeSelectionEnabled != value)
                {
                    this.isRangeSelectionEnabled = value;
                    OnPropertyChanged("IsRangeSelectionEnabled");
                }
            }
        }

        /// <summary>
        /// Full width of the band in axis units, centred on Value, so each edge sits Range / 2
        /// away. For example, Value 10 and Range 4 put the edges at 8 and 12.
        /// </summary>
        public double Range
        {
            get { return range; }
            set
            {
                if (range != value)
                {
                    range = value;
                    this.IsChanged = true;
                    if (FeedbackTimeLineItem != null)
                    {
                        FeedbackTimeLineItem.Range = value;
                    }
                    OnPropertyChanged("Range");
                }
            }
        }

        /// <summary>
        /// When false, the right half of the band is drawn at 0.7 opacity and the left half at 0.5.
        /// The setter raises no PropertyChanged.
        /// </summary>
        public bool HasSelectionRangeConsistentOpacity
        {
            get
            {
                return hasSelectionRangeConsistentOpacity;
            }
            set
            {
                this.hasSelectionRangeConsistentOpacity = value;
            }
        }

        /// <summary>
        /// Gets or sets the axis to which the timeline is bound.
        /// </summary>
        public ChartAxis ReferentAxis
        {
            get { return refAxis; }
            set { refAxis = value; }
        }

        public bool IsChanged { get; set; }

        /// <summary>
        /// Height of the last drawn line. The private HitTest uses it as the upward reach of the
        /// hit area.
        /// </summary>
        protected double Length
        {
            get { return this.length; }
            set { this.length = value; }
        }

        #endregion

        /// <summary>
        /// Draw a timeline for chart
        /// </summary>
        /// <param name="dc">Drawing context</param>
        public void DrawTimeline(DrawingContext dc, double panoffsetX, double height, bool showValue)
        {
            if (this.ReferentAxis == null)
            {
                return;
            }

            Length = height;

            double temporaryValue = this.FeedbackTimeLineItem != null ? this.FeedbackTimeLineItem.Value : this.value;

            double temporaryRange = this.FeedbackTimeLineItem != null ? this.FeedbackTimeLineItem.Range : this.range;

            //translate from logical to UI coordinates.
            horizontalPosition = ReferentAxis.GetPixelValue(temporaryValue - ReferentAxis.MinValue);
            Point referenceOrigin = ReferentAxis.StartPoint;

            // Screen Y grows downward, so the line runs up from the axis start point by Length.
            // panoffsetX shifts the line only on screen and is not stored in horizontalPosition.
            Point startPoint = new Point(referenceOrigin.X + horizontalPosition + panoffsetX, referenceOrigin.Y);
            Point yEndPoint = new Point(referenceOrigin.X + horizontalPosition + panoffsetX, referenceOrigin.Y - Length);

            dc.DrawLine(pen, startPoint, yEndPoint);

            Pen blackPen = new Pen(Brushes.DarkBlue, 1);
            // A 1-pixel dark blue line sits beside the main one, shifted right by the main pen's
            // 2-pixel thickness.
            Point blackStartPoint = new Point(startPoint.X + pen.Thickness, startPoint.Y);
            Point blackEndPoint = new Point(yEndPoint.X + pen.Thickness, yEndPoint.Y);
            dc.DrawLine(blackPen, blackStartPoint, blackEndPoint);

            if (showValue)
            {
                // Decimal places come from the NumberOfDecimalPlaces option, with 3 passed as the
                // default.
                string decimalFormat = StringFormatHelper.DoubleStringFormat(Options.Instance.GetValue("NumberOfDecimalPlaces", 3));
                FormattedText formattedText = new FormattedText(temporaryValue.ToString(decimalFormat, System.Globalization.CultureInfo.CurrentCulture), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(Chart.FontFamily), 10, timelineColor);
                Point formattedTextPnt = new Point(blackStartPoint.X + blackPen.Thickness, startPoint.Y - length / 2);
                // If the label would cross the axis end, it flips to the left of the line.
                // Otherwise, if it would reach below the axis start, it moves up by its height;
                // failing both, it gets a 2-pixel margin. For example, a 40-pixel label at X 590
                // with the axis ending at 600 moves to X 548.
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

            // Whether a range is drawn and its width both come from temporaryRange, which may be
            // the feedback item's.
            if (!Double.IsNaN(temporaryRange) && temporaryRange > 0)
            {
                Brush newBrush = timelineColor.Clone();
                newBrush.Opacity = 0.5;
                newBrush.Freeze();

                // Cloning the frozen brush gives an unfrozen copy, so its opacity can still be
                // raised to 0.7 for the right half. With consistent opacity, both halves keep 0.5.
                Brush replicaNewBrush = newBrush.Clone();
                if (!this.HasSelectionRangeConsistentOpacity)
                {
                    replicaNewBrush.Opacity = 0.7;
                    replicaNewBrush.Freeze();
                }

                double startRange = ReferentAxis.GetPixelValue(temporaryValue - temporaryRange / 2 - ReferentAxis.MinValue) + referenceOrigin.X + panoffsetX;
                double endRange = ReferentAxis.GetPixelValue(temporaryValue + temporaryRange / 2 - ReferentAxis.MinValue) + referenceOrigin.X + panoffsetX;
                // The band is drawn as two halves that meet at its midpoint. For example, edges at
                // pixels 80 and 120 give each half a width of 20, with rectangles from 80 to 100
                // and from 100 to 120.
                double rectWidth = (endRange - startRange) / 2;

                //Range rect could happen at panning time that panning value is far away start point value
                if (rectWidth >= 0)
                {
                    // A negative width would make the Rect constructor throw, so the halves are
                    // drawn only when rectWidth is at least 0.
                    dc.DrawRectangle(newBrush, pen, new Rect(startRange, yEndPoint.Y, rectWidth, this.Length));
                    dc.DrawRectangle(replicaNewBrush, pen, new Rect((endRange + startRange) / 2, yEndPoint.Y, rectWidth, this.Length));
                }

            }
        }

        /// <summary>
        /// Draw the play head of the timeline
        /// </summary>
        /// <param name="dc">Drawing context</param>
        public void DrawTimelinePlayHead(DrawingContext dc, double panoffsetX)
        {
            if (this.ReferentAxis == null)
            {
                return;
            }

            // The play head is a filled triangle below the axis with its apex up, joined by a line
            // to a point one major tick length below the axis.
            double temporaryValue = this.FeedbackTimeLineItem != null ? this.FeedbackTimeLineItem.Value : this.value;

            //translate from logical to UI coordinates.
            horizontalPosition = ReferentAxis.GetPixelValue(temporaryValue - ReferentAxis.MinValue);
            Point referenceOrigin = ReferentAxis.StartPoint;

            Point topPoint = new Point(referenceOrigin.X + horizontalPosition + panoffsetX, referenceOrigin.Y);
            double reference = GetReferenceAxisLabelHeight();
            Point bottomPoint = new Point(topPoint.X, topPoint.Y + ReferentAxis.MajorTicksSize);
            Point besidePoint = new Point(bottomPoint.X, bottomPoint.Y + reference / 2);
            // The triangle's size follows the axis label height. With a height of 12, the apex
            // sits 6 pixels below the tick end and the base 6 further down, spanning 6 pixels on
            // either side of the line.
            Point firstPoint = new Point(besidePoint.X - reference / 2, besidePoint.Y + reference / 2);
            Point secondPoint = new Point(firstPoint.X + reference, firstPoint.Y);
            Point[] points = { besidePoint, firstPoint, secondPoint };

            dc.DrawLine(pen, besidePoint, bottomPoint);

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                // The figure is filled and closed, so the last corner joins back to the apex.
                context.BeginFigure(points[0], true, true);
                context.PolyLineTo(points, true, true);
            }

            geometry.Freeze();

            dc.DrawGeometry(timelineColor, pen, geometry);

        }

        /// <summary>
        /// Moves the line by a pixel delta. Adding and subtracting the axis origin cancels out,
        /// leaving horizontalPosition plus the delta, which is turned back into a value. There is
        /// no clamp to 0 or MaxValue here.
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

        /// <summary>
        /// Applies a pointer drag from refPoint to clickPoint to the part the last HitTest(Point)
        /// found; when it found nothing, nothing changes.
        /// </summary>
        public void Offset(Point clickPoint, Point refPoint, double panoffsetX)
        {
            if (this.ReferentAxis == null)
            {
                return;
            }

            double offsetXInPix = clickPoint.X - refPoint.X;

            Point refOrigin = this.ReferentAxis.StartPoint;
            double temporaryXCoordinate = refOrigin.X + horizontalPosition;

            if (hitPosition == HitPosition.TimeLine)
            {
                temporaryXCoordinate += offsetXInPix;
                horizontalPosition = temporaryXCoordinate - refOrigin.X;

                // The new value is clamped to the range 0 to MaxValue, so dragging left past 0
                // gives 0.
                double targetValue = Math.Max(0, Math.Min(this.MaxValue, this.ReferentAxis.GetValueFromPixelCoordinate(horizontalPosition)));
                double targetXCoordinate = this.ReferentAxis.GetPixelValue(targetValue - ReferentAxis.MinValue) + refOrigin.X + panoffsetX;
                // The clamped value is put back on screen with the pan and kept only if it lands
                // inside the axis bounding rect, with the left edge included and the right edge
                // excluded. horizontalPosition keeps the moved position either way until the next
                // draw.
                if (targetXCoordinate >= ReferentAxis.BoundingRect.Left && targetXCoordinate < ReferentAxis.BoundingRect.Right)
                {
                    this.Value = targetValue;
                }
            }
            else if (hitPosition == HitPosition.RangeStart)
            {
                // The start edge moves only while the pointer stays left of the line, with a
                // 1-pixel margin.
                if (clickPoint.X >= temporaryXCoordinate - 1 + panoffsetX)
                {
                    return;
                }

                // The delta moves the left edge in pixels, and Range is then rebuilt from Value so
                // the band stays centred and the right edge mirrors the move. For example, Value
                // 10 with the left edge moved to 7 gives Range 6 and a right edge at 13.
                double newLeftMargin = this.ReferentAxis.GetPixelValue(this.Value - this.Range / 2 - ReferentAxis.MinValue) + offsetXInPix;
                double valueAtNewLeftMargin = this.ReferentAxis.GetValueFromPixelCoordinate(newLeftMargin);
                this.Range = (this.Value - valueAtNewLeftMargin) * 2;
            }
            else if (hitPosition == HitPosition.RangeEnd)
            {
                // The mirror of the start-edge case: the end edge moves only while the pointer
                // stays right of the line.
                if (clickPoint.X <= temporaryXCoordinate + 1 + panoffsetX)
                {
                    return;
                }

                double newRightMargin = this.ReferentAxis.GetPixelValue(this.Value + this.Range / 2 - ReferentAxis.MinValue) + offsetXInPix;
                double valueAtNewRightMargin = this.ReferentAxis.GetValueFromPixelCoordinate(newRightMargin);
                this.Range = (valueAtNewRightMargin - this.Value) * 2;
            }
        }

        /// <summary>
        /// The edges are tried before the line, so where an edge lies within reach of the line, the
        /// edge wins. The result is kept for the next three-argument Offset and is None when
        /// nothing is hit.
        /// </summary>
        public bool HitTest(Point pt)
        {
            this.hitPosition = HitPosition.None;

            bool result = false;
            result = HitRangeStart(pt);
            if (result)
            {
                hitPosition = HitPosition.RangeStart;
            }
            else
            {
                result = HitRangeEnd(pt);
                if (result)
                {
                    hitPosition = HitPosition.RangeEnd;
                }
                else
                {
                    result = HitTimeLine(pt);
                    if (result)
                    {
                        hitPosition = HitPosition.TimeLine;
                    }
                }
            }


            return result;
        }

        private bool HitTest(Point pt, double pos)
        {
            bool result = false;

            double offsetX = pos;

            // The pan is read from the axis's PanOffset property when that holds a double;
            // otherwise the position is tested unpanned.
            object panObj = this.ReferentAxis.GetProperty("PanOffset");
            if (panObj != null && panObj is double)
            {
                double panoffsetX = (double)panObj;
                offsetX = pos + panoffsetX;
            }

            double sensitivity = 3;
            // A point counts within 3 pixels on either side, inclusive. For example, a line at 100
            // with a pan of 20 is hit for X from 117 to 123.
            if (pt.X >= offsetX - sensitivity && pt.X <= offsetX + sensitivity)
            {
                result = true;
            }

            // If the point is over axis line, should not hit any timeline
            if ((pt.Y < ReferentAxis.StartPoint.Y - this.Length) || (pt.Y > ReferentAxis.StartPoint.Y + ReferentAxis.BoundingRect.Height))
            {
                // Vertically, the hit area runs from the top of the drawn line down to the bottom
                // of the axis bounding rect, both measured from the axis start point.
                result = false;
            }

            return result;
        }

        private bool HitTimeLine(Point pt)
        {
            // Uses the position cached by the last draw, so it follows the feedback item's value
            // when one was drawn.
            double offsetX = ReferentAxis.StartPoint.X + horizontalPosition;
            return HitTest(pt, offsetX);
        }

        private bool HitRangeStart(Point pt)
        {
            // Only NaN turns the edge tests off. A Range of 0 puts both edges on the line, where
            // they take precedence in HitTest.
            if (Double.IsNaN(range))
            {
                return false;
            }

            // Like the drawing code, this subtracts the axis MinValue before the pixel
            // conversion.
            double temporaryValue = ReferentAxis.GetPixelValue(Value - range / 2 - ReferentAxis.MinValue);
            double offsetX = ReferentAxis.StartPoint.X + temporaryValue;
            return HitTest(pt, offsetX);
        }

        private bool HitRangeEnd(Point pt)
        {
            if (Double.IsNaN(range))
            {
                return false;
            }

            double temporaryValue = ReferentAxis.GetPixelValue(Value + range / 2 - ReferentAxis.MinValue);
            double offsetX = ReferentAxis.StartPoint.X + temporaryValue;
            return HitTest(pt, offsetX);
        }

        private double GetReferenceAxisLabelHeight()
        {
            // The height of a single T in the axis label font serves as the play head's size unit.
            FormattedText formattedText = new FormattedText("T", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                ReferentAxis.AxisLabelsTypefaceFont.Typeface, ReferentAxis.AxisLabelsTypefaceFont.FontSize, ReferentAxis.AxisLabelsTypefaceFont.Color);
            return formattedText.Height;
        }

    }
}
