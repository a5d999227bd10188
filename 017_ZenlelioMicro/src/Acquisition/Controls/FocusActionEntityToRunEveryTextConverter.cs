/*
 * Builds the "run every" drop-down text for a focus action. The action's localized name comes from
 * GetLocalizedString on the start-with converter, and the string parameter names the page type,
 * which picks the localized format the name is placed into. Unknown page types get an empty
 * string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Zenlelio.Micro.CoreControls.Converters;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// A converter that converts a <see cref="FocusActionEntity" /> to the text displayed in the run every drop down menu.
    /// </summary>
    public sealed class FocusActionEntityToRunEveryTextConverter : ForwardOnlyConverterBase
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a <see cref="FocusActionEntity" /> to the text displayed in the run every drop down menu.
        /// </summary>
        /// <param name="value">The <see cref="FocusActionEntity" />value to convert.</param>
        /// <param name="targetType">The target type ignored during the conversion.</param>
        /// <param name="parameter">Page type.</param>
        /// <param name="culture">The culture ignored during the conversion.</param>
        /// <returns>The text displayed in the run every menu.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           // A direct cast, so a null or non-FocusActionEntity value throws instead of falling
           // back.
           var focusActionEntity = (FocusActionEntity) value;
           var pageType = parameter as String;
           var focusActionEntityText = FocusActionEntityToStartWithTextConverter.GetLocalizedString(focusActionEntity);

            // A null or unlisted page type reaches the default branch and returns an empty string.
            switch (pageType)
            {
                case "TimeSeries":
                    // For example, SoftwareAutofocus under the format "Run {0} Every" reads "Run
                    // Software Autofocus Every".
                    return Localizer.Instance.GetStringFormat("LoopFocusControl_RunFocussingEveryTextForTimeSeries", "Run {0} Every", focusActionEntityText);

                case "TileRegions":
                    return Localizer.Instance.GetStringFormat("LoopFocusControl_RunFocussingEveryTextForTileRegions", "Run {0} Every", focusActionEntityText);

                case "Tiles":
                    return Localizer.Instance.GetStringFormat("LoopFocusControl_RunFocussingEveryTextForTiles", "Run {0} Every", focusActionEntityText);

				// Ribbons and Rois reuse the Tiles resource key, so they always show the same text
				// as Tiles.
				case "Ribbons":
                case "Rois":
                    return Localizer.Instance.GetStringFormat("LoopFocusControl_RunFocussingEveryTextForTiles", "Run {0} Every", focusActionEntityText);

				default:
                    return String.Empty;
            }
        }

        #endregion
    }
}
