/*
 * Three ICalculateTileCenters strategies turn a tile region into 3D tile centers. AdaptiveTiling
 * slices the region's contour into horizontal strips one tile row high, and intersects each strip
 * with the contour. It spreads evenly spaced centers along every segment that results, then takes
 * Z from the chosen focus surface, or from the region's fixed Z. AcquisitionTiling copies the
 * positions of an existing TilePositionCollection. InsideOnlyAcquisitionTiling keeps only those
 * copied positions that fall inside the contour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Zenlelio.Micro.Acquisition
{
	/// <summary>
	/// Converts a tile region's outer contour polygon into a grid of points
	/// representing tile centers in a way that prevents empty tiles wherever
	/// possible.
	/// </summary>
	internal class AdaptiveTiling : ICalculateTileCenters
	{
        /// <summary>
        /// Read only in SampleHolder focus mode, to look up Z on the holder's interpolated surface.
        /// </summary>
        private SampleHolder sampleHolder;
        private FocusSurfaceMode focusSurfaceMode;

        public AdaptiveTiling(SampleHolder sampleHolder, FocusSurfaceMode focusSurfaceMode)
        {
            this.sampleHolder = sampleHolder;
            this.focusSurfaceMode = focusSurfaceMode;
        }

		/// <summary>
		/// Calculates a list of tile centers within the specified tile region.
		/// </summary>
		/// <param name="collection">Not used.</param>
		/// <param name="region">The tile region used for calculations.</param>
		/// <param name="tileSize">The tile size used for calculations.</param>
		/// <returns>The tile centers.</returns>
        public IList<Point3D> CalculateTileCenters(TilePositionCollection collection,
												   TileRegion region,
												   Size tileSize)
		{
			// The returned sequence is lazy; no geometry work happens until To3D enumerates it.
			IEnumerable<Point> points = CalculateTileCenters(region.GetContourGeometry(), tileSize);

			return To3D(points, region);
		}

        private IList<Point3D> To3D(IEnumerable<Point> points, TileRegion tileRegion)
        {
            // Fixed region Z is the fallback: it is used when the mode matches neither case, or
            // when the selected surface reports no interpolation.
            Func<Point, double> zfunc = (p) => tileRegion.Z;
            switch(focusSurfaceMode)
            {
                case FocusSurfaceMode.GlobalSurface:
                    if(sampleHolder.HasSurfaceInterpolation())
                    {
                        zfunc = sampleHolder.GetZPositionFromSurface;
                    }
                    break;
                case FocusSurfaceMode.LocalSurface:
                    if(tileRegion.HasSurfaceInterpolation())
                    {
                        zfunc = tileRegion.GetZPositionFromSurface;
                    }
                    break;
            }
            // ToList runs the yielding iterator exactly once and evaluates Z for each center.
            return points.Select(p => new Point3D(p.X, p.Y, zfunc(p))).ToList();
        }

		/// <summary>
		/// Calculates a list of tile centers for a given outer contour polygon.
		/// </summary>
		/// <param name="polygon">The polygon describing the region's outer
		/// contour.</param>
		/// <param name="tileSize">The tile size.</param>
		/// <returns>A list of tile centers, given as (x, y) points.</returns>
		internal static IEnumerable<Point> CalculateTileCenters(Geometry polygon,
																Size tileSize)
		{
			Rect pbounds = polygon.Bounds;
			double height = pbounds.Height;
			double ypos = pbounds.Top;

			// The tile zero position is slightly shifted into the region's
			// outer contour.
			double tileHeight = tileSize.Height;
			// The band shrinks the height by at most 10% of a tile row and at most 80% of the
			// region. Example: tile height 100 and region height 1000 give dyzero = min(10, 400) =
			// 10, so 980 remains, starting 10 below the top.
			double dyzero = Math.Min(0.1 * tileHeight, 0.4 * height);
			height -= 2 * dyzero;
			ypos += dyzero;

			// Rows are rounded up and then stretched to fill the band evenly, so rows overlap
			// rather than leave a gap: 980/100 = 9.8 becomes 10 rows of 98. A zero height gives
			// zero rows and an empty result.
			double numTiles = Math.Ceiling(height / tileHeight);
			tileHeight = height / numTiles;
			// Widening the cut strip 10 units past each side ensures the intersection is never
			// clipped horizontally by the strip itself.
			double xoffset = pbounds.Left - 10;
			double width = pbounds.Width + 20;

			// This is a rectangle that "cuts" the outer contour polygon into
			// lines
			double cutHeight = 0.1 * tileHeight;
			// The strip is 10% of a row high and centered in the first row. With a row height of
			// 98, it starts 44.1 below ypos and is 9.8 high, so its intersection with the contour
			// samples the contour near the row's middle.
			Rect cutRect = new Rect(xoffset,
									ypos + 0.5 * (tileHeight - cutHeight),
									width,
									cutHeight);
			// Each pass intersects the strip with the contour, then moves the strip down one
			// stretched row.
			for (int iline = 0; iline < numTiles; ++iline)
			{
				// Cut with the rectangle so that we get horizontal lines
				// over the whole contour
				PathGeometry fullLines = Geometry.Combine(polygon,
														  new RectangleGeometry(cutRect),
														  GeometryCombineMode.Intersect,
														  null);

				// A line can consist of multiple segments, so split it
				PathFigure[] lines = fullLines.Figures.ToArray();

				// A concave or holed contour yields several disjoint figures per strip, and each
				// becomes its own run of tiles. The figures were copied to an array first because
				// fullLines.Figures is cleared and refilled here to measure one figure at a time.
				foreach (PathFigure line in lines)
				{
					// Make a "pure" path for one segment
					fullLines.Figures.Clear();
					fullLines.Figures.Add(line);

					Rect lineBounds = fullLines.Bounds;
					double linewidth = lineBounds.Width;
					// The vertical middle of the segment's bounds is used as the row's y for every
					// tile in that run.
					double lineypos = 0.5 * (lineBounds.Bottom + lineBounds.Top);

					// This is the "real" tile width with which we calculate the
					// actual positions
					double realTileWidth = tileSize.Width;

					// A little border to take care of rounding errors, very much
					// like the zero position offset above
					double lineXOffset = lineBounds.Left;
					// The horizontal border is sized from the row height, not the tile width, and
					// capped at 40% of the segment. Example: a segment 350 wide with row height 98
					// loses 9.8 at each end, leaving 330.4.
					double borderWidth = Math.Min(0.1 * tileHeight, 0.4 * linewidth);
					linewidth -= 2 * borderWidth;
					lineXOffset += borderWidth;

					// The same round-up-and-stretch rule as for rows applies: 330.4/100 gives 4
					// tiles of 82.6, with the first center at 41.3 past the border.
					double numRealTiles = Math.Ceiling(linewidth / realTileWidth);
					realTileWidth = linewidth / numRealTiles;

					double tileXPos = lineXOffset + 0.5 * realTileWidth;

					// Now specify the tile centers for this tile line
					for (int tile = 0; tile < numRealTiles; ++tile)
					{
						// Centers are produced lazily, row by row and left to right within each
						// segment.
						yield return new Point(tileXPos, lineypos);
						tileXPos += realTileWidth;
					}
				}

				// Move on to the next line
				cutRect.Y += tileHeight;
            }
		}
	}

	/// <summary>
	/// Uses the positions of a tile position collection as tile centers.
	/// </summary>
	internal class AcquisitionTiling : ICalculateTileCenters
	{
		/// <summary>
		/// Converts the tile positions of the collection into tile centers.
		/// </summary>
		/// <param name="collection">The tile positions.</param>
		/// <param name="region">Not used.</param>
		/// <param name="tileSize">Not used.</param>
		/// <returns>The tile centers.</returns>
        public IList<Point3D> CalculateTileCenters(TilePositionCollection collection,
												   TileRegion region,
												   Size tileSize)
		{
			// Each stored position is copied as-is, including its Z. The region and tile size play
			// no part.
			return collection.Select(pt => new Point3D(pt.X, pt.Y, pt.Z)).ToList();
		}
	}

	/// <summary>
	/// Uses the existing <see cref="AcquisitionTiling"/> implementation
	/// to calculate tile centers and keeps only those within the region's
	/// contour.
	/// </summary>
	internal class InsideOnlyAcquisitionTiling : ICalculateTileCenters
	{
		/// <summary>
		/// Calculates tile centers for a tile region using an existing
		/// tiling strategy implementation. Excludes tiles that are outside
		/// of the region's contour geometry.
		/// </summary>
		/// <param name="collection">The tile positions.</param>
		/// <param name="region">The tile layout to analyze.</param>
		/// <param name="tileSize">The tile size.</param>
        public IList<Point3D> CalculateTileCenters(TilePositionCollection collection,
												   TileRegion region,
												   Size tileSize)
		{
			// The shared stateless AcquisitionTiling supplies the unfiltered positions from the
			// collection.
			IList<Point3D> points = coreTiling.CalculateTileCenters(collection,
																	region,
																	tileSize);
			Geometry contour = region.GetContourGeometry();
			
			// Only the XY center is tested with FillContains, so a tile whose center is inside is
			// kept even if its edges cross the contour. The result is an array, so Add or Remove
			// on the returned list throws NotSupportedException.
			points = points.Where(p => contour.FillContains(new Point(p.X,p.Y))).ToArray();
            
			return points;
		}

		/// <summary>
		/// A tiling object used for actual tile center calculation.
		/// </summary>
		private static readonly AcquisitionTiling coreTiling = new AcquisitionTiling();
	}
}
