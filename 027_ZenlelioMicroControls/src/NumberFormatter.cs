/*
 * A WPF converter that shows numbers with a fixed en-US format and parses text back to double, so
 * a dot is always the decimal separator whatever culture the binding passes in.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;

//odnośnik do obsługi problemów z kropkami w wyświetlaniu
// link
// http://stackoverflow.com/questions/3639414/convert-double-with-cultureinfo-en-us-to-double


//odnośnik do formatowanie double do stringa
// link
// http://msdn.microsoft.com/pl-pl/library/dwhawy9k.aspx


namespace Zenlelio.Micro.Controls
{
    public class NumberFormatter : IValueConverter
    {
        public  object Convert(
            object value,   Type targetType,
            object parameter, 
            CultureInfo cultureInfo)
        {
            Object myObject;

            try
            {
                // The parameter is a .NET format string, so "F2" turns 3.14159 into "3.14". A
                // non-string parameter leaves the format null, which gives the general format.
                myObject = (System.Convert.ToDouble(value)).ToString(parameter as string, new CultureInfo("en-US"));
            }
            catch (Exception)
            {
                // A value that cannot become a double is shown unchanged.
                return value;
            }

            return myObject;
        }

        public object ConvertBack(
            object value, Type targetType,
            object parameter,
            CultureInfo cultureInfo)
        {
            Double myDouble = 0;

            // NumberStyles.Float accepts a sign, exponent and surrounding spaces but no thousands
            // separators, so "1,5" fails and null is returned.
            if (Double.TryParse(value.ToString(), NumberStyles.Float, 
                new CultureInfo("en-US"), out myDouble))
            {
                return myDouble;
            }
            else { return null;}
            
        }
    }
}
