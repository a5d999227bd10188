namespace Zenlelio.Micro.Processing.Components
{
  using System.Collections.Generic;
  using System.Windows;

  /// <summary>
  /// Creates the 2d tiles of an area.
  /// </summary>
  /// <param name="area">the area to tile</param>
  /// <returns>the tiles</returns>
  public delegate IEnumerable<Int32Rect> CreateTiles2d(Int32Rect area);
}
