/*
 * Flags for gray tracing; DontClear uses the same bit, 4096, as TraceImageModes.DontClear.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  using System;

  /// <summary>
  /// Modes for tracing gray images.
  /// </summary>
  [Flags]
  public enum GrayTraceImageModes
  {
    Default = 0,
    ExcludeZero = 1,
    DontClear = 4096
  }
}
