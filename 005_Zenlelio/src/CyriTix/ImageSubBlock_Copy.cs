using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Threading;
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro;

namespace CyriTix
{
    /// <summary>
    /// This file compiles the small routines that are used very often and that have been screened for optimized performance.
    /// </summary>
    public partial class ImageSubBlock
    {
        /// <summary>
        /// Gets the memory rectangle in pixel coordinates that corresponds to the given logical bounds.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <returns>The rectangle, or an empty rectangle if the bounds lie outside.</returns>
        internal Int32Rect GetMemoryRect(SubsetBounds bounds)
        {
            int startX, sizeX;
            if (bounds != null && bounds.Contains(ImageDimension.X))
            {
                // The start is made relative to this block's logical origin, then scaled into
                // pixel coordinates below.
                startX = bounds.StartX - this.logicalBounds.StartX;
                sizeX = bounds.SizeX;
            }
            else
            {
                startX = 0;
                sizeX = this.logicalBounds.SizeX;
            }
            int startY, sizeY;
            if (bounds != null && bounds.Contains(ImageDimension.Y))
            {
                startY = bounds.StartY - this.logicalBounds.StartY;
                sizeY = bounds.SizeY;
            }
            else
            {
                startY = 0;
                sizeY = this.logicalBounds.SizeY;
            }
            // Rejects regions that lie entirely before or beyond this block. A region that touches
            // the far edge is still accepted.
            if (startX + sizeX < 0)
            {
                return Int32Rect.Empty;
            }
            if (startX > this.logicalBounds.SizeX)
            {
                return Int32Rect.Empty;
            }
            if (startY + sizeY < 0)
            {
                return Int32Rect.Empty;
            }
            if (startY > this.logicalBounds.SizeY)
            {
                return Int32Rect.Empty;
            }
            // Sizes are rounded and clamped to at least one pixel, while starts are truncated. For
            // example, a size of 100 at scale 0.25 gives 25.
            sizeX = (int)((double)sizeX * this.pixelBounds.SizeX / this.logicalBounds.SizeX + 0.5);
            sizeY = (int)((double)sizeY * this.pixelBounds.SizeY / this.logicalBounds.SizeY + 0.5);
            sizeX = sizeX > 0 ? sizeX : 1;
            sizeY = sizeY > 0 ? sizeY : 1;
            startX = (int)((double)startX * this.pixelBounds.SizeX / this.logicalBounds.SizeX);
            startY = (int)((double)startY * this.pixelBounds.SizeY / this.logicalBounds.SizeY);
            return new Int32Rect(startX, startY, sizeX, sizeY);
        }

        /// <summary>
        /// Gets the starting flat position of this image, relative to the other subunits.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <returns></returns>
        [Pure]
        private int GetSubUnitIndex(SubsetBounds bounds)
        {
            if (bounds == null)
            {
                bounds = this.Bounds;
            }
            int index = 0;
            int stride = 1;
            // Computes a row-major index over the non-XY dimensions, ignoring dimensions of size
            // 1. For example, C=2 with Z start 3 in a Z size of 5, and C coming first, gives 2 +
            // 3*C size.
            foreach (ImageDimension dimension in this.Bounds.GetContainedDimensions(false))
            {
                var subRange = bounds.GetRange(dimension); 
                var fullRange = this.Bounds.GetRange(dimension);
                if (fullRange != null && fullRange.Size > 1)
                {
                    int dimStart = subRange.Start - fullRange.Start; 
                    index += dimStart * stride; 
                    stride *= fullRange.Size;
                }
            }
            return index;
        }

