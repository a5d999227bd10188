/*
 * Detects valleys in Float images. Input is smoothed recursively into ImageTmpFloat0, and
 * Valleys2d writes Output and a map into ImageTmpFloat1 and reports MaxGradient.
 * ContourThreshold2d then refines Output in place, using that map and a threshold scaled by
 * MaxGradient. The caller must set both temporary images before Execute. Input is only read.
 */
using CyriTix.Primitives;

using CyriTix;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Valley detector. Accept float images.
    /// </summary>
    public class Valleys2dFunction : ImageProcessingPrimitive2d1In1Out
    {
        public Valleys2dFunction()
        {
            this.Sigma = 1.8;
            this.Threshold = 0.0;
        }

        /// <summary>
        /// Sigma of the smoothing filter.
        /// </summary>
        public double Sigma { get; set; }

        /// <summary>
        /// Relative threshold applied to select valley areas.
        /// </summary>
        public double Threshold { get; set; }

        /// <summary>
        /// Temporary variable that is set before call of Execute();
        /// </summary>
        public Image2d ImageTmpFloat0 { get; set; }

        /// <summary>
        /// Temporary variable that is set before call of Execute();
        /// </summary>
        public Image2d ImageTmpFloat1 { get; set; }

        public override void Execute()
        {
            //scalar types only
            if (!Input.PixelType.IsScalar()) return;
            // only works for floats
            if (Input.PixelType != PixelType.Gray32Float) return;

            using (var lck = new ImageDataLock(Input, Output, ImageTmpFloat0, ImageTmpFloat1))
            {
                //first filter - smoothing
                XIIRFilter2d iir = new XIIRFilter2d();
                
                // first filter
                iir.Sigma = Sigma;

                iir.FilterType = IirFilterType.SmoothOrder2;
                iir.Execute(Input, ImageTmpFloat0);

                // second filter - Valley extraction
                Valleys2d v = new Valleys2d();
                // Reset before Execute and read back afterwards to scale the relative threshold.
                v.MaxGradient = 0;

                // outputs
                v.Execute(ImageTmpFloat0, Output, ImageTmpFloat1);
                float mxg = v.MaxGradient;

                // the extracted edge isn'n the precise result - additional threshold is required
                ContourThreshold2d thresh = new ContourThreshold2d();
                
                // For example, a MaxGradient of 50 with Threshold 0.2 gives 10; the default
                // Threshold of 0 gives 0.
                thresh.Threshold = mxg * Threshold;
                // Output serves as both input and destination, so the refinement happens in place.
                thresh.Execute(ImageTmpFloat1, Output, Output);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float;
        }
    }
}
