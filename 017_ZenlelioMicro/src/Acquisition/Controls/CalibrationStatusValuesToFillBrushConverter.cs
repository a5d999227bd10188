/*
 * Picks the fill colour for a calibration-status marker from two flags that a MultiBinding
 * supplies. The first flag says whether calibration applies to the item and the second says
 * whether it is done. The three brushes are static, frozen and shared by every converter instance.
 * If either flag is missing or is not a bool, the converter returns null.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Convert the calibration enabled and calibrated flags to a fill brush
    /// </summary>
    internal class CalibrationStatusValuesToFillBrushConverter : System.Windows.Data.IMultiValueConverter
    {
        #region Fields

        /// <summary>Gets the brush for not calibration required</summary>
        private static readonly Brush noneBrush = Brushes.Transparent;

        /// <summary>Gets the brush for calibration done</summary>
        private static readonly Brush calibratedBrush = (Brush)new SolidColorBrush(Color.FromRgb(40, 170, 40)).GetAsFrozen();

        /// <summary>Gets the brush for calibration required</summary>
        private static readonly Brush calibrationRequiredBrush = (Brush)new SolidColorBrush(Color.FromRgb(180, 180, 77)).GetAsFrozen();

        #endregion Fields

        #region Methods

        /// <summary>
        /// Convert the value to the target type.
        /// </summary>
        /// <param name="values">values to be converted</param>
        /// <param name="targetType">Target type</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>the new value</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The order of values matters: index 0 is the enabled flag and index 1 is the
            // calibrated flag. Values beyond index 1 are ignored. Unset or null values, such as
            // DependencyProperty.UnsetValue, fail the bool test.
            if ((values != null) && (values.Length > 1) && (values[0] is bool) && (values[1] is bool))
            {
                bool isCalibrationEnable = (bool)values[0];
                bool isCalibrated = (bool)values[1];

                // Worked cases: (true, true) gives the calibrated brush, and (true, false) gives
                // the calibration-required brush. With false first, the second flag is ignored, so
                // (false, true) gives the transparent brush.
                if (isCalibrationEnable)
                {
                    if (isCalibrated)
                    {
                        return calibratedBrush;
                    }

                    return calibrationRequiredBrush;
                }

                return noneBrush;
            }

            // Null is returned while any bound value is unavailable, for example before the data
            // context is set, so the target fill stays unset.
            return null;
        }

        /// <summary>
        /// The ConvertBack method
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="targetTypes">the targetTypes</param>
        /// <param name="parameter">the parameter</param>
        /// <param name="culture">the culture</param>
        /// <returns>the new value</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter is one-way only. A binding that writes back through it throws.
            throw new NotImplementedException("This method should never be called.");
        }

        #endregion Methods
    } // CalibrationStatusValuesToFillBrushConverter

} // Zenlelio.Micro.Acquisition.Controls
