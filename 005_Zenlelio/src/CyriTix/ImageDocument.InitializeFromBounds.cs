using CyriTix.Primitives;

namespace CyriTix
{
    public partial class ImageDocument
    {
        /// <summary>
        /// The form the processing functions call (Canny, FFT, Marr): full resolution sub blocks
        /// only; the pyramid of the result is built from its own pixels afterwards.
        /// </summary>
        public void InitializeFrom(ImageDocument source, PixelType pixelType, SubsetBounds bounds)
        {
            this.InitializeFrom(source, pixelType, bounds, false);
        }

        /// <summary>
        /// The form Mirror, Resample, OrthoView and ColocalizationExtract call: the source's pixel
        /// type, cut to the given bounds.
        /// </summary>
        public void InitializeFrom(ImageDocument source, SubsetBounds bounds)
        {
            this.InitializeFrom(source, source.PixelType, bounds, false);
        }

        /// <summary>
        /// The form TimelapseFunctionBase calls before it adds the sub blocks itself: no sub
        /// blocks, the document bounds set to the given ones.
        /// </summary>
        public void Initialize(SubsetBounds bounds)
        {
            this.DisposeSubBlocks();
            this.ChangeBounds(bounds);
        }
    }
}
