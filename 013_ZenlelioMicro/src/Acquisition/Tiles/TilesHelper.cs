/*
 * Tile arithmetic shared by the tiles setup, the focus point calculator and the acquisition
 * engine: the tile dimension that covers the frames of all cameras used, and the conversion between
 * a region's extent and its tile count for a tile size and an overlap (a fraction, 0 .. 1).
 */
using System;
using System.Collections.Generic;
using System.Windows;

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
    }
}
