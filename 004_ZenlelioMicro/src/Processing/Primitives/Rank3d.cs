/*
 * Runs RankFunc over Gray8 or Gray16 volumes with a KernelSizeX by KernelSizeY by KernelSizeZ
 * neighbourhood, passing RankValue and a UInt16 array as extra arguments. Execute locks input and
 * output and calls ExecuteOnData, which rejects volumes smaller than the kernel and allocates a
 * fresh array on each call. Kernel sizes read back as positive odd numbers, and RankValue is
 * clamped to the count of neighbourhood voxels. GetBorder3d pads half the kernel on each side with
 * replicated voxels.
 */
using System;
using System.Linq;

using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Rank3d : FilterBase3d
    {
        #region Constructors
        public Rank3d()
        { }

        public Rank3d(Image3d input, Image3d output)
            : base(input, output)
        { }
        #endregion

        #region Properties
        private int rankValue;
        public int RankValue
        {
            get
            {
                // Clamped to 0 through volume - 1: a 3x3x3 kernel holds 27 voxels, so 40 reads as
                // 26 and -5 as 0; an unset 1x1x1 kernel always gives 0.
                return Math.Max(0, Math.Min(KernelSizeX * KernelSizeY * KernelSizeZ - 1, rankValue));
            }
            set
            { rankValue = value; }
        }

        private int kernelSizeX;
        public int KernelSizeX
        {
            get
            {
                // Even sizes round up and signs are dropped, so 4 gives 5 and -3 gives 3; the
                // unset 0 gives 1.
                int abs = Math.Abs(kernelSizeX);
                return abs - (abs % 2 - 1);
            }
            set
            { kernelSizeX = value; }
        }

        private int kernelSizeY;
        public int KernelSizeY
        {
            get
            {
                int abs = Math.Abs(kernelSizeY);
                return abs - (abs % 2 - 1);
            }
            set
            { kernelSizeY = value; }
        }

        private int kernelSizeZ;
        public int KernelSizeZ
        {
            get
            {
                int abs = Math.Abs(kernelSizeZ);
                return abs - (abs % 2 - 1);
            }
            set
            { kernelSizeZ = value; }
        }

        #endregion Properties

        //Image3dData and PixelType methods
        public unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            // Compared against the total data sizes; a larger kernel throws ArgumentException
            // before any kernel runs.
            if (inputData.TotalWidth < KernelSizeX || inputData.TotalHeight < KernelSizeY || inputData.TotalDepth < KernelSizeZ)
            { throw new ArgumentException("Kernel size too large"); }

            SiteHelper.Message = "Rank 3d ...";

            // One entry for every value from 0 up to the output type's maximum, e.g. 256 entries
            // if that maximum is 255.
            int sizeOfRankArray = (int)PixelHelper.GetMaxValue(Output.PixelTypeOrg) + 1;

            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    // A new array is allocated on each call and passed after RankValue as the
                    // second extra argument.
                    RunKernel(inputData, outputData, new KernelByte(RankFunc), RankValue, new UInt16[sizeOfRankArray]);
                    break;
                case PixelType.Gray16:
                    RunKernel(inputData, outputData, new KernelWord(RankFunc), RankValue, new UInt16[sizeOfRankArray]);
                    break;
                // GrayFloat is listed but shares the default throw, and SupportsInputPixelType
                // likewise rejects it.
                case PixelType.Gray32Float:
                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inputData.PixelType);
            }
        }

        //Execute method
        public override void Execute()
        {
            using (ImageDataLock readAndWrite = new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        //SupportsInputPixelType method
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16);
        }

        //GetBorder method
        public override Image3dBorder GetBorder3d()
        {
            // Half of each odd kernel size rounded down on both sides: a 5 by 3 by 1 kernel pads
            // 2, 1 and 0.
            int toppadding = KernelSizeX / 2;
            int leftpadding = KernelSizeY / 2;
            int bottompadding = KernelSizeX / 2;
            int rightpadding = KernelSizeY / 2;
            int frontpadding = KernelSizeZ / 2;
            int backpadding = KernelSizeZ / 2;
            return new Image3dBorder(toppadding, leftpadding, frontpadding, bottompadding, rightpadding, backpadding, BorderMode.Repeat);
        }
    }
}
