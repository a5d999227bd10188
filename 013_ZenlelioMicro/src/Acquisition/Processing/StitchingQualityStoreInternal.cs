/*
 * Adds lookup and insertion of stitching quality results by M-index pair; both ignore the order of
 * the two indices.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// This class <see cref="StitchingQualityStore"/> stores results of stitching quality measurements. 
    /// <para>The target file is added when this class is instantiated and when the file is created.</para>
    /// <para>The data will be written to the CZI when the processing filter is closed and disposed.</para>
    /// </summary>
    public class StitchingQualityStoreInternal : StitchingQualityStore
    {
        /// <summary>
        /// Gets a value indicating weather a measure was calculated for the image pair with MIndex numbers <paramref name="indexFirst"/> and <paramref name="indexSecond"/>.
        /// </summary>
        /// <param name="indexFirst">first index MIndex to check (can be unordered relative to <paramref name="indexSecond"/>)</param>
        /// <param name="indexSecond">second index MIndex to check (can be unordered relative to <paramref name="indexFirst"/>)</param>
        public bool IsPresent(int indexFirst, int indexSecond)
        {
            // Equal indices make the IndexPair constructor throw ArgumentException instead of
            // returning false.
            return Results.ContainsKey(new IndexPair(indexFirst, indexSecond));
        }
        /// <summary>
        /// Gets a value stitching quality of a pair of image, identified by MIndex numbers.
        /// </summary>
        /// <param name="indexFirst">first index MIndex to add (can be unordered relative to <paramref name="indexSecond"/>)</param>
        /// <param name="indexSecond">second index MIndex to add (can be unordered relative to <paramref name="indexFirst"/>)</param>
        /// <param name="normDiffL1">measure of stitching quality</param>
        /// <param name="pixelCount">number of pixels used to calculate the measure</param>
        public void AddResult(int indexFirst, int indexSecond, double normDiffL1, int pixelCount)
        {
            // TryAdd keeps the first result for a pair; a later result for the same pair, in
            // either order, is discarded without error. The value passed as normDiffL1 is stored
            // as NormDiffRelativeL2.
            Results.TryAdd(new IndexPair(indexFirst, indexSecond), new StitchingQualityMeasureDataItem(normDiffL1, pixelCount));
        }
    }
}
