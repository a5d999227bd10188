// Stand-in for ForwardOnlyConverterBase of the absent control library Zenlelio.Micro.CoreControls: base of value converters that convert one way only.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zenlelio.Micro.CoreControls.Converters
{
    /// <summary>
    /// An IValueConverter whose ConvertBack is not supported.
    /// </summary>
    public abstract class ForwardOnlyConverterBase : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException(GetType().Name + " converts one way only.");
        }
    }
}
