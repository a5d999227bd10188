/*
 * Runs the 3d Sobel primitive. Execute verifies input and output and locks both images; when the
 * normalization mode has a negative value, it first derives an offset and a factor that map
 * NormMin to NormMax onto the output pixel range. ExecuteOnData picks a kernel delegate by input
 * pixel type and hands it, wrapping SobelFunc, to RunKernel. Only the managed path exists, so
 * UseCPP must be false for anything to run.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    //
    // 3d sobel transform. Do X-derivations plus smoothing along both other
    // axes.
    //
    public partial class Sobel3d : FilterBase3d
    {
        public Sobel3d()
            : base()
        {
            this.UseCPP = false;
        }

        public Sobel3d(Boolean useCPP)
            : base()
        {
            this.UseCPP = useCPP;
        }

        public Sobel3d(Boolean useCPP, NormalizeMode normalization)
            : base()
        {
            this.UseCPP = useCPP;
            this.Normalization = normalization;
        }

        public Sobel3d(Image3d input, Image3d output)
            : base(input, output)
        {
            this.UseCPP = false;
        }

        public Boolean UseCPP
        {
            get;
            set;
        }

        public override void Execute()
        {
            SiteHelper.Message = "Sobel 3d ...";
            this.VerifyInput(this.Input);
            this.VerifyOutput(this.Input, this.Output, true, true, true, false);

            using (var lck = new ImageDataLock(this.Input, this.Output))
            {

            if ((int)this.Normalization < 0)
            {
                SiteHelper.Message = "Normalization ...";
                Single rangeDest = (Single)(PixelHelper.GetMaxValue(this.Output.PixelTypeOrg) - PixelHelper.GetMinValue(this.Output.PixelTypeOrg));
                Single range = this.NormMax - this.NormMin;
                // The offset moves NormMin to 0 and the factor stretches the input range over the
                // output range. For example, NormMin -100, NormMax 100 and an output range of 255
                // give an offset of 100 and a factor of 1.275.
                this.NormOffset = -this.NormMin;

                if (range == 0)
                {
                    // Equal bounds would divide by zero, so a range of 2 centred on NormMin is
                    // used instead.
                    range = 2;
                    this.NormOffset = 1 - this.NormMin;
                }

                this.NormFactor = rangeDest / range;

                this.ExecuteOnData(this.Input.Data, this.Output.Data);
            }
            else
            {
                this.ExecuteOnData(this.Input.Data, this.Output.Data);
            }
            }
        }

        public virtual unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            // With UseCPP true this throws before any voxel is touched.
            if (this.UseCPP)
            {
                throw new NotImplementedException("No C++ implementation");
            }

            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    this.RunKernel(inputData, outputData, new KernelByte(SobelFunc));
                    break;
                case PixelType.Gray16:
                    this.RunKernel(inputData, outputData, new KernelWord(SobelFunc));
                    break;
                case PixelType.Gray32Float:
                    this.RunKernel(inputData, outputData, new KernelFloat(SobelFunc));
                    break;
                default:
                    // Any type other than UInt8, UInt16 and Float32 is rejected, matching
                    // SupportsInputPixelType.
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType);
            }
        }

        public override Boolean SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16;
        }

        public override Image3dBorder GetBorder3d()
        {
            // One voxel of replicated border on every side covers the reach of a 3-wide kernel at
            // the image faces.
            Image3dBorder result = new Image3dBorder(1, BorderMode.Repeat);
            return result;
        }
    }
}
