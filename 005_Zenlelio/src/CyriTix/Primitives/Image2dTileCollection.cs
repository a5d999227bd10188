using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace CyriTix.Primitives
{
    /// <summary>
    /// Tile image 
    /// </summary>
    public sealed class Image2dTile
    {
        #region fields
        /// <summary>
        /// Tile size, offset ...
        /// </summary>
        public Int32Rect Rect;
        /// <summary>
        /// Position of this tile in the grid built by Image2dTileCollection.
        /// </summary>
        private int indexX;
        private int indexY;
        private int countX;
        private int countY;
        #endregion

        /// <summary>
        /// Constructor using size
        /// </summary>
        /// <param name="left">Upper left x</param>
        /// <param name="top">Upper left y</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <summary>
        /// An empty tile (no rectangle).
        /// </summary>
        public Image2dTile()
        {
        }

        public Image2dTile(int left, int top, int width, int height)
        {
            Rect.X = left;
            Rect.Y = top;
            Rect.Width = width;
            Rect.Height = height;
            this.indexX = 0; 
            this.indexY = 0;
            // A tile made on its own counts as a grid of one by one.
            this.countX = 1; 
            this.countY = 1;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="left">Upper left x</param>
        /// <param name="top">Upper left y</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="indexX">Index in tile collection</param>
        /// <param name="indexY">Index in tile collection</param>
        /// <param name="countX">Tile collection size</param>
        /// <param name="countY">Tile collection size</param>
        public Image2dTile(int left, int top, int width, int height,
            int indexX, int indexY, int countX, int countY)
        {
            Rect.X = left;
            Rect.Y = top;
            Rect.Width = width;
            Rect.Height = height;

            this.indexX = indexX;
            this.indexY = indexY;
            this.countX = countX;
            this.countY = countY;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="src">Source tile</param>
        public Image2dTile(Image2dTile src)
        {
            this.Rect = src.Rect;
            this.indexX = src.indexX;
            this.indexY = src.indexY;
            this.countX = src.countX;
            this.countY = src.countY;
        }

        /// <summary>
        /// Cast constructor from <see cref="Int32Rect"/>
        /// </summary>
        /// <param name="src">Size information</param>
        public Image2dTile(Int32Rect src)
        {
            // Indices and counts keep their default of 0 here, unlike the other constructors,
            // which set counts of at least 1.
            this.Rect = src;
        }

        #region properties

        /// <summary>
        /// Tile index X coordinate
        /// </summary>
        public int IndexX
        {
            get
            {
                return this.indexX;
            }
        }

        /// <summary>
        /// Tile index Y coordinate
        /// </summary>
        public int IndexY
        {
            get
            {
                return this.indexY;
            }
        }

        /// <summary>
        /// Tile collection count X coordinate
        /// </summary>
        public int CountX
        {
            get
            {
                return this.countX;
            }
        }

        /// <summary>
        /// Tile collection count Y coordinate
        /// </summary>
        public int CountY
        {
            get
            {
                return this.countY;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns tile info as <see cref="String"/>
        /// </summary>
        /// <returns>Information as string</returns>
        public override string ToString()
        {
            return string.Format("{{Tile2d {0} @({1};{2})}}", this.Rect, this.indexX, this.indexY);
        }
        #endregion
    }

    /// <summary>
    /// Simple data class for tile size information
    /// </summary>
    public class TileSizeInfo
    {
        /// <summary>
        /// Start position
        /// </summary>
        public int Start;

        /// <summary>
        /// Size
        /// </summary>
        public int Size;

        /// <summary>
        /// Set data
        /// </summary>
        /// <param name="start">Start coordinate position in source</param>
        /// <param name="size">Size</param>
        public void Set(int start, int size)
        {
            this.Start  = start; 
            this.Size = size;
        }
    }

    /// <summary>
    /// Collection to sub divide an image to equal tiles
    /// </summary>
    public class Image2dTileCollection : IEnumerable<Image2dTile>
    {
        private readonly List<Image2dTile> accessTiles = new List<Image2dTile>();

        #region constructors
        /// <summary>
        /// Constructor for tiles using mode and maximum tile pixel count
        /// </summary>
        /// <param name="type">Mode to sub divide the image</param>
        /// <param name="left">Upper left x position</param>
        /// <param name="top">Upper left y position</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="maximumPixelCount">Pixel count in one tile, maximum</param>
        public Image2dTileCollection(Image2dTileMode type,
            int left, int top, int width, int height,
            int maximumPixelCount)
        {
            // Square tiles whose side is the integer square root of the pixel budget; for example
            // 10000 pixels gives 100 x 100 tiles, and 5000 pixels gives 70.
            int tilesize = (int)(Math.Sqrt(maximumPixelCount)); 
            Init(type, left, top, width, height, tilesize, tilesize);
        }

        /// <summary>
        /// Constructor copying a sub part
        /// </summary>
        /// <param name="tilesSrc">Source tile collection</param>
        /// <param name="ofs">offset</param>
        /// <param name="size">size</param>
        private Image2dTileCollection(Image2dTileCollection tilesSrc, int ofs, int size)
        {
            this.accessTiles.Clear();
            // Copies the tiles in [ofs, ofs + size) so that each part owns its own tile objects.
            for (int index = ofs; index < ofs + size; index++)
            {
                Image2dTile tile = new Image2dTile(tilesSrc[index]); 
                this.accessTiles.Add(tile);
            }
        }
        #endregion

        /// <summary>
        /// Get collection size
        /// </summary>
        public int Count
        {
            get
            {
                return this.accessTiles.Count;
            }
        }

        /// <summary>
        /// Get tile by index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Tile</returns>
        public Image2dTile this[int index]
        {
            get
            {
                return this.accessTiles[index];
            }
        }

        #region public methods

        /// <summary>
        /// Divide tiles to smaller collections
        /// </summary>
        /// <param name="processorCount">Number of smaller collections to calculate</param>
        /// <returns>List of collections</returns>
        public Image2dTileCollection[] SubDivide(int processorCount)
        {
            int count = Count;
            // Integer division; the remainder goes to the last part. For example 10 tiles over 4
            // parts gives 2, 2, 2 and 4. If there are fewer tiles than parts, every part but the
            // last is empty, and a processorCount of zero throws.
            int size = count / processorCount;
            int ofs = 0;
            int divideSize = size;

            Image2dTileCollection[] tilePartitions = new Image2dTileCollection[processorCount];

            for (int i = 0; i < processorCount; i++)
            {
                if (i == processorCount - 1)
                {
                    // remaining, left over
                    divideSize = count - ofs;
                }

                tilePartitions[i] = new Image2dTileCollection(this, ofs, divideSize);
                // ofs moves by the normal size, so the last part, which may be larger, starts
                // right after the earlier ones.
                ofs += size;
            }

            return tilePartitions;
        }
        #endregion

        /// <summary>
        /// Iterator over tiles
        /// </summary>
        /// <returns>Tiles</returns>
        public IEnumerator<Image2dTile> GetEnumerator()
        {
            return this.accessTiles.GetEnumerator();
        }

        /// <summary>
        /// Iterator over tiles
        /// </summary>
        /// <returns>Tiles</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.accessTiles.GetEnumerator();
        }

        /// <summary>
        /// Clear all tiles in collection
        /// </summary>
        public void Clear()
        {
            this.accessTiles.Clear();
        }

        #region static methods
        /// <summary>
        /// Calculates the size of an image sub sampling rectangular tiles to calculate
        /// </summary>
        /// <param name="tiles">List of all calculated tile dimensions on return</param>
        /// <param name="start">Start position</param>
        /// <param name="size">Number of pixels to sub divide</param>
        /// <param name="tileSize">Tile size user wants to compute</param>
        /// <returns>Number of tiles</returns>
        internal static int GetTileSizes(
            out List<TileSizeInfo> tiles, int start, int size, int tileSize)
        {
            // Returns one start and size per tile along one axis, covering [start, start + size)
            // with no gaps.
            tiles = new List<TileSizeInfo>((size / tileSize) + 1);
            int curpos = start;
            int end = start + size - 1; // end position of data in source

            // do-while: at least one tile is made even when size is zero or less, so callers
            // always get an entry.
            do
            {
                int endpos = curpos + tileSize - 1;
                if (end < endpos)
                {
                    // adjust end position, reached end of data
                    endpos = end;
                }

                TileSizeInfo info = new TileSizeInfo();
                info.Set(curpos, endpos - curpos + 1);
                tiles.Add(info);
                curpos = curpos + tileSize;
            }
            while (end >= curpos);

            // A last tile smaller than tileSize is merged into the one before it; for example a
            // size of 250 with a tile size of 100 gives 100 and 150, not 100, 100 and 50. So tiles
            // may be up to nearly twice tileSize.
            if (tiles.Count >= 2)
            {
                // a last tile smaller than the tile size is merged into the previous one
                {
                    int lastsize = tiles[tiles.Count - 1].Size; 
                    if (lastsize < tileSize)
                    { 
                        // merge last tile with previous tile
                        TileSizeInfo tileLast = tiles[tiles.Count - 2]; 
                        tileLast.Size += lastsize; 
                        tiles.RemoveAt(tiles.Count - 1); 
                    }
                }
            }
            return tiles.Count;
        }
        #endregion

        #region private methods
    
        /// <summary>
        /// Initialize tiles using mode and tile size information
        /// on shaping the tiles
        /// </summary>
        /// <param name="mode">Mode to sub divide the image</param>
        /// <param name="left">Upper left x position</param>
        /// <param name="top">Upper left y position</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="tileSizeX">Tile width</param>
        /// <param name="tileSizeY">Tile height</param>
        private void Init(Image2dTileMode mode, 
            int left, int top, int width, int height, 
            int tileSizeX, int tileSizeY)
        {
            // Init replaces any earlier tiles.
            this.accessTiles.Clear();
            
            switch (mode)
            {
                // None keeps the whole area as one tile and skips the size calculation.
                case Image2dTileMode.None:
                    Image2dTile tile = new Image2dTile(left, top, width, height);
                    this.accessTiles.Add(tile);
                    return;
            }

            int pixelsPerTile = tileSizeX * tileSizeY;
            
            int widthOfTile;
            int heightOfTile;

            switch (mode)
            {
                case Image2dTileMode.Horizontal:
                    // Whole rows are required, so the pixel budget is raised to at least one full
                    // row.
                    if (pixelsPerTile < width)
                    {
                        pixelsPerTile = width;
                    }
                    widthOfTile = width;
                    // Full-width strips; for example a budget of 10000 and a width of 400 gives
                    // strips 25 rows high.
                    heightOfTile = pixelsPerTile / widthOfTile;
                    break;

                case Image2dTileMode.Vertical:
                case Image2dTileMode.VerticalRows:
                    heightOfTile = height; 
                    // Full-height columns; the budget divided by the height gives the column
                    // width, which may truncate to zero.
                    widthOfTile = pixelsPerTile / heightOfTile;
                    break;

                case Image2dTileMode.Square:
                    widthOfTile = tileSizeX;
                    heightOfTile = tileSizeY;
                    break;

                default:
                    widthOfTile = width;
                    heightOfTile = height; 
                    break;
            }

            // fix width and height to be not zero -> would cause execeptions subdividing the tiles
            if (widthOfTile <= 0) 
            { 
                // A zero tile size would make GetTileSizes divide by zero and never move forward,
                // so it is clamped to 1.
                widthOfTile = 1;
            }
            if (heightOfTile <= 0)
            { 
                heightOfTile = 1;
            }

            List<TileSizeInfo> tilesX; 
            List<TileSizeInfo> tilesY; 
            GetTileSizes(out tilesX, left, width, widthOfTile);
            GetTileSizes(out tilesY, top, height, heightOfTile);

            // Tiles are added row by row, left to right within each row, so SubDivide splits them
            // into horizontal bands.
            for (int indexY = 0; indexY < tilesY.Count; indexY++)
            {
                // y position and height of tile
                TileSizeInfo tileY = tilesY[indexY];
                
                for (int indexX = 0; indexX < tilesX.Count; indexX++)
                {
                    // x position and width of tile
                    TileSizeInfo tileX = tilesX[indexX];
                    Image2dTile tile = new Image2dTile(tileX.Start, tileY.Start, tileX.Size, tileY.Size, 
                        indexX, indexY, tilesX.Count, tilesY.Count);
                    this.accessTiles.Add(tile);
                }
            }
        }
        #endregion
    }
}
