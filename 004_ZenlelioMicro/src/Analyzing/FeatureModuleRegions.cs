/*
 * Provides the read-only list of region-level feature names, such as RegionsCount and
 * RegionsMeanArea, along with class, ID and frame-area names. The collection is built once and
 * shared, and callers can enumerate or search it but not change it.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    internal static class FeatureModuleRegions
    {
        #region Properties

        public static ReadOnlyCollection<string> Names
        {
            get { return names; }
        }

        /// <summary>
        /// The run from RegionsArea through RegionsIntensityStd is also in FeatureNamesHidden, so
        /// FeatureNamesGenerator.Append drops those seven names.
        /// </summary>
        private static ReadOnlyCollection<string> names = new ReadOnlyCollection<string>(new string[]
        {
            "ClassID",
            "ClassName",
            "ClassColor",
            "RegionsArea",
            "RegionsArea1",
            "RegionsCount",
            "RegionsIntensityMaximum",
            "RegionsIntensityMean",
            "RegionsIntensityMinimum",
            "RegionsIntensityStd",
            "RegionsAreaPercentage",
            "RegionsIntensityRange",
            "RegionsIntensitySum0",
            "RegionsIntensitySum1",
            "RegionsIntensitySum2",
            "RegionsBoundLeft",
            "RegionsBoundTop",
            "RegionsBoundRight",
            "RegionsBoundBottom",
            "RegionsMeanArea",
            "RegionsMeanCenterX",
            "RegionsMeanCenterY",
            "ParentID",
            "ID",
            "FrameArea1",
            "FrameArea",
        });

        #endregion

    }
}
