/*
 * Configures a local-variance filter over a box of KernelSizeX by KernelSizeY by KernelSizeZ
 * voxels for gray and BGR volumes, padded on each side by half the box with replicated voxels. The
 * size getters turn every stored size into a positive odd number so the box has a centre voxel.
 * GetBorder3d reads those normalized sizes.
 */
using System;

using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class LocalVariance3d : FilterBase3d
    {
        #region Constructors
        public LocalVariance3d()
            : base()
        { }

        public LocalVariance3d(NormalizeMode normalization)
            : base()
        {
            Normalization = normalization;
        }

        public LocalVariance3d(Image3d input, Image3d output)
            : base(input, output)
        { }
        #endregion

        #region Properties
        private int kernelSizeX;
        public int KernelSizeX
        {
            get
            {
                // The sign is dropped and even sizes round up: 4 gives 5, -3 gives 3, and the
                // unset 0 gives 1. int.MinValue makes Math.Abs throw OverflowException.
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

        //SupportsInputPixelType method
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray8 || pixelType == PixelType.Bgr24 || pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48);
        }

        //GetBorder method
        public override Image3dBorder GetBorder3d()
        {
            // Half of each odd size, rounded down: size 5 pads 2 on both sides, and size 1 pads
            // nothing.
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
