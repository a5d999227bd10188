using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace CyriTix.Primitives
{
#region Image3dTile

    /// <summary>
    /// 3d tile class
    /// </summary>
    public sealed class Image3dTile
    {
        /// <summary>
        /// tile location and size
        /// </summary>
        public Int32Box Box;

        #region ** tile index info **
        /// <summary>
        /// Index and count values stay zero unless the twelve-argument or copy constructor sets them.
        /// </summary>
        private int indexX;
        private int indexY;
        private int indexZ;
        private int countX;
        private int countY;
        private int countZ;
        #endregion

        /// <summary>
        /// constructor with relative offset brief informatio
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="front"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="depth"></param>
        public Image3dTile(int left, int top, int front, int width, int height, int depth)
        {
            Box.X = left;
            Box.Y = top;
            Box.Z = front;
            Box.Width = width;
            Box.Height = height;
            Box.Depth = depth;
        }
        /// <summary>
        /// construct with relative offset and index info
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="front"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="depth"></param>
        /// <param name="indexX"></param>
        /// <param name="indexY"></param>
        /// <param name="indexZ"></param>
        /// <param name="countX"></param>
        /// <param name="countY"></param>
        /// <param name="countZ"></param>
        public Image3dTile(int left, int top, int front, int width, int height, int depth, int indexX, int indexY, int indexZ, int countX, int countY, int countZ)
        {
            Box.X = left;
            Box.Y = top;
            Box.Z = front;
            Box.Width = width;
            Box.Height = height;
            Box.Depth = depth;

            this.indexX = indexX;
            this.indexY = indexY;
            this.indexZ = indexZ;

            this.countX = countX;
            this.countY = countY;
            this.countZ = countZ;
        }
        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="src"></param>
        public Image3dTile(Image3dTile src)
        {
            // Box and all index and count values are copied. This includes the tiles in the
            // collections returned by SubDivide.
            Box = src.Box;
            indexX = src.indexX;
            indexY = src.indexY;
            indexZ = src.indexZ;
            countX = src.countX;
            countY = src.countY;
            countZ = src.countZ;
        }
        /// <summary>
        /// constructor with Int32Box3d
        /// </summary>
        /// <param name="src"></param>
        public Image3dTile(Int32Box src)
        {
            Box = src;
        }

        /// <summary>
        /// index x for this tile on the TileCollection
        /// </summary>
        public int IndexX
        {
            get { return indexX; }
        }
        /// <summary>
        ///  index y for this tile on the TileCollection
        /// </summary>
        public int IndexY
        {
            get { return indexY; }
        }
        /// <summary>
        /// index z for this tile on the TileCollection
        /// </summary>
        public int IndexZ
        {
            get { return indexZ; }
        }
        /// <summary>
        /// x count of this tile collection
        /// </summary>
        public int CountX
        {
            get { return countX; }
        }
        /// <summary>
        /// y count of this tile collection
        /// </summary>
        public int CountY
        {
            get { return countY; }
        }
        /// <summary>
        /// z count of this tile collection
        /// </summary>
        public int CountZ
        {
            get { return countZ; }
        }

        /// <summary>
        /// returns to description of tile
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("{{Tile3d {0} @({1};{2};{3})}}", Box, indexX, indexY, indexZ);
        }
    } // Image3dTile
#endregion

