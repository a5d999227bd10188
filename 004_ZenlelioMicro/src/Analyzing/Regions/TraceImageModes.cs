/*
 * Flags for tracing images; Default and AddOnlyObjectRegions are both 0, so neither can be tested
 * with HasFlag, which is always true for zero. Bits 4 to 128 pick single hierarchy levels 0 to 5.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  using System;

  /// <summary>
  /// Modes for tracing images.
  /// </summary>
  [Flags]
  public enum TraceImageModes
  {
    Default = 0,
    AddOnlyObjectRegions = 0,
    AddOnlyBackgroundRegions = 1,
    AddAllRegions = 2,
    AddLevel0Region = 4,
    AddLevel1Regions = 8,
    AddLevel2Regions = 16,
    AddLevel3Regions = 32,
    AddLevel4Regions = 64,
    AddLevel5Regions = 128,
    AddFullHierarchy = 256,
    FillLastLevel = 512,
    Gray = 1024,
    Dens = 2048,
    DontClear = 4096
  }
}
