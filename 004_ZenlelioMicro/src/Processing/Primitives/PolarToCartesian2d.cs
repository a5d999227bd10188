/*
 * Resamples a polar image, with angle on Y and radius on X, back onto a square cartesian grid.
 * GetBounds sizes the square from the input radius, and GetScaling gives Y the same units as X.
 * Execute opens data access on both images and runs ExecuteOnData.
 */
using System;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class PolarToCartesian2d : ImageProcessingPrimitive2d1In1Out
    {
        public TileContext TileContext { get; set; }

        public Interpolation Interpolation { get; set; }

        public override void Execute()
        {
            this.Input.BeginAccess();
            try
            {
                this.Output.BeginAccess();
                try
                {
                    this.ExecuteOnData(this.Input.Data, this.Output.Data);
                }
                finally
                {
                    this.Output.EndAccess();
                }
            }
            finally
            {
                this.Input.EndAccess();
            }
        }

        public override Scaling GetScaling(ImageDocument referenceImage)
        {
            Scaling scaling = referenceImage.Metadata.Scaling.Clone();

            // Copying X onto Y gives the square output the same scale on both axes.
            scaling["Y"] = scaling["X"].Clone();

            return scaling;
        }

        public override SubsetBounds GetBounds(ImageDocument referenceImage)
        {
            double dx = referenceImage.Bounds.SizeX;
            double dy = referenceImage.Bounds.SizeY;

            // calculate size of square inscribed with circle with Input.SizeX as radius --> circle does not get stretched
            int size = (int)(2 * dx / Math.Sqrt(2) + 0.5);
            SubsetBounds outputBounds = referenceImage.Bounds.Clone();
            outputBounds.SizeX = size;
            outputBounds.SizeY = size;

            return outputBounds;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray8) || (pixelType == PixelType.Gray32Float);
        }

        public override Image2dBorder GetBorder2d()
        {
            // A three-pixel border on all sides leaves room for interpolation at the edges.
            return new Image2dBorder(3);
        }
    }
}
