/*
 * Flags for what is released; Level0 to Level3 use the two low bits, and ImageAccessorAndContainer
 * 48 = 16 | 32, All 50 = 48 | 2, Default 18 = 16 | 2.
 */
namespace CyriTix
{
  using System;

  /// <summary>
  /// What is released on deallocation.
  /// </summary>
  [Flags]
  public enum DeAllocationLevel
  {
    Level0 = 0,
    Level1 = 1,
    Level2 = 2,
    Level3 = 3,
    ImageAccessor = 16,
    Container = 32,
    UseStreamSwap = 64,
    StopAtThreshold = 128,
    ImageAccessorAndContainer = 48,
    All = 50,
    Default = 18
  }
}
