/*
 * Applies a Laplace filter to an image, or a Laplace of Laplace to Float32 images, with optional
 * rescaling of the output. Execute locks Input and Output. For normalizing modes it first sets
 * NormOffset and NormFactor from NormMin, NormMax and the output range. It then calls
 * ExecuteOnData, which picks a byte, word or float kernel by input pixel type and runs it through
 * RunKernel.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class Laplace2d : FilterBase2d
	{
        public Laplace2d()
        {

        }

        public Laplace2d(NormalizeMode normalization)
        {
            // Only the normalization mode is set here; normalization runs when the mode's value is
            // below zero.
            this.Normalization = normalization;
        }

        public Laplace2d(Image2d input, Image2d output)
			: base(input, output)
		{
		}

        /// <summary>
        /// applay Laplace of Laplace ?
        /// </summary>
        public Boolean LaplaceOfLaplace { get; set; }

        public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            // Laplace of Laplace has only a float kernel, so any other input type is rejected
            // before the dispatch.
            if (this.LaplaceOfLaplace && inputData.PixelType != PixelType.Float32)
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType, PixelType.Gray8);
            }

            // use unsafe kernels
            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    {
                        // Single-channel and BGR inputs of the same bit depth use different
                        // kernels, for Gray8 against Bgr24 and for Gray16 against Bgr48.
                        this.RunKernel(inputData, outputData, new KernelByte(this.LapFunc));
                        break;
                    }
                case PixelType.Bgr24:
                    {
                        this.RunKernel(inputData, outputData, new KernelByte(this.LapFuncBGR));
                        break;
                    }
                case PixelType.Gray16:
                    {
                        this.RunKernel(inputData, outputData, new KernelWord(this.LapFunc));
                        break;
                    }
                case PixelType.Bgr48:
                    {
                        this.RunKernel(inputData, outputData, new KernelWord(this.LapFuncBGR));
                        break;
                    }
                case PixelType.Float32:
                    {
                        if (this.LaplaceOfLaplace)
                        {
                            this.RunKernel(inputData, outputData, new KernelFloat(this.LapOfLapFunc));
                        }
                        else
                        {
                            this.RunKernel(inputData, outputData, new KernelFloat(this.LapFunc));
                        }
                        break;
                    }
                default:
                    {
                        // Any pixel type not listed, such as GrayFloat64, throws.
                        throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType, PixelType.Gray8);
                    }
            }
        }

        public override void Execute()
        {
            this.SiteHelper.Message = "Laplace 2d ...";

            using (ImageDataLock locker = new ImageDataLock(this.Input, this.Output))
            {
                // Mode values below zero mean normalized output; other modes run the kernel
                // without setting the factors here.
                if (this.Normalization < 0)
                {
                    // start normalization
                    this.SiteHelper.Message = "Normalization ...";

                    // get output range
                    float range = (float)(PixelHelper.GetMaxValue(this.Output.PixelTypeOrg) - PixelHelper.GetMinValue(this.Output.PixelTypeOrg));

                    // be sure that min is greater or equal 0
                    if (this.NormMin < 0)
                    {
                        // Clamping NormMin to 0 means negative responses map below the offset
                        // instead of widening the input range.
                        this.NormMin = 0;
                    }

                    float inRange = this.NormMax - this.NormMin;
                    
                    // calculate factor and offset
                    this.NormOffset = -this.NormMin;
                    // When min equals max the input range would be zero, so it is set to 2 with
                    // offset 1, which keeps the division finite. Example: Gray8 then gets a factor
                    // of 127.5.
                    if (inRange == 0)
                    {
                        inRange = 2;
                        this.NormOffset = 1;
                    }
                    
                    // Example: NormMin 0 and NormMax 10 on Gray8 give offset 0 and factor 25.5.
                    this.NormFactor = range / inRange;

                    // execute
                    this.ExecuteOnData(this.Input.Data, this.Output.Data);
                }
                else
                {
                    // execute
                    this.ExecuteOnData(this.Input.Data, this.Output.Data);
                }
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Float32 is accepted as well, but Laplace of Laplace is accepted only for Float32,
            // and ExecuteOnData checks that at run time.
            return pixelType == PixelType.Float32 || ( pixelType == PixelType.Gray8 || pixelType == PixelType.Bgr24 || pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48 );
        }

        public override Image2dBorder GetBorder2d()
        {
            // Laplace of Laplace reads two pixels beyond each edge and the plain Laplace reads
            // one, both mirrored.
            int kernelBorder = this.LaplaceOfLaplace ? 2 : 1;
            return new Image2dBorder(kernelBorder, BorderMode.Mirror);
        }
	}
}
