/*
 * Turns a frame size into a height that keeps its aspect ratio for the width given as the
 * converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
  public class MaxFrameSizeToScaledHeightConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      System.Windows.Size size = (System.Windows.Size) value;
      // A parameter of "200" with a size of 2000 x 1000 gives 200 / 2 = 100.
      return double.Parse(parameter as string) / (size.Width / size.Height);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value;
    }
  }
}
