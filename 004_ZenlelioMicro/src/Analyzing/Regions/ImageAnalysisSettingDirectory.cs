/*
 * Whether analysis settings are kept in the user or the workgroup directory.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Where analysis settings are stored.
  /// </summary>
  public enum ImageAnalysisSettingDirectory
  {
    User,
    Workgroup
  }
}
