/*
 * Converts image subblocks into processing items. Each item is allocated with the subblock's
 * cloned bounds, pixel size and pixel type, and the subblock's pixel data is then copied into it.
 * CreateProcessingItems applies this to every subblock and collects the results in an array.
 */
using System.Collections.Generic;
using System.Linq;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
    internal static class ProcessingItemFactory
    {
        public static readonly bool MayDisposeSubblocksAfterConversion = false;

        public static IProcessingItem CreateProcessingItem(ImageSubBlock imageSubBlock)
        {
            IProcessingItem processingItem = ProcessingItemUtils.CreateProcessingItem(
                    imageSubBlock.Bounds.Clone(),
                    imageSubBlock.PixelBounds.SizeX,
                    imageSubBlock.PixelBounds.SizeY,
                    imageSubBlock.PixelType);
            imageSubBlock.BeginImageDataAccess();
            imageSubBlock.Data.CopyDataTo(processingItem.DataBlock.Data);

            return processingItem;
        }

        public static IProcessingItem[] CreateProcessingItems(IEnumerable<ImageSubBlock> subBlocks)
        {
            return subBlocks.Select(CreateProcessingItem).ToArray();
        }
    }
}
