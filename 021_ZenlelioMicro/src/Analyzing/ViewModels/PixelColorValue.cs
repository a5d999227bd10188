/*
 * Enumerates the components Red, Green, Blue and Gray for showing pixel values; Red is the zero
 * default.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
  #region Enumerations

  /// <summary>
  /// Available ColorMode for visualizing of rgb-value in Pixel image
  /// </summary>
  public enum PixelColorValue
  {
    Red,
    Green,
    Blue,
    Gray,
  }

  #endregion Enumerations
}
