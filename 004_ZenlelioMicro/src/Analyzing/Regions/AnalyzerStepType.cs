/*
 * The analysis steps, numbered implicitly 0 to 7; the add and remove enums reuse these numbers.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// The analyzer steps.
  /// </summary>
  public enum AnalyzerStepType
  {
    Frame,
    Segmentation,
    Condition,
    Interactive,
    Features,
    TilingSetup,
    Class,
    Measure,
    Start
  }
}
