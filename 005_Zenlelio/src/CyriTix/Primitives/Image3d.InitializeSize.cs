namespace CyriTix.Primitives
{
    public partial class Image3d
    {
        /// <summary>
        /// The form the block executers call (AffineTransform, Resample, FFT): sizes the block
        /// and keeps the border it has (from InitializeFrom of the input block).
        /// </summary>
        public void Initialize(int width, int height, int depth, PixelType pixelType)
        {
            this.Initialize(width, height, depth, pixelType, this.Border);
        }
    }
}
