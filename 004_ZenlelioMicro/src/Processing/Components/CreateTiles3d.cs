namespace Zenlelio.Micro.Processing.Components
{
  using System.Collections.Generic;

  using CyriTix.Primitives;

  /// <summary>
  /// Creates the 3d tiles of a region.
  /// </summary>
  /// <param name="region">the region to tile</param>
  /// <returns>the tiles</returns>
  public delegate IEnumerable<Int32Box> CreateTiles3d(Int32Box region);
}
