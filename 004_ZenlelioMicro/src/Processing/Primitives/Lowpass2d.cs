/*
 * Applies a box-average smoothing filter over a KernelSizeX by KernelSizeY window to 2D image
 * data. Execute locks the Input and Output images and passes their data to ExecuteOnData.
 * ExecuteOnData either hands the work to a natively loaded Lowpass2d instance, or picks a managed
 * kernel delegate by input and output pixel type and runs it through the base class RunKernel with
 * an initial kernel sum and the normalization factor. The overload taking useTPL splits the rows
 * into strips and runs a separate managed Lowpass2d on each strip in parallel. GetBorder2d reports
 * half the kernel on each side as an inside border.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using Zenlelio.Micro.Processing;
    using CyriTix;
    using CyriTix.Primitives;
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    public partial class Lowpass2d : FilterBase2d
    {
        /// <summary>
        /// Raw sizes as set; the KernelSizeX and KernelSizeY getters derive the effective odd width
        /// and height from them.
        /// </summary>
        private int kernelSizeX;
        private int kernelSizeY;
        /// <summary>
        /// Extra divisor inside the normalization; at its default of 1.0 the factor is the plain
        /// box mean 1/(KernelSizeX*KernelSizeY).
        /// </summary>
        private double normZ = 1.0;
        private bool bIsFirst = true;

        public Lowpass2d()
        {
        }

        public Lowpass2d(Image2d input, Image2d output) : base(input, output)
        {
        }

        public Lowpass2d(int kernelSizeX, int kernelSizeY)
        {
            this.KernelSizeX = kernelSizeX;
            this.KernelSizeY = kernelSizeY;
        } 


        public Lowpass2d(int kernelSize)
        {
            this.KernelSizeX = kernelSize;
            this.KernelSizeY = kernelSize;
        }

        public bool UseCpp { get; set; }

        public int KernelSizeX
        {
            get
            {
                // The absolute size is rounded up to the next odd number, so the window has a
                // centre pixel: 4 gives 4 - (0 - 1) = 5, 7 stays 7, -6 gives 7 and 0 gives 1.
                // Math.Abs throws OverflowException for int.MinValue.
                int num = Math.Abs(this.kernelSizeX);
                return (num - (num % 2 - 1));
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
                // Same odd rounding as KernelSizeX.
                int num = Math.Abs(this.kernelSizeY);
                return (num - (num % 2 - 1));
            }
            set
            {
                this.kernelSizeY = value;
            }
        }

        public double NormalizationValue
        {
            get
            {
                // With the default normZ of 1.0, a 3x3 kernel gives 1/9, so the kernel sum times
                // this factor is the window mean.
                return (1.0 / (this.KernelSizeX * this.KernelSizeY * normZ));
            }

            set
            {
                // Stores normZ so that the getter returns value again. For 3x3 and value v, normZ
                // = 1/(9v) and the getter gives 1/(9 * 1/(9v)) = v. Changing the kernel size
                // afterwards rescales the result: a 5x5 kernel would then give 9v/25.
                normZ = 1.0 / (this.KernelSizeX * this.KernelSizeY * value);           
            }
        }

        public virtual void ExecuteOnData(Image2dData inputData, Image2dData outputData, bool useTPL = false)
        {
            if (!useTPL)
            {
                this.ExecuteOnData(inputData, outputData);
                return;
            }
            // The rows are split into twice as many strips as there are processors. With 8
            // processors there are 16 strips, and a 100-row image gets stratumSize 6, with the
            // last strip taking rows 90 to 100. When the height is below the strip count,
            // stratumSize is 0 and the last strip gets every row.
            int threadCount = Environment.ProcessorCount * 2;
            int stratumSize = inputData.height / threadCount; // threadCount may exceed the total number of horizontal lines, perform performance test before you change, it may be more effective
            Parallel.For(0, threadCount, (int j, ParallelLoopState loopState) =>
            {
                // Break keeps strips with higher indices from starting once cancellation is
                // pending; lower-index strips may still run, so the output can be partly filtered.
                if (SiteHelper.CancellationPending)
                {
                    loopState.Break();
                    return;
                }

                int top = j * stratumSize;
                int bottom = (j == (threadCount - 1)) ? inputData.height : top + stratumSize;
                Image2dData stratumInput = inputData.GetLineStratumData(top, bottom - top);
                Image2dData stratumOutput = outputData.GetLineStratumData(top, bottom - top);
                // Each strip gets its own instance with only the raw kernel sizes copied. Strips
                // therefore run the managed kernels with the default 1/(KernelSizeX*KernelSizeY)
                // normalization, whatever UseCpp or a set NormalizationValue is.
                Lowpass2d primitive = new Lowpass2d() { kernelSizeX = (int)this.kernelSizeX, kernelSizeY = (int)this.kernelSizeY };


                primitive.ExecuteOnData(stratumInput, stratumOutput);
            });
        }

        public virtual unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            if (this.UseCpp)
            {
                // A native instance is loaded on every call, and its ExecuteSite is cleared after
                // the run so it no longer refers to this filter's site.
                Lowpass2d cppPrimitive = this.GetCPPPrimitive();
                cppPrimitive.ExecuteOnData(inputData, outputData);
                cppPrimitive.ExecuteSite = null;

            }
            else
            {
            SiteHelper.Message = "Lowpass 2d...";

            // Integer inputs run kernels seeded with an integer initial sum. 32-bit float input is
            // dispatched again by output pixel type, so float data can be written as float, 8-bit
            // or 16-bit, grey or BGR.
            switch (inputData.PixelType)
            {
                case PixelType.p8bit:
                    this.RunKernel(inputData, outputData, new KernelByte(Lowpass2d.LowpassFunc), this.InitialKernelSum(inputData), (float)this.NormalizationValue);
                    break;
                case PixelType.p8bit_BGR:
                    this.RunKernel(inputData, outputData, new KernelByte(Lowpass2d.LowpassFuncBGR), this.InitialKernelSum(inputData), (float)this.NormalizationValue);
                    break;
                case PixelType.p16bit:
                    this.RunKernel(inputData, outputData, new KernelWord(Lowpass2d.LowpassFunc), this.InitialKernelSum(inputData), (float)this.NormalizationValue);
                    break;

                case PixelType.p16bit_BGR:
                    this.RunKernel(inputData, outputData, new KernelWord(Lowpass2d.LowpassFuncBGR), this.InitialKernelSum(inputData), (float)this.NormalizationValue);
                    break;

                case PixelType.p32bit:
                    switch (outputData.PixelType)
                    {
                        case PixelType.p32bit:
                            this.RunKernel(inputData, outputData, new KernelFloat(Lowpass2d.LowpassFunc), this.InitialKernelSumFloat(inputData), (float)this.NormalizationValue);
                            break;

                        case PixelType.p8bit:
                            this.RunKernel(inputData, outputData, new KernelFloatByte(Lowpass2d.LowpassFunc), this.InitialKernelSumFloat(inputData), (float)this.NormalizationValue);
                            break;

                        case PixelType.p8bit_BGR:
                            this.RunKernel(inputData, outputData, new KernelFloatByte(Lowpass2d.LowpassFuncBGR), this.InitialKernelSumFloat(inputData), (float)this.NormalizationValue);
                            break;

                        case PixelType.p16bit:
                            this.RunKernel(inputData, outputData, new KernelFloatWord(Lowpass2d.LowpassFunc), this.InitialKernelSumFloat(inputData), (float)this.NormalizationValue);
                            break;

                        case PixelType.p16bit_BGR:
                            this.RunKernel(inputData, outputData, new KernelFloatWord(Lowpass2d.LowpassFuncBGR), this.InitialKernelSumFloat(inputData), (float)this.NormalizationValue);
                            break;

                        default:
                            // Thrown for float input with an unsupported output type; the
                            // exception still reports the input pixel type.
                            throw ProcessingExceptionHelper.UnsupportedInputPixelType(base.GetType().Name, inputData.PixelType, 0, null);
                    }
                    break;

                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(base.GetType().Name, inputData.PixelType, 0, null);
                }
            }
        }

        public override void Execute()
        {
            // Both images stay locked until the data pass returns, and they are released even when
            // it throws.
            using (new ImageDataLock(new Image2d[] { base.Input, base.Output }))
            {
                this.ExecuteOnData(base.Input.Data, base.Output.Data);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            if (this.UseCpp)
            {
                // Asks a freshly loaded native instance on every call.
                return this.GetCPPPrimitive().SupportsInputPixelType(pixelType);
            }
            return ((((pixelType == PixelType.p32bit) || (pixelType == PixelType.p8bit)) || ((pixelType == PixelType.p8bit_BGR) || (pixelType == PixelType.p16bit))) || (pixelType == PixelType.p16bit_BGR));
        }

        public override Image2dBorder GetBorder2d()
        {
            // A 5x3 kernel gives 2 columns on the left and right and 1 row on the top and bottom.
            int borderLeft = this.KernelSizeX / 2;
            int borderTop = this.KernelSizeY / 2;
            return new Image2dBorder(borderLeft, borderTop, borderLeft, borderTop, BorderMode.Inside);
        }

        private Lowpass2d GetCPPPrimitive()
        {
            Lowpass2d lowpass2d = (Lowpass2d)new InvokeAssembly("CppLowpass2d", false).GetInstance();
            lowpass2d.KernelSizeX = (int)this.kernelSizeX;
            lowpass2d.KernelSizeY = (int)this.kernelSizeY;
            lowpass2d.ExecuteSite = base.ExecuteSite;
            return lowpass2d;
        }

    }
}
