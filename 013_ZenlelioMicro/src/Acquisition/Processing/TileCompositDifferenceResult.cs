/*
 * Holds the L2 error results of a difference image. NaN marks a missing error and a pixel count of
 * zero marks no pixels, and the validity properties let callers test this before reading a value.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// This class can store results calculated for a difference image.
    /// </summary>
    public class TileCompositDifferenceResult
    {
        private double relativeErrorL2PerPixel;
        private double errorL2;
        private int pixelCount;

        /// <summary>
        /// Constructor <see cref="TileCompositDifferenceResult"/>.
        /// </summary>
        public TileCompositDifferenceResult()
        {
            // set no-data First
            relativeErrorL2PerPixel = errorL2 = double.NaN;
            // Zero pixels with NaN errors marks an empty result; all three validity checks then
            // return false.
            pixelCount = 0;
        }

        /// <summary>
        /// Constructor <see cref="TileCompositDifferenceResult"/> with data.
        /// </summary>
        /// <param name="relativeErrorL2PerPixel">relative error, normalized by number of pixels</param>
        /// <param name="errorL2">absolute error</param>
        /// <param name="pixelCount">pixel count</param>
        public TileCompositDifferenceResult(double relativeErrorL2PerPixel, double errorL2, int pixelCount)
        {
            this.relativeErrorL2PerPixel = relativeErrorL2PerPixel;
            this.errorL2 = errorL2;
            this.pixelCount = pixelCount;
        }

        /// <summary>
        /// A value indicating whether <see cref="RelativeErrorL2PerPixel"/> contains valid data.
        /// </summary>
        public bool IsRelativeErrorL2PerPixelValid
        {
            // NaN is the only invalid value; infinities count as valid.
            get { return !double.IsNaN(relativeErrorL2PerPixel); }
        }
        /// <summary>
        /// A value indicating whether <see cref="ErrorL2"/> contains valid data.
        /// </summary>
        public bool IsErrorL2Valid
        {
            get { return !double.IsNaN(errorL2); }
        }

        /// <summary>
        /// Gets or sets relative error per pixel, normalized to range 0 .. 255.
        /// </summary>
        public double RelativeErrorL2PerPixel
        {
            get { return relativeErrorL2PerPixel; }
            set { relativeErrorL2PerPixel = value; }
        }

        /// <summary>
        /// Gets or sets absolute error of norm L2.
        /// </summary>
        public double ErrorL2
        {
            get { return errorL2; }
            set { errorL2 = value; }
        }

        /// <summary>
        /// Gets error per pixel, which is the <see cref="ErrorL2"/> divided by <see cref="PixelCount"/>.<br/>
        /// Unit is linear gray scale unit (not relative).
        /// </summary>
        public double ErrorL2PerPixel
        {
            // Divides the absolute error by the pixel count, e.g. 500 over 100 pixels gives 5.
            // With zero pixels the double division gives infinity or NaN, so test
            // ErrorL2PerPixelValid first.
            get { return errorL2 / pixelCount; }
        }
        /// <summary>
        /// A value indicating if <see cref="ErrorL2PerPixel"/> is valid.<br/>
        /// Valid if <see cref="IsErrorL2Valid"/> &amp;&amp; <see cref="PixelCount"/> &gt; 0.
        /// </summary>
        public bool ErrorL2PerPixelValid
        {
            get
            {
                // Needs both a non-NaN error and at least one pixel, which matches the division in
                // ErrorL2PerPixel.
                return IsErrorL2Valid && PixelCount > 0;
            }
        }

        /// <summary>
        /// Gets / Sets number of pixels.
        /// </summary>
        public int PixelCount
        {
            get { return pixelCount; }
            set { pixelCount = value; }
        }
    }
}
