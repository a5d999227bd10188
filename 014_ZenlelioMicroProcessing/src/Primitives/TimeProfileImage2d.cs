/*
 * Samples a series of 2D frames along a path of points to fill a single-row output, one value per
 * path point. Execute first checks that both coordinate arrays are present and have the same
 * length and rank. It also requires the output to be exactly as wide as the path's first dimension
 * and one pixel high. It then locks both images and uses ExecuteSimple for one-dimensional paths
 * and ExecuteMean otherwise. Access is always released in the finally block.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace  Zenlelio.Micro.Processing.Primitives
{
    public partial class TimeProfileImage2d : ImageProcessingPrimitive2d1In1Out
    {
        public Array SamplingPathX { get; set; }
        public Array SamplingPathY { get; set; }

        public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
        {
            // Keeps the reference bounds except for a zero Y start, a zero X start and a width
            // equal to the first-dimension length of SamplingPathX.
            SubsetBounds bounds = referenceBounds.Clone();
            bounds.StartY = 0;
            bounds.StartX = referenceBounds.StartT;
            bounds.StartX = 0;
            bounds.SizeX = SamplingPathX.GetLength(0);
            return bounds;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                    return true;
                default:
                    return false;
            }
        }

        public override void Execute()
        {
            Image2d lImageIn = Input;
            Image2d lImageOut = Output;
            VerifyInput(lImageIn);
            VerifyOutput(lImageIn, lImageOut, true, false, false);

            if (SamplingPathX==null)
            {
                throw ProcessingExceptionHelper.MissingParameter(GetType().Name, "SamplingPathX");
            }

            if (SamplingPathY==null)
            {
                throw ProcessingExceptionHelper.MissingParameter(GetType().Name, "SamplingPathY");
            }

            // Length counts every element, so for two-dimensional arrays this compares total
            // sizes, not only the point counts.
            if(SamplingPathX.Length != SamplingPathY.Length)
            {
                throw ProcessingExceptionHelper.WrongArrayLength(
                    GetType().Name, "SamplingPathY", SamplingPathY.Length, 
                    SamplingPathX.Length);
            }

            if(SamplingPathX.Rank != SamplingPathY.Rank)
            {
                throw ProcessingExceptionHelper.WrongParameterProperty(
                    GetType().Name, "SamplingPathY", "Rank", 
                    SamplingPathY.Rank, SamplingPathX.Rank);
            }

            // GetLength(0) is the number of path points for both ranks, and it must match the
            // output width exactly.
            if (lImageOut.Width != SamplingPathX.GetLength(0))
            {
                throw ProcessingExceptionHelper.WrongOutputSize(
                    GetType().Name, ImageDimension.X, lImageOut.Width, 
                    SamplingPathX.GetLength(0), 0);
            }
            if (lImageOut.Height != 1)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(
                    GetType().Name, ImageDimension.Y, lImageOut.Height,
                    1, 0);
            }

            lImageIn.BeginAccess();
            lImageOut.BeginAccess();
            try
            {
                // A rank-1 path gives one coordinate per point; any higher rank goes to the
                // mean-based sampler.
                if(SamplingPathX.Rank ==1)
                {
                    ExecuteSimple(lImageIn, lImageOut);
                }
                else
                {
                    ExecuteMean(lImageIn, lImageOut);
                }
            }
            finally
            {
                // Runs even when sampling throws, so both images are always released.
                lImageIn.EndAccess();
                lImageOut.EndAccess();
            }
        }
    }
}
