/*
 * Draws, drags and hit-tests a chart caliper, which is one or two measurement lines across an
 * axis, with value labels and a connector between them. ChartMeasurementTool holds the shared
 * state: the measured axis, the measurement type, a red pen and the line length last passed to
 * drawing. ChartCaliper keeps each edge both as an axis value and as a pixel offset along that
 * axis. Setting LowValue or HighValue, and every DrawCaliper call, recompute the pixel offsets
 * from the axis; OffsetCaliper works the other way, moving pixels and writing back values. HitTest
 * and OffsetConnector read Length, which stays 0 until DrawCaliper has run.
 */
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace Zenlelio.Micro.Data
{
  /// <summary>
  /// Base state for a measurement drawn against one axis; RaisePropertyChanged does nothing when no
  /// handler is attached.
  /// </summary>
  public class ChartMeasurementTool : INotifyPropertyChanged
  {
    private ChartMeasurementType type;
    private ChartAxis refAxis;
    /// <summary>
    /// Pixel length of the measurement lines; DrawCaliper overwrites it on each call, and the
    /// hit-test and connector code reuse that value.
    /// </summary>
    private double length;
    private Pen pen = new Pen(Brushes.Red, 1);

    public ChartMeasurementTool(ChartAxis refAxis)
    {
      this.refAxis = refAxis;
    }

    public ChartMeasurementType MeasurementType
    {
      get { return type; }
      set { type = value; }
    }

    public ChartAxis ReferentAxis
    {
      get { return refAxis; }
      set { refAxis = value; }
    }

    protected double Length
    {
      get { return length; }
      set { length = value; }
    }

    protected Pen MeasurePen
    {
      get { return pen; }
    }

    #region INotifyPropertyChanged 成员

    public event PropertyChangedEventHandler PropertyChanged;

    public void RaisePropertyChanged(string property)
    {
      if (this.PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(property));
      }
    }

    #endregion
  }

  /// <summary>
  /// Each edge is stored twice, as lowValue/highValue in axis units and as lowPosition/highPosition
  /// in pixels; a NaN highValue means a single-edge caliper.
  /// </summary>
  public class ChartCaliper : ChartMeasurementTool
  {
    private double lowValue = double.NaN;
    private double highValue = double.NaN;
    /// <summary>
    /// Pixel offset of the low edge: for X calipers rightward from the axis StartPoint.X, for Y
    /// calipers upward from the axis EndPoint.Y; NaN until a setter or DrawCaliper computes it.
    /// </summary>
    private double lowPosition = double.NaN;      // logical pos
    private double highPosition = double.NaN;
    private Pen connectorPen = new Pen(Brushes.Red, 1);
    /// <summary>
    /// Connector offsets set by SetCaliperConnectorPosition or OffsetConnector; NaN means no
    /// connector has been placed, which turns off the dashed single-edge connector in DrawCaliper.
    /// </summary>
    private double connectorXPosition = double.NaN;
    private double connectorYPosition = double.NaN;

    /// <summary>
    /// A horizontal caliper draws horizontal lines and so measures the Y axis (ChartCaliperY);
    /// otherwise it measures X. The fields are written directly, so no change event fires and the
    /// pixel positions stay NaN until DrawCaliper or a setter runs.
    /// </summary>
    public ChartCaliper(ChartAxis referentAxis, bool isHorizontal, double lowValue, double highValue)
      : base(referentAxis)
    {
      this.lowValue = lowValue;
      this.highValue = highValue;
      if (isHorizontal)
      {
        this.MeasurementType = ChartMeasurementType.ChartCaliperY;
      }
      else
      {
        this.MeasurementType = ChartMeasurementType.ChartCaliperX;
      }
      // The dashed pen marks the derived second edge of a single-edge caliper; real edges use the
      // solid MeasurePen.
      connectorPen.DashStyle = DashStyles.Dash;
    }

    public double LowValue
    {
      get { return lowValue; }
      set
      {
        // Equal values return early with no event; because NaN never equals itself, assigning NaN
        // always recomputes and raises.
        if (lowValue != value)
        {
          lowValue = value;
          if (ReferentAxis != null)
          {
            // A linear axis is given the distance from its MinValue, while other scale types get
            // the raw value. Example: MinValue 10 and value 35 on a linear axis pass 25 to
            // GetPixelValue.
            if (ReferentAxis.ScaleType == ChartScaleType.Linear)
            {
              lowPosition = ReferentAxis.GetPixelValue(lowValue - ReferentAxis.MinValue);
            }
            else
            {
              lowPosition = ReferentAxis.GetPixelValue(lowValue);
            }
          }
          // The event fires even with no axis, in which case the pixel position keeps its old
          // value.
          RaisePropertyChanged("LowValue");
        }
      }
    }

    /// <summary>
    /// Same update rule as LowValue, applied to the high edge.
    /// </summary>
    public double HighValue
    {
      get { return highValue; }
      set
      {
        if (highValue != value)
        {
          highValue = value;
          if (ReferentAxis != null)
          {
            if (ReferentAxis.ScaleType == ChartScaleType.Linear)
            {
              highPosition = ReferentAxis.GetPixelValue(highValue - ReferentAxis.MinValue);
            }
            else
            {
              highPosition = ReferentAxis.GetPixelValue(highValue);
            }
          }
          RaisePropertyChanged("HighValue");
        }
      }
    }

    /// <summary>
    /// Stores connector offsets in pixels with no checks and no redraw; their meaning depends on
    /// MeasurementType, as DrawCaliper shows.
    /// </summary>
    public void SetCaliperConnectorPosition(double xPos, double yPos)
    {
      connectorXPosition = xPos;
      connectorYPosition = yPos;
    }

    /// <summary>
    /// Draws the low line every time. It then draws either the high line with a solid connector and
    /// a center dot, or, when highValue is NaN and both connector offsets are set, a dashed
    /// connector and a dashed derived edge. panoffset shifts every line along the axis.
    /// </summary>
    public void DrawCaliper(DrawingContext dc, double panoffset, double length, bool showValue)
    {
      if (ReferentAxis == null)
      {
        return;
      }
      // Stored so that HitTest and OffsetConnector use the same line length that was drawn.
      this.Length = length;
      if (MeasurementType == ChartMeasurementType.ChartCaliperX)
      {
        // X caliper lines are vertical: each rises Length pixels from the axis StartPoint at
        // originPt.X + position + panoffset.
        Point originPt = ReferentAxis.StartPoint;
        if (ReferentAxis.ScaleType == ChartScaleType.Linear)
        {
          lowPosition = ReferentAxis.GetPixelValue(lowValue - ReferentAxis.MinValue);
        }
        else
        {
          lowPosition = ReferentAxis.GetPixelValue(lowValue);
        }
        Point startPt = new Point(originPt.X + lowPosition + panoffset, originPt.Y);
        Point endPt = new Point(originPt.X + lowPosition + panoffset, originPt.Y - Length);
        dc.DrawLine(MeasurePen, startPt, endPt);

        Typeface typeface = new Typeface(Chart.FontFamily);

        // Labels round half up: 12.5 shows 13, 12.4 shows 12 and -2.7 shows -3.
        if (showValue)
        {
          // draw rule text
          int roundedValue = (int)System.Math.Floor(lowValue + 0.5);
          FormattedText formattedText = new FormattedText(roundedValue.ToString(), System.Globalization.CultureInfo.CurrentCulture,
            System.Windows.FlowDirection.LeftToRight, typeface, 10, Brushes.Red);
          // The label sits connectorYPosition below the top of the line, or 30 pixels below when
          // no connector is set, because NaN plus anything stays NaN.
          double yPosForConnectLine = endPt.Y + connectorYPosition;
          if (double.IsNaN(yPosForConnectLine))
          {
            yPosForConnectLine = endPt.Y + 30;
          }
          Point textPt = new Point(startPt.X, yPosForConnectLine);

          // A label that would reach the axis end moves to the left of the line, 5 pixels clear of
          // it; a label at or above the top of the line is pushed down by its own height.
          if (textPt.X + formattedText.Width >= ReferentAxis.EndPoint.X)
          {
            textPt.Offset(-(formattedText.Width + 5), 0);
          }

          if (textPt.Y <= ReferentAxis.StartPoint.Y - Length)
          {
            textPt.Offset(0, formattedText.Height);
          }
          // A final nudge of 2 pixels right and 2 up keeps the text off the line.
          textPt.Offset(2, -2);
          dc.DrawText(formattedText, textPt);
        }
        if (!double.IsNaN(highValue))
        {
          // draw high also
          if (ReferentAxis.ScaleType == ChartScaleType.Linear)
          {
            highPosition = ReferentAxis.GetPixelValue(highValue - ReferentAxis.MinValue);
          }
          else
          {
            highPosition = ReferentAxis.GetPixelValue(highValue);
          }
          startPt = new Point(originPt.X + highPosition + panoffset, originPt.Y);
          endPt = new Point(originPt.X + highPosition + panoffset, originPt.Y - Length);
          dc.DrawLine(MeasurePen, startPt, endPt);

          if (showValue)
          {
            // draw rule text
            int roundedValue = (int)System.Math.Floor(highValue + 0.5);
            FormattedText formattedText = new FormattedText(roundedValue.ToString(), System.Globalization.CultureInfo.CurrentCulture,
              System.Windows.FlowDirection.LeftToRight, typeface, 10, Brushes.Red);

            // Same placement rules as the low label, with the NaN fallback written as a
            // conditional.
            Point textPt = new Point(startPt.X, double.IsNaN(connectorYPosition) ? endPt.Y + 30 : endPt.Y + connectorYPosition);
            if (textPt.X + formattedText.Width >= ReferentAxis.EndPoint.X)
            {
              textPt.Offset(-(formattedText.Width + 5), 0);
            }

            if (textPt.Y <= ReferentAxis.StartPoint.Y - Length)
            {
              textPt.Offset(0, formattedText.Height);
            }
            textPt.Offset(2, -2);
            dc.DrawText(formattedText, textPt);
          }           

          // draw connector
          Point pt1 = new Point(originPt.X + lowPosition + panoffset, originPt.Y - Length + connectorYPosition);
          // The connector joins the two lines at the same height as the labels, connectorYPosition
          // below their top.
          Point pt2 = new Point(originPt.X + highPosition + panoffset, originPt.Y - Length + connectorYPosition);
          dc.DrawLine(MeasurePen, pt1, pt2);

          // draw connector center ellipse
          Point ellipseCenter = new Point(pt1.X + (highPosition - lowPosition) / 2, pt1.Y);
          // The filled 3-pixel dot marks the connector's midpoint; HitTest treats ±3 pixels around
          // it as ConnectorCenterArea.
          dc.DrawEllipse(MeasurePen.Brush, null, ellipseCenter, 3, 3);
        }
        else if (!double.IsNaN(connectorXPosition) && !double.IsNaN(connectorYPosition))
        {
          // single standing caliper with connector
          // draw connector line
          Point connectorLowPt = new Point(originPt.X + lowPosition + panoffset,
            originPt.Y - Length + connectorYPosition);
          // The dashed connector runs connectorXPosition pixels to the right of the low line (to
          // the left if negative) and ends where the derived edge is drawn.
          Point connectorHighPt = new Point(connectorLowPt.X + connectorXPosition,
            originPt.Y - Length + connectorYPosition);
          dc.DrawLine(connectorPen, connectorLowPt, connectorHighPt);

          // draw connector higher caliper
          startPt = new Point(originPt.X + lowPosition + connectorXPosition + panoffset, originPt.Y);
          endPt = new Point(originPt.X + lowPosition + connectorXPosition + panoffset, originPt.Y - Length);
          dc.DrawLine(connectorPen, startPt, endPt);

          if (showValue)
          {
            // draw connector high value text
            double connectorHighVal = ReferentAxis.GetValueFromPixelCoordinate(startPt.X - originPt.X - panoffset);
            // The derived edge has no stored value, so its pixel offset lowPosition +
            // connectorXPosition is converted back through the axis; e.g. lowPosition 40 and
            // connectorXPosition 25 ask for the value at pixel 65.
            int roundedValue = (int)System.Math.Floor(connectorHighVal + 0.5);
            FormattedText formattedText = new FormattedText(roundedValue.ToString(), System.Globalization.CultureInfo.CurrentCulture,
              System.Windows.FlowDirection.LeftToRight, typeface, 10, Brushes.Red);
            // No 30-pixel fallback is needed because this branch only runs when both connector
            // offsets are set.
            Point textPt = new Point(startPt.X, endPt.Y + connectorYPosition);
            if (textPt.X + formattedText.Width >= ReferentAxis.EndPoint.X)
            {
              textPt.Offset(-(formattedText.Width + 5), 0);
            }
            if (textPt.Y <= ReferentAxis.StartPoint.Y - Length)
            {
              textPt.Offset(0, formattedText.Height);
            }
            textPt.Offset(2, -2);
            dc.DrawText(formattedText, textPt);
          }
        }
      }
      else if (MeasurementType == ChartMeasurementType.ChartCaliperY)
      {
        // Y caliper lines are horizontal and Length pixels wide from StartPoint.X. Positions count
        // upward from the axis EndPoint.Y, so a larger position gives a smaller screen Y. Example:
        // EndPoint.Y 400, lowPosition 120 and no pan put the line at y 280.
        Point originPt = ReferentAxis.StartPoint;
        Point endPt2 = ReferentAxis.EndPoint;

        if (ReferentAxis.ScaleType == ChartScaleType.Linear)
        {
          lowPosition = ReferentAxis.GetPixelValue(lowValue - ReferentAxis.MinValue);
        }
        else
        {
          lowPosition = ReferentAxis.GetPixelValue(lowValue);
        }

        Point startPt = new Point(originPt.X, endPt2.Y - lowPosition + panoffset);
        Point endPt = new Point(originPt.X + Length, endPt2.Y - lowPosition + panoffset);
        dc.DrawLine(MeasurePen, startPt, endPt);

        Typeface typeface = new Typeface(Chart.FontFamily);

        if (showValue)
        {
          // draw rule text
          int roundedValue = (int)System.Math.Floor(lowValue + 0.5);
          FormattedText formattedText = new FormattedText(roundedValue.ToString(),
            System.Globalization.CultureInfo.CurrentCulture,
            System.Windows.FlowDirection.LeftToRight, typeface, 10, Brushes.Red);
          // The label sits at the connector's x and is lifted by its own height so that it rests
          // on the line.
          Point textPt = new Point(originPt.X + connectorXPosition, startPt.Y);          
          textPt.Offset(0, -formattedText.Height);
          // The label is then kept inside the plot: moved left when it passes EndPoint.X + Length,
          // down when above StartPoint.Y, up when its bottom passes EndPoint.Y, and finally nudged
          // 2 pixels right.
          if (textPt.X + formattedText.Width > ReferentAxis.EndPoint.X + Length)
          {
            textPt.Offset(-(formattedText.Width + 3), 0);
          }
          if (textPt.Y < ReferentAxis.StartPoint.Y)
          {
            textPt.Offset(0, formattedText.Height);
          }
          if (textPt.Y + formattedText.Height > ReferentAxis.EndPoint.Y)
          {
            textPt.Offset(0, -formattedText.Height);
          }
          textPt.Offset(2, 0);
          dc.DrawText(formattedText, textPt);
        }
        if (!double.IsNaN(highValue))
        {
          // draw high also
          if (ReferentAxis.ScaleType == ChartScaleType.Linear)
          {
            highPosition = ReferentAxis.GetPixelValue(highValue - ReferentAxis.MinValue);
          }
          else
          {
            highPosition = ReferentAxis.GetPixelValue(highValue);
          }
          startPt = new Point(originPt.X, endPt2.Y - highPosition + panoffset);
          endPt = new Point(originPt.X + Length, endPt2.Y - highPosition + panoffset);
          dc.DrawLine(MeasurePen, startPt, endPt);

          if (showValue)
          {
            // draw rule text
            int roundedValue = (int)System.Math.Floor(highValue + 0.5);
            FormattedText formattedText = new FormattedText(roundedValue.ToString(),
              System.Globalization.CultureInfo.CurrentCulture,
              System.Windows.FlowDirection.LeftToRight, typeface, 10, Brushes.Red);
            // Same placement rules as the low label.
            Point textPt = new Point(originPt.X + connectorXPosition, startPt.Y);
            textPt.Offset(0, -formattedText.Height);
            if (textPt.X + formattedText.Width > ReferentAxis.EndPoint.X + Length)
            {
              textPt.Offset(-(formattedText.Width + 3), 0);
            }
            if (textPt.Y < ReferentAxis.StartPoint.Y)
            {
              textPt.Offset(0, formattedText.Height);
            }
            if (textPt.Y + formattedText.Height > ReferentAxis.EndPoint.Y)
            {
              textPt.Offset(0, -formattedText.Height);
            }
            textPt.Offset(2, 0);
            dc.DrawText(formattedText, textPt);
          }          

          // draw connector
          Point pt1 = new Point(originPt.X + connectorXPosition, endPt2.Y - lowPosition + panoffset);
          // The solid connector is vertical at the connector's x and spans both lines.
          Point pt2 = new Point(originPt.X + connectorXPosition, endPt2.Y - highPosition + panoffset);
          dc.DrawLine(MeasurePen, pt1, pt2);
          // draw connector center ellipse
          Point ellipseCenter = new Point(pt1.X, pt1.Y - (highPosition - lowPosition) / 2);
          // The dot sits halfway between the lines; the minus is needed because higher positions
          // lie higher on screen.
          dc.DrawEllipse(MeasurePen.Brush, null, ellipseCenter, 3, 3);
        }
        else if (!double.IsNaN(connectorXPosition) && !double.IsNaN(connectorYPosition))
        {
          // single standing caliper with connector
          // draw connector line
          Point connectorLowPt = new Point(originPt.X + connectorXPosition,
            endPt2.Y - lowPosition + connectorYPosition + panoffset);
          // The dashed connector drops connectorYPosition pixels from the low line (down for
          // positive values) to the derived edge.
          Point connectorHighPt = new Point(originPt.X + connectorXPosition,
            endPt2.Y - lowPosition + panoffset);
          dc.DrawLine(connectorPen, connectorLowPt, connectorHighPt);

          // draw connector higher caliper
          startPt = new Point(originPt.X, endPt2.Y - lowPosition + connectorYPosition + panoffset);
          endPt = new Point(originPt.X + Length, endPt2.Y - lowPosition + connectorYPosition + panoffset);
          dc.DrawLine(connectorPen, startPt, endPt);


          if (showValue)
          {
            // draw connector high value text
            double connectorHighVal = ReferentAxis.GetValueFromPixelCoordinate(endPt2.Y - startPt.Y + panoffset);
            // Converting back gives the pixel offset lowPosition - connectorYPosition; e.g.
            // lowPosition 100 with connectorYPosition 20 asks the axis for the value at offset 80,
            // below the low edge.
            int roundedValue = (int)System.Math.Floor(connectorHighVal + 0.5);
            FormattedText formattedText = new FormattedText(roundedValue.ToString(),
              System.Globalization.CultureInfo.CurrentCulture,
              System.Windows.FlowDirection.LeftToRight, typeface, 10, Brushes.Red);
            Point textPt = new Point(originPt.X + connectorXPosition, startPt.Y);
            textPt.Offset(0, -formattedText.Height);
            if (textPt.X + formattedText.Width > ReferentAxis.EndPoint.X + Length)
            {
              textPt.Offset(-(formattedText.Width + 3), 0);
            }
            if (textPt.Y < ReferentAxis.StartPoint.Y)
            {
              textPt.Offset(0, formattedText.Height);
            }
            if (textPt.Y + formattedText.Height > ReferentAxis.EndPoint.Y)
            {
              textPt.Offset(0, -formattedText.Height);
            }
            textPt.Offset(2, 0);
            dc.DrawText(formattedText, textPt);
          }
        }
      }
    }

    /// <summary>
    /// Moves the edges by pixel deltas along the axis and writes the results back as values. Two
    /// non-zero deltas drag the whole caliper, while one non-zero delta moves a single edge.
    /// swapPlace comes back true when the edges crossed and were exchanged, and is left untouched
    /// when there is no axis.
    /// </summary>
    public void OffsetCaliper(double lowOffsetInPix, double highOffsetInPix,
      double panoffsetX, double panoffsetY, ref bool swapPlace)
    {
      if (ReferentAxis == null)
      {
        return;
      }
      swapPlace = false;
      bool offsetTogether = false;      // whether offset together

      // Zero marks an edge that did not move, so a joint drag with one zero delta is treated as a
      // single-edge move.
      if ((lowOffsetInPix != 0) && (highOffsetInPix != 0))
      {
        offsetTogether = true;
      }

      Point startPt = ReferentAxis.StartPoint;
      Point endPt = ReferentAxis.EndPoint;
      if (MeasurementType == ChartMeasurementType.ChartCaliperX)
      {
        double lowPos = startPt.X + lowPosition;
        double highPos = startPt.X + highPosition;

        lowPos += lowOffsetInPix;
        highPos += highOffsetInPix;
        // In a joint drag, passing the left limit (StartPoint.X shifted by the pan) cancels the
        // high edge's move, and passing the right limit cancels the low edge's move; a single-edge
        // move is not limited here.
        if (lowPos < startPt.X - panoffsetX)
        {
          if (offsetTogether)
          {
            highPos -= highOffsetInPix;
          }
        }
        if (highPos > endPt.X - panoffsetX)
        {
          if (offsetTogether)
          {
            lowPos -= lowOffsetInPix;
          }
        }

        lowPosition = lowPos - startPt.X;
        highPosition = highPos - startPt.X;

        // Edges that crossed are swapped so that low stays below high. Example: low 50 and high 60
        // with low dragged +20 give 70 and 60, so low becomes 60, high becomes 70 and swapPlace is
        // set.
        if (lowPosition > highPosition)
        {
          double temp = highPosition;
          highPosition = lowPosition;
          lowPosition = temp;

          swapPlace = true;
        }

        // Writing through the properties raises the LowValue and HighValue change events and
        // recomputes the pixel positions from the new values.
        LowValue = ReferentAxis.GetValueFromPixelCoordinate(lowPosition);
        HighValue = ReferentAxis.GetValueFromPixelCoordinate(highPosition);

      }
      else if (MeasurementType == ChartMeasurementType.ChartCaliperY)
      {
        // Screen Y grows downward, so the positions are turned into absolute Y measured from
        // EndPoint.Y before the deltas are added.
        double lowPos = endPt.Y - lowPosition;
        double highPos = endPt.Y - highPosition;

        lowPos += lowOffsetInPix;
        highPos += highOffsetInPix;
        // A high edge that goes below EndPoint.Y (shifted by the pan) always loses its move, and
        // the low edge loses its move too in a joint drag; the other two checks cancel only the
        // partner edge's move in a joint drag.
        if (highPos > endPt.Y - panoffsetY)
        {
          highPos -= highOffsetInPix;

          if (offsetTogether)
          {
            lowPos -= lowOffsetInPix;
          }
        }
        if (highPos < startPt.Y - panoffsetY)
        {
          if (offsetTogether)
          {
            lowPos -= lowOffsetInPix;
          }
        }
        if (lowPos > endPt.Y - panoffsetY)
        {
          if (offsetTogether)
          {
            highPos -= highOffsetInPix;
          }
        }

        lowPosition = endPt.Y - lowPos;
        highPosition = endPt.Y - highPos;

        if (lowPosition > highPosition)
        {
          double temp = highPosition;
          highPosition = lowPosition;
          lowPosition = temp;

          swapPlace = true;
        }

        LowValue = ReferentAxis.GetValueFromPixelCoordinate(lowPosition);
        HighValue = ReferentAxis.GetValueFromPixelCoordinate(highPosition);
      }
    }

    /// <summary>
    /// Slides the connector by offset pixels across the caliper lines and undoes any step that
    /// would leave the span of the Length last drawn.
    /// </summary>
    public void OffsetConnector(double offset)
    {
      if (ReferentAxis == null)
      {
        return;
      }
      Point startPt = ReferentAxis.StartPoint;

      if (MeasurementType == ChartMeasurementType.ChartCaliperX)
      {
        // The connector's absolute Y is the line top plus connectorYPosition. Example:
        // StartPoint.Y 300, Length 100, connectorYPosition 90 and offset 15 would give 305, past
        // 300, so the connector stays at 290.
        double connectorYPos = startPt.Y - Length + connectorYPosition;

        connectorYPos += offset;

        if (connectorYPos < startPt.Y - Length)
        {
          connectorYPos -= offset;
        }
        if (connectorYPos > startPt.Y)
        {
          connectorYPos -= offset;
        }

        connectorYPosition = connectorYPos - (startPt.Y - Length);
      }
      else if (MeasurementType == ChartMeasurementType.ChartCaliperY)
      {
        // For Y calipers the connector's x is held between StartPoint.X and StartPoint.X + Length
        // by the same undo rule.
        double connectorXPos = startPt.X + connectorXPosition;

        connectorXPos += offset;

        if (connectorXPos < startPt.X)
        {
          connectorXPos -= offset;
        }
        if (connectorXPos > startPt.X + Length)
        {
          connectorXPos -= offset;
        }

        connectorXPosition = connectorXPos - startPt.X;
      }
    }

    /// <summary>
    /// Sets sensArea to None first, then classifies the point. Edge lines have a 2-pixel tolerance
    /// and the low edge is checked first, so it wins where the edges overlap. Unlike DrawCaliper,
    /// no pan offset is added to the positions here.
    /// </summary>
    public bool HitTest(Point pt, ref ChartCaliperSensitiveArea sensArea)
    {
      bool isHit = false;
      sensArea = ChartCaliperSensitiveArea.None;
      if (MeasurementType == ChartMeasurementType.ChartCaliperX)
      {
        double lowPos = ReferentAxis.StartPoint.X + lowPosition;
        double highPos = ReferentAxis.StartPoint.X + highPosition;
        // Connector height as drawn: connectorYPosition below the top of the lines.
        double yPos = ReferentAxis.StartPoint.Y - Length + connectorYPosition;
        double midPos = ReferentAxis.StartPoint.X + lowPosition + (highPosition - lowPosition) / 2;

        if (pt.X >= lowPos - 2 && pt.X <= lowPos + 2)
        {
          if (pt.Y >= ReferentAxis.StartPoint.Y - Length && pt.Y <= ReferentAxis.StartPoint.Y)
          {
            sensArea = ChartCaliperSensitiveArea.LowArea;
            isHit = true;
          }
        }
        else if (pt.X >= highPos - 2 && pt.X <= highPos + 2)
        {
          if (pt.Y >= ReferentAxis.StartPoint.Y - Length && pt.Y <= ReferentAxis.StartPoint.Y)
          {
            sensArea = ChartCaliperSensitiveArea.HighArea;
            isHit = true;
          }
        }
        else if (pt.Y >= yPos - 2 && pt.Y <= yPos + 2)
        {
          // The center zone is checked before the line, so points near the dot report
          // ConnectorCenterArea rather than ConnectorLineArea.
          if (pt.X >= midPos - 3 && pt.X <= midPos + 3)
          {
            sensArea = ChartCaliperSensitiveArea.ConnectorCenterArea;
            isHit = true;
          }
          else if (pt.X >= lowPos && pt.X <= highPos)
          {
            sensArea = ChartCaliperSensitiveArea.ConnectorLineArea;
            isHit = true;
          }
        }
      }
      else if (MeasurementType == ChartMeasurementType.ChartCaliperY)
      {
        // Positions are converted to screen Y from EndPoint.Y, so highPos lies above lowPos and
        // the connector range runs from highPos down to lowPos.
        double lowPos = ReferentAxis.EndPoint.Y - lowPosition;
        double highPos = ReferentAxis.EndPoint.Y - highPosition;
        double xPos = ReferentAxis.StartPoint.X + connectorXPosition;
        double midPos = lowPos + (highPos - lowPos) / 2;

        if (pt.Y >= lowPos - 2 && pt.Y <= lowPos + 2)
        {
          if (pt.X <= ReferentAxis.StartPoint.X + Length && pt.X >= ReferentAxis.StartPoint.X)
          {
            sensArea = ChartCaliperSensitiveArea.LowArea;
            isHit = true;
          }
        }
        else if (pt.Y >= highPos - 2 && pt.Y <= highPos + 2)
        {
          if (pt.X <= ReferentAxis.StartPoint.X + Length && pt.X >= ReferentAxis.StartPoint.X)
          {
            sensArea = ChartCaliperSensitiveArea.HighArea;
            isHit = true;
          }
        }
        else if (pt.X >= xPos - 2 && pt.X <= xPos + 2)
        {
          if (pt.Y >= midPos - 3 && pt.Y <= midPos + 3)
          {
            sensArea = ChartCaliperSensitiveArea.ConnectorCenterArea;
            isHit = true;
          }
          else if (pt.Y >= highPos && pt.Y <= lowPos)
          {
            sensArea = ChartCaliperSensitiveArea.ConnectorLineArea;
            isHit = true;
          }
        }

      }
      return isHit;
    }
  }
}
