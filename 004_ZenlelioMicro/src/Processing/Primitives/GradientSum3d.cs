/*
 * Runs GradientSumFunc over Gray8, Gray16 or GrayFloat volumes through RunKernel, padding one
 * replicated voxel on each side. Before a run in a negative normalization mode, Execute derives
 * NormOffset and NormFactor from NormMin and NormMax. This stretches that range over the width of
 * the output's original pixel type, and the whole call is made under a lock on input and output.
 */
using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class GradientSum3d : FilterBase3d
    {
        #region Constructors
        public GradientSum3d()
            : base()
        {
        }
        #endregion

        //Execute method
        public override void Execute()
        {
            SiteHelper.Message = "GradientSum 3d ...";

            using (ImageDataLock readAndWrite = new ImageDataLock(Input, Output))
            {
                if ((int)Normalization < 0)
                {
                    SiteHelper.Message = "Normalization ...";

                    float imageTypeWidth = (float)(PixelHelper.GetMaxValue(Output.PixelTypeOrg) - PixelHelper.GetMinValue(Output.PixelTypeOrg));
                    // The signed minimum is kept: NormMin -100, NormMax 300 and width 255 give
                    // offset 100 and factor 0.6375, so v = -100 maps to 0 and v = 300 to 255.
                    float range = NormMax - NormMin;
                    NormOffset = -NormMin;

                    // NormMin equal to NormMax would divide by zero; range 2 centred on NormMin
                    // takes its place.
                    if (range == 0)
                    {
                        range = 2;
                        NormOffset = 1 - NormMin;
                    }

                    NormFactor = imageTypeWidth / range;

                    ExecuteOnData(Input.Data, Output.Data);
                }
                else
                {
                    ExecuteOnData(Input.Data, Output.Data);
                }
            }
        }

        //Image3dData and PixelType methods
        public unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            // BGR types have no case here and reach the default throw, as SupportsInputPixelType
            // also rejects them.
            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    RunKernel(inputData, outputData, new KernelByte(GradientSumFunc));
                    break;
                case PixelType.Gray16:
                    RunKernel(inputData, outputData, new KernelWord(GradientSumFunc));
                    break;
                case PixelType.Gray32Float:
                    RunKernel(inputData, outputData, new KernelFloat(GradientSumFunc));
                    break;
                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputData.PixelType);
            }
        }

        //SupportsInputPixelType method
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16);
        }

        //GetBorder method
        public override Image3dBorder GetBorder3d()
        {
            // The neighbours read at the volume edges come from one replicated voxel on each side.
            return new Image3dBorder(1, BorderMode.Repeat);
        }
    }
}
