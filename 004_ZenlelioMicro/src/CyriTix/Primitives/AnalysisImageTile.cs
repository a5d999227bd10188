/*
 * Cuts a region of interest into a row-major grid of rectangular tiles for piecewise image
 * analysis. The collection derives a square tile side from a pixel budget, evens it out over the
 * ROI and reshapes it according to the tile mode. It then splits each axis into start/size runs
 * and creates one tile per pair. Each tile records its grid position and which of its four
 * neighbours exist. SubDivide hands contiguous runs of tiles to separate workers as independent
 * collections. Each tile owns its own chord list and region set, filled by later processing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Analyzing.Regions;
using System.Diagnostics;

namespace CyriTix.Primitives {
    /// <summary>
    /// The debugger shows position, size and a four-letter neighbour mask, with a space for each
    /// missing neighbour.
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal class AnalysisImageTile {
        public Int32Rect Rect;
        private int indexX;
        private int indexY;
        private int countX;
        private int countY;
        /// <summary>
        /// Bit flags for which grid neighbours exist, set by the owning collection.
        /// </summary>
        private TileNeighborCodes neighbors;
        private List<Chord> chords = new List<Chord>();
        private Regions2d regions = new Regions2d();

        public AnalysisImageTile(int left, int top, int width, int height) {
            this.Rect.X = left;
            this.Rect.Y = top;
            this.Rect.Width = width;
            this.Rect.Height = height;
            this.indexX = 0;
            this.indexY = 0;
            this.countX = 1;
            this.countY = 1;
        }

        public AnalysisImageTile(int left, int top, int width, int height,
            int indexX, int indexY, int countX, int countY) {
            this.Rect.X = left;
            this.Rect.Y = top;
            this.Rect.Width = width;
            this.Rect.Height = height;
            this.indexX = indexX;
            this.indexY = indexY;
            this.countX = countX;
            this.countY = countY;           
        }

        /// <summary>
        /// Copies geometry, grid position and neighbour flags but not the offsets. The copy starts
        /// with its own empty chord list and region set from the field initializers.
        /// </summary>
        public AnalysisImageTile(AnalysisImageTile src) {
            Rect = src.Rect;
            indexX = src.IndexX;
            indexY = src.IndexY;
            countX = src.CountX;
            countY = src.CountY;
            neighbors = src.Neighbors;
        }

        /// <summary>
        /// Leaves both grid indices and both counts at 0, unlike the rectangle constructor, which
        /// describes a 1 by 1 grid.
        /// </summary>
        public AnalysisImageTile(System.Windows.Int32Rect src) {
            Rect = src;
        }

        public List<Chord> Chords {
            get {
                return chords;
            }
        }

        public Regions2d Regions
        {
            get
            {
                return regions;
            }
        }

        [System.Diagnostics.Contracts.Pure]
        public int Width {
            get {
                return this.Rect.Width;
            }
        }

        public TileNeighborCodes Neighbors {
            get {
                return neighbors;
            }
        }

        [System.Diagnostics.Contracts.Pure]
        public int Height {
            get {
                return this.Rect.Height;
            }
        }

        /// <summary>
        /// Give the index of the x coordinate
        /// </summary>
        public int IndexX {
            get {
                return this.indexX;
            }
        }

        /// <summary>
        /// Gives the index of the y coordinate
        /// </summary>
        public int IndexY {
            get {
                return this.indexY;
            }
        }

        /// <summary>
        /// Gives the count of tiles on the x axis
        /// </summary>
        public int CountX {
            get {
                return this.countX;
            }
        }

        /// <summary>
        /// Gives the count of tiles on the y axis
        /// </summary>
        public int CountY {
            get {
                return this.countY;
            }
        }

        public int OffsetX { get; set; }

        public int OffsetY { get; set; }

        /// <summary>
        /// Flags are only ever added; nothing in this class clears them.
        /// </summary>
        public void SetNeighbor(TileNeighborCodes code) {
            this.neighbors |= code;
        }

        public bool HasNeighbor(TileNeighborCodes code) {
            return (this.neighbors & code) != 0;
        }

        private string GetDebugText()
        {
            string neighbors = string.Empty;
            neighbors += HasNeighbor(TileNeighborCodes.S) ? "S" : " ";
            neighbors += HasNeighbor(TileNeighborCodes.W) ? "W" : " ";
            neighbors += HasNeighbor(TileNeighborCodes.N) ? "N" : " ";
            neighbors += HasNeighbor(TileNeighborCodes.E) ? "E" : " ";
            return string.Format("Tile: ({0}, {1}), ({2}, {3}) + {4}", this.Rect.X, this.Rect.Y, this.Rect.Width, this.Rect.Height, neighbors);
        }
    }

    internal class AnalysisImageTileCollection : IEnumerable<AnalysisImageTile>, IEnumerable {
        private List<AnalysisImageTile> accessTiles = new List<AnalysisImageTile>();

        /// <summary>
        /// maximumPixelCount becomes a square side by truncated square root. For example, 1,000,000
        /// pixels give 1000 by 1000 before correction.
        /// </summary>
        public AnalysisImageTileCollection(Image2dTileMode type, Int32Rect roi, long maximumPixelCount) {
            int value = (int)Math.Sqrt(maximumPixelCount);
            this.Initialize(type, roi.X, roi.Y, roi.Width, roi.Height, value, value,false);
        }

        /// <summary>
        /// Uses the accessor's bounds as the ROI. This is the only public constructor that lets
        /// callers request equal tile sizes.
        /// </summary>
        public AnalysisImageTileCollection(Image2dTileMode type, ImageAccessor imageAccessor, long maximumPixelCount, bool equalTileSizes = false) {
            int value = (int)Math.Sqrt(maximumPixelCount);
            this.Initialize(type, imageAccessor.Bounds.StartX, imageAccessor.Bounds.StartY, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY, value, value, equalTileSizes);
        }
        
        /// <summary>
        /// Uses CustomTileSize with a side of truncated sqrt(8 * 1024 * 1024), which is 2896.
        /// </summary>
        public AnalysisImageTileCollection(Int32Rect roi) {
            int value = (int)Math.Sqrt(8 * 1024 * 1024);
            this.Initialize(Image2dTileMode.Square, roi.X, roi.Y, roi.Width, roi.Height, value, value, false);
        }

        /// <summary>
        /// Copies the grid description and tiles ofs through ofs + size - 1. Tile width and height
        /// are limited to the ROI size.
        /// </summary>
        private AnalysisImageTileCollection(AnalysisImageTileCollection tilesSrc, int ofs, int size) {
            CountX = tilesSrc.CountX;
            CountY = tilesSrc.CountY;
            RoiLeft = tilesSrc.RoiLeft;
            RoiTop = tilesSrc.RoiTop;
            RoiWidth = tilesSrc.RoiWidth;
            RoiHeight = tilesSrc.RoiHeight;
            TileWidth = Math.Min(tilesSrc.TileWidth, tilesSrc.RoiWidth);
            TileHeight = Math.Min(tilesSrc.TileHeight, tilesSrc.RoiHeight);
            Mode = tilesSrc.Mode;
            ImageLeft = tilesSrc.ImageLeft;
            ImageTop = tilesSrc.ImageTop;
            ImageWidth = tilesSrc.ImageWidth;
            ImageHeight = tilesSrc.ImageHeight;
            accessTiles.Clear();
            for (int i = ofs; i < ofs + size; i++) {
                AnalysisImageTile t = new AnalysisImageTile(tilesSrc[i]);
                this.accessTiles.Add(t);
            }
        }

        public int CountX { get; set; }

        public int CountY { get; set; }

        public Image2dTileMode Mode { get; set; }

        public int RoiLeft { get; set; }

        public int RoiTop { get; set; }

        public int RoiWidth { get; set; }

        public int RoiHeight { get; set; }

        public int ImageLeft { get; set; }

        public int ImageTop { get; set; }

        public int ImageWidth { get; set; }

        public int ImageHeight { get; set; }

        public int Count {
            get {
                return this.accessTiles.Count;
            }
        }

        public int TileWidth { get; set; }

        public int TileHeight { get; set; }

        public AnalysisImageTile this[int index] {
            get {
                return this.accessTiles[index];
            }
        }

        /// <summary>
        /// Splits the tiles into processorCount contiguous runs in row-major order, with the last
        /// run taking the remainder. For example, 10 tiles over 4 give 2, 2, 2 and 4.
        /// processorCount must be at least 1. With more processors than tiles, every run but the
        /// last is empty.
        /// </summary>
        public AnalysisImageTileCollection[] SubDivide(int processorCount) {
            int length = this.Count;
            int sizePart = length / processorCount;
            int ofs = 0;
            int size = sizePart;
            var result = new AnalysisImageTileCollection[processorCount];
            for (int i = 0; i < processorCount; i++) {
                if (i == processorCount - 1)
                    size = length - ofs;
                result[i] = new AnalysisImageTileCollection(this, ofs, size);
                ofs += sizePart;
            }
            return result;
        }

        public IEnumerator<AnalysisImageTile> GetEnumerator() {
            return this.accessTiles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.accessTiles.GetEnumerator();
        }

        public void Clear() {
            accessTiles.Clear();
        }

        internal static int GetTileSizes(out List<TileSizeInfo> tiles, int start, int size, int tileSize, bool equalTileSizes = false) {
            // Equal mode makes size / tileSize runs of exactly tileSize, or one run of the whole
            // size when the axis is shorter. The axis beyond the last full run gets no tile; for
            // example, size 1000 and tileSize 300 give three runs covering 900.
            if (equalTileSizes) {
                int count1 = size / tileSize;
                if (count1 == 0) {
                    tileSize = size;
                    count1 = 1;
                }
                tiles = new List<TileSizeInfo>(count1);
                for (int i = 0; i < count1; i++) {
                    var ti1 = new TileSizeInfo();
                    ti1.Set(start, tileSize);
                    tiles.Add(ti1);
                    start += tileSize;
                }
                return tiles.Count;
            }

            tiles = new List<TileSizeInfo>(size / tileSize + 1);
            int current = start;
            int last = start + size - 1;
            // Runs cover start to last inclusive. The do-while always yields at least one run, of
            // size 0 when size is 0.
            do {
                int endTile = current + tileSize - 1;
                if (last < endTile)
                    endTile = last;
                var ti = new TileSizeInfo();
                ti.Set(current, endTile - current + 1);
                tiles.Add(ti);
                current += tileSize;
            } while (last >= current);

            // check, if last tile is smaller than tileSize. If yes, combine last two tiles.
            if (tiles.Count >= 2) {
                int sizeLast = tiles[tiles.Count - 1].Size;
                if (sizeLast < tileSize) {
                    var ti = tiles[tiles.Count - 2];
                    ti.Size += sizeLast;
                    tiles.RemoveAt(tiles.Count - 1);
                }
            }
            return tiles.Count;
        }

        /// <summary>
        /// Treats tileSize as a pixel count and uses its truncated square root as the side.
        /// </summary>
        internal void Initialize(Image2dTileMode type, int left, int top, int width, int height, int tileSize) {
            int value = (int)Math.Sqrt(tileSize);
            this.Initialize(type, left, top, width, height, value, value, false);
        }
        //returns an optimized tileSize for the given RoiSize
        private static int CorrectTileSize(int tileSize, int length) {
            // Rounds length / tileSize to a tile count and divides length by it. For example,
            // length 1000 and tileSize 300 give 3 tiles and a side of 333. When the length is
            // under half a tile, the count rounds to 0 and tileSize is kept.
            if (tileSize == 0)
                return tileSize;
            int CountA = (int)Math.Round(((double)length / (double)tileSize), MidpointRounding.AwayFromZero);
            if (CountA == 0)
                return tileSize;
            tileSize = (int)Math.Floor((double)length / (double)(CountA));
            return tileSize;
        }

        /// <summary>
        /// The order matters: the side is first evened out over the ROI, then limited to the ROI,
        /// then reshaped by mode. It is clamped to at least 1 before the axes are split.
        /// </summary>
        private void Initialize(Image2dTileMode type, int left, int top, int width, int height, int tileSizeX, int tileSizeY, bool equalTileSizes) {
            this.Mode = type;
            this.CountX = 0;
            this.CountY = 0;
            this.RoiLeft = left;
            this.RoiTop = top;
            this.RoiWidth = width;
            this.RoiHeight = height;
            this.accessTiles.Clear();

            // Directshow leaves the collection empty, with both counts at 0.
            if (type == Image2dTileMode.Directshow)
                return;
            if (type == Image2dTileMode.None) {
                AnalysisImageTile t = new AnalysisImageTile(left, top, width, height);
                this.accessTiles.Add(t);
                this.CountX = 1;
                this.CountY = 1;
                this.TileWidth = width;
                this.TileHeight = height;
                return;
            }
            tileSizeX = CorrectTileSize(tileSizeX, this.RoiWidth);        
            tileSizeY = CorrectTileSize(tileSizeY, this.RoiHeight);        

            tileSizeX = Math.Min(tileSizeX, width);
            tileSizeY = Math.Min(tileSizeY, height);

            int maxPixelCount = tileSizeX * tileSizeY;
            switch (type) {
                // Full-width bands holding about the same pixel count; for example, a 333 by 333
                // budget over width 1000 gives bands 110 rows high. The budget is raised to the
                // width so the band height is at least 1.
                case Image2dTileMode.Horizontal:
                    if (maxPixelCount < width)
                        maxPixelCount = width;
                    tileSizeX = width;
                    tileSizeY = maxPixelCount / tileSizeX;
                    break;
                // Full-height columns. Here the width can round down to 0, in which case it is
                // then clamped to 1.
                case Image2dTileMode.Vertical:
                case Image2dTileMode.VerticalRows:
                    tileSizeY = height;
                    tileSizeX = maxPixelCount / tileSizeY;
                    break;

                case Image2dTileMode.Square:
                    break;

                // Other modes use the whole ROI as one tile size.
                default:
                    tileSizeX = width;
                    tileSizeY = height;
                    break;
            }
            if (tileSizeX <= 0)
                tileSizeX = 1;
            if (tileSizeY <= 0)
                tileSizeY = 1;
           
          
            List<TileSizeInfo> listX;
            GetTileSizes(out listX, left, width, tileSizeX, equalTileSizes);
            List<TileSizeInfo> listY;
            GetTileSizes(out listY, top, height, tileSizeY, equalTileSizes);

            this.CountX = listX.Count;
            this.CountY = listY.Count;
            this.TileWidth = tileSizeX;
            this.TileHeight = tileSizeY;

            int m = 0;
            int j = 0;
            // Tiles are added row by row, which GetTile's y * CountX + x indexing relies on. m
            // ends as the summed width of one row and j as the summed height. These become
            // ImageWidth and ImageHeight, which can be smaller than the ROI in equal mode.
            for (int k = 0; k < listY.Count; k++) {
                m = 0;
                int sizeY = listY[k].Size;
                j += sizeY;
                for (int i = 0; i < listX.Count; i++) {
                    int sizeX = listX[i].Size;
                    m += sizeX;
                    var t = new AnalysisImageTile(listX[i].Start, listY[k].Start, sizeX, sizeY,
                        i, k, listX.Count, listY.Count);
                    this.accessTiles.Add(t);
                }
            }
            this.ImageLeft = listX[0].Start;
            this.ImageTop = listY[0].Start;
            this.ImageWidth = m;
            this.ImageHeight = j;

            GenerateNeighbors();
        }

        /// <summary>
        /// Returns null when y * CountX + x is at or past the tile count.
        /// </summary>
        public AnalysisImageTile GetTile(int x, int y) {
            int val = y * CountX + x;
            if (Count <= val)
                return null;
            return accessTiles[val];
        }

        /// <summary>
        /// The array has one extra row and one extra column that stay null.
        /// </summary>
        public AnalysisImageTile[,] GetTiles() {
            AnalysisImageTile[,] Last = new AnalysisImageTile[CountY + 1, CountX + 1];
            for (int y = 0; y < CountY; y++)
                for (int x = 0; x < CountX; x++)
                    Last[y, x] = GetTile(x, y);
            return Last;
        }

        /// <summary>
        /// Gives every tile the same offset.
        /// </summary>
        public void SetOffset(int ofsx, int ofsy) {
            for (int i = 0; i < this.Count; i++) {
                this[i].OffsetX = ofsx;
                this[i].OffsetY = ofsy;
            }
        }

        /// <summary>
        /// Edge tiles lack the flag for the side facing out of the grid. For example, the top-left
        /// tile gets only E and S, and each only when that neighbour exists.
        /// </summary>
        private void GenerateNeighbors() {
            for (int y = 0; y < this.CountY; y++) {
                for (int x = 0; x < this.CountX; x++) {
                    var tile = this.GetTile(x, y);
                    if (x > 0)
                        tile.SetNeighbor(TileNeighborCodes.W);
                    if (x < this.CountX - 1)
                        tile.SetNeighbor(TileNeighborCodes.E);
                    if (y > 0)
                        tile.SetNeighbor(TileNeighborCodes.N);
                    if (y < this.CountY - 1)
                        tile.SetNeighbor(TileNeighborCodes.S);
                }
            }
       }
    }
}
