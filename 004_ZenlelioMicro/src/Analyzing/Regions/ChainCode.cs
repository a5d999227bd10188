/*
 * Eight chain-code directions in byte values 0 to 7, counterclockwise from east in 45-degree
 * steps.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Directions of a chain code.
  /// </summary>
  public enum ChainCode : byte
  {
    E,
    NE,
    N,
    NW,
    W,
    SW,
    S,
    SE
  }
}
