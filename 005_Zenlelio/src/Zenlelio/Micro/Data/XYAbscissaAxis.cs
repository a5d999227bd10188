/*
 * Lays out and paints a horizontal chart axis, with its line on the bottom or top, over a linear
 * or logarithmic scale, using WPF drawing. UpdateTicksAndValues, reached through UpdateTicksCore,
 * rebuilds MajorValues and MajorTicks from MinValue, MaxValue, MajorTick and AxisStartPoint. It
 * also records the widest and tallest label, which CalculateMinimumNeededSize uses to reserve
 * space. Draw then walks MajorTicks and reads MajorValues at the same index, so both lists must
 * come from the same rebuild before painting. GetPixelValueCore and
 * GetValueFromPixelCoordinateCore convert between data values and horizontal pixel offsets. The
 * zoom-rectangle overrides keep the pre-zoom range in ZoomModeMin and ZoomModeMax while a drag is
 * in progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// XY Diagram Abscissa Axis class; represents X or Y axis with horizontal positions
    /// supports logarithmic or linear scaling
    /// </summary>
    public class XYAbscissaAxis : OrdinateAxis
    {
        /// <summary>
        /// Horizontal Alignment
        /// </summary>
        private HorizontalAlignment alignment = HorizontalAlignment.Center;

        /// <summary>
        /// Constructor
        /// </summary>
        public XYAbscissaAxis(ChartType chartType)
            : base(chartType)
        {
            // Both assignments run after the base constructor has finished, so they replace
            // whatever values the base class gave these two properties for this axis type.
            SmartLabelCategory = SmartAxisLabelMode.Allowed_1_2_5_10;
            ForceRoundingToInteger = false;
        }

        #region properties

        /// <summary>
        /// Gets or sets Horizontal alignment
        /// </summary>
        public HorizontalAlignment Alignment
        {
            // Reads and writes the same field that SetPropertyCore, CopyCore, SaveToXmlCore and
            // LoadFromXmlCore use, so the caption placement in Draw follows whichever of these
            // wrote it last.
            get
            {
                return alignment;
            }

            set
            {
                alignment = value;
            }
        }

        #endregion

        /// <summary>
        /// Draw axis
        /// </summary>
        /// <param name="dc">Device context</param>
        public void Draw(DrawingContext dc)
        {
            // not validate if nothing to draw
            if (this.MajorValues == null || this.MajorValues.Count == 0)
            {
                // With a null or empty value list nothing is painted at all, not even the axis
                // line or the caption, and no timing section is opened.
                return;
            }

            if (!this.DrawAxis)
            {
                // A disabled axis returns before any pen, brush or text object is created, so
                // turning DrawAxis off costs nothing per frame.
                return;
            }

            // The timing section covers all the painting below and is stopped only at the very end
            // of the method, which is why both early returns come before it.
            TimingSection timingDraw = new TimingSection(this, 51, "Draw Axis intern");

            // line pen
            Pen linePen = new Pen(this.LineColor, 1);
            // This one pen draws the central line, every visible minor tick and every visible
            // major tick, so they all share LineColor, width 1 and LineStyle.
            linePen.DashStyle = SharedResources.GetDashStyle(this.LineStyle);

            // draw central line
            dc.DrawLine(linePen, this.StartPoint, this.EndPoint);

            // orientation labels
            double labelsOrientation = this.LabelsOrientation;
            // Negative angles are mapped into the range the branches below test: -30 becomes 330
            // and -360 becomes 0. Only 0 up to but not including 360 matches a branch, so an angle
            // outside that range leaves the label corners from the previous label.
            if (labelsOrientation < 0)
            {
                labelsOrientation = 360 - Math.Abs(labelsOrientation);
            }

            // The major grid pen takes its own color, thickness and dash style, independent of the
            // axis line pen.
            Pen AMGPen = new Pen(this.AxisMajorGridColor, this.AxisMajorGridStrokeThickness);
            AMGPen.DashStyle = SharedResources.GetDashStyle(this.AxisMajorGridStyle);

            // Minor grid lines reuse the major grid dash style but at half its thickness, so a
            // major grid stroke of 2 gives minor grid strokes of 1.
            Pen AMGPenDarker = new Pen(CreateMinorGridBrush(), this.AxisMajorGridStrokeThickness / 2);
            AMGPenDarker.DashStyle = SharedResources.GetDashStyle(this.AxisMajorGridStyle);

            // On a bottom axis this grows to the largest Y reached by any label edge, and the
            // caption is placed 1 px below it.
            double lastPositionEdgeLabel = 0.0;
            // On a top axis this shrinks to the smallest Y (the topmost label edge) over all
            // labels, and the caption is placed just above it.
            double lastValueDisplayedOnAxis = 0.0;
            // Minor ticks from every major interval are appended here in creation order for the
            // whole loop, and the label placement further down reads entries from this list by the
            // major index i.
            List<ChartAxisTick> minorTick = new List<ChartAxisTick>();

            // These points are declared once and overwritten per label: tick1 is the text origin
            // and rotation center, and pointA, pointB and pointC are the other corners of the
            // rotated label box, all in unrotated screen coordinates.
            Point tick1 = new Point();
            Point pointA = new Point();
            Point pointB = new Point();
            Point pointC = new Point(); // label corners
            Brush brushLabel = this.AxisLabelsTypefaceFont.Color;
            // One text helper both measures each label and builds its glyph run, so the size used
            // for the corner math matches the text that is drawn.
            FastDrawText ft = new FastDrawText(this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize);

            // draw entire visible labels and ticks
            for (int i = 0; i < this.MajorTicks.Count; i++)
            {
                // drawing ticks
                if ((this.MinorTickMarkType != TickDrawType.tdNone && this.AxisShowMinorTicks) || this.AxisShowMinorGrid)
                {
                    // Minor positions are computed whenever minor ticks are enabled with a mark
                    // type, or the minor grid is on. If no mark type branch below matches, startY
                    // and endY keep their values from the previous minor tick.
                    double startY = 0, endY = 0;
                    double currAxisStep = 0;
                    // The spacing of the first two major ticks is used for every interval. For
                    // ticks at x 100 and 160 the step is 60; with a single major tick it stays 0
                    // and all minors collapse onto that tick.
                    if (this.MajorTicks.Count >= 2)
                    {
                        // distance of Major ticks
                        currAxisStep = Math.Abs(this.MajorTicks[1].EndPoint.X - this.MajorTicks[0].EndPoint.X);
                    }

                    // drawing minor ticks
                    double stepY = currAxisStep / (this.MinorTick + 1);
                    // posX is measured from the end point of major tick i, so minors are laid out
                    // to the right of each major tick, including the last one.
                    double posX = 0;
                    // j runs from 1 to MinorTick inclusive. With MinorTick 4 and a 60 px step,
                    // stepY is 60/5 = 12 and the linear minors sit at +12, +24, +36 and +48.
                    for (int j = 1; j < this.MinorTick + 1; j++)
                    {
                        // draw x position for minor tick
                        if (this.ScaleType == ChartScaleType.Linear)
                        {
                            // for linear
                            posX = this.MajorTicks[i].EndPoint.X + (j * stepY);
                        }
                        else
                        {
                            // for log10
                            if (j >= this.MinorTick)
                            {
                                // On a log scale the last j is skipped, because its position ratio
                                // would be exactly 1 and would land on the next major tick.
                                continue;
                            }

                            // The ratio of two logs does not depend on the base. With MinorTick 9,
                            // log(10) is the divisor; j = 1 gives log10 2 ≈ 0.301, so the first
                            // minor sits at 30.1% of the interval, and j = 8 gives log10 9 ≈
                            // 0.954.
                            double log10Minor = Math.Log(this.MinorTick + 1, this.LogarithmBase);
                            double log10j = Math.Log(j + 1, this.LogarithmBase);
                            double stepLogPosition = log10j / log10Minor;

                            posX = this.MajorTicks[i].EndPoint.X + (stepLogPosition * currAxisStep);
                        }

                        // WPF Y grows downward, so for a bottom axis "outside" means from the line
                        // down by MinorTicksSize. A tdNone mark type is given the same span, which
                        // still matters because the minor grid starts at endY.
                        if (this.MinorTickMarkType == TickDrawType.tdOutside || this.MinorTickMarkType == TickDrawType.tdNone)
                        {
                            if (this.LinePosition == AxisLinePosition.Bottom)
                            {
                                startY = this.EndPoint.Y;
                                endY = this.EndPoint.Y + this.MinorTicksSize;
                            }
                            else
                            {
                                startY = this.EndPoint.Y - this.MinorTicksSize;
                                endY = this.EndPoint.Y;
                            }
                        }
                        else if (this.MinorTickMarkType == TickDrawType.tdInside)
                        {
                            // Inside marks point the other way: up from the line on a bottom axis
                            // and down on a top axis.
                            if (this.LinePosition == AxisLinePosition.Bottom)
                            {
                                startY = this.EndPoint.Y - this.MinorTicksSize;
                                endY = this.EndPoint.Y;
                            }
                            else
                            {
                                startY = this.EndPoint.Y;
                                endY = this.EndPoint.Y + this.MinorTicksSize;
                            }
                        }
                        else if (this.MinorTickMarkType == TickDrawType.tdCross)
                        {
                            // Cross marks reach MinorTicksSize to both sides, so they are twice
                            // the length of inside or outside marks.
                            startY = this.EndPoint.Y - this.MinorTicksSize;
                            endY = this.EndPoint.Y + this.MinorTicksSize;
                        }

                        // Every computed minor tick goes into the list even when it falls off the
                        // axis, but it is drawn only when posX lies between StartPoint.X and
                        // EndPoint.X.
                        if (this.AxisShowMinorTicks)
                        {
                            // create tick for minor ruler
                            ChartAxisTick acicMinorTick = new ChartAxisTick(
                                                            new Point(posX, startY),
                                                            new Point(posX, endY));

                            // fill collection for showing minor ruler
                            minorTick.Add(acicMinorTick);

                            // draw minor tick
                            if (posX >= this.StartPoint.X && posX <= this.EndPoint.X)
                            {
                                acicMinorTick.Draw(dc, linePen);
                            }
                        }

                        if (this.AxisShowMinorGrid)
                        {
                            // draw minor grid
                            if (posX >= this.StartPoint.X && posX <= this.EndPoint.X)
                            {
                                // Bottom-axis minor grid lines run from the tick's endY up by
                                // GridLength; top-axis lines run from endY + GridLength back to
                                // endY, that is, downward into the plot.
                                if (this.LinePosition == AxisLinePosition.Bottom)
                                {
                                    dc.DrawLine(AMGPenDarker, new Point(posX, endY), new Point(posX, endY - this.GridLength));
                                }
                                else
                                {
                                    dc.DrawLine(AMGPenDarker, new Point(posX, endY + this.GridLength), new Point(posX, endY));
                                }
                            }
                        }
                    }
                }

                // drawing major tick
                if (this.MajorTickMarkType != TickDrawType.tdNone && this.AxisShowMajorTicks)
                {
                    // Both sides are rounded to two decimals so that a tick computed as 399.999 on
                    // an axis ending at 400 still counts as inside and is drawn.
                    if (Math.Round(this.MajorTicks[i].StartPoint.X, 2) <= Math.Round(this.EndPoint.X, 2) &&
                        Math.Round(this.MajorTicks[i].StartPoint.X, 2) >= Math.Round(this.StartPoint.X, 2))
                    {
                        this.MajorTicks[i].Draw(dc, linePen);
                    }
                }

                // Drawing Major Grid
                if (this.AxisShowMajorGrid)
                {
                    if (Math.Round(this.MajorTicks[i].StartPoint.X, 2) <= Math.Round(this.EndPoint.X, 2) &&
                        Math.Round(this.MajorTicks[i].StartPoint.X, 2) >= Math.Round(this.StartPoint.X, 2))
                    {
                        // Major grid lines start at the axis line (StartPoint.Y) rather than at
                        // the tick end, and extend GridLength upward for a bottom axis or downward
                        // for a top axis.
                        if (this.LinePosition == AxisLinePosition.Bottom)
                        {
                            dc.DrawLine(AMGPen, new Point(this.MajorTicks[i].StartPoint.X, this.StartPoint.Y), new Point(this.MajorTicks[i].StartPoint.X, this.StartPoint.Y - this.GridLength));
                        }
                        else
                        {
                            dc.DrawLine(AMGPen, new Point(this.MajorTicks[i].StartPoint.X, this.StartPoint.Y), new Point(this.MajorTicks[i].StartPoint.X, this.StartPoint.Y + this.GridLength));
                        }
                    }
                }

                // measure and draw value labels
                double numberValue = 0.0;
                // If the value cannot be converted, the exception is swallowed and numberValue
                // stays 0, so that label is formatted and drawn as zero.
                try
                {
                    numberValue = ChartValuesConverters.ObjectToDouble(this.MajorValues[i]);
                }
                catch
                {
                    // silent catch
                }

                string outxt = string.Empty;
                // Date values are read as OLE Automation dates, in days. OnlyTime values are read
                // as milliseconds added to the default DateTime, so 90000 shows as the time
                // 00:01:30.
                if (this.CategoryType == ChartAxisCategoryType.DateTime)
                {
                    if (this.DateTimeType == ChartDateTimeType.OnlyDate)
                    {
                        outxt = ChartValuesConverters.DateTimeToString(DateTime.FromOADate(numberValue), true, false);
                    }
                    else if (this.DateTimeType == ChartDateTimeType.OnlyTime)
                    {
                        DateTime t0 = default(DateTime);
                        t0 = t0.Add(TimeSpan.FromMilliseconds(numberValue));
                        outxt = ChartValuesConverters.DateTimeToString(t0, false, true);
                    }
                    else
                    {
                        outxt = ChartValuesConverters.DateTimeToString(DateTime.FromOADate(numberValue), true, true);
                    }
                }
                else
                {
                    // Numeric labels use the axis format string with the current culture, the same
                    // as in UpdateTicksAndValues, so the drawn text matches the measured text.
                    outxt = numberValue.ToString(this.AxisFormatValuesDisplay);
                }

                // The size is measured unrotated; the rotation is applied through the corner math
                // below and the transform pushed before drawing.
                Size sizeMeasure = ft.GetSize(outxt);
                double width = sizeMeasure.Width;
                double height = sizeMeasure.Height;

                // label position determination:
                // position label
                if (this.LinePosition == AxisLinePosition.Bottom)
                {
                    // For a bottom axis the label starts 2 px below whichever tick end reaches
                    // lowest. With no ticks shown that is 2 px below the axis line.
                    if (!this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
                    {
                        tick1.Y = this.EndPoint.Y + 2;
                    }
                    else if (this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
                    {
                        if (this.MajorTickMarkType == TickDrawType.tdCross || this.MajorTickMarkType == TickDrawType.tdOutside)
                        {
                            tick1.Y = this.MajorTicks[i].EndPoint.Y + 2;
                        }
                        else
                        {
                            tick1.Y = this.EndPoint.Y + 2;
                        }
                    }
                    else if (!this.AxisShowMajorTicks && this.AxisShowMinorTicks)
                    {
                        // Minor tick i is used only when the list holds more than i entries;
                        // otherwise the label falls back to 2 px below the axis line.
                        if ((this.MinorTickMarkType == TickDrawType.tdCross || this.MinorTickMarkType == TickDrawType.tdOutside) && minorTick.Count > i)
                        {
                            tick1.Y = minorTick[i].EndPoint.Y + 2;
                        }
                        else
                        {
                            tick1.Y = this.EndPoint.Y + 2;
                        }
                    }
                    else
                    {
                        Debug.Assert(this.AxisShowMajorTicks && this.AxisShowMinorTicks, "if not this, then this condition is wrong!");
                        // With both kinds of tick shown, the label goes below the lower of the
                        // major tick end and minor entry i, plus 2 px. If no minor tick was
                        // created, it sits right at the major tick end with no 2 px gap.
                        tick1.Y = this.MajorTicks[i].EndPoint.Y;
                        if (minorTick.Count > 0)
                        {
                            tick1.Y = Math.Max(this.MajorTicks[i].EndPoint.Y, minorTick[i].EndPoint.Y) + 2;
                        }
                    }

                    // When labels are hidden, only tick1.Y matters: it is copied into
                    // lastPositionEdgeLabel so the caption still clears the ticks.
                    if (this.ShowAxisLabels)
                    {
                        double verticalOffset = 0.0; // distance between ruler and label
                        // At 0 degrees the box is upright. With the origin at (101, 212), width 30
                        // and height 12, C is (131, 224), A is (131, 212), B is (101, 224), and
                        // the offset is the bottom edge, 224.
                        if (labelsOrientation >= 0 && labelsOrientation < 90)
                        {
                            tick1.X = this.MajorTicks[i].StartPoint.X + 1;
                            if (labelsOrientation == 0)
                            {
                                // only vertical position
                                pointC.X = tick1.X + width;
                                pointC.Y = tick1.Y + height; // bottom right
                                pointA.X = pointC.X;
                                pointA.Y = tick1.Y; // top right
                                pointB.X = tick1.X; // bottom left
                                pointB.Y = pointC.Y;
                                verticalOffset = pointC.Y;
                            }
                            else
                            {
                                // horizontal position
                                tick1.X += Math.Cos(MathHelper.DegreesToRadians * (90 - labelsOrientation)) * height;
                                // For 30 degrees, with width 30 and height 12, the origin first
                                // moves right by sin 30 × 12 = 6. C is then origin + (25.98 − 6,
                                // 15 + 10.39), which is the far corner after a clockwise rotation,
                                // and its Y (+25.39) becomes the offset.
                                pointC.X = tick1.X + ((Math.Cos(MathHelper.DegreesToRadians * labelsOrientation) * width) - (Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * height));
                                pointC.Y = tick1.Y + ((Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * width) + (Math.Cos(MathHelper.DegreesToRadians * labelsOrientation) * height));

                                // horizontal position
                                verticalOffset = pointC.Y;
                                pointA.X = tick1.X + Math.Cos(MathHelper.DegreesToRadians * labelsOrientation) * width; // top right
                                pointA.Y = tick1.Y + Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * width;
                                pointB.X = pointC.X - (Math.Cos(MathHelper.DegreesToRadians * labelsOrientation) * width);
                                pointB.Y = pointC.Y - (Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * width);
                            }
                        }
                        else if (labelsOrientation >= 90 && labelsOrientation < 180)
                        {
                            // Every angle from 90 to below 180 starts 1 px right of the major tick
                            // before its own shift.
                            tick1.X = this.MajorTicks[i].StartPoint.X + 1;
                            if (labelsOrientation == 90)
                            {
                                // vertical position
                                tick1.X += height;
                                // At 90 degrees the text runs downward and its height extends to
                                // the left of the origin. Moving the origin right by the height
                                // keeps the box starting at the tick, and the offset is its
                                // bottom, tick1.Y + width.
                                pointC.X = tick1.X - height;
                                pointC.Y = tick1.Y + width;
                                pointA.X = pointC.X;
                                pointA.Y = tick1.Y;
                                pointB.X = tick1.X;
                                pointB.Y = pointC.Y;
                                verticalOffset = pointC.Y;
                            }
                            else
                            {
                                // horizontal position
                                double dtmpX = Math.Sin(MathHelper.DegreesToRadians * (90 - (labelsOrientation - 90))) * height;
                                // Both shifts use 180 minus the angle. For 120 degrees with height
                                // 12, X moves +10.39 and then −6, and Y moves +6. The corners then
                                // use the 30 degrees past 90, and the offset comes from pointA.
                                double dtmpY = Math.Cos(MathHelper.DegreesToRadians * (90 - (labelsOrientation - 90))) * height;
                                tick1.X += dtmpX;
                                tick1.Y += dtmpY;
                                tick1.X -= Math.Cos(MathHelper.DegreesToRadians * (90 - (labelsOrientation - 90))) * height;
                                pointC.X = tick1.X - ((Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width) + (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * height));
                                pointC.Y = tick1.Y + ((Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width) - (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * height));

                                // horizontal position
                                pointA.X = tick1.X - (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width); // top right
                                pointA.Y = tick1.Y + (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width);
                                pointB.X = pointC.X + (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width);
                                pointB.Y = pointC.Y - (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width); // bottom left

                                // horizontal position
                                verticalOffset = pointA.Y;
                            }
                        }
                        else if (labelsOrientation >= 180 && labelsOrientation < 270)
                        {
                            // Every angle from 180 to below 270 starts 1 px right of the major
                            // tick before its own shift.
                            tick1.X = this.MajorTicks[i].StartPoint.X + 1;
                            if (labelsOrientation == 180)
                            {
                                // vertical position
                                tick1.X += width;
                                // At 180 degrees the text is upside down and extends left and up
                                // from its origin. Moving the origin by the full width and height
                                // puts the box below and right of the tick, and the offset is its
                                // lower edge.
                                tick1.Y += height;
                                verticalOffset = tick1.Y;
                                pointC.X = tick1.X - width;
                                pointC.Y = tick1.Y - height;
                                pointA.X = pointC.X;
                                pointA.Y = tick1.Y;
                                pointB.X = tick1.X;
                                pointB.Y = pointC.Y;
                            }
                            else
                            {
                                // horizontal position
                                double vertDispl = Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * (height + width);
                                // For 210 degrees, with width 30 and height 12, the origin moves
                                // down 0.5 × 42 = 21 and right 25.98 − 6 = 19.98, then right again
                                // by 6. C is recovered by subtracting the first two shifts, and
                                // the offset is the shifted origin Y.
                                double horzDispl = (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * width) - (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * height);
                                tick1.X += horzDispl;
                                tick1.Y += vertDispl;
                                tick1.X += Math.Cos(MathHelper.DegreesToRadians * (90 - (labelsOrientation - 180))) * height;
                                verticalOffset = tick1.Y;
                                pointC.X = tick1.X - horzDispl;
                                pointC.Y = tick1.Y - vertDispl;

                                // horizontal position
                                pointA.X = tick1.X - (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * width); // top right
                                pointA.Y = tick1.Y - (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * width);
                                pointB.X = pointC.X + (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * width);
                                pointB.Y = pointC.Y + (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * width); // bottom left
                            }
                        }
                        else if (labelsOrientation >= 270 && labelsOrientation < 360)
                        {
                            // vertical position
                            tick1.X = this.MajorTicks[i].StartPoint.X + 1;
                            if (labelsOrientation == 270)
                            {
                                // At 270 degrees the text runs upward from its origin, so moving
                                // the origin down by the width keeps the whole box below the tick;
                                // C is (X + height, Y − width).
                                tick1.Y += width;
                                verticalOffset = tick1.Y;
                                pointC.X = tick1.X + height;
                                pointC.Y = tick1.Y - width;
                                pointA.X = pointC.X;
                                pointA.Y = tick1.Y; // top right
                                pointB.X = tick1.X; // bottom left
                                pointB.Y = pointC.Y; // bottom left
                            }
                            else
                            {
                                // horizontal position
                                double tmpheight = Math.Sin(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width;
                                // For 330 degrees, with width 30 and height 12, the origin moves
                                // down 15 and left 25.98, then left again by sin 30 × 12 = 6. The
                                // offset is taken from pointB.
                                double tmpwidth = Math.Cos(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width;
                                tick1.X -= tmpwidth;
                                tick1.Y += tmpheight;
                                tick1.X -= Math.Cos(MathHelper.DegreesToRadians * (90 - (360 - labelsOrientation))) * height;
                                pointC.X = tick1.X + ((Math.Cos(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width) + (Math.Sin(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * height));
                                pointC.Y = tick1.Y - ((Math.Sin(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width) - (Math.Cos(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * height));

                                // horizontal position
                                pointA.X = tick1.X + (Math.Cos(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width); // top right
                                pointA.Y = tick1.Y - (Math.Sin(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width);
                                pointB.X = pointC.X - (Math.Cos(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width); // bottom left
                                pointB.Y = pointC.Y + (Math.Sin(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width);

                                // horizontal position
                                verticalOffset = pointB.Y;
                            }
                        }

                        // Only the lowest label edge over all ticks is kept, so the caption clears
                        // the longest rotated label.
                        lastPositionEdgeLabel = Math.Max(lastPositionEdgeLabel, verticalOffset);

                        // draw label
                        dc.PushTransform(new RotateTransform(labelsOrientation, tick1.X, tick1.Y));
                        if (this.BoundingRect.Contains(tick1) && this.BoundingRect.Contains(pointC) && this.BoundingRect.Contains(pointA) && this.BoundingRect.Contains(pointB))
                        {
                            dc.DrawGlyphRun(brushLabel, ft.CreateGlyphRun(outxt, tick1, true, false));
                        }

                        dc.Pop();
                    }
                    else
                    {
                        // Without labels, each iteration overwrites the value, so the caption is
                        // placed from the tick end of the last major tick.
                        lastPositionEdgeLabel = tick1.Y;
                    }
                }
                else if (this.LinePosition == AxisLinePosition.Top)
                {
                    if (!this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
                    {
                        // For a top axis the label anchor is 2 px above the highest tick start, or
                        // 2 px above the axis line when no ticks are shown.
                        tick1.Y = this.StartPoint.Y - 2;
                    }
                    else if (this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
                    {
                        if (this.MajorTickMarkType == TickDrawType.tdCross || this.MajorTickMarkType == TickDrawType.tdOutside)
                        {
                            tick1.Y = this.MajorTicks[i].StartPoint.Y - 2;
                        }
                        else
                        {
                            tick1.Y = this.StartPoint.Y - 2;
                        }
                    }
                    else if (!this.AxisShowMajorTicks && this.AxisShowMinorTicks)
                    {
                        // As on the bottom axis, minor entry i is used only when the list is long
                        // enough; otherwise the label falls back to 2 px above the line.
                        if ((this.MinorTickMarkType == TickDrawType.tdCross || this.MinorTickMarkType == TickDrawType.tdOutside) && minorTick.Count > i)
                        {
                            tick1.Y = minorTick[i].StartPoint.Y - 2;
                        }
                        else
                        {
                            tick1.Y = this.StartPoint.Y - 2;
                        }
                    }
                    else
                    {
                        Debug.Assert(this.AxisShowMajorTicks && this.AxisShowMinorTicks, "if not this, then this condition is wrong!");
                        // With both tick kinds shown, the anchor is 2 px above the higher of the
                        // two tick starts, or at the major tick start itself when no minor ticks
                        // exist.
                        tick1.Y = this.MajorTicks[i].StartPoint.Y;
                        if (minorTick.Count > 0)
                        {
                            tick1.Y = Math.Min(this.MajorTicks[i].StartPoint.Y, minorTick[i].StartPoint.Y) - 2;
                        }
                    }

                    // For a top axis, each angle branch moves the origin up so the rotated box
                    // ends near the anchor instead of starting at it.
                    if (this.ShowAxisLabels)
                    {
                        double verticalOffset = 0.0; // distance between ruler and label
                        if (labelsOrientation >= 0 && labelsOrientation < 90)
                        {
                            tick1.X = this.MajorTicks[i].StartPoint.X + 1;
                            // At 0 degrees the text is lifted by its height so its bottom edge
                            // sits at the anchor, and the offset is the new top edge.
                            if (labelsOrientation == 0)
                            {
                                // vertical position
                                tick1.Y -= height;
                                verticalOffset = tick1.Y;
                                pointC.X = tick1.X + width;
                                pointC.Y = tick1.Y + height;
                                pointA.X = pointC.X;
                                pointA.Y = tick1.Y; // top right
                                pointB.X = tick1.X; // bottom left
                                pointB.Y = pointC.Y; // bottom left
                            }
                            else
                            {
                                // horizontal position
                                double heightTmp = Math.Cos(MathHelper.DegreesToRadians * labelsOrientation) * width - Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * height;
                                double widthTmp = Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * width + Math.Cos(MathHelper.DegreesToRadians * labelsOrientation) * height;
                                tick1.X -= heightTmp;
                                tick1.Y -= widthTmp;
                                tick1.X -= Math.Cos(MathHelper.DegreesToRadians * (90 - labelsOrientation)) * height;
                                verticalOffset = tick1.Y;
                                pointC.X = tick1.X + ((Math.Cos(MathHelper.DegreesToRadians * labelsOrientation) * width) - (Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * height));
                                pointC.Y = tick1.Y + (Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * width) + (Math.Cos(MathHelper.DegreesToRadians * labelsOrientation) * height);

                                // horizontal position
                                pointA.X = tick1.X + Math.Cos(MathHelper.DegreesToRadians * labelsOrientation) * width; // top right
                                pointA.Y = tick1.Y + Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * width;
                                pointB.X = pointC.X - (Math.Cos(MathHelper.DegreesToRadians * labelsOrientation) * width); // bottom left
                                pointB.Y = pointC.Y - (Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * width);
                            }
                        }
                        else if (labelsOrientation >= 90 && labelsOrientation < 180)
                        {
                            tick1.X = this.MajorTicks[i].StartPoint.X + 1;
                            // At 90 degrees the origin moves up by the width and right by the
                            // height, so the downward-running text ends at the anchor; the offset
                            // is the new top.
                            if (labelsOrientation == 90)
                            {
                                // vertical position
                                tick1.Y -= width;
                                tick1.X += height;
                                verticalOffset = tick1.Y;
                                pointC.X = tick1.X - height;
                                pointC.Y = tick1.Y + width;
                                pointA.X = pointC.X;
                                pointA.Y = tick1.Y;
                                pointB.X = tick1.X;
                                pointB.Y = pointC.Y;
                            }
                            else
                            {
                                // horizontal position
                                double widthTmp = Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width;
                                double heightTmp = Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width;
                                tick1.X += widthTmp;
                                tick1.Y -= heightTmp;
                                tick1.X += Math.Cos(MathHelper.DegreesToRadians * (90 - (labelsOrientation - 90))) * height;
                                pointC.X = tick1.X - ((Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width * 1) + (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * height));
                                pointC.Y = tick1.Y + (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width) - (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * height);

                                // horizontal position
                                pointA.X = tick1.X - (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width); // top right
                                pointA.Y = tick1.Y + (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width);
                                pointB.X = pointC.X + (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width);
                                pointB.Y = pointC.Y - (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * width); // bottom left

                                // vertical position
                                verticalOffset = pointB.Y;
                            }
                        }
                        else if (labelsOrientation >= 180 && labelsOrientation < 270)
                        {
                            tick1.X = this.MajorTicks[i].StartPoint.X + 1;
                            // At 180 degrees the origin moves right by the width and keeps its Y,
                            // since upside-down text already extends upward; the offset is the top
                            // edge, C.Y.
                            if (labelsOrientation == 180)
                            {
                                // vertical position
                                tick1.X += width;
                                pointC.X = tick1.X - width;
                                pointC.Y = tick1.Y - height;
                                pointA.X = pointC.X;
                                pointA.Y = tick1.Y;
                                pointB.X = tick1.X;
                                pointB.Y = pointC.Y;
                                verticalOffset = pointC.Y;
                            }
                            else
                            {
                                // horizontal position
                                pointC.X = tick1.X - (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * width - Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * height);
                                pointC.Y = tick1.Y - (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * width + Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * height);
                                tick1.X -= Math.Cos(MathHelper.DegreesToRadians * (90 - (labelsOrientation - 180))) * height;
                                verticalOffset = pointC.Y;

                                // horizontal position
                                pointA.X = tick1.X - (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * width); // top right
                                pointA.Y = tick1.Y - (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * width);
                                pointB.X = pointC.X + (Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * width);
                                pointB.Y = pointC.Y + (Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * width); // bottom left
                            }
                        }
                        else if (labelsOrientation >= 270 && labelsOrientation < 360)
                        {
                            tick1.X = this.MajorTicks[i].StartPoint.X + 1;
                            // At 270 degrees the text already runs upward from the anchor, so the
                            // origin stays put and the offset is the top, Y − width.
                            if (labelsOrientation == 270)
                            {
                                // vertical position
                                pointC.X = tick1.X + height;
                                pointC.Y = tick1.Y - width;
                                pointA.X = pointC.X;
                                pointA.Y = tick1.Y; // top right
                                pointB.X = tick1.X; // bottom left
                                pointB.Y = pointC.Y; // bottom left
                                verticalOffset = pointC.Y;
                            }
                            else
                            {
                                // horizontal position
                                double heightTmp = Math.Sin(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * height;
                                double widthTmp = Math.Cos(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * height;
                                tick1.X -= heightTmp;
                                tick1.Y -= widthTmp;
                                tick1.X += Math.Cos(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * height;
                                pointC.X = tick1.X + ((Math.Sin(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width) + (Math.Cos(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * height));
                                pointC.Y = tick1.Y - ((Math.Cos(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width) - (Math.Sin(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * height));

                                // horizontal position
                                pointA.X = tick1.X + (Math.Cos(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width); // top right
                                pointA.Y = tick1.Y - (Math.Sin(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width);
                                pointB.X = pointC.X - (Math.Cos(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width); // bottom left
                                pointB.Y = pointC.Y + (Math.Sin(MathHelper.DegreesToRadians * (360 - labelsOrientation)) * width);

                                // vertical position
                                verticalOffset = pointA.Y;
                            }
                        }

                        // The first label seeds the minimum so that the 0.0 initial value does not
                        // win; every later label can only raise the caption further.
                        if (i == 0)
                        {
                            // first label
                            lastValueDisplayedOnAxis = verticalOffset;
                        }
                        else
                        {
                            lastValueDisplayedOnAxis = Math.Min(lastValueDisplayedOnAxis, verticalOffset);
                        }

                        // draw label
                        dc.PushTransform(new RotateTransform(labelsOrientation, tick1.X, tick1.Y));
                        // The top-axis test uses a rect grown by 1 px above and below, so labels
                        // that touch the top edge after the 2 px gap are still drawn.
                        Rect expandBoundingRect = this.BoundingRect;
                        expandBoundingRect.Inflate(0, 1);
                        if (expandBoundingRect.Contains(tick1) && expandBoundingRect.Contains(pointC) && expandBoundingRect.Contains(pointA) && expandBoundingRect.Contains(pointB))
                        {
                            dc.DrawGlyphRun(brushLabel, ft.CreateGlyphRun(outxt, tick1, true, false));
                        }

                        dc.Pop();
                    }
                    else
                    {
                        // Without labels, the caption is placed from the tick start of the last
                        // major tick.
                        lastValueDisplayedOnAxis = tick1.Y;
                    }
                }
            }

            // Draw axis caption
            if (this.AxisCaption)
            {
                // The unit is appended in brackets only when it is non-empty and the auto-fix flag
                // is set, so "Time" with unit "s" becomes "Time [s]".
                string axisCaptionText = this.AxisCaptionText;
                if (!string.IsNullOrEmpty(this.AxisUnitFormat) && this.AxisAutoFixUnitFormat)
                {
                    axisCaptionText += " [" + this.AxisUnitFormat + "]";
                }

                // The caption is built from the caption typeface and size but painted with the
                // label brush.
                FormattedText ftext = new FormattedText(axisCaptionText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.AxisCaptionTypefaceFont.Typeface, this.AxisCaptionTypefaceFont.FontSize, brushLabel);

                // Centered is the default. For an axis from 50 to 450 and text 80 wide, X is 50 +
                // 200 − 40 = 210; Left gives 50, Right gives 450 − 80 = 370, and any other
                // alignment stays centered.
                double valueX = this.StartPoint.X + ((this.EndPoint.X - this.StartPoint.X) / 2) - (ftext.WidthIncludingTrailingWhitespace / 2);
                if (Alignment.Equals(HorizontalAlignment.Left))
                {
                    valueX = this.StartPoint.X;
                }
                else if (Alignment.Equals(HorizontalAlignment.Right))
                {
                    valueX = this.EndPoint.X - ftext.WidthIncludingTrailingWhitespace;
                }

                double positionAxisCaption = 0.0;
                // A bottom caption sits 1 px below the lowest label edge; a top caption ends 1 px
                // above the topmost label edge.
                if (this.LinePosition == AxisLinePosition.Bottom)
                {
                    positionAxisCaption = lastPositionEdgeLabel + 1;
                }
                else
                {
                    positionAxisCaption = lastValueDisplayedOnAxis - (ftext.Height + 1);
                }

                // The caption is drawn only if its whole rectangle fits inside BoundingRect; there
                // is no partial drawing.
                Rect ruler = new Rect(new Point(valueX, positionAxisCaption), new Size(ftext.WidthIncludingTrailingWhitespace, ftext.Height));
                if (this.BoundingRect.Contains(ruler))
                {
                    dc.DrawText(ftext, new Point(valueX, positionAxisCaption));
                }
            }
            
            // Stopped only on the full path; the early returns above never started it.
            timingDraw.Stop();
        }

        /// <summary>
        /// Visible only labels from in one axis
        /// </summary>
        /// <returns>One dimensional size for visible labels</returns>
        public override double CalculateMinimumNeededSize()
        {
            // not validate if nothing to draw
            if (this.MajorValues == null)
            {
                // A null list reserves a fixed 5 px; an empty but non-null list goes on to the
                // full calculation.
                return 5;
            }

            // A hidden axis also reserves a fixed 5 px.
            if (!this.DrawAxis)
            {
                return 5;
            }

            // axis orientation
            double labelsOrientation = this.LabelsOrientation;
            // The same normalization as in Draw, so -30 sizes the axis as 330 would.
            if (labelsOrientation < 0)
            {
                labelsOrientation = 360 - Math.Abs(labelsOrientation);
            }

            // calculate margin
            double liniaTavHorizontalisAxis = 0.0;  // distance between the axis line and the far edge of the labels
            // These maxima come from the last UpdateTicksAndValues run, so that must happen before
            // this is called or the reserved size uses stale or zero label sizes.
            double maxXAxisLabelWidth = this.MaxLabelWidth;   // maximal label width
            double maxXAxisLabelHeight = this.MaxLabelHeight;

            // The tick depth mirrors the label anchor choice in Draw: a major outside tick of size
            // 5 reserves 7 px, and with both tick kinds shown the larger size plus 2 is used
            // whatever the mark types.
            if (!this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
            {
                liniaTavHorizontalisAxis += 2;
            }
            else if (this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
            {
                if (this.MajorTickMarkType == TickDrawType.tdCross || this.MajorTickMarkType == TickDrawType.tdOutside)
                {
                    liniaTavHorizontalisAxis += this.MajorTicksSize + 2;
                }
                else
                {
                    liniaTavHorizontalisAxis += 2;
                }
            }
            else if (!this.AxisShowMajorTicks && this.AxisShowMinorTicks)
            {
                if (this.MinorTickMarkType == TickDrawType.tdCross || this.MinorTickMarkType == TickDrawType.tdOutside)
                {
                    liniaTavHorizontalisAxis += this.MinorTicksSize + 2;
                }
                else
                {
                    liniaTavHorizontalisAxis += 2;
                }
            }
            else
            {
                liniaTavHorizontalisAxis += Math.Max(this.MajorTicksSize, this.MinorTicksSize) + 2;
            }

            // Bottom and Top use identical formulas below; any other line position adds nothing
            // for labels.
            if (this.LinePosition == AxisLinePosition.Bottom)
            {
                if (this.ShowAxisLabels)
                {
                    if (labelsOrientation >= 0 && labelsOrientation < 90)
                    {
                        // At exactly 0 or 180 degrees only the text height is added; at exactly 90
                        // or 270 only the width is added.
                        if (labelsOrientation == 0)
                        {
                            // has only vertical position
                            liniaTavHorizontalisAxis += maxXAxisLabelHeight;
                        }
                        else
                        {
                            // has horizontal position too
                            liniaTavHorizontalisAxis += Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * maxXAxisLabelWidth + Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * maxXAxisLabelHeight;
                        }
                    }
                    else if (labelsOrientation >= 90 && labelsOrientation < 180)
                    {
                        // Angles from 90 to below 180 use the cosine of the angle past 90: 120
                        // degrees with width 30 and height 12 adds 0.866 × 42 ≈ 36.4 px.
                        if (labelsOrientation == 90)
                        {
                            // has only vertical position
                            liniaTavHorizontalisAxis += maxXAxisLabelWidth;
                        }
                        else
                        {
                            // has horizontal position too
                            liniaTavHorizontalisAxis += Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * (maxXAxisLabelWidth + maxXAxisLabelHeight);
                        }
                    }
                    else if (labelsOrientation >= 180 && labelsOrientation < 270)
                    {
                        if (labelsOrientation == 180)
                        {
                            // has only vertical position
                            liniaTavHorizontalisAxis += maxXAxisLabelHeight;
                        }
                        else
                        {
                            // has horizontal position too
                            liniaTavHorizontalisAxis += Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * maxXAxisLabelWidth + Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * maxXAxisLabelHeight;
                        }
                    }
                    else if (labelsOrientation >= 270 && labelsOrientation < 360)
                    {
                        // Angles from 270 to below 360 use the cosine of the angle past 270, so
                        // 300 degrees adds 0.5 × (width + height).
                        if (labelsOrientation == 270)
                        {
                            // has only vertical position
                            liniaTavHorizontalisAxis += maxXAxisLabelWidth;
                        }
                        else
                        {
                            // has horizontal position too
                            liniaTavHorizontalisAxis += Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 270)) * (maxXAxisLabelWidth + maxXAxisLabelHeight);
                        }
                    }
                }
            }
            else
            {
                if (this.LinePosition == AxisLinePosition.Top)
                {
                    if (this.ShowAxisLabels)
                    {
                        if (labelsOrientation >= 0 && labelsOrientation < 90)
                        {
                            if (labelsOrientation == 0)
                            {
                                // only vertical position
                                liniaTavHorizontalisAxis += maxXAxisLabelHeight;
                            }
                            else
                            {
                                // hori y position
                                liniaTavHorizontalisAxis += Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * maxXAxisLabelWidth + Math.Sin(MathHelper.DegreesToRadians * labelsOrientation) * maxXAxisLabelHeight;
                            }
                        }
                        else if (labelsOrientation >= 90 && labelsOrientation < 180)
                        {
                            if (labelsOrientation == 90)
                            {
                                // vertical position
                                liniaTavHorizontalisAxis += maxXAxisLabelWidth;
                            }
                            else
                            {
                                // hori y position
                                liniaTavHorizontalisAxis += Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 90)) * (maxXAxisLabelWidth + maxXAxisLabelHeight);
                            }
                        }
                        else if (labelsOrientation >= 180 && labelsOrientation < 270)
                        {
                            if (labelsOrientation == 180)
                            {
                                // vertical position
                                liniaTavHorizontalisAxis += maxXAxisLabelHeight;
                            }
                            else
                            {
                                // hori y position
                                liniaTavHorizontalisAxis += Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * maxXAxisLabelWidth + Math.Sin(MathHelper.DegreesToRadians * (labelsOrientation - 180)) * maxXAxisLabelHeight;
                            }
                        }
                        else if (labelsOrientation >= 270 && labelsOrientation < 360)
                        {
                            if (labelsOrientation == 270)
                            {
                                // vertical position
                                liniaTavHorizontalisAxis += maxXAxisLabelWidth;
                            }
                            else
                            {
                                // hori y position
                                liniaTavHorizontalisAxis += Math.Cos(MathHelper.DegreesToRadians * (labelsOrientation - 270)) * (maxXAxisLabelWidth + maxXAxisLabelHeight);
                            }
                        }
                    }
                }
            }

            // A fixed 2 px end margin is added in every case. For example, no ticks, upright
            // labels 12 high and no caption give 2 + 12 + 2 = 16.
            liniaTavHorizontalisAxis += 2;

            // calculate vertical margin
            if (this.AxisCaption)
            {
                // The caption is measured here from AxisCaptionText alone, without the bracketed
                // unit that Draw may append.
                FormattedText caption = new FormattedText(this.AxisCaptionText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.AxisCaptionTypefaceFont.Typeface, this.AxisCaptionTypefaceFont.FontSize, this.AxisCaptionTypefaceFont.Color);
                // When AxisCaptionOrientation equals the string "Horizontal" the caption height is
                // added; otherwise its full width is added.
                if (this.AxisCaptionOrientation.Equals("Horizontal"))
                {
                    liniaTavHorizontalisAxis += caption.Height;
                }
                else
                {
                    liniaTavHorizontalisAxis += caption.WidthIncludingTrailingWhitespace;
                }
            }

            return liniaTavHorizontalisAxis;
        }

        /// <summary>
        /// Returns pixel value 
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>Pixel value</returns>
        protected override double GetPixelValueCore(double value)
        {
            // The linear result is relative to MinValue: UpdateTicksAndValues passes k − min, and
            // the caller adds StartPoint.X and PanOffset.
            if (this.ScaleType == ChartScaleType.Linear)
            {
                // LINEAR SCALING
                return (value * this.linearAxisScalingFactor) - this.pixelOffsetX;
            }
            else if (this.ScaleType == ChartScaleType.Logarithmic)
            {
                // LOGARITHMIC SCALING
                double ret = 0;

                // Non-positive values are mapped to 1 and a non-positive MinValue is treated as 1,
                // so the logarithms below are always defined for those inputs.
                if (value <= 0)
                {
                    value = 1;
                }

                double min = this.MinValue > 0 ? this.MinValue : 1;

                double axisMax = Math.Log(this.MaxValue, this.LogarithmBase);
                double axisMin = Math.Log(min, this.LogarithmBase);
                double position = Math.Log(value, this.LogarithmBase);

                // With base 10, min 1 and max 1000, the value 10 has a log of 1 out of 3, so the
                // fraction is 1/3. On a 300 px axis that gives 100 px, which is then scaled by
                // ZoomX and shifted by pixelOffsetX.
                double axisValue = (position - axisMin) / (axisMax - axisMin);
                ret = axisValue * (this.EndPoint.X - this.StartPoint.X);
                ret = ret * this.ZoomX;
                ret = ret - this.pixelOffsetX;
                return ret;
            }

            // Any other scale type maps every value to 0.
            return 0;
        }

        /// <summary>
        /// Set Plot settings collection
        /// </summary>
        /// <param name="value">All data</param>
        protected override void SetPlotSettingsCollectionCore(PlotSettingsCollection value)
        {
            this.PlotSettingsCollection = value;
        }

        /// <summary>
        /// Get data Value from Pixel Coord
        /// </summary>
        /// <param name="pixelCoord">Local coordinate</param>
        /// <returns>Value</returns>
        protected override double GetValueFromPixelCoordinateCore(double pixelCoord)
        {
            double ret = double.NaN;

            // This undoes a zoom centered on the middle of the axis. For length 400 and ZoomX 2,
            // adjust is 200, so pixel 100 becomes (100 + 200) / 2 = 150 before scaling. ZoomX must
            // not be 0.
            double adjust = 0.5 * (this.EndPoint.X - this.StartPoint.X) * (this.ZoomX - 1);
            pixelCoord += adjust;
            pixelCoord /= this.ZoomX;

            if (this.ScaleType == ChartScaleType.Linear)
            {
                // On a linear axis from 0 to 100 that is 400 px long, 150 px is 0.375 of the
                // length, giving 37.5. Results are clamped into [MinValue, MaxValue].
                double px = pixelCoord / (this.EndPoint.X - this.StartPoint.X);
                ret = (px * (this.MaxValue - this.MinValue)) + this.MinValue;
                if (ret > this.MaxValue)
                {
                    ret = this.MaxValue;
                }

                if (ret < this.MinValue)
                {
                    ret = this.MinValue;
                }
            }
            else if (this.ScaleType == ChartScaleType.Logarithmic)
            {
                // Inverse of the logarithmic mapping: with base 10, min 1 and max 1000, a fraction
                // of 1/3 gives log 1 and so the value 10, again clamped to the axis range.
                double min = this.MinValue > 0 ? this.MinValue : 1;
                double axisMax = Math.Log(this.MaxValue, this.LogarithmBase);
                double axisMin = Math.Log(min, this.LogarithmBase);
                double axisLen = axisMax - axisMin;
                double px = pixelCoord / (this.EndPoint.X - this.StartPoint.X);
                double pv = (px * axisLen) + axisMin;
                ret = Math.Pow(this.LogarithmBase, pv);
                if (ret > this.MaxValue)
                {
                    ret = this.MaxValue;
                }

                if (ret < this.MinValue)
                {
                    ret = this.MinValue;
                }
            }
            
            // NaN is returned for scale types other than linear and logarithmic.
            return ret;
        }

        /// <summary>
        /// Update all ticks and values on Axis
        /// </summary>
        protected override void UpdateTicksAndValues()
        {
            // not validate if nothing to do
            if (!this.DrawAxis)
            {
                // Each of these early exits leaves the previous MajorTicks, MajorValues and label
                // maxima untouched, because clearing happens only after all checks pass. A
                // MajorTick of 0 also exits here.
                return;
            }

            if (this.MajorTick == 0)
            {
                return;
            }

            // MinValue equal to double.MaxValue or MaxValue equal to double.MinValue stops the
            // rebuild just like NaN does.
            if (double.IsNaN(this.MinValue) || this.MinValue == double.MaxValue)
            {
                return;
            }

            if (double.IsNaN(this.MaxValue) || this.MaxValue == double.MinValue)
            {
                return;
            }

            // clear for next data
            this.MajorTicks.Clear();
            // The label maxima are reset so that they reflect only the labels created by this
            // rebuild.
            this.MaxLabelWidth = 0;
            this.MaxLabelHeight = 0;

            int ticks = 0;
            // The list is created if missing and then emptied, so after a successful rebuild Draw
            // always finds a list that lines up with MajorTicks.
            if (this.MajorValues == null)
            {
                this.MajorValues = new List<object>();
            }

            this.MajorValues.Clear();

            // for linear axis scaling
            double min = this.MinValue;
            double max = this.MaxValue;

            // On a linear axis from 0 to 100 with step 20, the count is 100/20 + 1 = 6.
            if (this.ScaleType == ChartScaleType.Linear)
            {
                // linear number of major ticks
                ticks = (int)((max - min) / this.MajorTick) + 1;
            }
            else if (this.ScaleType == ChartScaleType.Logarithmic)
            {
                // for logarithmic axis scaling
                min = this.MinValue > 0 ? this.MinValue : 1;
                // Log ticks count powers of ten from min: for min 2 and max 500, the values 2, 20
                // and 200 fit and 2000 does not, so ticks is 3. A max below min gives 0 ticks.
                max = this.MaxValue > 0 ? this.MaxValue : 1;

                // logarithmic number of the major ticks(overflow protected)
                while ((min * Math.Pow(10, ticks)) <= max)
                {
                    ticks++;
                }
            }

            // The start is first walked down while a further step would stay at or above min, then
            // up while it lies more than one step below min. From 35 with min 0 and step 10 it
            // lands on 5; from −50 it lands on −10, one step below min.
            double start = this.AxisStartPoint;
            while ((start - this.MajorTick) >= min)
            {
                start -= this.MajorTick;
            }

            while ((min - start) > this.MajorTick)
            {
                start += this.MajorTick;
            }

            // help vars for get coordinates from body
            double a = 0, b = 0;

            // using for measure label dimensions in drawing time
            FastDrawText ft = new FastDrawText(this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize);

            // Values are generated by repeated addition from start while below MaxValue, so a
            // range of 0 to 100 with step 20 yields 0, 20, 40, 60 and 80, and fractional steps
            // accumulate rounding error.
            if (this.ScaleType == ChartScaleType.Linear)
            {
                // find out visible labels from min to max
                for (double k = start; k < this.MaxValue; k += this.MajorTick)
                {
                    // Values are stored as boxed doubles at the same index as the tick added
                    // below; Draw relies on that pairing.
                    this.MajorValues.Add(k);

                    double valueX = 0;
                    if (this.ScaleType == ChartScaleType.Linear)
                    {
                        // The pixel position is passed as an offset from min, matching the linear
                        // branch of GetPixelValueCore; PanOffset shifts every tick by the same
                        // amount.
                        valueX = this.StartPoint.X + this.GetPixelValue(k - min);
                        valueX = valueX + this.PanOffset;
                    }
                    else if (this.ScaleType == ChartScaleType.Logarithmic)
                    {
                        valueX = this.StartPoint.X + this.GetPixelValue(k);
                        valueX = valueX + this.PanOffset;
                    }

                    // Major tick spans are measured from StartPoint.Y with the same outside,
                    // inside and cross rules as the minor ticks in Draw. For a bottom outside tick
                    // with the line at 300 and size 5, the span is 300 to 305.
                    if (this.MajorTickMarkType == TickDrawType.tdOutside || this.MajorTickMarkType == TickDrawType.tdNone)
                    {
                        if (this.LinePosition == AxisLinePosition.Bottom)
                        {
                            a = this.StartPoint.Y;
                            b = this.StartPoint.Y + this.MajorTicksSize;
                        }
                        else
                        {
                            a = this.StartPoint.Y - this.MajorTicksSize;
                            b = this.StartPoint.Y;
                        }
                    }
                    else if (this.MajorTickMarkType == TickDrawType.tdInside)
                    {
                        if (this.LinePosition == AxisLinePosition.Bottom)
                        {
                            a = this.StartPoint.Y - this.MajorTicksSize;
                            b = this.StartPoint.Y;
                        }
                        else
                        {
                            a = this.StartPoint.Y;
                            b = this.StartPoint.Y + this.MajorTicksSize;
                        }
                    }
                    else if (this.MajorTickMarkType == TickDrawType.tdCross)
                    {
                        a = this.StartPoint.Y - this.MajorTicksSize;
                        b = this.StartPoint.Y + this.MajorTicksSize;
                    }

                    // create major tick
                    ChartAxisTick tmpAxisTick = new ChartAxisTick(new Point(valueX, a), new Point(valueX, b));
                    // Draw later reads StartPoint.Y and EndPoint.Y of these ticks to anchor
                    // labels, so a change to the span changes the label placement too.
                    this.MajorTicks.Add(tmpAxisTick);

                    string outxt = string.Empty;
                    // DateTime labels here use the same three formats as Draw, so the measured
                    // maxima fit the drawn text.
                    if (this.CategoryType == ChartAxisCategoryType.DateTime)
                    {
                        if (this.DateTimeType == ChartDateTimeType.OnlyDate)
                        {
                            outxt = ChartValuesConverters.DateTimeToString(DateTime.FromOADate(k), true, false);
                        }
                        else if (this.DateTimeType == ChartDateTimeType.OnlyTime)
                        {
                            // OnlyTime values are formatted here as a time of day, as in Draw,
                            // so the measured width matches the drawn label.
                            outxt = ChartValuesConverters.DateTimeToString(default(DateTime).Add(TimeSpan.FromMilliseconds(k)), false, true);
                        }
                        else
                        {
                            outxt = ChartValuesConverters.DateTimeToString(DateTime.FromOADate(k), true, true);
                        }
                    }
                    else
                    {
                        outxt = k.ToString(this.AxisFormatValuesDisplay);
                    }

                    Size sizeMeasure = ft.GetSize(outxt);

                    // width field of label
                    this.MaxLabelWidth = Math.Max(this.MaxLabelWidth, sizeMeasure.Width);
                    this.MaxLabelHeight = Math.Max(this.MaxLabelHeight, sizeMeasure.Height);
                }
            }
            else if (this.ScaleType == ChartScaleType.Logarithmic)
            {
                // log10 scale
                for (int i = 0; i < ticks; i++)
                {
                    // The power of ten is rounded to a whole number before it is multiplied by min,
                    // so each major value is an exact multiple of min. With min 2 the values are 2,
                    // 20, 200 and so on.
                    double k = min * Math.Round(Math.Pow(10, i)); // not use floating number precision

                    // current position in px for zooming
                    this.MajorValues.Add(k);

                    double valueX = 0;
                    if (this.ScaleType == ChartScaleType.Linear)
                    {
                        valueX = this.StartPoint.X + this.GetPixelValue(k - min);
                        valueX = valueX + this.PanOffset;
                    }
                    else if (this.ScaleType == ChartScaleType.Logarithmic)
                    {
                        // Log ticks pass the raw value, not an offset from min, because the
                        // logarithmic branch of GetPixelValueCore measures from min itself.
                        valueX = this.StartPoint.X + this.GetPixelValue(k);
                        valueX = valueX + this.PanOffset;
                    }

                    if (this.MajorTickMarkType == TickDrawType.tdOutside || this.MajorTickMarkType == TickDrawType.tdNone)
                    {
                        if (this.LinePosition == AxisLinePosition.Bottom)
                        {
                            a = this.StartPoint.Y;
                            b = this.StartPoint.Y + this.MajorTicksSize;
                        }
                        else
                        {
                            a = this.StartPoint.Y - this.MajorTicksSize;
                            b = this.StartPoint.Y;
                        }
                    }
                    else if (this.MajorTickMarkType == TickDrawType.tdInside)
                    {
                        if (this.LinePosition == AxisLinePosition.Bottom)
                        {
                            a = this.StartPoint.Y - this.MajorTicksSize;
                            b = this.StartPoint.Y;
                        }
                        else
                        {
                            a = this.StartPoint.Y;
                            b = this.StartPoint.Y + this.MajorTicksSize;
                        }
                    }
                    else if (this.MajorTickMarkType == TickDrawType.tdCross)
                    {
                        a = this.StartPoint.Y - this.MajorTicksSize;
                        b = this.StartPoint.Y + this.MajorTicksSize;
                    }

                    // create major tick
                    ChartAxisTick tmpAxisTick = new ChartAxisTick(new Point(valueX, a), new Point(valueX, b));
                    this.MajorTicks.Add(tmpAxisTick);

                    // measure labels dimension and get back
                    string outxt = k.ToString(this.AxisFormatValuesDisplay);
                    // Log-axis labels are always formatted as plain numbers, even when the
                    // category type is DateTime.
                    Size sizeMeasure = ft.GetSize(outxt);

                    // width field of label
                    this.MaxLabelWidth = Math.Max(this.MaxLabelWidth, sizeMeasure.Width);
                    this.MaxLabelHeight = Math.Max(this.MaxLabelHeight, sizeMeasure.Height);
                }
            }
        }

        /// <summary>
        /// Starting zooming process of axis
        /// </summary>
        protected override void BeginZoomRectangleCore()
        {
            // A second Begin while already zooming returns early, so the saved range is not
            // overwritten by a range that is already zoomed.
            if (this.IsZoomRectangleMode)
            {
                return;
            }

            // The current range is saved before the mode flag is read by the other zoom methods,
            // so it can be restored on End.
            this.IsZoomRectangleMode = true;
            this.ZoomModeMin = this.MinValue;
            this.ZoomModeMax = this.MaxValue;
        }

        /// <summary>
        /// Stoping zooming in process
        /// </summary>
        protected override void EndZoomRectangleCore()
        {
            // Ending restores the saved range through SetMinMax only if a zoom was actually in
            // progress; otherwise nothing changes.
            if (this.IsZoomRectangleMode)
            {
                this.IsZoomRectangleMode = false;
                this.SetMinMax(this.ZoomModeMin, this.ZoomModeMax);
            }
        }

        /// <summary>
        /// Zooming mouse ony on axis
        /// </summary>
        /// <param name="min">Min value</param>
        /// <param name="max">Max value</param>
        protected override void SetZoomRectangleMinMaxCore(double min, double max)
        {
            // While zooming, the range is written straight to MinValue and MaxValue; outside zoom
            // mode the call is ignored.
            if (this.IsZoomRectangleMode)
            {
                this.MinValue = min;
                this.MaxValue = max;
            }
        }

        /// <summary>
        /// Set properties
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <param name="values">Property values</param>
        protected override void SetPropertyCore(string propertyName, object[] values)
        {
            // Only these two property names are handled and all others are ignored. Each handler
            // casts values[0], so an empty array or a value of the wrong type throws.
            switch (propertyName)
            {
                case "AxisCaptionHorizontalAlignment":
                    // This writes the field behind Alignment, so it takes effect on the next Draw.
                    this.alignment = (HorizontalAlignment)values[0];
                    break;

                case "AxisAutoFixUnitFormat":
                    this.AxisAutoFixUnitFormatProtected = (bool)values[0];
                    break;
            }
        }

        /// <summary>
        /// Update Ticks
        /// </summary>
        protected override void UpdateTicksCore()
        {
            // Tick updates always rebuild both the ticks and the values together.
            this.UpdateTicksAndValues();
        }

        /// <summary>
        /// Copy Core for clone
        /// </summary>
        /// <param name="axis">Axis</param>
        protected override void CopyCore(ref ChartAxis axis)
        {
            // The passed reference is replaced by a fresh axis of this type before the base copy
            // runs, so the base class fills the new object and the caller receives the new object.
            axis = new XYAbscissaAxis(this.ChartType);
            base.CopyCore(ref axis);

            XYAbscissaAxis xyAxis = axis as XYAbscissaAxis;
            // The alignment field is copied after the base copy, so no base step can overwrite it.
            xyAxis.alignment = this.alignment;
        }

        /// <summary>
        /// Save to Xml Core
        /// </summary>
        /// <param name="st">IXStorage</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // The alignment is stored as an "Alignment" element after the base class has saved its
            // own values.
            st.SetElementValue("Alignment", this.alignment);
        }

        /// <summary>
        /// Load from XML Core
        /// </summary>
        /// <param name="st">IXStorage</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // Center is given both as the default element text and as the fallback value, so a
            // missing element loads as Center.
            this.alignment = Utilities.PropertyConverter.GetEnumFromString<HorizontalAlignment>(st.GetElementValue("Alignment", HorizontalAlignment.Center.ToString()), HorizontalAlignment.Center);
        }
    }
}
