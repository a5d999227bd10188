/*
 * Cuts a rectangle into the tiles of an Image2dTileCollection, built from the area's position and
 * size, the tile mode and a pixel-count cap fixed at construction. Areas with zero width or height
 * give no tiles. The box overload and Configure can be reached only through an ITilingStrategy
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Components
{
	/// <summary>
	/// A <see cref="ITilingStrategy"/> implementation that divides an area into the tiles
	/// of an <see cref="Image2dTileCollection"/>.
	/// </summary>
	public sealed class TileCollectionTilingStrategy2d : ITilingStrategy
	{
		private readonly int maximumPixelCount;

		/// <summary>
		/// Constructor. Creates a new (uninitialized) unconfigured instance.
		/// </summary>
		/// <param name="maximumPixelCount">A maximum pixel count that may not be exceeded in any tile, except when there is a single checker board tile.</param>
		/// <param name="tilingMode">The tiling mode.</param>
		/// <exception cref="ArgumentOutOfRangeException">Value of <paramref name="maximumPixelCount"/> is less than 1.</exception>
		public TileCollectionTilingStrategy2d(int maximumPixelCount, Image2dTileMode tilingMode)
		{
			// A cap of zero or below is rejected, so every tile collection is built with a cap of
			// at least one.
			if (maximumPixelCount <= 0)
			{
				throw new ArgumentOutOfRangeException("maximumPixelCount");
			}

			this.TilingMode = tilingMode;
			this.maximumPixelCount = maximumPixelCount;
		}

		/// <summary>
		/// Gets the maximum pixel count that may not be exceeded in any tile, except when there is a single checker board tile.
		/// </summary>
		/// <value>The <paramref name="maximumPixelCount" /> value passed to the constructor.</value>
		public int MaximumPixelCount
		{
			get
			{
				return this.maximumPixelCount;
			}
		}

		/// <summary>
		/// Gets the <see cref="Image2dTileMode">tiling mode</see> set on this instance.
		/// </summary>
		/// <value>The tiling mode value passed to the constructor.</value>
		public Image2dTileMode TilingMode { get; private set; }

		/// <summary>
		/// Creates tiles from a rectangular area based on the <see cref="TilingMode"/> property.
		/// </summary>
		/// <param name="area">Region to separate into tiles.</param>
		/// <returns>A collection of tiles resulting from dividing <paramref name="area"/>.</returns>
		public IEnumerable<Int32Rect> CreateTiles(Int32Rect area)
		{
			// The area check runs first, so an area it rejects throws before the empty case is
			// reached.
			TilingStrategyHelper.CheckArea(area);

			IEnumerable<Int32Rect> tiles;

			// An area such as 0 by 100 returns an empty sequence without building a tile
			// collection.
			if ((area.Width == 0) || (area.Height == 0))
			{
				tiles = Enumerable.Empty<Int32Rect>();
			}
			else
			{
				var tileCollection = new Image2dTileCollection(this.TilingMode, area.X, area.Y, area.Width, area.Height, this.maximumPixelCount);
				// The tile collection is built now; only the projection to each tile's Rect waits
				// until enumeration.
				tiles = tileCollection.Select(tile => tile.Rect);
			}

			return tiles;
		}

		/// <summary>
		/// Only checks for null and keeps nothing from the image, so the tiles depend only on the
		/// constructor values.
		/// </summary>
		void ITilingStrategy.Configure(ImageAccessor inputImage)
		{
			if (inputImage == null)
			{
				throw new ArgumentNullException("inputImage");
			}
		}

		IEnumerable<Int32Box> ITilingStrategy.CreateTiles(Int32Box region)
		{
			// Inside this class, this.CreateTiles can only mean the rectangle overload, which the
			// helper applies to the box region.
			return TilingStrategyHelper.CreateTiles(this.CreateTiles, region);
		}
	}
}
