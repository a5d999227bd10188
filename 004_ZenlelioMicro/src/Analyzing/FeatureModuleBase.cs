/*
 * Exposes one fixed list of feature names that every caller shares. The list mixes geometric
 * measures such as Area and Perimeter with image-metadata names such as ImageAcquisitionTime. It
 * is built once, when the class is first used, and callers can only read it through Names.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    internal static class FeatureModuleBase
    {
        #region Properties

        /// <summary>
        /// Returns the same wrapper on every call. Add or Remove through a ReadOnlyCollection
        /// throws NotSupportedException, so no caller can change the shared entries.
        /// </summary>
        public static ReadOnlyCollection<string> Names
        {
            get { return names; }
        }

        /// <summary>
        /// Callers enumerate the entries in exactly this order, since the list is not sorted.
        /// </summary>
        private static ReadOnlyCollection<string> names = new ReadOnlyCollection<string>(new string[]
        {
            "Angle",
            "Area",
            "BoundHeight",
            "BoundWidth",
            "CenterX",
            "CenterY",
            "CoordinatesX",
            "CoordinatesY",
            "Diameter",
            "Distance",
            "Distance1",
            "Distances",
            "Distances1",
            "ImageScaleX",
            "ImageScaleY",
            "ImageSizeX",
            "ImageSizeX1",
            "ImageSizeY",
            "ImageSizeY1",
            "IntensityMean",
            "Number",
            "Perimeter",
            "Radius",
            "ImageAcquisitionTime",
            "ImageMultiChannelName",
            "ImageDepthOfFocus",
            "ImageFocusPosition",
            "ImageFocusPositionRelative1",
            "ImageFocusPositionRelative12",
            "ImageMultiChannelIndex",
            "ImageIndexPosition",
            "ImageIndexScene",
            "ImageIndexTime",
            "ImageIndexZ",
            "ImageMagnification",
            "ImageDocumentName",
            "ImageRelativeTime",
            "ImageRelativeTime1",
            "ImageRelativeTime2",
            "ImageRelativeTime3",
            "ImageRelativeTime4",
            "ImageLastWriteTime",
            "ImageStageXPosition",
            "ImageStageYPosition",
        });

        #endregion

    }
}