#region Image3dTileCollection
    /// <summary>
    /// collection of Image3dTile
    /// </summary>
    public class Image3dTileCollection : IEnumerable<Image3dTile>
    {
        /// <summary>
        /// enumerate tiles
        /// </summary>
        public Image3dTile this[int index]
        {
            // Tiles are stored with X varying fastest, then Y, then Z. A tile's position in the
            // list is indexX + countX * (indexY + countY * indexZ). The List indexer throws
            // ArgumentOutOfRangeException for an index outside 0..Count-1.
            get { return accessTiles[index]; }
        }
        /// <summary>
        /// tile count
        /// </summary>
        public int Count
        {
            get { return accessTiles.Count; }
        }

        /// <summary>
        /// correct tile size with considering length
        /// </summary>
        /// <param name="tileSize"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        static int CorrectTileSize(int tileSize, int length)
        {
            // A tile size larger than the extent shrinks to the extent, giving a single tile.
            if (tileSize > length)
            {
                return length;
            }

            // Otherwise the size is evened out. The nearest tile count is found, with halves
            // rounded up, and the extent is divided by it. Example: length 100 and size 30 give
            // 3.33, so 3 tiles of 33; size 40 gives 2.5, so 3 tiles of 33.
            int tileCount = (int)Math.Round((double)length / tileSize, MidpointRounding.AwayFromZero);
            tileSize = (int)Math.Floor((double)length / tileCount);

            return tileSize;
        }

        private void Init(
            Image3dTileMode type,
            int left, int top, int front, int width, int height, int depth,
            int tileSizeX, int tileSizeY, int tileSizeZ)
        {
            // Clearing first makes a repeated call rebuild the list instead of appending to it.
            accessTiles.Clear();

            // once type is None, I make a single tile
            switch (type)
            {
                // None skips size correction and mode handling: one tile covers the whole volume
                // and the tile sizes are ignored.
                case Image3dTileMode.None:
                    {
                        Image3dTile tile = new Image3dTile(left, top, front, width, height, depth);
                        accessTiles.Add(tile);
                        return;
                    }
            }

            // adjust tile size not to exceed boundary
            tileSizeX = CorrectTileSize(tileSizeX, width);
            tileSizeY = CorrectTileSize(tileSizeY, height);
            tileSizeZ = CorrectTileSize(tileSizeZ, depth);

            // Volume of one requested tile. It is computed in double so that multiplying three
            // ints cannot overflow.
            var requestTileCapacity = ((double)tileSizeX * tileSizeY * tileSizeZ);

            // fix tile size accoriding to tile mode
            switch (type)
            {
                case Image3dTileMode.Box:
                    {
                        break;
                    }

                case Image3dTileMode.Horizontal:
                    {
                        // Each mode fixes one axis at its full extent and spreads the requested
                        // volume over the other two. Here the capacity is raised to at least one
                        // full row, Z takes as many whole slices as fit, and Y fills the rest.
                        // Example: capacity 1,000,000, width 500 and height 400 give Z 5 and Y
                        // 400.
                        if (requestTileCapacity < width) requestTileCapacity = width;
                        tileSizeX = width;
                        tileSizeZ = ToInt(Math.Max(1, requestTileCapacity / height / width));
                        tileSizeY = ToInt(Math.Max(1, requestTileCapacity / width / tileSizeZ));
                        break;
                    }

                case Image3dTileMode.Vertical:
                case Image3dTileMode.VerticalRows:
                    {
                        // Same as Horizontal with X and Y swapped: tiles are full-height columns.
                        if (requestTileCapacity < height) requestTileCapacity = height;
                        tileSizeY = height;
                        tileSizeZ = ToInt(Math.Max(1, requestTileCapacity / height / width));
                        tileSizeX = ToInt(Math.Max(1, requestTileCapacity / height / tileSizeZ));
                        break;
                    }

                case Image3dTileMode.DepthWiseHorizontal:
                    {
                        // Tiles span the full depth. Y is capacity / width / depth, and X fills
                        // the rest.
                        if (requestTileCapacity < depth) requestTileCapacity = depth;
                        tileSizeZ = depth;
                        tileSizeY = ToInt(Math.Max(1, requestTileCapacity / width / depth));
                        tileSizeX = ToInt(Math.Max(1, requestTileCapacity / depth / tileSizeY));
                        break;
                    }

                case Image3dTileMode.DepthWiseSquare:
                    {
                        if (requestTileCapacity < depth) requestTileCapacity = depth;
                        tileSizeZ = depth;
                        // Y is the square root of the area per slice, so the XY footprint is close
                        // to square. Example: capacity 1,000,000 and depth 10 give 100,000 per
                        // slice, so Y is 316 and X is 316.
                        tileSizeY = ToInt(Math.Max(1, Math.Sqrt(requestTileCapacity / depth)));
                        tileSizeX = ToInt(Math.Max(1, requestTileCapacity / depth/ tileSizeY));
                        break;
                    }
                default:
                    {
                        // Any other mode sets the tile sizes to the full extents.
                        tileSizeX = width;
                        tileSizeY = height;
                        tileSizeZ = depth;
                        break;
                    }
            }

            // Each axis is split independently, so the tile grid holds countX * countY * countZ
            // tiles.
            int countX = Image2dTileCollection.GetTileSizes(out List<TileSizeInfo> xTileSizes, left, width, tileSizeX);
            int countY = Image2dTileCollection.GetTileSizes(out List<TileSizeInfo> yTileSizes, top, height, tileSizeY);
            int countZ = Image2dTileCollection.GetTileSizes(out List<TileSizeInfo> zTileSizes, front, depth, tileSizeZ);

            // fill up tile list
            for (int indexZ = 0; indexZ < countZ; indexZ++) {
                for (int indexY = 0; indexY < countY; indexY++) {
                    for (int indexX = 0; indexX < countX; indexX++) {
                        Image3dTile tile = new Image3dTile(
                            xTileSizes[indexX].Start, yTileSizes[indexY].Start, zTileSizes[indexZ].Start,
                            xTileSizes[indexX].Size, yTileSizes[indexY].Size, zTileSizes[indexZ].Size,
                            indexX, indexY, indexZ, countX, countY, countZ);

                        // Tiles are added with X varying fastest, then Y, then Z.
                        accessTiles.Add(tile);
                    }
                }
            }
        } // Init

        private static int ToInt(double p) {
            // Clamps before the cast, because converting a double above int.MaxValue to int gives
            // an unspecified result.
            return (int)Math.Min(p, int.MaxValue);
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="tilesSrc"></param>
        /// <param name="ofs"></param>
        /// <param name="size"></param>
        private void Init(Image3dTileCollection tilesSrc, int ofs, int size)
        {
            // Replaces the list. It requires ofs + size <= tilesSrc.Count, otherwise the indexer
            // throws.
            accessTiles = new List<Image3dTile>();

            for (int i = ofs; i < ofs + size; ++i)
            {
                Image3dTile tile = new Image3dTile(tilesSrc[i]);
                accessTiles.Add(tile);
            }
        } // Init

        // Attributes
        private List<Image3dTile> accessTiles = new List<Image3dTile>();

        /// <summary>
        /// default constructor
        /// </summary>
        public Image3dTileCollection()
        {
        }
        /// <summary>
        /// default constructor with tile mode and tile size
        /// </summary>
        /// <param name="type"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="front"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="depth"></param>
        /// <param name="tileSize"></param>
        public Image3dTileCollection(Image3dTileMode type, int left, int top, int front, int width, int height, int depth, int tileSize)
        {
            // tileSize is a voxel count per tile. The cube root gives the edge of a cubic tile,
            // truncated toward zero.
            int tileSizeX = (int)Math.Pow(tileSize, 1.0d / 3.0d);
            int tileSizeZ = tileSizeX;

            if (depth <= 16) // when the depth is smaller than 16 layers, we don't tile into Z direction
            {
                // The slice area is divided among about sqrt(depth) slices. Example: tileSize
                // 1,048,576 and depth 16 give an edge of 1024, divided by 4 to get 256, so 256 x
                // 256 x 16 = 1,048,576 voxels.
                tileSizeX = (int)Math.Sqrt(tileSize);
                int numZDirection = Math.Max(1, (int)Math.Sqrt(depth));

                tileSizeX /= numZDirection;

                // Z covers the full depth, and CorrectTileSize leaves that value unchanged.
                tileSizeZ = depth;
            }

            int tileSizeY = tileSizeX;

            Init(type, left, top, front, width, height, depth, tileSizeX, tileSizeY, tileSizeZ);
        } // Image3dTileCollection

        /// <summary>
        /// subdivide tiles considering processor count
        /// </summary>
        /// <param name="processorCount"></param>
        /// <returns></returns>
        public Image3dTileCollection[] SubDivide(int processorCount)
        {
            int tileCount = Count;
            // processorCount must be positive; zero throws DivideByZeroException. Each part gets
            // Count / processorCount tiles and the last part also takes the remainder. Example: 10
            // tiles and 4 parts give 2, 2, 2, 4.
            int tileCountDiv = tileCount / processorCount;

            int ofs = 0;

            int currentTileCount = tileCountDiv;

            Image3dTileCollection[] tilesRet = new Image3dTileCollection[processorCount];

            for (int i = 0; i < processorCount; ++i)
            {
                if (i == processorCount - 1)
                {
                    // When processorCount exceeds Count, tileCountDiv is 0, so every part except
                    // the last is empty and the last part holds all tiles.
                    currentTileCount = tileCount - ofs;
                }

                tilesRet[i] = new Image3dTileCollection();
                tilesRet[i].Init(this, ofs, currentTileCount);

                ofs += tileCountDiv;
            }

            return tilesRet;
        }

        /// <summary>
        /// clear all tile list
        /// </summary>
        public void Reset()
        {
            accessTiles.Clear();
        }

        #region IEnumerable<Image3dTile> メンバー

        /// <summary>
        /// get tile enumerator
        /// </summary>
        /// <returns></returns>
        public IEnumerator<Image3dTile> GetEnumerator()
        {
            // The List enumerator is a struct and returning it as the interface boxes it.
            // Enumeration runs over the live list and throws if the list changes meanwhile.
            return accessTiles.GetEnumerator();
        }

        #endregion

        #region IEnumerable メンバー

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return accessTiles.GetEnumerator();
        }

        #endregion
    } // Image3dTileCollection

#endregion
}
