/*
 * Lets the UI assign a PixelPositionInfo to a Point3D function property; the info is kept for
 * reading back and a 3D point built from it goes into the wrapped property.
 */
using System;
using System.Windows.Media.Media3D;
using CyriTix.View;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  internal sealed class Point3dPropertyAdapter : FunctionPropertyWrapperBase
  {
    public Point3dPropertyAdapter(IFunctionProperty pointProperty) : base(pointProperty)
    {
      base.Value = default(Point3D);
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
          // Example: X 12, Y 40 and Bounds.StartZ 3 give Point3D(12, 40, 3); null gives (0, 0, 0).
          base.Value = newInfo != null
                         ? new Point3D(newInfo.X, newInfo.Y, newInfo.Bounds.StartZ)
                         : default(Point3D);
          info = newInfo;
        }
      }
    }

    PixelPositionInfo info;
  }
}
