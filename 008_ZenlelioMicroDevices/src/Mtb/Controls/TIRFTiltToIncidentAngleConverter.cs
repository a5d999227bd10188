/*
 * Converts between a TIRF tilt and an incident angle in both directions by passing each value to a
 * new TIRFCalculator. In both directions null stays null and any other non-double input becomes 0.
 */
using System;
using System.Windows.Data;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
  /// <summary>
  /// Provides a converter which converts TIRFTilt to IncidentAngle values.
  /// </summary>
  public class TIRFTiltToIncidentAngleConverter : IValueConverter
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
      if (value == null)
        return null;

      // Stays 0 for any non-null value that is not a boxed double, such as a boxed int, so such
      // sources show an angle of 0.
      double convertedValue = 0;
      if (value is double)
      {
        double actualTIRFTilt = (double)value;
        // A new calculator is created for each conversion; nothing is kept between calls.
        TIRFCalculator tirfCalculator = new TIRFCalculator();
        convertedValue = tirfCalculator.CalculateIncidentAngleFromTiltEx(actualTIRFTilt);
      }

      return convertedValue;
    }

    /// <summary>
    /// Converts an incident angle back to a TIRF tilt.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Null from the target is passed back as null rather than as a tilt.
      if (value == null)
        return null;

      // A non-double target value is written back to the source as a tilt of 0.
      double convertedValue = 0;
      if (value is double)
      {
        double actualTIRFIncidentAngle = (double)value;
        TIRFCalculator tirfCalculator = new TIRFCalculator();
        convertedValue = tirfCalculator.CalculateTiltFromIncidentAngleEx(actualTIRFIncidentAngle);
      }

      return convertedValue;
    }

    #endregion
  }
}
