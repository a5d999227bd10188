/*
 * Maps a calibration flag to localized status text. Only a boxed true gives the calibrated text;
 * every other non-null value gives the not-calibrated text.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
  /// <summary>
  /// Provides a converter which converts TIRFCalibrated to localized strings.
  /// </summary>
  public class TIRFCalibrationStateToMessageConverter : IValueConverter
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
      // Null input yields null, so the binding shows no status at all.
      if (value == null)
        return null;

      StringBuilder builder = new StringBuilder();    
      // The not-calibrated text is written first as the default, so every value other than true
      // ends up with this message.
      builder.Append(Localizer.Instance.GetString("TIRFControl_MessageIsNotCalibrated", "Not Calibrated"));

      // Only a boxed bool equal to true switches the text; false, the string "True" or any other
      // type keep the default.
      if (value is bool && ((bool)value).Equals(true))
      {
        builder.Clear();
        builder.Append(Localizer.Instance.GetString("TIRFControl_MessageIsCalibrated", "Calibrated"));
      }

      // The built text is returned.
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
