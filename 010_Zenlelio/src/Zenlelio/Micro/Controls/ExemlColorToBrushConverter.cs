/*
 * Turns an RgbColor value into a SolidColorBrush for display and returns null for anything else,
 * including null. The constructor is private, so the one shared instance is reached through
 * Instance.
 */
using System;
using System.Windows.Data;
using Purl.Net.Exeml.Color;
using System.Windows.Media;
using Zenlelio.Micro.CoreControls.Converters;

namespace Zenlelio.Micro.Controls
{
  [ValueConversion(typeof(RgbColor), typeof(Brush))]
  public sealed class ExemlColorToBrushConverter : ForwardOnlyConverterBase
  {
    private static readonly ExemlColorToBrushConverter instance = new ExemlColorToBrushConverter();
    private ExemlColorToBrushConverter()
    { }
    public static ExemlColorToBrushConverter Instance
    {
      get { return instance; }
    }

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      Brush result = null;
      if(value is RgbColor)
      {
        result = new SolidColorBrush(RgbColor.ToColor((RgbColor)value));
      }
      return result;
    }
  }
}
