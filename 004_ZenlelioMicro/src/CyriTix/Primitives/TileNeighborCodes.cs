namespace CyriTix.Primitives
{
  using System;

  /// <summary>
  /// Description of Neighbors of a tile
  /// </summary>
  /// <remarks>
  /// We uses enumeration codes to store all possible relative neighbor
  /// tile position as bit flags.
  /// </remarks>
  [Flags]
  public enum TileNeighborCodes
  {
    /// <summary>
    /// Tile has neighbor tile on East/Right
    /// </summary>
    E = 1,

    /// <summary>
    /// Tile has neighbor tile on North/Top
    /// </summary>
    N = 2,

    /// <summary>
    /// Tile has neighbor tile on West/Left
    /// </summary>
    W = 4,

    /// <summary>
    /// Tile has neighbor tile on South/Bottom
    /// </summary>
    S = 8,

    /// <summary>
    /// Treat all neighbor tiles existing
    /// </summary>
    All = 15
  }
}
