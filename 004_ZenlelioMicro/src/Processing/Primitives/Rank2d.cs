/*
 * Applies a rank (order-statistic) filter over a KernelSizeX by KernelSizeY window to 8-bit or
 * 16-bit image data, passing RankValue to the kernel as the rank. Execute locks Input and Output
 * and calls ExecuteOnData. ExecuteOnData checks that the kernel fits the image, then either runs a
 * natively loaded Rank2d or runs the managed RankFunc through RunKernel with a histogram buffer
 * sized to the output's value range. The native path is the default unless the bool constructor
 * turns it off.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using Zenlelio.Micro.Processing;
    using CyriTix;
    using CyriTix.Primitives;
    using System;
    using System.Runtime.CompilerServices;

    public partial class Rank2d : FilterBase2d
    {
        /// <summary>
        /// Raw rank as set; the RankValue getter clamps it.
        /// </summary>
        private int rankValue;
        private int kernelSizeX;
        private int kernelSizeY;

        public Rank2d()
        {
            this.UseCPP = true;
        }

        public Rank2d(bool useCPP)
        {
            this.UseCPP = useCPP;
        }

        public Rank2d(Image2d input, Image2d output) : base(input, output)
        {
            this.UseCPP = true;
        }

        public bool UseCPP { get; set; }

        public int RankValue
        {
            get
            {
                // Clamps the rank to the valid indices of the window's KernelSizeX*KernelSizeY
                // pixels: for 3x3, 12 gives 8 and -1 gives 0.
                return Math.Max(0, Math.Min((this.KernelSizeX * this.KernelSizeY) - 1, this.rankValue));
            }
            set
            {
                this.rankValue = value;
            }
        }

        public int KernelSizeX
        {
            get
            {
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
            // Checked before either path, so an oversized kernel throws even when the native
            // instance would run.
            if ((inputData.TotalWidth < this.KernelSizeX) || (inputData.TotalHeight < this.KernelSizeY))
            {
                throw new ArgumentException("Kernel size too large");
            }
            SiteHelper.Message = "Rank 2d ...";
            if (this.UseCPP)
            {
                // The native instance gets the clamped rank and the odd kernel sizes, and its site
                // is cleared after the run.
                Rank2d cppPrimitive = this.GetCPPPrimitive();
                cppPrimitive.ExecuteOnData(inputData, outputData);
                cppPrimitive.ExecuteSite = null;
            }
            else
            {
                // The histogram length is the maximum value of Output's original pixel type plus
                // one, for example 256 for 8-bit. Because it reads base.Output, the filter's
                // Output image must be set even when data is passed directly. A new zeroed buffer
                // is allocated on every call.
                int length = ((int)PixelHelper.GetMaxValue(base.Output.PixelTypeOrg)) + 1;
                switch (inputData.PixelType)
                {
                    case PixelType.Gray8:
                        this.RunKernel(inputData, outputData, new KernelByte(Rank2d.RankFunc), this.RankValue, new ushort[length]);
                        return;

                    case PixelType.Gray16:
                        this.RunKernel(inputData, outputData, new KernelWord(Rank2d.RankFunc), this.RankValue, new ushort[length]);
                        return;
                }
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(base.GetType().Name, inputData.PixelType, 0, null);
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
            return ((pixelType == PixelType.Gray8) || (pixelType == PixelType.Gray16));
        }

        public override Image2dBorder GetBorder2d()
        {
            // The edge-repeating border is half the odd kernel per side, so 7x7 gives 3.
            int borderLeft = this.KernelSizeX / 2;
            int borderTop = this.KernelSizeY / 2;
            return new Image2dBorder(borderLeft, borderTop, borderLeft, borderTop, BorderMode.Repeat);
        }

        /// <summary>
        /// Writes the value of the given rank (0 = minimum, window size - 1 = maximum) of each
        /// KernelSizeX x KernelSizeY window, from a histogram that slides along the line.
        /// </summary>
        private static unsafe void RankFunc(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            int rank = (int)list[0];
            ushort[] histogram = (ushort[])list[1];
            Array.Clear(histogram, 0, histogram.Length);
            for (int j = 0; j < kernelSizeY; j++)
            {
                for (int k = 0; k < kernelSizeX; k++)
                {
                    histogram[ppInp[j][k]]++;
                }
            }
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
                int count = histogram[0];
                int value = 0;
                while (count <= rank)
                {
                    value++;
                    count += histogram[value];
                }
                pOut[i] = (byte)value;
            }
        }

        /// <summary>
        /// Writes the value of the given rank (0 = minimum, window size - 1 = maximum) of each
        /// KernelSizeX x KernelSizeY window, from a histogram that slides along the line.
        /// </summary>
        private static unsafe void RankFunc(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            int rank = (int)list[0];
            ushort[] histogram = (ushort[])list[1];
            Array.Clear(histogram, 0, histogram.Length);
            for (int j = 0; j < kernelSizeY; j++)
            {
                for (int k = 0; k < kernelSizeX; k++)
                {
                    histogram[ppInp[j][k]]++;
                }
            }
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
                int count = histogram[0];
                int value = 0;
                while (count <= rank)
                {
                    value++;
                    count += histogram[value];
                }
                pOut[i] = (ushort)value;
            }
        }

        private Rank2d GetCPPPrimitive()
        {
            Rank2d rank2d = (Rank2d)new InvokeAssembly("CppRank2d", false).GetInstance();
            rank2d.RankValue = this.RankValue;
            rank2d.KernelSizeX = this.KernelSizeX;
            rank2d.KernelSizeY = this.KernelSizeY;
            rank2d.ExecuteSite = base.ExecuteSite;
            return rank2d;
        }
    }
}
