/*
 * Builds an image document from a set of processing items. Each item's data block is
 * shallow-cloned into the document, and the blocks are shifted so the chosen dimensions start at
 * zero. The bounds are then recomputed, and per-channel metadata and display settings are filled
 * in. The instance holds only the list of dimensions to align, so every call works on its own
 * document. If anything fails, that document is disposed before the exception is passed on.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Media;
    using Imaging;
    using Imaging.View;
    using Metadata;
    using Utilities;
    using Zenlelio.Micro.Processing.Components;
    using Zenlelio.Micro.Reflection;

    internal sealed class ImageDocumentFactory
    {
        private readonly ImageDimension[] alignToZeroDimensions;

        public ImageDocumentFactory(params ImageDimension[] alignToZeroDimensions)
        {
            // Null, or no arguments, means no dimension is aligned. The array is copied so the
            // caller cannot change it afterwards.
            this.alignToZeroDimensions = alignToZeroDimensions == null ? new ImageDimension[0] :
                (ImageDimension[])alignToZeroDimensions.Clone();
        }

        [NotNull]
        public ImageDocument CreateImageDocument([NotNull] IEnumerable<IProcessingItem> items, [NotNull] IList<string> channelNames)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (channelNames == null)
            {
                throw new ArgumentNullException("channelNames");
            }

            var result = new ImageDocument();
            try
            {
                var blocks = result.SubBlocks;

                foreach (var item in items)
                {
                    // Shallow clones are added, so the document gets its own block objects while
                    // each item keeps its original block.
                    blocks.Add(GetImageSubBlock(item));
                }

                // Alignment must come before RecalculateBounds so that the recalculated bounds
                // reflect the shifted block positions.
                this.AlignToZero(blocks);
                result.RecalculateBounds();
                result.SetModified();
                // Metadata is filled last, after the blocks and bounds are final.
                UpdateMetadata(result, channelNames);
            }
            catch
            {
                // The half-built document is disposed, and the original exception is rethrown
                // unchanged.
                result.Dispose();
                throw;
            }

            return result;
        }

        private static void AlignToZero(IEnumerable<SubsetBounds> blockBoundses, ImageDimensionRange[] offsets)
        {
            if (offsets.Any())
            {
                foreach (var bounds in blockBoundses)
                {
                    foreach (var range in offsets)
                    {
                        var dimension = range.Dimension;
                        var start = bounds.GetStart(dimension);
                        // Example: if the blocks together start at Z = 5, a block starting at Z =
                        // 7 moves to Z = 2, and the lowest block ends up at 0.
                        start -= range.Start;
                        bounds.SetStart(dimension, start);
                    }
                }
            }
        }

        private static ImageSubBlock GetImageSubBlock([NotNull] IProcessingItem item)
        {
            return item.DataBlock.ShallowClone();
        }

        private static void UpdateMetadata(ImageDocument outputImageDocument, IList<string> channelNames)
        {
            var metadata = outputImageDocument.Metadata;
            metadata.SynchronizeFrom(outputImageDocument);

            var pixelType = outputImageDocument.PixelType;

            var imageMetadata = metadata.Information.Image;
            imageMetadata.ComponentBitCount = PixelHelper.GetComponentBitCount(pixelType);
            imageMetadata.PixelType = pixelType;

            var channelMetadata = imageMetadata.Dimensions.Channels;
            // Produces one accessor per channel by splitting the document along C.
            var channelAccessors = new SliceSplittingStrategy(ImageDimension.C).Split(outputImageDocument.CreateAccessor()).ToArray();
            
            // Only as many channels as all three sources cover are set up. Example: 3 accessors, 2
            // names and 4 metadata entries configure channels 0 and 1.
            int channelCount = Math.Min(channelAccessors.Length, channelNames.Count);
            channelCount = Math.Min(channelCount, channelMetadata.Count);

            for (int i = 0; i < channelCount; i++)
            {
                // Channel i is matched to the blocks whose C start equals i. If none match, the
                // document's pixel type is used instead.
                var blocksInChannel = outputImageDocument.SubBlocks.Where(block => block.Bounds.StartC == i);
                var pixelTypesPerChannel = blocksInChannel.Select(block => block.PixelType);
                var pixelTypePerChannel = pixelTypesPerChannel.FirstOrDefault(pixelType);

                var componentBitCount = PixelHelper.GetComponentBitCount(pixelTypePerChannel);
                var channelMetadataItem = channelMetadata[i];
                channelMetadataItem.PixelType = pixelTypePerChannel;
                channelMetadataItem.ComponentBitCount = componentBitCount;

                var displaySetting = metadata.DisplaySetting.Channels[i];
                displaySetting.Name = channelNames[i];
                displaySetting.SetCurrentImageAccessor(channelAccessors[i]);
                displaySetting.InitializeRange(componentBitCount, pixelTypePerChannel);
                
                // Checks the document's pixel type, not the channel's. Single-component data is
                // shown colorized in white, and multi-component data keeps its color mode.
                if (PixelHelper.GetComponentCount(pixelType) < 2)
                {
                    displaySetting.ColorMode = ChannelColorModes.Color; 
                    displaySetting.Color = Colors.White;
                }

                var histogram = displaySetting.Histogram;

                // Called after the range and the color settings have been applied.
                displaySetting.UpdateFactorAndOffset();
                displaySetting.SetMinMax();
            }
        }

        private void AlignToZero(ImageSubBlockCollection blocks)
        {
            // Clears cached values so that Bounds below includes the blocks just added.
            blocks.InvalidateCaches();

            var bounds = blocks.Bounds;
            // Only listed dimensions whose overall start is not already zero need a shift.
            var offsets = bounds.Where(r => this.alignToZeroDimensions.Contains(r.Dimension) && r.Start != 0).ToArray();
            // This query is lazy and is evaluated inside the static AlignToZero.
            var blockBoundses = blocks.Select(b => b.Bounds);

            AlignToZero(blockBoundses, offsets);

            // Invalidated again because the block positions have just changed.
            blocks.InvalidateCaches();
        }
    }
}
