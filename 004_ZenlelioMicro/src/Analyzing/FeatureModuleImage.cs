/*
 * Supplies the read-only list of image-metadata feature names, such as acquisition time, focus
 * position, stage position and scale, as one collection that is created on first use and then
 * shared.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    internal static class FeatureModuleImage
    {
        #region Properties

        public static ReadOnlyCollection<string> Names
        {
            get { return names; }
        }

        /// <summary>
        /// Lookups compare exact strings, so spacing and casing here must match the names callers
        /// search for. ImageStageXPosition0 and ImageStageYPosition0 appear in this list and in no
        /// other module list.
        /// </summary>
        private static ReadOnlyCollection<string> names = new ReadOnlyCollection<string>(new string[]
        {
            "ImageAcquisitionTime",
            "ImageChannelName",
            "ImageDepthOfFocus",
            "ImageFocusPosition",
            "ImageFocusPositionRelative1",
            "ImageFocusPositionRelative12",
            "ImageIndexChannel",
            "ImageIndexPosition",
            "ImageIndexBlock",
            "ImageIndexScene",
            "ImageIndexTime",
            "ImageIndexZ",
            "Image Magnification",
            "ImageDocumentName",
            "ImageRelativeTime",
            "ImageRelativeTime1",
            "ImageRelativeTime2",
            "ImageRelativeTime3",
            "ImageRelativeTime4",
            "ImageLastWriteTime",
            "ImageStageXPosition",
            "ImageStageYPosition",
            "ImageStageXPosition0",
            "ImageStageYPosition0",
            "ImageScaleX",
            "ImageScaleY",
        });

        #endregion
    }
}
