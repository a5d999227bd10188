/*
 * Splits a 3D region into boxes limited by a fixed pixel count, by enumerating an
 * Image3dTileCollection built for the region and tiling mode. Regions with a zero extent give no
 * tiles, and mode None returns the region as a single tile whatever its size. The 2D overload
 * routes rectangles through TilingStrategyHelper to the box overload, and Configure only validates
 * its argument.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    /// Provides an implementation of <see cref="ITilingStrategy"/> that uses a <see cref="Image3dTileCollection"/> as
    /// splitting algorithm.
    /// </summary>
    public sealed class TileCollectionTilingStrategy3d : ITilingStrategy
    {
        /// <summary>
        /// Converts a <see cref="Image3dTile"/> tile to an <see cref="Int32Box"/> tile.
        /// </summary>
        private static readonly Func<Image3dTile, Int32Box> ConvertImage3dTileToInt32Box = tile => tile.Box;

        /// <summary>
        /// The maximum pixel count.
        /// </summary>
        private readonly int maximumPixelCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="TileCollectionTilingStrategy3d"/> class.
        /// </summary>
        /// <param name="maximumPixelCount">The maximum pixel count.</param>
        /// <param name="tilingMode">The tiling mode.</param>
        public TileCollectionTilingStrategy3d(int maximumPixelCount, Image3dTileMode tilingMode)
        {
            // Zero or negative limits are rejected, and the limit stays fixed for the lifetime of
            // the instance.
            if (maximumPixelCount <= 0)
            {
                throw new ArgumentOutOfRangeException("maximumPixelCount");
            }

            this.TilingMode = tilingMode;
            this.maximumPixelCount = maximumPixelCount;
        }

        public int MaximumPixelCount
        {
            get
            {
                return this.maximumPixelCount;
            }
        }

        public Image3dTileMode TilingMode { get; private set; }

        #region ITilingStrategy Members

        IEnumerable<Int32Rect> ITilingStrategy.CreateTiles(Int32Rect area)
        {
            return TilingStrategyHelper.CreateTiles(new CreateTiles3d(this.CreateTiles), area);
        }

        /// <summary>
        /// <see cref="ITilingStrategy.Configure"/>
        /// </summary>
        void ITilingStrategy.Configure(ImageAccessor inputImage)
        {
            // Nothing is taken from the image; the pixel limit is fixed at construction, so
            // Configure has no effect beyond the null check.
            if (inputImage == null)
            {
                throw new ArgumentNullException("inputImage");
            }
        }

        /// <summary>
        /// <see cref="ITilingStrategy.CreateTiles(Int32Box)"/>
        /// </summary>
        public IEnumerable<Int32Box> CreateTiles(Int32Box region)
        {
            TilingStrategyHelper.CheckRegion(region);

            var intBox = region;
            IEnumerable<Int32Box> tiles;

            // Any zero extent yields an empty sequence rather than a tile of size zero.
            if (region.Width == 0 || region.Height == 0 || region.Depth == 0)
            {
                tiles = Enumerable.Empty<Int32Box>();
            }
            else if (this.TilingMode == Image3dTileMode.None)
            {
                // in this case we do not want to split the region at all,
                // so the whole region is returned as the only tile.
                tiles = new[] { region };
            }
            else
            {
                // The collection receives the region's origin and extent together with the tiling
                // mode and the pixel limit, and performs the actual splitting.
                var image3dTileCollection = new Image3dTileCollection(
                    this.TilingMode,
                    intBox.X,
                    intBox.Y,
                    intBox.Z,
                    intBox.Width,
                    intBox.Height,
                    intBox.Depth,
                    this.maximumPixelCount);
                // Select is lazy, so the collection is enumerated again, and its boxes produced
                // again, each time the result is enumerated.
                tiles = image3dTileCollection.Select(ConvertImage3dTileToInt32Box);
            }
            
            return tiles;
        }

        #endregion
    }
}
