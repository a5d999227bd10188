/*
 * Applies a sigma noise filter to 8-bit, 16-bit or 32-bit float data over a KernelSizeX by
 * KernelSizeY window, passing SigmaValue to the kernels. Execute locks Input and Output and calls
 * ExecuteOnData, which checks that the kernel fits and then either runs a natively loaded Sigma2d
 * or a managed kernel. In the managed path, Dimension chooses between a full 2D pass and separate
 * X and Y passes. For 2D 8-bit data, a histogram-based kernel is used unless the window is small
 * and sigma is large. Native use is the default unless the bool constructor turns it off.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using Zenlelio.Micro.Processing;
    using CyriTix;
    using CyriTix.Primitives;
    using System;
    using System.Runtime.CompilerServices;

    public partial class Sigma2d : FilterBase2d
    {
        private int kernelSizeX;
        private int kernelSizeY;

        public Sigma2d()
        {
            this.UseCPP = true;
        }

        public Sigma2d(bool useCPP)
        {
            this.UseCPP = useCPP;
        }

        public Sigma2d(Image2d input, Image2d output) : base(input, output)
        {
            this.UseCPP = true;
        }

        public bool UseCPP { get; set; }

        /// <summary>
        /// Passed to the kernels as given; separable Y passes receive half of it.
        /// </summary>
        public double SigmaValue { get; set; }

        /// <summary>
        /// XY selects the full 2D kernel; any other value runs only the single-axis passes whose X
        /// or Y bits are set.
        /// </summary>
        public ProcessingDimensions Dimension { get; set; }

        public int KernelSizeX
        {
            get
            {
                // Rounded up to odd as in the other filters: 6 becomes 7.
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
                int num = Math.Abs(this.kernelSizeY);
                return (num - (num % 2 - 1));
            }
            set
            {
                this.kernelSizeY = value;
            }
        }

        public virtual unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            // Checked before either path, so an oversized kernel throws even on the native route.
            if ((inputData.TotalWidth < this.KernelSizeX) || (inputData.TotalHeight < this.KernelSizeY))
            {
                throw new ArgumentException("Kernel size too large");
            }
            SiteHelper.Message = "Sigma 2d ...";
            if (this.UseCPP)
            {
                // The native instance gets the sigma, Dimension and odd kernel sizes, and its site
                // is cleared after the run.
                Sigma2d cppPrimitive = null;
                cppPrimitive = this.GetCPPPrimitive();
                cppPrimitive.ExecuteOnData(inputData, outputData);
                cppPrimitive.ExecuteSite = null;
            }
            else
            {
                // Value range of Output's original pixel type, for example 256 for 8-bit. Because
                // it reads base.Output, the Output image must be set even when data is passed
                // directly.
                int length = ((int)PixelHelper.GetMaxValue(base.Output.PixelTypeOrg)) + 1;
                // Non-8-bit input always uses the linear kernel. For 8-bit, the linear kernel is
                // chosen only when the window has fewer than 169 pixels (square root below 13) and
                // SigmaValue exceeds length/4 in integer division, which is 64 for 8-bit. For
                // example, 5x5 with sigma 80 goes linear, while sigma 40 or a 13x13 window uses
                // the histogram kernel.
                bool useLinearKernel = (inputData.PixelType != PixelType.Gray8) ? true : ((Math.Sqrt(this.KernelSizeX * this.KernelSizeY) < 13.0) && (this.SigmaValue > (length / 4)));
                // With a Dimension other than XY, the 2D kernels and useLinearKernel are not used. The X pass
                // runs before the Y pass, and a value with neither bit set writes nothing.
                if (this.Dimension != ProcessingDimensions.XY)
                {
                    switch (inputData.PixelType)
                    {
                        case PixelType.Gray8:
                            if ((this.Dimension & ProcessingDimensions.X) != 0)
                            {
                                this.RunKernelX(inputData, outputData, new KernelByteSeparable(Sigma2d.SigmaFuncLinearSep), this.SigmaValue, length);
                            }
                            if ((this.Dimension & ProcessingDimensions.Y) != 0)
                            {
                                // The Y pass uses half the sigma, so 20 becomes 10.
                                this.RunKernelY(inputData, outputData, new KernelByteSeparable(Sigma2d.SigmaFuncLinearSep), this.SigmaValue / 2.0, length);
                            }
                            return;

                        case PixelType.Gray16:
                            if ((this.Dimension & ProcessingDimensions.X) != 0)
                            {
                                this.RunKernelX(inputData, outputData, new KernelWordSeparable(Sigma2d.SigmaFuncLinearSep), this.SigmaValue, length);
                            }
                            if ((this.Dimension & ProcessingDimensions.Y) != 0)
                            {
                                this.RunKernelY(inputData, outputData, new KernelWordSeparable(Sigma2d.SigmaFuncLinearSep), this.SigmaValue / 2.0, length);
                            }
                            return;

                        case PixelType.Gray32Float:
                            if ((this.Dimension & ProcessingDimensions.X) != 0)
                            {
                                this.RunKernelX(inputData, outputData, new KernelFloatSeparable(Sigma2d.SigmaFuncLinearSep), this.SigmaValue, length);
                            }
                            if ((this.Dimension & ProcessingDimensions.Y) != 0)
                            {
                                this.RunKernelY(inputData, outputData, new KernelFloatSeparable(Sigma2d.SigmaFuncLinearSep), this.SigmaValue / 2.0, length);
                            }
                            return;
                    }
                    // Reached only for pixel types other than 8-bit, 16-bit and 32-bit.
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(base.GetType().Name, inputData.PixelType, 0, null);
                }
                switch (inputData.PixelType)
                {
                    case PixelType.Gray8:
                        if (useLinearKernel)
                        {
                            this.RunKernel(inputData, outputData, new KernelByte(Sigma2d.SigmaFuncLinear), this.SigmaValue, length);
                        }
                        else
                        {
                            // Histogram path: a fresh zeroed ushort buffer of length entries is
                            // allocated per call and passed along with the length itself.
                            this.RunKernel(inputData, outputData, new KernelByte(Sigma2d.SigmaFunc), this.SigmaValue, new ushort[length], length);
                        }
                        break;

                    case PixelType.Gray16:
                        if (useLinearKernel)
                        {
                            this.RunKernel(inputData, outputData, new KernelWord(Sigma2d.SigmaFuncLinear), this.SigmaValue, length);
                        }
                        else
                        {
                            this.RunKernel(inputData, outputData, new KernelWord(Sigma2d.SigmaFunc), this.SigmaValue, new ushort[length], length);
                        }
                        break;

                    case PixelType.Gray32Float:
                        // Float data always takes the linear kernel, so no histogram is built.
                        this.RunKernel(inputData, outputData, new KernelFloat(Sigma2d.SigmaFuncLinear), this.SigmaValue, length);
                        break;

                        default:
                            throw ProcessingExceptionHelper.UnsupportedInputPixelType(base.GetType().Name, inputData.PixelType, 0, null);
                }
            }
        }

        public override void Execute()
        {
            using (new ImageDataLock(new Image2d[] { base.Input, base.Output }))
            {
                this.ExecuteOnData(base.Input.Data, base.Output.Data);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            if (this.UseCPP)
            {
                // Loads a new native instance on every query.
                return this.GetCPPPrimitive().SupportsInputPixelType(pixelType);
            }
            return (((pixelType == PixelType.Gray32Float) || (pixelType == PixelType.Gray8)) || (pixelType == PixelType.Gray16));
        }

        public override Image2dBorder GetBorder2d()
        {
            // Half the odd kernel per side, so 3x9 gives 1 column and 4 rows.
            int borderLeft = this.KernelSizeX / 2;
            int borderTop = this.KernelSizeY / 2;
            return new Image2dBorder(borderLeft, borderTop, borderLeft, borderTop, BorderMode.Repeat);
        }
        /// <summary>
        /// Sigma filter: the mean of the window pixels that lie within SigmaValue of the centre
        /// pixel (the centre always counts), over the whole KernelSizeX x KernelSizeY window.
        /// </summary>
        private static unsafe void SigmaFuncLinear(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            double sigma = Convert.ToDouble(list[0]);
            int cx = kernelSizeX / 2;
            byte* centreLine = ppInp[kernelSizeY / 2];
            for (int i = 0; i < sizeX; i++)
            {
                double centre = centreLine[i + cx];
                double sum = 0;
                int count = 0;
                for (int j = 0; j < kernelSizeY; j++)
                {
                    byte* line = ppInp[j] + i;
                    for (int k = 0; k < kernelSizeX; k++)
                    {
                        double value = line[k];
                        if (Math.Abs(value - centre) <= sigma)
                        {
                            sum += value;
                            count++;
                        }
                    }
                }
                pOut[i] = (byte)(sum / count + 0.5);
            }
        }

        private static unsafe void SigmaFuncLinearSep(byte* pInp, byte* pOut, int size, int kernelSize, params object[] list)
        {
            double sigma = Convert.ToDouble(list[0]);
            int c = kernelSize / 2;
            for (int i = 0; i < size; i++)
            {
                double centre = pInp[i + c];
                double sum = 0;
                int count = 0;
                for (int k = 0; k < kernelSize; k++)
                {
                    double value = pInp[i + k];
                    if (Math.Abs(value - centre) <= sigma)
                    {
                        sum += value;
                        count++;
                    }
                }
                pOut[i] = (byte)(sum / count + 0.5);
            }
        }

        private static unsafe void SigmaFuncLinear(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            double sigma = Convert.ToDouble(list[0]);
            int cx = kernelSizeX / 2;
            ushort* centreLine = ppInp[kernelSizeY / 2];
            for (int i = 0; i < sizeX; i++)
            {
                double centre = centreLine[i + cx];
                double sum = 0;
                int count = 0;
                for (int j = 0; j < kernelSizeY; j++)
                {
                    ushort* line = ppInp[j] + i;
                    for (int k = 0; k < kernelSizeX; k++)
                    {
                        double value = line[k];
                        if (Math.Abs(value - centre) <= sigma)
                        {
                            sum += value;
                            count++;
                        }
                    }
                }
                pOut[i] = (ushort)(sum / count + 0.5);
            }
        }

        private static unsafe void SigmaFuncLinearSep(ushort* pInp, ushort* pOut, int size, int kernelSize, params object[] list)
        {
            double sigma = Convert.ToDouble(list[0]);
            int c = kernelSize / 2;
            for (int i = 0; i < size; i++)
            {
                double centre = pInp[i + c];
                double sum = 0;
                int count = 0;
                for (int k = 0; k < kernelSize; k++)
                {
                    double value = pInp[i + k];
                    if (Math.Abs(value - centre) <= sigma)
                    {
                        sum += value;
                        count++;
                    }
                }
                pOut[i] = (ushort)(sum / count + 0.5);
            }
        }

        private static unsafe void SigmaFuncLinear(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            double sigma = Convert.ToDouble(list[0]);
            int cx = kernelSizeX / 2;
            float* centreLine = ppInp[kernelSizeY / 2];
            for (int i = 0; i < sizeX; i++)
            {
                double centre = centreLine[i + cx];
                double sum = 0;
                int count = 0;
                for (int j = 0; j < kernelSizeY; j++)
                {
                    float* line = ppInp[j] + i;
                    for (int k = 0; k < kernelSizeX; k++)
                    {
                        double value = line[k];
                        if (Math.Abs(value - centre) <= sigma)
                        {
                            sum += value;
                            count++;
                        }
                    }
                }
                pOut[i] = (float)(sum / count);
            }
        }

        private static unsafe void SigmaFuncLinearSep(float* pInp, float* pOut, int size, int kernelSize, params object[] list)
        {
            double sigma = Convert.ToDouble(list[0]);
            int c = kernelSize / 2;
            for (int i = 0; i < size; i++)
            {
                double centre = pInp[i + c];
                double sum = 0;
                int count = 0;
                for (int k = 0; k < kernelSize; k++)
                {
                    double value = pInp[i + k];
                    if (Math.Abs(value - centre) <= sigma)
                    {
                        sum += value;
                        count++;
                    }
                }
                pOut[i] = (float)(sum / count);
            }
        }

        /// <summary>
        /// The same result from a histogram of the window that slides along the line: the values
        /// from centre - sigma to centre + sigma are summed from their counts.
        /// </summary>
        private static unsafe void SigmaFunc(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            double sigma = Convert.ToDouble(list[0]);
            ushort[] histogram = (ushort[])list[1];
            int length = (int)list[2];
            Array.Clear(histogram, 0, histogram.Length);
            for (int j = 0; j < kernelSizeY; j++)
            {
                for (int k = 0; k < kernelSizeX; k++)
                {
                    histogram[ppInp[j][k]]++;
                }
            }
            byte* centreLine = ppInp[kernelSizeY / 2];
            for (int i = 0; i < sizeX; i++)
            {
                if (i > 0)
                {
                    for (int j = 0; j < kernelSizeY; j++)
                    {
                        histogram[ppInp[j][i - 1]]--;
                        histogram[ppInp[j][i + kernelSizeX - 1]]++;
                    }
                }
                int centre = centreLine[i + kernelSizeX / 2];
                int low = Math.Max(0, (int)Math.Ceiling(centre - sigma));
                int high = Math.Min(length - 1, (int)Math.Floor(centre + sigma));
                long sum = 0;
                int count = 0;
                for (int value = low; value <= high; value++)
                {
                    sum += (long)value * histogram[value];
                    count += histogram[value];
                }
                pOut[i] = (byte)((double)sum / count + 0.5);
            }
        }

        /// <summary>
        /// The same result from a histogram of the window that slides along the line: the values
        /// from centre - sigma to centre + sigma are summed from their counts.
        /// </summary>
        private static unsafe void SigmaFunc(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            double sigma = Convert.ToDouble(list[0]);
            ushort[] histogram = (ushort[])list[1];
            int length = (int)list[2];
            Array.Clear(histogram, 0, histogram.Length);
            for (int j = 0; j < kernelSizeY; j++)
            {
                for (int k = 0; k < kernelSizeX; k++)
                {
                    histogram[ppInp[j][k]]++;
                }
            }
            ushort* centreLine = ppInp[kernelSizeY / 2];
            for (int i = 0; i < sizeX; i++)
            {
                if (i > 0)
                {
                    for (int j = 0; j < kernelSizeY; j++)
                    {
                        histogram[ppInp[j][i - 1]]--;
                        histogram[ppInp[j][i + kernelSizeX - 1]]++;
                    }
                }
                int centre = centreLine[i + kernelSizeX / 2];
                int low = Math.Max(0, (int)Math.Ceiling(centre - sigma));
                int high = Math.Min(length - 1, (int)Math.Floor(centre + sigma));
                long sum = 0;
                int count = 0;
                for (int value = low; value <= high; value++)
                {
                    sum += (long)value * histogram[value];
                    count += histogram[value];
                }
                pOut[i] = (ushort)((double)sum / count + 0.5);
            }
        }


        private Sigma2d GetCPPPrimitive()
        {
            Sigma2d sigma2d = (Sigma2d)new InvokeAssembly("CppSigma2d", false).GetInstance();
            sigma2d.SigmaValue = this.SigmaValue;
            sigma2d.Dimension = this.Dimension;
            sigma2d.KernelSizeX = this.KernelSizeX;
            sigma2d.KernelSizeY = this.KernelSizeY;
            sigma2d.ExecuteSite = base.ExecuteSite;
            return sigma2d;
        }
    }
}
