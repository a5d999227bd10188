/*
 * Chooses between the All and the Custom pan option.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Pan options.
  /// </summary>
  public enum PanOption
  {
    All,
    Custom
  }
}
