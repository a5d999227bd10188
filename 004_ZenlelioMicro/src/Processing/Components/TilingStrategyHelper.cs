/*
 * Shared checks and conversions for tiling. The checks reject negative sizes and extents that end
 * past int.MaxValue. The two CreateTiles overloads let a strategy written for one dimensionality
 * serve the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Components {
  public static class TilingStrategyHelper {
    public static void CheckArea(Int32Rect area)
    {
      if (area.Width < 0 || area.Height < 0)
      {
        throw new ArgumentOutOfRangeException("area");
      }
      // Adding in long keeps the end from wrapping, so X = int.MaxValue - 1 with Width 5 is
      // rejected rather than overflowing to a negative end.
      if ((long)area.X + area.Width > int.MaxValue || (long)area.Y + area.Height > int.MaxValue)
      {
        throw new ArgumentOutOfRangeException("area");
      }
    }

    public static void CheckRegion(Int32Box region)
    {
      if (region.Width < 0 || region.Height < 0 || region.Depth < 0)
      {
        throw new ArgumentOutOfRangeException("region");
      }
      if ((long)region.X + region.Width > int.MaxValue || (long)region.Y + region.Height > int.MaxValue ||
        (long)region.Z + region.Depth > int.MaxValue)
      {
        throw new ArgumentOutOfRangeException("region");
      }
    }

    public static IEnumerable<Int32Box> CreateTiles(
      CreateTiles2d createTiles2d,
      Int32Box region)
    {
      CheckRegion(region);

      var area = new Int32Rect(region.X, region.Y, region.Width, region.Height);
      IEnumerable<Int32Rect> rects = createTiles2d(area);
      IEnumerable<int> zRange = Enumerable.Range(region.Z, region.Depth);
      // Each z slice repeats the same 2D tiles with depth 1, slice after slice. Because rects is
      // lazy, the delegate's sequence is enumerated again for every slice. Depth 0 yields nothing.
      return zRange.SelectMany(z => rects.Select(r => new Int32Box(r.X, r.Y, z, r.Width, r.Height, 1)));
    }

    public static IEnumerable<Int32Rect> CreateTiles(
      CreateTiles3d createTiles3d,
      Int32Rect area)
    {
      CheckArea(area);
      Int32Box region = area.ToBox();
      // Each 3D tile is mapped back to one rectangle, keeping the order of the 3D strategy.
      return createTiles3d(region).Select(boxi => boxi.ToRect());
    }
  }
}
