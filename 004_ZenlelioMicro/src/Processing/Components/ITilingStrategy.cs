/*
 * Cuts a 2D area or a 3D region into tiles, after Configure has been given the input image.
 */
using System.Windows;

using CyriTix;
using Zenlelio.Micro.Reflection;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Components
{
  public interface ITilingStrategy
  {
    /// <summary>
    /// Call this before either CreateTiles overload.
    /// </summary>
    void Configure([NotNull] ImageAccessor inputImage);

    [NotNull]
    System.Collections.Generic.IEnumerable<Int32Rect> CreateTiles(Int32Rect area);

    [NotNull]
    System.Collections.Generic.IEnumerable<Int32Box> CreateTiles(Int32Box region);
  }
}
