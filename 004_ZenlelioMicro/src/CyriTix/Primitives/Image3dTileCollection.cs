/*
 * Keeps the 3d tiles of an image as a Collection<T> together with one shared tile size, and builds
 * a neighbour lookup for any tile on request. TileDimensions can only be set from inside the
 * assembly and should be set before lookups are built.
 */
namespace CyriTix.Primitives
{
  using System.Collections.ObjectModel;

  /// <summary>
  /// Class describing the surface boundary of 3d box.
  /// </summary>
  /// <remarks>
  /// Note that this class derives from Collection&lt;T&gt;,which means
  /// that any ICollection method you use is available.
  /// Note that upon deletion, the caller must manually delete any objects stored in this list.
  /// See <see cref="Collection{T}"/>, <see cref="BoundaryZ"/> and <see cref="BoundaryXY"/>
  /// for more information.
  /// </remarks>
  public class Image3dTileCollection : Collection<Image3dTile>
  {
    // *** Constructors ***

    /// <summary>
    /// Initializes a new instance of the <see cref="Image3dTileCollection"/> class using
    /// with its default constructor.
    /// </summary>
    public Image3dTileCollection()
      : base()
    {
    }

    // *** Access methods ***

    /// <summary>
    /// Gets the tile dimensions of  <see cref="ImageTileNeighbor3dMap"/>
    /// </summary>
    public Size3d TileDimensions { get; internal set; }

    /// <summary>
    /// Gets the Neighbor lookup table of the given tile with <paramref name="tileIndex"/>.
    /// </summary>
    /// <param name="tileIndex">the index of tile to lookup</param>
    /// <returns>The neighbor lookup table.</returns>
    public ImageTileNeighbor3dMap GetNeighbourLookup(int tileIndex)
    {
      // A new map is built on every call from this collection, the tile's Position and
      // TileDimensions; an index outside 0 to Count - 1 makes the indexer throw
      // ArgumentOutOfRangeException.
      return new ImageTileNeighbor3dMap(this, this[tileIndex].Position, this.TileDimensions);
    }
  }
}
