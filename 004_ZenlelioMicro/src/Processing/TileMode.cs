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
  }
}
