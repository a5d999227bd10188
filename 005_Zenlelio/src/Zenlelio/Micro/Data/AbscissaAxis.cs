/*
 * Draws a horizontal chart axis made of discrete slots into a WPF DrawingContext, and converts
 * between slot indices and pixel offsets along it. Draw splits the span from StartPoint to
 * EndPoint into equal slots: one per value in MajorValues, or one per group of axisValuesOffset
 * values when that exceeds 1. It repeats the slots axisCategoriesCount times and stretches and
 * shifts them by ZoomX and PanOffset. Each slot gets a major tick at its left edge, a minor tick
 * and a label at its centre, and optional grid lines; an optional caption goes beyond the
 * outermost label edge found along the way. CalculateMinimumNeededSize, through
 * CalculateMaxLabelWidthAndHeight, estimates the depth the same ticks, labels and caption need, so
 * it must change together with Draw. GetPixelValueCore and GetValueFromPixelCoordinateCore derive
 * the slot count the same way as Draw, and the remaining overrides copy and save the four fields
 * of this class and route named property access.
 */
#region Using directives
using System;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using System.Collections.Generic;
using System.Windows;
using System.Resources;
using Zenlelio.Micro.Data;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
#endregion

namespace Zenlelio.Micro.Data
{
  /// <summary>
  /// Class that represents an absicca chart axe
  /// </summary>
  public class AbscissaAxis : ChartAxis
  { 
    #region private fields

    /// <summary>
    /// Number of consecutive values merged into one slot with one range label. Grouping is on only
    /// for values above 1, so 0, 1 and negatives all mean one slot per value.
    /// </summary>
    private int axisValuesOffset = 0;
    /// <summary>
    /// Abscissa kind, Text unless set otherwise; CopyCore and SaveToXmlCore carry it along with the
    /// other three fields.
    /// </summary>
    private AbscissaAxisType axisType = AbscissaAxisType.Text;
    /// <summary>
    /// Horizontal placement of the axis caption, read through Alignment in Draw.
    /// </summary>
    private System.Windows.HorizontalAlignment alignment = HorizontalAlignment.Center;
    /// <summary>
    /// How many times the full run of slots repeats along the axis. Draw and GetPixelValueCore
    /// divide the axis width by the slot count times this value, so it is expected to be at least
    /// 1.
    /// </summary>
    private int axisCategoriesCount = 1; 
    #endregion

    #region constructors
    /// <summary>
    /// Initialize a new instance of <see cref="AbscissaAxis"/>
    /// </summary>
    /// <param name="chartType"></param>
    public AbscissaAxis(ChartType chartType) :
      base(chartType)
    { 
    }
    #endregion

    #region public properties
    /// <summary>
    /// Gets or sets axis type
    /// </summary>
    public AbscissaAxisType AxisType
    {
      get { return axisType; }
      set { axisType = value; }
    }

    /// <summary>
    /// Gets or sets AxisValues offset
    /// </summary>
    public int AxisValuesOffset
    {
      get { return axisValuesOffset; }
      // No range check is made here. Draw, the sizing pass and both mapping methods derive their
      // slot count from this value on every call, so a change shows on the next layout and draw.
      set { axisValuesOffset = value; }
    }

    /// <summary>
    /// Gets or sets axis category count
    /// </summary>
    public int AxisCategoriesCount
    {
      get { return axisCategoriesCount; }
      // Stored unchecked. With 0, Draw's outer loop runs no passes and its slot width is not
      // finite, so only the axis line and caption can appear.
      set
      {
        axisCategoriesCount = value;
      }
    }

    /// <summary>
    /// Left pins the caption to StartPoint.X, Right ends it at EndPoint.X, and every other value
    /// centres it over the axis. SetPropertyCore also writes the backing field under the name
    /// AxisCaptionHorizontalAlignment.
    /// </summary>
    public System.Windows.HorizontalAlignment Alignment
    {
      get { return alignment; }
      set { alignment = value; }
    }
    #endregion

    #region public  methods

    /// <summary>
    /// Sets major values
    /// </summary>
    /// <param name="values"></param>
    public void SetValues(List<object> values)
    {
      // Draw, CalculateMinimumNeededSize and both coordinate mappings all read MajorValues, so the
      // values must be set before those run. A list index is the value that GetPixelValueCore
      // positions.
      MajorValues = values; 
    }

