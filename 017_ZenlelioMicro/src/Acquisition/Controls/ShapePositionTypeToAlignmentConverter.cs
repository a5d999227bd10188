/*
 * Turns a ShapePositionType into a WPF alignment so XAML can place a marker for a shape. The
 * binding's ConverterParameter picks the axis. "horizontal" yields a HorizontalAlignment and
 * "vertical" yields a VerticalAlignment. Any other parameter yields null. The converter is one-way
 * only.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;


    /// <summary>
    /// Convert the ShapePositionType enum value to the HorizontalAlignment or VerticalAlignment value
    /// </summary>
    internal class ShapePositionTypeToAlignmentConverter : System.Windows.Data.IValueConverter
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
            // The value must be a boxed ShapePositionType. The cast runs before the parameter is
            // checked, so a null or differently typed value throws even when no parameter was
            // given.
            Zenlelio.Micro.Acquisition.Wizards.ShapePositionType shapePositionType = (Zenlelio.Micro.Acquisition.Wizards.ShapePositionType)value;

            // The parameter has to be a string. A parameter of any other type becomes null here
            // and goes down the same null path as a missing one.
            string alignmentType = parameter as string;
            if (alignmentType == null)
            {
                return null;
            }

            // The comparison is exact and case-sensitive. For example, "Horizontal" matches
            // neither branch and reaches the final null return.
            if (alignmentType == "horizontal")
            {
                switch (shapePositionType)
                {
                    case Zenlelio.Micro.Acquisition.Wizards.ShapePositionType.Left:
                        return System.Windows.HorizontalAlignment.Left;
                    case Zenlelio.Micro.Acquisition.Wizards.ShapePositionType.Right:
                        return System.Windows.HorizontalAlignment.Right;
                    default:
                        // Every type other than Left and Right is centred horizontally. For
                        // example, Top with "horizontal" yields HorizontalAlignment.Center.
                        return System.Windows.HorizontalAlignment.Center;
                }
            }

            // This branch is reached only if the parameter was not "horizontal", so the two axes
            // never mix in one call.
            if (alignmentType == "vertical")
            {
                switch (shapePositionType)
                {
                    case Zenlelio.Micro.Acquisition.Wizards.ShapePositionType.Top:
                        return System.Windows.VerticalAlignment.Top;
                    case Zenlelio.Micro.Acquisition.Wizards.ShapePositionType.Center:
                        return System.Windows.VerticalAlignment.Center;
                    case Zenlelio.Micro.Acquisition.Wizards.ShapePositionType.Bottom:
                        return System.Windows.VerticalAlignment.Bottom;
                    // Every type not listed above, such as Left or Right with "vertical", is
                    // centred vertically.
                    default:
                        return System.Windows.VerticalAlignment.Center;
                }
            }

            // A string parameter that names neither axis gives null, so the bound alignment
            // property receives null instead of a valid value.
            return null;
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
            // The converter supports only one-way bindings. A TwoWay or OneWayToSource binding
            // that writes back through it throws.
            throw new NotImplementedException("This method should never be called.");
        }

        #endregion Methods
    } // ShapePositionTypeToAlignmentConverter

} // Zenlelio.Micro.Acquisition.Controls
