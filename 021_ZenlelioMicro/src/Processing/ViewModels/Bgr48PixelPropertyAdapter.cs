/*
 * Wraps a Bgr48Pixel function property so the UI can assign a PixelPositionInfo. The setter keeps
 * the info for reading back and writes the RGB pixel extracted from it into the wrapped property,
 * which starts out as the default pixel.
 */
using System;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  internal sealed class Bgr48PixelPropertyAdapter : FunctionPropertyWrapperBase
  {
    public Bgr48PixelPropertyAdapter(IFunctionProperty pointProperty) : base(pointProperty)
    {
      base.Value = default(Bgr48Pixel);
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
        // Assigning the same instance again does nothing.
        if (!ReferenceEquals(info, value))
        {
          var newInfo = ((PixelPositionInfo) value);
          base.Value = newInfo.ExtractRgbPixelInfo();
          info = newInfo;
        }
      }
    }

    PixelPositionInfo info;
  }
}
