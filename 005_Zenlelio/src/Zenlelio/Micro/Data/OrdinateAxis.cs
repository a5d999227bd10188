/*
 * Draws and measures a vertical value axis on a WPF DrawingContext. UpdateTicksAndValues turns
 * MinValue, MaxValue and MajorTick into parallel lists: MajorValues holds the values and
 * majorTicks holds the tick segments. It also records the largest label size in MaxLabelWidth and
 * MaxLabelHeight. CalculateMinimumNeededSize reads those maxima to reserve width beside the plot.
 * Draw walks majorTicks by index next to MajorValues to render ticks, grids, rotated labels and
 * the caption, so a tick update must come before both. GetPixelValueCore and
 * GetValueFromPixelCoordinateCore map between values and pixels for linear and logarithmic scales
 * under ZoomY, and the zoom-rectangle methods save and restore the value range.
 */
namespace Zenlelio.Micro.Data
{
    using System;
  using System.Windows.Media;
  using System.Windows;
  using System.Globalization;
  using System.Collections.ObjectModel;
  using System.Collections.Generic;

  using Zenlelio.Micro.Graphics;
  using Zenlelio.Micro.Utilities;

    /// <summary>
  /// Implementation for the ordinate axis class.
  /// </summary>
    public class OrdinateAxis : ChartAxis
    {
        #region Data Members
          /// <summary>
            /// Determines the major unit between two successive major ticks.
          /// </summary>
      private double majorUnit;

      /// <summary>
            /// Determines the minor unit between two successive minor ticks.
          /// </summary>
      private double minorUnit;

      /// <summary>
            /// Collection that contains major tick.
          /// </summary>
      private List<ChartAxisTick> majorTicks = new List<ChartAxisTick>();

      /// <summary>
            /// Determines aligment of the axis caption.
          /// </summary>
      private VerticalAlignment alignment = VerticalAlignment.Center;

      /// <summary>
            /// Determines the orientation of the axis caption .
          /// </summary>
      private string axisCaptionOrientation = ChartAxisCaptionLayout.Vertical.ToString();
        #endregion Data Members

        #region Constructors

        /// <summary>
     /// Constructor
     /// </summary>
     public OrdinateAxis(ChartType chartType)
       : base(chartType)
    {      
      // The remaining defaults come from the field initializers: the caption alignment starts at
      // Center and the caption orientation at the Vertical layout string.
      this.SmartLabelCategory = SmartAxisLabelMode.Allowed_1_2_5_10;
      this.ForceRoundingToInteger = false;
    }

        #endregion

        #region Properties
          /// <summary>
            /// Gets or sets major tick.
          /// </summary>
          public double MajorUnit
          {
              // Within this class the value is only copied, saved and loaded. Tick spacing is
              // computed from MajorTick instead.
              get { return majorUnit; }
              set { majorUnit = value; }
          }

          /// <summary>
            /// Gets or sets minor tick.
          /// </summary>
          public double MinorUnit
          {
              // Within this class the value is only copied, saved and loaded. The number of minor
              // ticks between major ticks comes from MinorTick.
              get { return minorUnit; }
              set { minorUnit = value; }
          }

          /// <summary>
            /// Gets or sets aligment for the axis caption
          /// </summary>
          public VerticalAlignment Alignment
          {
              get { return alignment; }
              set
              {
                  // PropertyChanged is raised only on a real change, so setting the same alignment
                  // again notifies nobody.
                  if (alignment != value)
                  {
                      alignment = value;
                      this.OnPropertyChanged("Alignment");
                  }
              }
          }

          /// <summary>
            /// Gets or sets orientation for the axis caption.
          /// </summary>
          public string AxisCaptionOrientation
          {
              get { return axisCaptionOrientation; }
              set
              {
                  // The comparison is by string value. Draw and CalculateMinimumNeededSize treat
                  // only the exact text of ChartAxisCaptionLayout.Vertical as vertical, and every
                  // other string is laid out horizontally.
                  if (axisCaptionOrientation != value )
                  {
                      axisCaptionOrientation = value;
                      this.OnPropertyChanged("AxisCaptionOrientation");
                  }
              }
          }

          #endregion


        #region Protected Properties
          /// <summary>
            /// Gets or sets major tick.
          /// </summary>
          protected List<ChartAxisTick> MajorTicks
          {
              // The field and this property are the same list that Draw iterates, so replacing it
              // changes what is drawn until the next tick update rebuilds it.
              get { return majorTicks; }
              set { majorTicks = value; }
          }

		  /// <summary>
		  /// Holds the MinValue captured when zoom-rectangle mode begins. EndZoomRectangleCore
		  /// writes it back.
		  /// </summary>
		  protected double ZoomModeMin
		  {
			  get; set;
		  }

		  /// <summary>
		  /// Holds the MaxValue captured when zoom-rectangle mode begins. EndZoomRectangleCore
		  /// writes it back together with ZoomModeMin.
		  /// </summary>
		  protected double ZoomModeMax
		  {
			  get; set;
		  }

		  #endregion

		  #region Protected Methods
		  /// <summary>
		  /// Sets the plot settings collection core.
		  /// </summary>
		  /// <param name="value">The value.</param>
		  protected override void SetPlotSettingsCollectionCore(PlotSettingsCollection value)
		  {
              // call the base's method
              base.SetPlotSettingsCollectionCore(value);

              // does the axis auto fix the unit format?
              if (AxisAutoFixUnitFormat)
              {
                  // has at least one element in the collection?
                  if (PlotSettingsCollection != null && PlotSettingsCollection.Count > 0)
                  {
                      // take the first one.
                      AxisUnitFormatProtected = PlotSettingsCollection[0].UnitFormat;
                  }
              }
		  }

		  /// <summary>
      /// The caption as drawn and measured: the unit format is appended in square brackets only
      /// when it is not empty.
      /// </summary>
      private string GetAxisCaptionTextWithUnit()
      {
        // Draw and CalculateMinimumNeededSize both call this, so the text that is measured is the
        // text that is drawn. For example, caption "Pressure" with unit "bar" gives "Pressure
        // [bar]", and an empty or null unit leaves "Pressure" unchanged.
        return String.IsNullOrEmpty(AxisUnitFormat) ? AxisCaptionText : AxisCaptionText + " [" + AxisUnitFormat + "]";
      }

