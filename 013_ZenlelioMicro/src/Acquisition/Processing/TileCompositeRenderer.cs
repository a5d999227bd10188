/*
 * Stitches image tiles into one destination image at a pyramid level. There are two ways to do it.
 * The ShrinkedFirst paths draw each tile straight into the destination. The Render paths draw into
 * a buffer one pyramid step finer and halve it once with PyramidDown2. Every path places a tile by
 * subtracting the ROI's top-left corner from the tile's bounds and shifting by the level, so the
 * ROI location and the tile bounds must share one coordinate frame. The overloads that take an
 * IList and a sort flag only order the tiles by M-index and forward to the IEnumerable overloads.
 * The difference-measure variants record one result per tile after the first into the supplied
 * PyramidStitchingQualityInfo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;




namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Render and stitch a composite image from a list of quadratic tiles.
    /// </summary>
    internal static class TileCompositeRenderer
    {
        /// <summary>
        /// Render a composite image from a list of image tiles.
        /// If sortAccordingToM is true, the tiles are first sorted according to their M-index.
        /// </summary>
        /// <param name="tiles">A list of image tiles to render and stitch.</param>
        /// <param name="dstRoi">Describes the coordinates and sizes of the destination image.</param>
        /// <param name="dest">The destination image.</param>
        /// <param name="sortAccordingToM">If true, the tiles are first sorted according to their M-index.</param>
        /// <param name="bgrndHandling">Specifies how the background (for example if ROI destination images is bigger than tiles) of the destination image should be prepared before stitching the tiles together</param>
        public static void RenderShrinkedFirst(IList<IProcessingItem> tiles, Rectangle dstRoi, IProcessingItem dest, bool sortAccordingToM, BackgroundFillType bgrndHandling)
        {
            if (sortAccordingToM == false)
            {
                // Without sorting, the tiles are drawn in the order the list holds them.
                RenderShrinkedFirst(tiles, dstRoi, dest, bgrndHandling);
                return;
            }
            // OrderBy is lazy and stable: nothing is sorted until the callee's loop enumerates it,
            // and tiles that share an M-index keep their relative list order. This matters because
            // tiles are drawn one after another in exactly this order.
            IOrderedEnumerable<IProcessingItem> orderedTiles = tiles.OrderBy(x => ProcessingItemUtils.GetMIndexFromProcessingItem(x));
            RenderShrinkedFirst(orderedTiles, dstRoi, dest, bgrndHandling);
        }

        /// <summary>
        /// Render a composite image from a list of image tiles and calculate the difference measure.
        /// The difference of the intersection zone is calculated each time a new tile partly replaces the composite image with this tile. The intersection zone
        /// between the dstRoi and the tile is considered for the calculation of the difference of the intersection zone.
        /// If sortAccordingToM is true, the tiles are first sorted according to their M-index.
        /// </summary>
        /// <param name="tiles">A list of image tiles to render and stitch.</param>
        /// <param name="dstRoi">Describes the coordinates and sizes of the destination image.</param>
        /// <param name="dest">The destination image.</param>
        /// <param name="sortAccordingToM">If true, the tiles are first sorted according to their M-index.</param>
        /// <param name="stitchingQualityInfo">Accumulates the results of the difference measure for each calculation.</param>
        /// <param name="bgrndHandling">Specifies how the background (for example if ROI destination images is bigger than tiles) of the destination image should be prepared before stitching the tiles together</param>
        public static void RenderShrinkedFirstAndCalcDifferenceMeasure(IList<IProcessingItem> tiles, Rectangle dstRoi, IProcessingItem dest, bool sortAccordingToM, BackgroundFillType bgrndHandling, PyramidStitchingQualityInfo stitchingQualityInfo)
        {
            if (sortAccordingToM == false)
            {
                // Unsorted input goes to the drawing loop as is, so list order is drawing order
                // and therefore decides which pair of tiles each recorded difference belongs to.
                RenderShrinkedFirstAndCalcDifferenceMeasure(tiles, dstRoi, dest, bgrndHandling, stitchingQualityInfo);
                return;
            }
            // Same stable M-index ordering as in RenderShrinkedFirst; the sequence is enumerated
            // once, by the drawing loop.
            IOrderedEnumerable<IProcessingItem> orderedTiles = tiles.OrderBy(x => ProcessingItemUtils.GetMIndexFromProcessingItem(x));
            RenderShrinkedFirstAndCalcDifferenceMeasure(orderedTiles, dstRoi, dest, bgrndHandling, stitchingQualityInfo);
        }

        /// <summary>
        /// Render a composite image from a list of image tiles and calculate the difference measure.
        /// The difference of the intersection zone is calculated each time a new tile partly replaces the composite image with this tile. The intersection zone
        /// between the dstRoi and the tile is considered for the calculation of the difference of the intersection zone. The calculation uses tile images
        /// shrinked to half size. The dst-Image as well as the roi are already scaled to half-size (or 1/4 or other power-of-two-value, depending on the pyramid level).
        /// </summary>
        /// <param name="tiles">Sequence of image tiles to render and stitch.</param>
        /// <param name="dstRoi">Describes the coordinates and sizes of the destination image.</param>
        /// <param name="dest">The destination image.</param>
        /// <param name="stitchingQualityInfo">Accumulates the results of the difference measure for each calculation.</param>
        /// <param name="bgrndHandling">Specifies how the background (for example if ROI destination images is bigger than tiles) of the destination image should be prepared before stitching the tiles together</param>
        public static void RenderShrinkedFirstAndCalcDifferenceMeasure(IEnumerable<IProcessingItem> tiles, Rectangle dstRoi, IProcessingItem dest, BackgroundFillType bgrndHandling, PyramidStitchingQualityInfo stitchingQualityInfo)
        {
            // Only FillWhite touches dest before drawing, filling it with the largest value of its
            // pixel type. Any other setting, FillBlack included, leaves the existing content of
            // dest wherever no tile is drawn.
            if (bgrndHandling == BackgroundFillType.FillWhite || bgrndHandling == BackgroundFillType.Color)
            {
                PixelType pixelType = ProcessingItemUtils.PixelTypeFromProcessingItem(dest);
                int maxPixVal = (int)PixelHelper.GetMaxValue(pixelType);
                ProcessingItemUtils.Clear(dest, maxPixVal);
            }

            // The destination's pyramid level drives all scaling below; the ROI size and every
            // tile offset are shifted by this level minus one.
            int destPyrLevel = dest.ItemTags.PyramidLevel;

            // Only the ROI size is scaled. Its Left and Top stay in the tiles' coordinate frame
            // and serve as the origin for every tile offset.
            Rectangle dstRoiMeasure = TransformDestRoiToLevel0Measure(dstRoi, destPyrLevel);
            // Zero-filled 8-bit buffer with the same pixel size as dest. It is handed to the
            // blitter as Input2 and kept for the whole loop.
            using (Image2d comparisonBuffer = new Image2d(ProcessingItemUtils.GetPixelWidthFromProcessingItem(dest), ProcessingItemUtils.GetPixelHeightFromProcessingItem(dest), PixelType.Gray8, true))// true: clear to zero
            {
                Copy2dOffsetedCalcDifferenceMeasure shrinkedTileBlitter = new Copy2dOffsetedCalcDifferenceMeasure();
                shrinkedTileBlitter.Input2 = comparisonBuffer;
                shrinkedTileBlitter.Output = ProcessingItemUtils.Image2dFromProcessingItem(dest);
                // This norm method applies to the first Execute only; the switch below changes it
                // once the first tile has been drawn.
                shrinkedTileBlitter.DifferenceNormMethod = Copy2dOffsetedCalcDifferenceMeasure.NormMethod.Intersection_NormDifferenceHalfRootCountL2;
                
                // Render the tiles. Calculate the difference measure only on the intersection zone
                int tileDrawCount = 0;
                foreach (var tile in tiles)
                {
                    // The tile's bounds give its position in the same frame as the location of
                    // dstRoi.
                    System.Windows.Int32Rect tileRoi = tile.Bounds.GetRoi();
                    // Offset of the tile from the ROI origin, shifted by level-1 and then halved,
                    // which together divide by 2^level, the scale of dest. Example: dest level 2,
                    // ROI Left 1000, tile X 1800 gives (800 >> 1) / 2 = 200 dest pixels. For a
                    // negative difference the shift rounds down while the division rounds toward
                    // zero.
                    shrinkedTileBlitter.OffsetX = (tileRoi.X - dstRoiMeasure.Left) >> (destPyrLevel - 1);
                    shrinkedTileBlitter.OffsetY = (tileRoi.Y - dstRoiMeasure.Top) >> (destPyrLevel - 1);
                    shrinkedTileBlitter.OffsetX /= 2;
                    shrinkedTileBlitter.OffsetY /= 2;

                    // The tile becomes the blitter's input for this Execute; Output stays dest for
                    // every tile.
                    shrinkedTileBlitter.Input = ProcessingItemUtils.Image2dFromProcessingItem(tile);
                    shrinkedTileBlitter.Execute();
                    
                    // The first tile has no earlier composite content to be compared with, so its
                    // measure is not recorded. From the second tile on, every Execute adds one
                    // TileCompositDifferenceResult, and the norm method stays Uninitialized.
                    switch(tileDrawCount)
                    {
                        case 0:
                            // Clear(dest) is done outside the loop.
                            shrinkedTileBlitter.DifferenceNormMethod = Copy2dOffsetedCalcDifferenceMeasure.NormMethod.Uninitialized;
                            break;
                        default:
                            // An infinite relative norm is stored as NaN; the absolute L2 norm and
                            // the pixel count are stored as the blitter reports them.
                            stitchingQualityInfo.AddTileCompositDifferenceResult( new TileCompositDifferenceResult( !Double.IsInfinity( shrinkedTileBlitter.NormDiffRelL2 ) ? shrinkedTileBlitter.NormDiffRelL2 : Double.NaN, shrinkedTileBlitter.NormDiffL2, shrinkedTileBlitter.PixelCount ) );
                            break;
                    }
                    tileDrawCount++;
                }
                // Keeps the comparison buffer reachable until every blit that refers to it through
                // Input2 has run.
                GC.KeepAlive(comparisonBuffer);
            }
        }

        /// <summary>
        /// Render a composite image from a list of image tiles.
        /// </summary>
        /// <param name="tiles">Sequence of image tiles to render and stitch.</param>
        /// <param name="dstRoi">Describes the coordinates and sizes of the destination image.</param>
        /// <param name="dest">The destination image.</param>
        /// <param name="bgrndHandling">Specifies how the background (for example if ROI destination images is bigger than tiles) of the destination image should be prepared before stitching the tiles together</param>
        public static void RenderShrinkedFirst(IEnumerable<IProcessingItem> tiles, Rectangle dstRoi, IProcessingItem dest, BackgroundFillType bgrndHandling)
        {
            // As in the measuring overload, only FillWhite clears dest; any other setting keeps
            // its content under the tiles.
            if (bgrndHandling == BackgroundFillType.FillWhite || bgrndHandling == BackgroundFillType.Color)
            {
                PixelType pixelType = ProcessingItemUtils.PixelTypeFromProcessingItem(dest);
                int maxPixVal = (int)PixelHelper.GetMaxValue(pixelType);
                ProcessingItemUtils.Clear(dest, maxPixVal);
            }

            int destPyrLevel = dest.ItemTags.PyramidLevel;

            Rectangle dstRoiMeasure = TransformDestRoiToLevel0Measure(dstRoi, destPyrLevel);

            // One blitter is reused for all tiles; only its offsets change per tile, and the tile
            // and dest are passed to each Execute.
            Copy2dOffseted shrinkedTileBlitter = new Copy2dOffseted();
            foreach( var tile in tiles)
            {
                System.Windows.Int32Rect tileRoi = tile.Bounds.GetRoi();
                // Same arithmetic as in the measuring overload: a division by 2^level that places
                // the tile in dest pixels, e.g. a difference of 800 at level 2 gives 200.
                shrinkedTileBlitter.OffsetX = (tileRoi.X - dstRoiMeasure.Left) >> (destPyrLevel - 1);
                shrinkedTileBlitter.OffsetY = (tileRoi.Y - dstRoiMeasure.Top) >> (destPyrLevel - 1);
                shrinkedTileBlitter.OffsetX /= 2;
                shrinkedTileBlitter.OffsetY /= 2;

                // Tiles are drawn straight into dest without any downsampling, so each tile must
                // already be at the scale of dest.
                shrinkedTileBlitter.Execute(ProcessingItemUtils.Image2dFromProcessingItem(tile), ProcessingItemUtils.Image2dFromProcessingItem(dest));
            }
        }

        /// <summary>
        /// Render a composite image from a list of image tiles.
        /// If sortAccordingToM is true, the tiles are first sorted according to their M-index.
        /// </summary>
        /// <param name="tiles">A list of image tiles to render and stitch.</param>
        /// <param name="dstRoi">Describes the coordinates and sizes of the destination image.</param>
        /// <param name="dest">The destination image.</param>
        /// <param name="sortAccordingToM">If true, the tiles are first sorted according to their M-index.</param>
        /// <param name="bgrndHandling">Specifies how the background (for example if ROI destination images is bigger than tiles) of the destination image should be prepared before stitching the tiles together</param>
        public static void Render(IList<IProcessingItem> tiles, Rectangle dstRoi, IProcessingItem dest, bool sortAccordingToM, BackgroundFillType bgrndHandling)
        {
            if (sortAccordingToM == false)
            {
                // Without sorting, the tiles are drawn in list order into the intermediate buffer.
                Render(tiles, dstRoi, dest, bgrndHandling);
                return;
            }
            IOrderedEnumerable<IProcessingItem> orderedTiles = tiles.OrderBy(x => ProcessingItemUtils.GetMIndexFromProcessingItem(x));
            Render(orderedTiles, dstRoi, dest, bgrndHandling);
        }
        /// <summary>
        /// Render a composite image from a list of image tiles and calculate the difference measure..
        /// If sortAccordingToM is true, the tiles are first sorted according to their M-index.
        /// The difference of the intersection zone is calculated each time a new tile partly replaces the composite image with this tile. The intersection zone
        /// between the dstRoi and the tile is considered for the calculation of the difference of the intersection zone.
        /// </summary>
        /// <param name="tiles">A list of image tiles to render and stitch.</param>
        /// <param name="dstRoi">Describes the coordinates and sizes of the destination image.</param>
        /// <param name="dest">The destination image.</param>
        /// <param name="sortAccordingToM">If true, the tiles are first sorted according to their M-index.</param>
        /// <param name="stitchingQualityInfo">Accumulates the results of the difference measure for each calculation.</param>
        /// <param name="bgrndHandling">Specifies how the background (for example if ROI destination images is bigger than tiles) of the destination image should be prepared before stitching the tiles together</param>
        public static void RenderAndCalcDifferenceMeasure(IList<IProcessingItem> tiles, Rectangle dstRoi, IProcessingItem dest, bool sortAccordingToM, BackgroundFillType bgrndHandling, PyramidStitchingQualityInfo stitchingQualityInfo)
        {
            if (sortAccordingToM == false)
            {
                // Despite the different name, this forwards to RenderCalcStitchingQuality, the
                // buffered path that ends with PyramidDown2.
                RenderCalcStitchingQuality(tiles, dstRoi, dest, bgrndHandling, stitchingQualityInfo);
                return;
            }
            IOrderedEnumerable<IProcessingItem> orderedTiles = tiles.OrderBy(x => ProcessingItemUtils.GetMIndexFromProcessingItem(x));
            RenderCalcStitchingQuality(orderedTiles, dstRoi, dest, bgrndHandling, stitchingQualityInfo);
        }

        /// <summary>
        /// Buffered variant with the measure: tiles are drawn and compared in a buffer one pyramid
        /// step finer than dest, and the buffer is then halved into dest.
        /// </summary>
        public static void RenderCalcStitchingQuality(IEnumerable<IProcessingItem> tiles, Rectangle dstRoi, IProcessingItem dest, BackgroundFillType bgrndHandling, PyramidStitchingQualityInfo stitchingQualityInfo)
        {
            int destPyrLevel = dest.ItemTags.PyramidLevel;

            Rectangle dstRoiMeasure = TransformDestRoiToLevel0Measure(dstRoi, destPyrLevel);
            // Both buffers are sized like the scaled ROI, i.e. twice the width and height of
            // dest's share of the ROI. Example: a 4096 x 2048 ROI at level 2 gives 2048 x 1024
            // buffers, which PyramidDown2 halves to 1024 x 512.
            using (Image2d comparisonBuffer = new Image2d(dstRoiMeasure.Width, dstRoiMeasure.Height, PixelType.Gray8, true))// true: clear to zero
            {
                // The background of the composite comes from CreateImage2d, so dest itself is
                // never cleared here and receives only the halved result.
                using (Image2d compositeBuffer = CreateImage2d(dstRoiMeasure.Width, dstRoiMeasure.Height, ProcessingItemUtils.PixelTypeFromProcessingItem(dest), bgrndHandling))
                {
                    Copy2dOffsetedCalcDifferenceMeasure blitter = new Copy2dOffsetedCalcDifferenceMeasure();
                    blitter.Input2 = comparisonBuffer;
                    blitter.Output = compositeBuffer;
                    blitter.DifferenceNormMethod = Copy2dOffsetedCalcDifferenceMeasure.NormMethod.Intersection_NormDifferenceHalfRootCountL2;
                    
                    // Render the tiles. Calculate the difference measure only on the intersection zone
                    int tileDrawCount = 0;
                    foreach (var tile in tiles)
                    {
                        System.Windows.Int32Rect tileRoi = tile.Bounds.GetRoi();
                        // Offsets are shifted by level-1 only, without the extra halving of the
                        // ShrinkedFirst paths, because the buffer is one level finer than dest.
                        // Example: level 2, ROI Left 1000, tile X 1800 gives 400.
                        blitter.OffsetX = (tileRoi.X - dstRoiMeasure.Left) >> (destPyrLevel - 1);
                        blitter.OffsetY = (tileRoi.Y - dstRoiMeasure.Top) >> (destPyrLevel - 1);
                        
                        // Tiles are used at their own size, so they must be at the buffer's scale,
                        // one level finer than dest.
                        blitter.Input = ProcessingItemUtils.Image2dFromProcessingItem(tile);
                        blitter.Execute();


                        // Same rule as in RenderShrinkedFirstAndCalcDifferenceMeasure: no result
                        // for the first tile, then one result per later tile.
                        switch (tileDrawCount)
                        {
                            case 0:
                                blitter.DifferenceNormMethod = Copy2dOffsetedCalcDifferenceMeasure.NormMethod.Uninitialized;
                                break;
                            default:
                                stitchingQualityInfo.AddTileCompositDifferenceResult( new TileCompositDifferenceResult( !Double.IsInfinity( blitter.NormDiffRelL2 )? blitter.NormDiffRelL2: Double.NaN, blitter.NormDiffL2, blitter.PixelCount ) );
                                break;
                        }
                        tileDrawCount++;
                    }

                    // PyramidDown2 runs once, after every tile is in the buffer, so overlaps are
                    // settled before the composite is halved into dest.
                    using (var pyrDown = new PyramidDown2())
                    {
                        pyrDown.Input = compositeBuffer;
                        pyrDown.Output = ProcessingItemUtils.Image2dFromProcessingItem(dest);
                        pyrDown.Execute();
                    }
                    // Keeps both buffers reachable until the pyramid step has read them.
                    GC.KeepAlive(compositeBuffer);
                    GC.KeepAlive(comparisonBuffer);
                }
            }
        }

        /// <summary>
        /// Render a composite image from a list of image tiles.
        /// </summary>
        /// <param name="tiles">Sequence of image tiles to render and stitch.</param>
        /// <param name="dstRoi">Describes the coordinates and sizes of the destination image.</param>
        /// <param name="dest">The destination image.</param>
        /// <param name="bgrndHandling">Specifies how the background (for example if ROI destination images is bigger than tiles) of the destination image should be prepared before stitching the tiles together</param>
        public static void Render(IEnumerable<IProcessingItem> tiles, Rectangle dstRoi, IProcessingItem dest, BackgroundFillType bgrndHandling)
        {
            int destPyrLevel = dest.ItemTags.PyramidLevel;

            Rectangle dstRoiMeasure = TransformDestRoiToLevel0Measure(dstRoi, destPyrLevel);
            // The buffer is one pyramid step finer than dest and gets its background from
            // bgrndHandling; dest receives only the halved composite.
            using (Image2d buf = CreateImage2d(dstRoiMeasure.Width, dstRoiMeasure.Height, ProcessingItemUtils.PixelTypeFromProcessingItem(dest), bgrndHandling))
            {
                Copy2dOffseted shrinkedTileBlitter = new Copy2dOffseted();
                foreach(var tile in tiles)
                {   
                    System.Windows.Int32Rect tileRoi = tile.Bounds.GetRoi();
                    // Offset in buffer pixels: the difference from the ROI origin divided by
                    // 2^(level-1), e.g. 800 at level 3 gives 200.
                    shrinkedTileBlitter.OffsetX = (tileRoi.X - dstRoiMeasure.Left) >> (destPyrLevel - 1);
                    shrinkedTileBlitter.OffsetY = (tileRoi.Y - dstRoiMeasure.Top) >> (destPyrLevel - 1);

                    shrinkedTileBlitter.Execute(ProcessingItemUtils.Image2dFromProcessingItem(tile), buf);
                }
                using (var pyrDown = new PyramidDown2())
                {
                    pyrDown.Input = buf;
                    pyrDown.Output = ProcessingItemUtils.Image2dFromProcessingItem(dest);
                    pyrDown.Execute();
                }
                GC.KeepAlive(buf);
            }
        }

        /// <summary>
        /// Transforms the ROI of the tile to the level-0-measure domain. Only the Xsize-Ysize
        /// of the ROI are scaled. The level-0-measure domain means that the pixel coordinates are always identical with
        /// the the level 0 (the highest level-0 domain.
        /// </summary>
        /// <param name="dstRoi">The ROI which is to scale.</param>
        /// <param name="dstPyrLevel">The destination pyramid level  value to which the ROI is to scale.</param>
        private static Rectangle TransformDestRoiToLevel0Measure(Rectangle dstRoi, int dstPyrLevel)
        {
            // The ROI is scaled to the level one step finer than the destination, not to level 0:
            // subtracting one makes the shift level-1. Example: 4096 x 2048 at level 3 gives 1024
            // x 512, and at level 1 the size is unchanged. The location is returned exactly as
            // given.
            -- dstPyrLevel;
            Size scaledRoiSize = new Size(dstRoi.Width >> dstPyrLevel, dstRoi.Height >> dstPyrLevel);
            return new Rectangle(dstRoi.Location, scaledRoiSize);
        }

        private static Image2d CreateImage2d(int width, int height, PixelType pixelType, BackgroundFillType bgrndHandling)
        {
            // FillBlack relies on the constructor's clear-to-zero flag and FillWhite on an
            // explicit clear to the pixel type's maximum; any other value passes false to the
            // constructor and adds no clear.
            bool clearToZero = (bgrndHandling == BackgroundFillType.FillBlack || bgrndHandling == BackgroundFillType.Value);

            Image2d result = new Image2d(width, height, pixelType, clearToZero );
            if (bgrndHandling == BackgroundFillType.FillWhite || bgrndHandling == BackgroundFillType.Color)
            {
                result.Clear(PixelHelper.GetMaxValue( pixelType));
            }
            return result;
        }
    }
}
