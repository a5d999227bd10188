/*
 * Reads size, pixel type and pixel memory from a processing item of either kind. Camera items are
 * served through their Image, and all other items through their DataBlock. The helpers also create
 * new items of the same kind as an example item, mark an item as a pyramid tile, and run a
 * read-only action on block memory under a lock. The pyramid filter uses them to build output
 * tiles whatever kind of item arrives.
 */
using System;
using System.Runtime.CompilerServices;
#region Using Directives

using CyriTix;
#endregion

using System.Drawing;

namespace Zenlelio.Micro.Acquisition.Processing
{
    internal static class ProcessingItemUtils
    {
        /// <summary>
        /// Returns -1 for a null item, so callers get a value outside the normal M index range.
        /// </summary>
        public static int GetMIndexFromProcessingItem(IProcessingItem processingItem)
        {
            if (processingItem != null)
            {
                return processingItem.Bounds.StartM;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Unlike GetMIndexFromProcessingItem, there is no null check: a null input reaches
        /// processingItem.DataBlock and throws NullReferenceException.
        /// </summary>
        public static Imaging.PixelType PixelTypeFromProcessingItem(this IProcessingItem processingItem)
        {
            ICameraProcessingItem item = processingItem as ICameraProcessingItem;
            if (item == null)
            {
                return processingItem.DataBlock.PixelType;
            }
            else
            {
                return item.Image.PixelType;
            }
        }

        public static void Clear(IProcessingItem processingItem, float value)
        {
            ICameraProcessingItem item = processingItem as ICameraProcessingItem;
            if (item == null)
            {
                // Non-camera items are cleared through a proxy image created over their DataBlock
                // by Image2dFromProcessingItem.
                Imaging.Primitives.Image2d img = Image2dFromProcessingItem(processingItem);
                img.Clear(value);
            }
            else
            {
                item.Image.Image2d.Clear(value);
            }
        }

        /// <summary>
        /// Create image sharing memory
        /// </summary>
        public static Imaging.Primitives.Image2d Image2dFromProcessingItem(this IProcessingItem processingItem)
        {
            ICameraProcessingItem item = processingItem as ICameraProcessingItem;
            if (item == null)
            {
                // The proxy is built over the item's DataBlock rather than over freshly allocated
                // pixels.
                return Imaging.Primitives.Image2d.CreateProxy(processingItem.DataBlock);
            }
            else
            {
                return item.Image.Image2d;
            }
        }

        public static int GetPixelWidthFromProcessingItem(this IProcessingItem processingItem)
        {
            ICameraProcessingItem item = processingItem as ICameraProcessingItem;
            if (item == null)
            {
                // Non-camera items take their size from the DataBlock's PixelBounds, and camera
                // items from their Image.
                return processingItem.DataBlock.PixelBounds.SizeX;
            }
            else
            {
                return item.Image.Width;
            }
        }

        public static int GetPixelHeightFromProcessingItem(this IProcessingItem processingItem)
        {
            ICameraProcessingItem item = processingItem as ICameraProcessingItem;
            if (item == null)
            {
                return processingItem.DataBlock.PixelBounds.SizeY;
            }
            else
            {
                return item.Image.Height;
            }
        }

        /// <summary>
        /// Creates a ProcessingItem with the given size of the same type as the
        /// given example processing item
        /// </summary>
        public static IProcessingItem CreateProcessingItemOfTypeLikeExample(IProcessingItem processingItem,
                                                                            SubsetBounds bounds,
                                                                            int pixelWidth, int pixelHeight,
                                                                            Imaging.PixelType pixelType)
        {
            // Only the example's kind is used; its pixels are never read. Non-camera examples
            // produce an ImageSubBlock in native memory. Camera examples produce a new Image2d
            // wrapped in a CameraImageStream whose bit depth comes from the pixel type.
            if (!(processingItem is ICameraProcessingItem))
            {
                var dataBlock = new ImageSubBlock(
                    pixelType,
                    bounds,
                    new SubsetBounds(pixelWidth, pixelHeight))
                {
                    ImageMemoryKind = MemoryKind.Unmanaged
                };
                return new ProcessingItem { DataBlock = dataBlock };
            }
            else
            {
                Cameras.Primitives.CameraImageStream img =
                    new Cameras.Primitives.CameraImageStream(
                          new Imaging.Primitives.Image2d(pixelWidth, pixelHeight, pixelType, true),
                          PixelHelper.GetBitsPerPixel(pixelType));

                IProcessingItem channelResult =
                    new CameraProcessingItem(img, bounds, null);
                return channelResult;
            }
        }

        public static void MarkAsPyramidTile(IProcessingItem processingItem)
        {
            // Needs a DataBlock on the item; sets the pyramid type to LayerN.
            processingItem.DataBlock.PyramidType = PyramidType.MultiSubblock;
        }

        public static IProcessingItem CreateProcessingItem(
                                                            SubsetBounds bounds,
                                                            int pixelWidth, int pixelHeight,
                                                            Imaging.PixelType pixelType)
        {
            // Always builds the non-camera kind, the same as the first branch of
            // CreateProcessingItemOfTypeLikeExample.
            var dataBlock = new ImageSubBlock(
                pixelType,
                bounds,
                new SubsetBounds(pixelWidth, pixelHeight))
            {
                ImageMemoryKind = MemoryKind.Unmanaged
            };
            return new ProcessingItem { DataBlock = dataBlock };
        }

        /// <summary>
        /// Try execute a readonly action under memory locking and return true on success, false otherwise.
        /// </summary>
        internal static bool DoImageAccessForRead(
                                        this IProcessingItem processingItem,
                                        Action<IntPtr, int, int, int, PixelType> action)
        {
            // Size, stride and pixel type are read before the lock and handed to the action
            // together with the buffer pointer.
            int width = processingItem.DataBlock.PixelBounds.SizeX;
            int height = processingItem.DataBlock.PixelBounds.SizeY;
            int stride = processingItem.DataBlock.Stride;
            PixelType pixelType = processingItem.DataBlock.PixelType;

            long size = processingItem.DataBlock.GetStoredSizeInBytes();
            // The buffer size is passed on as an int, so a block of, for example, 3 GB is rejected
            // with ArgumentException.
            if (size > int.MaxValue)
                throw new ArgumentException("DataBlock too large.");

            int bufferSize = (int)size;

            // Requests the whole block from offset 0 with read access and returns
            // DoMemoryOperation's result.
            return processingItem.DataBlock.DoMemoryOperation(
                (parameter, buffer, bufferSiz) =>
                {
                    action(buffer, width, height, stride, pixelType);
                },
                null,
                0L,
                bufferSize,
                bufferSize,
                MemoryAccessFlags.Read
                );
        }
    }
}
