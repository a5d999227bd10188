/*
 * Renders a region of an image accessor into a frozen Bgr24 WPF bitmap and records, in two live
 * info counters, how many calls were made and how many timestamp ticks they took.
 * CreateBitmapSource settles the bounds and scale, works out the output size and hands off to
 * RenderBgr24. RenderBgr24 fills one zeroed pixel array in one of two ways. A color image is
 * copied through a single data mapping. For gray channels, each channel is rendered into a scratch
 * buffer, tinted and added into the array.
 */
using System;
using System.Threading;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Diagnostics;

namespace CyriTix.View
{
    public static partial class BitmapHelper
    {
        /// <summary>
        /// Accumulates raw Stopwatch timestamp differences, not milliseconds, and includes calls
        /// that end up returning null.
        /// </summary>
        private static LiveInfoItem createBitmapSourceTicksCounter = LiveInfoItems.Open(LiveInfoCategories.Imaging, LiveInfoCategories.ImagingCounters.CreateBitmapSourceTicks);

        private static LiveInfoItem numCreateBitmapSourceCounter = LiveInfoItems.Open(LiveInfoCategories.Imaging, LiveInfoCategories.ImagingCounters.NumCreateBitmapSource);

        /// <summary>
        /// Static and process-wide, so setting BitmapPixelCreatorType changes it for every caller.
        /// </summary>
        private static Type bitmapPixelCreatorType = typeof(BitmapPixelCreator);

        public static Type BitmapPixelCreatorType
        {
            get { return bitmapPixelCreatorType; }
            set { bitmapPixelCreatorType = value; }
        }

        /// <summary>
        /// Passes CancellationToken.None, so this overload returns null only when nothing could be
        /// read.
        /// </summary>
        public static BitmapSource CreateBitmapSource(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting displaySetting, double scale)
        {
            return CreateBitmapSource(imageAccessor, bounds, displaySetting, scale, CancellationToken.None);
        }

