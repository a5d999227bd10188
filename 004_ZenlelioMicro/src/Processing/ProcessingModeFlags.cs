/*
 * Export processing flags; BurnInAnnotations (128) can be combined with Raw or
 * WithDisplaySettings.
 */
namespace Zenlelio.Micro.Processing
{
  using System;

  /// <summary>
  /// How images are processed on export.
  /// </summary>
  [Flags]
  public enum ProcessingModeFlags
  {
    Raw = 1,
    WithDisplaySettings = 2,
    BurnInAnnotations = 128
  }
}
