/*
 * For each pixel of an image stack, computes the minimum or maximum within a window reaching
 * KernelSize pixels on each side in x and y. Execute locks input and output and calls
 * ExecuteOnData, which handles only the frontal view. FrontalView clamps the requested slice range
 * to the stack and then runs the pass chosen by MinimumOrMaximumMode over those slices.
 */
using System;
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Does Minimum / Maximum calculation in an input image. 
    /// 
    /// </summary>
#region ProcessingKernelDoc
    ///\ingroup KernelDoc
#endregion
    public partial class LocalMaxOrMin3d : ImageProcessingPrimitive3d
    {
        [ScriptingAPI]
        public enum LocalMinOrMaxMode
        {
            Minimum,
            Maximum
        }

        /// <summary>
        /// Defaults are maximum mode and KernelSize 3, which is a 7 by 7 window by the 2k+1 rule;
        /// both value bounds start as NaN.
        /// </summary>
        public LocalMaxOrMin3d()
        {
            MinimumOrMaximumMode = LocalMinOrMaxMode.Maximum;
            KernelSize = 3;
            minimumValue = float.NaN;
            maximumValue = float.NaN;
        }

        public LocalMaxOrMin3d(Image3d input, Image3d output) : this()
        {
            this.Input = input;
            this.Output = output;
        }


        #region Properties

        public Image3d Input { get; set; }
        public Image3d Output { get; set; }
        public ViewDirection ViewDirection { get; set; }

        public LocalMinOrMaxMode MinimumOrMaximumMode { get; set; }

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
        /// </summary>
        public int KernelSize { get; set; }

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
        /// BorderMode.Repeat, so the window can reach past the image edge within a slice while no
        /// padding is added between slices.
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

        public void Execute(Image3d input, Image3d output)
        {
            this.Input = input;
            this.Output = output;
            Execute();
        }

        public override void Execute()
        {
            // Both images are held locked for the whole run and released by the using block.
            using (new ImageDataLock(new Image3d[2] { Input, Output }))
            {
                ExecuteOnData(Input.Data, Output.Data, ViewDirection, Start, Size, ExecuteSite);
            }
        }

        public void ExecuteOnData(Image3dData input, Image3dData output, ViewDirection viewDirection, int start, int size, Zenlelio.Micro.IFunctionExecuteSite site)
        {
            // Transverse and sagittal views throw; frontal and any unlisted view value both take
            // the frontal path.
            switch (viewDirection)
            {
                case ViewDirection.Transverse:
                    throw new NotImplementedException("TransverseView PVContrast3d");
                case ViewDirection.Sagittal:
                    throw new NotImplementedException("SagittalView  PVContrast3d");
                case ViewDirection.Frontal:
                default:
                    FrontalView(input, output, start, size, site);
                    break;
            }
        }

        private void FrontalView(Image3dData input, Image3dData output, int startDepth, int sizeDepth, Zenlelio.Micro.IFunctionExecuteSite site)
        {
            // Clamps the start into 0..depth, then turns sizeDepth into an exclusive end slice.
            // With depth 10, Start 7 and Size 5, the range is 7 to 7 + min(3, 5) = 10. Start 15
            // gives 10 to 10, so no slice is processed.
            startDepth = Math.Min(input.depth, Math.Max(0, startDepth));
            sizeDepth = startDepth + Math.Min(input.depth - startDepth, sizeDepth);

            // A mode outside the two enum values leaves the output unwritten.
            if (MinimumOrMaximumMode == LocalMinOrMaxMode.Minimum)
                CalculateMinimumWithinKernel(input, output, startDepth, sizeDepth);
            else if (MinimumOrMaximumMode == LocalMinOrMaxMode.Maximum)
                CalculateMaximumWithinKernel(input, output, startDepth, sizeDepth);
        }

    }
}
