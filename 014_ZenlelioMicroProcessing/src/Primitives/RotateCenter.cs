/*
 * Rotates an image about its centre into a separate output image of the same size and pixel type,
 * handing the pixel work to IppPrimitives.RotateAroundCenter. The instance Execute reads the
 * Angle, Interpolation and EdgeSmoothing properties and passes them, with Input and Output, to the
 * static overload. That overload checks that the two images match and brackets raw buffer access
 * with BeginAccess and EndAccess. It then passes pointers and strides to ExecuteOnData, which maps
 * the numerics interpolation value to the IPP one.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    internal class RotateCenter : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Rotation angle
        /// </summary>
        private Double angle;
        public Double Angle
        {
            get { return angle; }
            set { angle = value; }
        }

        /// <summary>
        /// Passed unchanged to the IPP rotation; stays false unless set.
        /// </summary>
        private bool edgeSmoothing;
        public bool EdgeSmoothing
        {
            get { return edgeSmoothing; }
            set { edgeSmoothing = value; }
        }

        private Zenlelio.Micro.Processing.Numerics.Interpolation interpolation;
        public Zenlelio.Micro.Processing.Numerics.Interpolation Interpolation
        {
            get { return interpolation; }
            set { interpolation = value; }
        }

        /// <summary>
        /// Shorthand for nearest-neighbour sampling without edge smoothing.
        /// </summary>
        public static void Execute(Image2d input, Image2d output, double angle)
        {
            Execute(input, output, angle, Processing.Numerics.Interpolation.NearestNeighbour, false);
        }

        public static void Execute(Image2d input, Image2d output, double angle, Zenlelio.Micro.Processing.Numerics.Interpolation interpolation, bool edgeSmoothing)
        {
            // Width, height and pixel type must all match, because a single width and height
            // describe both the source and the destination region.
            if (input.Width != output.Width ||
                input.Height != output.Height ||
                input.PixelType != output.PixelType)
            {
                throw new ArgumentException("Input and output must have same width and same pixeltype.");
            }
            // The pointers read below are used only between these calls, and the finally block
            // ends access even if the rotation throws.
            input.BeginAccess();
            output.BeginAccess();
            try
            {
                Int32 width = input.Width;
                Int32 height = input.Height;
                PixelType pixelType = input.PixelType;
                // Source and destination strides are passed separately, so the two images may have
                // different row padding.
                IntPtr ptrSource = input.GetDataBufferAtOffset();
                Int32 strideSource = input.Stride;
                IntPtr ptrDestination = output.GetDataBufferAtOffset();
                Int32 strideDestination = output.Stride;
                ExecuteOnData(width, height, pixelType, ptrSource, strideSource, ptrDestination, strideDestination, angle, interpolation, edgeSmoothing);
            }
            finally
            {
                input.EndAccess();
                output.EndAccess();
            }
        }

        /// <summary>
        /// Only these six formats are accepted; any other pixel type returns false.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Bgr48:
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                case PixelType.Bgr24:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The static overload also calls BeginAccess and EndAccess, so access is nested one level
        /// deeper during the rotation.
        /// </summary>
        public override void Execute()
        {
            Input.BeginAccess();
            Output.BeginAccess();
            try
            {
                Execute(Input, Output, Angle, Interpolation, EdgeSmoothing);
            }
            finally
            {
                Input.EndAccess();
                Output.EndAccess();
            }
        }

        private static void ExecuteOnData(int width, int height, PixelType pixelType, IntPtr ptrSource, int strideSource, IntPtr ptrDestination, int strideDestination, double angle, Zenlelio.Micro.Processing.Numerics.Interpolation interpolation, bool edgeSmoothing)
        {
            IppPrimitives.Interpolation rotateInterpolation;
            switch (interpolation)
            {
                // Placing default next to Nearest makes any value other than Linear or Cubic fall
                // back to nearest-neighbour.
                default:
                case Zenlelio.Micro.Processing.Numerics.Interpolation.NearestNeighbour:
                    rotateInterpolation = IppPrimitives.Interpolation.Nearest;
                    break;
                case Zenlelio.Micro.Processing.Numerics.Interpolation.Linear:
                    rotateInterpolation = IppPrimitives.Interpolation.Linear;
                    break;
                case Zenlelio.Micro.Processing.Numerics.Interpolation.Cubic:
                    rotateInterpolation = IppPrimitives.Interpolation.Cubic;
                    break;
            }
            IppPrimitives.RotateAroundCenter(pixelType, ptrSource, strideSource, ptrDestination, strideDestination, width, height, angle, rotateInterpolation, edgeSmoothing);
        }
    }
}
