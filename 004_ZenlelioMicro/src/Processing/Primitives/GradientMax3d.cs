/*
 * Runs GradientMaxFunc over Gray8, Gray16 or GrayFloat volumes through RunKernel, with a one-voxel
 * replicated border. Execute locks input and output and, for negative normalization modes, first
 * turns NormMin and NormMax into NormOffset and NormFactor. Those terms make (v + NormOffset) *
 * NormFactor span the output type's full width.
 */
using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class GradientMax3d : FilterBase3d
    {
        #region Constructors
        public GradientMax3d()
            : base()
        {
        }
        #endregion

        public override void Execute()
        {
            SiteHelper.Message = "GradientMax 3d ...";

            using (ImageDataLock readAndWrite = new ImageDataLock(Input, Output))
            {
                if ((int)Normalization < 0)
                {
                    SiteHelper.Message = "Normalization ...";

                    float imageTypeWidth = (float)(PixelHelper.GetMaxValue(Output.PixelTypeOrg) - PixelHelper.GetMinValue(Output.PixelTypeOrg));
                    // NormMin is not raised to 0 here, so a signed range keeps its offset: NormMin
                    // -50, NormMax 50 and width 255 give offset 50 and factor 2.55, sending v = 0
                    // to 127.5.
                    float range = NormMax - NormMin;
                    NormOffset = -NormMin;

                    // A zero range would divide by zero, so range 2 centred on NormMin is used
                    // instead, putting v = NormMin at half the type width.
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
            // Only gray types are dispatched; colour types throw, matching SupportsInputPixelType.
            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    RunKernel(inputData, outputData, new KernelByte(GradientMaxFunc));
                    break;
                case PixelType.Gray16:
                    RunKernel(inputData, outputData, new KernelWord(GradientMaxFunc));
                    break;
                case PixelType.Gray32Float:
                    RunKernel(inputData, outputData, new KernelFloat(GradientMaxFunc));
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
            // One voxel of replicated padding on every side lets the kernel read the neighbours of
            // the outermost voxels.
            return new Image3dBorder(1, BorderMode.Repeat);
        }
    }
}
