/*
 * Gradient-magnitude step on 2D images. Execute validates both images and StepSize, locks both
 * images for access, and runs ExecuteUnsafe, releasing the locks even when it throws.
 */
using CyriTix;
using CyriTix.Primitives;

using System.ServiceModel;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class HaarGradientMagnitude2d : ImageProcessingPrimitive2d1In1Out
    {
        private int stepSize = 1;

        #region Construction
        public HaarGradientMagnitude2d (Image2d input, Image2d output)
        {
            this.Input = input;
            this.Output = output;
        }

        public HaarGradientMagnitude2d ()
        {
        }
        #endregion

        #region calculation
        public int StepSize
        {
            get { return stepSize; }
            // No check is made here; a value below one is rejected only when Execute runs.
            set { stepSize = value; }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only Gray16 input is accepted.
            return pixelType == PixelType.Gray16;
        }

        public override Image2dBorder GetBorder2d()
        {
            // The border equals the step on every side, in Repeat mode; for example, StepSize 3 asks
            // for 3 extra pixels left, right, top and bottom.
            return new Image2dBorder(stepSize, stepSize, stepSize, stepSize, BorderMode.Repeat);
        }

        public override void Execute()
        {
            Image2d input = this.Input;
            Image2d output = this.Output;

            this.VerifyInput(input);
            // The output ROI is adapted to the input, and it must lie within bounds and be
            // monotonic before any pixel is touched.
            this.VerifyOutput(input, output);

            if (stepSize < 1)
            {
                throw new ImageProcessingParameterException("StepSize", this.GetType().Name,
                                                            "Step size must be greater than or equal to one.", null);
            }

            input.BeginAccess();
            output.BeginAccess();

            try
            {
                ExecuteUnsafe(input, output);
            }
            finally
            {
                input.EndAccess();
                output.EndAccess();
            }
        }
        #endregion
    }
}
