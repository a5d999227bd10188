// Stand-in for ConverterChain of the absent control library Zenlelio.Micro.CoreControls: a value converter that runs its converters one after the other.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Zenlelio.Micro.CoreControls.Converters
{
    /// <summary>
    /// Hands the value through each converter in the order they were added; every converter gets the
    /// same parameter. ConvertBack runs the chain backwards.
    /// </summary>
    public class ConverterChain : IValueConverter
    {
        private readonly List<IValueConverter> converters = new List<IValueConverter>();

        public IList<IValueConverter> Converters
        {
            get { return converters; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = value;
            for (int i = 0; i < converters.Count; i++)
            {
                Type stepType = i == converters.Count - 1 ? targetType : typeof(object);
                result = converters[i].Convert(result, stepType, parameter, culture);
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = value;
            for (int i = converters.Count - 1; i >= 0; i--)
            {
                Type stepType = i == 0 ? targetType : typeof(object);
                result = converters[i].ConvertBack(result, stepType, parameter, culture);
            }

            return result;
        }
    }
}
