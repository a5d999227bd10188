/*
 * Builds, measures and draws a horizontal value axis on a WPF DrawingContext, using either a
 * linear scale that spans MinValue to MaxValue plus one unit or a logarithmic scale.
 * UpdateTicksAndValues fills MajorValues and MajorTicks together, one entry per major mark, and
 * records the widest and tallest label text. CalculateMinimumNeededSize turns those label sizes
 * into the height to reserve. Draw then walks MajorTicks by index to render the line, minor and
 * major ticks, grid lines, rotated labels and caption. GetPixelValueCore and
 * GetValueFromPixelCoordinateCore convert between values and pixel offsets, with zoom applied
 * about the axis centre. The zoom-rectangle overrides save the range on begin, let it change while
 * active, and restore it on end.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Overrides the base axis hooks for value-to-pixel mapping, tick building and zoom, and adds
    /// its own Draw. The state these members share lives in the base class: MajorTicks,
    /// MajorValues, MaxLabelWidth, MaxLabelHeight and the zoom fields.
    /// </summary>
    public class HistogramAbscissaAxis : XYAbscissaAxis
    {
        #region Constructor
        /// <summary>
        /// Sets two inherited labelling options once, at construction, so they are in place before
        /// any ticks are built; chartType goes straight to the base constructor.
        /// </summary>
        public HistogramAbscissaAxis(ChartType chartType)
            : base(chartType)
        {
            SmartLabelCategory = SmartAxisLabelMode.Allowed_1_2_5_10;
            ForceRoundingToInteger = true;
        }

        /// <summary>
        /// Renders in a fixed order. First the axis line, then, for each major tick, its minor
        /// ticks and minor grid, the major tick and major grid, and its label, and finally the
        /// caption, placed from label extents gathered during the loop. MajorTicks and MajorValues
        /// are read by the same index, so UpdateTicksAndValues must have filled both beforehand.
        /// MajorValues needs at least MajorTicks.Count entries.
        /// </summary>
        public void Draw(DrawingContext dc)
        {
            // An empty value list means no ticks were built, so nothing is drawn, not even the
            // axis line.
            if (MajorValues == null || MajorValues.Count == 0)
            {
                return;
            }

            if (!DrawAxis)
            {
                return;
            }

            // One-pixel pen in the line colour and dash style, reused below for both minor and
            // major tick marks.
            Pen axisPen = new Pen(LineColor, 1);
            axisPen.DashStyle = SharedResources.GetDashStyle(LineStyle);
            dc.DrawLine(axisPen, StartPoint, EndPoint);

            // A negative label angle is turned into its positive equivalent, so the quadrant tests
            // below only need the 0 to 360 range; for example -30 becomes 330.
            double degrees = LabelsOrientation;
            if (degrees < 0)
            {
                degrees = 360 - Math.Abs(degrees);
            }

            // Major grid pen; the minor pen below takes its dash style from the same
            // AxisMajorGridStyle.
            Pen gridPen = new Pen(AxisMajorGridColor, AxisMajorGridStrokeThickness);
            gridPen.DashStyle = SharedResources.GetDashStyle(AxisMajorGridStyle);

            // Minor grid lines use the same colour at 30% opacity and half the stroke.
            Pen gridMinorPen = new Pen(CreateMinorGridBrush(), AxisMajorGridStrokeThickness / 2);
            gridMinorPen.DashStyle = SharedResources.GetDashStyle(AxisMajorGridStyle);

            // Label extents gathered across all ticks. bottomTicksLevel keeps the largest Y
            // reached by labels of a bottom axis, and topTicksLevel the smallest Y reached by
            // labels of a top axis. The caption is placed against these after the loop.
            double bottomTicksLevel = 0;
            double topTicksLevel = 0;

            // Holds every minor tick created for every major tick, in creation order, so it can
            // grow by up to MinorTick entries per outer iteration; label placement below reads
            // from it.
            List<ChartAxisTick> minors = new List<ChartAxisTick>();
            for (int i = 0; i < MajorTicks.Count; i++)
            {
                // Because && binds tighter than ||, minor positions are computed when minor ticks
                // are enabled with a visible mark type, or whenever the minor grid is on, even
                // with tick type tdNone.
                if (MinorTickMarkType != TickDrawType.tdNone && AxisShowMinorTicks || AxisShowMinorGrid)
                {
                    double startMinorY = 0;
                    double endMinorY = 0;
                    double deltaX     = 0;

                    // The minor spacing comes from the gap between the first two major ticks and
                    // is reused after every major tick. With fewer than two ticks, deltaX stays 0
                    // and every minor position coincides with its major tick.
                    if (MajorTicks.Count >= 2)
                    {
                        deltaX = Math.Abs(MajorTicks[1].EndPoint.X - MajorTicks[0].EndPoint.X);
                    }

                    // For example, deltaX 100 and MinorTick 4 give a step of 20, placing minors at
                    // +20, +40, +60 and +80 pixels. With MinorTick 0 the loop below does not run,
                    // so no minors are made.
                    var minorTicksStep = deltaX / (MinorTick + 1);
                    double minorXcoord = 0;

                    // j runs from 1 to MinorTick, so no minor is ever placed on the major tick
                    // itself.
                    for (int j = 1; j < MinorTick + 1; j++)
                    {
                        if (ScaleType == ChartScaleType.Linear)
                        {
                            minorXcoord = MajorTicks[i].EndPoint.X + (j*minorTicksStep);
                        }
                        else
                        {
                            // With base 10 and MinorTick 9, j from 1 to 8 gives fractions log 2
                            // through log 9, so j = 1 lands about 30.1 pixels into a 100-pixel
                            // decade. j = 9 would give a fraction of exactly 1, the next major
                            // tick's position.
                            if (j < MinorTick) // used to skip minors before new base
                            {
                                double scaleMinorValueBefore = Math.Log(MinorTick + 1, LogarithmBase);
                                double scaleMinorValue = Math.Log(j + 1, LogarithmBase);
                                double k = scaleMinorValue / scaleMinorValueBefore;

                                minorXcoord = MajorTicks[i].EndPoint.X + k * deltaX;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        // Tick spans are measured from the axis line, and screen Y grows downward.
                        // For a bottom axis, outside therefore means downward and inside upward; a
                        // top axis mirrors this. tdNone uses the outside span, so the minor grid
                        // still has an end point to start from.
                        if (MinorTickMarkType == TickDrawType.tdOutside || MinorTickMarkType == TickDrawType.tdNone)
                        {
                            if (LinePosition == AxisLinePosition.Bottom)
                            {
                                startMinorY = EndPoint.Y;
                                endMinorY = EndPoint.Y + MinorTicksSize;
                            }
                            else
                            {
                                startMinorY = EndPoint.Y - MinorTicksSize;
                                endMinorY = EndPoint.Y;
                            }
                        }
                        else if (MinorTickMarkType == TickDrawType.tdInside)
                        {
                            if (LinePosition == AxisLinePosition.Bottom)
                            {
                                startMinorY = EndPoint.Y - MinorTicksSize;
                                endMinorY = EndPoint.Y;
                            }
                            else
                            {
                                startMinorY = EndPoint.Y;
                                endMinorY = EndPoint.Y + MinorTicksSize;
                            }
                        }
                        else if (MinorTickMarkType == TickDrawType.tdCross)
                        {
                            // A cross tick straddles the line by MinorTicksSize on each side,
                            // whatever the axis position.
                            startMinorY = EndPoint.Y - MinorTicksSize;
                            endMinorY = EndPoint.Y + MinorTicksSize;
                        }

                        // Each minor tick is stored even when its X falls outside the axis,
                        // keeping the list in creation order. Only ticks between StartPoint.X and
                        // EndPoint.X are drawn.
                        if (AxisShowMinorTicks)
                        {
                            ChartAxisTick myMinorTick = new ChartAxisTick(new Point(minorXcoord, startMinorY), new Point(minorXcoord, endMinorY));
                            minors.Add(myMinorTick);

                            if (minorXcoord >= StartPoint.X && minorXcoord <= EndPoint.X)
                            {
                                myMinorTick.Draw(dc, axisPen);
                            }
                        }

                        // Minor grid lines start at the outer end of the minor tick span and run
                        // GridLength into the plot: upward for a bottom axis, downward for a top
                        // one. They use the same X range test as the minor ticks.
                        if (AxisShowMinorGrid)
                        {
                            if (minorXcoord >= StartPoint.X && minorXcoord <= EndPoint.X)
                            {
                                if (LinePosition == AxisLinePosition.Bottom)
                                {
                                    dc.DrawLine(gridMinorPen, new Point(minorXcoord, endMinorY), new Point(minorXcoord, endMinorY - GridLength));
                                }
                                else
                                {
                                    dc.DrawLine(gridMinorPen, new Point(minorXcoord, endMinorY + GridLength), new Point(minorXcoord, endMinorY));
                                }
                            }
                        }
                    } //for j
                }
                #region Major
                // X positions are compared after rounding to two decimals, so a tick landing on an
                // axis end with a tiny floating-point difference is still drawn rather than
                // dropped.
                if (MajorTickMarkType != TickDrawType.tdNone && AxisShowMajorTicks)
                {
                    if (Math.Round(MajorTicks[i].StartPoint.X, 2) <= Math.Round(EndPoint.X, 2))
                    {
                        if (Math.Round(MajorTicks[i].StartPoint.X, 2) >= Math.Round(StartPoint.X, 2))
                        {
                            MajorTicks[i].Draw(dc, axisPen);
                        }
                    }
                }

                // Major grid lines run from the axis line's Y across GridLength into the plot,
                // under the same rounded X range test as the major tick.
                if (AxisShowMajorGrid)
                {
                    if (Math.Round(MajorTicks[i].StartPoint.X, 2) <= Math.Round(EndPoint.X, 2))
                    {
                        if (Math.Round(MajorTicks[i].StartPoint.X, 2) >= Math.Round(StartPoint.X, 2))
                        {
                            if (LinePosition == AxisLinePosition.Bottom)
                            {
                                dc.DrawLine(gridPen, new Point(MajorTicks[i].StartPoint.X, StartPoint.Y), new Point(MajorTicks[i].StartPoint.X, StartPoint.Y - GridLength));
                            }
                            else
                            {
                                dc.DrawLine(gridPen, new Point(MajorTicks[i].StartPoint.X, StartPoint.Y), new Point(MajorTicks[i].StartPoint.X, StartPoint.Y + GridLength));
                            }
                        }
                    }
                }
                #endregion

                // If the conversion throws, the exception is discarded and val keeps 0, so that
                // label shows zero in the display format.
                double val = 0;
                try
                {
                    val = ChartValuesConverters.ObjectToDouble(MajorValues[i]); // it can be string too
                }
                catch
                {
                }

                // The label text is measured with the current culture and label font. These
                // measurements drive both the rotation geometry and the fit test below.
                string sText = val.ToString(AxisFormatValuesDisplay);
                FormattedText ft = new FormattedText(sText,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    AxisLabelsTypefaceFont.Typeface,
                    AxisLabelsTypefaceFont.FontSize,
                    AxisLabelsTypefaceFont.Color);

                // ptLabel is the text origin and also the rotation centre. The other three points
                // receive the remaining corners of the label box after rotation, and are used only
                // to check that the whole rotated label fits in BoundingRect.
                Point ptLabel = new Point();
                Point ptLeft = new Point();
                Point ptTop = new Point();
                Point ptBottom = new Point();

                // Width including trailing whitespace is the full advance of the string, so the
                // corner points cover any trailing spaces in the formatted value.
                double dblTextWidth = ft.WidthIncludingTrailingWhitespace;
                double dblTextHeight = ft.Height;

                #region Scales Labels
                // For a bottom axis, the label top goes 2 pixels below the lowest visible tick
                // end. When ticks point inward or are hidden, it goes 2 pixels below the axis line
                // instead.
                if (LinePosition == AxisLinePosition.Bottom)
                {
                    if (AxisShowMajorTicks == false && AxisShowMinorTicks == false)
                    {
                        ptLabel.Y = EndPoint.Y + 2;
                    }
                    else if (AxisShowMajorTicks == true && AxisShowMinorTicks == false)
                    {
                        if (MajorTickMarkType == TickDrawType.tdCross || MajorTickMarkType == TickDrawType.tdOutside)
                        {
                            ptLabel.Y = MajorTicks[i].EndPoint.Y + 2;
                        }
                        else
                        {
                            ptLabel.Y = EndPoint.Y + 2;
                        }
                    }
                    else if (AxisShowMajorTicks == false && AxisShowMinorTicks == true)
                    {
                        if (MinorTickMarkType == TickDrawType.tdCross || MinorTickMarkType == TickDrawType.tdOutside)
                        {
                            // If minor ticks are shown but none has been stored yet, the axis
                            // line's Y is used in place of a stored tick end.
                            ptLabel.Y = (minors.Count > 0 ? minors[i].EndPoint.Y : EndPoint.Y) + 2;
                        }
                        else
                        {
                            ptLabel.Y = EndPoint.Y + 2;
                        }
                    }
                    else
                    {
                        // With both tick kinds shown, the label sits below whichever tick end is
                        // lower. The 2-pixel gap is added only when a minor tick has been stored.
                        ptLabel.Y = MajorTicks[i].EndPoint.Y;
                        if (minors.Count > 0)
                        {
                            ptLabel.Y = Math.Max(MajorTicks[i].EndPoint.Y, minors[i].EndPoint.Y) + 2;
                        }
                    }

                    // The origin starts half a text width plus one pixel right of the tick, and
                    // each angle case then moves it. At 0 degrees, for instance, it moves back by
                    // half the width, leaving the text's left edge about one pixel right of the
                    // tick.
                    ptLabel.X = MajorTicks[i].StartPoint.X + ft.Width / 2 + 1;
                    if (ShowAxisLabels)
                    {
                        // The Y of the rotated label point farthest below the axis; the maximum
                        // over all ticks keeps the caption clear of every label.
                        double m_LargestTextDelta = 0;
                        if (degrees >= 0 && degrees < 90)
                        {
                            // At 0 degrees the box is axis-aligned: ptBottom is the lower-right
                            // corner, ptLeft the upper-right and ptTop the lower-left, and the
                            // box's bottom edge is the extent.
                            if (degrees == 0)
                            {
                                ptLabel.X -= (dblTextWidth / 2);
                                ptBottom.X = ptLabel.X + (dblTextWidth);
                                ptBottom.Y = ptLabel.Y + (dblTextHeight);
                                ptLeft.X = ptBottom.X;
                                ptLeft.Y = ptLabel.Y;
                                ptTop.X = ptLabel.X;
                                ptTop.Y = ptBottom.Y;
                                m_LargestTextDelta = ptBottom.Y;
                            }
                            else
                            {
                                // These are corners of a width-by-height box rotated clockwise by
                                // degrees about ptLabel, since WPF's positive angle turns
                                // clockwise on screen. ptLeft is the end of the rotated width,
                                // ptBottom the width plus height, and ptTop the height alone. At
                                // 30 degrees, with width 40 and height 14, ptBottom lies about
                                // (27.6, 32.1) from the origin.
                                ptBottom.X = ptLabel.X + (Math.Cos(0.0174532925199432957 * degrees) * dblTextWidth - Math.Sin(0.0174532925199432957 * degrees) * dblTextHeight);
                                ptBottom.Y = ptLabel.Y + (Math.Sin(0.0174532925199432957 * degrees) * dblTextWidth + Math.Cos(0.0174532925199432957 * degrees) * dblTextHeight);
                                m_LargestTextDelta = ptBottom.Y;

                                ptLeft.X = ptLabel.X + Math.Cos(0.0174532925199432957 * degrees) * dblTextWidth;
                                ptLeft.Y = ptLabel.Y + Math.Sin(0.0174532925199432957 * degrees) * dblTextWidth;
                                ptTop.X = ptBottom.X - Math.Cos(0.0174532925199432957 * degrees) * dblTextWidth;
                                ptTop.Y = ptBottom.Y - Math.Sin(0.0174532925199432957 * degrees) * dblTextWidth;
                            }
                        }
                        else if (degrees >= 90 && degrees < 180)
                        {
                            // Rotated 90 degrees, the text reads downward and its height extends
                            // left of the origin. The origin therefore moves right by half the
                            // height to centre the column on the tick; the lowest point is the
                            // origin's Y plus the text width.
                            if (degrees == 90)
                            {
                                ptLabel.X += (dblTextHeight / 2);
                                ptBottom.X = ptLabel.X - (dblTextHeight);
                                ptBottom.Y = ptLabel.Y + (dblTextWidth);
                                ptLeft.X = ptBottom.X;
                                ptLeft.Y = ptLabel.Y;
                                ptTop.X = ptLabel.X;
                                ptTop.Y = ptBottom.Y;
                                m_LargestTextDelta = ptBottom.Y;
                            }
                            else
                            {
                                // Between 90 and 180 degrees, the rotated height points left and
                                // up. The origin is first moved by the opposite of that vector,
                                // which keeps the label box below the anchor; the extent is then
                                // read from ptLeft.Y.
                                double deltaX = Math.Sin(0.0174532925199432957 * (90 - (degrees - 90))) * dblTextHeight;
                                double deltaY = Math.Cos(0.0174532925199432957 * (90 - (degrees - 90))) * dblTextHeight;
                                ptLabel.X += deltaX;
                                ptLabel.Y += deltaY;

                                ptBottom.X = ptLabel.X - (Math.Sin(0.0174532925199432957 * (degrees - 90)) * dblTextWidth + Math.Cos(0.0174532925199432957 * (degrees - 90)) * dblTextHeight);
                                ptBottom.Y = ptLabel.Y + (Math.Cos(0.0174532925199432957 * (degrees - 90)) * dblTextWidth - Math.Sin(0.0174532925199432957 * (degrees - 90)) * dblTextHeight);
                                ptLeft.X = ptLabel.X - Math.Cos(0.0174532925199432957 * (degrees - 90)) * dblTextWidth;
                                ptLeft.Y = ptLabel.Y + Math.Sin(0.0174532925199432957 * (degrees - 90)) * dblTextWidth;
                                ptTop.X = ptBottom.X + Math.Cos(0.0174532925199432957 * (degrees - 90)) * dblTextWidth;
                                ptTop.Y = ptBottom.Y - Math.Sin(0.0174532925199432957 * (degrees - 90)) * dblTextWidth;
                                m_LargestTextDelta = ptLeft.Y;
                            }
                        }
                        else if (degrees >= 180 && degrees < 270)
                        {
                            // At 180 degrees the upside-down text extends left of and above its
                            // origin. The origin moves right by half the width and down by the
                            // full height, bringing the glyphs back below the axis; the origin
                            // itself becomes the lowest point.
                            if (degrees == 180)
                            {
                                ptLabel.X += (dblTextWidth / 2);
                                ptLabel.Y += dblTextHeight;
                                m_LargestTextDelta = ptLabel.Y;
                                ptBottom.X = ptLabel.X - dblTextWidth;
                                ptBottom.Y = ptLabel.Y - dblTextHeight;
                                ptLeft.X = ptBottom.X;
                                ptLeft.Y = ptLabel.Y;
                                ptTop.X = ptLabel.X;
                                ptTop.Y = ptBottom.Y;
                            }
                            else
                            {
                                // Between 180 and 270 degrees, the origin is moved by deltaX and
                                // deltaY, and ptBottom is set back to the anchor from before the
                                // move. That corner therefore stays on the anchor while the moved
                                // origin becomes the lowest point.
                                double deltaY = Math.Sin(0.0174532925199432957 * (degrees - 180)) * (dblTextHeight + dblTextWidth);
                                double deltaX = Math.Cos(0.0174532925199432957 * (degrees - 180)) * dblTextWidth - Math.Sin(0.0174532925199432957 * (degrees - 180)) * dblTextHeight;
                                ptLabel.X += deltaX;
                                ptLabel.Y += deltaY;
                                m_LargestTextDelta = ptLabel.Y;

                                ptBottom.X = ptLabel.X - deltaX;
                                ptBottom.Y = ptLabel.Y - deltaY;
                                ptLeft.X = ptLabel.X - Math.Cos(0.0174532925199432957 * (degrees - 180)) * dblTextWidth;
                                ptLeft.Y = ptLabel.Y - Math.Sin(0.0174532925199432957 * (degrees - 180)) * dblTextWidth;
                                ptTop.X = ptBottom.X + Math.Cos(0.0174532925199432957 * (degrees - 180)) * dblTextWidth;
                                ptTop.Y = ptBottom.Y + Math.Sin(0.0174532925199432957 * (degrees - 180)) * dblTextWidth;
                            }
                        }
                        else if (degrees >= 270 && degrees < 360)
                        {
                            // At 270 degrees the text reads upward and extends right of the origin
                            // by its height. The origin moves left by half the height and down by
                            // the full width, so the upward text ends level with the anchor.
                            if (degrees == 270)
                            {
                                ptLabel.X -= (dblTextHeight / 2);
                                ptLabel.Y += dblTextWidth;
                                m_LargestTextDelta = ptLabel.Y;
                                ptBottom.X = ptLabel.X + dblTextHeight;
                                ptBottom.Y = ptLabel.Y - dblTextWidth;
                                ptLeft.X = ptBottom.X;
                                ptLeft.Y = ptLabel.Y;
                                ptTop.X = ptLabel.X;
                                ptTop.Y = ptBottom.Y;
                            }
                            else
                            {
                                // Between 270 and 360 degrees, the origin moves left and down by
                                // the rotated width's components, so the end of the reading
                                // direction returns to the anchor; the extent is read from
                                // ptTop.Y.
                                double deltaY = Math.Sin(0.0174532925199432957 * (360 - degrees)) * dblTextWidth;
                                double deltaX = Math.Cos(0.0174532925199432957 * (360 - degrees)) * dblTextWidth;
                                ptLabel.X -= deltaX;
                                ptLabel.Y += deltaY;
                                ptBottom.X = ptLabel.X + (Math.Cos(0.0174532925199432957 * (360 - degrees)) * dblTextWidth + Math.Sin(0.0174532925199432957 * (360 - degrees)) * dblTextHeight);
                                ptBottom.Y = ptLabel.Y - (Math.Sin(0.0174532925199432957 * (360 - degrees)) * dblTextWidth - Math.Cos(0.0174532925199432957 * (360 - degrees)) * dblTextHeight);
                                ptLeft.X = ptLabel.X + Math.Cos(0.0174532925199432957 * (360 - degrees)) * dblTextWidth;
                                ptLeft.Y = ptLabel.Y - Math.Sin(0.0174532925199432957 * (360 - degrees)) * dblTextWidth;
                                ptTop.X = ptBottom.X - Math.Cos(0.0174532925199432957 * (360 - degrees)) * dblTextWidth;
                                ptTop.Y = ptBottom.Y + Math.Sin(0.0174532925199432957 * (360 - degrees)) * dblTextWidth;
                                m_LargestTextDelta = ptTop.Y;
                            }
                        }
                        // Keeps the largest extent seen over all ticks, starting from 0, for
                        // caption placement after the loop.
                        bottomTicksLevel = Math.Max(bottomTicksLevel, m_LargestTextDelta);
                        // The rotation is about the label origin, so DrawText at ptLabel places
                        // the text's origin exactly there. The corner points above were computed
                        // in untransformed coordinates for the fit test.
                        dc.PushTransform(new RotateTransform(degrees, ptLabel.X, ptLabel.Y));
                        // The label is drawn only when its origin and all three other corners lie
                        // inside BoundingRect. A label that would cross the edge is skipped
                        // entirely rather than clipped.
                        if (BoundingRect.Contains(ptLabel))
                        {
                            if (BoundingRect.Contains(ptBottom))
                            {
                                if (BoundingRect.Contains(ptLeft))
                                {
                                    if (BoundingRect.Contains(ptTop))
                                    {
                                        dc.DrawText(ft, ptLabel);
                                    }
                                }
                            }
                        }
                        // Pop runs whether or not the text was drawn, keeping each PushTransform
                        // balanced before the next tick.
                        dc.Pop();
                    }
                    else
                    {
                        // With labels hidden, the caption is placed from the label anchor instead;
                        // each tick overwrites the value, so the last tick's anchor is used.
                        bottomTicksLevel = ptLabel.Y;
                    }
                }
                else if (LinePosition == AxisLinePosition.Top)
                {
                    // A top axis mirrors the bottom rules: labels sit 2 pixels above the highest
                    // visible tick end, or above the line. Tick StartPoint Ys are used, and the
                    // gap is subtracted.
                    if (AxisShowMajorTicks == false && AxisShowMinorTicks == false)
                    {
                        ptLabel.Y = StartPoint.Y - 2;
                    }
                    else if (AxisShowMajorTicks == true && AxisShowMinorTicks == false)
                    {
                        if (MajorTickMarkType == TickDrawType.tdCross || MajorTickMarkType == TickDrawType.tdOutside)
                        {
                            ptLabel.Y = MajorTicks[i].StartPoint.Y - 2;
                        }
                        else
                        {
                            ptLabel.Y = StartPoint.Y - 2;
                        }
                    }
                    else if (AxisShowMajorTicks == false && AxisShowMinorTicks == true)
                    {
                        if (MinorTickMarkType == TickDrawType.tdCross || MinorTickMarkType == TickDrawType.tdOutside)
                        {
                            ptLabel.Y = (minors.Count > 0 ? minors[i].StartPoint.Y : StartPoint.Y) - 2;
                        }
                        else
                        {
                            ptLabel.Y = StartPoint.Y - 2;
                        }
                    }
                    else
                    {
                        ptLabel.Y = MajorTicks[i].StartPoint.Y;
                        if (minors.Count > 0)
                        {
                            // The upper of the two tick starts is used. As on the bottom side, the
                            // 2-pixel gap applies only when a minor tick has been stored.
                            ptLabel.Y = Math.Min(MajorTicks[i].StartPoint.Y, minors[i].StartPoint.Y) - 2;
                        }
                    }

                    // Same horizontal offset as the bottom case. A tick's start and end share one
                    // X, because ticks are built as vertical segments.
                    ptLabel.X = MajorTicks[i].EndPoint.X + ft.Width / 2 + 1;
                    if (ShowAxisLabels)
                    {
                        double m_LargestTextDelta = 0;
                        // Above the axis, every angle case moves the origin so the rotated label
                        // lies above the anchor, and m_LargestTextDelta records its highest point.
                        if (degrees >= 0 && degrees < 90)
                        {
                            if (degrees == 0)
                            {
                                // At 0 degrees the origin moves up by the full text height, so the
                                // text's bottom touches the anchor, and back by half the width to
                                // centre it. The text's top becomes the extent.
                                ptLabel.Y -= (dblTextHeight);
                                ptLabel.X -= (dblTextWidth / 2);
                                m_LargestTextDelta = ptLabel.Y;
                                ptBottom.X = ptLabel.X + (dblTextWidth);
                                ptBottom.Y = ptLabel.Y + (dblTextHeight);
                                ptLeft.X = ptBottom.X;
                                ptLeft.Y = ptLabel.Y;
                                ptTop.X = ptLabel.X;
                                ptTop.Y = ptBottom.Y;
                            }
                            else
                            {
                                // From 0 to 90 degrees, the origin moves back by the full rotated
                                // diagonal, the same vector that gives ptBottom. The far corner
                                // therefore lands on the anchor, and the whole label sits above
                                // it.
                                double deltaX = Math.Cos(0.0174532925199432957 * degrees) * dblTextWidth - Math.Sin(0.0174532925199432957 * degrees) * dblTextHeight;
                                double deltaY = Math.Sin(0.0174532925199432957 * degrees) * dblTextWidth + Math.Cos(0.0174532925199432957 * degrees) * dblTextHeight;
                                ptLabel.X -= deltaX;
                                ptLabel.Y -= deltaY;
                                m_LargestTextDelta = ptLabel.Y;

                                ptBottom.X = ptLabel.X + (Math.Cos(0.0174532925199432957 * degrees) * dblTextWidth - Math.Sin(0.0174532925199432957 * degrees) * dblTextHeight);
                                ptBottom.Y = ptLabel.Y + Math.Sin(0.0174532925199432957 * degrees) * dblTextWidth + Math.Cos(0.0174532925199432957 * degrees) * dblTextHeight;
                                ptLeft.X = ptLabel.X + Math.Cos(0.0174532925199432957 * degrees) * dblTextWidth;
                                ptLeft.Y = ptLabel.Y + Math.Sin(0.0174532925199432957 * degrees) * dblTextWidth;
                                ptTop.X = ptBottom.X - Math.Cos(0.0174532925199432957 * degrees) * dblTextWidth;
                                ptTop.Y = ptBottom.Y - Math.Sin(0.0174532925199432957 * degrees) * dblTextWidth;
                            }
                        }
                        else if (degrees >= 90 && degrees < 180)
                        {
                            // At 90 degrees the origin moves right by half the height and up by
                            // the full width, so the downward-reading text ends at the anchor.
                            if (degrees == 90)
                            {
                                ptLabel.X += (dblTextHeight / 2);
                                ptLabel.Y -= dblTextWidth;
                                m_LargestTextDelta = ptLabel.Y;
                                ptBottom.X = ptLabel.X - (dblTextHeight);
                                ptBottom.Y = ptLabel.Y + (dblTextWidth);
                                ptLeft.X = ptBottom.X;
                                ptLeft.Y = ptLabel.Y;
                                ptTop.X = ptLabel.X;
                                ptTop.Y = ptBottom.Y;
                            }
                            else
                            {
                                // Between 90 and 180 degrees, the origin moves by the opposite of
                                // the rotated width, so the end of the text meets the anchor; the
                                // extent is read from ptTop.Y.
                                double deltaX = Math.Sin(0.0174532925199432957 * (degrees - 90)) * dblTextWidth;
                                double deltaY = Math.Cos(0.0174532925199432957 * (degrees - 90)) * dblTextWidth;
                                ptLabel.X += deltaX;
                                ptLabel.Y -= deltaY;
                                ptBottom.X = ptLabel.X - (Math.Sin(0.0174532925199432957 * (degrees - 90)) * dblTextWidth + Math.Cos(0.0174532925199432957 * (degrees - 90)) * dblTextHeight);
                                ptBottom.Y = ptLabel.Y + (Math.Cos(0.0174532925199432957 * (degrees - 90)) * dblTextWidth - Math.Sin(0.0174532925199432957 * (degrees - 90)) * dblTextHeight);
                                ptLeft.X = ptLabel.X - Math.Cos(0.0174532925199432957 * (degrees - 90)) * dblTextWidth;
                                ptLeft.Y = ptLabel.Y + Math.Sin(0.0174532925199432957 * (degrees - 90)) * dblTextWidth;
                                ptTop.X = ptBottom.X + Math.Cos(0.0174532925199432957 * (degrees - 90)) * dblTextWidth;
                                ptTop.Y = ptBottom.Y - Math.Sin(0.0174532925199432957 * (degrees - 90)) * dblTextWidth;
                                m_LargestTextDelta = ptTop.Y;
                            }
                        }
                        else if (degrees >= 180 && degrees < 270)
                        {
                            // At 180 degrees the upside-down text already extends up and left from
                            // its origin, so only a half-width shift to the right is needed.
                            // ptBottom.Y, one text height above, is the extent.
                            if (degrees == 180)
                            {
                                ptLabel.X += (dblTextWidth / 2);
                                ptBottom.X = ptLabel.X - dblTextWidth;
                                ptBottom.Y = ptLabel.Y - dblTextHeight;
                                ptLeft.X = ptBottom.X;
                                ptLeft.Y = ptLabel.Y;
                                ptTop.X = ptLabel.X;
                                ptTop.Y = ptBottom.Y;
                                m_LargestTextDelta = ptBottom.Y;
                            }
                            else
                            {
                                // Between 180 and 270 degrees, both the rotated width and the
                                // rotated height point upward, so the origin stays on the anchor.
                                // The far corner, ptBottom, gives the extent.
                                ptBottom.X = ptLabel.X - (Math.Cos(0.0174532925199432957 * (degrees - 180)) * dblTextWidth - Math.Sin(0.0174532925199432957 * (degrees - 180)) * dblTextHeight);
                                ptBottom.Y = ptLabel.Y - (Math.Sin(0.0174532925199432957 * (degrees - 180)) * dblTextWidth + Math.Cos(0.0174532925199432957 * (degrees - 180)) * dblTextHeight);
                                m_LargestTextDelta = ptBottom.Y;
                                ptLeft.X = ptLabel.X - Math.Cos(0.0174532925199432957 * (degrees - 180)) * dblTextWidth;
                                ptLeft.Y = ptLabel.Y - Math.Sin(0.0174532925199432957 * (degrees - 180)) * dblTextWidth;
                                ptTop.X = ptBottom.X + Math.Cos(0.0174532925199432957 * (degrees - 180)) * dblTextWidth;
                                ptTop.Y = ptBottom.Y + Math.Sin(0.0174532925199432957 * (degrees - 180)) * dblTextWidth;
                            }
                        }
                        else if (degrees >= 270 && degrees < 360)
                        {
                            // At 270 degrees the upward-reading text already rises from its
                            // origin, so only a half-height shift to the left centres it.
                            // ptBottom.Y, one text width above, is the extent.
                            if (degrees == 270)
                            {
                                ptLabel.X -= (dblTextHeight / 2);
                                ptBottom.X = ptLabel.X + dblTextHeight;
                                ptBottom.Y = ptLabel.Y - dblTextWidth;
                                ptLeft.X = ptBottom.X;
                                ptLeft.Y = ptLabel.Y;
                                ptTop.X = ptLabel.X;
                                ptTop.Y = ptBottom.Y;
                                m_LargestTextDelta = ptBottom.Y;
                            }
                            else
                            {
                                // Between 270 and 360 degrees, the origin moves by the opposite of
                                // the rotated height, so the label box's lower edge starts at the
                                // anchor; the extent is read from ptLeft.Y.
                                double deltaX = Math.Sin(0.0174532925199432957 * (360 - degrees)) * dblTextHeight;
                                double deltaY = Math.Cos(0.0174532925199432957 * (360 - degrees)) * dblTextHeight;
                                ptLabel.X -= deltaX;
                                ptLabel.Y -= deltaY;
                                ptBottom.X = ptLabel.X + (Math.Sin(0.0174532925199432957 * (360 - degrees)) * dblTextWidth + Math.Cos(0.0174532925199432957 * (360 - degrees)) * dblTextHeight);
                                ptBottom.Y = ptLabel.Y - (Math.Cos(0.0174532925199432957 * (360 - degrees)) * dblTextWidth - Math.Sin(0.0174532925199432957 * (360 - degrees)) * dblTextHeight);
                                ptLeft.X = ptLabel.X + Math.Cos(0.0174532925199432957 * (360 - degrees)) * dblTextWidth;
                                ptLeft.Y = ptLabel.Y - Math.Sin(0.0174532925199432957 * (360 - degrees)) * dblTextWidth;
                                ptTop.X = ptBottom.X - Math.Cos(0.0174532925199432957 * (360 - degrees)) * dblTextWidth;
                                ptTop.Y = ptBottom.Y + Math.Sin(0.0174532925199432957 * (360 - degrees)) * dblTextWidth;
                                m_LargestTextDelta = ptLeft.Y;
                            }
                        }

                        // The first tick seeds topTicksLevel. Starting from the initial 0 instead
                        // would keep it at 0, because only the minimum is taken afterwards.
                        if (i == 0)
                        {
                            topTicksLevel = m_LargestTextDelta;
                        }
                        else
                        {
                            topTicksLevel = Math.Min(topTicksLevel, m_LargestTextDelta);
                        }

                        dc.PushTransform(new RotateTransform(degrees, ptLabel.X, ptLabel.Y));

                        // Rect is a value type, so inflating this copy by one pixel above and
                        // below loosens the fit test for top labels without changing BoundingRect.
                        Rect boundRect = BoundingRect;
                        boundRect.Inflate(0, 1);
                        if (boundRect.Contains(ptLabel) &&
                            boundRect.Contains(ptBottom) &&
                            boundRect.Contains(ptLeft) &&
                            boundRect.Contains(ptTop))
                        {
                            dc.DrawText(ft, ptLabel);
                        }
                        dc.Pop();
                    }
                    else
                    {
                        // With labels hidden, the last tick's anchor Y becomes the caption
                        // reference.
                        topTicksLevel = ptLabel.Y;
                    }
                }
                #endregion
            }

            // The caption gets its unit appended in brackets: a caption "Count" with unit "pcs"
            // gives "Count [pcs]". A null or empty unit adds nothing.
            if (AxisCaption)
            {
                string strCaption = AxisCaptionText;
                if (!string.IsNullOrEmpty(AxisUnitFormat))
                {
                    strCaption += " [" + AxisUnitFormat + "]";
                }

                FormattedText ft = new FormattedText(strCaption,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    AxisCaptionTypefaceFont.Typeface,
                    AxisCaptionTypefaceFont.FontSize,
                    AxisCaptionTypefaceFont.Color);

                // Centred by default: with StartPoint.X 0, EndPoint.X 400 and a caption 80 wide,
                // the caption starts at 160. Left and Right alignment place it flush with either
                // end instead.
                double m_Xcoo = StartPoint.X + (EndPoint.X - StartPoint.X) / 2 - ft.WidthIncludingTrailingWhitespace / 2;
                if (Alignment.Equals(HorizontalAlignment.Left))
                {
                    m_Xcoo = StartPoint.X;
                }
                else if (Alignment.Equals(HorizontalAlignment.Right))
                {
                    m_Xcoo = EndPoint.X - ft.WidthIncludingTrailingWhitespace;
                }

                // The caption goes one pixel below the lowest label extent of a bottom axis, or
                // its full height plus one pixel above the highest extent of a top axis.
                double m_Ycoo = 0;
                if (LinePosition == AxisLinePosition.Bottom)
                {
                    m_Ycoo = bottomTicksLevel + 1;
                }
                else
                {
                    m_Ycoo = topTicksLevel - (ft.Height + 1);
                }

                // The caption is drawn only when its whole rectangle lies inside BoundingRect;
                // otherwise it is omitted.
                Rect rc = new Rect(new Point(m_Xcoo, m_Ycoo), new Size(ft.WidthIncludingTrailingWhitespace, ft.Height));
                if (BoundingRect.Contains(rc))
                {
                    dc.DrawText(ft, new Point(m_Xcoo, m_Ycoo));
                }
            }
        }

        /// <summary>
        /// Estimates the height the axis needs from four parts: tick length, rotated label extent,
        /// fixed gaps and caption. Label sizes come from MaxLabelWidth and MaxLabelHeight, as
        /// recorded by the latest UpdateTicksAndValues call, so tick rebuilding must come first for
        /// the estimate to be current.
        /// </summary>
        public override double CalculateMinimumNeededSize()
        {
            // A fixed 5 is returned when there are no values or the axis is not drawn.
            if (MajorValues == null)
            {
                return 5;
            }

            if (!DrawAxis)
            {
                return 5;
            }

            double degrees = LabelsOrientation;
            if (degrees < 0)
            {
                degrees = 360 - Math.Abs(degrees);
            }

            double neededHeight = 0;

            // v is the widest label and h the tallest, each taken over all major labels, so the
            // estimate fits the largest possible label box rather than any single label.
            double v = MaxLabelWidth;
            double h = MaxLabelHeight;

            // The tick part mirrors Draw's label placement: only outward or cross ticks add their
            // length, and a 2-pixel gap is always added.
            if (AxisShowMajorTicks == false && AxisShowMinorTicks == false)
            {
                neededHeight += 2;
            }
            else if (AxisShowMajorTicks == true && AxisShowMinorTicks == false)
            {
                if (MajorTickMarkType == TickDrawType.tdCross || MajorTickMarkType == TickDrawType.tdOutside)
                {
                    neededHeight += MajorTicksSize + 2;
                }
                else
                {
                    neededHeight += 2;
                }
            }
            else if (AxisShowMajorTicks == false && AxisShowMinorTicks == true)
            {
                if (MinorTickMarkType == TickDrawType.tdCross || MinorTickMarkType == TickDrawType.tdOutside)
                {
                    neededHeight += MinorTicksSize + 2;
                }
                else
                {
                    neededHeight += 2;
                }
            }
            else
            {
                // With both kinds shown, the longer of the two tick sizes is added, whatever their
                // mark types.
                neededHeight += Math.Max(MajorTicksSize, MinorTicksSize) + 2;
            }

            if (LinePosition == AxisLinePosition.Bottom)
            {
                if (ShowAxisLabels)
                {
                    if (degrees >= 0 && degrees < 90)
                    {
                        if (degrees == 0)
                        {
                            neededHeight += h;
                        }
                        else
                        {
                            // At 45 degrees, with v 40 and h 14, this adds sin 45 times 54, about
                            // 38.2. With outside major ticks of size 5 the total becomes 7 + 38.2
                            // + 2 = 47.2.
                            neededHeight += Math.Sin(0.0174532925199432957 * degrees) * v + Math.Sin(0.0174532925199432957 * degrees) * h;
                        }
                    }
                    else if (degrees >= 90 && degrees < 180)
                    {
                        if (degrees == 90)
                        {
                            neededHeight += v;
                        }
                        else
                        {
                            // Past 90 degrees the extent is the cosine of the angle beyond 90,
                            // times v plus h; at 120 degrees, with v 40 and h 14, that is cos 30
                            // times 54, about 46.8.
                            neededHeight += Math.Cos(0.0174532925199432957 * (degrees - 90)) * (v + h);
                        }
                    }
                    else if (degrees >= 180 && degrees < 270)
                    {
                        if (degrees == 180)
                        {
                            neededHeight += h;
                        }
                        else
                        {
                            // From 180 to 270 degrees, the first-quadrant sine form is reused with
                            // the angle measured from 180.
                            neededHeight += Math.Sin(0.0174532925199432957 * (degrees - 180)) * v + Math.Sin(0.0174532925199432957 * (degrees - 180)) * h;
                        }
                    }
                    else if (degrees >= 270 && degrees < 360)
                    {
                        if (degrees == 270)
                        {
                            neededHeight += v;
                        }
                        else
                        {
                            // From 270 to 360 degrees, the cosine of the angle beyond 270 is
                            // applied to v plus h.
                            neededHeight += Math.Cos(0.0174532925199432957 * (degrees - 270)) * (v + h);
                        }
                    }
                }
            }
            else if (LinePosition == AxisLinePosition.Top)
            {
                // A top axis uses the same formulas as a bottom one; only the direction of
                // placement differs in Draw.
                if (ShowAxisLabels)
                {
                    if (degrees >= 0 && degrees < 90)
                    {
                        if (degrees == 0)
                        {
                            neededHeight += h;
                        }
                        else
                        {
                            neededHeight += Math.Sin(0.0174532925199432957 * degrees) * v + Math.Sin(0.0174532925199432957 * degrees) * h;
                        }
                    }
                    else if (degrees >= 90 && degrees < 180)
                    {
                        if (degrees == 90)
                        {
                            neededHeight += v;
                        }
                        else
                        {
                            neededHeight += Math.Cos(0.0174532925199432957 * (degrees - 90)) * (v + h);
                        }
                    }
                    else if (degrees >= 180 && degrees < 270)
                    {
                        if (degrees == 180)
                        {
                            neededHeight += h;
                        }
                        else
                        {
                            neededHeight += Math.Sin(0.0174532925199432957 * (degrees - 180)) * v + Math.Sin(0.0174532925199432957 * (degrees - 180)) * h;
                        }
                    }
                    else if (degrees >= 270 && degrees < 360)
                    {
                        if (degrees == 270)
                        {
                            neededHeight += v;
                        }
                        else
                        {
                            neededHeight += Math.Cos(0.0174532925199432957 * (degrees - 270)) * (v + h);
                        }
                    }
                }
            }

            // This gap is always added, so with ticks and labels hidden and no caption the result
            // is 4.
            neededHeight += 2; // space between

            // The caption is measured with the caption font. The string "Horizontal" adds its
            // height; any other orientation value adds its width.
            if (AxisCaption)
            {
                FormattedText ft = new FormattedText(AxisCaptionText,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    AxisCaptionTypefaceFont.Typeface,
                    AxisCaptionTypefaceFont.FontSize,
                    AxisCaptionTypefaceFont.Color);

                if (AxisCaptionOrientation.Equals("Horizontal"))
                {
                    neededHeight += ft.Height;
                }
                else
                {
                    neededHeight += ft.WidthIncludingTrailingWhitespace;
                }
            }

            return neededHeight;
        }

        /// <summary>
        /// Returns a pixel offset from the axis start rather than an absolute X. A linear value is
        /// scaled by the span without subtracting MinValue, so callers pass the distance from the
        /// minimum. A logarithmic value is passed as is.
        /// </summary>
        protected override double GetPixelValueCore(double value)
        {
            double toReturn = 0;
            // Zoom is applied about the axis centre. For a width of 500 and ZoomX 2 the offset is
            // 250, so offset 250 maps to 250 × 2 − 250 = 250 and stays put, while 0 moves to −250.
            // With ZoomX 1 the offset is 0.
            double pixelOffset = 0.5 * (EndPoint.X - StartPoint.X) * (ZoomX - 1);

            if (ScaleType == ChartScaleType.Linear)
            {
                // The span counts one extra unit. With MinValue 0, MaxValue 9 and a width of 500,
                // the value 5 maps to 5 / 10 × 500 = 250.
                double linearVal = value / (MaxValue - MinValue + 1);
                toReturn = linearVal * (EndPoint.X - StartPoint.X);
            }
            else if (ScaleType == ChartScaleType.Logarithmic)
            {
                // Logarithms need positive input, so a non-positive value is treated as 1, and a
                // non-positive MinValue is replaced by 1.
                if (value <= 0)
                {
                    value = 1;
                }

                double minValue = MinValue > 0 ? MinValue : 1;

                double log_MaxValue = Math.Log(MaxValue, LogarithmBase);
                double log_MinValue = Math.Log(minValue, LogarithmBase);
                double log_value = Math.Log(value, LogarithmBase);

                // With base 10, minimum 1, maximum 1000 and a width of 600, the value 10 gives a
                // fraction of 1/3, which is 200 pixels.
                double percent = (log_value - log_MinValue) / (log_MaxValue - log_MinValue);
                toReturn = percent * (EndPoint.X - StartPoint.X);
            }

            // Zoom is applied after the scale mapping, for either scale type.
            toReturn *= ZoomX;
            toReturn -= pixelOffset;

            return toReturn;
        }

        /// <summary>
        /// Inverts GetPixelValueCore: the zoom is undone first, then the scale is mapped back, and
        /// the result is clamped to the range. Any other scale type returns NaN.
        /// </summary>
        protected override double GetValueFromPixelCoordinateCore(double pixelCoord)
        {
            double toReturn = double.NaN;

            // Adding the centre offset and then dividing by ZoomX reverses the two zoom steps of
            // GetPixelValueCore, in reverse order.
            double pixelOffset = 0.5 * (EndPoint.X - StartPoint.X) * (ZoomX - 1);
            pixelCoord += pixelOffset;
            pixelCoord /= ZoomX;

            if (ScaleType == ChartScaleType.Linear)
            {
                double percent = pixelCoord / (EndPoint.X - StartPoint.X);
                // Unlike the forward mapping, MinValue is added back here. With MinValue 0,
                // MaxValue 9 and a width of 500, pixel 250 gives 0 + 0.5 × 10 = 5.
                toReturn = MinValue + percent * (MaxValue - MinValue + 1);

                // The extra unit in the span lets the far right edge exceed MaxValue: pixel 500
                // would give 10, which is clamped to 9.
                if (toReturn > MaxValue)
                {
                    toReturn = MaxValue;
                }

                if (toReturn < MinValue)
                {
                    toReturn = MinValue;
                }
            }
            else if (ScaleType == ChartScaleType.Logarithmic)
            {
                // Uses the same fallback of 1 for a non-positive minimum as the forward mapping,
                // so the two conversions agree.
                double minValue = MinValue > 0 ? MinValue : 1;

                double log_MaxValue = Math.Log(MaxValue, LogarithmBase);
                double log_MinValue = Math.Log(minValue, LogarithmBase);

                double log_diff = log_MaxValue - log_MinValue;

                double percent = pixelCoord / (EndPoint.X - StartPoint.X);

                double log_value = percent * log_diff + log_MinValue;

                // With base 10, minimum 1, maximum 1000 and a width of 600, pixel 200 gives a log
                // value of 1, which is 10.
                toReturn = Math.Pow(LogarithmBase, log_value);

                if (toReturn > MaxValue)
                {
                    toReturn = MaxValue;
                }

                if (toReturn < MinValue)
                {
                    toReturn = MinValue;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Rebuilds MajorValues and MajorTicks from scratch for the current range, step, scale type
        /// and pan. It also records the largest label width and height for
        /// CalculateMinimumNeededSize. Both lists gain one entry per mark, which keeps them
        /// index-aligned as Draw requires.
        /// </summary>
        protected override void UpdateTicksAndValues()
        {
            if (!DrawAxis)
            {
                return;
            }

            // A zero step would make the stepping loops below never end, so the method returns and
            // the previous ticks are kept.
            if (MajorTick == 0)
            {
                return;
            }

            // Ticks, label sizes and values are reset so that nothing from an earlier range
            // survives; MajorValues is created if it was null.
            MajorTicks.Clear();
            MaxLabelWidth = 0;
            MaxLabelHeight = 0;
            int numberDecDigits = 0;
            if (MajorValues == null)
            {
                MajorValues = new List<object>();
            }
            MajorValues.Clear();

            double ttmin = MinValue;
            double ttmax = MaxValue;

            switch (ScaleType)
            {
                case ChartScaleType.Linear:
                    numberDecDigits = (int)((ttmax - ttmin + 1) / MajorTick) + 1;
                    break;

                // Counts the decades from ttmin that do not pass ttmax. With ttmin 1 and ttmax
                // 1000, the products 1, 10, 100 and 1000 qualify but 10000 does not, giving 4
                // major values.
                case ChartScaleType.Logarithmic:
                    ttmin = MinValue > 0 ? MinValue : 1;
                    ttmax = MaxValue > 0 ? MaxValue : 1;
                    while (ttmin * Math.Pow(10, numberDecDigits) <= ttmax)
                    {
                        numberDecDigits++;
                    }

                    break;
            }

            // Steps back from AxisStartPoint while a step still stays at or above the minimum, so
            // ticks stay on that start point's grid. With AxisStartPoint 7, MajorTick 5 and
            // MinValue 0 the first tick is at 2, and with MaxValue 20 the values are 2, 7, 12 and
            // 17.
            double curAxisStartPoint = AxisStartPoint;
            while ((curAxisStartPoint - MajorTick) >= ttmin)
            {
                curAxisStartPoint = curAxisStartPoint - MajorTick;
            }

            double ticY1 = 0;
            double ticY2 = 0;
            if (ScaleType == ChartScaleType.Linear)
            {
                // Each iteration adds one value and one tick, from the aligned start up to and
                // including MaxValue.
                for (double i = curAxisStartPoint; i <= MaxValue; i += MajorTick)
                {
                    MajorValues.Add(i);

                    double x = 0;
                    switch (ScaleType)
                    {
                        case ChartScaleType.Linear:
                            // The linear pixel mapping scales by the span without subtracting
                            // MinValue, so it is given the distance from ttmin. The pan offset
                            // then shifts every tick by the same amount.
                            x = StartPoint.X + GetPixelValue(i - ttmin);
                            x += PanOffset;
                            break;

                        case ChartScaleType.Logarithmic:
                            x = StartPoint.X + GetPixelValue(i);
                            x += PanOffset;
                            break;
                    }

                    // Major tick spans follow the same rules as the minor ones in Draw, but are
                    // measured from StartPoint.Y and sized by MajorTicksSize.
                    if (MajorTickMarkType == TickDrawType.tdOutside || MajorTickMarkType == TickDrawType.tdNone)
                    {
                        if (LinePosition == AxisLinePosition.Bottom)
                        {
                            ticY1 = StartPoint.Y;
                            ticY2 = StartPoint.Y + MajorTicksSize;
                        }
                        else
                        {
                            ticY1 = StartPoint.Y - MajorTicksSize;
                            ticY2 = StartPoint.Y;
                        }
                    }
                    else if (MajorTickMarkType == TickDrawType.tdInside)
                    {
                        if (LinePosition == AxisLinePosition.Bottom)
                        {
                            ticY1 = StartPoint.Y - MajorTicksSize;
                            ticY2 = StartPoint.Y;
                        }
                        else
                        {
                            ticY1 = StartPoint.Y;
                            ticY2 = StartPoint.Y + MajorTicksSize;
                        }
                    }
                    else if (MajorTickMarkType == TickDrawType.tdCross)
                    {
                        ticY1 = StartPoint.Y - MajorTicksSize;
                        ticY2 = StartPoint.Y + MajorTicksSize;
                    }

                    // The tick's start and end share one X, which Draw relies on when it uses
                    // either point's X for labels and grid lines.
                    ChartAxisTick axisTick = new ChartAxisTick(new Point(x, ticY1), new Point(x, ticY2));
                    MajorTicks.Add(axisTick);
                    string sText = i.ToString(AxisFormatValuesDisplay);
                    FormattedText ft = new FormattedText(sText,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        AxisLabelsTypefaceFont.Typeface,
                        AxisLabelsTypefaceFont.FontSize,
                        AxisLabelsTypefaceFont.Color);
                    // Each label is formatted with the same AxisFormatValuesDisplay as in Draw, so
                    // the recorded maximum matches the text actually drawn.
                    MaxLabelWidth = Math.Max(MaxLabelWidth, ft.WidthIncludingTrailingWhitespace);
                    MaxLabelHeight = Math.Max(MaxLabelHeight, ft.Height);
                }
            }
            else if (ScaleType == ChartScaleType.Logarithmic)
            {
                // One major value per decade counted above, starting at ttmin.
                for (int i = 0; i < numberDecDigits; i++)
                {
                    // The power of ten is rounded to a whole number before multiplying, so each
                    // major value is ttmin times 1, 10, 100 and so on.
                    double logVal = ttmin * Math.Round(Math.Pow(10, i));
                    MajorValues.Add(logVal);

                    double x = 0;
                    switch (ScaleType)
                    {
                        case ChartScaleType.Linear:
                            x = StartPoint.X + GetPixelValue(logVal - ttmin);
                            x += PanOffset;
                            break;

                        case ChartScaleType.Logarithmic:
                            // The logarithmic mapping subtracts the log of the minimum itself, so
                            // the absolute value is passed.
                            x = StartPoint.X + GetPixelValue(logVal);
                            x += PanOffset;
                            break;
                    }

                    if (MajorTickMarkType == TickDrawType.tdOutside || MajorTickMarkType == TickDrawType.tdNone)
                    {
                        if (LinePosition == AxisLinePosition.Bottom)
                        {
                            ticY1 = StartPoint.Y;
                            ticY2 = StartPoint.Y + MajorTicksSize;
                        }
                        else
                        {
                            ticY1 = StartPoint.Y - MajorTicksSize;
                            ticY2 = StartPoint.Y;
                        }
                    }
                    else if (MajorTickMarkType == TickDrawType.tdInside)
                    {
                        if (LinePosition == AxisLinePosition.Bottom)
                        {
                            ticY1 = StartPoint.Y - MajorTicksSize;
                            ticY2 = StartPoint.Y;
                        }
                        else
                        {
                            ticY1 = StartPoint.Y;
                            ticY2 = StartPoint.Y + MajorTicksSize;
                        }
                    }
                    else if (MajorTickMarkType == TickDrawType.tdCross)
                    {
                        ticY1 = StartPoint.Y - MajorTicksSize;
                        ticY2 = StartPoint.Y + MajorTicksSize;
                    }

                    // Tick Y spans are set identically to the linear branch.
                    ChartAxisTick axisTick = new ChartAxisTick(new Point(x, ticY1), new Point(x, ticY2));
                    MajorTicks.Add(axisTick);
                    string sText = logVal.ToString(AxisFormatValuesDisplay);
                    FormattedText ft = new FormattedText(sText,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        AxisLabelsTypefaceFont.Typeface,
                        AxisLabelsTypefaceFont.FontSize,
                        AxisLabelsTypefaceFont.Color);
                    MaxLabelWidth = Math.Max(MaxLabelWidth, ft.WidthIncludingTrailingWhitespace);
                    MaxLabelHeight = Math.Max(MaxLabelHeight, ft.Height);
                }
            }
        }

        /// <summary>
        /// Entering zoom-rectangle mode saves the current range once. A repeated call returns
        /// early, so the saved range is not overwritten by a range already changed while zooming.
        /// </summary>
        protected override void BeginZoomRectangleCore()
        {
            if (IsZoomRectangleMode)
            {
                return;
            }

            IsZoomRectangleMode = true;
            ZoomModeMin = MinValue;
            ZoomModeMax = MaxValue;
        }

        protected override void EndZoomRectangleCore()
        {
            // Does nothing unless zoom-rectangle mode is active, so a call without a matching
            // begin leaves the range untouched.
            if (IsZoomRectangleMode)
            {
                IsZoomRectangleMode = false;
                // The range saved on entry is restored through SetMinMax rather than by setting
                // the fields directly.
                SetMinMax(ZoomModeMin, ZoomModeMax);
            }
        }

        /// <summary>
        /// Changes MinValue and MaxValue only while zoom-rectangle mode is active; outside that
        /// mode the call does nothing.
        /// </summary>
        protected override void SetZoomRectangleMinMaxCore(double min, double max)
        {
            if (IsZoomRectangleMode)
            {
                MinValue = min;
                MaxValue = max;
            }
        }

        /// <summary>
        /// Any tick refresh requested through the base class rebuilds both values and ticks here.
        /// </summary>
        protected override void UpdateTicksCore()
        {
            UpdateTicksAndValues();
        }
        #endregion
    }
}
