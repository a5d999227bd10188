/*
 * Bit flags for the forms of a 3d region; value 4 is unused, and Chords keeps 8 as in the 2d
 * flags.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  using System;

  /// <summary>
  /// Representations of a 3d region.
  /// </summary>
  [Flags]
  internal enum Representation3dType : byte
  {
    Surface = 1,
    Box = 2,
    Chords = 8
  }
}
