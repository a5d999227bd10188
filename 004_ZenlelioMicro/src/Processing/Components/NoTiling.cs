/*
 * Tiling strategy that checks the requested 2D area or 3D region for negative size and int range,
 * then returns it unchanged as its only tile.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Components {

  /// <summary> a tiling strategy that yields the whole input as a single tile </summary>
  internal sealed class NoTiling : ITilingStrategy {
    public NoTiling() {
    }

    void ITilingStrategy.Configure(ImageAccessor inputImage) {
      if (inputImage == null) {
        throw new ArgumentNullException("inputImage");
      }
    }

    public IEnumerable<Int32Box> CreateTiles(Int32Box region) {
      TilingStrategyHelper.CheckRegion(region);
      // Unlike fixed-size tiling, even a zero-sized region comes back as one tile.
      return new[] { region };
    }

    public IEnumerable<Int32Rect> CreateTiles(Int32Rect area) {
      TilingStrategyHelper.CheckArea(area);
      return new[] { area };
    }
  }
}
