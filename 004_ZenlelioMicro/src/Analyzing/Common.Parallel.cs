/*
 * The test of the analysis helpers that the region measurement (Measure2dOperations) calls to
 * decide whether to work in parallel; 004's Analyzing/Common.cs, which stays out, holds it too.
 */
namespace Zenlelio.Micro.Analyzing
{
    static internal partial class Common
    {
        private const int ParallelImageSize = 2500;

        private const int ParallelRegionCount = 1000;

        /// <summary>
        /// Returns true when either image dimension exceeds 2500 pixels or there are more than 1000
        /// regions.
        /// </summary>
        public static bool MustParallel(CyriTix.Primitives.Image2d image, Regions.Regions2d regions)
        {
            return image.Width > ParallelImageSize
                || image.Height > ParallelImageSize
                || regions.Count > ParallelRegionCount;
        }
    }
}
