/*
 * Provides three one-way WPF value converters for the export screens: a count-against-threshold
 * visibility test, and text forms of an image count and a movie duration. Each casts the bound
 * value directly, so the source must be a boxed int or long respectively, and any other type
 * throws. ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.Processing.ViewModels
{
    #region DimOrderCountToVisibilityConverter

    class DimOrderCountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int count = (int)value;

            int visiblityCount;
            // The threshold comes from the ConverterParameter string. With parameter "3", a count
            // of 2 collapses and a count of 3 or more shows. A missing or non-numeric parameter
            // always collapses.
            if (parameter is string && int.TryParse(parameter as string, out visiblityCount) == true)
            {
                if (count >= visiblityCount)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Converter does not expect to convert back");
        }
    } 

    #endregion

    #region ImageCountToStringConverter

    class ImageCountToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long imageCount = (long)value;
            // Negative counts show "--". Otherwise digits are grouped using the current culture,
            // for example 1234567 as "1,234,567" in English.
            if (imageCount < 0)
                return "--";
            return string.Format("{0:#,0}", imageCount);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Converter does not expect to convert back");
        }
    } 

    #endregion

    #region MovieDurationToStringConverter

    class MovieDurationToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long durationInMs = (long)value;
            // Negative durations show "--". Otherwise the short general TimeSpan form is used, for
            // example 61500 ms as "0:01:01.5" in English.
            if (durationInMs < 0)
                return "--";

            var timeSpan = TimeSpan.FromMilliseconds(durationInMs);  
            var result = timeSpan.ToString(@"g");

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Converter does not expect to convert back");
        }
    } 

    #endregion
}
