/*
 * Shrinks 2D images to one third of their size along each axis. The image bounds, the tile
 * rectangles and the length units of the scaling are all derived from the input by the factor 3.
 * Execute runs the pixel work on the input and output data while holding a lock on both.
 */
using System;
using System.Linq;
using System.Windows;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Document;
using System.Windows.Threading;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    public partial class FastThirdsSubsample5x5Filter2d : Imaging.Primitives.ImageProcessingPrimitive2d1In1Out
    {
        private static readonly bool useIpp = ProcessingGlobals.Instance.UseIpp;

        public override void Execute()
        {
            // The using block releases the ImageDataLock on both images even if ExecuteOnData
            // throws.
            using (new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input, Output);
            }
        }

        public override Image2dBorder GetBorder2d()
        {
            return Image2dBorder.Empty;
        }

        public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
        {
            SubsetBounds result = referenceBounds.Clone();

            // Rounds up; for example, a width of 10 gives 4 and a width of
            // 2 gives 1.
            result.SizeX = CalcNewSize(referenceBounds.SizeX);
            result.SizeY = CalcNewSize(referenceBounds.SizeY);

            return result;
        }

        public override Scaling GetScaling(Scaling referenceScaling)
        {
            Scaling result = referenceScaling.Clone();

            // With no scaling items there is nothing to convert, so the unchanged clone is
            // returned.
            if (referenceScaling.Items == null)
            {
                return result;
            }

            // resize: keep scaling, adjust length unit
            for (int i = 0, l = referenceScaling.Items.Count; i < l; i++)
            {
                string id = referenceScaling.Items[i].Id;

                // Only items that have an id and are DistanceUnitItem are changed. Each output
                // pixel spans three input pixels, so a value of 0.5 becomes 1.5.
                if (!String.IsNullOrEmpty(id) && result.Items.Contains(id) && (result[id] as DistanceUnitItem) != null)
                {
                    DistanceUnitItem distanceItem = result[id] as DistanceUnitItem;
                    distanceItem.Value = distanceItem.Value * 3.0;
                }
            }

            return result;
        }

        public override bool SupportsInputPixelType(Imaging.PixelType pixelType)
        {
            // Any pixel type other than these seven returns false.
            return pixelType == PixelType.Int16
                || pixelType == PixelType.Gray8
                || pixelType == PixelType.Int32
                || pixelType == PixelType.Real64
                || pixelType == PixelType.Gray32Float
                || pixelType == PixelType.Gray16
                || pixelType == PixelType.UInt32;
        }

        // *********************************************************************
        // Internal blockwise processing methods

        internal void TransformTileContext(TileContext tileContext)
        {
            // The tile rectangles are scaled with ScaleCeiling, and GetBounds uses the
            // rounding-up CalcNewSize, so the two sizes agree for lengths that are not
            // multiples of 3.
            Int32Rect result = tileContext.InputRect.ScaleCeiling(1.0 / 3.0, 1.0 / 3.0);
            Int32Rect boundingResult = tileContext.InputBoundingRect.ScaleCeiling(1.0 / 3.0, 1.0 / 3.0);

            tileContext.OutputRect = result;
            tileContext.OutputBoundingRect = boundingResult;
        }

        public static int CalcNewSize(int size)
        {
            return (size + 2) / 3;
        }

        /// <summary>
        /// Initializes a new instance of the Zenlelio.Micro.Processing.FastThirdsSubsample5x5Filter2d class.
        /// </summary>
        public FastThirdsSubsample5x5Filter2d()
        {
        }
    }
}
