/*
 * Divides a measure frame's region of interest into a grid of overlapping tiles and hands each
 * tile its share of the frame's chords and contour points, in tile-local coordinates. A
 * constructor picks the region of interest and the tile collection. Initialize then builds one
 * FrameTile1 per image tile and keeps it both in a [y, x] grid and in a list.
 * CreateFrameChordAndContourHarps builds lookup tables with TileChordItem.FillFrameItems that map
 * every roi-relative column and row to at most two tiles and the offset inside each.
 * CreateFrameChordHarp uses those tables to cut chords into per-tile runs, and
 * CreateFrameContourHarp uses them to place contour points. GetTiles then returns only the tiles
 * that received chords.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Processing
{
  /// <summary>
  /// FrameTiles specify a set of tiles-items extending into a processed frame and a border region around it.
  /// </summary>
  /// <remarks>
  /// The construction process is the following:
  /// 1. The Chord-Harps as shapes from ProcFrame are clipped against the clip rectangle.
  ///    If the resulting shape is empty, no tiles are ready for the frame. If not, the
  ///    bounding rectangle from the framechords defines the region to be analyzed.
  /// 2. A bounding rectangle is created acting as ROI for tiled analysis and it is finally split
  ///    into tiles objects.
  /// 3. For each processing framechord, a list of tiles-objects is constructed. Then, each tile
  ///    in the shape list is assigned the resulting shape crop for the actual tile geometry.
  /// 4. Then, the Contour-Harps from ProcFrame are clipped against the tiles defining shapes for
  ///    each tile. All tiles hosting signals will be forced to be analyzed. The complete frame
  ///    contour is just the sum of all contour harps from all tiles.
  /// </remarks>
  internal class FrameTiles1
    {
        #region Fields
        /// <summary>Representation of splitted tiles</summary>
        private FrameTile1[,] frameTiles;

        /// <summary>List representation of splitted tiles.</summary>
        private List<FrameTile1> frameTilesList;

        /// <summary>Contain proc frame information as a reference here.</summary>
        private MeasureFrame measureFrame;

        /// <summary>Overlap of interest</summary>
        private int overlap;

        /// <summary>
        /// Set to twice the overlap in Initialize, and used as the margin by which the
        /// analyse-region bounds are widened when the frame spans more than one tile.
        /// </summary>
        private int maxParticleSize;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public FrameTiles1
            (
            MeasureFrame measureFrame,      // Old Procframe
            Int32Rect clipRect,             // Software_Region
            long tileSize,                  // Particle_Tilesiz
            int overlap,                    // Overlap zwischen den einzelnen Analysis-Tiles, in Pixeln
            bool isInteractive              // Interactively true/false            
            )
        {
            // The roi is chosen in stages, and each later stage overrides the earlier ones. With
            // IsFrameInsideOn, a non-empty measureFrame.Roi wins over the analyse-region bounds.
            // An empty result falls back to the analyse-region bounds. An interactive call takes
            // measureFrame.Roi even when it is empty.
            Int32Rect roi = Int32Rect.Empty;
            if (measureFrame.IsFrameInsideOn == true)
            {
                if (measureFrame.AnalyzeRegion != null)
                {
                    roi = measureFrame.AnalyzeRegion.GetBoundingRectangleInteger();
                    // tileSize is compared with the clip rectangle's area here. Only when that
                    // area reaches tileSize are the analyse-region bounds widened by 2 * overlap
                    // through Common.Inflate with clipRect.
                    bool larger = clipRect.Width * clipRect.Height >= tileSize;
                    if (larger == true)
                    {
                        int inflate = 2 * overlap;
                        roi = Common.Inflate(roi, clipRect, inflate);
                    }
                    else
                    {
                        Int32Rect proc = measureFrame.Roi;
                        if (proc.IsEmpty == false)
                        {
                            roi = measureFrame.Roi;
                        }
                    }
                }

                // Immer Analayze-Rect von Frame nehmen
                if (measureFrame.Roi.IsEmpty == false)
                {
                    // This replaces whatever the branch above chose, so the analyse-region bounds
                    // and their inflation only last while measureFrame.Roi is empty.
                    roi = measureFrame.Roi;
                }
            }

            if (roi.IsEmpty == true)
            {
                if (measureFrame.AnalyzeRegion != null)
                {
                    roi = measureFrame.AnalyzeRegion.GetBoundingRectangleInteger();
                }
            }

            // Applied last, so in interactive mode none of the roi choices above have any effect.
            if (isInteractive == true)
            {
                roi = measureFrame.Roi;
            }

            // The grid over roi is produced by AnalysisImageTileCollection in Image2dTileMode.Size
            // with tileSize; Initialize reads its counts, tile size and roi bounds back.
            AnalysisImageTileCollection tiles = new AnalysisImageTileCollection
                (CyriTix.Primitives.Image2dTileMode.Size,
                 roi, tileSize);

            // Intialize with calculated tiles
            this.Initialize(measureFrame, clipRect, tiles, overlap);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FrameTiles1(MeasureFrame measureFrame,
            Int32Rect clipRect,
            AnalysisImageTileCollection imageTilesColl,
            int overlap)
        {
            // Takes the given tile collection as it is and skips the roi selection done by the
            // other constructor.
            this.Initialize(measureFrame, clipRect, imageTilesColl, overlap);
        }
        #endregion

        #region Methode

        /// <summary>
        /// Initializes the frame tiles for the given measure frame.
        /// </summary>
        /// <param name="measureFrame">ProceFrame instance</param>
        /// <param name="clipRect">Build rectangle of tiles within this clipRect rectangle</param>
        /// <param name="imageTilesColl">Specifies the tile collection instance of image tiles which defines the analyzable frame by analyze region.</param>
        /// <param name="overlap">Overlap of interest for tiles for particle boundary handling</param>
        private void Initialize(MeasureFrame measureFrame,
            Int32Rect clipRect,
            AnalysisImageTileCollection imageTilesColl,
            int overlap)
        {
            // The field must be set first, because the null check below reads it through
            // this.measureFrame.
            this.MeasureFrame = measureFrame;
            this.overlap = overlap;
            this.maxParticleSize = 2 * this.overlap;

            // Without an analyse region the grid and list stay null and CountX/CountY stay 0, so
            // the indexer returns null everywhere and GetTiles returns an empty list.
            if (this.measureFrame.AnalyzeRegion == null)
            {
                return;
            }

            this.CountX = imageTilesColl.CountX;
            this.CountY = imageTilesColl.CountY;

            this.RoiLeft = imageTilesColl.RoiLeft;
            this.RoiTop = imageTilesColl.RoiTop;
            this.RoiWidth = imageTilesColl.RoiWidth;
            this.RoiHeight = imageTilesColl.RoiHeight;
            // RoiRight and RoiBottom are inclusive; a roi at left 10 with width 100 ends at column
            // 109.
            this.RoiRight = RoiLeft + RoiWidth - 1;
            this.RoiBottom = RoiTop + RoiHeight - 1;

            // Indexed [row, column], the same order as this[y, x].
            this.frameTiles = new FrameTile1[CountY, CountX]; // Multidimensional array [y][x]
            this.frameTilesList = new List<FrameTile1>();

            // Create frameTilesList representation and set up frameTiles
            for (int i = 0; i < imageTilesColl.Count; i++)
            {
                AnalysisImageTile br = imageTilesColl[i];
                FrameTile1 ft = new FrameTile1(br, clipRect, overlap);
                frameTilesList.Add(ft);

                int indexX = br.IndexX;
                int indexY = br.IndexY;

                // The grid position comes from the image tile's own IndexX/IndexY, not from its
                // place in the collection, so list order and grid layout are independent.
                this.frameTiles[indexY, indexX] = ft;
            }

            // These must be set before CreateFrameChordAndContourHarps, which builds its lookup
            // tables and run widths from them.
            this.TileWidth = imageTilesColl.TileWidth;
            this.TileHeight = imageTilesColl.TileHeight;

            // Create TileChordHarp as part of a tiles for the frame
            CreateFrameChordAndContourHarps(clipRect);
        }

        /// <summary>
        /// Measureframe
        /// </summary>
        internal Zenlelio.Micro.Analyzing.Regions.MeasureFrame MeasureFrame
        {
          get { return this.measureFrame; }
          set { this.measureFrame = value; }
        }

        /// <summary>
        /// CountX
        /// </summary>
        public int CountX { get; set; }

        /// <summary>
        /// CountY
        /// </summary>
        public int CountY { get; set; }

        /// <summary>
        /// RoiLeft
        /// </summary>
        public int RoiLeft { get; set; }

        /// <summary>
        /// RoiTop
        /// </summary>
        public int RoiTop { get; set; }

        /// <summary>
        /// RoiWidth
        /// </summary>
        public int RoiWidth { get; set; }

        /// <summary>
        /// RoiHeight
        /// </summary>
        public int RoiHeight { get; set; }

        /// <summary>
        /// Roi
        /// </summary>
        public Int32Rect Roi
        {
            // Built anew from the four roi properties on every read.
            get { return new Int32Rect(this.RoiLeft, this.RoiTop, this.RoiWidth, this.RoiHeight); }
        }

        /// <summary>
        /// RoiRight
        /// </summary>
        private int RoiRight
        {
            get;
            set;
        }

        /// <summary>
        /// RoiBottom
        /// </summary>
        private int RoiBottom
        {
            get;
            set;
        }

        /// <summary>
        /// TileWidth
        /// </summary>
        private int TileWidth { get; set; }

        /// <summary>
        /// TileHeight
        /// </summary>
        private int TileHeight { get; set; }

        /// <summary>
        /// Indexer
        /// </summary>
        public FrameTile1 this[int y, int x]
        {
            get
            {
                // Any position outside CountX by CountY yields null instead of throwing.
                if (x < 0 || CountX <= x || y < 0 || CountY <= y)
                {
                    return null;
                }

                return this.frameTiles[y, x];
            }
        }

        /// <summary>
        /// Get frame tiles as list.
        /// </summary>
        public List<FrameTile1> GetTiles()
        {
            List<FrameTile1> tiles = new List<FrameTile1>();
            if (this.frameTilesList == null)
            {
                return tiles;
            }

            for (int i = 0; i < frameTilesList.Count; i++)
            {
                // check if tile contains data
                FrameTile1 ft = this.frameTilesList[i];
                // Tiles that received no chords are left out, so the returned list can be shorter
                // than the grid.
                if (ft.IsChordHarpEmpty == true)
                {
                    continue;
                }

                tiles.Add(ft);
            }

            return tiles;
        }

        /// <summary>
        /// For this frame CountX x CountY tiles will be created. Afterwards the frame
        /// is split into Chord-Harp and Contour-Harp between all tiles.
        /// </summary>
        private void CreateFrameChordAndContourHarps(Int32Rect clipRect)
        {
            int totalsizeX = this.RoiWidth;
            int totalsizeY = this.RoiHeight - 1;

            // Create tile Chord-Items for both X and Y positions for Frame-Chord-Harp
            TileChordItem[] frameItemsX = new TileChordItem[totalsizeX + 2 * overlap + 1];
            // Table lengths add 2 * overlap + 1 spare entries; for example, RoiWidth 200 with
            // overlap 10 gives 221 column entries.
            TileChordItem[] frameItemsY = new TileChordItem[ totalsizeY + 2 * overlap + 1];
          
            // Both tables use roi-relative coordinates: entry 0 is the roi's left column or top
            // row.
            TileChordItem.FillFrameItems(frameItemsX, this.CountX, this.TileWidth, overlap, totalsizeX);
            TileChordItem.FillFrameItems(frameItemsY, this.CountY, this.TileHeight, overlap, totalsizeY);

            Region2d ar = this.MeasureFrame.AnalyzeRegion;
            if (this.MeasureFrame.IsFrameInsideOn == true)
            {
                // With a single tile, the chords of a plain rectangle covering measureFrame.Roi
                // are added with addInside false and supply the contour. The analyse region's own
                // chords are then added with addInside true.
                if (this.frameTilesList.Count == 1)
                {
                    Region2d tr = new Region2d();
                    tr.SetRectangle(this.measureFrame.Roi);
                    this.CreateFrameChordHarp(tr, frameItemsX, frameItemsY, false);
                    this.CreateFrameContourHarp(tr, clipRect, frameItemsX, frameItemsY);
                    this.CreateFrameChordHarp(ar, frameItemsX, frameItemsY, true);
                    return;
                }

                // With several tiles, the rectangle is the analyse-region bounds widened by
                // maxParticleSize. With overlap 16 that is 32 pixels, passed to Common.Inflate
                // together with clipRect. The same three steps follow as in the single-tile case.
                Int32Rect framehull = ar.GetBoundingRectangleInteger();
                framehull = Common.Inflate(framehull, clipRect, maxParticleSize);
                Region2d hr = new Region2d();
                hr.SetRectangle(framehull);
                this.CreateFrameChordHarp(hr, frameItemsX, frameItemsY, false);
                this.CreateFrameContourHarp(hr, clipRect, frameItemsX, frameItemsY);
                this.CreateFrameChordHarp(ar, frameItemsX, frameItemsY, true);
                return;
            }

            // Without IsFrameInsideOn, the analyse region itself supplies both chords and contour,
            // and addInside stays false.
            this.CreateFrameChordHarp(ar, frameItemsX, frameItemsY, false);
            this.CreateFrameContourHarp(ar, clipRect, frameItemsX, frameItemsY);
        }

        /// <summary>
        /// Split the region into chord-harps and clip them against the tiles. 
        /// </summary>
        private void CreateFrameChordHarp(
            Region2d frameRegion,
            TileChordItem[] frameItemsX,
            TileChordItem[] frameItemsY, 
            bool addInside)
        {
            // Get all chords
            Chord[] chs = frameRegion.GetChords();
            // A region without chords adds nothing to any tile.
            if (chs == null)
            {
                return;
            }

            int roiLeft = this.RoiLeft;
            int roiTop = this.RoiTop;
            // The right bound is made exclusive, matching xc2 = X + Length, which is one past the
            // chord's last pixel.
            int roiRight = this.RoiRight + 1;
            int roiBottom = this.RoiBottom;
            // Width of a tile including overlap on both sides; a run from a local start to the
            // tile's right edge is tileWidth minus that start.
            int tileWidth = this.TileWidth + 2 * overlap;
            int tileHeight = this.TileHeight;

            int count = chs.Length;
            for (int ic = 0; ic < count; ic++)
            {
                Chord ch = chs[ic];
                int y = ch.Y;
                int xc = ch.X;
                int xc2 = xc + ch.Length;
                
                // Ignore really smalls in any case.
                if (ch.Length <= 1)
                {
                    // Chords of length 0 or 1 never reach a tile.
                    continue; 
                }

                // Check if this chord is inside the frame region.
                if (y < roiTop || roiBottom < y)
                {
                    continue;
                }

                // Only chords that stick out horizontally are passed to Common.Intersect, which
                // narrows xc and xc2 by reference; a chord with no part inside is dropped.
                if (roiLeft  > xc || xc2 > roiRight)
                {
                    bool intersect = Common.Intersect(ref xc, ref xc2, roiLeft, roiRight);
                    if (intersect == false)
                    {
                        continue;
                    }
                }

                // Moves the chord into roi-relative coordinates, the origin used by the
                // frameItemsX and frameItemsY tables.
                y = y - roiTop;
                xc = xc - roiLeft;
                xc2 = xc2 - roiLeft;

                // A row lying in an overlap band maps to two tile rows. The loop adds the chord to
                // each, with that row's own local y as tv.
                TileChordItem citemsY = frameItemsY[y];
                for (int k = 0; k < citemsY.count; k++)
                {
                    int index = citemsY.GetTileIndex(k);
                     
                    int tv = citemsY.GetValue(k);

                    TileChordItem citemsx0 = frameItemsX[xc];
                    // The end is looked up at the last pixel, xc2 - 1, because xc2 is exclusive.
                    TileChordItem citemsx2 = frameItemsX[xc2 - 1]; // end

                    int tile0 = citemsx0.GetTileIndex(0);
                    int tile1 = citemsx0.GetTileIndex(1);

                    int tile20 = citemsx2.GetTileIndex(0);
                    int tile21 = citemsx2.GetTileIndex(1);

                    int xx0 = citemsx0.GetValue(0);
                    int xx1 = citemsx0.GetValue(1);

                    // Adding 1 turns the last pixel's local offset back into an exclusive end for
                    // the run length.
                    int xx20 = citemsx2.GetValue(0) + 1;
                    int xx21 = citemsx2.GetValue(1) + 1;

                    FrameTile1 tile;
                    // The branches differ by how many tiles cover the first and the last pixel.
                    // The start tile gets a run from its local start to its right edge, every tile
                    // in between gets the full tileWidth, and the end tile gets a run from 0 to
                    // its local end. Add receives the local row, the local start and the run
                    // length.
                    if (citemsx0.count == 2)
                    {
                        if (citemsx2.count == 2)
                        {
                            if (tile1 == tile21)
                            {
                                tile = this[index, tile0];
                                tile.Add(tv, xx0, tileWidth - xx0, addInside);

                                tile = this[index, tile1];
                                tile.Add(tv, xx1, xx20 - xx1, addInside);

                                tile = this[index, tile21];
                                tile.Add(tv, 0, xx21, addInside);
                            }
                            else
                            {
                                if (tile1 < tile21)
                                {
                                    tile = this[index, tile0];
                                    tile.Add(tv, xx0, tileWidth - xx0, addInside);

                                    tile = this[index, tile1];
                                    tile.Add(tv, xx1, (tile1 == tile20 ? xx20 : tileWidth) - xx1, addInside);

                                    // Tiles strictly between the start and end tiles are crossed
                                    // completely.
                                    for (int j = tile1 + 1; j < tile20; j++)
                                    {
                                        tile = this[index, j];
                                        tile.Add(tv, 0, tileWidth, addInside);
                                    }

                                    if (tile1 < tile20)
                                    {
                                        tile = this[index, tile20];
                                        tile.Add(tv, 0, xx20, addInside);
                                    }

                                    tile = this[index, tile21];
                                    tile.Add(tv, 0, xx21, addInside);
                                }
                            }
                        }
                        else if (citemsx2.count == 1)
                        {
                            if (tile1 == tile20)
                            {
                                tile = this[index, tile0];
                                tile.Add(tv, xx0, tileWidth - xx0, addInside);

                                tile = this[index, tile1];
                                tile.Add(tv, xx1, xx20 - xx1, addInside);
                            }
                            else
                            {
                                if (tile1 < tile20)
                                {
                                    tile = this[index, tile0];
                                    tile.Add(tv, xx0, tileWidth - xx0, addInside);

                                    tile = this[index, tile1];
                                    tile.Add(tv, xx1, tileWidth - xx1, addInside);

                                    for (int j = tile1 + 1; j < tile20; j++)
                                    {
                                        tile = this[index, j];
                                        tile.Add(tv, 0, tileWidth, addInside);
                                    }

                                    if (tile1 <= tile20)
                                    {
                                        tile = this[index, tile20];
                                        tile.Add(tv, 0, xx20, addInside);
                                    }
                                }
                            }
                        }
                    }
                    else if (citemsx0.count == 1)
                    {
                        if (citemsx2.count == 2)
                        {
                            if (tile0 == tile20)
                            {
                                tile = this[index, tile0];
                                tile.Add(tv, xx0, xx20 - xx0, addInside);

                                tile = this[index, tile21];
                                tile.Add(tv, 0, xx21, addInside);
                            }
                            else
                            {
                                if (tile0 < tile20)
                                {
                                    tile = this[index, tile0];
                                    tile.Add(tv, xx0, tileWidth - xx0, addInside);

                                    for (int j = tile0 + 1; j < tile20; j++)
                                    {
                                        tile = this[index, j];
                                        tile.Add(tv, 0, tileWidth, addInside);
                                    }

                                    if (tile0 <= tile20)
                                    {
                                        tile = this[index, tile20];
                                        tile.Add(tv, 0, xx20, addInside);
                                    }

                                    tile = this[index, tile21];
                                    tile.Add(tv, 0, xx21, addInside);
                                }
                            }
                        }
                        else if (citemsx2.count == 1)
                        {
                            // Example with TileWidth 100 and overlap 10, so tileWidth 120, for a
                            // chord covering roi-relative columns 30 to 249. Column 30 lies only
                            // in tile 0 at offset 40, and column 249 only in tile 2 at offset 59,
                            // so xx20 is 60. Tile 0 gets (40, 80), tile 1 gets (0, 120) and tile 2
                            // gets (0, 60).
                            if (tile0 == tile20)
                            {
                                tile = this[index, tile0];
                                tile.Add(tv, xx0, xx20 - xx0, addInside);
                            }
                            else
                            {
                                tile = this[index, tile0];
                                tile.Add(tv, xx0, tileWidth - xx0, addInside);

                                for (int j = tile0 + 1; j < tile20; j++)
                                {
                                    tile = this[index, j];
                                    tile.Add(tv, 0, tileWidth, addInside);
                                }

                                if (tile0 < tile20)
                                {
                                    tile = this[index, tile20];
                                    tile.Add(tv, 0, xx20, addInside);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Split the region contour into chord-harps and clip them against the tiles. 
        /// </summary>
        private void CreateFrameContourHarp(
            Region2d frameRegion,
            Int32Rect clipRect,
            TileChordItem[] frameItemsX,
            TileChordItem[] frameItemsY)
        {
            // Contours auf Frame Limits Einstellen.
            int roiLeft = this.RoiLeft;
            int roiTop = this.RoiTop;
            int roiRight = this.RoiRight;
            int roiBottom = this.RoiBottom;

            // The frame roi goes through Common.Inflate with margin 0 and clipRect before it
            // serves as the point filter.
            Int32Rect roir = new Int32Rect(this.RoiLeft, this.RoiTop, this.RoiWidth, this.RoiHeight);
            roir = Common.Inflate(roir, clipRect, 0);

            roiLeft = roir.X;
            roiTop = roir.Y;
            // Unlike RoiRight and RoiBottom, these bounds are left + width and top + height, one
            // past the last column and row.
            roiRight = roiLeft + roir.Width;
            roiBottom = roiTop + roir.Height;

            Int32Rect procRect = this.MeasureFrame.Roi;
            bool ncp = false;
            // When the measure frame's Roi differs from clipRect, both ranges are narrowed to it;
            // if either range does not overlap, no contour is placed at all.
            if (procRect.Equals(clipRect) == false)
            {
                ncp = true;
                bool intersect = Common.Intersect(ref roiLeft, ref roiRight, procRect.X, procRect.X + procRect.Width);
                if (intersect == false)
                {
                    return;
                }

                intersect = Common.Intersect(ref roiTop, ref roiBottom, procRect.Y, procRect.Y + procRect.Height);
                if (intersect == false)
                {
                    return;
                }
            }

            // Pass 0 takes the region's own inner coordinates, and each following pass takes those
            // of frameRegion[ic - 1].
            int count = frameRegion.Count + 1;
            for (int ic = 0; ic < count; ic++)
            {
                Point32[] edges;
                if (ic == 0)
                {
                    edges = frameRegion.GetInnerCoordinates();
                }
                else
                {
                    edges = frameRegion[ic - 1].GetInnerCoordinates();
                }

                if (edges == null)
                {
                    // This contour can't contribute to the shape (entirely
                    // outside of roi)
                    return;
                }

                ChordListHarp clh = null;

                int count2 = edges.Length;
                for (int j = 0; j < count2; j++)
                {
                    Point32 edge = edges[j];
                    int y = edge.Y;
                    int x = edge.X;

                    // In this mode points on the bounds are dropped as well: with roiLeft 100, a
                    // point at x = 100 is skipped here but kept in the other branch.
                    if (ncp == true)
                    {
                      
                        if (y <= roiTop || roiBottom <= y)
                        {
                            continue;
                        }

                        if (x <= roiLeft || roiRight <= x)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (y < roiTop || roiBottom < y)
                        {
                            continue;
                        }

                        if (x < roiLeft || roiRight < x)
                        {
                            continue;
                        }
                    }

                    x = x - roiLeft;
                    y = y - roiTop;

                    // Rows beyond the row table are skipped.
                    if (frameItemsY.Length <= y)
                    {
                        continue;
                    }

                    // Each covering tile row and each covering tile column gets the point, so a
                    // point in a corner overlap can reach up to four tiles. It is merged into each
                    // tile's ContourHarp with that tile's local x and y.
                    TileChordItem ySitems = frameItemsY[y];
                    for (int k = 0; k < ySitems.count; k++)
                    {
                        int tv = ySitems.GetTileIndex(k);
                        int yv = ySitems.GetValue(k);

                        TileChordItem xItems = frameItemsX[x];

                        if (xItems.count >= 1)
                        {
                            int xtile0 = xItems.GetTileIndex(0);
                            int xx0 = xItems.GetValue(0);
                            FrameTile1 tile0 = this[tv, xtile0];

                            clh = tile0.ContourHarp;
                            clh.SetAndMerge(xx0, yv);
                        }

                        if (xItems.count >= 2)
                        {
                            int xtile1 = xItems.GetTileIndex(1);
                            int xx1 = xItems.GetValue(1);
                            FrameTile1 tile1 = this[tv, xtile1];

                            clh = tile1.ContourHarp;
                            clh.SetAndMerge(xx1, yv);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Helper class TileChordItem
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{GetDebugText()}")]
        private struct TileChordItem
        {
            //// Data

            /// <summary>X0</summary>
            public int x0;

            /// <summary>ITile0</summary>
            public int itile0;

            /// <summary>X1</summary>
            public int x1;

            /// <summary>ITile1</summary>
            public int itile1;

            /// <summary>Count</summary>
            public int count;

            //// Getter

            /// <summary>
            /// Get tile index
            /// </summary>
            public int GetTileIndex(int index)
            {
                // Any index other than 0 reads the second slot; count tells whether that slot was
                // filled.
                int i = index;
                switch (i)
                {
                    case 0: return this.itile0;
                    default:
                    case 1: return this.itile1;
                }
            }

            /// <summary>
            /// Get value
            /// </summary>
            public int GetValue(int index)
            {
                int i = index;
                switch (i)
                {
                    case 0: return this.x0;
                    default:
                    case 1: return this.x1;
                }
            }
            //// Setter

            /// <summary>
            /// Add value
            /// </summary>
            public void Add(int itile, int value)
            {
                // Slots fill in call order, first slot 0 and then slot 1; a third Add is ignored
                // and count stays at 2. FillFrameItems visits tiles in ascending order, so slot 0
                // holds the lower tile index.
                switch (count)
                {
                    case 0:
                        {
                            x0 = value;
                            itile0 = itile;
                            count++;
                            return;
                        }

                    case 1:
                        {
                            x1 = value;
                            itile1 = itile;
                            count++;
                            return;
                        }

                    default:
                        {
                            return;
                        }
                }
            }

            //// Operations

            /// <summary>
            /// Static functions to fill TileChordItems.
            /// </summary>
            public static void FillFrameItems(TileChordItem[] frameItems,
                int tileCount,
                int tileSize,
                int overlap,
                int totalsize)
            {
                // First clear all
                for (int i = 0; i < frameItems.Length; i++)
                {
                    // Add goes by count, so resetting count alone makes filling restart at slot 0.
                    frameItems[i].count = 0;
                }

                // now go through all defined tiles
                int tilesSize = tileCount * tileSize;
                // Declared outside the loop because after the last tile it holds the position just
                // past that tile's overlapped end, where the fill below starts.
                int x = 0;
                for (int i = 0; i < tileCount; i++)
                {
                    int xii = i * tileSize;

                    // Each tile covers overlap positions before its start and overlap positions
                    // after its end; negative positions are skipped.
                    x = xii - overlap;
                    for (; x < xii + tileSize + overlap; x++)
                    {
                        if (x < 0)
                        {
                            continue;
                        }

                        // Offset inside the overlapped tile, from 0 to tileSize + 2 * overlap - 1.
                        // With tileSize 100 and overlap 10, position 95 gives tile 0 offset 105
                        // and tile 1 offset 5.
                        int off = x - xii + overlap;
                        // Positions at or beyond tilesSize + overlap are not filled by this loop.
                        if (x >= tilesSize + overlap)
                        {
                            break;
                        }

                        frameItems[x].Add(i, off);
                    }
                }

                // fill rest
                int tile = frameItems[x - 1].GetTileIndex(0);
                // Positions from there up to totalsize repeat the first entry of the last filled
                // position. With two tiles of 100, overlap 10 and totalsize 230, positions 210 to
                // 229 map to tile 1 at offset 119.
                int xv = frameItems[x - 1].GetValue(0);

                for (; x < totalsize; x++)
                {
                    frameItems[x].Add(tile, xv);
                }
            }

            /// <summary>Helper for debugging</summary>
            private string GetDebugText()
            {
                // Produces the text shown by the DebuggerDisplay attribute, listing each filled
                // slot as offset(tile).
                string text = string.Empty;
                switch (this.count)
                {
                    case 1:
                        {
                            text = string.Format("FrameItem: {0}({1})", this.x0, this.itile0);
                            break;
                        }

                    case 2:
                        {
                            text = string.Format("FrameItem: {0}({1}), {2}({3})", this.x0, this.itile0, this.x1, this.itile1);
                            break;
                        }

                    default:
                        {
                            text = string.Format("FrameItem: -");
                            break;
                        }
                }

                return text;
            }
        }
    }
}
