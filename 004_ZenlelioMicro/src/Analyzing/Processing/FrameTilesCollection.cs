/*
 * Holds a single FrameTiles built from the given measure frame, tile collection and overlap; the
 * constructor creates it and adds it as the only entry.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Processing
{
  /// <summary>
  /// Coolection of frame tiles
  /// </summary>
  internal class FrameTilesCollection : List<FrameTiles>
  {
    /// <summary>Constructor </summary>
    public FrameTilesCollection(
      MeasureFrame measureFrame,
      AnalysisImageTileCollection tiles,
      int overlap)
    {
      FrameTiles ft = new FrameTiles(measureFrame, tiles, overlap);
      this.Add(ft);
    }
  }
}
