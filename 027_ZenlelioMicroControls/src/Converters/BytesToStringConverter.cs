/*
 * Formats a byte count for WPF bindings as a short size string, choosing the largest 1024-based
 * unit the value reaches. ConvertBack hands the value back unchanged.
 */
using System;

using System.Windows;
using System.Windows.Data;


namespace Zenlelio.Micro.Controls.Converters
{
    public class BytesToStringConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null shows as a dash and a NaN double as the text NaN, before any numeric conversion
            // is tried.
            if (value == null)
            {
                return "-";
            }
            else if ((value is Double) && Double.IsNaN((Double)value))
            {
                return "NaN";
            }

            double byteText = Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToDouble(value);

            string resultText;
            // Units step by 1024 and show fewer decimals as they shrink: 3,000,000 bytes is 2.86
            // MB, which N0 shows as 3 MB.
            if (byteText >= (1024.0 * 1024 * 1024 * 1024))
            {
                Double s = byteText / (1024.0 * 1024 * 1024 * 1024);
                resultText = s.ToString("N2") + " TB";
            }
            else if (byteText >= (1024 * 1024 * 1024))
            {
                Double s = byteText / (1024 * 1024 * 1024);
                resultText = s.ToString("N1") + " GB";
            }
            else if (byteText >= (1024 * 1024))
            {
                Double s = byteText / (1024 * 1024);
                resultText = s.ToString("N0") + " MB";
            }
            else if (byteText >= 1024)
            {
                // kB also uses N0, so 2,500 bytes shows as 2 kB.
                resultText = (byteText / 1024).ToString("N0") + " kB";
            }
            else if (byteText > 1)
            {
                resultText = byteText.ToString("N0") + " Bytes";
            }
            else
            {
                // Zero, exactly one byte and negative values all fall through to the dash.
                resultText = "-";
            }
            return resultText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
