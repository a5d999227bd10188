/*
 * Scales a percentage to a bar height between 2 and 10; all XAML uses share one instance through
 * the markup extension.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
  /// <summary>
  /// Provides a converter which scales a value in the range 0 to 100 to a height between MinHeight and MaxHeight.
  /// </summary>
  public class WavelengthToHeightConverter : MarkupExtension, IValueConverter
  {
    /// <summary>
    /// Also the result for null or non-double input.
    /// </summary>
    private const double MinHeight = 2.0;
    private const double MaxHeight = 10.0;

    /// <summary>
    /// Shared by every XAML use; Convert reads only constants.
    /// </summary>
    static WavelengthToHeightConverter converter;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      if (converter == null)
        converter = new WavelengthToHeightConverter();

      return converter;
    }


    #region IValueConverter Members
    /// <summary>
    /// Converts a value. 
    /// </summary>
    /// <param name="value"> The value produced by the binding source.</param>
    /// <param name="targetType">The type of the binding target property.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value. If the method returns null, the valid null value is used.
    /// </returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      double returnValue = MinHeight;

      // Computes value × 10 / 100, then clamps it: 50 gives 5, 10 gives 1 raised to 2, and 150
      // gives 15 capped at 10. A boxed int is not a double, so it gets 2.
      if (value != null && value is double)
        returnValue = Math.Max(MinHeight, Math.Min((double)value * MaxHeight / 100.0, MaxHeight));

      return returnValue;
    }

    /// <summary>
    /// Not implemented
    /// </summary>
    /// <param name="value"> The value that is produced by the binding target.</param>
    /// <param name="targetType">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// An array of values that have been converted from the target value back to the source values.
    /// </returns>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return new NotImplementedException();
    }

    #endregion
  }




}
