/*
 * Helper routines for export: in-place colour channel swaps, rectangles built from image bounds, a
 * check whether sub-blocks contain pixels, handling of M indices in bounds, zoom calculation, and
 * rendering of raw pixels into frozen WPF bitmaps. The two public CreateRawBitmapSource overloads
 * wrap an ImageAccessor or an ImageSubBlock in a small adapter, so that one private routine can
 * size, fill and copy the buffer and build the bitmap. CalcZoom supplies the zoom factor such a
 * call can use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using CyriTix;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using System.IO;
using System.Xml.Linq;
using System.Linq;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
	/// This class contains a bunch of utility methods needed mostly in export code.
	/// They may be moved elsewhere later.
	/// </summary>
	internal static partial class ExportUtilities
	{
		/// <summary>
		/// inplace conversion RGB to BGR
		/// </summary>
		/// <param name="buffer">input buffer</param>
		/// <param name="width">width in pixel</param>
		/// <param name="height">height in pixel</param>
		/// <param name="pitch">number of valid bytes per scanline</param>
		public static void ConvertRGBtoBGRInplace(byte[] buffer, int width, int height, int pitch)
		{
			// Each pixel must be exactly 3 bytes, and pitch at least width*3. Bytes 0 and 2 of
			// every pixel are swapped, so with width 2 the second pixel swaps offsets 3 and 5. Any
			// padding after width*3 bytes in a row is left untouched.
			int currOffset = 0;
			for (int posY = 0; posY < height; posY++)
			{
				for (int posX = 0; posX < width; posX++)
				{
					// pixels are expected to be 3 bytes in size
					byte temp = buffer[currOffset + posX*3 + 2];
					buffer[currOffset + posX*3 + 2] = buffer[currOffset + posX*3 + 0];
					buffer[currOffset + posX*3 + 0] = temp;
				}
				currOffset += pitch;
			}
		}

        /// <summary>
        /// in-place reordering of 16-bit-per-channel red, green, blue color indices requires unsafe pointer arithmetle
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pitch"></param>
        public unsafe static void ConvertRGB16toBGR16Inplace(byte[] buffer, int width, int height, int pitch)
        {
			// The array is pinned for the duration of the call; an empty array throws at buffer[0]
			// before anything is converted.
			fixed(byte *dstPtr = &buffer[0])
			{
				ConvertBGR48ToRGB48(new IntPtr(dstPtr), width, height, pitch);
			}
		}

		/// <summary>
		/// returns window rectangle from given image accessor
		/// </summary>
		/// <param name="imageAccessor"></param>
		/// <returns></returns>
		public static Int32Rect GetInt32RectFromImageAccessor(ImageAccessor imageAccessor)
		{
			// Builds the rectangle from the X and Y start and size of the bounds; other dimensions
			// are ignored.
			SubsetBounds bounds = imageAccessor.Bounds;
			return new Int32Rect(bounds.GetStart(ImageDimension.X),
								 bounds.GetStart(ImageDimension.Y),
								 bounds.GetSize(ImageDimension.X),
								 bounds.GetSize(ImageDimension.Y));
		}
		

		/// <summary>
		/// returns window rectangle from given image subblock
		/// </summary>
		/// <param name="subBlock">the subblock</param>
		/// <returns>the window rectangle</returns>
		public static Int32Rect GetInt32RectFromSubBlock(ImageSubBlock subBlock)
		{
			SubsetBounds bounds = subBlock.Bounds;
			return new Int32Rect(bounds.GetStart(ImageDimension.X),
								 bounds.GetStart(ImageDimension.Y),
								 bounds.GetSize(ImageDimension.X),
								 bounds.GetSize(ImageDimension.Y));
		}

		/// <summary>
		/// Returns true, if the subblocks in the collection contain pixels.
		/// </summary>
		/// <param name="imageSubBlockCollection"></param>
		/// <returns></returns>
		public static bool HasSubBlockCollectionPixels(ImageSubBlockCollection imageSubBlockCollection)
		{
			// A null collection counts as having no pixels; an empty one also yields false,
			// because Any finds no element.
			if (imageSubBlockCollection == null)
			{
				return false;
			}

			return imageSubBlockCollection.Any(
				delegate(ImageSubBlock subBlock) { return subBlock.HasPixels; }
				);
		}

		// different overloads for CreateRawBitmapSource, depending on ImageAccessor or ImageSubBlock
		public static BitmapSource CreateRawBitmapSource(ImageAccessor subImg, double zoom, DataMapping dataMapping, System.Windows.Media.PixelFormat destFmt)
		{
			// Both overloads only pick the adapter; all sizing and copying happens in the private
			// overload.
			return CreateRawBitmapSource(new ImageAccessorBitmapCopyPixelsRaw(subImg), zoom, dataMapping, destFmt);
		}
		public static BitmapSource CreateRawBitmapSource(ImageSubBlock subBlock, double zoom, DataMapping dataMapping, System.Windows.Media.PixelFormat destFmt)
		{
			return CreateRawBitmapSource(new ImageSubBlockBitmapCopyPixelsRaw(subBlock), zoom, dataMapping, destFmt);
		}

		/// <summary>
		/// interface common to ImageAcessor and ImageSubBlock
		/// </summary>
		private interface IBitmapCopyPixelsRaw
		{
			/// <summary>
			/// Both adapters forward these calls unchanged, so the private renderer need not know
			/// which source type it holds.
			/// </summary>
			SubsetBounds GetSubsetBounds();
			bool CopyPixelsToBuffer(SubsetBounds bounds, System.Windows.Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, System.Windows.Int32Rect rect, System.Windows.Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin);
		}

		/// <summary>
		/// implementation of IBitmapCopyRaw with ImageAccessor delegation
		/// </summary>
		private sealed class ImageAccessorBitmapCopyPixelsRaw : IBitmapCopyPixelsRaw
		{
			private ImageAccessor subImg;

			public ImageAccessorBitmapCopyPixelsRaw(ImageAccessor subImg) { this.subImg = subImg; }
			private ImageAccessorBitmapCopyPixelsRaw() { }

			#region IBitmapCopyPixelsRaw implementation
			public SubsetBounds GetSubsetBounds() { return subImg.Bounds; }
			public bool CopyPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin)
			{
				return subImg.CopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin);
			}
			#endregion
		}

		/// <summary>
		/// implementation of IBitmapCopyRaw with ImageSubBlock delegation
		/// </summary>
		private sealed class ImageSubBlockBitmapCopyPixelsRaw : IBitmapCopyPixelsRaw
		{
			private ImageSubBlock imgSubBlock;
			public ImageSubBlockBitmapCopyPixelsRaw(ImageSubBlock imgSubBlock) { this.imgSubBlock = imgSubBlock; }
			private ImageSubBlockBitmapCopyPixelsRaw() { }
			#region IBitmapCopyPixelsRaw implementation
			public SubsetBounds GetSubsetBounds() { return imgSubBlock.Bounds; }
			public bool CopyPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin)
			{
				return imgSubBlock.CopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin);
			}
			#endregion
		}

		/// <summary>
		/// raw pixel data export utility for fast export: avoids BitmapImage and BitmapEncoder circumvent using raw pixels
		/// works with ImageSubBlock or ImageAccessor, determined by IBitmapCopyPixelsRaw interface
		/// </summary>
		/// <param name="image">image data</param>
		/// <param name="zoom">zoom factor</param>
		/// <param name="dataMapping"></param>
		/// <param name="destFmt">pixel format of the resulting bitmap</param>
		/// <returns></returns>
		private static BitmapSource CreateRawBitmapSource(IBitmapCopyPixelsRaw image, double zoom, DataMapping dataMapping, System.Windows.Media.PixelFormat destFmt)
		{
			// Rgb48 output is copied internally as Bgr48 and swapped afterwards at the Bgr48 check
			// below; the other three formats are copied directly. Any other format throws
			// ArgumentException.
			PixelType internalPixelType;
			// proper enum mapping
			if (destFmt == PixelFormats.Rgb48)
			{
				internalPixelType = PixelType.Bgr48;
			}
			else if (destFmt == PixelFormats.Gray16)
			{
				internalPixelType = PixelType.Gray16;
			}
			else if (destFmt == PixelFormats.Gray8)
			{
				internalPixelType = PixelType.Gray8;
			}
			else if (destFmt == PixelFormats.Bgr24)
			{
				internalPixelType = PixelType.Bgr24;
			}
			else
			{
				throw new ArgumentException("unsupported pixelformat");
			}
			// bitmap size should allow a full channel acquisition area
			int newBmpWidth = Math.Max(1, (int)(image.GetSubsetBounds().SizeX * zoom + 0.5));
			int newBmpHeight = Math.Max(1, (int)(image.GetSubsetBounds().SizeY * zoom + 0.5));
			// Rows carry no padding, so for example a Bgr24 bitmap 501 pixels wide has a stride of
			// 1503 bytes.
			int stride = newBmpWidth * PixelHelper.GetBytesPerPixel(internalPixelType);
			// The product is formed in long so that huge images reach the size check instead of
			// overflowing int.
			long dstBufSize = (long)stride * (long)newBmpHeight;
			if (dstBufSize >= Int32.MaxValue)
			{
				throw new OutOfMemoryException("BitmapBufferSize too large");
			}

			Int32Rect rect = new Int32Rect(0, 0, newBmpWidth, newBmpHeight);

			// allocate the write bitmap and buffer
			GlobalUnmanagedMemory writeBitmapBuffer = new GlobalUnmanagedMemory((int)dstBufSize);
			// The background byte is 0 unless TransparencyInfo is present and not a lower
			// threshold, in which case it is 255; pixels that the copy does not write keep this
			// value.
			writeBitmapBuffer.Fill(dataMapping.TransparencyInfo == null ? (byte)0 : (dataMapping.TransparencyInfo.IsLowerThreshold ? (byte)0 : (byte)255));

			BitmapSource writeBitmap = null;
			// The lock spans both the pixel copy and BitmapSource.Create, the two steps that read
			// or write the buffer through its pointer.
			using (DataLock dataLock = new DataLock(writeBitmapBuffer))
			{
				image.CopyPixelsToBuffer(image.GetSubsetBounds(), Int32Rect.Empty, writeBitmapBuffer.GetPtr(), (int)writeBitmapBuffer.Size, stride, internalPixelType, rect, Int32Rect.Empty, dataMapping, BoundsOrigin.Zero);
				if (internalPixelType == PixelType.Bgr48)
				{
					// swap from BGR to RGB48 order (in-place)        
					ConvertBGR48ToRGB48(writeBitmapBuffer.GetPtr(), newBmpWidth, newBmpHeight, stride);
				}

				writeBitmap = BitmapSource.Create(newBmpWidth, newBmpHeight, 96, 96, destFmt, null,
											  writeBitmapBuffer.GetPtr(), (int)writeBitmapBuffer.Size, stride);
			}
			// Freezing makes the bitmap immutable, so it can be handed to other threads; the
			// unmanaged buffer is released right after.
			writeBitmap.Freeze();
			// for further processing
			writeBitmapBuffer.Dispose();

			return writeBitmap;
		}

		/// <summary>
		/// Shorthand for the not so intuitively named List.RemoveAll().
		/// </summary>
		/// <param name="collection">The collection a element will be removed from.</param>
		/// <param name="match">Predicate for the element that is to be removed.</param>
		public static void RemoveIf<T>(ICollection<T> collection, Predicate<T> match)
		{
			// elements may not be removed while iterating (changing count)
			List<T> tempList = new List<T>();

			// Matches are collected first and removed in a second pass, because changing a
			// collection while enumerating it throws. Each matching occurrence is removed once.
			foreach (T item in collection)
			{
				if (match(item))
				{
					tempList.Add(item);
				}
			}

			foreach (T item in tempList)
			{
				collection.Remove(item);
			}
			tempList.Clear();
		}
		/// <summary>
		/// Never modifies the bounds passed in. It returns them unchanged when there is no index
		/// and M is not valid, and otherwise returns a clone with M either marked invalid or set to
		/// the single index.
		/// </summary>
		public static SubsetBounds AddMIndexIfPresent(SubsetBounds bounds, int? indexM)
		{

			if (!indexM.HasValue)
			{
				if (!bounds.ValidM)
				{
					return bounds;										// no M index to add
				}
				else
				{
					SubsetBounds boundsDup = bounds.Clone();				// we have to remove a M index
                    boundsDup.ValidM = false;
					return boundsDup;
				}
			}
			else															// we have a M index to add
			{
				SubsetBounds boundsDup = bounds.Clone();
				boundsDup.SetStart(ImageDimension.M, indexM.Value);
				boundsDup.SetSize(ImageDimension.M, 1);
				return boundsDup;
			}
		}


        /// <summary>
        /// Without a valid maximum the configured zoom is returned as it is. Otherwise, with a
        /// 2000x1000 rect and a maximum of 500, the factor is 0.25 and zoom 1 gives 0.25. With a
        /// 400x300 rect, the factor 1.25 gives max(zoom, 1), so zoom 0.5 gives 1.
        /// </summary>
        public static double CalcZoom(Int32Rect rect, ImageExporterOptions options)
		{
            if (!options.PanAndZoom.IsMaxWidthOrHeightValid())
            {
                return options.PanAndZoom.Zoom;
            }
            else
            {
                // A zero-sized rect makes the double division below give positive infinity, which
                // takes the branch that returns max(zoom, 1).
                int MaxDimension = Math.Max(rect.Width, rect.Height);
                double resizingFactor = (double)(options.PanAndZoom.MaxWidthOrHeightPerImage) / (double)MaxDimension;

                double retZoom;
                if (resizingFactor >= 1) // do not stretch the image, pixel upsampling gives worse quality!
                {
                    retZoom = Math.Max(options.PanAndZoom.Zoom, 1);
                }
                else
                {
                    retZoom = Math.Min(options.PanAndZoom.Zoom, resizingFactor);
				}
                return retZoom;
            }
		}
	}
}
