using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;


namespace CyriTix.View
{
    /// <summary>
    /// Provides an asynchronous way to create and post a displayable pixel buffer
    /// </summary>
    public static partial class DisplayPixelCreator
    {
        /// <summary>
        /// Creates the pixels for a bitmap source asynchronously
        /// </summary>
        /// <param name="bitmapPixels">The bitmap buffer (must be the correct size, i.e. bitmapRect.Width * bitmapRect.Height * 4</param>
        /// <param name="bitmapRect">The bitmap rect</param>
        /// <param name="imageAccessor">The image accessor</param>
        /// <param name="displaySetting">The display setting</param>
        /// <param name="action">Actoin to perfom after completition (for example update an image control)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="done">Action to perfom when done (with bool parameter indicating wether cancelled)</param>
        /// <remarks>Since this method is async and we do not use any locks, we have to create a new byte[] instance (if proposed byte[] is null or wrong size)</remarks>
        /// <returns>The pixel byte array, never null</returns>
        public static byte[] UpdatePixelsAsync(byte[] bitmapPixels, Int32Rect bitmapRect, ImageAccessor imageAccessor,
            DisplaySetting displaySetting, Action<Int32Rect, Array, int, int> action, CancellationToken cancellationToken, Action<bool> done)
        {
            // The buffer is sized before the task starts so the caller gets the same array the
            // task fills.
            bitmapPixels = DisplayPixelCreator.EnsureBuffer(bitmapRect, bitmapPixels);
            var task = new Task(() => DisplayPixelCreator.UpdatePixels(
                bitmapPixels, bitmapRect, imageAccessor, displaySetting, action, cancellationToken, done));

            // Throws exception only if the task is already canceled
            if (!cancellationToken.IsCancellationRequested)
            {
                // Do not use try/catch here - any exception thrown is an error that should definitively be fixed
                task.Start();
            }
            else if (done != null)
            {
                done(true);
            }

            return bitmapPixels;
        }

        /// <summary>
        /// Creates the pixels for a bitmap source, synchronuosly (!)
        /// </summary>
        /// <param name="bitmapPixels">Bitmap buffer (may be null or of wrong size)</param>
        /// <param name="bitmapRect">Rect of the bitmap</param>
        /// <param name="imageAccessor">Accessor for image data</param>
        /// <param name="displaySetting">Display settings</param>
        /// <param name="action">Action to perform after completition</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <param name="done">Epilog; called synchronuosly before returning (with true if cancelled)</param>
        /// <returns>The pixel byte array, never null</returns>
        public static byte[] UpdatePixels(byte[] bitmapPixels, Int32Rect bitmapRect, ImageAccessor imageAccessor,
            DisplaySetting displaySetting, Action<Int32Rect, Array, int, int> action, CancellationToken cancellationToken, Action<bool> done)
        {
            // An empty image or early cancellation calls done here and returns without rendering.
            if (imageAccessor.Bounds.GetTotalSize() == 0 || cancellationToken.IsCancellationRequested)
            {
                if (done != null)
                {
                    done(cancellationToken.IsCancellationRequested);
                }

                return DisplayPixelCreator.EnsureBuffer(bitmapRect, bitmapPixels);
            }

            // If proposed buffer is null or wrong size, allocate new one
            bitmapPixels = DisplayPixelCreator.EnsureBuffer(bitmapRect, bitmapPixels);

            unsafe
            {
                fixed (byte* pb = bitmapPixels)
                {
                    var zeroAdjustedRect = bitmapRect;
                    // The pixel writer sees the buffer as starting at the origin; the original
                    // rect with its offset is passed on only to action.
                    zeroAdjustedRect.X = zeroAdjustedRect.Y = 0;

                    var stride = zeroAdjustedRect.Width * 4; 

                    var w = Stopwatch.StartNew();

                    DisplayPixelCreator.UnsafeUpdatePixels(imageAccessor, new IntPtr(pb), stride, zeroAdjustedRect, displaySetting, cancellationToken);

                    w.Stop();
                }
            }

            if (action != null && !cancellationToken.IsCancellationRequested)
            {
                // Stride passed is Width * 4, i.e. 4 bytes per pixel; for a 100 pixel wide rect
                // that is 400.
                action(bitmapRect, bitmapPixels, bitmapRect.Width * 4, 0);
            }

            if (done != null)
            {
                done(cancellationToken.IsCancellationRequested);
            }

            return bitmapPixels;
        }

        private static byte[] EnsureBuffer(Int32Rect bitmapRect, byte[] existingBitmapPixels)
        {
            // Computed as long so Width * Height * 4 cannot overflow before the check; a 30000 x
            // 30000 rect needs 3.6e9 bytes and is rejected.
            var length = (long)bitmapRect.Width * bitmapRect.Height * 4;
            if (length > int.MaxValue)
            {
                throw new ArgumentException("Size is currently limited to 32 Bit");
            }

            // A larger existing buffer is reused as is, so the returned array may be longer than
            // the rect needs.
            return existingBitmapPixels == null || existingBitmapPixels.LongLength < length ? new byte[length] : existingBitmapPixels;
        }
    }
}
