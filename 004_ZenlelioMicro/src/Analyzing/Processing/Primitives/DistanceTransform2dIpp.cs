/*
 * Computes a distance transform of one 2D image into another through IppPrimitives. The static
 * Execute turns the Mode enum into an integer norm code and the Size enum into a mask width. It
 * then opens access on both images, makes the native call and ends access in a finally block. The
 * instance Execute forwards Input, Output, Size and Mode.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    /// <summary>
    /// Distance Transform operator.
    /// </summary>
    internal class DistanceTransform2dIpp : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Initializes a new instance of the DistanceTransform2dIpp class.
        /// </summary>
        public DistanceTransform2dIpp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DistanceTransform2dIpp class.
        /// </summary>
        /// <param name="input">The effort input.</param>
        /// <param name="output">The effort output.</param>
        public DistanceTransform2dIpp(Image2d input, Image2d output) : base(input, output)
        {
        }

        /// <summary>
        /// Gets or sets the DistanceTransform size (3x3 or 5x5).
        /// </summary>
        public DistanceTransformSize Size
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DistanceTransform mode (type of DistanceTransform).
        /// </summary>
        public DistanceTransformMode Mode
        {
            get;
            set;
        }

        /// <summary>
        /// Executes the IPP distance transform with the specified parameters.
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="sizeMode">The DistanceTransform size (3x3 or 5x5).</param>
        /// <param name="mode">The DistanceTransform mode (type of DistanceTransform).</param>
        public static void Execute(Image2d imageIn, Image2d imageOut, DistanceTransformSize sizeMode, DistanceTransformMode mode)
        {
            // Norm codes are NormL1 to 1, NormL2 to 2, NormInf to int.MaxValue and NormEuclidean
            // to 3. Any other mode value keeps 0 and is passed on as it is.
            int norm = 0;

            switch (mode)
            {
                case DistanceTransformMode.NormL1:
                    norm = 1;
                    break;
                case DistanceTransformMode.NormL2:
                    norm = 2;
                    break;
                case DistanceTransformMode.NormInf:
                    norm = int.MaxValue;
                    break;
                case DistanceTransformMode.NormEuclidean:
                    norm = 3;
                    break;
            }

            imageIn.BeginAccess();
            imageOut.BeginAccess();

            try
            {
                // Only Size5x5 gives a mask width of 5, and any other Size value gives 3. Both
                // pixel types are passed, so input and output may differ in type, and the region
                // is the input's width and height.
                IppPrimitives.DistanceTransform(
                    imageIn.PixelType,
                    imageIn.GetDataBufferAtOffset(),
                    imageIn.Stride,
                    imageOut.PixelType,
                    imageOut.GetDataBufferAtOffset(),
                    imageOut.Stride,
                    sizeMode == DistanceTransformSize.Size5x5 ? 5 : 3,
                    norm,
                    imageIn.Width,
                    imageIn.Height);
            }
            finally
            {
                imageIn.EndAccess();
                imageOut.EndAccess();
            }
        }

        /// <summary>
        /// Executes the effort.
        /// </summary>
        public override void Execute()
        {
            Execute(Input, Output, Size, Mode);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Every type is reported as supported; combinations the routine cannot handle show up
            // only when it runs.
            return true;
        }
    }
}
