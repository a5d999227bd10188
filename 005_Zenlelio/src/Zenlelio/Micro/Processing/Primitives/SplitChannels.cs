using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class SplitChannels
	{
		public void Execute(Image2d imageIn, Image2d imageRedOut, Image2d imageGreenOut, Image2d imageBlueOut)
		{
			this.Execute(imageIn, imageRedOut, imageGreenOut, imageBlueOut, imageIn.PixelType);
		}

		public void Execute(Image3d imageIn, Image3d imageRedOut, Image3d imageGreenOut, Image3d imageBlueOut, PixelType dstPixelType)
		{
			dstPixelType = this.VerifyAndAdjustPixelType(imageIn.PixelType, dstPixelType);
			// CopyBorders gives the outputs the same border as the input, which the shared slice
			// indices in the loop rely on.
			imageRedOut.InitializeFrom(imageIn, Image3dInitializeModes.CopyBorders, dstPixelType);
			imageGreenOut.InitializeFrom(imageIn, Image3dInitializeModes.CopyBorders, dstPixelType);
			imageBlueOut.InitializeFrom(imageIn, Image3dInitializeModes.CopyBorders, dstPixelType);

			// The plane numbers follow BGR memory order, so blue is 0 and red is 2.
			imageBlueOut.PixelPlane = 0;
			imageGreenOut.PixelPlane = 1;
			imageRedOut.PixelPlane = 2;

			imageGreenOut.PixelTypeOrg = imageRedOut.PixelTypeOrg = imageBlueOut.PixelTypeOrg = imageIn.PixelType;
			using (ImageDataLock lockedImages = new ImageDataLock(imageIn, imageRedOut, imageGreenOut, imageBlueOut))
			{
				// The loop covers the smallest total depth, so a shorter output stack is never
				// indexed past its end.
				int depth = Math.Min(Math.Min(Math.Min(imageRedOut.TotalDepth, imageGreenOut.TotalDepth), imageBlueOut.TotalDepth), imageIn.TotalDepth);

				// Slices are indexed from -front, so the border slices are split as well.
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
			// Only Gray64ComplexFloat is accepted; it splits into two Gray32Float planes.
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
			// requested type is kept.
			switch (dstPixelType)
			{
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
					}
					break;
			}
			return dstPixelType;
		}
	}
}
