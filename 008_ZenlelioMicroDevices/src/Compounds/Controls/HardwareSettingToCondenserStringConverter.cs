/*
 * Builds a one-line condenser summary from a HardwareSetting: the contrast changer name, the
 * aperture stop position and the front lens state, in that order and separated by ", ". Each part
 * appears only when its parameter is found in the setting, so a partial setting yields a shorter
 * text. Anything that is not a HardwareSetting, including null, gives an empty string.
 */
using System;
using System.Text;
using System.Windows.Data;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// Convert <see cref="Zenlelio.Micro.Devices.HardwareSetting"/> to condenser string
    /// </summary>
    public class HardwareSettingToCondenserStringConverter : IValueConverter
    {
        #region Public Methods
        /// <summary>
        /// Converts a <see cref="Zenlelio.Micro.Devices.HardwareSetting"/> to a condenser string
        /// </summary>
        /// <param name="value">The HardwareSetting with condenser stuff</param>
        /// <param name="targetType">The type of the target property, as a <see cref="System.Type"/> object.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>a <see cref="System.String"/> value</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var hardwareSetting = value as HardwareSetting;
            if (hardwareSetting == null)
            {
                return string.Empty;
            }
            // Find looks a parameter up by component id and parameter name; a part is skipped
            // whenever its Position parameter comes back null.
            var ccpositionNameParam = hardwareSetting.Find(ComponentIds.CondenserContrastChanger, "PositionName");
            var ccpositionParam = hardwareSetting.Find(ComponentIds.CondenserContrastChanger, "Position");
            var tlApPositionParam = hardwareSetting.Find(ComponentIds.TLApertureStop, "Position");
            var cflPositionParam = hardwareSetting.Find(ComponentIds.CondenserFrontLensChanger, "Position");

            var text = new StringBuilder();
            if (ccpositionParam != null)
            {
                // The contrast changer name is derived from the stored PositionName value and the
                // position, which is parsed from its string with 0 passed as the second argument.
                text.Append(Condenser.GetContrastChangerName(ccpositionNameParam != null ? ccpositionNameParam.Value : null, PropertyConverter.GetInt32FromString(ccpositionParam.Value, 0)));
                text.Append(", ");
            }

            if (tlApPositionParam != null)
            {
                // The aperture position is appended as the raw stored string, with no number
                // conversion.
                text.Append(tlApPositionParam.Value);
                text.Append(", ");
            }

            // Every earlier part ends in ", " and the front lens state comes last, so when it is
            // missing the trailing separator is cut. Example: contrast "A" and aperture "12" only
            // gives "A, 12, ", then "A, 12". With nothing found, the text stays empty and the
            // length check skips the removal.
            if (cflPositionParam != null)
            {
                text.Append(Condenser.GetFrontLensState(PropertyConverter.GetInt32FromString(cflPositionParam.Value, 0)));
            }
            else if (text.Length >= 2)
            {
                text.Remove(text.Length - 2, 2); // remove unnsecessary ", "
            }
            return text.ToString();
        }

        /// <summary>
        /// Subclasses should override this method to implement the logic for tranforming from the target value to the source value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target. For example, a diameter.</param>
        /// <param name="targetType">The type to convert to.  For example, a string</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// The new value of the diameter for the source property. 
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new NotImplementedException();
        }
        #endregion Public Methods
    }
}
