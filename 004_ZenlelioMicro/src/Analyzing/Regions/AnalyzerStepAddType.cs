/*
 * Lists the addable steps; only TilingSetup, whose value 5 matches AnalyzerStepType.TilingSetup.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Analyzer steps that can be added.
  /// </summary>
  public enum AnalyzerStepAddType
  {
    TilingSetup = 5
  }
}
