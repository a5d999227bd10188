/*
 * Computes a peak-to-valley contrast value for every pixel of an image stack from a window
 * reaching KernelSize pixels on each side in x and y. Execute locks input and output and calls
 * ExecuteOnData, which handles only the frontal view. FrontalView clamps the requested slice range
 * to the stack and hands it to CalculatePeakToValleyContrast.
 */
using System;
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Does PeakToValleyContrast calculation in an input image. 
    /// 
    /// </summary>
#region ProcessingKernelDoc
    ///\ingroup KernelDoc
#endregion
    public partial class PeakToValleyContrast3d : ImageProcessingPrimitive3d
    {
        public enum PeakToValleyMode
        {
            MinimumToMaximum,
            CenterToExtremum
        }

        public enum PeakToValleyContrastNormalization
        {
            None,
            SqrtMean,
            Mean,
            Max,
            Min
        }

        /// <summary>
        /// Defaults are KernelSize 3 (a 7 by 7 window by the 2k+1 rule), no normalization,
        /// center-to-extremum mode and NaN value bounds.
        /// </summary>
        public PeakToValleyContrast3d()
        {
            KernelSize = 3;
            Normalization = PeakToValleyContrastNormalization.None;
            CalculationMode = PeakToValleyMode.CenterToExtremum;
            minimumValue = float.NaN;
            maximumValue = float.NaN;
        }

        public PeakToValleyContrast3d(Image3d input, Image3d output)
            : this()
        {
            this.Input = input;
            this.Output = output;
        }


        #region Properties

        public Image3d Input { get; set; }
        public Image3d Output { get; set; }
        public ViewDirection ViewDirection { get; set; }

        /// <summary>
        /// Starting value
        /// </summary>
        public int Start { get; set; }

        /// <summary>
        /// range of value (must be clipped properly) 
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// The kernel size specifies the amount of pixels added in x and y dimension. 
        /// 
        /// A kernelsize of k means that its extent is 2k+1 in each dimension.  
        ///</summary>
        public int KernelSize { get; set; }

        public PeakToValleyContrastNormalization Normalization { get; set; }

        public PeakToValleyMode CalculationMode { get; set; }

        float minimumValue;
        public float MinimumValue
        {
            get
            {
                return (minimumValue);
            }
        }

        float maximumValue;
        public float MaximumValue
        {
            get
            {
                return (maximumValue);
            }
        }
        #endregion

        /// <summary>
        /// Pads KernelSize pixels on each side in x and y and none in z, filled by
        /// BorderMode.Repeat, so windows at the image edge still have KernelSize neighbours per
        /// side.
        /// </summary>
        public override CyriTix.Primitives.Image3dBorder GetBorder3d()
        {
            return new Image3dBorder(KernelSize, KernelSize, 0, KernelSize, KernelSize, 0, BorderMode.Repeat);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgr96Float:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Calculates the Peak-To-Valley-Contrast of each pixel.
        /// </summary>
        public void Execute(Image3d input, Image3d output)
        {
            // The images stay stored, so a later argument-less Execute reuses them.
            this.Input = input;
            this.Output = output;
            Execute();
        }

        public override void Execute()
        {
            // Both images stay locked for the whole calculation, and the using block releases them
            // even on an exception.
            using (new ImageDataLock(new Image3d[2] { Input, Output }))
            {
                ExecuteOnData(Input.Data, Output.Data, ViewDirection, Start, Size, ExecuteSite);
            }
        }

        public void ExecuteOnData(Image3dData input, Image3dData output, ViewDirection viewDirection, int start, int size, Zenlelio.Micro.IFunctionExecuteSite site)
        {
            // Transverse and sagittal views throw NotImplementedException; frontal and any
            // unlisted value take the frontal path.
            switch (viewDirection)
            {
                case ViewDirection.Transverse:
                    throw new NotImplementedException("TransverseView PeakToValleyContrast3d");
                case ViewDirection.Sagittal:
                    throw new NotImplementedException("SagittalView  PeakToValleyContrast3d");
                case ViewDirection.Frontal:
                default:
                    FrontalView(input, output, start, size, site);
                    break;
            }
        }

        private void FrontalView(Image3dData input, Image3dData output, int startDepth, int sizeDepth, Zenlelio.Micro.IFunctionExecuteSite site)
        {
            // Clamps the start into 0..depth and turns sizeDepth into an exclusive end slice.
            // Depth 20, Start -3 and Size 8 give 0 to 0 + min(20, 8) = 8. Start 18 and Size 8 give
            // 18 to 18 + min(2, 8) = 20.
            startDepth = Math.Min(input.depth, Math.Max(0, startDepth));
            sizeDepth = startDepth + Math.Min(input.depth - startDepth, sizeDepth);

            // The third and fourth arguments are now start and end slice indices, not a start and
            // a count.
            CalculatePeakToValleyContrast(input, output, startDepth, sizeDepth);
        }
    }
}
