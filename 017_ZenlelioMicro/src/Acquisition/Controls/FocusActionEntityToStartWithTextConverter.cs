/*
 * Turns a focus action into the "start with" drop-down text by placing the action's localized name
 * into a localized "Start with {0}" format. GetLocalizedString is internal and static so the "run
 * every" converter can build its texts from the same action names.
 */
using System;
using System.Globalization;
using Zenlelio.Micro.CoreControls.Converters;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// A converter that converts a <see cref="FocusActionEntity" /> to the text displayed in the start with drop down menu.
    /// </summary>
    public sealed class FocusActionEntityToStartWithTextConverter : ForwardOnlyConverterBase
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a <see cref="FocusActionEntity" /> to the text displayed in the start with drop down menu.
        /// </summary>
        /// <param name="value">The <see cref="FocusActionEntity" />value to convert.</param>
        /// <param name="targetType">The target type ignored during the conversion.</param>
        /// <param name="parameter">The parameter ignored during the conversion.</param>
        /// <param name="culture">The culture ignored during the conversion.</param>
        /// <returns>The text displayed in in the start with drop down menu.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A direct cast, so a null or non-FocusActionEntity value throws.
            var focusActionEntity = (FocusActionEntity)value;
            var focusActionEntityText = GetLocalizedString( focusActionEntity);

            // For example, DefiniteFocus under the format "Start with {0}" reads "Start with
            // Definite Focus".
            return Localizer.Instance.GetStringFormat("LoopFocusControl_CheckBoxStartWith", "Start with {0}", focusActionEntityText);
        }

        internal static String GetLocalizedString(FocusActionEntity focusActionEntity)
        {
            // Each known action has its own resource key with an English default text.
            switch (focusActionEntity)
            {
                case FocusActionEntity.SoftwareAutofocus:
                    return Localizer.Instance.GetString("LoopFocusControl_SoftwareAutofocus", "Software Autofocus");
                case FocusActionEntity.HardwareAutofocus:
                    return Localizer.Instance.GetString("LoopFocusControl_HardwareAutofocus", "Hardware Autofocus");
                case FocusActionEntity.DefiniteFocus:
                    return Localizer.Instance.GetString("LoopFocusControl_DefiniteFocus", "Definite Focus");
                default:
                    // Any other enum value gets this fixed word, which is returned without passing
                    // through the Localizer.
                    return "Focussing";
            }
        }
        #endregion
    }
}
