/*
 * Splits a BGR-family image into three one-channel images, or a Gray64ComplexFloat image into real
 * and imaginary Gray32Float images, in 2D or slice by slice in 3D. Each public Execute first fixes
 * the output pixel type (BGR only). It then initializes the outputs from the input, sets each
 * output's plane index and original pixel type, and locks all images. Inside the lock it calls
 * ExecuteSplitBgr or ExecuteSplitComplex on each 2D data block. Both route to CopyComponent, which
 * walks every pixel of the extent the buffers share, borders included, and converts value by value
 * through ReadValue and WriteValue.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class SplitChannels
	{
		/// <summary>
		/// Passes the input's own type as the requested target, so VerifyAndAdjustPixelType decides
		/// the result: Bgr24 or Bgra32 gives Gray8, Bgr48 gives Gray16, Bgr96Float gives
		/// Gray32Float.
		/// </summary>
		public void Execute(Image2d imageIn, Image2d imageRedOut, Image2d imageGreenOut, Image2d imageBlueOut)
		{
			this.Execute(imageIn, imageRedOut, imageGreenOut, imageBlueOut, imageIn.PixelType);
		}

		public void Execute(Image3d imageIn, Image3d imageRedOut, Image3d imageGreenOut, Image3d imageBlueOut, PixelType dstPixelType)
		{
			dstPixelType = this.VerifyAndAdjustPixelType(imageIn.PixelType, dstPixelType);
			imageRedOut.InitializeFrom(imageIn, Image3dInitializeModes.CopyBorders, dstPixelType);
			imageGreenOut.InitializeFrom(imageIn, Image3dInitializeModes.CopyBorders, dstPixelType);
			imageBlueOut.InitializeFrom(imageIn, Image3dInitializeModes.CopyBorders, dstPixelType);

			// Plane numbers follow the B, G, R memory order used by ExecuteSplitBgr, so blue is
			// plane 0 and red is plane 2.
			imageBlueOut.PixelPlane = 0;
			imageGreenOut.PixelPlane = 1;
			imageRedOut.PixelPlane = 2;

			imageGreenOut.PixelTypeOrg = imageRedOut.PixelTypeOrg = imageBlueOut.PixelTypeOrg = imageIn.PixelType;
			using (ImageDataLock lockedImages = new ImageDataLock(imageIn, imageRedOut, imageGreenOut, imageBlueOut))
			{
				// The smallest total depth, border slices included, bounds the loop so that no
				// image is indexed past its own slices.
				int depth = Math.Min(Math.Min(Math.Min(imageRedOut.TotalDepth, imageGreenOut.TotalDepth), imageBlueOut.TotalDepth), imageIn.TotalDepth);

				// Slice indices start at minus the front border, so the front border slices are
				// split first. For example, a front border of 2 with a total depth of 10 visits
				// slices -2 to 7.
				for (int count = 0, slice = -imageIn.Border.front; count < depth; count++, slice++)
				{
					this.ExecuteSplitBgr(imageIn[slice].Data, imageRedOut[slice].Data, imageGreenOut[slice].Data, imageBlueOut[slice].Data);
				}
			}
		}

		public void Execute(Image2d imageIn, Image2d imageRedOut, Image2d imageGreenOut, Image2d imageBlueOut, PixelType dstPixelType)
		{
			dstPixelType = this.VerifyAndAdjustPixelType(imageIn.PixelType, dstPixelType);
			imageRedOut.InitializeFrom(imageIn, Image2dInitializeModes.ExtentWithBorder, dstPixelType);
			imageGreenOut.InitializeFrom(imageIn, Image2dInitializeModes.ExtentWithBorder, dstPixelType);
			imageBlueOut.InitializeFrom(imageIn, Image2dInitializeModes.ExtentWithBorder, dstPixelType);

			imageBlueOut.PixelPlane = 0;
			imageGreenOut.PixelPlane = 1;
			imageRedOut.PixelPlane = 2;
			imageGreenOut.PixelTypeOrg = imageRedOut.PixelTypeOrg = imageBlueOut.PixelTypeOrg = imageIn.PixelType;

			using (var images = new ImageDataLock(imageIn, imageRedOut, imageGreenOut, imageBlueOut))
			{
				this.ExecuteSplitBgr(imageIn.Data, imageRedOut.Data, imageGreenOut.Data, imageBlueOut.Data);
			}
		}

		public void Execute(Image3d imageIn, Image3d imageRealOut, Image3d imageImagOut)
		{
			// Only gray complex input is accepted here; Bgr192ComplexFloat goes through the BGR
			// overloads, which keep both parts per channel.
			if (imageIn.PixelType != PixelType.Gray64ComplexFloat)
			{
				throw new System.ArgumentException("Input Pixel type must be Complex");
			}
			imageRealOut.InitializeFrom(imageIn, Image3dInitializeModes.CopyBorders, PixelType.Gray32Float);
			imageImagOut.InitializeFrom(imageIn, Image3dInitializeModes.CopyBorders, PixelType.Gray32Float);

			imageRealOut.PixelPlane = 0;
			imageImagOut.PixelPlane = 1;
			imageRealOut.PixelTypeOrg = imageImagOut.PixelTypeOrg = imageIn.PixelType;
			using (ImageDataLock lockedImages = new ImageDataLock(imageIn, imageRealOut, imageImagOut))
			{
				int depth = Math.Min(Math.Min(imageRealOut.TotalDepth, imageImagOut.TotalDepth), imageIn.TotalDepth);

				for (int count = 0, slice = -imageIn.Border.front; count < depth; count++, slice++)
				{
					this.ExecuteSplitComplex(imageIn[slice].Data, imageRealOut[slice].Data, imageImagOut[slice].Data);
				}
			}
		}

		public void Execute(Image2d imageIn, Image2d imageRealOut, Image2d imageImagOut)
		{
			if (imageIn.PixelType != PixelType.Gray64ComplexFloat)
			{
				throw new System.ArgumentException("Input Pixel type must be Complex");
			}
			imageRealOut.InitializeFrom(imageIn, Image2dInitializeModes.ExtentWithBorder, PixelType.Gray32Float);
			imageImagOut.InitializeFrom(imageIn, Image2dInitializeModes.ExtentWithBorder, PixelType.Gray32Float);

			imageRealOut.PixelPlane = 0;
			imageImagOut.PixelPlane = 1;
			imageRealOut.PixelTypeOrg = imageImagOut.PixelTypeOrg = imageIn.PixelType;

			using (var images = new ImageDataLock(imageIn, imageRealOut, imageImagOut))
			{
				this.ExecuteSplitComplex(imageIn.Data, imageRealOut.Data, imageImagOut.Data);
			}
		}

		private void ExecuteSplitBgr(Image2dData imageIn, Image2dData imageRedOut, Image2dData imageGreenOut, Image2dData imageBlueOut)
		{
			// Memory order is B, G, R.
			CopyComponent(imageIn, 0, imageBlueOut, -1);
			CopyComponent(imageIn, 1, imageGreenOut, -1);
			CopyComponent(imageIn, 2, imageRedOut, -1);
		}

		private void ExecuteSplitComplex(Image2dData imageIn, Image2dData imageRealOut, Image2dData imageImagOut)
		{
			CopyComponent(imageIn, 0, imageRealOut, -1);
			CopyComponent(imageIn, 1, imageImagOut, -1);
		}

		/// <summary>
		/// Copies component srcComponent of every pixel of src (border included) to component
		/// dstComponent of dst, converting the values to the component type of dst. A component
		/// is one value of the component pixel type (two floats for complex types); -1 stands
		/// for the whole pixel of a gray image.
		/// </summary>
		internal static unsafe void CopyComponent(Image2dData src, int srcComponent, Image2dData dst, int dstComponent)
		{
			// A component index of 0 or more switches to the per-channel type, and its byte size
			// sets the offset inside the pixel. For Bgr192ComplexFloat the channel type is
			// Gray64ComplexFloat, so component 2 starts 16 bytes into the pixel.
			PixelType srcType = srcComponent < 0 ? src.PixelType : GetChannelPixelType(src.PixelType);
			PixelType dstType = dstComponent < 0 ? dst.PixelType : GetChannelPixelType(dst.PixelType);
			srcComponent = System.Math.Max(0, srcComponent);
			dstComponent = System.Math.Max(0, dstComponent);
			int srcPixelBytes = src.GetBytesPerPixel();
			int dstPixelBytes = dst.GetBytesPerPixel();
			int srcOffset = srcComponent * PixelHelper.GetBytesPerPixel(srcType);
			int dstOffset = dstComponent * PixelHelper.GetBytesPerPixel(dstType);
			// A complex component carries two floats. A complex target fed from a real source gets
			// 0 as its imaginary part. A real target fed from a complex source receives only the
			// real part, because the loop runs over the target's value count.
			int srcValues = srcType == PixelType.Gray64ComplexFloat ? 2 : 1;
			int dstValues = dstType == PixelType.Gray64ComplexFloat ? 2 : 1;
			byte** srcLines = (byte**)src.dataLines;
			byte** dstLines = (byte**)dst.dataLines;
			// The walked extent is the intersection of both buffers, borders included. The line
			// tables are indexed so that 0 is the first inner line and border lines are negative,
			// which is why y starts at -top.
			int top = System.Math.Min(src.border.top, dst.border.top);
			int bottom = System.Math.Min(src.height + src.border.bottom, dst.height + dst.border.bottom);
			int left = System.Math.Min(src.border.left, dst.border.left);
			int right = System.Math.Min(src.width + src.border.right, dst.width + dst.border.right);
			for (int y = -top; y < bottom; y++)
			{
				byte* srcLine = srcLines[y];
				byte* dstLine = dstLines[y];
				for (int x = -left; x < right; x++)
				{
					byte* ps = srcLine + x * srcPixelBytes + srcOffset;
					byte* pd = dstLine + x * dstPixelBytes + dstOffset;
					for (int v = 0; v < dstValues; v++)
					{
						// Every value passes through float, so integer targets get rounding and
						// clamping from WriteValue.
						float value = v < srcValues ? ReadValue(ps, v, srcType) : 0.0f;
						WriteValue(pd, v, dstType, value);
					}
				}
			}
		}

		private static PixelType GetChannelPixelType(PixelType pixelType)
		{
			// A complex colour channel keeps both parts.
			return pixelType == PixelType.Bgr192ComplexFloat ? PixelType.Gray64ComplexFloat : pixelType.GetComponentPixelType();
		}

		private static unsafe float ReadValue(byte* p, int index, PixelType componentType)
		{
			switch (componentType)
			{
				case PixelType.Gray8:
					return p[index];
				case PixelType.Gray16:
					return ((ushort*)p)[index];
				// Any type other than Gray8 or Gray16 is read as 32-bit float, including each part
				// of a complex value.
				default:
					return ((float*)p)[index];
			}
		}

		private static unsafe void WriteValue(byte* p, int index, PixelType componentType, float value)
		{
			switch (componentType)
			{
				case PixelType.Gray8:
					// Rounds, then clamps to 0..255. For example, 300.4 becomes 255 and -3 becomes
					// 0, and 12.5 becomes 12 because Math.Round rounds halves to even.
					p[index] = (byte)System.Math.Min(byte.MaxValue, System.Math.Max(0, System.Math.Round(value)));
					break;
				case PixelType.Gray16:
					((ushort*)p)[index] = (ushort)System.Math.Min(ushort.MaxValue, System.Math.Max(0, System.Math.Round(value)));
					break;
				default:
					((float*)p)[index] = value;
					break;
			}
		}

		/// <summary>
		/// Only the five BGR-family types pass; gray complex input is checked separately by its own
		/// overloads.
		/// </summary>
		public bool SupportsInputPixelType(PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.Bgra32:
				case PixelType.Bgr24:
				case PixelType.Bgr48:
				case PixelType.Bgr96Float:
				case PixelType.Bgr192ComplexFloat:
					return true;
			}
			return false;
		}

		private PixelType VerifyAndAdjustPixelType(PixelType srcPixelType, PixelType dstPixelType)
		{
			if (!SupportsInputPixelType(srcPixelType))
			{
				throw new System.ArgumentException("Input Pixel type must be Bgra32, Bgr24, Bgr48, Bgr96Float or Bgr192ComplexFloat");
			}

			// Only float targets are kept as given. Any other target becomes Gray8 or Gray16 when
			// the source is an 8-bit or 16-bit BGR type. For Bgr96Float and Bgr192ComplexFloat the
			// requested type is kept, except that a BGR target becomes Gray32Float or Gray64ComplexFloat.
			switch (dstPixelType)
			{
				// Float targets are kept even for 8-bit or 16-bit sources. Bgr24 to Gray32Float
				// stores 0..255 as floats, and Bgr24 to Gray64ComplexFloat writes the value as the
				// real part with a zero imaginary part.
				case PixelType.Gray32Float:
				case PixelType.Gray64ComplexFloat:
					// adopt as given
					break;
				default:
					switch (srcPixelType)
					{
						case PixelType.Bgr24:
						case PixelType.Bgra32:
							dstPixelType = PixelType.Gray8;
							break;
						case PixelType.Bgr48:
							dstPixelType = PixelType.Gray16;
							break;
						case PixelType.Bgr96Float:
							// A supported input type here means a BGR target was requested, which
							// is replaced by the gray float type. A gray target such as Gray8 is
							// kept, and WriteValue then rounds and clamps the float values.
							if (SupportsInputPixelType(dstPixelType))
							{
								dstPixelType = PixelType.Gray32Float;
							}
							break;
						case PixelType.Bgr192ComplexFloat:
							if (SupportsInputPixelType(dstPixelType))
							{
								dstPixelType = PixelType.Gray64ComplexFloat;
							}
							break;
					}
					break;
			}
			return dstPixelType;
		}
	}
}
