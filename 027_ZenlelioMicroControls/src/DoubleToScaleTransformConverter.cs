/*
 * A binding converter that turns one double into a uniform ScaleTransform with equal X and Y
 * factors. Converting back reads only the X factor of a ScaleTransform. Any other value gives
 * null.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;


namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Converts a double value into a ScaleTransform
    /// </summary>
    public class DoubleToScaleTransformConverter : IValueConverter
    {
        #region Methods


		public Object Convert(Object value,
								System.Type targetType,
								Object parameter,
								CultureInfo culture)
		{
            // The incoming value must be a boxed double. An int or a null cannot be unboxed here
            // and throws. For example, 1.5 becomes a transform scaling both axes by 1.5.
            return new ScaleTransform((double)value, (double)value);
        }

		public Object ConvertBack(Object value,
									System.Type targetType,
									Object parameter,
									CultureInfo culture)
		{
            ScaleTransform transform = value as ScaleTransform;
            if (transform == null)
            {
                return null;
            }
            // Only ScaleX is returned. Convert always sets both factors to the same value, but a
            // ScaleY set elsewhere is discarded.
            return transform.ScaleX;
        }

        #endregion
    }
}
