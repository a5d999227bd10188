/*
 * Carries the WPF pixel format of one channel for OME export.
 */
namespace Zenlelio.Micro.Processing
{
  using System.Windows.Media;

  /// <summary>
  /// Channel information for the OME export.
  /// </summary>
  public struct OMEChannelInfo
  {
    public PixelFormat PixelFormat;
  }
}
