/*
 * Gives the read-only list of feature names for interactive measurement, mixing geometric and
 * intensity measures with image metadata. Like the other modules, it wraps a fixed array once.
 * Every caller reads the same unchangeable instance through Names.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    internal static class FeatureModuleInteractive
    {
        #region Properties

        /// <summary>
        /// Returns the shared wrapper, not a copy. Changing what callers see means editing the
        /// array below.
        /// </summary>
        public static ReadOnlyCollection<string> Names
        {
            get { return names; }
        }

        /// <summary>
        /// The blank line separates measurement names from image-metadata names. Several
        /// measurement entries, including Angle, CoordinateX, Distances and Number, are also in
        /// FeatureNamesHidden, so the generator's Append ignores them. CoordinateX and CoordinatesX
        /// are distinct entries, and a lookup for one never matches the other.
        /// </summary>
        private static ReadOnlyCollection<string> names = new ReadOnlyCollection<string>(new string[]
        {
            "AcpX",
            "AcpY",
            "Angle",
            "Area",
            "BoundBottom",
            "BoundHeight",
            "BoundLeft",
            "BoundRight",
            "BoundTop",
            "BoundWidth",
            "CenterX",
            "CenterY",
            "Circularity",
            "CoordinateX",
            "CoordinateY",
            "CoordinatesX",
            "CoordinatesY",
            "HoleCount",
            "Diameter",
            "Distance",
            "Distance1",
            "Distances",
            "Distances1",
            "FeretMax",
            "FeretMin",
            "FeretRatio",
            "FormCircle",
            "ImageScaleX",
            "ImageScaleY",
            "ImageSizeX",
            "ImageSizeX1",
            "ImageSizeY",
            "ImageSizeY1",
            "IntensityMean",
            "IntensityMinimum",
            "IntensityMaximum",
            "Number",
            "Perimeter",
            "PixelValue",
            "Radius",
            "IntensityStd",
            "IntensitySum1",

            "ImageAcquisitionTime",
            "ImageMultiChannelName",
            "ImageDepthOfFocus",
            "ImageFocusPosition",
            "ImageFocusPositionRelative1",
            "ImageFocusPositionRelative12",
            "ImageMultiChannelIndex",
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
        });

        #endregion

    }
}
