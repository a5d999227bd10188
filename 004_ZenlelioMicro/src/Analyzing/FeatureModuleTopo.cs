/*
 * Lists surface-topography feature names, grouped by prefix into height, spatial, hybrid,
 * functions and segmentation parameters. They are held in one static List<string> filled on first
 * use of the class.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Analyzing
{
    internal static class FeatureModuleTopo
    {
        #region Properties

        /// <summary>
        /// Returns the mutable list itself, so an Add or Sort by any caller changes the entries for
        /// every later caller.
        /// </summary>
        public static List<string> Names
        {
            get { return names; }
        }

        /// <summary>
        /// Each prefix group is contiguous, and none of these names is in FeatureNamesHidden.
        /// </summary>
        private static List<string> names = new List<string>(new string[]
        {
             "TopoHeightSq",
             "TopoHeightSsk",
             "TopoHeightSku",
             "TopoHeightSp",
             "TopoHeightSv",
             "TopoHeightSz",
             "TopoHeightSa",
             "TopoSpatialSal",
             "TopoSpatialStr",
             "TopoSpatialStd",
             "TopoHybridSdq",
             "TopoHybridSdr",
             "TopoFunctionsSmr",
             "TopoFunctionsSdc",
             "TopoFunctionsSxp",
             "TopoFunctionsVm",
             "TopoFunctionsVv",
             "TopoFunctionsVmp",
             "TopoFunctionsVmc",
             "TopoFunctionsVvc",
             "TopoFunctionsVvv",
             "TopoSegmentationSpd",
             "TopoSegmentationSpc",
             "TopoSegmentationS10z",
             "TopoSegmentationS5p",
             "TopoSegmentationS5v",
             "TopoSegmentationSda",
             "TopoSegmentationSha",
             "TopoSegmentationSdv",
             "TopoSegmentationShv",
       });

        #endregion

    }
}
