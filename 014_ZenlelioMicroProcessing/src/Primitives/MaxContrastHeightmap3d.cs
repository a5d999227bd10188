/*
 * Turns an image stack into two outputs by a maximum-contrast height map calculation in the
 * frontal view. Execute locks the input and both outputs together and calls ExecuteOnData.
 * ExecuteOnData dispatches on ViewDirection and passes Start and Size through unchanged; the
 * transverse and sagittal paths only throw.
 */
using System;
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Does the MaxContrastHeightmap calculation in an input 3d image. 
    /// </summary>
    public partial class MaxContrastHeightmap3d : ImageProcessingPrimitive3d
    {
        public MaxContrastHeightmap3d()
        {
            // Both value bounds start as NaN and can only be read from outside the class.
            minimumValue = float.NaN;
            maximumValue = float.NaN;
        }

        public MaxContrastHeightmap3d(Image3d input, Image3d output, Image3d output2)
        {
            this.Input = input;
            this.Output = output;
            this.Output2 = output2;
        }

        /// <summary>
        /// Stores the three images before running, so a later argument-less Execute reuses them.
        /// </summary>
        public void Execute(Image3d input, Image3d output, Image3d output2)
        {
            this.Input = input;
            this.Output = output;
            this.Output2 = output2;
            Execute();
        }

        #region Properties

        public Image3d Input { get; set; }
        public Image3d Output { get; set; }
        public Image3d Output2 { get; set; }

        /// <summary>
        /// Chooses which of the three view paths ExecuteOnData takes.
        /// </summary>
        public ViewDirection ViewDirection { get; set; }

        /// <summary>
        /// Starting value
        /// </summary>
        public int Start { get; set; }

        /// <summary>
        /// range of value (must be clipped properly) 
        /// </summary>
        public int Size { get; set; }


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



        public override CyriTix.Primitives.Image3dBorder GetBorder3d()
        {
            // No border is requested, so no padding is added around the input for this step.
            return Image3dBorder.Empty;
        }

        public override void Execute()
        {
            // All three images stay locked until the using block ends, even if the calculation
            // throws.
            using (new ImageDataLock(new Image3d[3] { Input, Output, Output2 }))
            {
                ExecuteOnData(Input.Data, Output.Data, Output2.Data, ViewDirection, Start, Size, ExecuteSite);
            }
        }

        public void ExecuteOnData(Image3dData input, Image3dData output, Image3dData output2, ViewDirection viewDirection, int start, int size, Zenlelio.Micro.IFunctionExecuteSite site)
        {
            // There is no default case, so a ViewDirection outside the three listed values returns
            // without writing any output.
            switch (viewDirection)
            {
                case ViewDirection.Frontal:
                    FrontalView(input, output, output2, start, size, site);
                    break;
                case ViewDirection.Transverse:
                    TransverseView(input, output, output2, start, size, site);
                    break;
                case ViewDirection.Sagittal:
                    SagittalView(input, output, output2, start, size, site);
                    break;
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only Gray32Float and Bgr24 are accepted; the other 8-bit, 16-bit and float colour
            // types are refused.
            switch (pixelType)
            {
                case PixelType.Gray32Float:
                case PixelType.Bgr24:
                    return true;
            }
            return false;
        }

        private void SagittalView(Image3dData input, Image3dData output, Image3dData output2, int start, int size, Zenlelio.Micro.IFunctionExecuteSite site)
        {
            // Always throws, so a sagittal request never produces output.
            throw new NotImplementedException("EDF SagittalView");
        }

        /// <summary>
        /// Calculation of the TransverseView has not yet been developed
        /// </summary> 
        private void TransverseView(Image3dData input, Image3dData output, Image3dData output2, int start, int size, Zenlelio.Micro.IFunctionExecuteSite site)
        {
            throw new NotImplementedException("EDF TransverseView");
        }
        
    }
}
