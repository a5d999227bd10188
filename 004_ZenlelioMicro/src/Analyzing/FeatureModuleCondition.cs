/*
 * Holds the fixed feature-name list exposed as Names, covering acp, bounding, center, ellipse,
 * Feret, intensity, class and image-index measures. The list is created once in the static
 * initializer. Every read of Names returns that same read-only wrapper, so all callers share one
 * set they cannot change.
 */
using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    internal static class FeatureModuleCondition
    {
        #region Properties

        /// <summary>
        /// Hands back namesReduced unchanged, with no filtering or copying, so the property and the
        /// field always hold the same entries.
        /// </summary>
        public static ReadOnlyCollection<string> Names
        {
            get { return namesReduced; }
        }

        /// <summary>
        /// Suffixed forms such as Area1, BoundLeftW1 and CenterWX stand beside their plain forms as
        /// separate entries. The list is not alphabetical, so Contains scans it in order. A name
        /// missing here is not found through this class even when another module lists it.
        /// </summary>
        private static ReadOnlyCollection<string> namesReduced = new ReadOnlyCollection<string>(new string[]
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
            "ParentID",
            "Perimeter",
            "Perimeter1",
            "Radius",
            "Radius1",
            "Roundness",
            "ImageIndexPosition",
            "ImageIndexBlock",
            "ImageIndexScene",
            "ImageIndexTime",
            "ImageIndexZ",
        });

        #endregion

    }
}
