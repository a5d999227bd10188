using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Implements methods to combine separate channels (e.g. RGB).
    /// </summary>
    public partial class CombineChannels
    {
        #region Methods

        /// <summary>
        /// Merges channels for all channels.
        /// </summary>
        /// <param name="imageRedIn">The channel to merge as the red channel.</param>
        /// <param name="imageGreenIn">The channel to merge as the green channel.</param>
        /// <param name="imageBlueIn">The channel to merge as the blue channel.</param>
        /// <param name="imageBGROut">The output image.</param>
        public void Execute(Image2d imageRedIn, Image2d imageGreenIn, Image2d imageBlueIn, Image2d imageBGROut)
        {
            // Only the red channel's type decides the output: Gray8 gives Bgr24 and Gray16 gives
            // Bgr48. Any other type throws, so float or complex inputs need the overload that
            // takes a destination type.
            PixelType dstPt = PixelType.Bgr24;
            if (imageRedIn.PixelType == PixelType.Gray8)
                dstPt = PixelType.Bgr24;
            else if (imageRedIn.PixelType == PixelType.Gray16)
                dstPt = PixelType.Bgr48;
            else
                throw new System.ArgumentException("Input Pixel type must be Byte or Word");

            Execute(imageRedIn, imageGreenIn, imageBlueIn, imageBGROut, dstPt);
        }

        /// <summary>
        /// Merges channels for all channels.
        /// </summary>
        /// <param name="imageRedIn">The channel to merge as the red channel.</param>
        /// <param name="imageGreenIn">The channel to merge as the green channel.</param>
        /// <param name="imageBlueIn">The channel to merge as the blue channel.</param>
        /// <param name="imageBGROut">The output image.</param>
        /// <param name="dstPixelType">Type of the destination image.</param>
        public void Execute(Image3d imageRedIn, Image3d imageGreenIn, Image3d imageBlueIn, Image3d imageBGROut, PixelType dstPixelType)
        {
            // The output takes its size and border from the red channel. It is initialized before
            // the lock, so the lock covers the new buffers.
            imageBGROut.Initialize(imageRedIn.Width, imageRedIn.Height, imageRedIn.Depth, dstPixelType, imageRedIn.Border);
            using (var lck = new ImageDataLock(imageRedIn, imageGreenIn, imageBlueIn, imageBGROut))
            {
                // Stops at the smallest total depth, so a shallower channel is never indexed past
                // its end; deeper slices of the output are left as initialized.
                int minTotalDepth = System.Math.Min(System.Math.Min(System.Math.Min(imageRedIn.TotalDepth, imageGreenIn.TotalDepth), imageBlueIn.TotalDepth), imageBGROut.TotalDepth);
                // i counts slices while z is the slice coordinate, which starts inside the front
                // border. Example: a front border of 2 starts z at -2.
                for (int i = 0, z = -imageRedIn.Border.front; i < minTotalDepth; ++i, ++z)
                {
                    Execute(imageRedIn[z].Data, imageGreenIn[z].Data, imageBlueIn[z].Data, imageBGROut[z].Data);
                }
            }
        }

        /// <summary>
        /// Merges channels for all channels.
        /// </summary>
        /// <param name="imageRedIn">The channel to merge as the red channel.</param>
        /// <param name="imageGreenIn">The channel to merge as the green channel.</param>
        /// <param name="imageBlueIn">The channel to merge as the blue channel.</param>
        /// <param name="imageBGROut">The output image.</param>
        /// <param name="dstPixelType">Type of the destination image.</param>
        public void Execute(Image2d imageRedIn, Image2d imageGreenIn, Image2d imageBlueIn, Image2d imageBGROut, PixelType dstPixelType)
        {
            imageBGROut.Initialize(imageRedIn.Width, imageRedIn.Height, dstPixelType, imageRedIn.Border);
            using (var lck = new ImageDataLock(imageRedIn, imageGreenIn, imageBlueIn, imageBGROut))
            {
                Execute(imageRedIn.Data, imageGreenIn.Data, imageBlueIn.Data, imageBGROut.Data);
            }
        }

        /// <summary>
        /// Merges channels for all channels.
        /// </summary>
        /// <param name="imageRealIn">The channel to merge as the real part.</param>
        /// <param name="imageImagIn">The channel to merge as the imaginary part.</param>
        /// <param name="imageOut">The combined channel as complex image.</param>
        public void Execute(Image3d imageRealIn, Image3d imageImagIn, Image3d imageOut)
        {
            // The output is always Gray64ComplexFloat, whatever the input types are.
            imageOut.Initialize(imageRealIn.Width, imageRealIn.Height, imageRealIn.Depth, PixelType.Gray64ComplexFloat, imageRealIn.Border);
            using (var lck = new ImageDataLock(imageRealIn, imageImagIn, imageOut))
            {
                int minTotalDepth = System.Math.Min(System.Math.Min(imageRealIn.TotalDepth, imageImagIn.TotalDepth), imageOut.TotalDepth);
                for (int i = 0, z = -imageRealIn.Border.front; i < minTotalDepth; ++i, ++z)
                {
                    Execute(imageRealIn[z].Data, imageImagIn[z].Data, imageOut[z].Data);
                }
            }
        }

        /// <summary>
        /// Merges channels for all channels.
        /// </summary>
        /// <param name="imageRealIn">The channel to merge as the real part.</param>
        /// <param name="imageImagIn">The channel to merge as the imaginary part.</param>
        /// <param name="imageOut">The combined channel as complex image.</param>
        public void Execute(Image2d imageRealIn, Image2d imageImagIn, Image2d imageOut)
        {
            imageOut.Initialize(imageRealIn.Width, imageRealIn.Height, PixelType.Gray64ComplexFloat, imageRealIn.Border);
            using (var lck = new ImageDataLock(imageRealIn, imageImagIn, imageOut))
            {
                Execute(imageRealIn.Data, imageImagIn.Data, imageOut.Data);
            }
        }

        /// <summary>
        /// Merges the gray data into the B, G and R components of the output data.
        /// </summary>
        public void Execute(Image2dData imageRedIn, Image2dData imageGreenIn, Image2dData imageBlueIn, Image2dData imageBGROut)
        {
            SplitChannels.CopyComponent(imageBlueIn, -1, imageBGROut, 0);
            SplitChannels.CopyComponent(imageGreenIn, -1, imageBGROut, 1);
            SplitChannels.CopyComponent(imageRedIn, -1, imageBGROut, 2);
        }

        /// <summary>
        /// Merges the real and imaginary data into the complex output data.
        /// </summary>
        public void Execute(Image2dData imageRealIn, Image2dData imageImagIn, Image2dData imageOut)
        {
            SplitChannels.CopyComponent(imageRealIn, -1, imageOut, 0);
            SplitChannels.CopyComponent(imageImagIn, -1, imageOut, 1);
        }

        /// <summary>
        /// Only the four single-channel types are accepted; every colour type returns false.
        /// </summary>
        public bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                case PixelType.Gray64ComplexFloat:
                    return true;
                default:
                    return false;
            }
        }

        #endregion
    }
}
