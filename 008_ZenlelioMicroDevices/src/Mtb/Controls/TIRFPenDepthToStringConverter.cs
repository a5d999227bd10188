/*
 * Formats a penetration depth for display. Doubles from 0 to 500 become the number followed by "
 * nm", any other double becomes "EPI", and non-double input gives empty text.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
  /// <summary>
  /// Provides a converter which converts TIRFPenDepth to strings.
  /// </summary>
  public class TIRFPenDepthToStringConverter : IValueConverter
  {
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
      // Null input yields null, so the binding shows nothing.
      if (value == null)
        return null;

      StringBuilder builder = new StringBuilder();
      if (value is double)
      {
        // The range is inclusive. For example, 120.5 gives "120.5 nm", while -1 or 600 give "EPI".
        // The number is formatted with the thread's current culture, not the culture argument.
        if (((double)value) >= 0 && ((double)value) <= 500)
        {
          builder.Append(value.ToString());
          builder.Append(" nm");
        }
        else
        {
          builder.Append("EPI");
        }
      }

      // The built text is returned; for a non-double value it is empty.
      return builder.ToString();
    }

    /// <summary>
    /// Not Implemented
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return new NotImplementedException();
    }
    #endregion
  }

}
