/*
 * Runs per-voxel 3D kernels through the base class's RunKernel family, with Sigma3d using tunable
 * kernel sizes and a sigma value and Roberts3d using a fixed kernel. Each Execute locks the input
 * and output images for the whole run, then hands their data to ExecuteOnData. ExecuteOnData picks
 * a kernel delegate by pixel type and passes that kernel's parameters as an object array.
 * GetBorder3d reports how far a kernel reaches past a voxel, so for Sigma3d the border follows the
 * kernel sizes set before the run. Roberts3d sets its normalization factor and offset before its
 * kernel runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Chooses between separable per-axis kernels and one whole-volume kernel according to
    /// Dimension, so the sigma value and kernel sizes must be set before Execute.
    /// </summary>
    public class Sigma3d : FilterBase3d
    {
        public Sigma3d() { }
        public Sigma3d(Image3d input, Image3d output)
            : base(input, output)
        {}

        /// <summary>
        /// In per-axis mode a third of this value goes to each axis kernel. In whole-volume mode it
        /// is passed unchanged and also helps choose between the linear and the buffered kernel.
        /// </summary>
        public double SigmaValue { get; set; }
        public ProcessingDimensions Dimension { get; set; }
        /// <summary>
        /// Raw value as set; the getter derives the effective odd size from it.
        /// </summary>
        private int kernelSizeX;
        public int KernelSizeX
        {
            get
            {
                int x = Math.Abs(kernelSizeX);
                // Forces an odd positive size: an odd value is kept and an even one is raised by
                // one, so 5 stays 5, 4 becomes 5 and 0 becomes 1. A negative value is made
                // positive first, and Math.Abs throws OverflowException for int.MinValue.
                return x - ((x % 2) - 1);
            }
            set { kernelSizeX = value; }
        }
        private int kernelSizeY;
        public int KernelSizeY
        {
            get
            {
                int y = Math.Abs(kernelSizeY);
                // Same odd-size rule as KernelSizeX.
                return y - ((y % 2) - 1);
            }
            set { kernelSizeY = value; }
        }
        private int kernelSizeZ;
        public int KernelSizeZ
        {
            get
            {
                int z = Math.Abs(kernelSizeZ);
                // Same odd-size rule as KernelSizeX.
                return z - ((z % 2) - 1);
            }
            set { kernelSizeZ = value; }
        }

        public virtual unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            // Compares the rounded odd sizes with the whole volume, so a KernelSizeZ set to 4
            // needs a depth of at least 5.
            if (inputData.TotalWidth < KernelSizeX ||
                inputData.TotalHeight < KernelSizeY ||
                inputData.TotalDepth < KernelSizeZ)
            {
                throw new ArgumentException("Kernel size too large");
            }
            SiteHelper.Message = "Sigma 3d ...";

            // One more than the largest value of the output's original pixel type. It is given to
            // every kernel and is the length of the buffer passed to SigmaFunc.
            int maxDataValue = (int)PixelHelper.GetMaxValue(Output.PixelTypeOrg) + 1;

            // The linear kernel is used unless the input is float or the kernel is both wide and
            // strong. With 13 by 13 in X and Y the square root is 13, and if maxDataValue were 256
            // a SigmaValue above 64 (integer division) would select SigmaFunc. The Z size plays no
            // part. For float input simple is false, yet the float whole-volume case always uses
            // SigmaFuncLinear.
            bool simple = !((inputData.PixelType == PixelType.Gray32Float) ||
                (((Math.Sqrt(KernelSizeX * KernelSizeY) >= 13) && (SigmaValue > (maxDataValue / 4)))));

            // Dimension is tested as bit flags, and each selected axis runs in the fixed order X,
            // Y, Z, each reading inputData and writing outputData. If no axis bit is set, no
            // kernel runs, but an unsupported pixel type still throws.
            if (Dimension != ProcessingDimensions.XYZ)
            {
                switch (inputData.PixelType)
                {
                    case PixelType.Gray8:
                        if ((Dimension & ProcessingDimensions.X) != 0)
                        { RunKernelX(inputData, outputData, new KernelByteSeparable(SigmaFuncLinearSep), new object[] { SigmaValue / 3, maxDataValue }); }
                        if ((Dimension & ProcessingDimensions.Y) != 0)
                        { RunKernelY(inputData, outputData, new KernelByteSeparable(SigmaFuncLinearSep), new object[] { SigmaValue / 3, maxDataValue }); }
                        if ((Dimension & ProcessingDimensions.Z) != 0)
                        { RunKernelZ(inputData, outputData, new KernelByteSeparable(SigmaFuncLinearSep), new object[] { SigmaValue / 3, maxDataValue }); }
                        break;
                    case PixelType.Gray16:
                        if ((Dimension & ProcessingDimensions.X) != 0)
                        { RunKernelX(inputData, outputData, new KernelWordSeparable(SigmaFuncLinearSep), new object[] { SigmaValue / 3, maxDataValue }); }
                        if ((Dimension & ProcessingDimensions.Y) != 0)
                        { RunKernelY(inputData, outputData, new KernelWordSeparable(SigmaFuncLinearSep), new object[] { SigmaValue / 3, maxDataValue }); }
                        if ((Dimension & ProcessingDimensions.Z) != 0)
                        { RunKernelZ(inputData, outputData, new KernelWordSeparable(SigmaFuncLinearSep), new object[] { SigmaValue / 3, maxDataValue }); }
                        break;
                    case PixelType.Gray32Float:
                        if ((Dimension & ProcessingDimensions.X) != 0)
                        { RunKernelX(inputData, outputData, new KernelFloatSeparable(SigmaFuncLinearSep), new object[] { SigmaValue / 3, maxDataValue }); }
                        if ((Dimension & ProcessingDimensions.Y) != 0)
                        { RunKernelY(inputData, outputData, new KernelFloatSeparable(SigmaFuncLinearSep), new object[] { SigmaValue / 3, maxDataValue }); }
                        if ((Dimension & ProcessingDimensions.Z) != 0)
                        { RunKernelZ(inputData, outputData, new KernelFloatSeparable(SigmaFuncLinearSep), new object[] { SigmaValue / 3, maxDataValue }); }
                        break;
                    default:
                        throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputData.PixelType, 0);
                }
            }
            else
            {
                switch (inputData.PixelType)
                {
                    case PixelType.Gray8:
                        // The non-simple path allocates a new ushort array of maxDataValue entries
                        // once per call and hands it to the kernel with its other arguments.
                        if (simple)
                        { RunKernel(inputData, outputData, new KernelByte(SigmaFuncLinear), new object[] { SigmaValue, maxDataValue }); }
                        else
                        { RunKernel(inputData, outputData, new KernelByte(SigmaFunc), new object[] { SigmaValue, new ushort[maxDataValue], maxDataValue }); }
                        break;
                    case PixelType.Gray16:
                        if (simple)
                        { RunKernel(inputData, outputData, new KernelWord(SigmaFuncLinear), new object[] { SigmaValue, maxDataValue }); }
                        else
                        { RunKernel(inputData, outputData, new KernelWord(SigmaFunc), new object[] { SigmaValue, new ushort[maxDataValue], maxDataValue }); }
                        break;
                    case PixelType.Gray32Float:
                        RunKernel(inputData, outputData, new KernelFloat(SigmaFuncLinear), new object[] { SigmaValue, maxDataValue });
                        break;
                    default:
                        throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputData.PixelType, 0);
                }
            }
        }

        /// <summary>
        /// Sigma filter kernels: the mean of the window voxels that lie within sigma of the centre
        /// voxel (the centre always counts). The separable form works along one line.
        /// </summary>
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

        private static unsafe void SigmaFuncLinear(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            double sigma = Convert.ToDouble(list[0]);
            byte* centreLine = p3Inp[kernelSizeZ / 2, kernelSizeY / 2];
            for (int i = 0; i < sizeX; i++)
            {
                double centre = centreLine[i + kernelSizeX / 2];
                double sum = 0;
                int count = 0;
                for (int z = 0; z < kernelSizeZ; z++)
                {
                    for (int y = 0; y < kernelSizeY; y++)
                    {
                        byte* line = p3Inp[z, y] + i;
                        for (int x = 0; x < kernelSizeX; x++)
                        {
                            double value = line[x];
                            if (Math.Abs(value - centre) <= sigma)
                            {
                                sum += value;
                                count++;
                            }
                        }
                    }
                }
                pOut[i] = (byte)(sum / count + 0.5);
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

        private static unsafe void SigmaFuncLinear(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            double sigma = Convert.ToDouble(list[0]);
            ushort* centreLine = p3Inp[kernelSizeZ / 2, kernelSizeY / 2];
            for (int i = 0; i < sizeX; i++)
            {
                double centre = centreLine[i + kernelSizeX / 2];
                double sum = 0;
                int count = 0;
                for (int z = 0; z < kernelSizeZ; z++)
                {
                    for (int y = 0; y < kernelSizeY; y++)
                    {
                        ushort* line = p3Inp[z, y] + i;
                        for (int x = 0; x < kernelSizeX; x++)
                        {
                            double value = line[x];
                            if (Math.Abs(value - centre) <= sigma)
                            {
                                sum += value;
                                count++;
                            }
                        }
                    }
                }
                pOut[i] = (ushort)(sum / count + 0.5);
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

        private static unsafe void SigmaFuncLinear(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            double sigma = Convert.ToDouble(list[0]);
            float* centreLine = p3Inp[kernelSizeZ / 2, kernelSizeY / 2];
            for (int i = 0; i < sizeX; i++)
            {
                double centre = centreLine[i + kernelSizeX / 2];
                double sum = 0;
                int count = 0;
                for (int z = 0; z < kernelSizeZ; z++)
                {
                    for (int y = 0; y < kernelSizeY; y++)
                    {
                        float* line = p3Inp[z, y] + i;
                        for (int x = 0; x < kernelSizeX; x++)
                        {
                            double value = line[x];
                            if (Math.Abs(value - centre) <= sigma)
                            {
                                sum += value;
                                count++;
                            }
                        }
                    }
                }
                pOut[i] = (float)(sum / count);
            }
        }

        /// <summary>
        /// The form for wide, strong kernels (list: sigma, a histogram buffer, its length): the
        /// same sigma mean, counted over the window.
        /// </summary>
        private static unsafe void SigmaFunc(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            SigmaFuncLinear(p3Inp, pOut, sizeX, kernelSizeX, kernelSizeY, kernelSizeZ, list[0]);
        }

        /// <summary>
        /// The form for wide, strong kernels (list: sigma, a histogram buffer, its length): the
        /// same sigma mean, counted over the window.
        /// </summary>
        private static unsafe void SigmaFunc(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            SigmaFuncLinear(p3Inp, pOut, sizeX, kernelSizeX, kernelSizeY, kernelSizeZ, list[0]);
        }

        public override void Execute()
        {
            // The using block keeps both images locked until ExecuteOnData returns or throws.
            using (new ImageDataLock(new[] { Input, Output }))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Must match the pixel types handled by both switches in ExecuteOnData.
            return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16;
        }

        public override Image3dBorder GetBorder3d()
        {
            // Half the effective size, by integer division: a KernelSizeX set to 6 becomes 7,
            // which gives 3 voxels on each side.
            int x = KernelSizeX / 2;
            int y = KernelSizeY / 2;
            int z = KernelSizeZ / 2;
            return new Image3dBorder(x, y, z, x, y, z);
        }
    }

    /// <summary>
    /// Runs RobertsFunc over the volume with no kernel parameters. Optional normalization is set up
    /// through the base class's Norm fields before the run.
    /// </summary>
    public class Roberts3d : FilterBase3d
    {
        public Roberts3d() { }
        public unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    RunKernel(inputData, outputData, new KernelByte(RobertsFunc), new object[0]);
                    break;
                case PixelType.Gray16:
                    RunKernel(inputData, outputData, new KernelWord(RobertsFunc), new object[0]);
                    break;
                case PixelType.Gray32Float:
                    RunKernel(inputData, outputData, new KernelFloat(RobertsFunc), new object[0]);
                    break;
                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputData.PixelType, 0);
            }
        }

        public override void Execute()
        {
            SiteHelper.Message = "Roberts 3d ...";

            using (new ImageDataLock(new[] { Input, Output }))
            {
                // A negative Normalization stretches the measured range NormMin..NormMax over the
                // full range of the output's original type before the kernel runs.
                if (Normalization < 0)
                {
                    SiteHelper.Message = "Normalization ...";
                    float rangeTarget = (float)(PixelHelper.GetMaxValue(Output.PixelTypeOrg) - PixelHelper.GetMinValue(Output.PixelTypeOrg));
                    float rangeData = NormMax - NormMin;
                    // The offset moves NormMin to zero, and the factor scales the data range onto
                    // the target. For example, NormMin 10 and NormMax 110 with a target range of
                    // 255 give an offset of -10 and a factor of 2.55.
                    NormOffset = -NormMin;
                    // An empty range would divide by zero, so a fixed range of 2 centred on NormMin
                    // is used, which makes the factor half the target range.
                    if (rangeData == 0)
                    {
                        rangeData = 2; // some value
                        NormOffset = 1 - NormMin;
                    }
                    NormFactor = rangeTarget / rangeData;

                    ExecuteOnData(Input.Data, Output.Data);
                }
                else
                {
                    // Without normalization the Norm fields keep whatever values they already
                    // hold.
                    ExecuteOnData(Input.Data, Output.Data);
                }
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16;
        }

        /// <summary>
        /// 3D Roberts cross: the four differences across the space diagonals of the 2x2x2 cube
        /// that starts at the voxel, combined as sqrt(d1^2 + d2^2 + d3^2 + d4^2), then scaled by
        /// NormOffset and NormFactor (0 and 1 unless Execute set them) and clipped to the output.
        /// </summary>
        private static unsafe float RobertsMagnitude(float v000, float v100, float v010, float v001, float v110, float v101, float v011, float v111)
        {
            float d1 = v000 - v111;
            float d2 = v100 - v011;
            float d3 = v010 - v101;
            float d4 = v001 - v110;
            return (float)Math.Sqrt(d1 * d1 + d2 * d2 + d3 * d3 + d4 * d4);
        }

        /// <summary>
        /// Auto (a function's first pass) widens NormMin and NormMax to the magnitude: the range
        /// that its second pass scales by.
        /// </summary>
        private float Record(float magnitude)
        {
            if (Normalization == NormalizeMode.Auto)
            {
                NormMin = Math.Min(NormMin, magnitude);
                NormMax = Math.Max(NormMax, magnitude);
            }
            return magnitude;
        }

        private unsafe void RobertsFunc(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            byte* r11 = p3Inp[1, 1], r21 = p3Inp[1, 2], r12 = p3Inp[2, 1], r22 = p3Inp[2, 2];
            for (int i = 0; i < sizeX; i++)
            {
                int x = i + 1;
                float v = (Record(RobertsMagnitude(r11[x], r11[x + 1], r21[x], r12[x], r21[x + 1], r12[x + 1], r22[x], r22[x + 1])) + NormOffset) * NormFactor;
                pOut[i] = (byte)Math.Max(0f, Math.Min(255f, v + 0.5f));
            }
        }

        private unsafe void RobertsFunc(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            ushort* r11 = p3Inp[1, 1], r21 = p3Inp[1, 2], r12 = p3Inp[2, 1], r22 = p3Inp[2, 2];
            for (int i = 0; i < sizeX; i++)
            {
                int x = i + 1;
                float v = (Record(RobertsMagnitude(r11[x], r11[x + 1], r21[x], r12[x], r21[x + 1], r12[x + 1], r22[x], r22[x + 1])) + NormOffset) * NormFactor;
                pOut[i] = (ushort)Math.Max(0f, Math.Min(65535f, v + 0.5f));
            }
        }

        private unsafe void RobertsFunc(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            float* r11 = p3Inp[1, 1], r21 = p3Inp[1, 2], r12 = p3Inp[2, 1], r22 = p3Inp[2, 2];
            for (int i = 0; i < sizeX; i++)
            {
                int x = i + 1;
                float v = (Record(RobertsMagnitude(r11[x], r11[x + 1], r21[x], r12[x], r21[x + 1], r12[x + 1], r22[x], r22[x + 1])) + NormOffset) * NormFactor;
                pOut[i] = v;
            }
        }

        public override Image3dBorder GetBorder3d()
        {
            // The Roberts kernel reaches one voxel past the current voxel on every side.
            return new Image3dBorder(1);
        }
    }
}