        /// <summary>
        /// Renders bounds (relative to the accessor, default: all of it) at the given scale into a
        /// Bgr24 bitmap: a color image through the data mapping of its first channel; gray
        /// channels each through their own data mapping, tinted with the channel color and added
        /// up (only the selected channels when more than one is selected). Returns null if
        /// cancelled or if nothing could be read.
        /// </summary>
        public static BitmapSource CreateBitmapSource(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting displaySetting, double scale, CancellationToken cancel)
        {
            // Counted before any checks, so every call is counted, including those that return
            // null.
            numCreateBitmapSourceCounter.Increment();
            long startTicks = System.Diagnostics.Stopwatch.GetTimestamp();
            // Bounds are relative to the accessor, so the default region starts at 0,0 and spans
            // the accessor's full X and Y sizes.
            SubsetBounds effectiveBounds = bounds ?? new SubsetBounds(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            if (scale <= 0 || double.IsNaN(scale))
            {
                scale = 1;
            }

            // Rounds half up and never goes below 1 pixel, e.g. SizeX 1001 at scale 0.5 gives
            // (int)(500.5 + 0.5) = 501.
            int width = Math.Max(1, (int)(effectiveBounds.SizeX * scale + 0.5));
            int height = Math.Max(1, (int)(effectiveBounds.SizeY * scale + 0.5));
            int stride;
            byte[] pixels = RenderBgr24(imageAccessor, effectiveBounds, displaySetting, width, height, cancel, out stride);
            // Stopped before the null check, so cancelled and failed renders are timed as well.
            createBitmapSourceTicksCounter.IncrementBy(System.Diagnostics.Stopwatch.GetTimestamp() - startTicks);
            if (pixels == null)
            {
                return null;
            }

            var bitmap = BitmapSource.Create(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null, pixels, stride);
            // A frozen bitmap is immutable and can be handed to other threads, such as the UI
            // thread.
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Renders bounds (relative to the accessor) into a Bgr24 pixel array of the given size, as
        /// described at CreateBitmapSource. Returns null if cancelled or if nothing could be read.
        /// </summary>
        internal static byte[] RenderBgr24(ImageAccessor imageAccessor, SubsetBounds effectiveBounds, DisplaySetting displaySetting, int width, int height, CancellationToken cancel, out int stride)
        {
            // Rows are padded to a multiple of 4 bytes, e.g. width 5 needs 15 bytes and gets (15 +
            // 3) & ~3 = 16.
            stride = (width * 3 + 3) & ~3;
            var rect = new System.Windows.Int32Rect(0, 0, width, height);
            // The new array starts all zero (black); the gray path depends on this because it adds
            // each channel onto the existing values.
            var pixels = new byte[stride * height];
            var channels = displaySetting != null ? displaySetting.Channels : null;
            bool valid;

            if (imageAccessor.PixelType.GetIsColor())
            {
                // Only the first channel's mapping is used for a color image, and it is null when
                // there are no channels.
                DataMapping mapping = channels != null && channels.Count > 0 ? channels[0] : null;
                valid = imageAccessor.CopyPixelsToArray(effectiveBounds, System.Windows.Int32Rect.Empty, pixels, stride, 0, PixelType.Bgr24, rect, System.Windows.Int32Rect.Empty, mapping, BoundsOrigin.Relative, cancel);
            }
            else
            {
                valid = false;
                // An accessor without a C dimension is treated as one channel at index 0.
                int startC = imageAccessor.Bounds.Contains(ImageDimension.C) ? imageAccessor.Bounds.StartC : 0;
                int sizeC = imageAccessor.Bounds.Contains(ImageDimension.C) ? imageAccessor.Bounds.SizeC : 1;
                int selected = 0;
                // Counts the selected settings, considering only channels that the image actually
                // has.
                for (int c = 0; channels != null && c < channels.Count && c < sizeC; c++)
                {
                    if (channels[c].IsSelected)
                    {
                        selected++;
                    }
                }

                // The scratch gray buffer has its own 4-byte-aligned stride: width 5 gives 8.
                int grayStride = (width + 3) & ~3;
                var gray = new byte[grayStride * height];
                for (int c = 0; c < sizeC; c++)
                {
                    // Cancellation is checked once per channel and discards any channels already
                    // added.
                    if (cancel.IsCancellationRequested)
                    {
                        return null;
                    }

                    ChannelSetting channel = channels != null && c < channels.Count ? channels[c] : null;
                    // Unselected channels are skipped only when two or more are selected. With 0
                    // or 1 selected, every channel is drawn; for example, 3 channels with only one
                    // selected still renders all 3.
                    if (channel != null && selected > 1 && !channel.IsSelected)
                    {
                        continue;
                    }

                    // Cloned so that narrowing to one C plane never changes the caller's bounds.
                    SubsetBounds channelBounds = effectiveBounds.Clone();
                    if (sizeC > 1 || imageAccessor.Bounds.Contains(ImageDimension.C))
                    {
                        channelBounds.StartC = startC + c;
                        channelBounds.SizeC = 1;
                    }

                    // Cleared so that a partial copy can't leave the previous channel's values
                    // behind.
                    Array.Clear(gray, 0, gray.Length);
                    // A channel that fails to copy is skipped, and the result stays null only if
                    // all channels fail.
                    if (!imageAccessor.CopyPixelsToArray(channelBounds, System.Windows.Int32Rect.Empty, gray, grayStride, 0, PixelType.Gray8, rect, System.Windows.Int32Rect.Empty, channel, BoundsOrigin.Relative, cancel))
                    {
                        continue;
                    }

                    valid = true;
                    // Each channel is tinted with its own color when the image has several
                    // channels or a selection exists; otherwise the channel is drawn in white,
                    // which gives plain gray.
                    var color = channel != null && (sizeC > 1 || selected > 0) ? channel.Color : System.Windows.Media.Colors.White;
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // Adds value * component / 255 in integer math and clamps at 255. For
                            // example, value 200 with component 128 adds 100, and 200 + 100 is
                            // capped at 255.
                            int value = gray[y * grayStride + x];
                            int offset = y * stride + x * 3;
                            pixels[offset] = (byte)Math.Min(255, pixels[offset] + value * color.B / 255);
                            pixels[offset + 1] = (byte)Math.Min(255, pixels[offset + 1] + value * color.G / 255);
                            pixels[offset + 2] = (byte)Math.Min(255, pixels[offset + 2] + value * color.R / 255);
                        }
                    }
                }
            }

            // Also catches a cancellation that arrives during the last copy, including on the
            // color path.
            if (!valid || cancel.IsCancellationRequested)
            {
                return null;
            }

            return pixels;
        }
    }
}
