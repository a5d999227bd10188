/*
 * Mean-filters Input with a square Lowpass2d window into ImageTmpFloat0, then passes the smoothed
 * image and the original to InternalThresholdDynamic2d, which writes Output. ImageTmpFloat0 must
 * be set before Execute. Non-scalar input returns at once and leaves Output untouched.
 */
using CyriTix.Primitives;

using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ThresholdDynamic2d : ImageProcessingPrimitive2d1In1Out
    {
        #region constructor
        public ThresholdDynamic2d()
        {
            // The defaults are a 3×3 window, binary output and no inversion; Threshold keeps its
            // default of 0.
            this.KernelSize = 3;
            this.CreateBinary = true;
            this.InvertResult = false;
        }
        #endregion constructor

        #region enum
        private enum DTMode
        {
            Default = 0,	// single source taken from buffer p1Src1
            Binary = 1,		// binary intensity (0/1) tresholding, double source: p1Src1 = original image, p2Src2 = binary result of thresholding procedure
            BinaryInvert = 2,	// same as binary, but with inverse result
            Invert = 3       // same as default with inverse result
        }
        #endregion enum
        #region properties
        public int KernelSize { get; set; }

        public double Threshold { get; set; }

        public bool CreateBinary { get; set; }

        public bool InvertResult { get; set; }

        public Image2d ImageTmpFloat0 { get; set; }

        #endregion properties

        #region methods
        public override void Execute()
        {
            // scalar types only
            if (!Input.PixelType.IsScalar()) return;
            // Input, Output and the temporary image stay locked through both the smoothing and the
            // thresholding.
            using (var lck = new ImageDataLock(Input, Output, ImageTmpFloat0))
            {
                // mean value filter
                Lowpass2d lpass = new Lowpass2d();
                // One KernelSize serves both axes, so the window is always square; for example, 5
                // gives a 5×5 mean.
                lpass.KernelSizeX = KernelSize;
                lpass.KernelSizeY = KernelSize;
                lpass.Execute(Input, ImageTmpFloat0);

                // The argument order matters: the smoothed image comes first, the original Input
                // second and the destination last.
                InternalThresholdDynamic2d(ImageTmpFloat0, Input, Output);
            }
        }

        /// <summary>
        /// UInt16, Byte and Float are listed, matching the scalar guard in Execute.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray16
                || pixelType == PixelType.Gray8
                || pixelType == PixelType.Gray32Float;
        }
        #endregion methods
    }
}
