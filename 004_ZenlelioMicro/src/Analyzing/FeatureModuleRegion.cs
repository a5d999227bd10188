/*
 * Provides the per-region feature-name list, the widest one here, spanning acp, bounding, center,
 * ellipse, Feret, intensity sums, class data and image metadata. Unlike the ReadOnlyCollection
 * modules, it is stored as a List<string>, and Names returns that list itself. Any caller that
 * adds, removes or sorts entries therefore changes what every other caller sees for the rest of
 * the process. The list is filled once in the static initializer.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Analyzing
{
    internal static class FeatureModuleRegion
    {
        #region Properties

        /// <summary>
        /// Returns the live list held in namesReduced, not a copy or a read-only wrapper. A caller
        /// that only needs to read must not modify the result.
        /// </summary>
        public static List<string> Names
        {
            get { return namesReduced; }
        }

        /// <summary>
        /// Entries are in grouped order, not sorted, so Contains and IndexOf scan linearly. Only
        /// this module lists the BoundCenter names, including the BoundCenterXStage and
        /// BoundCenterYStage variants. The Diameter variants after the hidden comment sit in the
        /// same list as the rest: nothing in this class treats them differently. None of them is in
        /// FeatureNamesHidden, so FeatureNamesGenerator.Append keeps them.
        /// </summary>
        private static List<string> namesReduced = new List<string>(new string[]
        {
            "AcpX",
            "AcpWX",
            "AcpY",
            "AcpWY",
            "Area",
            "Area1",
            "AreaConvex",
            "AreaF",
            "AreaF1",
            "BoundBottom1",
            "BoundBottomW1",
            "BoundBottom",
            "BoundBottomW",
            "BoundCenterX",
            "BoundCenterX1",
            "BoundCenterWX",
            "BoundCenterWX1",
            "BoundCenterY",
            "BoundCenterY1",
            "BoundCenterWY",
            "BoundCenterWY1",
            "BoundCenterXStage",
            "BoundCenterYStage",
            "BoundLeft1",
            "BoundLeftW1",
            "BoundLeft",
            "BoundLeftW",
            "BoundHeight",
            "BoundHeight1",
            "BoundRight1",
            "BoundRightW1",
            "BoundRight",
            "BoundRightW",
            "BoundTop1",
            "BoundTopW1",
            "BoundTop",
            "BoundTopW",
            "BoundWidth",
            "BoundWidth1",
            "CenterX1",
            "CenterY1",
            "CenterWX1",
            "CenterWY1",
            "CenterX",
            "CenterY",
            "CenterWX",
            "CenterWY",
            "ClassColor",
            "Circularity",
            "ClassID",
            "ClassName",
            "Compactness",
            "Convexity",
            "HoleCount",
            "Diameter",
            "Diameter1",
            "EllipseAngle",
            "EllipseAngle1",
            "EllipseMajor",
            "EllipseMajor1",
            "EllipseMinor",
            "EllipseMinor1",
            "FeretMax1",
            "FeretMax",
            "FeretMaxAngle",
            "FeretMin1",
            "FeretMin",
            "FeretMinV",
            "FeretMinAngle",
            "FeretRatio",
            "FibreLength",
            "FibreLength1",
            "FormCircle",
            "ID",
            "Index",
            "IntensityMaximum",
            "IntensityMean",
            "IntensityMinimum",
            "IntensityRange",
            "IntensityStd",
            "IntensitySum0",
            "IntensitySum1",
            "IntensitySum2",
            "ParentID",
            "Perimeter",
            "Perimeter1",
            "Radius",
            "Radius1",
            "Roundness",
            "ImageAcquisitionTime",
            "ImageChannelName",
            "ImageDepthOfFocus",
            "ImageFocusPosition",
            "ImageIndexChannel",
            "ImageIndexPosition",
            "ImageIndexBlock",
            "ImageIndexScene",
            "ImageIndexTime",
            "ImageIndexZ",
            "ImageDocumentName",
            "ImageScaleX",
            "ImageScaleY",
            "ImageSizeX",
            "ImageSizeX1",
            "ImageSizeY",
            "ImageSizeY1",
            "ImageRelativeTime",
            "ImageRelativeTime1",
            "ImageRelativeTime2",
            "ImageRelativeTime3",
            "ImageRelativeTime4",
            "ImageLastWriteTime",
            "ImageStageXPosition",
            "ImageStageYPosition",
            // hidden
            "DiameterF1",
            "DiameterF",
            "DiameterLsc1",
            "DiameterMic1",
            "DiameterMic",
        });

        #endregion

    }
}
