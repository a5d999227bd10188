/*
 * Chooses a built-in analysis setting: Default, ExternalMask, Empty, Binary or WholeImage.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// The built-in analysis settings.
  /// </summary>
  public enum BuiltinAnalysisSettingType
  {
    Default,
    ExternalMask,
    Empty,
    Binary,
    WholeImage
  }
}
