/*
 * Measures how well overlapping tiles match. Every pair of tiles in a group whose regions
 * intersect is compared over the intersection with an L2 difference. The relative result is stored
 * under the pair's M indices unless that pair already has one.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// This class is used to calculate the difference image of two tiles where they overlap
    /// and to accumulate a measure to measure how well the two tiles match up in their overlapping region.
    /// </summary>
    internal static class CalcStitchingQualityMeasure
    {
        public static void CalcMeasure(IList<IProcessingItem> tiles, StitchingQualityStoreInternal store)
        {
            // j starts at i+1, so each unordered pair is checked once; n tiles give n(n-1)/2
            // checks.
            for (int i = 0; i < tiles.Count; i++)
            {
                Int32Rect rectA = tiles[i].Bounds.GetRoi();
                for (int j = i + 1; j < tiles.Count; j++)
                {
                    Int32Rect rectB = tiles[j].Bounds.GetRoi();
                    Int32Rect overlap = rectA.Intersect(rectB);
                    if (overlap.Area() > 0)
                    {
                        int indexA = ProcessingItemUtils.GetMIndexFromProcessingItem(tiles[i]);
                        int indexB = ProcessingItemUtils.GetMIndexFromProcessingItem(tiles[j]);
                        // The store outlives one call, so a pair already measured in an earlier
                        // group is skipped. Both tiles need distinct M indices, or building the
                        // pair key throws.
                        if (!store.IsPresent(indexA, indexB))
                        {
                            StitchingQualityMeasureDataItem measureResult = CalcMeasureOfIntersection(rectA, tiles[i], rectB, tiles[j]);
                            store.AddResult(indexA, indexB, measureResult.NormDiffRelativeL2, measureResult.PixelCount);
                        }
                    }
                }
            }
        }

        private static StitchingQualityMeasureDataItem CalcMeasureOfIntersection(Int32Rect rectA, IProcessingItem processingItemA, Int32Rect rectB, IProcessingItem processingItemB)
        {
            // Calculate conversion from rectA and rectB to new coordinate range of 0..overlap.Width .. 0..overlap.Height
            Int32Rect overlap = rectA.Intersect(rectB);
            // The offsets move the overlap into each tile's own pixel coordinates. For example,
            // with A at X=0 and B at X=900, each 1000 wide, the overlap is at X=900 with width
            // 100, so A is read from column 900 and B from column 0.
            int offsetAX = overlap.X - rectA.X;
            int offsetAY = overlap.Y - rectA.Y;
            int offsetBX = overlap.X - rectB.X;
            int offsetBY = overlap.Y - rectB.Y;

            CalcDifferenceMeasure calcDifference = new CalcDifferenceMeasure();
            calcDifference.Execute(ProcessingItemUtils.Image2dFromProcessingItem(processingItemA), ProcessingItemUtils.Image2dFromProcessingItem(processingItemB), offsetAX, offsetAY, offsetBX, offsetBY, overlap.Width, overlap.Height, CalcDifferenceMeasure.NormMethod.L2);

            // The pixel count is the overlap area, e.g. 100 by 800 gives 80000.
            return new StitchingQualityMeasureDataItem(calcDifference.NormDiffRelL2, overlap.Width * overlap.Height);
        }
    }
}
