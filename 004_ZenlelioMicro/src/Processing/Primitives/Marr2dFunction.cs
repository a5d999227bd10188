/*
 * Runs Marr-Hildreth edge detection. Two recursive filters with the same Sigma turn Input into a
 * Laplacian of Gaussian in ImageTmpFloat0 and a first-order smoothing in ImageTmpFloat1. Marr2d
 * then combines both into Output according to ContourMode. The caller must set both temporary
 * images before Execute. Input is only read here.
 */
using CyriTix.Primitives;

using CyriTix;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Edge detector of Marr-Hildreth. Accept scalar image types.
    /// </summary>

    public class Marr2dFunction : ImageProcessingPrimitive2d1In1Out
    {
        public Marr2dFunction()
        {
            this.Sigma = 1.8;
            // Regions is the default contour mode.
            this.ContourMode = ContourMode.Regions;
        }

        /// <summary>
        /// Sigma of the filters.
        /// </summary>
        public double Sigma { get; set; }

        public ContourMode ContourMode { get; set; }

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

            using (var lck = new ImageDataLock(Input, this.Output, ImageTmpFloat0, ImageTmpFloat1))
            {
                // first 
                XIIRFilter2d iir = new XIIRFilter2d();
                // first filter
                iir.Sigma = Sigma;

                iir.FilterType = IirFilterType.LaplaceOfGauss;
                iir.Execute(Input, ImageTmpFloat0);

                // Setting FilterType on the same instance recomputes its coefficients with the
                // Sigma already set, so the second pass uses the same Sigma.
                iir.FilterType = IirFilterType.SmoothOrder1;
                iir.Execute(Input, ImageTmpFloat1);

                // second
                Marr2d marr = new Marr2d();
                marr.Mode = this.ContourMode;
                // The smoothed image is passed first and the Laplacian second.
                marr.Execute(ImageTmpFloat1, ImageTmpFloat0, Output);
            }
        }

        /// <summary>
        /// Only Float is reported as supported, while Execute's own guard lets any scalar type
        /// through.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float;
        }

    }
}
