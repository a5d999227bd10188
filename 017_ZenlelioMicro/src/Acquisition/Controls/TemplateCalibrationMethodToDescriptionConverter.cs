/*
 * Maps each calibration method of the template wizard to a localized text that explains what the
 * user has to measure. The XAML binds a selected TemplateCalibrationMethod through this converter,
 * and the resulting string is shown as the method's description. Each method has its own resource
 * key. Methods without a case yield null, so nothing is shown for them, and writing back is not
 * supported.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using Zenlelio.Micro.Acquisition.Wizards;

    /// <summary>
    /// Convert the TemplateCalibrationMethod enum value to a description string
    /// </summary>
    internal class TemplateCalibrationMethodToDescriptionConverter : System.Windows.Data.IValueConverter
    {
        #region Methods

        /// <summary>
        /// Convert the value to the target type.
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="targetType">Target type</param>
        /// <param name="parameter">additional parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>the new value</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed without a check, so a null or non-enum value throws before the
            // switch runs. The parameter and culture arguments are ignored.
            var calibrationMethod = (TemplateCalibrationMethod)value;
            switch (calibrationMethod)
            {
                case TemplateCalibrationMethod.SearchShapeEdges:
                    // Each case passes a resource key together with the English wording for it. A
                    // new method needs both a new key and a new case here, or it falls to the
                    // default branch.
                    return Micro.Localizer.Instance.GetString(
                        "TemplateCalibrationMethodToDescriptionConverter_SearchShapeEdgesDescription",
                        "For this calibration method, dedicated edges of the three corner container have to be determined.\nThis is the most precise and extensive method.");
                case TemplateCalibrationMethod.SearchShapeCenterPoints:
                    return Micro.Localizer.Instance.GetString(
                        "TemplateCalibrationMethodToDescriptionConverter_SearchShapeCenterPointsDescription",
                        "For this calibration method, the center positions of the three corner container have to be determined.");
                case TemplateCalibrationMethod.SearchSingleShapeEdges:
                    return Micro.Localizer.Instance.GetString(
                        "TemplateCalibrationMethodToDescriptionConverter_SearchSingleShapeEdgesDescription",
                        "For this calibration method, dedicated edges of one single corner container have to be determined.\nThe container to be calibrated can be freely selected.");
                case TemplateCalibrationMethod.SearchReferencePoint:
                    return Micro.Localizer.Instance.GetString(
                        "TemplateCalibrationMethodToDescriptionConverter_SearchReferencePointDescription",
                        "For this calibration method, one single reference point on the sample carrier has to be determined.");
                // An enum value that has no case here, including any new value added later, gives
                // null. The bound text then stays empty instead of showing an error.
                default:
                    return null;
            }
        }

        /// <summary>
        /// The ConvertBack method
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="targetType">the targetType</param>
        /// <param name="parameter">the parameter</param>
        /// <param name="culture">the culture</param>
        /// <returns>the new value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way only. A binding that writes back through it throws.
            throw new NotImplementedException("This method should never be called.");
        }

        #endregion Methods
    } // TemplateCalibrationMethodToDescriptionConverter

} // Zenlelio.Micro.Acquisition.Controls