        /// <summary>
        /// Sets the state to write access.
        /// </summary>
        private void SetWriteAccess()
        {
            // Setting isDirty makes the data eligible for swap-out in MakeSpace, and the new write
            // time invalidates the cached histogram.
            this.isDirty = true;
            this.lastWriteAccessTime = this.lastAccessTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Sets the state to read access.
        /// </summary>
        private void SetReadAccess()
        {
            this.lastAccessTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Internals copy pixels to buffer.
        /// </summary>
        /// <remarks>The source rect and clip region will be intersected.</remarks>
        /// <param name="bounds">The bounds.</param>
        /// <param name="sourceClipRect">The source clip rect.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="stride">The stride.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="rect">The rectangle.</param>
        /// <param name="clipRect">The clip rect. Astute (default: buffer size).</param>
        /// <param name="dataMapping">The data mapping.</param>
        /// <param name="origin">The origin of the bounds and the rect given.</param>
        /// <param name="cancel">The cancellation token.</param>
        /// <returns>
        /// true, if the copying succeeded.
        /// </returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1503:AvoidUmangedCodeIfPossible", Justification = "Local variables are extracted for the sake of the anonymous function.")]
        private bool InternalCopyPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, CancellationToken cancel)
        {
            // Code Analysis: Accessing member fields locally is recommended for performance
            if (this.IsDisposedCheck() || this.Stride <= 0)
            {
                return false;
            }

            // A null result means the requested bounds are invalid for the given origin.
            bounds = SubsetBounds.GetEffectiveBounds(this.logicalBounds, bounds, origin);
            if (bounds == null)
            {
                return false; // invalid or not wanted
            }

            if (!bounds.IntersectsWith(this.logicalBounds))
            {
                return false;
            }

            // rect describes the clip to the overall bounds
            var sourceRect = this.GetMemoryRect(bounds);
            var thisRect = new Int32Rect(0, 0, this.PixelBounds.SizeX, this.PixelBounds.SizeY);
            int thisStride = this.Stride;
            if (sourceRect.IsEmpty)
            {
                sourceRect = thisRect;
            }

            // byte offset within the sub unit corresponding to the given bounds
            int index = this.GetSubUnitIndex(bounds);
            if (rect.IsEmpty)
            {
                rect = new Int32Rect(0, 0, bounds.SizeX, bounds.SizeY);
            }
            if (!sourceClipRect.IsEmpty)
            {
                sourceClipRect = sourceRect.Intersect(sourceClipRect);
            }
            else
            {
                sourceClipRect = sourceRect;
            }
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
            // The destination width and height follow from the caller's buffer. For example,
            // stride 3000 at 3 bytes per pixel over 2,400,000 bytes gives 1000x800.
            var destinationRect = new Int32Rect(0, 0, stride / bytesPerPixel, bufferSize / stride);
            if (!clipRect.IsEmpty)
            {
                clipRect = destinationRect.Intersect(clipRect);
            }
            else
            {
                clipRect = destinationRect;
            }

            if (sourceRect.Y > this.PixelBounds.SizeY)
            {
                return false;
            }
            if (sourceRect.Y + sourceRect.Height < 0)
            {
                return false;
            }

            // Counts the bytes from the first requested line to the end of the plane, never more
            // than one whole plane.
            long totalSizeSourceY = (long)(this.pixelBounds.SizeY - sourceRect.Y) * thisStride;
            totalSizeSourceY = Math.Min(totalSizeSourceY, (long)this.pixelBounds.SizeY * thisStride);
            if (totalSizeSourceY <= 0)
            {
                return false; // nothing to do 
            }
            int bandOffsetY = Math.Max(0, sourceRect.Y);
            long offsetY = (long)bandOffsetY * thisStride;
            // Skips whole planes for the sub unit selected by GetSubUnitIndex.
            long offsetC = (long)index * this.PixelBounds.SizeY * thisStride; // 4D support
            offsetY += offsetC;

            IntPtr bufferPosition = buffer;
            int count = (int)Math.Min(int.MaxValue, totalSizeSourceY);
            if (this.clipToMaximumChunkSize)
            {
                // The limit is rounded down to whole lines so no line is split between chunks, and
                // it is never below 4096 bytes.
                var clip = MaximumChunkSize / thisStride * thisStride;
                clip = Math.Max(4096, clip);
                count = Math.Min(count, clip);
            }

            var data = this.BeginImageDataAccess();
            if (data == null)
            {
                return false;
            }
            bool valid = this.DoMemoryOperation(
                delegate(object parameter, IntPtr source, int sourceCount)
                {
                    // The block's memory region of the bounds (sourceRect) goes to rect of the
                    // buffer, scaled between the two; only pixels of this block are read. The
                    // plane starts bandOffsetY lines before the pointer given here.
                    var blockClipRect = thisRect.Intersect(sourceClipRect);
                    if (blockClipRect.Width > 0 && blockClipRect.Height > 0)
                    {
                        var planeAddress = new IntPtr((long)source - (long)bandOffsetY * thisStride);
                        PixelConverter.CopyPixels(planeAddress, thisStride, sourceRect, this.PixelType, blockClipRect, buffer, stride, rect, pixelType, clipRect, dataMapping, cancel);
                    }
                },
                null,
                offsetY,
                totalSizeSourceY,
                count,
                MemoryAccessFlags.Read);
            return valid;
        }

        /// <summary>
        /// Internals copy pixels from buffer.
        /// </summary>
        /// <remarks>The source rect and clip region will be intersected.</remarks>
        /// <param name="bounds">The bounds.</param>
        /// <param name="sourceClipRect">The source clip rect.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="stride">The stride.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="rect">The rectangle.</param>
        /// <param name="clipRect">The clip rect. Astute (default: buffer size).</param>
        /// <param name="origin">The origin.</param>
        /// <param name="cancel">The cancellation token.</param>
        /// <returns>
        /// true, if the copying succeeded.
        /// </returns>
        [SuppressMessage("Performance", "RCS1179:Unnecessary assignment (element access).")]
        private bool InternalCopyPixelsFromBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin, CancellationToken cancel)
        {
            // Code Analysis: Accessing member fields locally is recommended for performance
            if (this.IsDisposedCheck())
            {
                return false;
            }
           
            bounds = SubsetBounds.GetEffectiveBounds(this.logicalBounds, bounds, origin);
            if (bounds == null)
            {
                return false; // invalid or not wanted
            }

            if (!bounds.IntersectsWith(this.logicalBounds))
            {
                return false;
            }

            // rect describes the clip to the overall bounds
            var sourceRect = this.GetMemoryRect(bounds);
            var thisRect = new Int32Rect(0, 0, this.PixelBounds.SizeX, this.PixelBounds.SizeY);
            int thisStride = this.Stride;

            // byte offset within the sub unit corresponding to the given bounds
            int index = this.GetSubUnitIndex(bounds);
            if (sourceRect.IsEmpty)
            {
                sourceRect = thisRect;
            }
            if (rect.IsEmpty)
            {
                rect = new Int32Rect(0, 0, bounds.SizeX, bounds.SizeY);
            }
            if (!sourceClipRect.IsEmpty)
            {
                sourceClipRect = sourceRect.Intersect(sourceClipRect);
            }
            else
            {
                sourceClipRect = sourceRect;
            }
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
            var destinationRect = new Int32Rect(0, 0, stride / bytesPerPixel, bufferSize / stride);
            if (!clipRect.IsEmpty)
            {
                clipRect = destinationRect.Intersect(clipRect);
            }
            else
            {
                clipRect = destinationRect;
            }

            if (sourceRect.Y > this.PixelBounds.SizeY)
            {
                return false;
            }
            if (sourceRect.Y + sourceRect.Height < 0)
            {
                return false;
            }

            long totalSizeSourceY = (long)(this.pixelBounds.SizeY - sourceRect.Y) * thisStride;
            totalSizeSourceY = Math.Min(totalSizeSourceY, (long)this.pixelBounds.SizeY * thisStride);
            if (totalSizeSourceY <= 0)
            {
                return false; // nothing to do 
            }
            int bandOffsetY = Math.Max(0, sourceRect.Y);
            long offsetY = (long)bandOffsetY * thisStride;
            long offsetC = (long)index * this.PixelBounds.SizeY * thisStride; // 4D support
            offsetY += offsetC;

            IntPtr bufferPosition = buffer;
            int count = (int)Math.Min(int.MaxValue, totalSizeSourceY);
            if (this.clipToMaximumChunkSize)
            {
                var clip = MaximumChunkSize / thisStride * thisStride;
                clip = Math.Max(4096, clip);
                count = Math.Min(count, clip);
            }

            bool valid = this.DoMemoryOperation(
                delegate(object parameter, IntPtr destination, int destinationCount)
                {
                    // Mirrors the read path with source and destination swapped. No data mapping
                    // is applied when writing.
                    var blockClipRect = thisRect.Intersect(sourceClipRect);
                    if (blockClipRect.Width > 0 && blockClipRect.Height > 0)
                    {
                        var planeAddress = new IntPtr((long)destination - (long)bandOffsetY * thisStride);
                        PixelConverter.CopyPixels(buffer, stride, rect, pixelType, clipRect, planeAddress, thisStride, sourceRect, this.PixelType, blockClipRect, null, cancel);
                    }
                },
                null,
                offsetY,
                totalSizeSourceY,
                count,
                MemoryAccessFlags.Write);
            return valid;
        }
    }
}
