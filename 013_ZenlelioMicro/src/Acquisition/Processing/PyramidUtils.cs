/*
 * Splits a set of rectangular scan regions into per-level lists of tile rectangles for a
 * downscaled image pyramid, and sizes memory from the regions' row and column counts. Each pyramid
 * builder unions the input regions into one envelope and paves it with square tiles. It keeps only
 * the tiles that touch the previous level's rectangles, then clips or aligns them. One level's
 * output is the next level's input, while both the tile size and the alignment step double.
 * Building stops once a level holds a single rectangle; one variant is driven by
 * PyramidBuildOptions with a fixed aligned envelope, the other by PyramidBuildMode with an
 * envelope recomputed per level.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Utility class for pyramid building
    /// </summary>
    public static class PyramidUtils
    {
        /// <summary>
        /// Gives either the largest row and column counts of any single region or, when scanning
        /// across all regions, the sums of every region's counts. Rows and columns are handled
        /// independently, so the two maxima may come from different regions.
        /// </summary>
        public static void DetermineMaxRowsAndColumnsForMemoryEstimation
            (IDictionary<Int32, ITileRegionInfo> tileRegions, bool scanAcrossAllRegions, out Int32 rows, out Int32 columns)
        {
            if (!scanAcrossAllRegions)
            {
                // Starting at -1 means an empty dictionary yields -1 for both outputs, while the
                // summing branch yields 0.
                rows = -1;
                columns = -1;
                foreach (ITileRegionInfo regionInfo in tileRegions.Values)
                {
                    rows = Math.Max(regionInfo.RowCount, rows);
                    columns = Math.Max(regionInfo.ColumnCount, columns);
                }
            }
            else
            {
                rows = 0;
                columns = 0;
                foreach (ITileRegionInfo regionInfo in tileRegions.Values)
                {
                    rows += regionInfo.RowCount;
                    columns += regionInfo.ColumnCount;
                }
            }
        }

        /// <summary>
        /// Uses the default options: tile size 2048, no trimming and no extra alignment. As in the
        /// overload it calls, the list needs at least one rectangle, because Aggregate without a
        /// seed throws on an empty sequence.
        /// </summary>
        public static List<List<Rectangle>> BuildPyramidRectangleList2(List<Rectangle> mosaicregions)
        {
            return BuildPyramidRectangleList2(mosaicregions, new PyramidBuildOptions());
        }

        /// <summary>
        /// builds the pyramid list from the tilelist.
        /// </summary>
        /// <param name="mosaicregions">the tilelist</param>
        /// <param name="options">a options structure with build parameters</param>
        /// <returns>full tilelist and pyramid tilelist</returns>
        public static List<List<Rectangle>> BuildPyramidRectangleList2(List<Rectangle> mosaicregions, PyramidBuildOptions options)
        {
            // roiinput: total space needed
            Rectangle roiInput = mosaicregions.Aggregate(Rectangle.Union);

            //pyramid layers
            int layerCount = (int)Math.Ceiling(Math.Log(Math.Max(roiInput.Width, roiInput.Height) / (double)options.TileSize, 2d));

            // layerCount is the number of doublings of the tile size needed to cover the larger
            // envelope side. For example, a 10000-pixel side with 2048 tiles gives log2(4.88) ≈
            // 2.29, which rounds up to 3. A side of at most one tile gives 0 or less, so the
            // result is a single empty level.
            if (layerCount < 1)
            {   // smaller than one big region tile
                return new List<List<Rectangle>>() { new List<Rectangle>() };
            }

            // Shift binds looser than addition, so the alignment is 1 << (ExtraAlignment +
            // layerCount + 1); with values 0 and 3 that is 16. Snapping the envelope to the
            // coarsest alignment that any level uses puts every level's tile grid on multiples of
            // that level's own alignment.
            roiInput = AlignRectangle(roiInput, 1 << options.ExtraAlignment + layerCount + 1);

            //dimension of the actual region of interest to construct pyramid for : gridsize * blocksize
            int p1 = options.TileSize;//blocksize

            List<List<Rectangle>> masterlist = new List<List<Rectangle>>();
            int i = 0;
            // Level i uses tile size TileSize·2^i and alignment 2^(ExtraAlignment+i+1): 2048 and 2
            // for the first level, then 4096 and 4. Each level is built from the rectangles of the
            // level before, while the envelope stays the aligned one from above.
            while (true)
            {
                // mosaicregions: region tiles
                List<Rectangle> layer = BuildLayer(roiInput, mosaicregions, 1 << options.ExtraAlignment + i + 1, p1, options);
                masterlist.Add(layer);
                mosaicregions = layer;
                p1 *= 2;
                if (layer.Count == 1)
                {   // top tile in pyramid reached
                    break;
                }
                ++i;
            }
            return masterlist;
        }

        /// <summary>
        /// Uses the same level-by-level scheme, but without a precomputed layer count or envelope
        /// alignment. Each level's alignment is 2^(level+1), and buildMode decides whether uneven
        /// clipped edges are rounded up or down.
        /// </summary>
        public static List<List<Rectangle>> BuildPyramidRectangleList3(List<Rectangle> mosaicregions, int pyramidTileSize, PyramidBuildMode buildMode)
        {
            // envelop rect: total space needed for pyramid
            Rectangle envelopeRoi = mosaicregions.Aggregate(Rectangle.Union);

            // next layer would have 1/2 tilesize
            int layerTileSize = pyramidTileSize;

            // result below
            List<List<Rectangle>> pyramidrectlist = new List<List<Rectangle>>();

            //take the input mosaicregions and create the next layer 
            //do this for successive layers, so argument tilelist changes progressively
            Rectangle layerRoi = envelopeRoi;
            int layerLoop = 0;
            while (true)
            {
                List<Rectangle> layer = BuildLayer2(layerRoi, 1 << layerLoop + 1, mosaicregions, layerTileSize, buildMode);

                pyramidrectlist.Add(layer);
                mosaicregions = layer;				// use this next layer to generate the next successive layer
                layerTileSize *= 2;					// twice as big as next layer

                // The next level's envelope is the union of the rectangles kept here, so the tile
                // grid origin follows those rectangles rather than the original envelope.
                // Aggregate runs before the count test; an empty layer yields the default
                // rectangle.
                layerRoi = layer.DefaultIfEmpty().Aggregate(Rectangle.Union);
                if (layer.Count <= 1)
                {	// top tile in pyramid reached
                    break;
                }
                ++layerLoop;
            }

            return pyramidrectlist;
        }

        /// <summary>
        /// Paves the envelope with full-size tiles, even where they overhang its right or bottom
        /// edge. Each tile that touches any input rectangle becomes a rectangle cut to the input's
        /// extent and aligned according to buildMode.
        /// </summary>
        private static List<Rectangle> BuildLayer2(Rectangle envelopeRoi, int alignmentWidthHeight, List<Rectangle> list, int pyramdiTileSize, PyramidBuildMode buildMode)
        {
            List<Rectangle> pyramidRectList = new List<Rectangle>();
            foreach (Rectangle tileRect in PaveRectangleNoShrink(envelopeRoi, pyramdiTileSize))
            {
                Rectangle rectCapture = tileRect;
                // DefaultIfEmpty supplies a default Rectangle when nothing touches the tile, so
                // Aggregate returns that all-zero rectangle instead of throwing. The union covers
                // the whole touching rectangles, not just their overlap with the tile;
                // TrimRectangle does the clipping.
                Rectangle rectTrim = list.Where(ra => ra.IntersectsWith(rectCapture)) // within region tiles
                    .DefaultIfEmpty().Aggregate(Rectangle.Union); // combine area that has no region tile.

                // In System.Drawing, IsEmpty is true only when X, Y, Width and Height are all
                // zero, which is exactly the default supplied above.
                if (!rectTrim.IsEmpty)
                {   // tile has region content: trim required for accurate pyramid building
                    Rectangle trimmedRect = TrimRectangle(tileRect, rectTrim, alignmentWidthHeight, buildMode);
                    if (trimmedRect.Width > 0 && trimmedRect.Height > 0)
                    {
                        pyramidRectList.Add(trimmedRect);
                    }
                }
            }
            return pyramidRectList;
        }

        /// <summary>
        /// Clips the tile to the content extent, then evens out an uneven width or height by moving
        /// one edge. Where an edge of the clipped area lies on the tile border, that edge is the
        /// one kept in place.
        /// </summary>
        private static Rectangle TrimRectangle(Rectangle tileRect, Rectangle trimRect, int alignmentWidthHeight, PyramidBuildMode buildMode)
        {
            Rectangle temp = tileRect;
            temp.Intersect(trimRect);
            if (temp.Width % alignmentWidthHeight != 0)
            {
                // When the clipped right edge is the tile's right edge, the left edge moves. For
                // example, with X 1001, width 1047 and alignment 4, Enlarge gives width 1048 at X
                // 1000 and Shrink gives 1044 at X 1004. In every other case the right edge moves,
                // including when neither edge is on the border.
                if (temp.Right == tileRect.Right)
                {
                    temp = AlignWidthMoveLeft(temp, alignmentWidthHeight, buildMode);
                }
                else if (temp.Left == tileRect.Left)
                {
                    temp = AlignWidthMoveRight(temp, alignmentWidthHeight, buildMode);
                }
                else
                {
                    temp = AlignWidthMoveRight(temp, alignmentWidthHeight, buildMode);
                }
            }
            if (temp.Height % alignmentWidthHeight != 0)
            {
                // Vertically the top is tested first: a top on the tile border stays and the
                // bottom moves; otherwise the bottom stays and the top moves.
                if (temp.Top == tileRect.Top)
                {
                    temp = AlignHeightMoveBottom(temp, alignmentWidthHeight, buildMode);
                }
                else if (temp.Bottom == tileRect.Bottom)
                {
                    temp = AlignHeightMoveTop(temp, alignmentWidthHeight, buildMode);
                }
                else
                {
                    temp = AlignHeightMoveTop(temp, alignmentWidthHeight, buildMode);
                }
            }
            return temp;
        }

        /// <summary>
        /// Keeps the right edge fixed by shifting X by the width change: X moves left on enlarge
        /// and right on shrink.
        /// </summary>
        private static Rectangle AlignWidthMoveLeft(Rectangle r, int alignment, PyramidBuildMode buildMode)
        {
            int newWidth = Align(r.Width, alignment, buildMode);
            return new Rectangle(r.X - (newWidth - r.Width), r.Y, newWidth, r.Height);
        }

        private static Rectangle AlignWidthMoveRight(Rectangle r, int alignment, PyramidBuildMode buildMode)
        {
            int newWidth = Align(r.Width, alignment, buildMode);
            return new Rectangle(r.X, r.Y, newWidth, r.Height);
        }

        private static Rectangle AlignHeightMoveBottom(Rectangle r, int alignment, PyramidBuildMode buildMode)
        {
            int newHeight = Align(r.Height, alignment, buildMode);
            return new Rectangle(r.X, r.Y, r.Width, newHeight);
        }

        /// <summary>
        /// Mirrors AlignWidthMoveLeft for the vertical axis, keeping the bottom edge fixed.
        /// </summary>
        private static Rectangle AlignHeightMoveTop(Rectangle r, int alignment, PyramidBuildMode buildMode)
        {
            int newHeight = Align(r.Height, alignment, buildMode);
            return new Rectangle(r.X, r.Y - (newHeight - r.Height), r.Width, newHeight);
        }

        /// <summary>
        /// Enlarge rounds up to the next multiple and Shrink rounds down; for example, 1047 with
        /// alignment 4 gives 1048 or 1044. Any other mode value, including the enum's zero default,
        /// returns 0.
        /// </summary>
        private static int Align(int value, int alignment, PyramidBuildMode buildMode)
        {
            switch (buildMode)
            {
                case PyramidBuildMode.EnlargeUnevenTiles:
                    return (value + (alignment - 1)) / alignment * alignment;
                case PyramidBuildMode.ShrinkUnevenTiles:
                    return value / alignment * alignment;
                default:
                    return 0;
            }
        }

        #region Private

        /// <summary>
        /// With TrimTiles off, each clipped grid tile that touches an input rectangle is kept
        /// whole, and only its size is rounded up. With TrimTiles on, the tile is cut to the union
        /// of the touching rectangles, and both its origin and size are aligned.
        /// </summary>
        private static List<Rectangle> BuildLayer(Rectangle envelopeRoi, List<Rectangle> list, int rectangleAlignment, int pyramdiTileSize, PyramidBuildOptions options)
        {
            List<Rectangle> rectList = new List<Rectangle>();

            if (!options.TrimTiles)
            {
                foreach (var rect in PaveRectangle(envelopeRoi, pyramdiTileSize))
                {
                    Rectangle rectCapture = rect;
                    // FirstOrDefault yields the all-zero default Rectangle when no input rectangle
                    // touches the tile, and IsEmpty detects exactly that value.
                    if (!list.FirstOrDefault(ra => ra.IntersectsWith(rectCapture)).IsEmpty)
                    {
                        // Width and height are rounded up with the origin unchanged, so an edge
                        // tile clipped by PaveRectangle can again reach past the envelope.
                        Rectangle rectTrimmed = RoundUpWidthHeightToAlignment(rect, rectangleAlignment);
                        rectList.Add(rectTrimmed);
                    }
                }
            }
            else
            {
                foreach (var rect in PaveRectangle(envelopeRoi, pyramdiTileSize))
                {
                    Rectangle rectCapture = rect;
                    Rectangle rectTrim = list
                        .Where(ra => ra.IntersectsWith(rectCapture))
                        .DefaultIfEmpty()
                        .Aggregate(Rectangle.Union);

                    if (!rectTrim.IsEmpty)
                    {
                        Rectangle rectTrimmed = rect;
                        rectTrimmed.Intersect(rectTrim);
                        rectTrimmed = AlignRectangle(rectTrimmed, rectangleAlignment);
                        rectList.Add(rectTrimmed);
                    }
                }
            }

            return rectList;
        }

        /// <summary>
        /// Moves X and Y down onto the alignment grid and widens the size by the same amounts, so
        /// the original right and bottom edges stay covered, then rounds the size up. For example,
        /// X 5 with width 10 and alignment 4 becomes X 4 with width 11, then 12, covering 4 to 16.
        /// </summary>
        private static Rectangle AlignRectangle(Rectangle rectTrimmed, int rectangleAlignment)
        {
            int x = AlignToLowerMultiple(rectTrimmed.X, rectangleAlignment);
            int y = AlignToLowerMultiple(rectTrimmed.Y, rectangleAlignment);
            int widthDiff = Math.Abs(x - rectTrimmed.X);
            int heightDiff = Math.Abs(y - rectTrimmed.Y);
            return RoundUpWidthHeightToAlignment(new Rectangle(x, y, rectTrimmed.Width + widthDiff, rectTrimmed.Height + heightDiff), rectangleAlignment);
        }

        /// <summary>
        /// Floors toward negative infinity. Because C# division truncates toward zero, non-positive
        /// values are biased down first: -5 with alignment 4 gives -8/4 = -2, so -8, while 0 gives
        /// -3/4 = 0.
        /// </summary>
        private static int AlignToLowerMultiple(int value, int alignment)
        {
            if (value > 0)
            {
                return (value / alignment) * alignment;
            }
            else
            {
                return ((value - alignment + 1) / alignment) * alignment;
            }
        }

        /// <summary>
        /// Rounds width and height up to the next multiple with the top-left corner unchanged; for
        /// example, 1047 with alignment 4 gives 1048.
        /// </summary>
        private static Rectangle RoundUpWidthHeightToAlignment(Rectangle r, int alignment)
        {
            int width = ((r.Width + (alignment - 1)) / alignment) * alignment;
            int height = ((r.Height + (alignment - 1)) / alignment) * alignment;
            return new Rectangle(r.Left, r.Top, width, height);
        }

        /// <summary>
        /// Yields a row-major grid of ceil(height/size) rows by ceil(width/size) columns, clipping
        /// the last column and row to the rectangle. A 5000-wide rectangle with size 2048 gives
        /// column widths 2048, 2048 and 904.
        /// </summary>
        private static IEnumerable<Rectangle> PaveRectangle(Rectangle rect, int size)
        {
            for (int r = 0; r < (rect.Height + size - 1) / size; r++)
            {
                for (int c = 0; c < (rect.Width + size - 1) / size; c++)
                {
                    yield return new Rectangle(rect.Left + c * size, rect.Top + r * size,
                        Math.Min(size, rect.Width - c * size), Math.Min(size, rect.Height - r * size));
                }
            }
        }

        /// <summary>
        /// Yields the same grid, but every tile keeps the full size, so in the 5000-wide example
        /// the third column reaches 6144.
        /// </summary>
        private static IEnumerable<Rectangle> PaveRectangleNoShrink(Rectangle rect, int size)
        {
            for (int r = 0; r < (rect.Height + size - 1) / size; r++)
            {
                for (int c = 0; c < (rect.Width + size - 1) / size; c++)
                {
                    yield return new Rectangle(rect.Left + c * size, rect.Top + r * size, size, size);
                }
            }
        }

        #endregion Private

        /// <summary>
        /// Chooses how TrimRectangle evens out a width or height that is not a multiple of the
        /// alignment.
        /// </summary>
        public enum PyramidBuildMode
        {
            EnlargeUnevenTiles = 1,
            ShrinkUnevenTiles = 2
        }

        /// <summary>
        /// Immutable settings for BuildPyramidRectangleList2; the parameterless constructor gives
        /// tile size 2048, no trimming and no extra alignment.
        /// </summary>
        public class PyramidBuildOptions
        {
            public PyramidBuildOptions()
                : this(2048, false) //blocksize
            {
            }

            public PyramidBuildOptions(int tileSize, bool trimTiles)
                : this(tileSize, trimTiles, 0)
            {
            }

            public PyramidBuildOptions(int tileSize, bool trimTiles, int extraAlignment)
            {
                this.trimTiles = trimTiles;
                this.tileSize = tileSize;
                this.extraAlignment = extraAlignment;
            }

            public bool TrimTiles
            {
                get
                {
                    return trimTiles;
                }
            }

            public int TileSize
            {
                get
                {
                    return tileSize;
                }
            }

            /// <summary>
            /// Each unit doubles every level's alignment step, because it is added to the shift
            /// exponent.
            /// </summary>
            public int ExtraAlignment
            {
                get { return this.extraAlignment; }
            }

            private readonly int tileSize;
            private readonly bool trimTiles;
            private readonly int extraAlignment;
        }
    }
}
