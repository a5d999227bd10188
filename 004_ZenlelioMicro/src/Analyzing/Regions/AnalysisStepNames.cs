/*
 * String names of the analysis steps; each constant's text equals its own name, so it matches the
 * AnalyzerStepType member of that name, while Class2 has no such member.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Names of the analysis steps.
  /// </summary>
  public static class AnalysisStepNames
  {
    public const string Class = "Class";

    public const string Class2 = "Class2";

    public const string Frame = "Frame";

    public const string TilingSetup = "TilingSetup";

    public const string Segmentation = "Segmentation";

    public const string Condition = "Condition";

    public const string Interactive = "Interactive";

    public const string Features = "Features";

    public const string Measure = "Measure";
  }
}
