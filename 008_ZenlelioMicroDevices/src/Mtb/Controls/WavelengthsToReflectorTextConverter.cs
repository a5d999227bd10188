/*
 * Builds a short reflector label from a low and a high wavelength in a multi-binding. It gives "BS
 * low" when only low is positive, "LP low" when high is above 4000, "BP low - high" for any other
 * positive pair, and empty text in every other case.
 */
using System;
using System.Windows.Data;
using System.Text;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
  public class WavelengthsToReflectorTextConverter : IMultiValueConverter
  {
    #region IMultiValueConverter Members

    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (values == null || values.Length == 0)
        return null;

      // -1 marks a value that is missing or is neither a double nor an int, such as a string.
      double low = -1;
      if (values.Length > 0)
        if (values[0] is double || values[0] is int)
          low = System.Convert.ToDouble(values[0]);

      double high = -1;
      if (values.Length > 1)
        if (values[1] is double || values[1] is int)
          high = System.Convert.ToDouble(values[1]);

      StringBuilder builder = new StringBuilder();

      // A low value of 0 counts as missing, so 0 with any high value gives empty text.
      if (low > 0 && high < 0)
      {
        builder.Append("BS ");
        builder.Append(low);
      }
      else if (low > 0 && high > 0)
      {
        // Examples: 500/-1 gives "BS 500", 500/5000 gives "LP 500", and 500/550 gives "BP 500 -
        // 550". Numbers are formatted with the thread's current culture.
        if (high > 4000)
        {
          builder.Append("LP ");
          builder.Append(low);
        }
        else
        {
          builder.Append("BP ");
          builder.Append(low);
          builder.Append(" - ");
          builder.Append(high);
        }
      }
      else if (low < 0 && high < 0)
      {
        // -1/-1 -> nothing displayed
        return string.Empty;
      }

      // Cases not matched above, such as a negative low with a positive high, leave the builder
      // empty and return "".
      return builder.ToString();
    }

    #endregion

    #region IMultiValueConverter Members

    /// <summary>
    /// One-way only; writing a value back through this converter throws.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
