/*
 * Converts tile rectangles from a tiling strategy into indexed tiles and tile contexts for the
 * tile processing APIs. Rectangles are grouped into rows by their top edge. Each tile receives its
 * column and row index plus the tile counts, and is then wrapped in a TileContext. The overloads
 * that take images also give every context one input and one output bounding rectangle, computed
 * as the common zero-based extent of the given images. The conversions are lazy LINQ pipelines, so
 * tile objects are created anew each time a result is enumerated.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Provides extension methods that allow for easy two-way conversion between
    /// the data types used in the old and the newer version of the API.
    /// </summary>
    /// <remarks>
    /// This class will be retired, when there is no need for it anymore,
    /// i.e. when the conversion between the old and the new API types is no longer needed.
    /// </remarks>
    public static class CompatibilityExtensions
    {
        /// <summary>
        /// Takes the collection of 2d tile rectangles as provided by <see cref="ITilingStrategy.CreateTiles(Int32Rect)"/>
        /// and converts it to a collection of <see cref="Image2dTile"/> instances.
        /// </summary>
        /// <param name="tilesCollection">
        /// The tiles collection as provided by <see cref="ITilingStrategy.CreateTiles(Int32Rect)"/>.
        /// </param>
        /// <returns>
        /// A collection of tiles, that can be used with all APIs provided by this assembly.
        /// </returns>
        public static IEnumerable<Image2dTile> ToImage2dTiles(this IEnumerable<Int32Rect> tilesCollection)
        {
            // This method is not an iterator, so a null collection throws here at call time. The
            // grouping below also runs immediately through ToArray, while the tile objects are
            // created only when the result is enumerated.
            if (tilesCollection == null)
            {
                throw new ArgumentNullException("tilesCollection");
            }

            // Tiles sharing the same Y form one row, and rows are sorted by Y to get the row
            // index. Example: rectangles at (0,0), (100,0) and (0,50) give two rows. The first row
            // yields indices (0,0) and (1,0) with countX 2, the second yields (0,1) with countX 1,
            // and countY is 2 for all three.
            var rows = tilesCollection.GroupBy(rect => rect.Y).OrderBy(g => g.Key).ToArray();
            var countY = rows.Length;
            var tiles = rows.SelectMany(
                (row, indexY) =>
                {
                    // countX is counted per row, so rows with different numbers of tiles report
                    // different column counts. Within a row, tiles are ordered by X to get the
                    // column index.
                    var countX = row.Count();
                    return row.OrderBy(r => r.X).Select(
                        (tile, indexX) => new Image2dTile(
                            tile.X, tile.Y, tile.Width, tile.Height,
                            indexX, indexY,
                            countX, countY));
                });
            return tiles;
        }

        /// <summary>
        /// Takes the collection of 2d tile rectangles as provided by <see cref="ITilingStrategy.CreateTiles(Int32Rect)"/>
        /// and converts it to a collection of <see cref="TileContext"/> instances.
        /// </summary>
        /// <param name="tilesCollection">
        /// The tiles collection as provided by <see cref="ITilingStrategy.CreateTiles(Int32Rect)"/>.
        /// </param>
        /// <returns>
        /// A collection of tile contexts, that can be used with <see cref="TileProcessorHelper.ProcessTiles2d(IEnumerable{TileContext}, IImageReader, IImageWriter, Func{TileProcessorData, IEnumerable{IImage2d}}, OutputAssemblerFactory)"/>.
        /// </returns>
        public static IEnumerable<TileContext> ToTileContexts(this IEnumerable<Int32Rect> tilesCollection)
        {
            // Null handling comes from ToImage2dTiles, which throws immediately for a null
            // collection.
            return tilesCollection.ToImage2dTiles().Select(tile => new TileContext(tile));
        }

        /// <summary>
        /// Takes the collection of 2d tile rectangles as provided by <see cref="ITilingStrategy.CreateTiles(Int32Rect)"/>
        /// and converts it to a collection of <see cref="TileContext"/> instances.
        /// </summary>
        /// <param name="tilesCollection">
        /// The tiles collection as provided by <see cref="ITilingStrategy.CreateTiles(Int32Rect)"/>.
        /// </param>
        /// <param name="inputImage2d">The image that will be used as input for processing in 2d tiles later.</param>
        /// <param name="outputImage2d">The image that will be used as output of processing in 2d tiles later.</param>
        /// <returns>
        /// A collection of tile contexts, that can be used with <see cref="TileProcessorHelper.ProcessTiles2d(IEnumerable{TileContext}, IImageReader, IImageWriter, Func{TileProcessorData, IEnumerable{IImage2d}}, OutputAssemblerFactory)"/>.
        /// </returns>
        public static IEnumerable<TileContext> ToTileContexts(this IEnumerable<Int32Rect> tilesCollection, IImage inputImage2d, IImage outputImage2d)
        {
            // Each single image is wrapped into a one-element array so the multi-image overload
            // computes the bounds; a null image is skipped by GetBounds.
            return ToTileContexts(tilesCollection, new[] { inputImage2d }, new[] { outputImage2d });
        }

        /// <summary>
        /// Takes the bounds of the specified images.
        /// </summary>
        /// <param name="imageArray">
        /// The images.
        /// </param>
        /// <returns>
        /// The intersection of the zero-based <see cref="IImage.Bounds"/> of all images or null if the sequence is null.
        /// </returns>
        private static SubsetBounds GetBounds(IEnumerable<IImage> imageArray)
        {
            // A null sequence returns null, which the caller maps to Int32Rect.Empty. A non-null
            // sequence always returns a new bounds object, even when it holds no non-null image.
            SubsetBounds returnBounds = null;
            if (imageArray != null)
            {
                returnBounds = new SubsetBounds();

                foreach (var image in imageArray.WhereNotNull())
                {
                    // Offsetting the clone by itself moves its start to zero in every dimension
                    // while keeping its size, so images are compared by extent only, not by
                    // position.
                    var actualImageBounds = image.Bounds.Clone();
                    actualImageBounds.OffsetNegative(actualImageBounds);
                    // The first pass accumulates the union of all zero-based extents, and the
                    // second pass starts its intersections from that union.
                    returnBounds.Union(actualImageBounds);
                }

                // Intersecting the union with every extent leaves only the part common to all
                // images. Example: zero-based images of 100x80 and 60x120 give a union of 100x120
                // and a result of 60x80.
                foreach (var image in imageArray.WhereNotNull())
                {
                    var actualImageBounds = image.Bounds.Clone();
                    actualImageBounds.OffsetNegative(actualImageBounds);

                    returnBounds.Intersect(actualImageBounds);
                }
            }

            return returnBounds;
        }

        /// <summary>
        /// Takes the collection of 2d tile rectangles as provided by <see cref="ITilingStrategy.CreateTiles(Int32Rect)"/>
        /// and converts it to a collection of <see cref="TileContext"/> instances.
        /// </summary>
        /// <param name="tilesCollection">
        /// The tiles collection as provided by <see cref="ITilingStrategy.CreateTiles(Int32Rect)"/>.
        /// </param>
        /// <param name="inputImages2d">The images that will be used as input for processing in 2d tiles later.</param>
        /// <param name="outputImages2d">The images that will be used as output of processing in 2d tiles later.</param>
        /// <returns>
        /// A collection of tile contexts, that can be used with <see cref="TileProcessorHelper.ProcessTiles2d(IEnumerable{TileContext}, IImageReader, IImageWriter, Func{TileProcessorData, IEnumerable{IImage2d}}, OutputAssemblerFactory)"/>.
        /// </returns>
        public static IEnumerable<TileContext> ToTileContexts(this IEnumerable<Int32Rect> tilesCollection, IEnumerable<IImage> inputImages2d, IEnumerable<IImage> outputImages2d)
        {
            // This overload uses yield return, so nothing here runs until the result is first
            // enumerated, and it runs again on each enumeration. That includes the null check in
            // ToImage2dTiles and the bounds computation.
            var tiles = tilesCollection.ToTileContexts();
            var boundsInput = GetBounds(inputImages2d);
            var rectBoundsInput = boundsInput == null ? Int32Rect.Empty : boundsInput.ToRect();
            var boundsOutput = GetBounds(outputImages2d);
            var rectBoundsOutput = boundsOutput == null ? Int32Rect.Empty : boundsOutput.ToRect();
            foreach (var tile in tiles)
            {
                // Every context from one call receives the same input and output rectangles; tiles
                // are not clipped to them here.
                tile.InputBoundingRect = rectBoundsInput;
                tile.OutputBoundingRect = rectBoundsOutput;
                yield return tile;
            }
        }
    }
}
