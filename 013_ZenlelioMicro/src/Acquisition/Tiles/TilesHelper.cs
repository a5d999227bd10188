/*
 * Tile arithmetic shared by the tiles setup, the focus point calculator and the acquisition
 * engine: the tile dimension that covers the frames of all cameras used, and the conversion between
 * a region's extent and its tile count for a tile size and an overlap (a fraction, 0 .. 1). For the
 * acquisition engine's focus strategies also: the tile nearest the centre of a group, the
 * region info and the serializable info of a positioned region, the removal of a support point
 * whose autofocus failed, and a table of the tile positions for the log.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition
{
    public static class TilesHelper
    {
        /// <summary>
        /// Merges camera frames into one tile dimension. Each pair holds the acquired image
        /// rectangle on the sensor and the sensor's maximum size, both in distance units. Each
        /// rectangle is placed relative to its sensor centre; the result is the bounding box of all
        /// of them, with its centre offset from the optical axis. No frames give an empty dimension.
        /// </summary>
        public static TileDimension CalculateMaximumTileDimensionFromRectSizeFrames(IEnumerable<Pair<Rect, Size>> frames)
        {
            if (frames == null)
            {
                throw new ArgumentNullException("frames");
            }

            Rect bounds = Rect.Empty;
            foreach (Pair<Rect, Size> frame in frames)
            {
                Rect imageRect = frame.First;
                Size maxSize = frame.Second;
                Rect centered = new Rect(imageRect.X - maxSize.Width * 0.5, imageRect.Y - maxSize.Height * 0.5, imageRect.Width, imageRect.Height);
                bounds.Union(centered);
            }

            if (bounds.IsEmpty)
            {
                return new TileDimension();
            }

            return new TileDimension(bounds.Width, bounds.Height, bounds.X + bounds.Width * 0.5, bounds.Y + bounds.Height * 0.5);
        }

        /// <summary>
        /// The number of tiles (at least 1) that covers <paramref name="size"/> with tiles of
        /// <paramref name="tileSize"/> overlapping by the fraction <paramref name="overlap"/>.
        /// </summary>
        public static int GetTileCountFromSize(double size, double tileSize, double overlap)
        {
            double step = tileSize * (1 - overlap);
            if (tileSize <= 0 || step <= 0 || size <= tileSize)
            {
                return 1;
            }

            // A small tolerance keeps sizes computed by GetSizeFromTileCount at their tile count.
            return 1 + (int)Math.Ceiling(((size - tileSize) / step) - 1e-9);
        }

        /// <summary>
        /// The extent of <paramref name="tileCount"/> tiles of <paramref name="tileSize"/>
        /// overlapping by the fraction <paramref name="overlap"/>.
        /// </summary>
        public static double GetSizeFromTileCount(int tileCount, double tileSize, double overlap)
        {
            if (tileCount <= 0)
            {
                return 0;
            }

            return tileSize + ((tileCount - 1) * tileSize * (1 - overlap));
        }

        /// <summary>
        /// The tile position nearest to the centre of the positions' bounding box; null when there are none.
        /// </summary>
        public static TilePosition GetCenterTilePosition(IList<TilePosition> positions)
        {
            if (positions == null || positions.Count == 0)
            {
                return null;
            }

            double centerX = (positions.Min(p => p.X) + positions.Max(p => p.X)) / 2;
            double centerY = (positions.Min(p => p.Y) + positions.Max(p => p.Y)) / 2;
            return positions.OrderBy(p => ((p.X - centerX) * (p.X - centerX)) + ((p.Y - centerY) * (p.Y - centerY))).First();
        }

        /// <summary>
        /// The region info (id, name, scan index) of a tile region or single tile region; null for other positioned regions.
        /// </summary>
        public static TileRegionInfo GetTileRegionInfo(IPositionedRegion positionedRegion)
        {
            TileRegion tileRegion = positionedRegion as TileRegion;
            if (tileRegion != null)
            {
                return new TileRegionInfo(tileRegion.Id, tileRegion.Name, tileRegion.ScanIndex);
            }

            SingleTileRegion singleTileRegion = positionedRegion as SingleTileRegion;
            return singleTileRegion == null ? null : new TileRegionInfo(singleTileRegion.Id, singleTileRegion.Name, 0);
        }

        /// <summary>
        /// The serializable info of a positioned region: its id (a region's id, a support point's template shape id)
        /// and its centre and Z; null for null.
        /// </summary>
        public static PositionedRegionInfo GeneratePositionedRegionInfo(IPositionedRegion positionedRegion)
        {
            if (positionedRegion == null)
            {
                return null;
            }

            TileRegionInfo regionInfo = GetTileRegionInfo(positionedRegion);
            SupportPoint supportPoint = positionedRegion as SupportPoint;
            return new PositionedRegionInfo
            {
                Id = regionInfo != null ? regionInfo.Id.ToString(CultureInfo.InvariantCulture) : (supportPoint != null ? supportPoint.TemplateShapeId : string.Empty),
                X = positionedRegion.CenterPosition.X,
                Y = positionedRegion.CenterPosition.Y,
                Z = positionedRegion.Z,
            };
        }

        /// <summary>
        /// Removes the support point from the region of the sample holder that holds it, for the surface modes that
        /// use support points (global and local surface); true when it was removed.
        /// </summary>
        public static bool RemoveSupportPointMatchingToFocusSurfaceMode(SupportPoint supportPoint, SampleHolder sampleHolder, FocusSurfaceMode surfaceMode)
        {
            if (supportPoint == null || sampleHolder == null || (surfaceMode != FocusSurfaceMode.GlobalSurface && surfaceMode != FocusSurfaceMode.LocalSurface))
            {
                return false;
            }

            foreach (TileRegion region in sampleHolder.TileRegions)
            {
                if (region.SupportPoints.Remove(supportPoint))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the tile positions of every group (region) as a table to the log at debug level.
        /// </summary>
        public static void LogDetailedFocusSurfaceInfoAsTable(TilePositionGroups groups, SampleHolder sampleHolder, ILog2 log, bool includeSupportPoints = false)
        {
            if (groups == null || log == null || !log.IsDebugEnabled)
            {
                return;
            }

            StringBuilder table = new StringBuilder();
            table.AppendLine("Region\tTile\tX\tY\tZ");
            for (int group = 0; group < groups.PositionGroups.Count; group++)
            {
                foreach (TilePosition position in groups.PositionGroups[group])
                {
                    table.AppendFormat(CultureInfo.InvariantCulture, "{0}\t{1}\t{2:F3}\t{3:F3}\t{4:F3}", group + 1, position.ScanIndex, position.X, position.Y, position.Z).AppendLine();
                }
            }

            if (includeSupportPoints && sampleHolder != null)
            {
                table.AppendLine("Support points: X\tY\tZ");
                foreach (SupportPoint point in sampleHolder.TileRegions.SelectMany(r => r.SupportPoints))
                {
                    table.AppendFormat(CultureInfo.InvariantCulture, "{0:F3}\t{1:F3}\t{2:F3}", point.X, point.Y, point.Z).AppendLine();
                }
            }

            log.Debug(table.ToString());
        }
    

        /// <summary>
        /// The region of the sample holder that <paramref name="info"/> names (the inverse of
        /// <see cref="GeneratePositionedRegionInfo"/>): the tile region, single tile region or array
        /// position with its id (the one at the info's position where the id names two), else the
        /// support point of a region at its X and Y with its
        /// template shape id; null when none matches.
        /// </summary>
        public static IPositionedRegion FindPositionedRegionFromInfo(SampleHolder sampleHolder, PositionedRegionInfo info)
        {
            if (sampleHolder == null || info == null)
            {
                return null;
            }

            const double Tolerance = 1e-6;
            long id;
            if (long.TryParse(info.Id, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                // Tile regions and single tile regions count their ids apart, so an id can name one of
                // each: the one at the info's position wins.
                List<IPositionedRegion> candidates = sampleHolder.TileRegions.Where(r => r.Id == id).Cast<IPositionedRegion>()
                    .Concat(sampleHolder.SingleTileRegions.Concat(sampleHolder.SingleTileRegionArrays.SelectMany(a => a.SingleTileRegions)).Where(r => r.Id == id))
                    .ToList();
                IPositionedRegion region = candidates.FirstOrDefault(r => Math.Abs(r.X - info.X) < Tolerance && Math.Abs(r.Y - info.Y) < Tolerance) ?? candidates.FirstOrDefault();
                if (region != null)
                {
                    return region;
                }
            }

            return sampleHolder.TileRegions.SelectMany(r => r.SupportPoints).FirstOrDefault(p =>
                Math.Abs(p.X - info.X) < Tolerance && Math.Abs(p.Y - info.Y) < Tolerance && p.TemplateShapeId == (info.Id ?? string.Empty));
        }

        /// <summary>
        /// A summary of calculated tile positions: the number of groups (regions) and of positions
        /// in all and in each group.
        /// </summary>
        public static string GenerateInfoStringFromPositionsGroup(TilePositionGroups groups)
        {
            if (groups == null)
            {
                return string.Empty;
            }

            StringBuilder info = new StringBuilder();
            info.AppendFormat(CultureInfo.InvariantCulture, "Tile positions: {0} groups, {1} positions", groups.PositionGroups.Count, groups.PositionGroups.Sum(g => g.Count));
            for (int group = 0; group < groups.PositionGroups.Count; group++)
            {
                info.AppendFormat(CultureInfo.InvariantCulture, "; group {0}: {1}", group + 1, groups.PositionGroups[group].Count);
            }

            return info.ToString();
        }

        /// <summary>
        /// Sorts <paramref name="collection"/> in place (stable), moving its items so that bound
        /// views follow.
        /// </summary>
        internal static void SortInPlace<T>(ObservableCollection<T> collection, IComparer<T> comparer)
        {
            List<T> sorted = collection.OrderBy(item => item, comparer).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int oldIndex = collection.IndexOf(sorted[i]);
                if (oldIndex != i)
                {
                    collection.Move(oldIndex, i);
                }
            }
        }

        /// <summary>
        /// Orders regions by the X of their centre, then by Y (arrays by their centre too).
        /// </summary>
        public class RegionCenterPositionComparerFirstX : IComparer<IPositionedRegion>, IComparer<SingleTileRegionArray>
        {
            public int Compare(IPositionedRegion x, IPositionedRegion y)
            {
                return CompareCenters(x.CenterPosition.X, x.CenterPosition.Y, y.CenterPosition.X, y.CenterPosition.Y);
            }

            public int Compare(SingleTileRegionArray x, SingleTileRegionArray y)
            {
                return CompareCenters(x.CenterX, x.CenterY, y.CenterX, y.CenterY);
            }
        }

        /// <summary>
        /// Orders regions by the Y of their centre, then by X (arrays by their centre too).
        /// </summary>
        public class RegionCenterPositionComparerFirstY : IComparer<IPositionedRegion>, IComparer<SingleTileRegionArray>
        {
            public int Compare(IPositionedRegion x, IPositionedRegion y)
            {
                return CompareCenters(x.CenterPosition.Y, x.CenterPosition.X, y.CenterPosition.Y, y.CenterPosition.X);
            }

            public int Compare(SingleTileRegionArray x, SingleTileRegionArray y)
            {
                return CompareCenters(x.CenterY, x.CenterX, y.CenterY, y.CenterX);
            }
        }

        /// <summary>
        /// Orders tile regions and single tile regions by the name of their category (regions
        /// without one first), then by their own name.
        /// </summary>
        public class RegionCategoryNameComparer : IComparer<IPositionedRegion>
        {
            public int Compare(IPositionedRegion x, IPositionedRegion y)
            {
                int result = string.Compare(GetCategoryName(x), GetCategoryName(y), StringComparison.CurrentCulture);
                return result != 0 ? result : string.Compare(GetName(x), GetName(y), StringComparison.CurrentCulture);
            }

            private static string GetCategoryName(IPositionedRegion region)
            {
                TileRegionCategory category = region is TileRegion ? ((TileRegion)region).Category : (region is SingleTileRegion ? ((SingleTileRegion)region).Category : null);
                return category != null ? category.Name : string.Empty;
            }

            private static string GetName(IPositionedRegion region)
            {
                return region is TileRegion ? ((TileRegion)region).Name : (region is SingleTileRegion ? ((SingleTileRegion)region).Name : string.Empty);
            }
        }

        private static int CompareCenters(double first1, double second1, double first2, double second2)
        {
            int result = first1.CompareTo(first2);
            return result != 0 ? result : second1.CompareTo(second2);
        }
    }
}
