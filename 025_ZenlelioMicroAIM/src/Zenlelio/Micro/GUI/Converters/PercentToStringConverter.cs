/*
 * Turns a bound numeric value into display text such as "43 %".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zenlelio.Micro.GUI.Converters
{
	/// <summary>
	/// Formats a value as a whole-number percentage clamped to 0..100.
	/// </summary>
	public class PercentToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double percent = Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToDouble(value);
			if (percent < 0)
			{
				percent = 0;
			}
			else if (percent > 100)
			{
				percent = 100;
			}
			// N0 rounds to a whole number using the current thread's culture rather than the
			// culture argument: 42.6 gives "43 %", and 250 is clamped to "100 %".
			return string.Format("{0} %", percent.ToString("N0"));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
	}
}
