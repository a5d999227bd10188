using System.Linq;
using System.Windows;

namespace CyriTix
{
    /// <summary>
    /// Initialization of processing outputs from an input document: sub blocks of another pixel
    /// type, the display setting of a binary result, and the value range of a sample rectangle.
    /// </summary>
    public partial class ImageDocument
    {
        /// <summary>
        /// Takes the layout of another document: its sub blocks, allocated empty.
        /// </summary>
        public void InitializeFrom(ImageDocument source)
        {
            this.InitializeFrom(source, ImageInitializeModes.SubBlocks);
        }

        /// <summary>
        /// Replaces the sub blocks with empty ones of the given pixel type, one for each full
        /// resolution sub block of the source (each pyramid level too when includePyramid is true),
        /// cut to the given bounds; sub blocks outside the bounds are left out. A source of one full
        /// resolution sub block gets one of the given bounds whole (a resampled or resliced result
        /// may be larger than its source). Takes a clone of the source's metadata.
        /// </summary>
        public void InitializeFrom(ImageDocument source, PixelType pixelType, SubsetBounds bounds, bool includePyramid)
        {
            this.DisposeSubBlocks();
            int fullResolutionBlocks = source.SubBlocks.Count(block => !block.IsScaled);

            foreach (ImageSubBlock sourceBlock in source.SubBlocks)
            {
                bool fullResolution = !sourceBlock.IsScaled;
                if (!fullResolution && !includePyramid)
                {
                    continue;
                }

                var blockBounds = sourceBlock.Bounds.Clone();
                var pixelBounds = sourceBlock.PixelBounds.Clone();
                if (bounds != null && fullResolution && fullResolutionBlocks == 1)
                {
                    blockBounds = bounds.Clone();
                    pixelBounds = bounds.Clone();
                }
                else if (bounds != null && fullResolution)
                {
                    if (!blockBounds.IntersectsWith(bounds))
                    {
                        continue;
                    }

                    blockBounds.Intersect(bounds);
                    pixelBounds = blockBounds.Clone();
                }

                var block = new ImageSubBlock();
                block.Initialize(pixelType, blockBounds, pixelBounds);
                this.subBlocks.Add(block);
            }

            this.SetMetadata(source.Metadata.Clone());
            this.RecalculateBounds();
        }

        /// <summary>
        /// For a binary result (0 and the type's maximum) the display shows the full 8 bit range;
        /// otherwise the display setting taken with the metadata stays.
        /// </summary>
        public void InitializeDisplaySetting(bool binary)
        {
            if (!binary)
            {
                return;
            }

            var displaySetting = this.Metadata.DisplaySetting;
            displaySetting.InitializeRange(PixelType.Gray8.GetComponentBitCount(), PixelType.Gray8);
            displaySetting.ResetDataMapping(0, 1);
        }

        /// <summary>
        /// Gets the smallest and largest pixel value inside the rectangle over all planes.
        /// </summary>
        public void GetMinMax(Int32Rect rect, out float minVal, out float maxVal)
        {
            PixelConverter.GetMinMax(this, rect, out minVal, out maxVal);
        }
    }
}
