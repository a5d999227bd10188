/*
 * Display name of the built-in multichannel analyzer script, kept as a string constant.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Names of the built-in scripts.
  /// </summary>
  public static class ScriptNames
  {
    public const string Analyzer2dMultiChannel = "Builtin Multichannel";
  }
}
