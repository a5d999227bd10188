/*
 * Bit flags for the stored forms of a 2d region, so one byte can mark several at once; Polygon |
 * Chords is 9.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  using System;

  /// <summary>
  /// Representations of a 2d region.
  /// </summary>
  [Flags]
  internal enum Representation2dType : byte
  {
    Polygon = 1,
    Rectangle = 2,
    Cracks = 4,
    Chords = 8,
    InnerChains = 16,
    OuterChains = 32
  }
}
