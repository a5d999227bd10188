/*
 * Holds one axis tick as a line segment between two points and draws it with the pen the caller
 * passes in; Clone builds a new tick from the same start and end points.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Data
{
  public class ChartAxisTick : ICloneable
  {
    private Point startPoint;
    private Point endPoint;

    public ChartAxisTick(Point start, Point end)
    {
      startPoint = start;
      endPoint = end;
    }

    public Point StartPoint { get { return startPoint; } set { startPoint = value; } }

    public Point EndPoint { get { return endPoint; } set { endPoint = value; } }

    public void Draw(DrawingContext dc, Pen tickPen)
    {
      dc.DrawLine(tickPen, startPoint, endPoint);
    }

    #region ICloneable 成员

    /// <summary>
    /// Point is a struct, so the copy shares no state with this tick.
    /// </summary>
    public object Clone()
    {
      return new ChartAxisTick(this.StartPoint, this.EndPoint);
    }
    #endregion
  }
}
