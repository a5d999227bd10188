/*
 * Applies a box-average smoothing filter over a KernelSizeX by KernelSizeY window to 2D image
 * data. Execute locks the Input and Output images and passes their data to ExecuteOnData.
 * ExecuteOnData either hands the work to a natively loaded Lowpass2d instance, or picks a managed
 * kernel delegate by input and output pixel type and runs it through the base class RunKernel with
 * an initial kernel sum and the normalization factor. The overload taking useTPL splits the rows
 * into strips and runs a separate Lowpass2d with the same settings on each strip in parallel.
 * GetBorder2d reports half the kernel on each side as an edge-repeating border.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using Zenlelio.Micro.Processing;
    using CyriTix;
    using CyriTix.Primitives;
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Zenlelio.Micro.Processing.Numerics;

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
                // Each strip gets its own instance with the raw kernel sizes, the normalization and
                // UseCpp copied, so strips filter as the non-parallel run does.
                Lowpass2d primitive = new Lowpass2d() { kernelSizeX = this.kernelSizeX, kernelSizeY = this.kernelSizeY, normZ = this.normZ, UseCpp = this.UseCpp };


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
                case PixelType.Gray8:
                    this.RunKernel(inputData, outputData, new KernelByte(Lowpass2d.LowpassFunc), this.InitialKernelSum(inputData), (float)this.NormalizationValue);
                    break;
                case PixelType.Bgr24:
                    this.RunKernel(inputData, outputData, new KernelByte(Lowpass2d.LowpassFuncBGR), this.InitialKernelSum(inputData), (float)this.NormalizationValue);
                    break;
                case PixelType.Gray16:
                    this.RunKernel(inputData, outputData, new KernelWord(Lowpass2d.LowpassFunc), this.InitialKernelSum(inputData), (float)this.NormalizationValue);
                    break;

                case PixelType.Bgr48:
                    this.RunKernel(inputData, outputData, new KernelWord(Lowpass2d.LowpassFuncBGR), this.InitialKernelSum(inputData), (float)this.NormalizationValue);
                    break;

                case PixelType.Gray32Float:
                    switch (outputData.PixelType)
                    {
                        case PixelType.Gray32Float:
                            this.RunKernel(inputData, outputData, new KernelFloat(Lowpass2d.LowpassFunc), this.InitialKernelSumFloat(inputData), (float)this.NormalizationValue);
                            break;

                        case PixelType.Gray8:
                            this.RunKernel(inputData, outputData, new KernelFloatByte(Lowpass2d.LowpassFunc), this.InitialKernelSumFloat(inputData), (float)this.NormalizationValue);
                            break;

                        case PixelType.Bgr24:
                            this.RunKernel(inputData, outputData, new KernelFloatByte(Lowpass2d.LowpassFuncBGR), this.InitialKernelSumFloat(inputData), (float)this.NormalizationValue);
                            break;

                        case PixelType.Gray16:
                            this.RunKernel(inputData, outputData, new KernelFloatWord(Lowpass2d.LowpassFunc), this.InitialKernelSumFloat(inputData), (float)this.NormalizationValue);
                            break;

                        case PixelType.Bgr48:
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
            return ((((pixelType == PixelType.Gray32Float) || (pixelType == PixelType.Gray8)) || ((pixelType == PixelType.Bgr24) || (pixelType == PixelType.Gray16))) || (pixelType == PixelType.Bgr48));
        }

        public override Image2dBorder GetBorder2d()
        {
            // A 5x3 kernel gives 2 columns on the left and right and 1 row on the top and bottom.
            int borderLeft = this.KernelSizeX / 2;
            int borderTop = this.KernelSizeY / 2;
            return new Image2dBorder(borderLeft, borderTop, borderLeft, borderTop, BorderMode.Repeat);
        }

        /// <summary>
        /// The column-sum buffer that the integer kernels share along one run: one entry per
        /// sample of an input line including the border columns.
        /// </summary>
        private int[] InitialKernelSum(Image2dData inputData)
        {
            return new int[(inputData.width + this.KernelSizeX - 1) * PixelHelper.GetBytesPerPixel(inputData.PixelType)];
        }

        private float[] InitialKernelSumFloat(Image2dData inputData)
        {
            return new float[(inputData.width + this.KernelSizeX - 1) * PixelHelper.GetBytesPerPixel(inputData.PixelType) / sizeof(float)];
        }

        private static unsafe void LowpassFunc(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float norm = (float)list[1];
            int[] sums = SumColumns(ppInp, sizeX, kernelSizeX, kernelSizeY, 1, (int[])list[0]);
            for (int i = 0; i < sizeX; i++)
            {
                pOut[i] = IpMath.ClipByte(WindowSum(sums, i, kernelSizeX, 1) * norm);
            }
        }

        private static unsafe void LowpassFuncBGR(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float norm = (float)list[1];
            int[] sums = SumColumns(ppInp, sizeX, kernelSizeX, kernelSizeY, 3, (int[])list[0]);
            for (int i = 0; i < sizeX * 3; i++)
            {
                pOut[i] = IpMath.ClipByte(WindowSum(sums, i, kernelSizeX, 3) * norm);
            }
        }

        private static unsafe void LowpassFunc(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float norm = (float)list[1];
            int[] sums = SumColumns(ppInp, sizeX, kernelSizeX, kernelSizeY, 1, (int[])list[0]);
            for (int i = 0; i < sizeX; i++)
            {
                pOut[i] = IpMath.ClipWord(WindowSum(sums, i, kernelSizeX, 1) * norm);
            }
        }

        private static unsafe void LowpassFuncBGR(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float norm = (float)list[1];
            int[] sums = SumColumns(ppInp, sizeX, kernelSizeX, kernelSizeY, 3, (int[])list[0]);
            for (int i = 0; i < sizeX * 3; i++)
            {
                pOut[i] = IpMath.ClipWord(WindowSum(sums, i, kernelSizeX, 3) * norm);
            }
        }

        private static unsafe void LowpassFunc(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float norm = (float)list[1];
            float[] sums = SumColumns(ppInp, sizeX, kernelSizeX, kernelSizeY, 1, (float[])list[0]);
            for (int i = 0; i < sizeX; i++)
            {
                pOut[i] = WindowSum(sums, i, kernelSizeX, 1) * norm;
            }
        }

        private static unsafe void LowpassFunc(float*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float norm = (float)list[1];
            float[] sums = SumColumns(ppInp, sizeX, kernelSizeX, kernelSizeY, 1, (float[])list[0]);
            for (int i = 0; i < sizeX; i++)
            {
                pOut[i] = IpMath.ClipByte(WindowSum(sums, i, kernelSizeX, 1) * norm);
            }
        }

        /// <summary>
        /// Gray float input written to a colour output: the mean goes to all three channels.
        /// </summary>
        private static unsafe void LowpassFuncBGR(float*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float norm = (float)list[1];
            float[] sums = SumColumns(ppInp, sizeX, kernelSizeX, kernelSizeY, 1, (float[])list[0]);
            for (int i = 0; i < sizeX; i++)
            {
                byte value = IpMath.ClipByte(WindowSum(sums, i, kernelSizeX, 1) * norm);
                pOut[3 * i] = value;
                pOut[3 * i + 1] = value;
                pOut[3 * i + 2] = value;
            }
        }

        private static unsafe void LowpassFunc(float*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float norm = (float)list[1];
            float[] sums = SumColumns(ppInp, sizeX, kernelSizeX, kernelSizeY, 1, (float[])list[0]);
            for (int i = 0; i < sizeX; i++)
            {
                pOut[i] = IpMath.ClipWord(WindowSum(sums, i, kernelSizeX, 1) * norm);
            }
        }

        private static unsafe void LowpassFuncBGR(float*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float norm = (float)list[1];
            float[] sums = SumColumns(ppInp, sizeX, kernelSizeX, kernelSizeY, 1, (float[])list[0]);
            for (int i = 0; i < sizeX; i++)
            {
                ushort value = IpMath.ClipWord(WindowSum(sums, i, kernelSizeX, 1) * norm);
                pOut[3 * i] = value;
                pOut[3 * i + 1] = value;
                pOut[3 * i + 2] = value;
            }
        }

        /// <summary>
        /// Sums the kernelSizeY rows of every sample of the window line (sizeX + kernelSizeX - 1
        /// pixels of the given number of channels).
        /// </summary>
        private static unsafe int[] SumColumns(byte*[] ppInp, int sizeX, int kernelSizeX, int kernelSizeY, int channels, int[] sums)
        {
            int count = (sizeX + kernelSizeX - 1) * channels;
            for (int i = 0; i < count; i++)
            {
                int sum = 0;
                for (int j = 0; j < kernelSizeY; j++)
                {
                    sum += ppInp[j][i];
                }
                sums[i] = sum;
            }
            return sums;
        }

        private static unsafe int[] SumColumns(ushort*[] ppInp, int sizeX, int kernelSizeX, int kernelSizeY, int channels, int[] sums)
        {
            int count = (sizeX + kernelSizeX - 1) * channels;
            for (int i = 0; i < count; i++)
            {
                int sum = 0;
                for (int j = 0; j < kernelSizeY; j++)
                {
                    sum += ppInp[j][i];
                }
                sums[i] = sum;
            }
            return sums;
        }

        private static unsafe float[] SumColumns(float*[] ppInp, int sizeX, int kernelSizeX, int kernelSizeY, int channels, float[] sums)
        {
            int count = (sizeX + kernelSizeX - 1) * channels;
            for (int i = 0; i < count; i++)
            {
                float sum = 0;
                for (int j = 0; j < kernelSizeY; j++)
                {
                    sum += ppInp[j][i];
                }
                sums[i] = sum;
            }
            return sums;
        }

        /// <summary>
        /// The window sum of output sample i: kernelSizeX column sums of the same channel,
        /// starting at the window's left edge.
        /// </summary>
        private static float WindowSum(int[] sums, int i, int kernelSizeX, int channels)
        {
            long sum = 0;
            for (int k = 0; k < kernelSizeX; k++)
            {
                sum += sums[i + k * channels];
            }
            return sum;
        }

        private static float WindowSum(float[] sums, int i, int kernelSizeX, int channels)
        {
            float sum = 0;
            for (int k = 0; k < kernelSizeX; k++)
            {
                sum += sums[i + k * channels];
            }
            return sum;
        }

        private Lowpass2d GetCPPPrimitive()
        {
            Lowpass2d lowpass2d = (Lowpass2d)new InvokeAssembly("CppLowpass2d", false).GetInstance();
            lowpass2d.KernelSizeX = this.kernelSizeX;
            lowpass2d.KernelSizeY = this.kernelSizeY;
            lowpass2d.normZ = this.normZ;
            lowpass2d.ExecuteSite = base.ExecuteSite;
            return lowpass2d;
        }

    }
}
