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
            if (this.LaplaceOfLaplace && inputData.PixelType != PixelType.Gray32Float)
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType, 0);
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
                case PixelType.Gray32Float:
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
                        throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType, 0);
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
                    // When min equals max the input range would be zero, so it is set to 2 centred
                    // on NormMin, which keeps the division finite. Example: Gray8 then gets a
                    // factor of 127.5.
                    if (inRange == 0)
                    {
                        inRange = 2;
                        this.NormOffset = 1 - this.NormMin;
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
            return pixelType == PixelType.Gray32Float || ( pixelType == PixelType.Gray8 || pixelType == PixelType.Bgr24 || pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48 );
        }

        public override Image2dBorder GetBorder2d()
        {
            // Laplace of Laplace reads two pixels beyond each edge and the plain Laplace reads
            // one, both mirrored.
            int kernelBorder = this.LaplaceOfLaplace ? 2 : 1;
            return new Image2dBorder(kernelBorder, BorderMode.Reflect);
        }

        /// <summary>
        /// The 4-neighbour Laplace n + s + w + e - 4c; the three input rows start one pixel (one
        /// BGR triple) left of the first output pixel.
        /// </summary>
        private unsafe void LapFunc(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            byte* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
            for (int i = 0; i < sizeX; i++)
            {
                pOut[i] = this.NormalizeByte(p0[i + 1] + p2[i + 1] + p1[i] + p1[i + 2] - 4 * p1[i + 1]);
            }
        }

        private unsafe void LapFuncBGR(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            byte* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
            for (int i = 0; i < sizeX * 3; i++)
            {
                pOut[i] = this.NormalizeByte(p0[i + 3] + p2[i + 3] + p1[i] + p1[i + 6] - 4 * p1[i + 3]);
            }
        }

        private unsafe void LapFunc(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            ushort* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
            for (int i = 0; i < sizeX; i++)
            {
                pOut[i] = this.NormalizeWord(p0[i + 1] + p2[i + 1] + p1[i] + p1[i + 2] - 4 * p1[i + 1]);
            }
        }

        private unsafe void LapFuncBGR(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            ushort* p0 = ppInp[0], p1 = ppInp[1], p2 = ppInp[2];
            for (int i = 0; i < sizeX * 3; i++)
            {
                pOut[i] = this.NormalizeWord(p0[i + 3] + p2[i + 3] + p1[i] + p1[i + 6] - 4 * p1[i + 3]);
            }
        }

        private unsafe void LapFunc(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            // With the two-pixel border of Laplace of Laplace the kernel gets five rows; the
            // plain Laplace uses the middle three.
            int c = kernelSizeY / 2;
            float* p0 = ppInp[c - 1], p1 = ppInp[c], p2 = ppInp[c + 1];
            for (int i = 0; i < sizeX; i++)
            {
                int x = i + kernelSizeX / 2;
                pOut[i] = this.NormalizeFloat(p0[x] + p2[x] + p1[x - 1] + p1[x + 1] - 4 * p1[x]);
            }
        }

        /// <summary>
        /// The Laplace applied twice: the 5x5 kernel that the 4-neighbour kernel gives convolved
        /// with itself (20 at the centre, -8 at the direct neighbours, 2 at the diagonals and 1 two
        /// pixels away on the axes).
        /// </summary>
        private unsafe void LapOfLapFunc(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float* r0 = ppInp[0], r1 = ppInp[1], r2 = ppInp[2], r3 = ppInp[3], r4 = ppInp[4];
            for (int i = 0; i < sizeX; i++)
            {
                int x = i + 2;
                float v = 20 * r2[x]
                    - 8 * (r1[x] + r3[x] + r2[x - 1] + r2[x + 1])
                    + 2 * (r1[x - 1] + r1[x + 1] + r3[x - 1] + r3[x + 1])
                    + (r0[x] + r4[x] + r2[x - 2] + r2[x + 2]);
                pOut[i] = this.NormalizeFloat(v);
            }
        }
	}
}
