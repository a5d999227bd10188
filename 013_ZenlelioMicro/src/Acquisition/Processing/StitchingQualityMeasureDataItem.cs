/*
 * Immutable pair made of a relative L2 difference measure and the number of overlap pixels it was
 * taken over, one per measured tile pair.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Class to store the results of evaluating the stitching quality calculation.
    /// </summary>
    public class StitchingQualityMeasureDataItem
    {
        private double normDiffRelL2;
        private int pixelCount;

        /// <summary>
        /// Constructor <see cref="StitchingQualityMeasureDataItem"/>
        /// </summary>
        /// <param name="normDiffRelL2">normalized measure (relative)</param>
        /// <param name="pixelCount">pixel count</param>
        public StitchingQualityMeasureDataItem(double normDiffRelL2, int pixelCount)
        {
            // Both values are fixed here; the class has no setters.
            this.pixelCount = pixelCount;
            this.normDiffRelL2 = normDiffRelL2;
        }

        /// <summary>
        /// Gets the normalized difference measure (relative).
        /// </summary>
        public double NormDiffRelativeL2
        {
            get { return normDiffRelL2; }
        }

        /// <summary>
        /// Gets the pixel count of the area used for difference calculation.
        /// </summary>
        public int PixelCount
        {
            get { return pixelCount; }
        }
    }
}
