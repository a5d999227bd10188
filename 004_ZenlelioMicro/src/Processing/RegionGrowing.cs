/*
 * Grows one region of the input image from a seed pixel with the RegionGrowing2d primitive: the
 * pixels connected to the seed (4- or 8-connectivity) whose intensity or colour stays within the
 * tolerances. Each plane is processed whole, as a region can reach any part of it. The output is a
 * binary image of the region or the input's pixels inside the region.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Region growing from a seed point.
    /// </summary>
    [Function("RegionGrowing", "Grows a region of similar pixels from a seed point.")]
    public class RegionGrowing : ImageProcessingFunction1In1Out
    {
        public RegionGrowing()
        {
            TileMode = Image2dTileMode.None;
            Criterion = GrowCriterion.Range;
            Connectivity = GrowConnectivity.Connectivity4;
            IntensityTolerance = 10;
            ColorTolerance = 10;
            CreateBinary = true;
        }

        /// <summary>Criterion of the homogeneity of the region.</summary>
        public GrowCriterion Criterion { get; set; }

        /// <summary>Neighbours a region grows to.</summary>
        public GrowConnectivity Connectivity { get; set; }

        /// <summary>Tolerance of the intensity.</summary>
        public double IntensityTolerance { get; set; }

        /// <summary>Tolerance of the colour.</summary>
        public double ColorTolerance { get; set; }

        /// <summary>The output is a binary image of the region.</summary>
        public bool CreateBinary { get; set; }

        /// <summary>Seed pixel x position.</summary>
        public int SeedX { get; set; }

        /// <summary>Seed pixel y position.</summary>
        public int SeedY { get; set; }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return new RegionGrowing2d().SupportsInputPixelType(pixelType);
        }

        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            output.InitializeFrom(input, Image2dInitializeModes.Zero);
            var primitive = new RegionGrowing2d();
            primitive.Criterion = Criterion;
            primitive.Connectivity = Connectivity;
            primitive.IntensityTolerance = IntensityTolerance;
            primitive.ColorTolerance = ColorTolerance;
            primitive.CreateBinary = CreateBinary;
            primitive.SeedX = SeedX;
            primitive.SeedY = SeedY;
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
        }
    }
}
