/*
 * Turns five bound values into a DrawingBrush for the progress bar: a brush, an indeterminate flag
 * and three doubles, the fifth only type-checked. Wrong count, null or wrongly typed values, or a
 * non-positive, infinite or NaN size give null. Otherwise the brush is sized exactly to the given
 * size and holds a drawing only when not indeterminate. ConvertBack is unsupported.
 */
namespace Zenlelio.Micro.Controls
{
  using System;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Data;
  using System.Globalization;

  /// <summary>
  /// Converter for the extended progress bar.
  /// </summary>
  public class ExtendedProgressBarBrushConverter : IMultiValueConverter
  {

    /// <summary>
    /// Converts a set of values to a brush.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      Type doubleType = typeof(double);
      if (values == null || values.Length != 5 ||
          values[0] == null || values[1] == null || values[2] == null || values[3] == null || values[4] == null ||
          !(typeof(Brush).IsAssignableFrom(values[0].GetType())) || !(typeof(bool).IsAssignableFrom(values[1].GetType())) ||
          !(doubleType.IsAssignableFrom(values[2].GetType())) || !(doubleType.IsAssignableFrom(values[3].GetType())) || !(doubleType.IsAssignableFrom(values[4].GetType())))
      {
        return null;
      }

      // FindResource throws if "B19" is missing, so the key must resolve even when indeterminate.
      Brush indeterminatBackground = Application.Current.FindResource("B19") as Brush;
      Brush normalBackground = values[0] as Brush;
      bool isIndeterminate = (bool)values[1];
      // Despite the names, values[2] acts as the rectangle's width and values[3] as its height.
      double left = (double)values[2];
      double width = (double)values[3];

      const double left_Offset = 0; 

      if (left <= 0 || double.IsInfinity(left) || double.IsNaN(left) || width <= 0 || double.IsInfinity(width) || double.IsNaN(width))
      {
        return null;
      }

      // With equal absolute Viewport and Viewbox, one drawing unit maps to one unit on screen,
      // with no scaling or tiling.
      DrawingBrush brush = new DrawingBrush() { Viewport = new Rect(0, 0, left, width), Viewbox = new Rect(0, 0, left, width) };
      brush.ViewportUnits = brush.ViewboxUnits = BrushMappingMode.Absolute;
      brush.TileMode = TileMode.None;
      brush.Stretch = Stretch.None;

      DrawingGroup drawingGroup = new DrawingGroup();
      DrawingContext dc = drawingGroup.Open();

      // When indeterminate nothing is drawn and the brush stays transparent.
      if (!isIndeterminate)
      {
        dc.DrawRectangle(indeterminatBackground, null, new Rect(left_Offset, 0, left, width));
        // For 100 by 20, the inner rectangle is 99 by 19, leaving a one-unit "B19" edge on the
        // right and bottom. Math.Max keeps sizes below 1 at zero.
        dc.DrawRectangle(normalBackground, null, new Rect(left_Offset, 0, Math.Max(0, left - 1), Math.Max(0, width - 1)));
      }

      dc.Close();

      brush.Drawing = drawingGroup;

      return brush;
    }

    /// <summary>
    /// Converts the given brush back to a set of values (unsupported).
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      return null;
    }    
  }
}