    /// <summary>
    /// Draws the axe
    /// </summary>
    /// <param name="dc"></param>
    public override void Draw(DrawingContext dc)
    {
      // Nothing is drawn, not even the axis line or the caption, when there are no values or
      // DrawAxis is off.
      if (MajorValues == null || MajorValues.Count == 0)
        return;
      if (!DrawAxis)
        return;

      // The axis pen is 1 px wide and is reused for every major and minor tick mark.
      Pen axisPen = new Pen(LineColor, 1);
      axisPen.DashStyle = SharedResources.GetDashStyle(LineStyle);
      dc.DrawLine(axisPen, StartPoint, EndPoint); 
      // Negative orientations are folded into the 0..360 range so the quadrant branches below can
      // test ranges; for example, -45 becomes 315.
      double rotAngle = LabelsOrientation;
      if (rotAngle < 0)
        rotAngle = 360 - Math.Abs(rotAngle);

      // Half of the extra width that zoom adds, used to keep the zoomed axis centred. With a 400
      // px axis and ZoomX 2, the slots span 800 px and start 200 px left of StartPoint.X.
      double deltaPixelZoom = 0.5 * (EndPoint.X - StartPoint.X) * (ZoomX - 1);

      Pen majorGridPen = new Pen(AxisMajorGridColor, AxisMajorGridStrokeThickness);
      majorGridPen.DashStyle = SharedResources.GetDashStyle(AxisMajorGridStyle);

      // Minor grid lines use half the major thickness and the major dash style, with a brush from
      // CreateMinorGridBrush.
      Pen minorGridPen = new Pen(CreateMinorGridBrush(), AxisMajorGridStrokeThickness / 2);
      minorGridPen.DashStyle = SharedResources.GetDashStyle(AxisMajorGridStyle);

      double x = StartPoint.X;
      double xEnd = EndPoint.X;

      // Slot count: one per value unless values are grouped.
      int count = this.MajorValues.Count;
      if (axisValuesOffset > 1)
      {
        // Counts steps of axisValuesOffset from 1 until reaching Count, which works out to
        // ceil((Count - 1) / offset). For 5 values with offset 2 the loop runs twice, giving 2
        // slots.
        int aux = 1;
        count = 0;
        while (aux < this.MajorValues.Count)
        {
          aux += axisValuesOffset;
          count++;
        }

        // With a single value the loop never runs, so this keeps at least one slot and avoids a
        // division by zero in the slot width.
        count = Math.Max(count, 1);

      }
      
      // Slot width in pixels. Example: a 400 px axis with 10 slots, 1 category and ZoomX 1 gives
      // 40 px; at ZoomX 2 it gives 80 px.
      double delta = ZoomX * (xEnd - x) / (count*axisCategoriesCount);
      // Moves the first slot left by the zoom overhang and then by the pan offset, so slots can
      // fall outside StartPoint..EndPoint. The range checks below decide which parts are drawn.
      x -= deltaPixelZoom;
      x += PanOffset;
      double tickLinex0, tickLiney0, tickLinex1, tickLiney1;
      tickLinex0 = tickLiney0 = tickLinex1 = tickLiney1 = 0;
      // X of the most recent major tick. It chains the category passes together and places the
      // trailing grid line after the loops.
      double majorTickX = 0;

      // Lowest label edge for a bottom axis and highest for a top axis, used at the end to place
      // the caption just beyond the labels.
      double maxDimensionY = 0;
      double minDimensionY = 0;

      // Corner points of a rotated label box, reused across iterations; pointy3 is taken from
      // their y values.
      Point axisLabelLocation = new Point();
      Point point1 = new Point();
      Point point2 = new Point();
      Point point3 = new Point();
      Point point4 = new Point();

      // The outer loop repeats the same slots once per category, and the inner loop walks the
      // slots, handling the ticks, grid lines and label of one slot per step.
      for (int j = 0; j < axisCategoriesCount; j++)
      {
        for (int i = 0; i < count ; i++)
        {
          #region ticks

          // tdNone shares the outside geometry so that tickLinex0, which the grid lines and
          // majorTickX use, is still set even though no tick is drawn.
          if (this.MajorTickMarkType == TickDrawType.tdOutside || this.MajorTickMarkType == TickDrawType.tdNone)
          {
            // Screen y grows downward, so for a bottom axis an outside tick runs down from the
            // axis line by MajorTicksSize; for a top axis it runs up.
            if (LinePosition == AxisLinePosition.Bottom)
            {
              tickLinex0 = x + i * delta;
              tickLiney0 = StartPoint.Y;
              tickLinex1 = tickLinex0;
              tickLiney1 = tickLiney0 + MajorTicksSize;
            }
            else
            {
              tickLinex0 = x + i * delta;
              tickLiney0 = StartPoint.Y - MajorTicksSize;
              tickLinex1 = tickLinex0;
              tickLiney1 = StartPoint.Y;
            }
          }
          else if (MajorTickMarkType == TickDrawType.tdInside)
          {
            // Inside ticks point toward the plot area, the reverse of the outside case: up for a
            // bottom axis, down for a top axis.
            if (LinePosition == AxisLinePosition.Bottom)
            {
              tickLinex0 = x + i * delta;
              tickLiney0 = StartPoint.Y - MajorTicksSize;
              tickLinex1 = tickLinex0;
              tickLiney1 = StartPoint.Y;
            }
            else
            {
              tickLinex0 = x + i * delta;
              tickLiney0 = StartPoint.Y;
              tickLinex1 = tickLinex0;
              tickLiney1 = tickLiney0 + MajorTicksSize;
            }
          }
          else if (MajorTickMarkType == TickDrawType.tdCross)
          {
            // A cross tick straddles the axis line by MajorTicksSize on each side, whatever the
            // line position.
            tickLinex0 = x + i * delta;
            tickLiney0 = StartPoint.Y - MajorTicksSize;
            tickLinex1 = x + i * delta;
            tickLiney1 = StartPoint.Y + MajorTicksSize;
          }
          // Recorded here, before the minor-tick step overwrites tickLinex0.
          majorTickX = tickLinex0;

          ChartAxisTick majorTick = new ChartAxisTick(new Point(tickLinex0, tickLiney0),
                                                        new Point(tickLinex1, tickLiney1));

          // Ticks are drawn only when their x lies within StartPoint.X..EndPoint.X, which hides
          // slots pushed off the axis by zoom or pan.
          if (this.AxisShowMajorTicks && this.MajorTickMarkType != TickDrawType.tdNone)
          {
            if ( majorTick.StartPoint.X >= StartPoint.X)
              if (majorTick.StartPoint.X <= EndPoint.X)
                majorTick.Draw(dc, axisPen);
          }

          if (this.AxisShowMajorGrid)
          {          
            // At ZoomX 1 or more, no grid line is drawn for the very first slot of the first pass.
            // From the second category pass on, every slot's left edge gets one.
            if (ZoomX >= 1)
            {
              if (i > 0 || (i == 0 && j > 0))
              {
                if (tickLinex0 >= StartPoint.X)
                {
                  if (tickLinex0 <= EndPoint.X)
                  {
                    // Grid lines run from the axis line toward the plot by GridLength: upward for
                    // a bottom axis, downward for a top axis.
                    if (LinePosition == AxisLinePosition.Bottom)
                    {
                      dc.DrawLine(majorGridPen, new Point(tickLinex0, StartPoint.Y), new Point(tickLinex0, StartPoint.Y - GridLength));
                    }
                    else
                    {
                      dc.DrawLine(majorGridPen, new Point(tickLinex0, StartPoint.Y), new Point(tickLinex0, StartPoint.Y + GridLength));
                    }
                  }
                }
              }
            }
            else if (ZoomX < 1)
            {
              // When zoomed out, every slot including the first gets a grid line, and the line
              // after the last slot is added once the loops end.
              if (tickLinex0 >= StartPoint.X)
              {
                if (tickLinex0 <= EndPoint.X)
                {
                  if (LinePosition == AxisLinePosition.Bottom)
                  {
                    dc.DrawLine(majorGridPen, new Point(tickLinex0, StartPoint.Y), new Point(tickLinex0, StartPoint.Y - GridLength));
                  }
                  else
                  {
                    dc.DrawLine(majorGridPen, new Point(tickLinex0, StartPoint.Y), new Point(tickLinex0, StartPoint.Y + GridLength));
                  }
                }
              }
            }
          }

          // Minor ticks follow the same direction rules as major ticks but sit at the slot centre,
          // x + (i + 0.5) * delta. With x at 0 and delta 40, slot 2 gets its minor tick at 100.
          if (this.MinorTickMarkType == TickDrawType.tdOutside || this.MinorTickMarkType == TickDrawType.tdNone)
          {
            if (LinePosition == AxisLinePosition.Bottom)
            {
              tickLinex0 = x + (i + 0.5) * delta;
              tickLiney0 = StartPoint.Y;
              tickLinex1 = tickLinex0;
              tickLiney1 = tickLiney0 + MinorTicksSize;
            }
            else
            {
              tickLinex0 = x + (i + 0.5) * delta;
              tickLiney0 = StartPoint.Y - MinorTicksSize;
              tickLinex1 = tickLinex0;
              tickLiney1 = StartPoint.Y;
            }
          }
          else if (MinorTickMarkType == TickDrawType.tdInside)
          {
            if (LinePosition == AxisLinePosition.Bottom)
            {
              tickLinex0 = x + (i + 0.5) * delta;
              tickLiney0 = StartPoint.Y - MinorTicksSize;
              tickLinex1 = tickLinex0;
              tickLiney1 = StartPoint.Y;
            }
            else
            {
              tickLinex0 = x + (i + 0.5) * delta;
              tickLiney0 = StartPoint.Y;
              tickLinex1 = tickLinex0;
              tickLiney1 = tickLiney0 + MinorTicksSize;
            }
          }
          else if (MinorTickMarkType == TickDrawType.tdCross)
          {
            tickLinex0 = x + (i + 0.5) * delta;
            tickLiney0 = StartPoint.Y - MinorTicksSize;
            tickLinex1 = tickLinex0;
            tickLiney1 = StartPoint.Y + MinorTicksSize;
          }

          ChartAxisTick minorTick = new ChartAxisTick(new Point(tickLinex0, tickLiney0),
                                                      new Point(tickLinex1, tickLiney1));
          // Minor ticks pass the same range check as major ticks before drawing.
          if (this.MinorTickMarkType != TickDrawType.tdNone && this.AxisShowMinorTicks)
          {
            if (minorTick.StartPoint.X >= StartPoint.X)
              if (minorTick.StartPoint.X <= EndPoint.X)
                minorTick.Draw(dc, axisPen);
          }

          // Minor grid lines sit at slot centres and, unlike major grid lines, have no
          // zoom-dependent skip of the first slot.
          if (AxisShowMinorGrid)
          {
            if (tickLinex0 >= StartPoint.X)
            {
              if (tickLinex0 <= EndPoint.X)
              {
                if (LinePosition == AxisLinePosition.Bottom)
                {
                  dc.DrawLine(minorGridPen, new Point(tickLinex0, StartPoint.Y), new Point(tickLinex0, StartPoint.Y - GridLength));
                }
                else
                {
                  dc.DrawLine(minorGridPen, new Point(tickLinex0, StartPoint.Y), new Point(tickLinex0, StartPoint.Y + GridLength));
                }
              }
            }
          }
          #endregion

          #region labels
          // A null value at slot i leaves that slot without a label, but it keeps its ticks and
          // grid lines.
          if (MajorValues[i] != null)
          {            
            FormattedText label;
            bool isAllChars = false;
            // Grouped slots show a range label built from the first and last value of the group.
            if (axisValuesOffset > 1)
            {
              // The end index of group i is (i + 1) * offset - 1, but the last group is stretched
              // to the final value. With 5 values and offset 2 there are 2 slots, covering indexes
              // 0..1 and 2..4.
              int auxIndex = (i + 1) * axisValuesOffset - 1;
              if (i == count - 1) // Last one
              {
                auxIndex = MajorValues.Count - 1;
              }
              double value = 0;

              // If the group's end value is null, the label for this slot is skipped via continue;
              // its ticks and grid lines are already drawn.
              if (MajorValues[Math.Min(auxIndex, MajorValues.Count - 1)] == null)
              {
                continue;
              }

              // Values whose text parses as a double in the current culture are reformatted with
              // at most two decimals, so 3.14159 shows as 3.14 and 2.0 as 2. Anything else uses
              // its ToString text.
              isAllChars = Double.TryParse(MajorValues[Math.Min(auxIndex, MajorValues.Count - 1)].ToString(), out value);
              if (isAllChars)
              {
                label = new FormattedText(value.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture), System.Globalization.CultureInfo.CurrentCulture,
                                              System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
              }
              else
              {
                label = new FormattedText(MajorValues[Math.Min(auxIndex, MajorValues.Count - 1)].ToString(), System.Globalization.CultureInfo.CurrentCulture,
                                               System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
              }

              // First index of group i, clamped to the list like the end index.
              int index = i * axisValuesOffset;
              isAllChars = Double.TryParse(MajorValues[Math.Min(index, MajorValues.Count - 1)].ToString(), out value);
              FormattedText label1;
              if (isAllChars)
              {
                label1 = new FormattedText(value.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture), System.Globalization.CultureInfo.CurrentCulture,
                                              System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
              }
              else
              {
                label1 = new FormattedText(MajorValues[Math.Min(index, MajorValues.Count - 1)].ToString(), System.Globalization.CultureInfo.CurrentCulture,
                                              System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
              }

              // When the first and last texts differ, the label reads first-last, for example 2-4;
              // when they are equal, only one text is kept.
              if (label1.Text != label.Text)
              {
                label = new FormattedText(label1.Text + "-" + label.Text, System.Globalization.CultureInfo.CurrentCulture,
                                              System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
              }
              else
              {
                label = new FormattedText(label.Text, System.Globalization.CultureInfo.CurrentCulture,
                                              System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
              }
              
              // Grouped range labels are drawn vertically, overriding LabelsOrientation for this
              // slot and all later ones. CalculateMinimumNeededSize forces the same angle when
              // grouping is on.
              rotAngle = 270;
            }
            else
            {
              // Ungrouped slots label the value at index i directly, using the same numeric
              // formatting rule.
              isAllChars = Double.TryParse(MajorValues[i].ToString(), out double value);
              if (isAllChars)
              {
                label = new FormattedText(value.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture), System.Globalization.CultureInfo.CurrentCulture,
                                              System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
              }
              else
              {
                label = new FormattedText(MajorValues[i].ToString(), System.Globalization.CultureInfo.CurrentCulture,
                                              System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
              }
            }

            // Measured before MaxTextWidth and trimming are applied below, so these are the
            // untrimmed text extents that the corner math uses.
            double sinusLabelWidth = label.WidthIncludingTrailingWhitespace;
            double sinusLabelHeight = label.Height;

            // tickLinex1 still holds the slot centre from the minor-tick step, so labels are
            // anchored at slot centres.
            axisLabelLocation.X = tickLinex1;
            if (LinePosition == AxisLinePosition.Bottom)
            {
              // Labels start 2 px past whatever protrudes outward: the tick end for outside or
              // cross ticks, otherwise the axis line. When both tick kinds are shown, the major
              // tick type is checked first.
              if (!AxisShowMajorTicks && !AxisShowMinorTicks)
                axisLabelLocation.Y = StartPoint.Y + 2;
              else if (AxisShowMajorTicks && !AxisShowMinorTicks)
              {
                if (MajorTickMarkType == TickDrawType.tdCross || MajorTickMarkType == TickDrawType.tdOutside)
                  axisLabelLocation.Y = majorTick.EndPoint.Y + 2;
                else
                  axisLabelLocation.Y = StartPoint.Y + 2;
              }
              else if (!AxisShowMajorTicks && AxisShowMinorTicks)
              {
                if (MinorTickMarkType == TickDrawType.tdCross || MinorTickMarkType == TickDrawType.tdOutside)
                  axisLabelLocation.Y = minorTick.EndPoint.Y + 2;
                else
                  axisLabelLocation.Y = StartPoint.Y + 2;
              }
              else if (MajorTickMarkType == TickDrawType.tdCross || MajorTickMarkType == TickDrawType.tdOutside)
                axisLabelLocation.Y = majorTick.EndPoint.Y + 2;
              else if (MinorTickMarkType == TickDrawType.tdCross || MinorTickMarkType == TickDrawType.tdOutside)
                axisLabelLocation.Y = minorTick.EndPoint.Y + 2;
              else
                axisLabelLocation.Y = StartPoint.Y + 2;

              // Each angle branch moves axisLabelLocation, the rotation origin, so that the
              // rotated text hangs from its anchor. It also sets pointy3 to the lowest y of the
              // rotated box.
              if (this.ShowAxisLabels)
              {
                #region rotated labels
                double pointy3 = 0;
                if (rotAngle >= 0 && rotAngle < 90)
                {
                  // Horizontal text is centred on the anchor by shifting it left by half its
                  // width; its bottom is the anchor y plus the text height.
                  if (rotAngle == 0)
                  {
                    axisLabelLocation.X -= sinusLabelWidth / 2;
                    point4.X = axisLabelLocation.X + sinusLabelWidth;
                    point4.Y = axisLabelLocation.Y + sinusLabelHeight;
                    point1.X = point4.X;
                    point1.Y = axisLabelLocation.Y;
                    point3.X = axisLabelLocation.X;
                    point3.Y = point4.Y;
                    pointy3 = point4.Y;
                  }
                  else
                  {
                    // For 0 < angle < 90 the origin stays at the anchor. point4, the far corner,
                    // is the origin plus the width and height vectors rotated by the angle, and it
                    // is the lowest point. Example: angle 30, width 60 and height 14 put it 30 +
                    // 12.1 = 42.1 px below the anchor.
                    point4.X = axisLabelLocation.X + (Math.Cos(Math.PI / 180 * rotAngle) * sinusLabelWidth - Math.Sin(Math.PI / 180 * rotAngle) * sinusLabelHeight);
                    point4.Y = axisLabelLocation.Y + (Math.Sin(Math.PI / 180 * rotAngle) * sinusLabelWidth + Math.Cos(Math.PI / 180 * rotAngle) * sinusLabelHeight);
                    pointy3 = point4.Y;

                    point1.X = axisLabelLocation.X + Math.Cos(Math.PI / 180 * rotAngle) * sinusLabelWidth;
                    point1.Y = axisLabelLocation.Y + Math.Sin(Math.PI / 180 * rotAngle) * sinusLabelWidth;
                    point3.X = point4.X - Math.Cos(Math.PI / 180 * rotAngle) * sinusLabelWidth;
                    point3.Y = point4.Y - Math.Sin(Math.PI / 180 * rotAngle) * sinusLabelWidth;
                  }
                }
                else if (rotAngle >= 90 && rotAngle < 180)
                {
                  // At 90 the text runs straight down from the anchor. Shifting right by half the
                  // height centres the rotated line, and its bottom lies one width below the
                  // anchor.
                  if (rotAngle == 90)
                  {
                    axisLabelLocation.X += sinusLabelHeight / 2;
                    point4.X = axisLabelLocation.X - sinusLabelHeight;
                    point4.Y = axisLabelLocation.Y + sinusLabelWidth;
                    point1.X = point4.X;
                    point1.Y = axisLabelLocation.Y;
                    point3.X = axisLabelLocation.X;
                    point3.Y = point4.Y;
                    pointy3 = point4.Y;
                  }
                  else
                  {
                    // For 90 < angle < 180 the origin moves right by h*sin(180 - angle) and down
                    // by h*cos(180 - angle), and point1.Y, the end of the baseline, is taken as
                    // the lowest edge. Example: at angle 120 with height 14 it moves 12.1 right
                    // and 7 down.
                    double aux1 = Math.Sin(Math.PI / 180 * (90 - (rotAngle - 90))) * sinusLabelHeight;
                    double aux2 = Math.Cos(Math.PI / 180 * (90 - (rotAngle - 90))) * sinusLabelHeight;
                    axisLabelLocation.X += aux1;
                    axisLabelLocation.Y += aux2;
                    point4.X = axisLabelLocation.X - (Math.Sin(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth + Math.Cos(Math.PI / 180 * (rotAngle - 90)) * sinusLabelHeight);
                    point4.Y = axisLabelLocation.Y + (Math.Cos(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth - Math.Sin(Math.PI / 180 * (rotAngle - 90)) * sinusLabelHeight);
                    point1.X = axisLabelLocation.X - Math.Cos(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth;
                    point1.Y = axisLabelLocation.Y + Math.Sin(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth;
                    point3.X = point4.X + Math.Cos(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth;
                    point3.Y = point4.Y - Math.Sin(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth;
                    pointy3 = point1.Y;
                  }
                }
                else if (rotAngle >= 180 && rotAngle < 270)
                {
                  // Upside-down text: shifting right by half the width and down by the height
                  // places the flipped box between the anchor y and the anchor y plus the height,
                  // centred on the anchor.
                  if (rotAngle == 180)
                  {
                    axisLabelLocation.X += sinusLabelWidth / 2;
                    axisLabelLocation.Y += sinusLabelHeight;

                    pointy3 = axisLabelLocation.Y;
                    point4.X = axisLabelLocation.X - sinusLabelWidth;
                    point4.Y = axisLabelLocation.Y - sinusLabelHeight;
                    point1.X = point4.X;
                    point1.Y = axisLabelLocation.Y;
                    point3.X = axisLabelLocation.X;
                    point3.Y = point4.Y;
                  }
                  else
                  {
                    // For 180 < angle < 270, with phi = angle - 180, the origin moves right by
                    // w*cos(phi) - h*sin(phi) and down by (w + h)*sin(phi), and that new origin y
                    // is the lowest edge. For phi 30, w 60 and h 14 that is 44.96 right and 37
                    // down.
                    double aux1 = Math.Sin(Math.PI / 180 * (rotAngle - 180)) * (sinusLabelHeight + sinusLabelWidth);
                    double aux2 = Math.Cos(Math.PI / 180 * (rotAngle - 180)) * sinusLabelWidth - Math.Sin(Math.PI / 180 * (rotAngle - 180)) * sinusLabelHeight;
                    axisLabelLocation.X += aux2;
                    axisLabelLocation.Y += aux1;
                    pointy3 = axisLabelLocation.Y;
                    point4.X = axisLabelLocation.X - aux2;
                    point4.Y = axisLabelLocation.Y - aux1;
                    point1.X = axisLabelLocation.X - Math.Cos(Math.PI / 180 * (rotAngle - 180)) * sinusLabelWidth;
                    point1.Y = axisLabelLocation.Y - Math.Sin(Math.PI / 180 * (rotAngle - 180)) * sinusLabelWidth;
                    point3.X = point4.X + Math.Cos(Math.PI / 180 * (rotAngle - 180)) * sinusLabelWidth;
                    point3.Y = point4.Y + Math.Sin(Math.PI / 180 * (rotAngle - 180)) * sinusLabelWidth;
                  }
                }
                else if (rotAngle >= 270 && rotAngle < 360)
                {
                  // At 270 the text runs straight up. The origin moves down by the width so the
                  // text ends at the anchor, and left by half the height to centre it.
                  if (rotAngle == 270)
                  {
                    axisLabelLocation.X -= sinusLabelHeight / 2;
                    axisLabelLocation.Y += sinusLabelWidth;
                    pointy3 = axisLabelLocation.Y;
                    point4.X = axisLabelLocation.X + sinusLabelHeight;
                    point4.Y = axisLabelLocation.Y - sinusLabelWidth;
                    point1.X = point4.X;
                    point1.Y = axisLabelLocation.Y;
                    point3.X = axisLabelLocation.X;
                    point3.Y = point4.Y;
                  }
                  else
                  {
                    // For 270 < angle < 360, with phi = 360 - angle, the origin moves left by
                    // w*cos(phi) and down by w*sin(phi), so the end of the baseline meets the
                    // anchor; point3.Y is the lowest edge. For 315 and width 60, both shifts are
                    // 42.4.
                    double aux1 = Math.Sin(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth;
                    double aux2 = Math.Cos(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth;
                    axisLabelLocation.X -= aux2;
                    axisLabelLocation.Y += aux1;
                    point4.X = axisLabelLocation.X + (Math.Cos(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth + Math.Sin(Math.PI / 180 * (360 - rotAngle)) * sinusLabelHeight);
                    point4.Y = axisLabelLocation.Y - (Math.Sin(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth - Math.Cos(Math.PI / 180 * (360 - rotAngle)) * sinusLabelHeight);
                    point1.X = axisLabelLocation.X + Math.Cos(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth;
                    point1.Y = axisLabelLocation.Y - Math.Sin(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth;
                    point3.X = point4.X - Math.Cos(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth;
                    point3.Y = point4.Y + Math.Sin(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth;
                    pointy3 = point3.Y;
                  }
                }
                #endregion

                #region caption
                // The caption height is reserved at the bottom of BoundingRect, so label origins
                // and lowest edges are kept above the caption's strip.
                double axisCaptionHeight = 0;
                if (AxisCaption)
                {
                  FormattedText caption = new FormattedText(AxisCaptionText, System.Globalization.CultureInfo.CurrentCulture,
                                              System.Windows.FlowDirection.LeftToRight, this.AxisCaptionTypefaceFont.Typeface, this.AxisCaptionTypefaceFont.FontSize, this.AxisCaptionTypefaceFont.Color);
                  axisCaptionHeight = caption.Height;
                }
                // Example: BoundingRect.Bottom at 300 and a 16 px caption cap both the label
                // origin and the lowest edge at 284.
                axisLabelLocation.Y = Math.Min(axisLabelLocation.Y, BoundingRect.Bottom - axisCaptionHeight);
                pointy3 = Math.Min(pointy3, BoundingRect.Bottom - axisCaptionHeight);
                // maxDimensionY keeps the largest lowest edge over all labels; the caption is
                // later placed 1 px below it.
                maxDimensionY = Math.Max(maxDimensionY, pointy3);
                #endregion

                // The label is rotated clockwise by rotAngle about its own origin. The matching
                // Pop after the block restores the context, so the two calls must stay paired.
                dc.PushTransform(new RotateTransform(rotAngle, axisLabelLocation.X, axisLabelLocation.Y));
                {
                  // Labels that are not vertical are limited to one line of the per-slot width and
                  // end in an ellipsis when longer; for example, a 400 px rect with 10 slots
                  // allows 40 px.
                  label.MaxTextWidth = BoundingRect.Width / count;
                  label.MaxLineCount = 1;
                  label.Trimming = TextTrimming.CharacterEllipsis;

                  // Vertical labels use the rect height instead, minus the caption height when
                  // that leaves room.
                  if (rotAngle == 90 || rotAngle == 270)
                  {
                    label.MaxTextWidth = BoundingRect.Height;

                    if (AxisCaption)
                    {
                      FormattedText caption1 = new FormattedText(AxisCaptionText, System.Globalization.CultureInfo.CurrentCulture,
                                              System.Windows.FlowDirection.LeftToRight, this.AxisCaptionTypefaceFont.Typeface, this.AxisCaptionTypefaceFont.FontSize, this.AxisCaptionTypefaceFont.Color);

                      if (label.MaxTextWidth >= caption1.Height)
                        label.MaxTextWidth -= caption1.Height;
                    }

                    // The label is drawn only if its origin x is inside the rect and its
                    // horizontal reach (its height for vertical text, its width otherwise) ends
                    // before the right edge.
                    if (axisLabelLocation.X >= this.BoundingRect.Left)
                      if (axisLabelLocation.X + label.Height < this.BoundingRect.Right)
                        dc.DrawText(label, axisLabelLocation);
                  }
                  else
                    if (axisLabelLocation.X >= this.BoundingRect.Left)
                    if (axisLabelLocation.X + label.Width < this.BoundingRect.Right)
                      dc.DrawText(label, axisLabelLocation);

                }
                dc.Pop();
              }
              else
                maxDimensionY = axisLabelLocation.Y;
            }
            else if (LinePosition == AxisLinePosition.Top)
            {
              // A top axis mirrors the bottom rules: labels end 2 px above whatever protrudes
              // upward. For outside and cross ticks this uses the tick start point, which is the
              // upper end.
              if (!AxisShowMajorTicks && !AxisShowMinorTicks)
                axisLabelLocation.Y = StartPoint.Y - 2;
              else if (AxisShowMajorTicks && !AxisShowMinorTicks)
              {
                if (MajorTickMarkType == TickDrawType.tdCross || MajorTickMarkType == TickDrawType.tdOutside)
                  axisLabelLocation.Y = majorTick.StartPoint.Y - 2;
                else
                  axisLabelLocation.Y = StartPoint.Y - 2;
              }
              else if (!AxisShowMajorTicks && AxisShowMinorTicks)
              {
                if (MinorTickMarkType == TickDrawType.tdCross || MinorTickMarkType == TickDrawType.tdOutside)
                  axisLabelLocation.Y = minorTick.StartPoint.Y - 2;
                else
                  axisLabelLocation.Y = StartPoint.Y - 2;
              }
              else if (MajorTickMarkType == TickDrawType.tdCross || MajorTickMarkType == TickDrawType.tdOutside)
                axisLabelLocation.Y = majorTick.StartPoint.Y - 2;
              else if (MinorTickMarkType == TickDrawType.tdCross || MinorTickMarkType == TickDrawType.tdOutside)
                axisLabelLocation.Y = minorTick.StartPoint.Y - 2;
              else
                axisLabelLocation.Y = StartPoint.Y - 2;

              // For a top axis the branches shift the origin so the rotated box ends at the anchor
              // and grows upward, and pointy3 records the highest y of the box.
              if (ShowAxisLabels)
              {
                #region rotated axis labels
                double pointy3 = 0;
                if (rotAngle >= 0 && rotAngle < 90)
                {
                  // Horizontal text is centred and raised by its full height so that its bottom
                  // sits on the anchor.
                  if (rotAngle == 0)
                  {
                    axisLabelLocation.Y -= sinusLabelHeight;
                    axisLabelLocation.X -= sinusLabelWidth / 2;
                    pointy3 = axisLabelLocation.Y;
                    point4.X = axisLabelLocation.X + sinusLabelWidth;
                    point4.Y = axisLabelLocation.Y + sinusLabelHeight;
                    point1.X = point4.X;
                    point1.Y = axisLabelLocation.Y;
                    point3.X = axisLabelLocation.X;
                    point3.Y = point4.Y;
                  }
                  else
                  {
                    // For 0 < angle < 90 the origin moves back by the rotated width-plus-height
                    // vector, so the far corner lands on the anchor and the new origin is the top
                    // edge. Example: angle 30, width 60 and height 14 shift it 44.96 left and
                    // 42.12 up.
                    double aux = Math.Cos(Math.PI / 180 * rotAngle) * sinusLabelWidth - Math.Sin(Math.PI / 180 * rotAngle) * sinusLabelHeight;
                    double aux1 = Math.Sin(Math.PI / 180 * rotAngle) * sinusLabelWidth + Math.Cos(Math.PI / 180 * rotAngle) * sinusLabelHeight;
                    axisLabelLocation.X -= aux;
                    axisLabelLocation.Y -= aux1;
                    pointy3 = axisLabelLocation.Y;
                    point4.X = axisLabelLocation.X + (Math.Cos(Math.PI / 180 * rotAngle) * sinusLabelWidth - Math.Sin(Math.PI / 180 * rotAngle) * sinusLabelHeight);
                    point4.Y = axisLabelLocation.Y + Math.Sin(Math.PI / 180 * rotAngle) * sinusLabelWidth + Math.Cos(Math.PI / 180 * rotAngle) * sinusLabelHeight;
                    point1.X = axisLabelLocation.X + Math.Cos(Math.PI / 180 * rotAngle) * sinusLabelWidth;
                    point1.Y = axisLabelLocation.Y + Math.Sin(Math.PI / 180 * rotAngle) * sinusLabelWidth;
                    point3.X = point4.X - Math.Cos(Math.PI / 180 * rotAngle) * sinusLabelWidth;
                    point3.Y = point4.Y - Math.Sin(Math.PI / 180 * rotAngle) * sinusLabelWidth;
                  }
                }
                else if (rotAngle >= 90 && rotAngle < 180)
                {
                  // At 90 the text runs down. Raising the origin by the width makes the text end
                  // at the anchor, and the half-height shift centres it.
                  if (rotAngle == 90)
                  {
                    axisLabelLocation.X += sinusLabelHeight / 2;
                    axisLabelLocation.Y -= sinusLabelWidth;
                    pointy3 = axisLabelLocation.Y;
                    point4.X = axisLabelLocation.X - sinusLabelHeight;
                    point4.Y = axisLabelLocation.Y + sinusLabelWidth;
                    point1.X = point4.X;
                    point1.Y = axisLabelLocation.Y;
                    point3.X = axisLabelLocation.X;
                    point3.Y = point4.Y;
                  }
                  else
                  {
                    // For 90 < angle < 180, with phi = angle - 90, the origin moves right by
                    // w*sin(phi) and up by w*cos(phi); point3.Y is the highest edge.
                    double aux1 = Math.Sin(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth;
                    double aux2 = Math.Cos(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth;
                    axisLabelLocation.X += aux1;
                    axisLabelLocation.Y -= aux2;
                    point4.X = axisLabelLocation.X - (Math.Sin(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth + Math.Cos(Math.PI / 180 * (rotAngle - 90)) * sinusLabelHeight);
                    point4.Y = axisLabelLocation.Y + (Math.Cos(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth - Math.Sin(Math.PI / 180 * (rotAngle - 90)) * sinusLabelHeight);
                    point1.X = axisLabelLocation.X - Math.Cos(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth;
                    point1.Y = axisLabelLocation.Y + Math.Sin(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth;
                    point3.X = point4.X + Math.Cos(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth;
                    point3.Y = point4.Y - Math.Sin(Math.PI / 180 * (rotAngle - 90)) * sinusLabelWidth;
                    pointy3 = point3.Y;
                  }
                }
                else if (rotAngle >= 180 && rotAngle < 270)
                {
                  // At 180 the flipped text already extends upward from the anchor, so only the
                  // half-width shift is needed; its top is one height above the anchor.
                  if (rotAngle == 180)
                  {
                    axisLabelLocation.X += sinusLabelWidth / 2;
                    point4.X = axisLabelLocation.X - sinusLabelWidth;
                    point4.Y = axisLabelLocation.Y - sinusLabelHeight;
                    point1.X = point4.X;
                    point1.Y = axisLabelLocation.Y;
                    point3.X = axisLabelLocation.X;
                    point3.Y = point4.Y;
                    pointy3 = point4.Y;
                  }
                  else
                  {
                    // For 180 < angle < 270 the rotated text already extends up and to the left of
                    // the anchor, so the origin stays put, and point4, the far corner, is the top.
                    point4.X = axisLabelLocation.X - (Math.Cos(Math.PI / 180 * (rotAngle - 180)) * sinusLabelWidth - Math.Sin(Math.PI / 180 * (rotAngle - 180)) * sinusLabelHeight);
                    point4.Y = axisLabelLocation.Y - (Math.Sin(Math.PI / 180 * (rotAngle - 180)) * sinusLabelWidth + Math.Cos(Math.PI / 180 * (rotAngle - 180)) * sinusLabelHeight);
                    pointy3 = point4.Y;
                    point1.X = axisLabelLocation.X - Math.Cos(Math.PI / 180 * (rotAngle - 180)) * sinusLabelWidth;
                    point1.Y = axisLabelLocation.Y - Math.Sin(Math.PI / 180 * (rotAngle - 180)) * sinusLabelWidth;
                    point3.X = point4.X + Math.Cos(Math.PI / 180 * (rotAngle - 180)) * sinusLabelWidth;
                    point3.Y = point4.Y + Math.Sin(Math.PI / 180 * (rotAngle - 180)) * sinusLabelWidth;
                  }
                }
                else if (rotAngle >= 270 && rotAngle < 360)
                {
                  // At 270 the text runs upward from the anchor by its width, after centring by
                  // half the height.
                  if (rotAngle == 270)
                  {
                    axisLabelLocation.X -= sinusLabelHeight / 2;
                    point4.X = axisLabelLocation.X + sinusLabelHeight;
                    point4.Y = axisLabelLocation.Y - sinusLabelWidth;
                    point1.X = point4.X;
                    point1.Y = axisLabelLocation.Y;
                    point3.X = axisLabelLocation.X;
                    point3.Y = point4.Y;
                    pointy3 = point4.Y;
                  }
                  else
                  {
                    // For 270 < angle < 360, with phi = 360 - angle, the origin moves left by
                    // h*sin(phi) and up by h*cos(phi); point1.Y is the highest edge.
                    double aux1 = Math.Sin(Math.PI / 180 * (360 - rotAngle)) * sinusLabelHeight;
                    double aux2 = Math.Cos(Math.PI / 180 * (360 - rotAngle)) * sinusLabelHeight;
                    axisLabelLocation.X -= aux1;
                    axisLabelLocation.Y -= aux2;
                    point4.X = axisLabelLocation.X + (Math.Sin(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth + Math.Cos(Math.PI / 180 * (360 - rotAngle)) * sinusLabelHeight);
                    point4.Y = axisLabelLocation.Y - (Math.Cos(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth - Math.Sin(Math.PI / 180 * (360 - rotAngle)) * sinusLabelHeight);
                    point1.X = axisLabelLocation.X + Math.Cos(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth;
                    point1.Y = axisLabelLocation.Y - Math.Sin(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth;
                    point3.X = point4.X - Math.Cos(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth;
                    point3.Y = point4.Y + Math.Sin(Math.PI / 180 * (360 - rotAngle)) * sinusLabelWidth;
                    pointy3 = point1.Y;
                  }
                }
                #endregion

                #region caption y layout
                double axisCaptionHeight = 0;
                if (AxisCaption)
                {
                  FormattedText caption = new FormattedText(AxisCaptionText, System.Globalization.CultureInfo.CurrentCulture,
                                              System.Windows.FlowDirection.LeftToRight, this.AxisCaptionTypefaceFont.Typeface, this.AxisCaptionTypefaceFont.FontSize, this.AxisCaptionTypefaceFont.Color);
                  axisCaptionHeight = caption.Height;
                }
                // Mirror of the bottom clamp: origins and top edges stay below BoundingRect.Top
                // plus the caption height.
                axisLabelLocation.Y = Math.Max(axisLabelLocation.Y, BoundingRect.Top + axisCaptionHeight);
                pointy3 = Math.Max(pointy3, BoundingRect.Top + axisCaptionHeight);

                // The first slot of each pass seeds minDimensionY, and later slots keep the
                // smallest top edge.
                if (i == 0)
                  minDimensionY = pointy3;
                else
                  minDimensionY = Math.Min(minDimensionY, pointy3);
                #endregion

                // Same rotation, trimming and bounds rules as for a bottom axis.
                dc.PushTransform(new RotateTransform(rotAngle, axisLabelLocation.X, axisLabelLocation.Y));
                {
                  label.MaxTextWidth = BoundingRect.Width / count;
                  label.MaxLineCount = 1;
                  label.Trimming = TextTrimming.CharacterEllipsis;

                  if (rotAngle == 90 || rotAngle == 270)
                  {
                    label.MaxTextWidth = BoundingRect.Height;

                    if (AxisCaption)
                    {
                      FormattedText caption1 = new FormattedText(AxisCaptionText, System.Globalization.CultureInfo.CurrentCulture,
                                              System.Windows.FlowDirection.LeftToRight, this.AxisCaptionTypefaceFont.Typeface, this.AxisCaptionTypefaceFont.FontSize, this.AxisCaptionTypefaceFont.Color);
                      if (label.MaxTextWidth >= caption1.Height)
                        label.MaxTextWidth -= caption1.Height;
                    }

                    if (axisLabelLocation.X >= this.BoundingRect.Left)
                      if (axisLabelLocation.X + label.Height < this.BoundingRect.Right)
                        dc.DrawText(label, axisLabelLocation);
                  }
                  else
                    if (axisLabelLocation.X >= this.BoundingRect.Left)
                    if (axisLabelLocation.X + label.Width < this.BoundingRect.Right)
                      dc.DrawText(label, axisLabelLocation);
                }
                dc.Pop();
              }
              else
                minDimensionY = axisLabelLocation.Y;
            }
          }

          #endregion
        }

        // The next category pass starts one slot after the last major tick, so passes follow each
        // other without a gap. For example, 3 slots of 50 px starting at x 0 put the last tick at
        // 100, and the next pass begins at 150.
        x = majorTickX + delta;
      }

      // When zoomed out, one more major grid line is drawn one slot past the last major tick,
      // closing the final slot, if it still lies on the axis.
      if (this.AxisShowMajorGrid && ZoomX < 1)
      {
        majorTickX += delta;
        if (majorTickX >= StartPoint.X)
        {
          if (majorTickX <= EndPoint.X)
          {
            if (LinePosition == AxisLinePosition.Bottom)
            {
              dc.DrawLine(majorGridPen, new Point(majorTickX, StartPoint.Y), new Point(majorTickX, StartPoint.Y - GridLength));
            }
            else
            {
              dc.DrawLine(majorGridPen, new Point(majorTickX, StartPoint.Y), new Point(majorTickX, StartPoint.Y + GridLength));
            }
          }
        }
      }

      //set Y for the axis Caption
      #region axis caption
      if (AxisCaption)
      {
        // The unit is appended to the caption in brackets, for example Time [s], when a unit
        // format is set and AxisAutoFixUnitFormat is on.
        string toSet = AxisCaptionText;
        if (!string.IsNullOrEmpty(AxisUnitFormat) && this.AxisAutoFixUnitFormat)
        {
          toSet += " [" + AxisUnitFormat + "]";
        }
        FormattedText caption = new FormattedText(toSet, System.Globalization.CultureInfo.CurrentCulture,
                                          System.Windows.FlowDirection.LeftToRight, this.AxisCaptionTypefaceFont.Typeface, this.AxisCaptionTypefaceFont.FontSize, this.AxisCaptionTypefaceFont.Color);


        // Centred over the axis but never left of its start: a 400 px axis starting at x 50 with a
        // 100 px caption puts the caption at 200.
        double captionTextPointX = StartPoint.X + (EndPoint.X - StartPoint.X) / 2 - (caption.WidthIncludingTrailingWhitespace / 2);
        captionTextPointX = Math.Max(captionTextPointX, StartPoint.X);

        // Left and Right override the centring. With Right, the caption can start left of
        // StartPoint.X when it is wider than the axis.
        if (Alignment.Equals(HorizontalAlignment.Left))
        {
          captionTextPointX = StartPoint.X;
        }
        else if (Alignment.Equals(HorizontalAlignment.Right))
        {
          captionTextPointX = EndPoint.X - caption.WidthIncludingTrailingWhitespace;
        }

        double captionTextY = 0;
        // Bottom axes put the caption 1 px below the lowest label edge; top axes put its bottom 1
        // px above the highest label edge.
        if (LinePosition == AxisLinePosition.Bottom)
        {
          captionTextY = maxDimensionY + 1;
        }
        else
        {
          captionTextY = minDimensionY - (caption.Height + 1);
        }

        // The caption is drawn only when BoundingRect has a real width, trimmed to one line of
        // that width.
        if (!double.IsNaN(BoundingRect.Width))
        {
          caption.MaxTextWidth = BoundingRect.Width;
          caption.MaxLineCount = 1;
          caption.Trimming = TextTrimming.CharacterEllipsis;

          dc.DrawText(caption, new Point(captionTextPointX, captionTextY));
        }
      }
      #endregion
    }

    /// <summary>
    /// Calculates the minimum needed space in order to show chart axis
    /// </summary>
    /// <returns></returns>
    public override double CalculateMinimumNeededSize()
    {
      // Returns a fixed 5 px when there are no values or the axis is hidden, before any measuring.
      if (this.MajorValues == null || !this.DrawAxis)
        return 5;

      // The angle is normalised the same way as in Draw and, for grouped values, forced to 270, so
      // the estimate uses the orientation Draw will draw with.
      double rotAngle = LabelsOrientation;
      if (rotAngle < 0)
        rotAngle = 360 - Math.Abs(rotAngle);

      if (axisValuesOffset > 1)
      {
        rotAngle = 270;
      }

      // Fills MaxLabelWidth and MaxLabelHeight, which the angle formulas below read.
      CalculateMaxLabelWidthAndHeight();

      // First comes the gap between the axis line and the labels, using the same rules as Draw: 2
      // px, plus the tick size when the deciding tick type is outside or cross.
      double minimumNeededSize = 0;
      if (!AxisShowMajorTicks && !AxisShowMinorTicks)
        minimumNeededSize += 2;
      else if (AxisShowMajorTicks && !AxisShowMinorTicks)
      {
        if (MajorTickMarkType == TickDrawType.tdCross || MajorTickMarkType == TickDrawType.tdOutside)
          minimumNeededSize += MajorTicksSize + 2;
        else
          minimumNeededSize += 2;
      }
      else if (!AxisShowMajorTicks && AxisShowMinorTicks)
      {
        if (MinorTickMarkType == TickDrawType.tdCross || MinorTickMarkType == TickDrawType.tdOutside)
          minimumNeededSize += MinorTicksSize + 2;
        else
          minimumNeededSize += 2;
      }
      else if (MajorTickMarkType == TickDrawType.tdCross || MajorTickMarkType == TickDrawType.tdOutside)
        minimumNeededSize += MajorTicksSize + 2;
      else if (MinorTickMarkType == TickDrawType.tdCross || MinorTickMarkType == TickDrawType.tdOutside)
        minimumNeededSize += MinorTicksSize + 2;
      else
        minimumNeededSize += 2;

      // Then comes the label extent perpendicular to the axis. Both line positions use the same
      // formulas: the height at 0 or 180, the width at 90 or 270, and otherwise |sin(angle)| times
      // the width plus the height.
      if (LinePosition == AxisLinePosition.Bottom)
      {
        if (ShowAxisLabels)
        {
          #region rotated labels
          if (rotAngle >= 0 && rotAngle < 90)
          {
            if (rotAngle == 0)
            {
              minimumNeededSize += this.MaxLabelHeight;
            }
            else
            {
              // Example: at angle 45, with the widest label 60 and the tallest 14, this adds 0.707
              // * 74, about 52.3 px.
              minimumNeededSize += Math.Sin(Math.PI / 180 * rotAngle) * MaxLabelWidth + Math.Sin(Math.PI / 180 * rotAngle) * MaxLabelHeight;
            }
          }
          else if (rotAngle >= 90 && rotAngle < 180)
          {
            if (rotAngle == 90)
              minimumNeededSize += MaxLabelWidth;
            else
              minimumNeededSize += Math.Cos(Math.PI / 180 * (rotAngle - 90)) * (MaxLabelWidth + MaxLabelHeight);
          }
          else if (rotAngle >= 180 && rotAngle < 270)
            if (rotAngle == 180)
            {
              minimumNeededSize += MaxLabelHeight;
            }
            else
            {
              minimumNeededSize += Math.Sin(Math.PI / 180 * (rotAngle - 180)) * MaxLabelWidth + Math.Sin(Math.PI / 180 * (rotAngle - 180)) * MaxLabelHeight;
            }
          else if (rotAngle >= 270 && rotAngle < 360)
            if (rotAngle == 270)
              minimumNeededSize += MaxLabelWidth;
            else
              minimumNeededSize += Math.Cos(Math.PI / 180 * (rotAngle - 270)) * (MaxLabelWidth + MaxLabelHeight);
          #endregion
        }
      }
      else if (this.LinePosition == AxisLinePosition.Top)
      {
        if (ShowAxisLabels)
        {
          #region rotated axis labels
          if (rotAngle >= 0 && rotAngle < 90)
          {
            if (rotAngle == 0)
              minimumNeededSize += MaxLabelHeight;
            else
              minimumNeededSize += Math.Sin(Math.PI / 180 * rotAngle) * MaxLabelWidth + Math.Sin(Math.PI / 180 * rotAngle) * MaxLabelHeight;
          }
          else if (rotAngle >= 90 && rotAngle < 180)
          {
            if (rotAngle == 90)
              minimumNeededSize += MaxLabelWidth;
            else
              minimumNeededSize += Math.Cos(Math.PI / 180 * (rotAngle - 90)) * (MaxLabelWidth + MaxLabelHeight);
          }
          else if (rotAngle >= 180 && rotAngle < 270)
            if (rotAngle == 180)
              minimumNeededSize += MaxLabelHeight;
            else
              minimumNeededSize += Math.Sin(Math.PI / 180 * (rotAngle - 180)) * MaxLabelWidth + Math.Sin(Math.PI / 180 * (rotAngle - 180)) * MaxLabelHeight;
          else if (rotAngle >= 270 && rotAngle < 360)
            if (rotAngle == 270)
              minimumNeededSize += MaxLabelWidth;
            else
              minimumNeededSize += Math.Cos(Math.PI / 180 * (rotAngle - 270)) * (MaxLabelWidth + MaxLabelHeight);
          #endregion
        }
      }

      //mai adaugam 2 pentru ca labelul nu o tine chiar asa in oraya, el mai ocupa si cativa pixeli in minus. nu conteaza caracterul
      minimumNeededSize += 2;

      // The caption height is added on top of the labels, matching the strip Draw reserves below
      // them.
      if (AxisCaption)
      {
        FormattedText caption = new FormattedText(AxisCaptionText, System.Globalization.CultureInfo.CurrentCulture,
                                          System.Windows.FlowDirection.LeftToRight, this.AxisCaptionTypefaceFont.Typeface, this.AxisCaptionTypefaceFont.FontSize, this.AxisCaptionTypefaceFont.Color);

        minimumNeededSize += caption.Height;
      }

      // Example: outside major ticks of 5 px, horizontal labels 14 px tall and no caption give 5 +
      // 2 + 14 + 2 = 23 px.
      return minimumNeededSize;
    }
    #endregion

    #region protected methods

    /// <summary>
    /// CopyCore
    /// </summary>
    /// <param name="axis"></param>
    protected override void CopyCore(ref ChartAxis axis)
    {
      // The copy is created with the same ChartType, the base class fills in the inherited state,
      // and then the four fields of this class are copied straight across.
      axis = new AbscissaAxis(this.ChartType);
      base.CopyCore(ref axis);

      AbscissaAxis a = axis as AbscissaAxis;
      a.alignment = alignment;
      a.axisCategoriesCount = axisCategoriesCount;
      a.axisType = axisType;
      a.axisValuesOffset = axisValuesOffset;     
    }

    /// <summary>
    /// SaveToXmlCore
    /// </summary>
    /// <param name="st"></param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      // Writes the base state first, then the four fields; the offset is stored under the element
      // name AxisValueOffset.
      base.SaveToXmlCore(st);
      st.SetElementValue("Alignment", alignment);
      st.SetElementValue("AxisCategoriesCount", axisCategoriesCount);
      st.SetElementValue("AxisType", axisType);
      st.SetElementValue("AxisValueOffset", axisValuesOffset);
    }

    /// <summary>
    /// LoadFromXmlCore
    /// </summary>
    /// <param name="st"></param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);
    }

    /// <summary>
    /// GetPixelValueCore
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    protected override double GetPixelValueCore(double value)
    {
      // Returns the pixel offset, measured from the axis start, of the centre of slot number
      // value, or NaN when there are no values.
      double pixCoord = double.NaN;
      if (MajorValues == null || MajorValues.Count <= 0)
        return pixCoord;

      // Same slot count derivation as in Draw.
      int count = MajorValues.Count;
      if (axisValuesOffset > 1)
      {
        int aux = 1;
        int val = 0;
        while (aux < MajorValues.Count)
        {
          aux += axisValuesOffset;
          val++;
        }

        count = Math.Max(val, 1);
      }
      
      if (count <= 0)
        return pixCoord;

      // Same slot width and zoom overhang as in Draw, so the returned offsets line up with the
      // slot centres Draw uses.
      double deltaPixelZoom = 0.5 * (EndPoint.X - StartPoint.X) * (ZoomX - 1);
      double delta = ZoomX * (EndPoint.X - StartPoint.X) / (count * axisCategoriesCount);
      double xx = value * delta - deltaPixelZoom;
      // Example: a 400 px axis with 10 slots, 1 category and ZoomX 1 gives a delta of 40, so value
      // 3 maps to 120 + 20 = 140.
      pixCoord = xx + delta / 2;

      // Only at ZoomX exactly 1 do offsets past the axis width become NaN and negative ones get
      // pinned to 0; for example, value 10 gives 420, which is past 400, so the result is NaN.
      // Zoomed offsets are returned as computed.
      if (pixCoord > EndPoint.X - StartPoint.X && ZoomX == 1)
        pixCoord = double.NaN;
      if (pixCoord < 0 && ZoomX == 1)
        pixCoord = 0;
      return pixCoord;
    }

    /// <summary>
    /// GetValueFromPixelCoordinateCore
    /// </summary>
    /// <param name="pixelCoord"></param>
    /// <returns></returns>
    protected override double GetValueFromPixelCoordinateCore(double pixelCoord)
    {
      // Inverse mapping: returns, as a double, the index of the slot that contains the pixel
      // offset, and -1 for an empty list.
      int value = -1;
      if (MajorValues.Count <= 0)
        return value;

      int count = MajorValues.Count;
      if (axisValuesOffset > 1)
      {
        int aux = 1;
        int val = 0;
        while (aux < MajorValues.Count)
        {
          aux += axisValuesOffset;
          val++;
        }

        count = Math.Max(val, 1);
      }

      // The slot width here is the plain axis width divided by the slot count: 400 px over 10
      // slots is 40, so pixel 139 truncates to index 3.
      double w = (EndPoint.X - StartPoint.X) / count;
      value = (int)(pixelCoord / w);

      // Results are clamped to 0..Count - 1 of the value list. The int cast truncates toward zero,
      // so small negative offsets already give 0.
      if (value > MajorValues.Count - 1)
        value = MajorValues.Count - 1;
      if (value < 0)
        value = 0;

      return value;
    }

    /// <summary>
    /// BeginZoomRectangleCore
    /// </summary>
    protected override void BeginZoomRectangleCore()
    {
      // Sets the inherited IsZoomRectangleMode flag, which EndZoomRectangleCore clears again.
      IsZoomRectangleMode = true;
    }

    /// <summary>
    /// EndZoomRectangleCore
    /// </summary>
    protected override void EndZoomRectangleCore()
    {
      IsZoomRectangleMode = false;
    }

    /// <summary>
    /// SetZoomRectangleMinMaxCore 
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    protected override void SetZoomRectangleMinMaxCore(double min, double max)
    {
    }

    /// <summary>
    /// SetPropertyCore
    /// </summary>
    /// <param name="propertyName"></param>
    /// <param name="values"></param>
    protected override void SetPropertyCore(string propertyName, object[] values)
    {
      // Unknown property names are ignored. values[0] is cast directly, so it must be a
      // HorizontalAlignment or a bool respectively, or the cast throws.
      switch (propertyName)
      {
        case "AxisCaptionHorizontalAlignment":
          // Writes the field directly, and Alignment then returns the new value.
          this.alignment = (HorizontalAlignment)values[0];
          break;
        case "AxisAutoFixUnitFormat":
          this.AxisAutoFixUnitFormatProtected = (bool)values[0];
          break;
      }
    }

    /// <summary>
    /// GetPropertyMethod
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    protected override object GetPropertyCore(string propertyName)
    {
      // Only the alignment name is answered; any other name yields null.
      object result = null;
      switch (propertyName)
      {
        case "AxisCaptionHorizontalAlignment":
          result = this.Alignment;
          break;
      }
      return result;
    }

    /// <summary>
    /// UpdateTicksCore
    /// </summary>
    protected override void UpdateTicksCore()
    {
    }

    /// <summary>
    /// Builds a label text for each slot with the same formatting rules as Draw, and records the
    /// largest untrimmed width and height in MaxLabelWidth and MaxLabelHeight for
    /// CalculateMinimumNeededSize.
    /// </summary>
    private void CalculateMaxLabelWidthAndHeight()
    {
      // Both are reset first, so an empty list leaves them at 0.
      this.MaxLabelHeight = 0;
      this.MaxLabelWidth = 0;

      int count = this.MajorValues.Count;
      // Sizing counts groups the same way Draw does. Example: 10 values with offset 3 gives 3,
      // and 7 values gives 2.
      if (axisValuesOffset > 1)
      {
        double val = (double)(this.MajorValues.Count - 1) / axisValuesOffset;
        // Bounded to at least 1 and at most the number of values, so the lookup of MajorValues[i]
        // below stays in range.
        count = Math.Min(Math.Max((int)Math.Ceiling(val), 1), this.MajorValues.Count);

      }

      for (int i = 0; i < count; i++)
      {
        double value = 0;

        // Null values are skipped and contribute nothing to the maxima.
        if (MajorValues[i] != null)
        {
          FormattedText label;
          bool isAllChars = false;

          if (axisValuesOffset > 1)
          {
            // Here group i spans from index i * offset (one more than that for i > 0) up to (i +
            // 1) * offset, both clamped to the last value; with offset 3, slot 1 covers indexes
            // 4..6.
            int auxIndex = (i + 1) * axisValuesOffset;
            
            if (MajorValues[Math.Min(auxIndex, MajorValues.Count - 1)] == null)
            {
              continue;
            }
            
            isAllChars = Double.TryParse(MajorValues[Math.Min(auxIndex, MajorValues.Count - 1)].ToString(), out value);
            if (isAllChars)
            {
              label = new FormattedText(value.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture), System.Globalization.CultureInfo.CurrentCulture,
                                            System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
            }
            else
            {
              label = new FormattedText(MajorValues[Math.Min(auxIndex, MajorValues.Count - 1)].ToString(), System.Globalization.CultureInfo.CurrentCulture,
                                         System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
            }

            int index = i * axisValuesOffset;
            if (i > 0)
            {
              index++;
            }
            isAllChars = Double.TryParse(MajorValues[Math.Min(index, MajorValues.Count - 1)].ToString(), out value);
            FormattedText label1;
            if (isAllChars)
            {
              label1 = new FormattedText(value.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture), System.Globalization.CultureInfo.CurrentCulture,
                                            System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
            }
            else
            {
              label1 = new FormattedText(MajorValues[Math.Min(index, MajorValues.Count - 1)].ToString(), System.Globalization.CultureInfo.CurrentCulture,
                                            System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
            }

            if (label1.Text != label.Text)
            {
              label = new FormattedText(label1.Text + "-" + label.Text, System.Globalization.CultureInfo.CurrentCulture,
                                            System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
            }
            else
            {
              label = new FormattedText(label.Text, System.Globalization.CultureInfo.CurrentCulture,
                                            System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
            }
          }
          else
          {
            isAllChars = Double.TryParse(MajorValues[i].ToString(), out value);
            if (isAllChars)
            {
              label = new FormattedText(value.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture), System.Globalization.CultureInfo.CurrentCulture,
                                            System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
            }
            else
            {
              label = new FormattedText(MajorValues[i].ToString(), System.Globalization.CultureInfo.CurrentCulture,
                                            System.Windows.FlowDirection.LeftToRight, this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize, this.AxisLabelsTypefaceFont.Color);
            }
          }

          // Running maxima. The width includes trailing whitespace, matching the width Draw feeds
          // into its corner math.
          this.MaxLabelWidth = Math.Max(this.MaxLabelWidth, label.WidthIncludingTrailingWhitespace);
          this.MaxLabelHeight = Math.Max(this.MaxLabelHeight, label.Height);
        }
      }
    }

    #endregion
  }
}
