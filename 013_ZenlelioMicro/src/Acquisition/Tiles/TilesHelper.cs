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
    }
}
