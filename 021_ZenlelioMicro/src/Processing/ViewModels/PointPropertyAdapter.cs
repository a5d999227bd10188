/*
 * Lets the UI assign a PixelPositionInfo to a 2D Point function property; the info is kept for
 * reading back and its X and Y go into the wrapped property.
 */
using System;
using System.Windows;
using CyriTix.View;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  internal sealed class PointPropertyAdapter : FunctionPropertyWrapperBase
  {
    public PointPropertyAdapter(IFunctionProperty pointProperty) : base(pointProperty)
    {
      base.Value = default(Point);
    }

    public override Type PropertyType
    {
      get { return typeof (PixelPositionInfo); }
    }

    public override object Value
    {
      get { return info; }
      set
      {
        if (!ReferenceEquals(info, value))
        {
          var newInfo = ((PixelPositionInfo) value);
          // Null resets the point to (0, 0); assigning the same info instance again is skipped
          // above.
          base.Value = newInfo != null ? new Point(newInfo.X, newInfo.Y) : default(Point);
          info = newInfo;
        }
      }
    }

    PixelPositionInfo info;
  }
}
