/*
 * Binding converters between the invariant-culture text that holds parameter values and the int,
 * bool and double values that screen controls use. The log converter maps text to ln(value) times
 * 1000 and back with exp(x/1000), the same scale the minimum and maximum accessors publish, so a
 * slider's value and its limits agree. Each Convert casts its input to string and each ConvertBack
 * unboxes to an exact type, so an input of another type throws InvalidCastException.
 */
using System;
using System.Windows.Data;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    internal class ParameterToInt32Converter : IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            return PropertyConverter.GetInt32FromString((string)value, 0);
		}

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            return PropertyConverter.GetInvariantStringFromInt32((int)value);
		}
	}

    internal class ParameterToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return PropertyConverter.GetBooleanFromString((string)value, false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return PropertyConverter.GetInvariantStringFromBoolean((bool)value);
        }
    }

    internal class ParameterToLogDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unlike ParameterToDoubleConverter, the default here is 1, which maps to 0 on the log
            // scale. Values below 1e-20, including 0, are clamped so Math.Log stays finite.
            double doubleValue = PropertyConverter.GetDoubleFromInvariantString((string)value, 1);
            if (doubleValue < 1e-20)
            {
                doubleValue = 1e-20;
            }
            doubleValue = Math.Log(doubleValue) * 1000;
            return doubleValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double doubleValue = (double)value;
            // Example: 2302.585 becomes exp(2.302585), about 10, which undoes Convert.
            doubleValue = Math.Exp(doubleValue * 0.001);
            return PropertyConverter.GetInvariantStringFromDouble(doubleValue);
        }
    }

    internal class ParameterToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return PropertyConverter.GetDoubleFromInvariantString((string)value, 0.0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return PropertyConverter.GetInvariantStringFromDouble((double)value);
        }
    }
}
