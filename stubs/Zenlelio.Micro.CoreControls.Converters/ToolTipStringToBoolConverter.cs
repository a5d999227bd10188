// Stand-in for ToolTipStringToBoolConverter of the absent control library Zenlelio.Micro.CoreControls: true when a tooltip text is there to show.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zenlelio.Micro.CoreControls.Converters
{
    public class ToolTipStringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
