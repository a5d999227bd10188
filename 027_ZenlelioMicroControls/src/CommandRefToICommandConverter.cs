/*
 * Turns a string binding value into the entry stored under that string in
 * ObbevikApplication.Current.RoutedCommands. A null value or any non-string value gives null
 * instead.
 */
using System;
using System.Windows.Data;
using Zenlelio.Micro.App;
using System.Globalization;

namespace Zenlelio.Micro.Controls
{
    public class CommandRefToICommandConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // The exact-type check means only a real string reaches the lookup, so other values
            // are never converted through ToString.
            if (value.GetType() != typeof(string))
                return null;

            // A name missing from RoutedCommands fails as its indexer does.
            return ObbevikApplication.Current.RoutedCommands[value.ToString()];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
