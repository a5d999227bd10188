/*
 * Either reuse the existing tiles or retile the image.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// How tiles are used.
  /// </summary>
  public enum TileMode
  {
    UseExistingTiles,
    Retile,
    // Names that callers of another version use: they act as the default
    AsShown,
  }
}
