/*
 * Builds, for a measure frame and an image tile grid, one FrameTile per tile, fills each with
 * chords covering the whole padded tile and, when there is no overlap, writes the frame region's
 * inner contour points into the matching tiles' contour harps. The constructor copies the grid and
 * ROI geometry, creates the tiles in a row-major array and a flat list, then runs the chord step
 * and the contour step in that order. Callers fetch tiles by row and column, or ask for all tiles
 * that hold chords.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#region using

using Zenlelio.Micro.Analyzing.Regions;
using CyriTix.Primitives;

#endregion

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    ///     FrameTiles holds the measure frame contour and the chords of all image tiles
    ///     The chords are calculated in the format of FrameTile class objects
    ///     Until now standard format is to calculate complete chord set of frame
    ///     alternatively one would be to just calculate the contours of the frame
    ///     and then to evaluate the complete chord set by tracing the contour (islands) reagrding they are clipped or not
    ///     The generation of the complete chord set is somewhat faster (chords of entered frame region), so
    ///     the MeasureFrame is built of chords, not contours, implicitely used by variable
    ///     "frameRegion" (Regions in Measure Frame), which is used for chord inquiries
    /// </summary>
    // FrameTiles does not deliver contour chords because of the performance constraint, a frame region is created and gets chords of frames
    // beware when extractindg contour chords afterwards the performance penalty. The measure frame must not be cut a little bit...
    class FrameTiles
    {
        #region Private Fields

        /// <summary>
        /// Indexed row first, as [y, x], matching the indexer.
        /// </summary>
        private FrameTile[,] frameTiles;
        /// <summary>
        /// The same tiles in collection order; GetTiles reads this list.
        /// </summary>
        private List<FrameTile> frameTilesList;
        private MeasureFrame measureFrame;
        /// <summary>
        /// First region of the measure frame; its inner coordinates, and those of its items, feed
        /// the contour step.
        /// </summary>
        private Region2d frameRegion;
        private int overlap  = 0;

        #endregion Private Fields

        #region Constructors & Destructor

        public FrameTiles(MeasureFrame frame, AnalysisImageTileCollection imageTilesColl, int overlap)
        {
            this.MeasureFrame = frame; // Frame including image clip rect and measure clip rect
            this.overlap = overlap;    // for faster access during "contour" chord evaluation, copied from MeasureFrame

            // A frame with no regions ends construction here, leaving the list empty and the
            // grid, the counts and the ROI values unset.
            if (this.measureFrame.Regions.Count <= 0)
            {
                this.frameTilesList = new List<FrameTile>();
                return;
            }
            this.frameRegion = this.measureFrame.Regions[0];

            this.CountX = imageTilesColl.CountX;
            this.CountY = imageTilesColl.CountY;
            this.RoiLeft = imageTilesColl.RoiLeft;
            this.RoiTop = imageTilesColl.RoiTop;
            this.RoiWidth = imageTilesColl.RoiWidth;
            this.RoiHeight = imageTilesColl.RoiHeight;
            // Right and bottom are inclusive: left 10 and width 100 give right 109.
            this.RoiRight = this.RoiLeft + this.RoiWidth - 1;
            this.RoiBottom = this.RoiTop + this.RoiHeight - 1;
            this.frameTiles = new FrameTile[this.CountY, this.CountX];
            this.frameTilesList = new List<FrameTile>();
            for (int i = 0; i < imageTilesColl.Count; i++)
            {
                AnalysisImageTile imageTile = imageTilesColl[i];
                FrameTile frameTile = new FrameTile(imageTile, overlap);
                this.frameTilesList.Add(frameTile);

                int x = imageTile.IndexX;
                int y = imageTile.IndexY;
                // Each tile lands at its own grid position, so collection order does not matter.
                this.frameTiles[y, x] = frameTile;
            }
            // Set after the tiles are created but before both steps, which read these values.
            this.TileWidth = imageTilesColl.TileWidth;
            this.TileHeight = imageTilesColl.TileHeight;

            CreateFrameChords();

            if (overlap == 0)
            {
                CreateFrameContour();  // obsolet if ovelap != 0 
            }
        }
        #endregion Constructors & Destructor

        /// <summary>
        ///     Hold the frame geometry (from within the widget since the frame is user interactive
        /// </summary>
        public MeasureFrame MeasureFrame
        {
            get { return this.measureFrame; }
            set { this.measureFrame = value; }
        }

        /// <summary>
        ///     Count of image tiles in x direction
        /// </summary>
        public int CountX { get; set; }

        /// <summary>
        ///     Count of image tiles in y direction
        /// </summary>
        public int CountY { get; set; }

        /// <summary>
        ///     X position of the image in display Regions, depends on zoom
        /// </summary>
        public int RoiLeft { get; set; }

        /// <summary>
        ///     Y position of the image in display Regions, depends on zoom
        /// </summary>
        public int RoiTop { get; set; }

        /// <summary>
        ///     Width in display Regions, depends on zoom in explicit scaling and doesn't depend in fit to window (w/o zoom) mode
        /// </summary>
        public int RoiWidth { get; set; }

        /// <summary>
        ///     Height in display Regions, depends on zoom in explicit scaling mode and doesn't depend in fit to window (w/o zoom) mode
        /// </summary>
        public int RoiHeight { get; set; }

        int RoiRight { get; set; }

        int RoiBottom { get; set; }

        int TileWidth { get; set; }

        int TileHeight { get; set; }

        /// <summary>
        /// FrameTile class object at a tile position
        /// </summary>
        /// <param name="y">tile row</param>
        /// <param name="x">tile column</param>
        public FrameTile this[int y, int x]
        {
            get
            {
                // Any row or column outside the grid yields null rather than an exception, and the
                // contour step relies on this for points past the last tile.
                if (x < 0 || CountX <= x || y < 0 || CountY <= y)
                {
                    return null;
                }

                return this.frameTiles[y, x];
            }
        }

        /// <summary>
        ///     Return a list of FrameTile objects that are involved by the measure frame
        /// </summary>
        /// <returns></returns>
        public List<FrameTile> GetTiles()
        {
            // Because the chord step gives every tile chords, after construction this returns
            // every tile created whenever TileHeight + 2 * overlap is positive.
            List<FrameTile> tiles = new List<FrameTile>();
            for (int i = 0; i < this.frameTilesList.Count; i++)
            {
                FrameTile tile = this.frameTilesList[i];
                if (tile.HasFrame)
                {
                    tiles.Add(tile);
                }
            }

            return tiles;
        }

        #region Step 1 Generate chords of frame arrangements

        /// <summary>
        ///     Chords are created for every tile covering the full tile including the overlap, so all tile borders
        ///     are measured and nothing has to be created afterwards.
        /// </summary>
        private void CreateFrameChords()
        {
            // Use full image tile (plus overlap) for Chord list, all tile borders are measured
            int w = TileWidth;
            // Every tile gets one chord per padded row, starting at 0 and spanning the padded
            // width, so the whole padded tile counts as frame whatever the frame's shape. The size
            // comes from the collection's TileWidth and TileHeight, not from each tile; with
            // TileWidth 256, TileHeight 128 and overlap 2 that is 132 chords of length 260.
            int xs = w + 2 * this.overlap;
            int h = TileHeight + 2 * this.overlap;
            for (int ty = 0; ty < this.CountY; ty++)
            {
                for (int tx = 0; tx < this.CountX; tx++)
                {
                    var tile = this[ty, tx]; // get frame tile
                    if(tile != null)
                    {
                        for (int l = 0; l < h; l++)
                        {
                            var chords = tile.Chords;
                            Chord chord = new Chord(l, 0, xs);
                            // The same chord goes into both the harp and the list, which keeps the
                            // two in step.
                            tile.ChordHarp.Add(l, 0, xs);

                            chords.Add(chord);
                        }
                    }
                }
            }
        }

        #endregion Step 1 (Chord extraction from frame (trace or recalculation of frame chords)

        #region Step 2 Generate Contour chords

        /// <summary>
        ///    Sets the inner contour coordinates of the frame region into the contour harps of the tiles
        /// </summary>
        private void CreateFrameContour()
        {
            // Pass 0 reads the frame region itself and passes 1 to Count read the region's item at
            // k - 1, so there are Count + 1 passes.
            int cc = this.frameRegion.Count + 1;
            for (int k = 0; k < cc; k++)
            {
                Point32[] outerCoordinates;

                if (k == 0)
                {
                    outerCoordinates = this.frameRegion.GetInnerCoordinates();
                }
                else
                {
                    outerCoordinates = this.frameRegion[k - 1].GetInnerCoordinates();
                }

                // A missing coordinate array ends the whole method, so any later items are not
                // processed.
                if (outerCoordinates == null)
                {
                    return;
                }

                ChordListHarp tileHarp = null;
                FrameTile tileLast = null;
                // The ROI bounds are inclusive, and points outside them are dropped.
                int startClipX = RoiLeft;
                int startClipY = RoiTop;
                int endClipX = RoiRight;
                int endClipY = RoiBottom;
                int h1 = TileHeight;
                int w1 = TileWidth;
                int nn = outerCoordinates.Length;
                for (int m = 0; m < nn; m++)
                {
                    Point32 p = outerCoordinates[m];
                    int y1 = p.Y;
                    if (y1 >= startClipY && y1 <= endClipY)
                    {
                        int x1 = p.X;
                        if (x1 >= startClipX && x1 <= endClipX)
                        {
                            // Points are moved into ROI coordinates, then integer division picks
                            // the tile and subtraction gives the position within it: with RoiLeft
                            // 10 and TileWidth 100, x 215 becomes 205, which is tile column 2 at x
                            // 5.
                            x1 -= startClipX;
                            y1 -= startClipY;
                            int tx1 = x1 / w1;
                            int ty1 = y1 / h1;

                            // The indexer returns null for a row or column past the grid, so such
                            // points are skipped.
                            FrameTile tile = this[ty1, tx1];
                            if (tile != null)
                            {
                                x1 -= tx1 * w1;
                                y1 -= ty1 * h1;
                                // The harp of the last tile used is kept so that consecutive
                                // points in the same tile skip the lookup; each point is passed to
                                // SetAndMerge on that tile's contour harp.
                                if (tileLast == tile)
                                {
                                    tileHarp.SetAndMerge(x1, y1);
                                }
                                else
                                {
                                    tileHarp = tile.ContourHarp;
                                    tileHarp.SetAndMerge(x1, y1);
                                    tileLast = tile;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion Step 2 Generate Contour chords
    }
}
