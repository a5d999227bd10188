/*
 * Hands out tiling strategies: one shared factory, one shared no-tiling strategy, and a new
 * fixed-size or standard strategy on each call. The methods are virtual and the constructor is
 * protected internal, so a derived factory can swap in its own strategies.
 */
using System;
using Zenlelio.Micro.Processing.Components;
using CyriTix.Primitives;
using CyriTix;

namespace Zenlelio.Micro.Processing.Components {
  public class TilingStrategyFactory {
    /// <summary>
    /// Lazy defaults to thread-safe creation, so concurrent first reads of Default all see the same
    /// instance.
    /// </summary>
    private static readonly Lazy<TilingStrategyFactory> defaultInstance = new Lazy<TilingStrategyFactory>(() => new TilingStrategyFactory());

    /// <summary>
    /// NoTiling holds no state, so one instance can be shared by every caller.
    /// </summary>
    private static readonly Lazy<ITilingStrategy> noTiling = new Lazy<ITilingStrategy>(() => new NoTiling());

    protected internal TilingStrategyFactory() {
    }
    public static TilingStrategyFactory Default {
      get { return defaultInstance.Value; }
    }

    public virtual ITilingStrategy GetFixedSizeTilingStrategy(int width, int height) {
      return new FixedSizeTilingStrategy(width, height);
    }
    public virtual ITilingStrategy GetFixedSizeTilingStrategy(int width, int height, int depth) {
      return new FixedSizeTilingStrategy(width, height, depth);
    }

    public virtual ITilingStrategy GetNoTilingStrategy() {
      return noTiling.Value;
    }

    public virtual ITilingStrategy GetStandardTilingStrategy2d(
      Image2dTileMode tilingMode,
      PixelType initialPixelType,
      long maxMemory,
      float memoryOverhead,
      int concurrencyLevel)
    {
      return new StandardTilingStrategy2d(tilingMode, initialPixelType, maxMemory, memoryOverhead, concurrencyLevel);
    }

    public virtual ITilingStrategy GetStandardTilingStrategy3d(
      Image3dTileMode tilingMode,
      PixelType initialPixelType,
      long maxMemory,
      float memoryOverhead,
      int concurrencyLevel)
    {
      return new StandardTilingStrategy3d(tilingMode, initialPixelType, maxMemory, memoryOverhead, concurrencyLevel);
    }
  }
}
