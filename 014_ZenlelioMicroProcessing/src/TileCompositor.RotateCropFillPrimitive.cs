/*
 * Copies one image into another at an integer offset, clipping the copy to the area where the two
 * overlap. The instance Execute opens access on Input and Output, runs the private ExecuteOnData
 * with the current OffsetX and OffsetY, and closes access afterwards. The public static
 * ExecuteOnData does the same clipping on raw pointers, sizes and strides supplied by the caller.
 * Both compute the overlap rectangle, move the destination pointer to its top-left corner and the
 * source pointer past columns and rows cut off on the left or top, then copy the overlap row by
 * row.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using CyriTix;
using Zenlelio.Micro.Utilities;
using Point = System.Drawing.Point;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Copies an image offset by offsetX and offsetY to the target Image.
    /// </summary>
    public class Copy2dOffseted : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Gets or sets the offset of the source in destination in x.
        /// </summary>
        public int OffsetX { get; set; }

        /// <summary>
        /// Gets or sets the offset of the source in destination in y.
        /// </summary>
        public int OffsetY { get; set; }

        /// <summary>
        /// Executes a copy with an given offset of the source rectangle to the destination.
        /// </summary>
        public override void Execute()
        {
            // Both images are opened before the copy and both are closed in the finally block,
            // even when ExecuteOnData throws for mismatched pixel types.
            Input.BeginAccess();
            Output.BeginAccess();
            try
            {
                ExecuteOnData(Input, Output, OffsetX, OffsetY);
            }
            finally
            {
                Input.EndAccess();
                Output.EndAccess();
            }
        }

        /// <summary>
        /// Gets a value indicating if a given pixel type is an input type.
        /// </summary>
        /// <param name="pixelType">The pixel type which should be checked.</param>
        /// <returns>True if supported.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray32Float:
                case PixelType.Gray16:
                case PixelType.Gray8:
                case PixelType.Bgr24:
                case PixelType.Bgr96Float:
                case PixelType.Bgra32:
                    return true;
                case PixelType.Bgr48:
                case PixelType.Gray64ComplexFloat:
                default:
                    return false; // For LSM things we don´t need these.
            }
        }

        /// <summary>
        /// Prepares the copy operation for the given pixeltype. Since we have already pointer for source and destination you have to prepare it yourself.
        /// This function should be moved out to the IppPrimitives class. ippisize seems to be 64bit these days...
        /// </summary>
        /// <param name="pixelType">The pixel type of the source and destination pointer. They have to be the same!</param>
        /// <param name="sourceImage">The prepared pointer for the source image.</param>
        /// <param name="sourceWidth">The width of the source image.</param>
        /// <param name="sourceHeight">The height of the source image.</param>
        /// <param name="sourceStride">The stride of the source image.</param>
        /// <param name="destImage">The prepared pointer for the destination image.</param>
        /// <param name="destWidth">The width of the destination image.</param>
        /// <param name="destHeight">The height of the destination image.</param>
        /// <param name="destStride">The stride of the destination image.</param>
        /// <param name="offsetX">The offset of the source in destination coordinates in x.</param>
        /// <param name="offsetY">The offset of the source in destination coordinates in y.</param>
        public static void ExecuteOnData(PixelType pixelType, IntPtr sourceImage, int sourceWidth, int sourceHeight, int sourceStride, IntPtr destImage, int destWidth, int destHeight, int destStride, int offsetX, int offsetY)
        {
            // Places the source at (offsetX, offsetY) in destination coordinates and intersects it
            // with the destination. For example, a 100x80 source at (-10, 20) over a 50x50
            // destination overlaps at (0, 20) with size 50x30.
            Rectangle rectSource = new Rectangle(offsetX, offsetY, sourceWidth, sourceHeight);
            Rectangle rectDest = new Rectangle(0, 0, destWidth, destHeight);
            Rectangle rectIntersection = Rectangle.Intersect(rectSource, rectDest);
            // Rectangle.Intersect gives an empty rectangle when the two do not overlap, so offsets
            // that push the source fully outside copy nothing.
            if (rectIntersection.Area() == 0)
            {
                return;
            }

            // Calculating offsets in bytes
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);

            IntPtr destImageStart = destImage;
            // Continuing the example, the destination start moves down 20 rows and 0 columns,
            // reaching the overlap's top-left corner.
            destImageStart += rectIntersection.Top * destStride + rectIntersection.Left * bytesPerPixel;

            IntPtr sourceImageStart = sourceImage;
            // Only negative offsets skip source pixels. For offset (-10, 20) the source start
            // moves 10 pixels right and 0 rows down, because its 10 leftmost columns lie outside
            // the destination.
            sourceImageStart += Math.Max(-offsetY, 0) * sourceStride + Math.Max(-offsetX, 0) * bytesPerPixel;

            // Width and height are in pixels, while the strides are in bytes and may differ
            // between source and destination.
            IppPrimitives.Copy(pixelType, sourceImageStart, sourceStride, destImageStart, destStride, rectIntersection.Width, rectIntersection.Height);
        }

        private unsafe void ExecuteOnData(Image2d sourceImage, Image2d destImage, int offsetX, int offsetY)
        {
            // Check input data
            if (sourceImage.PixelType != destImage.PixelType)
            {
                throw new ArgumentException("Source and Destination must have the same pixeltype.");
            }

            Rectangle rectSource = new Rectangle(offsetX, offsetY, sourceImage.Width, sourceImage.Height);
            Rectangle rectDest = new Rectangle(0, 0, destImage.Width, destImage.Height);
            Rectangle rectIntersection = Rectangle.Intersect(rectSource, rectDest);
            // Same clipping as the static overload, with sizes, strides and pixel sizes read from
            // the two images.
            if (rectIntersection.Area() == 0)
            {
                return;
            }

            IntPtr destImageStart = destImage.GetDataBufferAtOffset();
            destImageStart += rectIntersection.Top * destImage.GetBytesPerLine() + rectIntersection.Left * destImage.GetBytesPerPixel();

            IntPtr sourceImageStart = sourceImage.GetDataBufferAtOffset();
            sourceImageStart += Math.Max(-offsetY, 0) * sourceImage.GetBytesPerLine() + Math.Max(-offsetX, 0) * sourceImage.GetBytesPerPixel();

            // Both paths copy the same overlap; the global UseIpp setting chooses between them.
            if (ProcessingGlobals.Instance.UseIpp)
            {
                IppPrimitives.Copy(sourceImage.PixelType, sourceImageStart, sourceImage.GetBytesPerLine(), destImageStart, destImage.GetBytesPerLine(), rectIntersection.Width, rectIntersection.Height);
            }
            else
            {
                IntPtr sourceImageStartTmp = sourceImageStart;
                IntPtr destImageStartTmp = destImageStart;

                byte* sourcePointer = (byte*)sourceImageStartTmp.ToPointer();
                byte* destPointer = (byte*)destImageStartTmp.ToPointer();

                // Each row copies only the overlap width in bytes; for example, 50 Bgr24 pixels
                // give 150 bytes. Whole rows are not copied, because the overlap can be narrower
                // than either image.
                int bytesToCopy = sourceImage.GetBytesPerPixel() * rectIntersection.Width;
                for (int y = 0; y < rectIntersection.Height; y++)
                {
                    // This copy does a memcopy over the entire rect and does not respect the bytesPerPixel!
                    CopyPrimitives.Copy(sourcePointer, destPointer, bytesToCopy);

                    // Each pointer advances by its own stride, so rows stay aligned even when the
                    // two images have different widths or padding.
                    sourcePointer += sourceImage.GetBytesPerLine();
                    destPointer += destImage.GetBytesPerLine();
                }
            }
        }
    }
}
