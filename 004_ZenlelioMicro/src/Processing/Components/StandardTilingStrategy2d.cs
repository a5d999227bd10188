/*
 * Tiles a 2D area so that no tile is larger than a memory budget allows. The budget settings and
 * pixel type go to the base class, which turns them into a maximum pixel count for the area. The
 * cutting itself is done by a TileCollectionTilingStrategy2d built with that count and this
 * instance's tile mode. Box regions are routed through TilingStrategyHelper back to the rectangle
 * overload.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using Zenlelio.Micro.Diagnostics;

using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.Components
{
	/// <summary>
	/// <para>Provides a standard, 2-dimensional tiling strategy.</para>
	/// <para>Tile splitting operates by introducing tiles of a particular
	/// shape (rectangle, square,...), size (width, height) and overlap (between neighbouring tiles).</para>
	/// </summary>
	public sealed class StandardTilingStrategy2d : StandardTilingStrategyBase
	{
		/// <summary>
		/// Fixed at construction and handed to every tile collection strategy this instance
		/// creates.
		/// </summary>
		private readonly Image2dTileMode tilingMode;

		/// <summary>
		/// Initializes a new <see cref="StandardTilingStrategy2d"/> instance.
		/// </summary>
		/// <param name="tilingMode">The tiling mode, i.e. the shape of the tiles.</param>
		/// <param name="initialPixelType">The initial input image pixel type.</param>
		/// <param name="maxMemory">The maximum memory the tiling methods may allocate.</param>
		/// <param name="memoryOverhead">The memory overhead factor. The overhead factor models the influence of the operation
		/// on the part of the application's memory it may consume compared to its input and output images' memory size.
		/// Typically, if memory overhead for an operation is 1.0 it doubles the memory usage of the application (input image duplicated as output image).
		/// The more complicated an operation is, the higher its overhead will be.</param>
		/// <param name="concurrencyLevel">The number of tiles that may consume memory simultaneously.</param>
		/// <exception cref="ArgumentOutOfRangeException">Value of <paramref name="maxMemory"/> is less than 0 or <paramref name="memoryOverhead"/> is less than 1.0.</exception>
		public StandardTilingStrategy2d(Image2dTileMode tilingMode, PixelType initialPixelType, long maxMemory, float memoryOverhead, int concurrencyLevel)
			: base(concurrencyLevel, maxMemory, memoryOverhead, initialPixelType)
		{
			this.tilingMode = tilingMode;
		}

		/// <summary>
		/// Constructor. Creates a new (uninitialized) unconfigured instance.
		/// </summary>
		/// <param name="tilingMode">The tiling mode.</param>
		/// <param name="maxMemory">The maximum memory the tiling methods are supposed to consume.</param>
		/// <param name="memoryOverhead">The memory overhead. Values greater than 1.0 indicate that the tiling process
		/// requires more memory than the input image plus the output image. Typical values: 1 for empty operations or operations that simply
		/// copy the image.</param>
		/// <param name="concurrencyLevel">The concurrency level.</param>
		public StandardTilingStrategy2d(Image2dTileMode tilingMode, long maxMemory, float memoryOverhead, int concurrencyLevel)
			: this(tilingMode, PixelType.None, maxMemory, memoryOverhead, concurrencyLevel)
		{
		}

		/// <summary>
		/// Gets the <see cref="Image2dTileMode">tiling mode</see> set on this instance.
		/// </summary>
		/// <value>The tiling mode value passed to the constructor.</value>
		public Image2dTileMode TilingMode
		{
			get
			{
				return this.tilingMode;
			}
		}

		/// <summary>
		/// Tiles the specified area.
		/// </summary>
		/// <param name="area">The area to split into tiles.</param>
		/// <returns>A collection of tiles covering <paramref name="area"/>.</returns>
		public override IEnumerable<Int32Rect> CreateTiles(Int32Rect area)
		{
			// The cap is recomputed from the whole area on every call rather than stored.
			var pixelCountMax = this.CalculateMaximumPixelCount(area.ToBox());

			// A fresh tile strategy is built on each call, and its constructor throws
			// ArgumentOutOfRangeException when the cap is zero or negative, so a non-positive cap
			// from the memory calculation surfaces here as that exception.
			var tiles = new TileCollectionTilingStrategy2d(pixelCountMax, this.TilingMode).CreateTiles(area);

			return tiles;
		}

		public override IEnumerable<Int32Box> CreateTiles(Int32Box region)
		{
			// this.CreateTiles resolves to the rectangle overload here, because it has the same
			// delegate shape the helper accepts in TileCollectionTilingStrategy2d, where only that
			// overload is visible. The box is therefore tiled through the memory-limited rectangle
			// path.
			return TilingStrategyHelper.CreateTiles(this.CreateTiles, region);
		}
	}
}
