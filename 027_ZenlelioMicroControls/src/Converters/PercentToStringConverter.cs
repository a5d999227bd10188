/*
 * Turns a number into a whole-percent label by clamping it to 0..100 and formatting it without
 * decimals in en-US, so 42.6 gives "43 %" and 250 gives "100 %".
 */
namespace Zenlelio.Micro.Controls.Converters
{
	using System;
	using System.Windows.Data;
	using Zenlelio.Micro.Utilities;
	using System.Globalization;

	public class PercentToStringConverter : IValueConverter
    {
        #region IValueConverter Member

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dblValue = ObjectToConverters.ObjectToDouble(value);
            if (dblValue < 0)
            {
                dblValue = 0;
            }
            else if (dblValue > 100)
            {
                dblValue = 100;
            }
            // NaN fails both comparisons, so it stays unclamped and prints as NaN; the fixed
            // culture ignores the culture argument.
            return string.Format("{0} %", (dblValue).ToString("N0",new CultureInfo("en-US")));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        #endregion
    }

}
