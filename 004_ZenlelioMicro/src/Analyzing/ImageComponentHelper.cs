/*
 * Converts between an ImageComponent and the text form in which MeasurementFeatureInfo keeps it
 * (the enum name; an empty text stands for a plain gray channel).
 */
using System;
using CyriTix;

namespace Zenlelio.Micro.Analyzing
{
    internal static class ImageComponentHelper
    {
        /// <summary>
        /// The text form of the component, as MeasurementFeatureInfo stores it.
        /// </summary>
        public static string GetImageComponent(ImageComponent component)
        {
            return component.ToString();
        }

        /// <summary>
        /// The component named by the text; an empty or unknown text gives Gray.
        /// </summary>
        public static ImageComponent GetImageComponent(string component)
        {
            ImageComponent result;
            return Enum.TryParse(component, out result) ? result : ImageComponent.Gray;
        }
    }
}
