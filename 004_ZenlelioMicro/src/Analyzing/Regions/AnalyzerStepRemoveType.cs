/*
 * Removable steps; each value equals the AnalyzerStepType member of the same name.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Analyzer steps that can be removed.
  /// </summary>
  public enum AnalyzerStepRemoveType
  {
    Frame = 0,
    Features = 4,
    TilingSetup = 5,
    Class = 6
  }
}
