/*
 * Sharpens a volume by weighting each voxel against its six face neighbours, with the centre
 * weight and the neighbour weight both set by Strength. Execute locks input and output and, for a
 * negative normalization mode, prepares the scaling terms first. It then calls ExecuteOnData,
 * which picks the kernel function by pixel type and hands it to RunKernel with Strength as the
 * extra argument. The kernel functions share NormMin, NormMax, NormFactor and NormOffset with
 * Execute. An Auto run records the extremes there without writing output, and a later run in a
 * negative mode scales by them.
 */
using System;

using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// 6-neighborhood contour enhancement
    /// </summary>
    public partial class EnhanceContour3d : FilterBase3d
    {
        #region Constructors
        public EnhanceContour3d()
            : base()
        { }

        public EnhanceContour3d(NormalizeMode normalization)
            : base()
        {
            Normalization = normalization;
        }

        public EnhanceContour3d(Image3d input, Image3d output)
            : base(input, output)
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Unset, it is 0, which makes the BGR kernels return the centre sample unchanged: centre
        /// weight 1, neighbour weight 0.
        /// </summary>
        public int Strength { get; set; }
        #endregion Properties

        public override void Execute()
        {
            SiteHelper.Message = "Enhance Contour 3d ...";

            using (ImageDataLock readAndWrite = new ImageDataLock(Input, Output))
            {
                // Negative mode values select scaling by NormOffset and NormFactor. These must be
                // computed before any kernel function runs, because each function copies them into
                // locals on entry.
                if ((int)Normalization < 0)
                {
                    SiteHelper.Message = "Normalization ...";

                    // Full span of the output's original pixel type, which the recorded range is
                    // stretched to fill, e.g. 255 if the type spans 0..255.
                    float imageTypeWidth = (float)(PixelHelper.GetMaxValue(Output.PixelTypeOrg) - PixelHelper.GetMinValue(Output.PixelTypeOrg));

                    // A negative recorded minimum is raised to 0, so the offset becomes 0 and
                    // negative responses reach the clip functions still negative.
                    if (NormMin < 0)
                        NormMin = 0;

                    // Maps NormMin..NormMax onto 0..imageTypeWidth as (v + NormOffset) *
                    // NormFactor; NormMin 0, NormMax 510 and width 255 give factor 0.5, so v = 300
                    // becomes 150.
                    float range = NormMax - NormMin;
                    NormOffset = -NormMin;

                    // An empty range would divide by zero; range 2 centred on NormMin sends v =
                    // NormMin to half the width instead, 127.5 for width 255.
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

        //Image3dData and PixelType methods
        public virtual unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            // Gray types use ECFunc and BGR types use ECFuncBGR, in byte, ushort or float form.
            // Strength is passed as the extra argument, and ECFuncBGR reads its strength from
            // list[0] as an int.
            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    RunKernel(inputData, outputData, new KernelByte(ECFunc), Strength);
                    break;
                case PixelType.Bgr24:
                    RunKernel(inputData, outputData, new KernelByte(ECFuncBGR), Strength);
                    break;

                case PixelType.Gray16:
                    RunKernel(inputData, outputData, new KernelWord(ECFunc), Strength);
                    break;
                case PixelType.Bgr48:
                    RunKernel(inputData, outputData, new KernelWord(ECFuncBGR), Strength);
                    break;

                case PixelType.Gray32Float:
                    RunKernel(inputData, outputData, new KernelFloat(ECFunc), Strength);
                    break;
                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputData.PixelType);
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
            // Every axis reads one voxel to either side, so the outermost voxels need a one-voxel
            // border made of replicated edge voxels.
            return new Image3dBorder(1, BorderMode.Repeat);
        }

        #region Filterfunctions
        private unsafe void ECFuncBGR(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            // Mode and scaling terms are copied once per call. In Auto mode the local extremes
            // start from the stored NormMin and NormMax, so they keep growing across rows and
            // calls rather than restarting.
            NormalizeMode normalization = Normalization;
            float normMin = NormMin;
            float normMax = NormMax;
            float normFactor = NormFactor;
            float normOffset = NormOffset;

            // vXMid equals 6 * strength + 1, so v = centre + strength * (6 * centre - sum of the
            // six neighbours); with strength 1, centre 100 and all neighbours 90, v = 700 - 540 =
            // 160.
            int strength = (int)list[0];
            int mid = -strength;
            int vXMid = (strength - 1) * 6 + 7;
            // [1,1] is the centre row; in it, i + 3 is the current sample, and i and i + 6 are the
            // same channel one pixel to each side, three interleaved samples apart. The four other
            // neighbour rows are each read at index i + 3, above, below, in front of and behind
            // the current sample.
            byte* pInp00 = p3Inp[0, 1];
            byte* pInp10 = p3Inp[1, 0];
            byte* pInp11 = p3Inp[1, 1];
            byte* pInp12 = p3Inp[1, 2];
            byte* pInp21 = p3Inp[2, 1];

            // Walks sizeX pixels of three interleaved channels; every offset is a multiple of 3,
            // so each channel is filtered only against itself.
            for (int i = 0; i < sizeX * 3; i++)
            {
                int v = mid * (
                    pInp00[i + 3] +
                    pInp10[i + 3] + pInp12[i + 3] + pInp21[i + 3] + 
                    pInp11[i] + pInp11[i + 6]) +
                    vXMid * pInp11[i + 3];

                // Auto only records extremes and leaves pOut unwritten; a mode matching none of
                // the branches below also leaves pOut untouched.
                if (normalization == NormalizeMode.Auto)
                {
                    if (v < normMin)
                        normMin = v;
                    if (v > normMax)
                        normMax = v;
                }
                else if ((int)normalization < 0)
                {
                    pOut[i] = IpMath.ClipByte((v + normOffset) * normFactor);
                }
                else if (normalization == NormalizeMode.Wrap)
                {
                    // The cast keeps the low 8 bits, so v = -60 is stored as 196 and v = 300 as
                    // 44.
                    pOut[i] = (byte)v;
                }
                else if (normalization == NormalizeMode.Clip)
                {
                    pOut[i] = IpMath.ClipByte(v);
                }
                else if (normalization == NormalizeMode.ShiftClip)
                {
                    // Moves zero to 127, so v = -60 gives 67 and a flat region gives 127.
                    pOut[i] = IpMath.ClipByte(v + 127);
                }
                else if (normalization == NormalizeMode.Absolute)
                {
                    // Magnitude only: v = -60 and v = 60 both give 60.
                    pOut[i] = IpMath.ClipByte(System.Math.Abs(v));
                }
            }
            // Written back after the loop, so the next call continues from these extremes.
            if (normalization == NormalizeMode.Auto)
            {
                NormMin = normMin;
                NormMax = normMax;
            }
        }

        /// <summary>
        /// Same computation as the byte version on 16-bit samples; the zero shift is 32767, and the
        /// uncast None result keeps the low 16 bits, so v = -60 becomes 65476.
        /// </summary>
        private unsafe void ECFuncBGR(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            NormalizeMode normalization = Normalization;
            float normMin = NormMin;
            float normMax = NormMax;
            float normFactor = NormFactor;
            float normOffset = NormOffset;

            int strength = (int)list[0];
            int mid = -strength;
            int vXMid = (strength - 1) * 6 + 7;
            ushort* pInp00 = p3Inp[0, 1];
            ushort* pInp10 = p3Inp[1, 0];
            ushort* pInp11 = p3Inp[1, 1];
            ushort* pInp12 = p3Inp[1, 2];
            ushort* pInp21 = p3Inp[2, 1];

            for (int i = 0; i < sizeX * 3; i++)
            {
                int v = mid * (
                    pInp00[i + 3] +
                    pInp10[i + 3] + pInp12[i + 3] + pInp21[i + 3] +
                    pInp11[i] + pInp11[i + 6]) +
                    vXMid * pInp11[i + 3];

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
                    pOut[i] = IpMath.ClipWord(System.Math.Abs(v));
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
