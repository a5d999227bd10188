/*
 * Members of the image core that the processing functions of another version call and the core
 * lacks, each built on what the core has: the metadata of an IImage (as MetadataHelpers reads
 * it), statistics of an accessor or a 2D image (Statistics.CalculateFromImageData line by line,
 * merged), standalone copies and documents of an accessor, the data of several 2D images, and the
 * swap permission of an accessor's pixel data (BinaryData.PreventSwapOut), the value range of an
 * image (PixelConverter.GetMinMax) as a (minimum, maximum) vector, and the shorter pixel copy forms
 * (no data mapping: reading a rectangle of the accessor relative to it, as the component
 * extractors read; writing tiles at their place in the whole image, as the output assemblers do).
 */
using System;
using System.Linq;
using System.Windows;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace CyriTix
{
    public static class ImageProcessingExtensions
    {
        /// <summary>
        /// The metadata of a document or an accessor; other images carry none.
        /// </summary>
        public static ImageMetadataStore GetMetadata(this IImage image)
        {
            if (image is ImageDocument)
            {
                return ((ImageDocument)image).Metadata;
            }

            if (image is ImageAccessor)
            {
                return ((ImageAccessor)image).Metadata;
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// One Statistics per channel over the pixels of the image (its border left out).
        /// </summary>
        public static unsafe Statistics[] Statistics(this Image2d image)
        {
            Statistics[] result = null;
            using (new ImageDataLock(image))
            {
                Image2dData data = image.Data;
                int rowBytes = data.width * PixelHelper.GetBytesPerPixel(image.PixelType);
                for (int y = 0; y < data.height; y++)
                {
                    IntPtr line = (IntPtr)((byte**)data.dataLines)[y];
                    Statistics[] row = Zenlelio.Micro.Processing.Primitives.Statistics.CalculateFromImageData(line, rowBytes, image.PixelType, StatisticsEvaluationMode.ComponentWise);
                    if (result == null)
                    {
                        result = row;
                    }
                    else
                    {
                        for (int c = 0; c < result.Length; c++)
                        {
                            result[c].Merge(row[c]);
                        }
                    }
                }
            }

            return result ?? new Statistics[0];
        }

        /// <summary>
        /// The statistics of all pixels of the accessor's plane, every channel merged into one.
        /// </summary>
        public static Statistics Statistics(this ImageAccessor accessor)
        {
            SubsetBounds bounds = accessor.Bounds;
            using (Image2d image = new Image2d(bounds.SizeX, bounds.SizeY, accessor.PixelType, Image2dBorder.Empty))
            {
                image.InitializeFrom(accessor, new Int32Rect(0, 0, bounds.SizeX, bounds.SizeY), Image2dBorder.Empty, Image2dInitializeModes.CopyContent, accessor.PixelType, -1);
                Statistics merged = new Statistics();
                foreach (Statistics channel in image.Statistics())
                {
                    merged.Merge(channel);
                }

                return merged;
            }
        }

        /// <summary>
        /// Allows (true) or prevents (false) swapping out the pixel data of the accessor's sub
        /// blocks.
        /// </summary>
        public static void EnableSwap(this ImageAccessor accessor, bool enable)
        {
            foreach (ImageSubBlock subBlock in accessor.GetSubBlocks())
            {
                if (subBlock.Data != null)
                {
                    subBlock.Data.PreventSwapOut = !enable;
                }
            }
        }

        public static void EnableSwap(this ImageAccessor[] accessors, bool enable)
        {
            foreach (ImageAccessor accessor in accessors)
            {
                accessor.EnableSwap(enable);
            }
        }

        /// <summary>
        /// A new document holding a copy of the accessor's pixels (ImageDocumentHelpers).
        /// </summary>
        public static ImageDocument CreateDocument(this ImageAccessor accessor)
        {
            return ImageDocumentHelpers.CreateDocument(accessor, null);
        }

        /// <summary>
        /// The same with the container document whose metadata the new document takes (FFT's tile documents).
        /// </summary>
        public static ImageDocument CreateDocument(this ImageAccessor accessor, ImageDocument container)
        {
            return ImageDocumentHelpers.CreateDocument(accessor, container);
        }

        /// <summary>
        /// A standalone accessor with a copy of the accessor's pixels.
        /// </summary>
        public static ImageAccessor CreateCopy(this ImageAccessor accessor)
        {
            ImageAccessor copy = ImageAccessor.CreateStandaloneInstance(accessor);
            copy.CopyPixelsFromOtherAccessor(accessor);
            return copy;
        }

        /// <summary>
        /// A standalone accessor with a copy of the pixels of rect (X and Y of the accessor's
        /// bounds).
        /// </summary>
        public static ImageAccessor CreateCopy(this ImageAccessor accessor, Int32Rect rect)
        {
            SubsetBounds bounds = accessor.Bounds.Clone();
            bounds.StartX = rect.X;
            bounds.StartY = rect.Y;
            bounds.SizeX = rect.Width;
            bounds.SizeY = rect.Height;
            ImageAccessor copy = ImageAccessor.CreateStandaloneInstance(bounds, accessor.PixelType);
            copy.CopyPixelsFromOtherAccessor(accessor);
            return copy;
        }

        /// <summary>
        /// Minimum and maximum of the image's values inside rect (empty: everything), as
        /// PixelConverter measures them; null for images that are neither document nor accessor.
        /// </summary>
        public static Zenlelio.Micro.Processing.Numerics.Vector GetMinMax(this IImage image, Int32Rect rect)
        {
            float min, max;
            if (image is ImageDocument)
            {
                PixelConverter.GetMinMax((ImageDocument)image, rect, out min, out max);
            }
            else if (image is ImageAccessor)
            {
                PixelConverter.GetMinMax((ImageAccessor)image, rect, out min, out max);
            }
            else
            {
                return null;
            }

            return new Zenlelio.Micro.Processing.Numerics.Vector(min, max);
        }

        public static bool CopyPixelsToBuffer(this ImageAccessor accessor, SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect)
        {
            return accessor.CopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, null, BoundsOrigin.Relative);
        }

        public static bool CopyPixelsFromBuffer(this ImageAccessor accessor, SubsetBounds bounds, Int32Rect shieldRect, IntPtr buffer, int bufferSize, int sourceStride, PixelType sourcePixelType, Int32Rect sourceRect, Int32Rect targetRect)
        {
            return accessor.CopyPixelsFromBuffer(bounds, shieldRect, buffer, bufferSize, sourceStride, sourcePixelType, sourceRect, targetRect, BoundsOrigin.Absolute);
        }

        /// <summary>
        /// The data of each image, in order (the images must be locked).
        /// </summary>
        public static Image2dData[] ToDataArray(this Image2d[] images)
        {
            return images.Select(i => i.Data).ToArray();
        }
    }
}
