/*
 * Computes the variance in a rectangular window around each pixel, with optional rescaling of the
 * output. Kernel sizes are always made odd and positive when read. That fixes the mirrored border
 * and the normalization value 1/(KernelSizeX*KernelSizeY*normZ). ExecuteOnData builds the first
 * kernel sum once, works out a factor from the normalization value, and picks a kernel by input
 * type; GrayFloat64 input is accepted only when the instance was built as 3D.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class LocalVariance2d : FilterBase2d
    {
        /// <summary>
        /// Only the constructor sets this flag; it is what allows GrayFloat64 input.
        /// </summary>
        private bool is3d;
        private int kernelSizeX;
        private int kernelSizeY;
        private bool bIsFirst = true;

        public LocalVariance2d()
        {

        }

        public LocalVariance2d(Boolean is3d)
        {
            this.is3d = is3d;
        }

        public LocalVariance2d(NormalizeMode normalization)
        {
            this.Normalization = normalization;
        }

		public LocalVariance2d(Image2d input, Image2d output)
			: base(input, output)
		{
        }

        public int KernelSizeX
        {
            get
            {
                // Even sizes are raised by one and odd sizes are kept, after taking the absolute
                // value. Example: 4 gives 5, 0 gives 1, and -6 gives 7.
                int kSizeX = Math.Abs(this.kernelSizeX);
                // this filter expects odd kernel sizes
                return kSizeX - (kSizeX % 2 - 1);
            }
            set
            {
                this.kernelSizeX = value;
            }
        }

        public int KernelSizeY
        {
            get
            {
                int kSizeY = Math.Abs(this.kernelSizeY);
                // this filter expects odd kernel sizes
                return kSizeY - (kSizeY % 2 - 1);
            }
            set
            {
                this.kernelSizeY = value;
            }
        }

        /// <summary>
        /// Starts at 1, so by default NormalizationValue is just 1 over the kernel area.
        /// </summary>
        private Double normZ = 1;

        /// <summary>
        /// Normalization Value = 1/(KernelSizeX * KernelSizeY * NormalizationValue)
        /// </summary>
        public Double NormalizationValue
        {
            get
            {
                // With the default normZ a 3x3 kernel gives 1/9.
                return 1.0 / ((Double)this.KernelSizeX * this.KernelSizeY * this.normZ);
            }
            set
            {
                // Stores the value in inverted form so that the getter returns what was set, as
                // long as the kernel sizes do not change in between. Example: 3x3 and 0.5 store
                // normZ = 1/4.5, and the getter gives back 0.5.
                this.normZ = 1.0 / ((Double)this.KernelSizeX * this.KernelSizeY * value);
            }
        }

        public virtual unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            // Relative mode gives the output the input's dataLines before the kernel runs.
            if (this.Normalization == NormalizeMode.Relative)
            {
                outputData.dataLines = inputData.dataLines;
            }

            // calc factor back --> Normalization = 1 / ( (1/normal -1)*input + 1 )
            float Factor = (float)(1.0 / ((1.0 / this.NormalizationValue) - 1.0));

            // The first window sums are computed once and passed to every kernel below.
            float[,] kernelSum = this.InitialKernelSum(inputData);

            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    this.RunKernel(inputData, outputData, new KernelByte(this.LocalVarianceFunc), kernelSum, (float)this.NormalizationValue, Factor);
                    break;
                case PixelType.Bgr24:
                    this.RunKernel(inputData, outputData, new KernelByte(this.LocalVarianceFuncBGR), kernelSum, (float)this.NormalizationValue, Factor);
                    break;
                case PixelType.Gray16:
                    this.RunKernel(inputData, outputData, new KernelWord(this.LocalVarianceFunc), kernelSum, (float)this.NormalizationValue, Factor);
                    break;
                case PixelType.Bgr48:
                    this.RunKernel(inputData, outputData, new KernelWord(this.LocalVarianceFuncBGR), kernelSum, (float)this.NormalizationValue, Factor);
                    break;
                case PixelType.Gray32Float:
                    // The final flag is false for Float32 input and true for GrayFloat64 input
                    // with Float32 output.
                    this.RunKernel(inputData, outputData, new KernelFloat(this.LocalVarianceFunc), kernelSum, (float)this.NormalizationValue, Factor, false);
                    break;
                case PixelType.GrayFloat64:
                {
                    if (this.is3d)
                    {
                        // For GrayFloat64 input the output pixel type picks the kernel: float to
                        // float, float to byte or float to word, each with a BGR form.
                        switch (outputData.PixelType)
                        {
                            case PixelType.Gray32Float:
                                this.RunKernel(inputData, outputData, new KernelFloat(this.LocalVarianceFunc), kernelSum, (float)this.NormalizationValue, Factor, true);
                                break;
                            case PixelType.Gray8:
                                this.RunKernel(inputData, outputData, new KernelFloatByte(this.LocalVarianceFunc), kernelSum, (float)this.NormalizationValue, Factor);
                                break;
                            case PixelType.Bgr24:
                                this.RunKernel(inputData, outputData, new KernelFloatByte(this.LocalVarianceFuncBGR), kernelSum, (float)this.NormalizationValue, Factor);
                                break;
                            case PixelType.Gray16:
                                this.RunKernel(inputData, outputData, new KernelFloatWord(this.LocalVarianceFunc), kernelSum, (float)this.NormalizationValue, Factor);
                                break;
                            case PixelType.Bgr48:
                                this.RunKernel(inputData, outputData, new KernelFloatWord(this.LocalVarianceFuncBGR), kernelSum, (float)this.NormalizationValue, Factor);
                                break;
                            default:
                                throw ProcessingExceptionHelper.WrongOutputPixelType(this.GetType().Name, outputData.PixelType, PixelType.Gray32Float);

                        }
                    }
                    else
                    {
                        // GrayFloat64 input on an instance not built as 3D is rejected.
                        throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType, 0);
                    }
                    break;
                }
                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType, 0);
            }
        }

        public override void Execute()
        {
            this.SiteHelper.Message = "Local variance ...";

            using (ImageDataLock locker = new ImageDataLock(this.Input, this.Output))
            {
                // Mode values below zero trigger normalization. Unlike Laplace2d, NormMin is not
                // clamped here, so a negative minimum gives a positive offset.
                if (this.Normalization < 0)
                {
                    // start normalization
                    this.SiteHelper.Message = "Normalization ...";

                    // get output range
                    float range = (float)(PixelHelper.GetMaxValue(this.Output.PixelTypeOrg) - PixelHelper.GetMinValue(this.Output.PixelTypeOrg));

                    float inRange = this.NormMax - this.NormMin;

                    // calculate factor and offset
                    this.NormOffset = -this.NormMin;
                    // A zero input range is set to 2 centred on NormMin, which avoids dividing by
                    // zero.
                    if (inRange == 0)
                    {
                        inRange = 2;
                        this.NormOffset = 1 - this.NormMin;
                    }

                    // Example: NormMin -5 and NormMax 15 on Gray8 give offset 5 and factor 255/20
                    // = 12.75.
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
            // GrayFloat64 is not in this list, even though ExecuteOnData accepts it for 3D
            // instances.
            return pixelType == PixelType.Gray32Float || ( pixelType == PixelType.Gray8 || pixelType == PixelType.Bgr24 || pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48 );
        }

        public override Image2dBorder GetBorder2d()
        {
            // The border is half the odd kernel size on each side, mirrored. Example: 5x3 gives 2
            // on the X sides and 1 on the Y sides.
            int borderX = this.KernelSizeX / 2;
            int borderY = this.KernelSizeY / 2;
            return new Image2dBorder(borderX, borderY, borderX, borderY, BorderMode.Reflect);
        }
    }
}
