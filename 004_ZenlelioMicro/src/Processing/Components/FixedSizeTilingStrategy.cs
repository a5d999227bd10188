/*
 * Cuts a 2D area or 3D region into tiles of one constant width, height and depth, given in scan
 * order, with the last tile on each axis cut short to fit. The 2D entry point turns the area into
 * a box through TilingStrategyHelper, runs the 3D loop and turns the boxes back into rectangles,
 * so both shapes share one tiling rule. Configuring with an image only checks that it is non-null,
 * because the tile size never depends on the image.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Components {
  /// <summary> a constant tiling strategy </summary>
  internal sealed class FixedSizeTilingStrategy : ITilingStrategy {
    /// <summary>
    /// Every size must be at least 1, because a zero step would stop the tiling loops from ever
    /// advancing.
    /// </summary>
    public FixedSizeTilingStrategy(int width, int height, int depth) {
      if (width < 1) {
        throw new ArgumentOutOfRangeException("width");
      }

      if (height < 1) {
        throw new ArgumentOutOfRangeException("height");
      }

      if (depth < 1) {
        throw new ArgumentOutOfRangeException("depth");
      }

      this.Width = width;
      this.Height = height;
      this.Depth = depth;
    }

    /// <summary>
    /// The two-argument form uses depth 1, so every tile covers a single z slice.
    /// </summary>
    public FixedSizeTilingStrategy(int width, int height)
      : this(width, height, 1) {
    }

    public int Height {
      get;
      private set;
    }

    public int Width {
      get;
      private set;
    }

    public int Depth {
      get;
      private set;
    }

    /// <param name="area">The area to be tiled.</param>
    /// <returns>
    /// The tiles ordered in scan order.
    /// </returns>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// 	<paramref name="area"/> has a negative size or exceeds the <see cref="int"/> range.
    /// </exception>
    public IEnumerable<Int32Rect> CreateTiles(Int32Rect area)
    {
      return TilingStrategyHelper.CreateTiles(createTiles3d: CreateTiles, area: area);
    }

    void ITilingStrategy.Configure(ImageAccessor inputImage) {
      if (inputImage == null) {
        throw new ArgumentNullException("inputImage");
      }
    }

    public override string ToString() {
      var sb = new System.Text.StringBuilder();
      sb.Append(this.GetType().FullName);
      sb.Append(" {Width: ").Append(this.Width);
      sb.Append(", Height: ").Append(this.Height);
      // Depth is left out of the text when it is 1, so 2D strategies print only width and height.
      if (this.Depth != 1) {
        sb.Append(", Depth: ").Append(this.Depth);
      }
      sb.Append('}');
      return sb.ToString();
    }

    public IEnumerable<Int32Box> CreateTiles(Int32Box region) {
      TilingStrategyHelper.CheckRegion(region);

      int w = this.Width;
      int h = this.Height;
      int d = this.Depth;

      int operandZ = region.Depth;
      // Each axis tracks the extent still remaining rather than an end coordinate, with x moving
      // fastest, then y, then z. Example: X=10, Width=100 and tile width 64 give tiles at x=10
      // (width 64) and x=74 (width 36). A zero extent on any axis yields no tiles.
      for (int z = region.Z; operandZ > 0; z+=d, operandZ-=d) {
        int operandY = region.Height;
        for (int y = region.Y; operandY > 0; y+=h, operandY-=h) {
          int operandX = region.Width;
          for (int x = region.X; operandX > 0; x += w, operandX -= w) {
            yield return new Int32Box(x, y, z, Math.Min(w, operandX), Math.Min(h, operandY), Math.Min(d, operandZ));
          }
        }
      }
    }
  }
}
