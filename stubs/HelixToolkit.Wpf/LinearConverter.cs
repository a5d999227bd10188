// Stand-in for LinearConverter of HelixToolkit.Wpf (package not served): converts x to M * x + N and back.
using System;
using System.Globalization;
using System.Windows.Data;

namespace HelixToolkit.Wpf
{
    public class LinearConverter : IValueConverter
    {
        public LinearConverter()
        {
            this.M = 1;
        }

        public double M { get; set; }

        public double N { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double x = System.Convert.ToDouble(value, culture);
            return System.Convert.ChangeType(this.M * x + this.N, targetType == typeof(object) ? typeof(double) : targetType, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double y = System.Convert.ToDouble(value, culture);
            return System.Convert.ChangeType((y - this.N) / this.M, targetType == typeof(object) ? typeof(double) : targetType, culture);
        }
    }
}
