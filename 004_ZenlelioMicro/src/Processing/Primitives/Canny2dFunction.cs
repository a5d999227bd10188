/*
 * Runs Canny edge detection as a chain of primitives. Input is smoothed recursively into
 * ImageTmpFloat0, and gradients of that are taken along X into Input and along Y into
 * ImageTmpFloat1. Canny2d then thins edges into Output and writes a map into ImageTmpFloat0.
 * Finally, ContourThreshold2d refines Output with a threshold scaled by Canny2d's MaximumGradient.
 * The caller must set both temporary images before Execute, and Input no longer holds the source
 * pixels afterwards.
 */
using CyriTix.Primitives;

using CyriTix;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Edge detector of Canny. Accept scalar image types.
    /// </summary>
    public class Canny2dFunction : ImageProcessingPrimitive2d1In1Out
    {
        public Canny2dFunction()
        {
            Sigma = 1.8;
            Threshold = 0.0;
        }

        /// <summary>
        /// Temporary variable that is set before call of Execute();
        /// </summary>
        public Image2d ImageTmpFloat0 { get; set; }

        /// <summary>
        /// Temporary variable that is set before call of Execute();
        /// </summary>
        public Image2d ImageTmpFloat1 { get; set; }

        /// <summary>
        /// Sigma of the smoothing filter.
        /// </summary>
        public double Sigma { get; set; }

        /// <summary>
        /// Relative threshold applied to detect the wanted edges.
        /// </summary>
        public double Threshold { get; set; }

        public override void Execute()
        {
            // scalar types only
            if (!Input.PixelType.IsScalar()) return;

            // All four images stay locked for the whole chain, because every step reads or writes
            // one of them.
            using (var lck = new ImageDataLock(Input, this.Output, ImageTmpFloat0, ImageTmpFloat1))
            {
                XIIRFilter2d iir = new XIIRFilter2d();
                
                // first filter
                iir.Sigma = Sigma;
                iir.FilterType = IirFilterType.SmoothOrder2;
                // ImageTmpFloat0 receives the smoothed image that both gradient passes read.
                iir.Execute(Input, ImageTmpFloat0);

                // second filter
                Gradient2dSpecialized grad = new Gradient2dSpecialized();
                grad.Dimension = ProcessingDimensions.X;
                // Input is reused as the buffer for the X gradient, so the source image is
                // overwritten from here on.
                grad.Execute(ImageTmpFloat0, Input);

                grad.Dimension = ProcessingDimensions.Y;
                grad.Execute(ImageTmpFloat0, ImageTmpFloat1);

                // third step
                Canny2d nms = new Canny2d();
                // The property is reset before Execute and read back afterwards, when it scales
                // the relative threshold.
                nms.MaximumGradient = 0;
                nms.Execute(Input, ImageTmpFloat1, Output, ImageTmpFloat0);
                float mxg = nms.MaximumGradient;

                // the extracted edge isn't the precise result - additional threshold is required
                ContourThreshold2d thresh = new ContourThreshold2d();
                
                // For example, a MaximumGradient of 200 with Threshold 0.1 gives 20; with the
                // default Threshold of 0, the threshold is 0.
                thresh.Threshold = mxg * Threshold;
                thresh.Execute(ImageTmpFloat0, Output, Output);
            }
        }

        /// <summary>
        /// Execute itself only checks IsScalar, but this list admits only UInt16, Byte and Float.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray16
                || pixelType == PixelType.Gray8
                || pixelType == PixelType.Gray32Float;
        }
    }
}
