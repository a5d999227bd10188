/*
 * The video format comes from given parameters or from the image document.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// How the video format is determined.
  /// </summary>
  public enum VideoFormatDeterminationMode
  {
    UseGivenParameters,
    DetermineFromImageDocument
  }
}
