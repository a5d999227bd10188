/*
 * Creates 3D tiles sized from current memory. The base class computes a maximum pixel count, which
 * is passed with the tiling mode to a TileCollectionTilingStrategy3d that does the splitting. The
 * 2D overload routes rectangles through TilingStrategyHelper to the box overload.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System.Collections.Generic;
    using System.Windows;

    using CyriTix;
    using CyriTix.Primitives;

    public sealed class StandardTilingStrategy3d : StandardTilingStrategyBase
    {
        private readonly Image3dTileMode tilingMode;

        public StandardTilingStrategy3d(Image3dTileMode tilingMode, PixelType initialPixelType, long maxMemory,
            float memoryOverhead, int concurrencyLevel)
            : base(concurrencyLevel, maxMemory, memoryOverhead, initialPixelType)
        {
            this.tilingMode = tilingMode;
        }

        /// <summary>
        /// The pixel type stays Unknown until Configure supplies the input image's pixel type.
        /// </summary>
        public StandardTilingStrategy3d(Image3dTileMode tilingMode, long maxMemory, float memoryOverhead, int concurrencyLevel)
            : this(tilingMode, PixelType.None, maxMemory, memoryOverhead, concurrencyLevel)
        {
        }

        public Image3dTileMode TilingMode
        {
            get
            {
                return this.tilingMode;
            }
        }

        /// <summary>
        /// <see cref="ITilingStrategy.CreateTiles(Int32Rect)"/>
        /// </summary>
        public override IEnumerable<Int32Rect> CreateTiles(Int32Rect area)
        {
            return TilingStrategyHelper.CreateTiles(new CreateTiles3d(this.CreateTiles), area);
        }

        public override IEnumerable<Int32Box> CreateTiles(Int32Box region)
        {
            // The limit is recomputed from current memory on every call, so the same region can
            // yield different tiles at different times.
            var maximumPixelCount = this.CalculateMaximumPixelCount(region);
            var collectionTilingStrategy = new TileCollectionTilingStrategy3d(maximumPixelCount, this.TilingMode);

            return collectionTilingStrategy.CreateTiles(region);
        }
    }
}
