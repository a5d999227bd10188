/*
 * Multi-value converters that split the editor window's width between the ROI image column and the
 * timeline. Both take the render width first and a two-images flag second. With two images, the
 * ROI column gets a third and the timeline two thirds minus 100. With one image, the ROI column
 * gets zero and the timeline the whole width minus 100.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Acquisition.Windows {
    public class TLEWindowROIGridLengthConverter : IMultiValueConverter {
        /// <summary>
        /// Shared instance for XAML bindings; the converter keeps no state, so one instance serves
        /// every binding.
        /// </summary>
        public static TLEWindowROIGridLengthConverter Instance = new TLEWindowROIGridLengthConverter();

        /// <summary>
        /// Converts values
        /// </summary>
        /// <param name="value">Value[0] : drawing region render width;
        ///                     Value[1] : two images or one 
        ///                     </param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture) {
            // When no application is running, or it is not a ZenApplication, the method returns
            // the boolean false and computes no length.
            if (System.Windows.Application.Current == null || System.Windows.Application.Current.GetType() != typeof(ZenApplication)) {
                return false;
            }
            // value[1] must be a bool and value[0] a double; any other types give UnsetValue.
            if (!(value[1] is bool) || !(value[0] is double)) {
                return DependencyProperty.UnsetValue;
            }
            bool is2Images = (bool)value[1];
            double totallength = (double)value[0];
            GridLength ROIsLength = new GridLength(0d);

            if (is2Images) {
                // Example: a width of 900 with two images gives an ROI column 300 wide.
                ROIsLength = new GridLength(totallength / 3);
            }
            return ROIsLength;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException("Cannot convert back");
        }
    }

    public class TLEWindowTLEGridLengthConverter : IMultiValueConverter {
        public static TLEWindowTLEGridLengthConverter Instance = new TLEWindowTLEGridLengthConverter();
        
        /// <summary>
        /// Converts values
        /// </summary>
        /// <param name="value">Value[0] : drawing region render width;
        ///                     Value[1] : two images or one 
        ///                     </param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture) {
            if (System.Windows.Application.Current == null || System.Windows.Application.Current.GetType() != typeof(ZenApplication)) {
                return false;
            }
            if (!(value[1] is bool) || !(value[0] is double)) {
                return DependencyProperty.UnsetValue;
            }
            bool is2Images = (bool)value[1];
            double totallength = (double)value[0];
            GridLength TLELength = new GridLength(0d);
            if (is2Images) {
                // Example: a width of 900 gives 900 / 3 * 2 - 100 = 500 with two images, and 900 -
                // 100 = 800 with one. Together with the ROI column, 100 of the width stays
                // unassigned, unless the length would fall below 0; it is then held at 0.
                TLELength = new GridLength(Math.Max(0d, (totallength / 3) * 2 - 100d));
            } else {
                TLELength = new GridLength(Math.Max(0d, totallength - 100d));
            }

            return TLELength;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