		  /// <summary>
      /// In this method the actual drawing is done (after the ticks were updated)
      /// The drawing is done for all objects of class ChartAxisTick added to the 
      /// collection MajorTicks.
      /// </summary>
      /// <param name="dc">instance of the DrawingContext class determines the context 
      /// where the drawing should be done.</param>
      public override void Draw(DrawingContext dc)
      {
        // Without values there is nothing to label. The check also protects the MajorValues[i]
        // lookups inside the loop.
        if ((this.MajorValues == null) || (this.MajorValues.Count == 0))
        {
          return;
        }
        if (!DrawAxis)
        {
          return;
        }
        // This 1-pixel pen in LineColor draws the axis line, and it is reused for both major and
        // minor tick marks.
        Pen penMajorUnit = new Pen(LineColor, 1.0);
        penMajorUnit.DashStyle = SharedResources.GetDashStyle(this.LineStyle);
        dc.DrawLine(penMajorUnit, base.StartPoint, base.EndPoint);

        // A negative angle gets a single wrap, so -30 becomes 330. The quadrant branches below
        // expect a value from 0 up to 360.
        double labelsOrientation = this.LabelsOrientation;
        if (labelsOrientation < 0.0)
        {
          labelsOrientation = 360.0 - Math.Abs(labelsOrientation);
        }

        // Major grid lines take their own color, thickness and dash style, independent of the axis
        // line pen.
        Pen penMajorUnitGrid = new Pen(this.AxisMajorGridColor, this.AxisMajorGridStrokeThickness);
        penMajorUnitGrid.DashStyle = SharedResources.GetDashStyle(this.AxisMajorGridStyle);

				// The minor grid brush is derived from the major grid brush. It
				// is drawn at 30% opacity and half the major stroke thickness.
				Pen penMinorUnitGrid = new Pen(CreateMinorGridBrush(), AxisMajorGridStrokeThickness/2);
        // The minor grid reuses the major grid's dash style, so the two grids only differ in brush
        // and thickness.
        penMinorUnitGrid.DashStyle = SharedResources.GetDashStyle(this.AxisMajorGridStyle);
        // For a right axis, labelwidth collects the right-most X reached by any label. For a left
        // axis, labelleft collects the left-most X. The caption is later placed just outside these
        // edges.
        double labelwidth = 0.0;
        double labelleft = 0.0;
        // Minor ticks from every major interval are appended here in drawing order. Label
        // placement later reads index i from this list to find how far the ticks reach.
        List<ChartAxisTick> axisMinorTicks = new List<ChartAxisTick>();
        Brush axisLabelColor = this.AxisLabelsTypefaceFont.Color;
        Point textLocation = new Point();
        Point rotatePoint1 = new Point();
        Point rotatePoint2 = new Point();
        Point rotatePoint3 = new Point();
        Point rotatePoint4 = new Point();
        // A single measurer and glyph builder serves every label, so label sizes here match the
        // sizes UpdateTicksAndValues recorded with the same typeface and size.
        FastDrawText fdText = new FastDrawText(this.AxisLabelsTypefaceFont.Typeface, this.AxisLabelsTypefaceFont.FontSize);
        for (int i = 0; i < majorTicks.Count; i++)
        {
          // The && binds tighter than ||, so the minor loop runs when minor ticks are both typed
          // and shown, or whenever the minor grid is shown.
          if (this.MinorTickMarkType != TickDrawType.tdNone && this.AxisShowMinorTicks || this.AxisShowMinorGrid)
          {
            double x = 0.0d;
            double y = 0.0d;
            double distance = 0.0d;
            double unit = 0.0d;
            // The minor spacing comes from the pixel gap between the first two major ticks, taken
            // as constant for all intervals. With fewer than two ticks the unit stays 0 and every
            // minor position collapses onto its major tick.
            if (majorTicks.Count >= 2)
            {
              unit = Math.Abs(majorTicks[1].EndPoint.Y - majorTicks[0].EndPoint.Y);
            }

            // With unit 40 px and MinorTick 4, tmp_unit is 8, and j = 1..4 places minor ticks 8,
            // 16, 24 and 32 px above the major tick. Y is subtracted because values grow toward
            // StartPoint.Y.
            double tmp_unit = unit / ( MinorTick + 1 );
            double posX = 0.0d;

            for (int j = 1; j < MinorTick + 1; j++)
            {
              if (this.ScaleType == ChartScaleType.Linear)
              {
                posX = majorTicks[i].EndPoint.Y - j * tmp_unit;
              }
              else
              {
                // On a log scale the last step is skipped because its fraction would be 1, which
                // is exactly the next major tick.
                if (j >= MinorTick)
                {
                  continue;
                }
                // The fraction is log(j+1)/log(MinorTick+1). With MinorTick 9 and base 10 the
                // denominator is 1, so j = 1 gives log10(2) ≈ 0.301 of the interval, and j = 8
                // gives log10(9) ≈ 0.954.
                double tmp_denom = Math.Log(MinorTick + 1, LogarithmBase);
                double tmp_numer = Math.Log((j + 1), LogarithmBase);
                double fract = tmp_numer / tmp_denom;
                posX = majorTicks[i].EndPoint.Y - fract * unit;
              }
              // Outside ticks point away from the plot: leftward for a left axis, rightward for a
              // right axis. tdNone also gets outside geometry, so label alignment still has
              // positions even though no tick is drawn for it.
              if (this.MinorTickMarkType == TickDrawType.tdOutside || this.MinorTickMarkType == TickDrawType.tdNone)
              {
                if (this.LinePosition == AxisLinePosition.Left)
                {
                  x = this.EndPoint.X - this.MinorTicksSize;
                  distance = this.EndPoint.X;
                }
                else
                {
                  x = this.EndPoint.X;
                  distance = this.EndPoint.X + this.MinorTicksSize;
                }
              }
              else if (this.MinorTickMarkType == TickDrawType.tdInside)
              {
                // Inside ticks point into the plot, which mirrors the outside case for each side.
                if (this.LinePosition == AxisLinePosition.Left)
                {
                  x = this.EndPoint.X;
                  distance = this.EndPoint.X + this.MinorTicksSize;
                }
                else
                {
                  x = this.EndPoint.X - this.MinorTicksSize;
                  distance = this.EndPoint.X;
                }
              }
              else if (this.MinorTickMarkType == TickDrawType.tdCross)
              {
                // A cross tick spans MinorTicksSize on both sides of the axis X.
                x = this.EndPoint.X - this.MinorTicksSize;
                distance = this.EndPoint.X + this.MinorTicksSize;
              }
              // The tick is stored even when it lies off the axis, because label placement indexes
              // this list. Only positions between StartPoint.Y and EndPoint.Y are actually drawn.
              if (this.AxisShowMinorTicks)
              {
                ChartAxisTick tmp_axisMinorTick = new ChartAxisTick(new Point(x, posX), new Point(distance, posX));
                axisMinorTicks.Add(tmp_axisMinorTick);
                if ((posX >= StartPoint.Y) && (posX <= EndPoint.Y))
                {
                  tmp_axisMinorTick.Draw(dc, penMajorUnit);
                }
              }
              // Minor grid lines use the same in-range test as minor ticks, so a grid line never
              // extends beyond the axis span.
              if (this.AxisShowMinorGrid)
              {
                if ((posX >= StartPoint.Y) && (posX <= EndPoint.Y))
                {
                  // The grid runs from StartPoint.X across GridLength into the plot area:
                  // rightward for a left axis, leftward for a right axis.
                  if (this.LinePosition == AxisLinePosition.Left)
                  {
                    dc.DrawLine(penMinorUnitGrid, new Point(StartPoint.X, posX), new Point(StartPoint.X + GridLength, posX));
                  }
                  else
                  {
                    dc.DrawLine(penMinorUnitGrid, new Point(StartPoint.X - GridLength, posX), new Point(StartPoint.X, posX));
                  }
                }
              }
            }
          }
          // Major marks require both a tick type other than tdNone and the show flag.
          if (this.MajorTickMarkType != TickDrawType.tdNone && this.AxisShowMajorTicks)
          {
            // Both sides are rounded to two decimals, so a tick computed as 210.0000001 on an axis
            // ending at 210 still counts as inside and is drawn.
            if ((Math.Round(majorTicks[i].StartPoint.Y, 2) <= Math.Round(EndPoint.Y, 2))
              && (Math.Round(majorTicks[i].StartPoint.Y, 2) >= Math.Round(StartPoint.Y, 2)))
            {
              majorTicks[i].Draw(dc, penMajorUnit);
            }
          }
          if (this.AxisShowMajorGrid)
          {
            // This is the same rounded in-range test as for major ticks, so a major grid line
            // appears exactly where a major tick could.
            if ((Math.Round(majorTicks[i].StartPoint.Y, 2) <= Math.Round(EndPoint.Y, 2))
              && (Math.Round(majorTicks[i].StartPoint.Y, 2) >= Math.Round(StartPoint.Y, 2)))
            {
              if (this.LinePosition == AxisLinePosition.Left)
              {
                dc.DrawLine(penMajorUnitGrid, new Point(StartPoint.X, majorTicks[i].EndPoint.Y), new Point(StartPoint.X + GridLength, majorTicks[i].EndPoint.Y));
              }
              else
              {
                dc.DrawLine(penMajorUnitGrid, new Point(StartPoint.X - GridLength, majorTicks[i].EndPoint.Y), new Point(StartPoint.X, majorTicks[i].EndPoint.Y));
              }
            }
          }

          // get label text
          double value = 0.0;
          // If the conversion throws, value stays 0 and the label reads as zero in the chosen
          // format.
          try
          {
            value = ChartValuesConverters.ObjectToDouble(MajorValues[i]);
          }
          catch { }
          string labelText = String.Empty;
          // On DateTime axes the numeric values are OLE Automation date numbers. DateTimeType
          // selects date only, time only, or both.
          if (this.CategoryType == ChartAxisCategoryType.DateTime)
          {
            if (DateTimeType == ChartDateTimeType.OnlyDate)
            {
              labelText = ChartValuesConverters.DateTimeToString(DateTime.FromOADate(value), true, false);
            }
            else if (DateTimeType == ChartDateTimeType.OnlyTime)
            {
              labelText = ChartValuesConverters.DateTimeToString(DateTime.FromOADate(value), false, true);
            }
            else
            {
              labelText = ChartValuesConverters.DateTimeToString(DateTime.FromOADate(value), true, true);
            }

          }
          else
          {
            // For other axes the value goes through the standard numeric format string, so with
            // "0.00" the value 2.5 becomes "2.50".
            labelText = value.ToString(AxisFormatValuesDisplay);
          }
          Size labelSize = fdText.GetSize(labelText);
          double labelWidth = labelSize.Width;
          double labelHeight = labelSize.Height;

          // Each label is anchored vertically at its tick, and the rotation branches below then
          // shift it so the rotated box ends at the anchor.
          textLocation.Y = majorTicks[i].EndPoint.Y;
          // For a left axis, the anchor X sits 2 px left of the outermost drawn mark. Inside or
          // absent ticks leave the anchor at the axis start.
          if (this.LinePosition == AxisLinePosition.Left)
          {
            if (!this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
            {
              textLocation.X = StartPoint.X - 2;
            }
            else if (this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
            {
              if ((this.MajorTickMarkType == TickDrawType.tdCross) || (this.MajorTickMarkType == TickDrawType.tdOutside))
              {
                textLocation.X = majorTicks[i].StartPoint.X - 2;
              }
              else
              {
                textLocation.X = StartPoint.X - 2;
              }
            }
            else if (!this.AxisShowMajorTicks && this.AxisShowMinorTicks)
            {
              if ((this.MinorTickMarkType == TickDrawType.tdCross) || (this.MinorTickMarkType == TickDrawType.tdOutside))
              {
                // Uses the i-th collected minor tick when one exists. Otherwise it falls back to
                // the axis start.
                textLocation.X = axisMinorTicks.Count > i ? axisMinorTicks[i].StartPoint.X - 2 : StartPoint.X - 2;
              }
              else
              {
                textLocation.X = StartPoint.X - 2;
              }
            }
            else
            {
              if (axisMinorTicks.Count > 0)
              {
                // When both tick kinds are shown, whichever reaches further left sets the anchor.
                textLocation.X = Math.Min(MajorTicks[i].StartPoint.X, axisMinorTicks[i].StartPoint.X) - 2.0;
              }
              else
              {
                textLocation.X = MajorTicks[i].StartPoint.X - 2.0;
              }
            }

            // Each branch computes the glyph origin (textLocation) and three corners of the
            // rotated label box: rotatePoint1 is the end of the baseline edge, rotatePoint3 the
            // opposite corner, and rotatePoint2 the corner across from rotatePoint1. All four are
            // tested against the bounds before drawing.
            if (ShowAxisLabels)
            {
              double left = 0.0;

              if (labelsOrientation >= 0.0 && labelsOrientation < 90.0)
              {
                if (labelsOrientation == 0.0)
                {
                  // At 0°, the label is moved left by its width so its right edge touches the
                  // anchor. For example, anchor 40 and width 25 put the origin at 15.
                  textLocation.X = textLocation.X - labelWidth;

                  rotatePoint3.X = textLocation.X + labelWidth;
                  rotatePoint3.Y = textLocation.Y + labelHeight;
                  rotatePoint1.X = rotatePoint3.X;
                  rotatePoint1.Y = textLocation.Y;
                  rotatePoint2.X = textLocation.X;
                  rotatePoint2.Y = rotatePoint3.Y;
                  left = textLocation.X;
                }
                else
                {
                  // The factor in front of each angle turns degrees into the radians that Math.Cos
                  // and Math.Sin expect. At 30° with a 20 px label, the origin moves left by
                  // cos30·20 ≈ 17.3, so the rotated baseline ends at the anchor. The corners
                  // follow the rotation x' = x·cos − y·sin and y' = x·sin + y·cos.
                  double w = (Math.Cos(0.017453292519943295 * labelsOrientation) * labelWidth);
                  textLocation.X = textLocation.X - w;
                  rotatePoint1.X = textLocation.X + (Math.Cos(0.017453292519943295 * labelsOrientation) * labelWidth);
                  rotatePoint1.Y = textLocation.Y + (Math.Sin(0.017453292519943295 * labelsOrientation) * labelWidth);
                  rotatePoint3.X = textLocation.X + ((Math.Cos(0.017453292519943295 * labelsOrientation) * labelWidth) - (Math.Sin(0.017453292519943295 * labelsOrientation) * labelHeight));
                  rotatePoint3.Y = textLocation.Y + ((Math.Sin(0.017453292519943295 * labelsOrientation) * labelWidth) + (Math.Cos(0.017453292519943295 * labelsOrientation) * labelHeight));
                  rotatePoint2.X = rotatePoint3.X - (Math.Cos(0.017453292519943295 * labelsOrientation) * labelWidth);
                  rotatePoint2.Y = rotatePoint3.Y - (Math.Sin(0.017453292519943295 * labelsOrientation) * labelWidth);
                  // Between 0° and 90°, the bottom-left corner (0, h) rotates furthest left, to
                  // −h·sin(angle), so it defines the left edge.
                  left = rotatePoint2.X;
                }
              }
              else
                if (labelsOrientation >= 90.0 && labelsOrientation < 180.0)
                {
                  if (labelsOrientation == 90.0)
                  {
                    // At 90° the text runs downward from the anchor, and its height spreads to the
                    // left of it, so no X shift is needed. The left edge is anchor X minus
                    // labelHeight.
                    rotatePoint3.X = textLocation.X - labelHeight;
                    rotatePoint3.Y = textLocation.Y + labelWidth;
                    rotatePoint1.X = rotatePoint3.X;
                    rotatePoint1.Y = textLocation.Y;
                    rotatePoint2.X = textLocation.X;
                    rotatePoint2.Y = rotatePoint3.Y;
                    left = rotatePoint3.X;
                  }
                  else
                  {
                    // Between 90° and 180°, the origin moves down by cos(angle−90)·labelHeight. At
                    // 120° with height 12 that is cos30·12 ≈ 10.4, which keeps the rotated box
                    // from rising above the tick.
                    double h = (Math.Cos(0.017453292519943295 * (90.0 - (180.0 - labelsOrientation))) * labelHeight);
                    textLocation.Y = textLocation.Y + h;
                    rotatePoint3.X = textLocation.X - ((Math.Sin(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth) + (Math.Cos(0.017453292519943295 * (labelsOrientation - 90.0)) * labelHeight));
                    rotatePoint3.Y = textLocation.Y + ((Math.Cos(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth) - (Math.Sin(0.017453292519943295 * (labelsOrientation - 90.0)) * labelHeight));
                    rotatePoint1.X = textLocation.X - (Math.Cos(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth);
                    rotatePoint1.Y = textLocation.Y + (Math.Sin(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth);
                    rotatePoint2.X = rotatePoint3.X + (Math.Cos(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth);
                    rotatePoint2.Y = rotatePoint3.Y - (Math.Sin(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth);
                    left = rotatePoint3.X;
                  }
                }
                else
                  if (labelsOrientation >= 180.0 && labelsOrientation < 270.0)
                  {
                    if (labelsOrientation == 180.0)
                    {
                      // At 180° the text is upside down and runs leftward, so moving the origin
                      // down by one height makes its top line sit on the tick.
                      textLocation.Y = textLocation.Y + labelHeight;
                      rotatePoint3.X = textLocation.X - labelWidth;
                      rotatePoint3.Y = textLocation.Y - labelHeight;
                      rotatePoint1.X = rotatePoint3.X;
                      rotatePoint1.Y = textLocation.Y;
                      rotatePoint2.X = textLocation.X;
                      rotatePoint2.Y = rotatePoint3.Y;
                      left = rotatePoint1.X;
                    }
                    else
                    {
                      // Between 180° and 270°, w moves the origin left by the rotated height's
                      // horizontal share. h moves it down by the vertical shares of width and
                      // height, so the whole box stays left of the anchor.
                      double w = (Math.Cos(0.017453292519943295 * (90.0 - (labelsOrientation - 180.0))) * labelHeight);
                      double h = (Math.Sin(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth) + (Math.Sin(0.017453292519943295 * (90.0 - (labelsOrientation - 180.0))) * labelHeight);
                      textLocation.X = textLocation.X - w;
                      textLocation.Y = textLocation.Y + h;
                      rotatePoint1.X = textLocation.X - (Math.Cos(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth);
                      rotatePoint1.Y = textLocation.Y - (Math.Sin(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth);
                      rotatePoint3.X = rotatePoint1.X + (Math.Sin(0.017453292519943295 * (labelsOrientation - 180.0)) * labelHeight);
                      rotatePoint3.Y = rotatePoint1.Y - (Math.Cos(0.017453292519943295 * (labelsOrientation - 180.0)) * labelHeight);
                      rotatePoint2.X = rotatePoint3.X + (Math.Cos(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth);
                      rotatePoint2.Y = rotatePoint3.Y + (Math.Sin(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth);
                      left = rotatePoint1.X;
                    }
                  }
                  else
                    if (labelsOrientation >= 270.0 && labelsOrientation < 360.0)
                    {
                      if (labelsOrientation == 270.0)
                      {
                        // At 270° the text runs upward, so the origin moves left by the height and
                        // down by the width. The text then ends level with the tick and just left
                        // of the anchor.
                        textLocation.X = textLocation.X - labelHeight;
                        textLocation.Y = textLocation.Y + labelWidth;
                        rotatePoint3.X = textLocation.X + labelHeight;
                        rotatePoint3.Y = textLocation.Y - labelWidth;
                        rotatePoint1.X = rotatePoint3.X;
                        rotatePoint1.Y = textLocation.Y;
                        rotatePoint2.X = textLocation.X;
                        rotatePoint2.Y = rotatePoint3.Y;
                        left = textLocation.X;
                      }
                      else
                      {
                        // Between 270° and 360°, w is the full horizontal extent of the box,
                        // sin(a−270)·width plus cos(a−270)·height. The origin is pushed left by w
                        // so the box's right side lands on the anchor.
                        double w = (Math.Cos(0.017453292519943295 * (90.0 - (labelsOrientation - 270.0))) * labelWidth) + (Math.Cos(0.017453292519943295 * (labelsOrientation - 270.0)) * labelHeight);
                        double h = (Math.Sin(0.017453292519943295 * (90.0 - (labelsOrientation - 270.0))) * labelWidth);
                        textLocation.X = textLocation.X - w;
                        textLocation.Y = textLocation.Y + h;
                        rotatePoint3.X = textLocation.X + ((Math.Cos(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth) + (Math.Sin(0.017453292519943295 * (360.0 - labelsOrientation)) * labelHeight));
                        rotatePoint3.Y = textLocation.Y - ((Math.Sin(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth) - (Math.Cos(0.017453292519943295 * (360.0 - labelsOrientation)) * labelHeight));
                        rotatePoint1.X = textLocation.X + (Math.Cos(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth);
                        rotatePoint1.Y = textLocation.Y - (Math.Sin(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth);
                        rotatePoint2.X = rotatePoint3.X - (Math.Cos(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth);
                        rotatePoint2.Y = rotatePoint3.Y + (Math.Sin(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth);
                        left = textLocation.X;
                      }
                    }
              // The first label starts the running minimum, and later labels can only move
              // labelleft further left.
              if (i == 0)
              {
                labelleft = left;
              }
              else
              {
                labelleft = Math.Min(labelleft, left);
              }
              // The rotation pivots on the glyph origin, which is the same point the corner math
              // rotated around, so the tested corners match what would be drawn.
              dc.PushTransform(new RotateTransform(labelsOrientation, textLocation.X, textLocation.Y));
              // do not draw labels that run out of the axis rect
              Rect testBndRct = Rect.Empty;
              // The test rectangle spans the axis horizontally and runs from 1 px above
              // StartPoint.Y to labelHeight + 1 below EndPoint.Y, so a label at the bottom tick
              // can hang below it. With StartPoint.Y 10, EndPoint.Y 210 and height 12, the
              // rectangle covers Y 9 to 223.
              testBndRct = new Rect(this.BoundingRect.Left, this.StartPoint.Y - 1, this.BoundingRect.Width + 1, this.EndPoint.Y - this.StartPoint.Y + labelHeight + 2);
              // A label is skipped entirely unless all four corners fit. It is never clipped.
              if (testBndRct.Contains(textLocation) && testBndRct.Contains(rotatePoint3) && testBndRct.Contains(rotatePoint1) && testBndRct.Contains(rotatePoint2))
              {
                dc.DrawGlyphRun(
                    axisLabelColor,
                    fdText.CreateGlyphRun(labelText, textLocation, false, true));
              }
              // The transform is popped whether or not the label was drawn, keeping each
              // PushTransform paired with its Pop.
              dc.Pop();
            }
            else
            {
              // With labels hidden, the caption is positioned against the tick anchor instead.
              labelleft = textLocation.X;
            }
          }
          else
          {
            // Only Left and Right positions get labels, so any other LinePosition draws ticks and
            // grids but no labels.
            if (this.LinePosition == AxisLinePosition.Right)
            {
              if (!this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
              {
                // For a right axis, labels start 2 px right of the outermost drawn mark.
                textLocation.X = EndPoint.X + 2;
              }
              else if (this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
              {
                if (this.MajorTickMarkType == TickDrawType.tdCross
                    || this.MajorTickMarkType == TickDrawType.tdOutside)
                {
                  textLocation.X = majorTicks[i].EndPoint.X + 2;
                }
                else
                {
                  textLocation.X = StartPoint.X + 2;
                }
              }
              else if (!this.AxisShowMajorTicks && this.AxisShowMinorTicks)
              {
                if (this.MinorTickMarkType == TickDrawType.tdCross
                    || this.MinorTickMarkType == TickDrawType.tdOutside)
                {
                  // Uses the i-th collected minor tick when available, otherwise the axis end X.
                  textLocation.X = axisMinorTicks.Count > i ? axisMinorTicks[i].EndPoint.X + 2 : EndPoint.X + 2;
                }
                else
                {
                  textLocation.X = EndPoint.X + 2;
                }
              }
              else
              {
                if (axisMinorTicks.Count > 0)
                {
                  // When both tick kinds are shown, whichever reaches further right sets the
                  // anchor.
                  textLocation.X = Math.Max(MajorTicks[i].EndPoint.X, axisMinorTicks[i].EndPoint.X) + 2.0;
                }
                else
                {
                  textLocation.X = MajorTicks[i].EndPoint.X + 2.0;
                }
              }
              if (this.ShowAxisLabels)
              {
                // w records the right-most X this label reaches. It feeds labelwidth, which places
                // a right-side caption.
                double w = 0.0;

                if (labelsOrientation >= 0.0 && labelsOrientation < 90.0)
                {
                  if (labelsOrientation == 0.0)
                  {
                    rotatePoint3.X = textLocation.X + labelWidth;
                    rotatePoint3.Y = textLocation.Y + labelHeight;
                    rotatePoint1.X = rotatePoint3.X;
                    rotatePoint1.Y = textLocation.Y;
                    rotatePoint2.X = textLocation.X;
                    rotatePoint2.Y = rotatePoint3.Y;
                    w = rotatePoint1.X;
                  }
                  else
                  {
                    // Between 0° and 90°, the bottom-left corner swings left of the origin by
                    // sin(angle)·labelHeight, so the origin moves right by that much. At 30° with
                    // height 12 the shift is 6 px, which keeps the box right of the anchor.
                    double h = Math.Cos(0.017453292519943295 * (90.0 - (labelsOrientation))) * labelHeight;
                    textLocation.X = textLocation.X + h;
                    rotatePoint1.X = textLocation.X + (Math.Cos(0.017453292519943295 * labelsOrientation) * labelWidth);
                    rotatePoint1.Y = textLocation.Y + (Math.Sin(0.017453292519943295 * labelsOrientation) * labelWidth);
                    rotatePoint3.X = textLocation.X + ((Math.Cos(0.017453292519943295 * labelsOrientation) * labelWidth) - (Math.Sin(0.017453292519943295 * labelsOrientation) * labelHeight));
                    rotatePoint3.Y = textLocation.Y + ((Math.Sin(0.017453292519943295 * labelsOrientation) * labelWidth) + (Math.Cos(0.017453292519943295 * labelsOrientation) * labelHeight));
                    rotatePoint2.X = rotatePoint3.X - (Math.Cos(0.017453292519943295 * labelsOrientation) * labelWidth);
                    rotatePoint2.Y = rotatePoint3.Y - (Math.Sin(0.017453292519943295 * labelsOrientation) * labelWidth);
                    w = rotatePoint1.X;
                  }
                }
                else if (labelsOrientation >= 90.0 && labelsOrientation < 180.0)
                {
                  if (labelsOrientation == 90.0)
                  {
                    // At 90° the text's height extends left of its origin, so the origin moves
                    // right by one height and the box then starts at the anchor.
                    textLocation.X = textLocation.X + labelHeight;
                    rotatePoint3.X = textLocation.X - labelHeight;
                    rotatePoint3.Y = textLocation.Y + labelWidth;
                    rotatePoint1.X = rotatePoint3.X;
                    rotatePoint1.Y = textLocation.Y;
                    rotatePoint2.X = textLocation.X;
                    rotatePoint2.Y = rotatePoint3.Y;
                    w = textLocation.X;
                  }
                  else
                  {
                    // Between 90° and 180°, the text leans back to the left. h moves the origin
                    // right by the horizontal reach of width and height, and v moves it down, so
                    // the box starts at the anchor.
                    double h = Math.Cos(0.017453292519943295 * (180.0 - (labelsOrientation))) * labelWidth + Math.Cos(0.017453292519943295 * (90.0 - (180d - labelsOrientation))) * labelHeight;
                    double v = Math.Sin(0.017453292519943295 * (90.0 - (180d - labelsOrientation))) * labelHeight;
                    textLocation.X = textLocation.X + h;
                    textLocation.Y = textLocation.Y + v;
                    rotatePoint3.X = textLocation.X - ((Math.Sin(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth) + (Math.Cos(0.017453292519943295 * (labelsOrientation - 90.0)) * labelHeight));
                    rotatePoint3.Y = textLocation.Y + ((Math.Cos(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth) - (Math.Sin(0.017453292519943295 * (labelsOrientation - 90.0)) * labelHeight));
                    rotatePoint1.X = textLocation.X - (Math.Cos(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth);
                    rotatePoint1.Y = textLocation.Y + (Math.Sin(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth);
                    rotatePoint2.X = rotatePoint3.X + (Math.Cos(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth);
                    rotatePoint2.Y = rotatePoint3.Y - (Math.Sin(0.017453292519943295 * (labelsOrientation - 90.0)) * labelWidth);
                    w = textLocation.X;
                  }
                }
                else if (labelsOrientation >= 180.0 && labelsOrientation < 270.0)
                {
                  if (labelsOrientation == 180.0)
                  {
                    // At 180° the text runs leftward and upside down, so the origin moves right by
                    // the width and down by the height.
                    textLocation.X = textLocation.X + labelWidth;
                    textLocation.Y = textLocation.Y + labelHeight;
                    rotatePoint3.X = textLocation.X - labelWidth;
                    rotatePoint3.Y = textLocation.Y - labelHeight;
                    rotatePoint1.X = rotatePoint3.X;
                    rotatePoint1.Y = textLocation.Y;
                    rotatePoint2.X = textLocation.X;
                    rotatePoint2.Y = rotatePoint3.Y;
                    w = textLocation.X;
                  }
                  else
                  {
                    // Between 180° and 270°, the origin moves right by the width's horizontal
                    // share and down by the vertical extent, so the upside-down text stays right
                    // of the anchor.
                    double h = (Math.Cos(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth);
                    double v = (Math.Sin(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth) + (Math.Sin(0.017453292519943295 * (90.0 - (labelsOrientation - 180.0))) * labelHeight);
                    textLocation.X = textLocation.X + h;
                    textLocation.Y = textLocation.Y + v;
                    rotatePoint1.X = textLocation.X - (Math.Cos(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth);
                    rotatePoint1.Y = textLocation.Y - (Math.Sin(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth);
                    rotatePoint3.X = rotatePoint1.X + (Math.Sin(0.017453292519943295 * (labelsOrientation - 180.0)) * labelHeight);
                    rotatePoint3.Y = rotatePoint1.Y - (Math.Cos(0.017453292519943295 * (labelsOrientation - 180.0)) * labelHeight);
                    rotatePoint2.X = rotatePoint3.X + (Math.Cos(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth);
                    rotatePoint2.Y = rotatePoint3.Y + (Math.Sin(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth);
                    w = rotatePoint2.X;
                  }
                }
                else if (labelsOrientation >= 270.0 && labelsOrientation < 360.0)
                {
                  if (labelsOrientation == 270.0)
                  {
                    // At 270° the text runs upward from its origin, so moving the origin down by
                    // the width makes the text end level with the tick.
                    textLocation.Y = textLocation.Y + labelWidth;
                    rotatePoint3.X = textLocation.X + labelHeight;
                    rotatePoint3.Y = textLocation.Y - labelWidth;
                    rotatePoint1.X = rotatePoint3.X;
                    rotatePoint1.Y = textLocation.Y;
                    rotatePoint2.X = textLocation.X;
                    rotatePoint2.Y = rotatePoint3.Y;
                    w = rotatePoint3.X;
                  }
                  else
                  {
                    // Between 270° and 360°, the text rises to the right and lies right of the
                    // anchor already. Only a downward shift by sin(360−a)·width is needed.
                    double v = (Math.Sin(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth);
                    textLocation.Y = textLocation.Y + v;
                    rotatePoint3.X = textLocation.X + ((Math.Cos(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth) + (Math.Sin(0.017453292519943295 * (360.0 - labelsOrientation)) * labelHeight));
                    rotatePoint3.Y = textLocation.Y - ((Math.Sin(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth) - (Math.Cos(0.017453292519943295 * (360.0 - labelsOrientation)) * labelHeight));
                    rotatePoint1.X = textLocation.X + (Math.Cos(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth);
                    rotatePoint1.Y = textLocation.Y - (Math.Sin(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth);
                    rotatePoint2.X = rotatePoint3.X - (Math.Cos(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth);
                    rotatePoint2.Y = rotatePoint3.Y + (Math.Sin(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth);
                    w = rotatePoint3.X;
                  }
                }
                // labelwidth only grows, so after the loop it holds the furthest right edge of any
                // label.
                labelwidth = Math.Max(labelwidth, w);

                dc.PushTransform(new RotateTransform(labelsOrientation, textLocation.X, textLocation.Y));
                Rect testBndRct = Rect.Empty;
                testBndRct = new Rect(this.BoundingRect.Left, this.StartPoint.Y - 1, this.BoundingRect.Width + 1, this.EndPoint.Y - this.StartPoint.Y + labelHeight + 2);
                if (testBndRct.Contains(textLocation) && testBndRct.Contains(rotatePoint3) && testBndRct.Contains(rotatePoint1) && testBndRct.Contains(rotatePoint2))
                {
                  dc.DrawGlyphRun(
                      axisLabelColor,
                      fdText.CreateGlyphRun(labelText, textLocation, false, true));
                }
                dc.Pop();
              }
              else
              {
                // With labels hidden, the caption for a right axis goes next to the tick anchor.
                labelwidth = textLocation.X;
              }
            }
          }
        }

        // define the axis caption
        if (this.AxisCaption)
        {
          // The caption is formatted with the current culture and its own typeface, separately
          // from the tick labels.
          string text = GetAxisCaptionTextWithUnit();
          FormattedText actualLabel = new FormattedText(text,
                      CultureInfo.CurrentCulture,
                      FlowDirection.LeftToRight,
                      this.AxisCaptionTypefaceFont.Typeface,
                      this.AxisCaptionTypefaceFont.FontSize,
                      this.AxisCaptionTypefaceFont.Color);
          // rect.X
          double captionX = 0;
          if (LinePosition == AxisLinePosition.Left)
          {
            if (this.AxisCaptionOrientation.Equals(ChartAxisCaptionLayout.Vertical.ToString()))
            {
              // A vertical caption is turned 270°, so its height becomes its horizontal extent. It
              // sits 5 px left of the left-most label, while a horizontal caption uses its width
              // plus 1 px.
              captionX = labelleft - (actualLabel.Height + 5);
            }
            else
            {
              captionX = labelleft - (actualLabel.WidthIncludingTrailingWhitespace + 1);
            }
          }
          else
          {
            // On a right axis the caption starts 1 px past the right-most label edge, whatever its
            // orientation.
            captionX = labelwidth + 1;
          }


          // rect.Y
          double captionY = 0.0;
          // Top alignment pins the caption to StartPoint.Y. A vertical caption is shifted further
          // below.
          if (this.Alignment.Equals(VerticalAlignment.Top))
          {
            captionY = this.StartPoint.Y;
          }
          else if (this.Alignment.Equals(VerticalAlignment.Bottom))
          {
            if (this.AxisCaptionOrientation.Equals(ChartAxisCaptionLayout.Vertical.ToString()))
            {
              // A turned caption's length runs vertically, so bottom alignment lifts it by its
              // width instead of its height.
              captionY = this.EndPoint.Y - actualLabel.WidthIncludingTrailingWhitespace;
            }
            else
            {
              captionY = this.EndPoint.Y - actualLabel.Height;
            }
          }
          else
          {
            if (this.AxisCaptionOrientation.Equals(ChartAxisCaptionLayout.Vertical.ToString()))
            {
              // Centering puts the caption's middle at the axis midpoint. With StartPoint.Y 10,
              // EndPoint.Y 210 and a caption 80 px long, captionY = 210 − 100 − 40 = 70.
              captionY = this.EndPoint.Y - (this.EndPoint.Y - this.StartPoint.Y) / 2 - actualLabel.WidthIncludingTrailingWhitespace / 2;
            }
            else
            {
              captionY = this.EndPoint.Y - (this.EndPoint.Y - this.StartPoint.Y) / 2 - actualLabel.Height / 2;
            }
          }
          if (this.AxisCaptionOrientation.Equals(ChartAxisCaptionLayout.Vertical.ToString()))
          {
            // Rotating by 270° about the origin makes the text run upward from it, so the origin
            // moves down by the length + 1. Continuing the example, 70 + 81 = 151, and the text
            // rises from 151 to 71.
            captionY = actualLabel.WidthIncludingTrailingWhitespace + 1 + captionY;
          }


          // This rectangle only serves the bounds test below. It gets the same rotation as the
          // drawing so the test matches the drawn extent.
          Rect rect = new Rect(new Point(captionX, captionY), new Size(actualLabel.WidthIncludingTrailingWhitespace, actualLabel.Height));
          RectangleGeometry rectangle = new RectangleGeometry(rect);


          if (this.AxisCaptionOrientation.Equals(ChartAxisCaptionLayout.Vertical.ToString()))
          {
            // The geometry is given the same rotation as the DrawingContext, so rectangle.Bounds
            // reports the turned box.
            rectangle.Transform = new RotateTransform(270, captionX, captionY);

            dc.PushTransform(new RotateTransform(270, captionX, captionY));
          }
          else
          {
            rectangle.Transform = new RotateTransform(0, captionX, captionY);
            dc.PushTransform(new RotateTransform(0, captionX, captionY));
          }


          // do not draw labels that run out of the axis rect
          if (this.BoundingRect.Contains(rectangle.Bounds))
          {
            // The caption is drawn only when its rotated box lies fully inside BoundingRect.
            // Otherwise it is left out, never clipped.
            dc.DrawText(actualLabel, new Point(captionX, captionY));
          }



          // This pops the caption rotation pushed in either orientation branch.
          dc.Pop();
        }
      }

        /// <summary>
        /// Gets the actial minimal needed size in pixel.
        /// </summary>
        /// <returns>A double value in pixel that contains the actual minimal size for
        /// the view port rect, that contains the geometry of the axes to display their 
        /// contents correctly.</returns>
        public override double CalculateMinimumNeededSize()
        {
            // With no values, or with the axis hidden, a fixed 5 px is reserved.
            if (this.MajorValues == null)
            {
                return 5.0;
            }
            if (!this.DrawAxis)
            {
                return 5.0;
            }

            // The angle wrap here matches Draw, so both pick the same quadrant branch.
            double labelsOrientation = this.LabelsOrientation;
            if (labelsOrientation < 0.0)
            {
                labelsOrientation = 360.0 - Math.Abs(labelsOrientation);
            }
            double neededSizeInPixel = 0.0;
            // These are the maxima recorded by the last UpdateTicksAndValues, so the result is
            // only as current as that update.
            double labelWidth = MaxLabelWidth;
            double labelHeight = MaxLabelHeight;
            // The tick contributions mirror Draw: each drawn mark kind adds its length plus the 2
            // px gap before the labels, and inside or absent ticks add only the gap.
            if (!this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
            {
                neededSizeInPixel += 2.0;
            }
            else if (this.AxisShowMajorTicks && !this.AxisShowMinorTicks)
            {
                if (this.MajorTickMarkType == TickDrawType.tdCross
                    || this.MajorTickMarkType == TickDrawType.tdOutside)
                {
                    neededSizeInPixel += this.MajorTicksSize + 2.0;
                }
                else
                {
                    neededSizeInPixel += 2.0;
                }
            }
            else if (!this.AxisShowMajorTicks && this.AxisShowMinorTicks)
            {
                if (this.MinorTickMarkType == TickDrawType.tdCross
                    || this.MinorTickMarkType == TickDrawType.tdOutside)
                {
                    neededSizeInPixel += this.MinorTicksSize + 2.0;
                }
                else
                {
                    neededSizeInPixel += 2.0;
                }
            }
            else
            {
                // With both kinds shown the longer mark wins. Major 5 and minor 3 reserve 5 + 2 =
                // 7 px.
                neededSizeInPixel += Math.Max(this.MajorTicksSize, this.MinorTicksSize) + 2.0;
            }

            if (this.LinePosition == AxisLinePosition.Left)
            {
                if (this.ShowAxisLabels)
                {
                    if (labelsOrientation >= 0.0 && labelsOrientation < 90.0)
                    {
                        if (labelsOrientation == 0.0)
                        {
                            neededSizeInPixel = neededSizeInPixel + labelWidth;
                        }
                        else
                        {
                            // A box rotated by a has horizontal extent cos(a)·width +
                            // sin(a)·height. At 30° with width 40 and height 12 this is 34.6 + 6 =
                            // 40.6 px.
                            neededSizeInPixel = neededSizeInPixel + Math.Cos(0.017453292519943295 * (90.0 - labelsOrientation)) * labelHeight + Math.Cos(0.017453292519943295 * labelsOrientation) * labelWidth;
                        }
                    }
                    else
                        if (labelsOrientation >= 90.0 && labelsOrientation < 180.0)
                        {
                            if (labelsOrientation == 90.0)
                            {
                                neededSizeInPixel = neededSizeInPixel + labelHeight;

                            }
                            else
                            {
                                // Between 90° and 180°, the width's share is cos(180−a) and the
                                // height's share is cos(a−90). At 120° with width 40 and height 12
                                // this is 20 + 10.4 = 30.4 px.
                                neededSizeInPixel = neededSizeInPixel + Math.Cos(0.017453292519943295 * (180.0 - labelsOrientation)) * labelWidth + Math.Cos(0.017453292519943295 * (labelsOrientation - 90.0)) * labelHeight;
                            }
                        }
                        else
                            if (labelsOrientation >= 180.0 && labelsOrientation < 270.0)
                            {
                                if (labelsOrientation == 180.0)
                                {
                                    neededSizeInPixel = neededSizeInPixel + labelWidth;

                                }
                                else
                                {
                                    // Between 180° and 270°, the extent is cos(a−180)·width +
                                    // sin(a−180)·height, so at 210° the same label needs about
                                    // 40.6 px, as at 30°.
                                    neededSizeInPixel = neededSizeInPixel + Math.Cos(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth + Math.Sin(0.017453292519943295 * (labelsOrientation - 180.0)) * labelHeight;
                                }
                            }
                            else
                                if (labelsOrientation >= 270.0 && labelsOrientation < 360.0)
                                {
                                    if (labelsOrientation == 270.0)
                                    {
                                        neededSizeInPixel = neededSizeInPixel + labelHeight;

                                    }
                                    else
                                    {
                                        // Between 270° and 360°, cos(90−(a−270)) equals
                                        // sin(a−270). At 300° the extent is sin30·40 + cos30·12 ≈
                                        // 30.4 px.
                                        neededSizeInPixel = neededSizeInPixel + Math.Cos(0.017453292519943295 * (90.0 - (labelsOrientation - 270.0))) * labelWidth + Math.Cos(0.017453292519943295 * (labelsOrientation - 270.0)) * labelHeight;
                                    }
                                }
                }
            }
            else if (this.LinePosition == AxisLinePosition.Right && this.ShowAxisLabels)
            {
                if (labelsOrientation >= 0.0 && labelsOrientation < 90.0)
                {
                    if (labelsOrientation == 0)
                    {
                        neededSizeInPixel = neededSizeInPixel + labelWidth;

                    }
                    else
                    {
                        // The right-side formulas give the same extents as the left side for each
                        // angle, since only the direction of the shift differs in Draw.
                        neededSizeInPixel = neededSizeInPixel + Math.Cos(0.017453292519943295 * (90.0 - (labelsOrientation))) * labelHeight + Math.Cos(0.017453292519943295 * (labelsOrientation)) * labelWidth;
                    }
                }
                else if (labelsOrientation >= 90.0 && labelsOrientation < 180.0)
                {
                    if (labelsOrientation == 90.0)
                    {
                        neededSizeInPixel = neededSizeInPixel + labelHeight;

                    }
                    else
                    {
                        neededSizeInPixel = neededSizeInPixel + Math.Cos(0.017453292519943295 * (180.0 - (labelsOrientation))) * labelWidth + Math.Cos(0.017453292519943295 * (90.0 - (180.0 - labelsOrientation))) * labelHeight;
                    }
                }
                else if (labelsOrientation >= 180.0 && labelsOrientation < 270.0)
                {
                    if (labelsOrientation == 180.0)
                    {
                        neededSizeInPixel = neededSizeInPixel + labelWidth;

                    }
                    else
                    {
                        // Here cos(90−(a−180)) equals sin(a−180), which matches the left-side
                        // term.
                        neededSizeInPixel = neededSizeInPixel + Math.Cos(0.017453292519943295 * (labelsOrientation - 180.0)) * labelWidth + Math.Cos(0.017453292519943295 * (90.0 - (labelsOrientation - 180.0))) * labelHeight;
                    }
                }
                else if (labelsOrientation >= 270.0 && labelsOrientation < 360.0)
                {
                    if (labelsOrientation == 270.0)
                    {
                        neededSizeInPixel = neededSizeInPixel + labelHeight;

                    }
                    else
                    {
                        neededSizeInPixel = neededSizeInPixel + Math.Cos(0.017453292519943295 * (360.0 - labelsOrientation)) * labelWidth + Math.Sin(0.017453292519943295 * (360.0 - labelsOrientation)) * labelHeight;
                    }
                }
            }

            if (this.AxisCaption)
            {
                string captionText = GetAxisCaptionTextWithUnit();
                FormattedText axisCaptionText = new FormattedText(captionText,
                                                                    CultureInfo.CurrentCulture,
                                                                    FlowDirection.LeftToRight,
                                                                    this.AxisCaptionTypefaceFont.Typeface,
                                                                    this.AxisCaptionTypefaceFont.FontSize,
                                                                    this.AxisCaptionTypefaceFont.Color);
                if (this.AxisCaptionOrientation.Equals(ChartAxisCaptionLayout.Vertical.ToString()))
                {
                    // A vertical caption adds its height + 6, which covers Draw's 5 px gap plus 1.
                    // A horizontal caption adds its width + 2.
                    neededSizeInPixel = neededSizeInPixel + axisCaptionText.Height + 6.0;
                }
                else
                {
                    neededSizeInPixel = neededSizeInPixel + axisCaptionText.WidthIncludingTrailingWhitespace + 2.0;
                }
            }

            return neededSizeInPixel;
        }


		  /// <summary>
		  /// Gets the pixel value of the value in the View Port in the currently defined
		  /// boundaries.
		  /// </summary>
		  /// <param name="value">A value</param>
		  /// <returns>A double value in pixel for the value in the range of min max</returns>
		  protected override double GetPixelValueCore(double value)
		  {
			  // The result is a pixel distance along the axis, not a screen Y. Callers subtract it
			  // from EndPoint.Y. Because the linear branch does not subtract MinValue, callers
			  // pass value − min: for min 0, max 100, a 200 px axis and input 25, the distance is
			  // 50 px.
			  double returnValue = 0.0;
			  double dAdditionalOffset = 0;
			  if (ZoomY > 1.0)
			  {
				  // Zooming scales around the axis middle. With ZoomY 2 on a 200 px axis the
				  // offset is 100, so a distance of 100 px maps to 100·2 − 100 = 100 px, and the
				  // centre stays put.
				  dAdditionalOffset = (0.5 * (EndPoint.Y - StartPoint.Y) * (ZoomY - 1.0));
			  }

			  if (this.ScaleType == ChartScaleType.Linear)
			  {
				  double RelPos = 0.0;
				  // A zero-width range gives relative position 0 instead of dividing by zero.
				  if (Math.Abs(this.MaxValue - this.MinValue) > double.Epsilon)
				  {
					  RelPos = value / (this.MaxValue - this.MinValue);
				  }
				  returnValue = RelPos * (this.EndPoint.Y - this.StartPoint.Y);
			  }
			  else if (this.ScaleType == ChartScaleType.Logarithmic)
			  {
				  // Non-positive values have no logarithm, so they are treated as 1. A
				  // non-positive minimum is likewise replaced by 1.
				  if (value <= 0.0)
				  {
					  value = 1.0;
				  }
				  double TempMinValue = this.MinValue > 0.0 ? this.MinValue : 1.0;
				  double LogMax = Math.Log(this.MaxValue, LogarithmBase);
				  double LogMin = Math.Log(TempMinValue, LogarithmBase);
				  double LogValue = Math.Log(value, LogarithmBase);
				  // With base 10, min 1 and max 1000, the value 10 gives (1 − 0)/(3 − 0) = 1/3 of
				  // the axis length.
				  double RelPos = ((LogValue - LogMin) / (LogMax - LogMin));
				  returnValue = RelPos * (this.EndPoint.Y - this.StartPoint.Y);
			  }
			  returnValue *= ZoomY;
			  returnValue -= dAdditionalOffset;
			  return returnValue;
		  }




		  /// <summary>
		  /// Gets the actial value for the pixel coordinate respect to the other axes.
		  /// </summary>
		  /// <param name="pixelCoord">A double value in pixel.</param>
		  /// <returns>A double value.</returns>
		  protected override double GetValueFromPixelCoordinateCore(double pixelCoord)
		  {
			  // If the scale is neither linear nor logarithmic, the result stays NaN.
			  double returnValue = Double.NaN;

			  double dAdditionalOffset = 0;
			  if (ZoomY > 1.0)
			  {
				  dAdditionalOffset = (0.5 * (EndPoint.Y - StartPoint.Y) * (ZoomY - 1.0));
			  }
			  // This undoes GetPixelValueCore's zoom in reverse order: add the centring offset,
			  // then divide by ZoomY. With ZoomY 2 on a 200 px axis, pixel 0 becomes (0 + 100)/2 =
			  // 50.
			  pixelCoord = pixelCoord + dAdditionalOffset;
			  pixelCoord = pixelCoord / ZoomY;

			  if (this.ScaleType == ChartScaleType.Linear)
			  {
				  double value = pixelCoord / (this.EndPoint.Y - this.StartPoint.Y);
				  // Unlike the forward mapping, MinValue is added back here. With min 0, max 100
				  // and a 200 px axis, pixel 50 gives 25. Results outside the range are clamped to
				  // MinValue or MaxValue.
				  returnValue = value * (this.MaxValue - this.MinValue) + this.MinValue;
				  if (returnValue > this.MaxValue)
				  {
					  returnValue = this.MaxValue;
				  }
				  if (returnValue < this.MinValue)
				  {
					  returnValue = this.MinValue;
				  }
			  }
			  else if (this.ScaleType == ChartScaleType.Logarithmic)
			  {
				  double TempMinValue = this.MinValue > 0.0 ? this.MinValue : 1.0;
				  double LogMax = Math.Log(this.MaxValue, LogarithmBase);
				  double LogMin = Math.Log(TempMinValue, LogarithmBase);

				  // log diff
				  double LogDiff = (LogMax - LogMin);

				  // height in pixels
				  double pixels = (pixelCoord / (this.EndPoint.Y - this.StartPoint.Y));

				  // The pixel fraction is interpolated in log space and then raised back. With
				  // base 10, min 1, max 1000 and a third of the axis, logValue is 1 and the result
				  // is 10.
				  double logValue = pixels * (LogDiff) + LogMin;

				  // compute value from it
				  returnValue = (Math.Pow(LogarithmBase, logValue));
				  if (returnValue > this.MaxValue)
				  {
					  returnValue = MaxValue;
				  }
				  if (returnValue < this.MinValue)
				  {
					  returnValue = MinValue;
				  }
			  }

			  return returnValue;
		  }

		  /// <summary>
		  /// Begins the zoom rectangle core.
		  /// </summary>
		  protected override void BeginZoomRectangleCore()
		  {
			  // do zooming of axis if it is currently not zooming
			  if (IsZoomRectangleMode)
			  {
				  // A second begin is ignored, so the saved range is not overwritten by a range
				  // that is already zoomed.
				  return;
			  }
			  // The flag gates SetZoomRectangleMinMaxCore and EndZoomRectangleCore, so they only
			  // act between a begin and an end.
			  IsZoomRectangleMode = true;

			  // store current min, max values
			  ZoomModeMin = MinValue;
			  ZoomModeMax = MaxValue;
		  }

		  /// <summary>
		  /// Ends the zoom rectangle core.
		  /// </summary>
		  protected override void EndZoomRectangleCore()
		  {
			  if (!IsZoomRectangleMode)
			  {
				  return;
			  }
			  // Leaving the mode restores the range saved at the start through the base SetMinMax.
			  IsZoomRectangleMode = false;

			  // set current zoom value
			  SetMinMax(ZoomModeMin, ZoomModeMax);
		  }

		  /// <summary>
		  /// Sets the zoom rectangle MIN max core.
		  /// </summary>
		  /// <param name="min">The min.</param>
		  /// <param name="max">The max.</param>
		  protected override void SetZoomRectangleMinMaxCore(double min, double max)
		  {
			  // if it is not in zoom mode => do not do a thing
			  if (!IsZoomRectangleMode)
			  {
				  // Outside zoom-rectangle mode the request is dropped and MinValue and MaxValue
				  // stay as they are.
				  return;
			  }

			  // new min, new max
			  MinValue = min;
			  // During the zoom these temporary limits are written straight to the axis range, and
			  // EndZoomRectangleCore later replaces them with the saved ones.
			  MaxValue = max;
		  }

		  #endregion Protected Methods
		  #region Protected Methods
		  /// <summary>
		  /// Sets the member property core.
		  /// </summary>
		  /// <param name="propertyName">Name of the member property.</param>
		  /// <param name="values">The member values.</param>
		  protected override void SetPropertyCore(string propertyName, object[] values)
		  {
			  // Names not listed here are ignored. These cases write the fields directly, so
			  // unlike the public setters they raise no PropertyChanged.
			  switch (propertyName)
			  {
				  case "AxisCaptionVerticalAlignment":
					  {
						  // values[0] must be a VerticalAlignment; any other type fails the cast.
						  alignment = (VerticalAlignment)values[0];
						  break;
					  }
				  case "AxisCaptionOrientation":
					  {
						  axisCaptionOrientation = values[0].ToString();
						  break;
					  }
				  case "AxisAutoFixUnitFormat":
					  {
						  // values[0] is the auto-fix flag. When it is off, values[1] supplies the
						  // custom unit format. When it is on but no plot settings exist, the unit
						  // format keeps its previous value.
						  AxisAutoFixUnitFormatProtected = (bool)values[0];

                          // If auto fix is on we need to take the unit format from the PlotSettings otherwise take the
                          // custom unit format from the passed values
                          if (AxisAutoFixUnitFormatProtected)
                          {
                              // is the plot settings collection set and has at least one element?
                              if (this.PlotSettingsCollection != null && this.PlotSettingsCollection.Count > 0)
                              {
                                  AxisUnitFormatProtected = this.PlotSettingsCollection[0].UnitFormat;
                              }
                          }
                          else
                          {
                              AxisUnitFormatProtected = values[1].ToString();
                          }
						  break;
					  }
			  }
		  }

		  /// <summary>
		  /// Gets the member property core.
		  /// </summary>
		  /// <param name="propertyName">Name of the member property.</param>
		  /// <returns>The member value for the member property name.</returns>
		  protected override object GetPropertyCore(string propertyName)
		  {
			  // Names not listed here return null.
			  object returnObject = null;
			  switch (propertyName)
			  {
				  case "AxisCaptionVerticalAlignment":
					  {
						  returnObject = alignment;
						  break;
					  }
				  case "AxisCaptionOrientation":
					  {
						  returnObject = axisCaptionOrientation;
						  break;
					  }
				  case "PanOffset":
					  {
						  // PanOffset can be read through this channel but SetPropertyCore offers
						  // no way to write it.
						  returnObject = PanOffset;
						  break;
					  }
			  }
			  return returnObject;
		  }

		  /// <summary>
		  /// Updates the ticks.
		  /// </summary>
		  protected override void UpdateTicksCore()
		  {
			  // The base tick update delegates to the virtual method, so subclasses can replace
			  // the whole tick computation.
			  UpdateTicksAndValues();
		  }

		  #endregion

		  #region Virtual Methods

		
		  /// <summary>
		  /// Updates the ticks and values.
		  /// </summary>
		  protected virtual void UpdateTicksAndValues()
		  {
			  // draw stuff?
			  if (!DrawAxis)
			  {
				  // Every early return happens before the clear, so a hidden axis or an invalid
				  // range keeps the previous ticks and values.
				  return;
			  }

			  // check for a valid major tick, scale info and min/max values
			  if (MajorTick == 0.0)
			  {
				  return;
			  }
			  if (ScaleInfo == null)
			  {
				  return;
			  }
			  // A MinValue of double.MaxValue, or a MaxValue of double.MinValue, is treated like
			  // NaN: as a range that has not been set.
			  if (double.IsNaN(MinValue) || MinValue == double.MaxValue)
			  {
				  return;
			  }
			  if (double.IsNaN(MaxValue) || MaxValue == double.MinValue)
			  {
				  return;
			  }

			  // clear tick data
			  MajorTicks.Clear();

			  // reset the tick label container
			  MaxLabelWidth = 0.0;
			  // The label maxima restart at 0 and are rebuilt from this update's labels only.
			  MaxLabelHeight = 0.0;

			  // get the count from current min value and current max value
			  int axisMark = 0;

			  if (MajorValues == null)
			  {
				  // MajorValues is created on first use and then emptied, so it always holds
				  // exactly the values of this update.
				  MajorValues = new List<object>();
			  }
			  MajorValues.Clear();

			  // zoom max and min value
			  double localMin = MinValue;
			  double localMax = MaxValue;

			  // calculate mark count
			  if (ScaleType == ChartScaleType.Linear)
			  {
				  axisMark = (int)((localMax - localMin) / MajorTick) + 1;
			  }
			  else if (this.ScaleType == ChartScaleType.Logarithmic)
			  {
				  localMin = MinValue > 0.0 ? MinValue : 1.0;
				  localMax = MaxValue > 0.0 ? MaxValue : 1.0;

				  // axisMark counts decades from localMin up to localMax. With min 2 and max 500,
				  // the values 2, 20 and 200 fit and 2000 does not, so axisMark is 3.
				  while ((localMin * Math.Pow(10, axisMark)) <= localMax)
				  {
					  axisMark++;
				  }
			  }

			  // start value
			  double actualMin = AxisStartPoint;

			  // 1. move the start value below the min value (use a 2nd start value)
			  while ((actualMin - MajorTick) >= localMin)
			  {
				  // Together the two loops put actualMin on the AxisStartPoint grid within one
				  // step of localMin. With start 50, step 10 and min 23, this loop stops at 30.
				  // With start 0, the next loop climbs to 20, one step below min, and Draw skips
				  // that tick because it lies off the axis.
				  actualMin -= MajorTick;
			  }

			  // 2. move until the 2nd start value is greating than min value and real start value is greater
			  // than the 2nd start value + 1 step
			  while ((localMin - actualMin) > MajorTick)
			  {
				  // This loop stops once the distance to localMin is at most one step, which
				  // leaves actualMin in the range from localMin − MajorTick to localMin.
				  actualMin += MajorTick;
			  }

			  double tx1 = 0.0;
			  double tx2 = 0.0;
			  double tempLabelWidth = 0.0;
			  double tempLabelHeight = 0.0;
			  FastDrawText fdText = new FastDrawText(AxisLabelsTypefaceFont.Typeface, AxisLabelsTypefaceFont.FontSize);

			  //labels have constant step (start from actual min, end is max, step is from scaling data)
			  if (ScaleType == ChartScaleType.Linear)
			  {
				  // The upper bound is exclusive: from 0 to 100 in steps of 10 the values are 0
				  // through 90.
				  for (double value = actualMin; value < MaxValue; value = value + MajorTick)
				  {
					  MajorValues.Add(value);

					  // get the pixel value
					  double ty = 0.0;
					  // The tick's screen Y is EndPoint.Y minus the pixel distance of value − min,
					  // shifted by PanOffset. With EndPoint.Y 210 and a distance of 50 px, ty is
					  // 160.
					  if (ScaleType == ChartScaleType.Linear)
					  {

						  // get the position in pixel
						  ty = this.EndPoint.Y - this.GetPixelValue(value - localMin);

						  // set pan offset
						  ty += PanOffset;
					  }

					  else if (ScaleType == ChartScaleType.Logarithmic)
					  {
						  // get the position in pixel
						  ty = this.EndPoint.Y - this.GetPixelValue(value);
						  ty += PanOffset;
					  }

					  // The tick X extents follow the same side rules Draw uses for minor ticks,
					  // so both kinds line up.
					  if (MajorTickMarkType == TickDrawType.tdOutside || MajorTickMarkType == TickDrawType.tdNone)
					  {
						  if (this.LinePosition == AxisLinePosition.Left)
						  {
							  tx1 = this.EndPoint.X - MajorTicksSize;
							  tx2 = this.EndPoint.X; ;
						  }

						  else
						  {
							  tx1 = this.EndPoint.X;
							  tx2 = this.EndPoint.X + MajorTicksSize;
						  }
					  }
					  else if (this.MajorTickMarkType == TickDrawType.tdInside)
					  {
						  if (this.LinePosition == AxisLinePosition.Left)
						  {
							  tx1 = this.EndPoint.X;
							  tx2 = this.EndPoint.X + MajorTicksSize;

						  }
						  else
						  {
							  tx1 = this.EndPoint.X - MajorTicksSize;
							  tx2 = this.EndPoint.X;

						  }
					  }
					  else if (this.MajorTickMarkType == TickDrawType.tdCross)
					  {
						  tx1 = this.EndPoint.X - MajorTicksSize;
						  tx2 = this.EndPoint.X + MajorTicksSize;
					  }

					  // create point that defines the axis tick mark
					  ChartAxisTick tick = new ChartAxisTick(new Point(tx1, ty), new Point(tx2, ty));
					  // Each tick is added in step with its value in MajorValues, which keeps the
					  // indexes that Draw pairs up in sync.
					  majorTicks.Add(tick);

					  // calculate label size
					  string labelText = String.Empty;
					  if (this.CategoryType == ChartAxisCategoryType.DateTime)
					  {
						  if (DateTimeType == ChartDateTimeType.OnlyDate)
						  {
							  labelText = ChartValuesConverters.DateTimeToString(DateTime.FromOADate(value), true, false);
						  }
						  else if (DateTimeType == ChartDateTimeType.OnlyTime)
						  {
							  labelText = ChartValuesConverters.DateTimeToString(DateTime.FromOADate(value), false, true);
						  }
						  else
						  {
							  labelText = ChartValuesConverters.DateTimeToString(DateTime.FromOADate(value), true, true);
						  }
					  }
					  else
					  {
						  labelText = value.ToString(AxisFormatValuesDisplay);
					  }
					  // The label is formatted exactly as Draw formats it, so MaxLabelWidth and
					  // MaxLabelHeight match the labels that will be drawn.
					  Size s = fdText.GetSize(labelText);
					  tempLabelWidth = s.Width;
					  tempLabelHeight = s.Height;

					  MaxLabelWidth = Math.Max(MaxLabelWidth, tempLabelWidth);
					  MaxLabelHeight = Math.Max(MaxLabelHeight, tempLabelHeight);
				  }
			  }
			  else if (this.ScaleType == ChartScaleType.Logarithmic)
			  {
				  // Painting useful values
				  for (int i = 0; i < axisMark; i++)
				  {
					  // Each logarithmic major value is localMin times a whole power of ten.
					  // With localMin 2 the values are 2, 20,
					  // 200 and so on.
					  double dValue = localMin * Math.Pow(10.0, i);

					  // Logarithmic values always use the numeric format, and the DateTime branch
					  // applies only to the linear loop.
					  MajorValues.Add(dValue);

					  // get pixel value
					  double ty = 0.0;
					  if (this.ScaleType == ChartScaleType.Linear)
					  {

						  // get the position in pixel
						  ty = EndPoint.Y - GetPixelValue(dValue - localMin);

						  // set pan offset
						  ty += PanOffset;
					  }

					  else if (this.ScaleType == ChartScaleType.Logarithmic)
					  {
						  // get the position in pixel
						  ty = EndPoint.Y - GetPixelValue(dValue);
						  // On the log scale the full value is passed, since GetPixelValueCore's
						  // logarithmic branch subtracts the minimum itself.
						  ty += PanOffset;
					  }

					  if (MajorTickMarkType == TickDrawType.tdOutside || MajorTickMarkType == TickDrawType.tdNone)
					  {
						  if (this.LinePosition == AxisLinePosition.Left)
						  {
							  tx1 = EndPoint.X - MajorTicksSize;
							  tx2 = EndPoint.X;

						  }
						  else
						  {
							  tx1 = EndPoint.X;
							  tx2 = EndPoint.X + MajorTicksSize;
						  }
					  }
					  else if (MajorTickMarkType == TickDrawType.tdInside)
					  {
						  if (this.LinePosition == AxisLinePosition.Left)
						  {
							  tx1 = EndPoint.X;
							  tx2 = EndPoint.X + MajorTicksSize;

						  }
						  else
						  {
							  tx1 = EndPoint.X - MajorTicksSize;
							  tx2 = EndPoint.X;

						  }
					  }
					  else if (MajorTickMarkType == TickDrawType.tdCross)
					  {
						  tx1 = EndPoint.X - MajorTicksSize;
						  tx2 = EndPoint.X + MajorTicksSize;
					  }

					  // create point that defines the axis tick mark
					  ChartAxisTick tick = new ChartAxisTick(new Point(tx1, ty), new Point(tx2, ty));
					  majorTicks.Add(tick);

					  // calculate label size
					  string labelText = String.Empty;

					  // The label is formatted straight from the numeric value, even when the axis
					  // category is DateTime.
					  labelText = dValue.ToString(this.AxisFormatValuesDisplay);

					  Size s = fdText.GetSize(labelText);
					  tempLabelWidth = s.Width;
					  tempLabelHeight = s.Height;

					  // Each label can only raise the recorded maxima, so after the loop they hold
					  // the largest label size of this update.
					  MaxLabelWidth = Math.Max(MaxLabelWidth, tempLabelWidth);
					  MaxLabelHeight = Math.Max(MaxLabelHeight, tempLabelHeight);
				  }
			  }
		  }

		  /// <summary>
		  /// Copies the core.
		  /// </summary>
		  /// <param name="axis">The axis.</param>
		  protected override void CopyCore(ref ChartAxis axis)
		  {
			  // 1. create a copy if it is null
			  if (axis == null)
			  {
				  // When no target is supplied, a fresh axis of the same chart type is created,
				  // which the base class then fills.
				  axis = new OrdinateAxis(ChartType);
			  }

			  // 2. copy base members
			  base.CopyCore(ref axis);

			  // 3. current instance as ordinate axis
			  OrdinateAxis orAxis = axis as OrdinateAxis;

			  // 4. copy members
			  orAxis.alignment = alignment;
			  // The caption fields are copied directly, bypassing the setters and their change
			  // notifications.
			  orAxis.axisCaptionOrientation = axisCaptionOrientation;

			  // The ticks are copied into a new list with new tick objects, so the copy never
			  // shares the tick list with this axis.
			  orAxis.majorTicks = new List<ChartAxisTick>();
			  foreach (ChartAxisTick majTick in majorTicks)
			  {
				  ChartAxisTick newTick = new ChartAxisTick(majTick.StartPoint, majTick.EndPoint);
				  orAxis.majorTicks.Add(newTick);
			  }

			  orAxis.majorUnit = majorUnit;
			  orAxis.minorUnit = minorUnit;
			  // The saved zoom range is copied too, so a copy taken mid-zoom can still restore the
			  // original range.
			  orAxis.ZoomModeMax = ZoomModeMax;
			  orAxis.ZoomModeMin = ZoomModeMin;
		  }

		  /// <summary>
		  /// Saves to XML core.
		  /// </summary>
		  /// <param name="st">The st.</param>
		  protected override void SaveToXmlCore(IXStorage st)
		  {
			  // 1. call members from base first
			  base.SaveToXmlCore(st);

			  // this class
			  st.SetElementValue("Alignment", alignment);
			  // The caption orientation is stored as its string, in the same form the rest of the
			  // class compares against.
			  st.SetElementValue("AxisCaptionOrientation", axisCaptionOrientation);

			  // write the major ticks
			  IXStorage majorTicksElement = st.AddElement("MajorTicks");
			  // Each major tick is written as a MajorTick child carrying its four coordinates, in
			  // list order.
			  foreach (ChartAxisTick tick in majorTicks)
			  {
				  IXStorage majorTickElement = majorTicksElement.AddElement("MajorTick");
				  majorTickElement.SetAttributeValue("StartX", tick.StartPoint.X);
				  majorTickElement.SetAttributeValue("StartY", tick.StartPoint.Y);
				  majorTickElement.SetAttributeValue("EndX", tick.EndPoint.X);
				  majorTickElement.SetAttributeValue("EndY", tick.EndPoint.Y);
			  }


			  // The units are stored as plain values. Loading reads them back with a default of 0.
			  st.SetElementValue("MajorUnit", majorUnit);
			  st.SetElementValue("MinorUnit", minorUnit);


		  }

		  /// <summary>
		  /// Loads from XML core.
		  /// </summary>
		  /// <param name="st">The st.</param>
		  protected override void LoadFromXmlCore(IXStorage st)
		  {
			  // 1. call members from base first
			  base.LoadFromXmlCore(st);

			  // this class
			  alignment = PropertyConverter.GetEnumFromString<VerticalAlignment>(st.GetElementValue("Alignment", VerticalAlignment.Center.ToString()), VerticalAlignment.Center);
			  // Missing elements fall back to the constructor defaults: Center alignment and the
			  // Vertical layout string.
			  axisCaptionOrientation = st.GetElementValue("AxisCaptionOrientation", ChartAxisCaptionLayout.Vertical.ToString());

			  // read the major ticks
			  majorTicks = new List<ChartAxisTick>();
			  // A missing MajorTicks element leaves an empty tick list.
			  IXStorage majorTicksElement = st.GetElement("MajorTicks");
			  if (majorTicksElement != null)
			  {
				  IXStorage[] majorTickElements = majorTicksElement.GetElements("MajorTick");
				  foreach (IXStorage majorTickElement in majorTickElements)
				  {
					  // Each coordinate is parsed with the invariant culture, and missing or
					  // unparsable text falls back to 0.
					  double startX = PropertyConverter.GetDoubleFromInvariantString(majorTickElement.GetElementValue("StartX", "0"), 0.0);
					  double startY = PropertyConverter.GetDoubleFromInvariantString(majorTickElement.GetElementValue("StartY", "0"), 0.0);
					  double endX = PropertyConverter.GetDoubleFromInvariantString(majorTickElement.GetElementValue("EndX", "0"), 0.0);
					  double endY = PropertyConverter.GetDoubleFromInvariantString(majorTickElement.GetElementValue("EndY", "0"), 0.0);

					  ChartAxisTick tick = new ChartAxisTick(new Point(startX, startY), new Point(endX, endY));
					  majorTicks.Add(tick);
				  }
			  }

			  // Missing unit elements yield 0 for both units.
			  majorUnit = st.GetElementValue("MajorUnit", 0.0);
			  minorUnit = st.GetElementValue("MinorUnit", 0.0);


		  }
		  #endregion
    }
}
