/*
 * Applies a six-neighbour Laplace operator to gray and BGR volumes, and for GrayFloat optionally a
 * Laplace of the Laplace. Execute locks input and output and derives NormOffset and NormFactor
 * from NormMin and NormMax when a negative normalization mode is chosen. It then calls
 * ExecuteOnData, which picks the kernel function by pixel type and LaplaceOfLaplace and runs it
 * through RunKernel. GetBorder3d widens the replicated border to two voxels for the doubled
 * operator. Auto runs of the BGR functions write their extremes back to NormMin and NormMax for
 * a later scaled run.
 */
using System;

using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// 6-neighborhood Laplace operator
    /// </summary>
    public partial class Laplace3d : FilterBase3d
    {
        #region Constructors
        public Laplace3d()
            : base()
        { }

        public Laplace3d(NormalizeMode normalization)
            : base()
        {
            Normalization = normalization;
        }

        public Laplace3d(Image3d input, Image3d output)
            : base(input, output)
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Supported only for GrayFloat input; it also raises the border from 1 to 2.
        /// </summary>
        public bool LaplaceOfLaplace { get; set; }
        #endregion Properties

        //Image3dData and PixelType methods
        public unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            // Checked before the switch so that gray integer and BGR inputs throw instead of
            // running the single operator.
            if (LaplaceOfLaplace && inputData.PixelType != PixelType.Gray32Float)
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputData.PixelType);
            }

            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    RunKernel(inputData, outputData, new KernelByte(LapFunc));
                    break;
                case PixelType.Bgr24:
                    RunKernel(inputData, outputData, new KernelByte(LapFuncBGR));
                    break;
                case PixelType.Gray16:
                    RunKernel(inputData, outputData, new KernelWord(LapFunc));
                    break;
                case PixelType.Bgr48:
                    RunKernel(inputData, outputData, new KernelWord(LapFuncBGR));
                    break;
                case PixelType.Gray32Float:
                    if (LaplaceOfLaplace)
                    {
                        RunKernel(inputData, outputData, new KernelFloat(LapOfLapFunc));
                    }
                    else
                    {
                        RunKernel(inputData, outputData, new KernelFloat(LapFunc));
                    }
                    break;
                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputData.PixelType);
            }
        }

        //Execute method
        public override void Execute()
        {
            SiteHelper.Message = "Laplace 3d ...";

            using (ImageDataLock readAndWrite = new ImageDataLock(Input, Output))
            {
                // Negative modes need NormOffset and NormFactor set before the kernel functions
                // copy them on entry.
                if ((int)Normalization < 0)
                {
                    SiteHelper.Message = "Normalization ...";

                    float imageTypeWidth = (float)(PixelHelper.GetMaxValue(Output.PixelTypeOrg) - PixelHelper.GetMinValue(Output.PixelTypeOrg));

                    // A negative minimum is raised to 0: NormMin -60, NormMax 40 become 0..40,
                    // giving offset 0 and factor 6.375 for width 255.
                    if (NormMin < 0)
                        NormMin = 0;

                    float range = NormMax - NormMin;
                    NormOffset = -NormMin;

                    // NormMin equal to NormMax would divide by zero; offset 1 - NormMin and factor
                    // width / 2 put v = NormMin at 127.5 for width 255.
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

        //SupportsInputPixelType method
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray8 || pixelType == PixelType.Bgr24 || pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48);
        }

        //GetBorder method
        public override Image3dBorder GetBorder3d()
        {
            // A Laplace of a Laplace reaches two voxels from the centre along each axis, so it
            // needs two voxels of padding; the single operator needs one.
            int border = LaplaceOfLaplace ? 2 : 1;

            return new Image3dBorder(border, BorderMode.Repeat);
        }

        #region Filterfunctions
        private unsafe void LapFuncBGR(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            // Copied once per call; in Auto mode the extremes start from the stored values, so
            // they accumulate across rows and calls.
            NormalizeMode normalization = Normalization;
            float normMin = NormMin;
            float normMax = NormMax;
            float normFactor = NormFactor;
            float normOffset = NormOffset;

            // [1,1] is the centre row, where i + 3 is the current sample and i and i + 6 are the
            // same channel one pixel either side. The other four neighbour rows are read at index
            // i + 3.
            byte* pInp00, pInp10, pInp11, pInp12, pInp21;
            pInp00 = p3Inp[0, 1];
            pInp10 = p3Inp[1, 0];
            pInp11 = p3Inp[1, 1];
            pInp12 = p3Inp[1, 2];
            pInp21 = p3Inp[2, 1];
            // sizeX pixels of three interleaved channels; offsets are multiples of 3, so channels
            // never mix.
            for (int i = 0; i < sizeX * 3; i++)
            {
                // Neighbours all 90 with centre 100 give 540 - 600 = -60; a flat region gives 0.
                int v = pInp00[i + 3] + pInp10[i + 3] + pInp11[i] + pInp11[i + 6] +
                    pInp12[i + 3] + pInp21[i + 3] - 6 * pInp11[i + 3];

                // Auto records extremes only and writes nothing to pOut; an unmatched mode also
                // leaves pOut unwritten.
                if (normalization == NormalizeMode.Auto)
                {
                    if (v < normMin)
                        normMin = v;
                    if (v > normMax)
                        normMax = v;
                }
                else if ((int)normalization < 0)
                {
                    // Offset 0 and factor 6.375 turn v = 20 into 127.5 before clipping.
                    pOut[i] = IpMath.ClipByte((v + normOffset) * normFactor);
                }
                else if (normalization == NormalizeMode.Wrap)
                {
                    // The low 8 bits are kept, so v = -60 is stored as 196.
                    pOut[i] = (byte)v;
                }
                else if (normalization == NormalizeMode.Clip)
                {
                    pOut[i] = IpMath.ClipByte(v);
                }
                else if (normalization == NormalizeMode.ShiftClip)
                {
                    // Zero moves to 127, so v = -60 gives 67 and a flat region gives 127.
                    pOut[i] = IpMath.ClipByte(v + 127);
                }
                else if (normalization == NormalizeMode.Absolute)
                {
                    // Sign is dropped: -60 and 60 both give 60.
                    pOut[i] = IpMath.ClipByte(Math.Abs(v));
                }
            }
            // Stored after the loop so the next call continues from these extremes.
            if (normalization == NormalizeMode.Auto)
            {
                NormMin = normMin;
                NormMax = normMax;
            }
        }

        /// <summary>
        /// Same formula on 16-bit samples; the zero shift is 32767, and an uncast None result keeps
        /// the low 16 bits, so v = -60 becomes 65476.
        /// </summary>
        private unsafe void LapFuncBGR(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            NormalizeMode normalization = Normalization;
            float normMin = NormMin;
            float normMax = NormMax;
            float normFactor = NormFactor;
            float normOffset = NormOffset;

            ushort* pInp00, pInp10, pInp11, pInp12, pInp21;
            pInp00 = p3Inp[0, 1];
            pInp10 = p3Inp[1, 0];
            pInp11 = p3Inp[1, 1];
            pInp12 = p3Inp[1, 2];
            pInp21 = p3Inp[2, 1];
            for (int i = 0; i < sizeX * 3; i++)
            {
                int v = pInp00[i + 3] + pInp10[i + 3] + pInp11[i] + pInp11[i + 6] +
                    pInp12[i + 3] + pInp21[i + 3] - 6 * pInp11[i + 3];

                if (normalization == NormalizeMode.Auto)
                {
                    if (v < normMin)
                        normMin = v;
                    if (v > normMax)
                        normMax = v;
                }
                else if ((int)normalization < 0)
                {
                    pOut[i] = IpMath.ClipWord((v + normOffset) * normFactor);
                }
                else if (normalization == NormalizeMode.Wrap)
                {
                    pOut[i] = (ushort)v;
                }
                else if (normalization == NormalizeMode.Clip)
                {
                    pOut[i] = IpMath.ClipWord(v);
                }
                else if (normalization == NormalizeMode.ShiftClip)
                {
                    pOut[i] = IpMath.ClipWord(v + 32767);
                }
                else if (normalization == NormalizeMode.Absolute)
                {
                    pOut[i] = IpMath.ClipWord(Math.Abs(v));
                }
            }
            if (normalization == NormalizeMode.Auto)
            {
                NormMin = normMin;
                NormMax = normMax;
            }
        }
        #endregion
    }
}
