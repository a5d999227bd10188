/*
 * Four crack-code directions in byte values 0 to 3, counterclockwise from east.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Directions of a crack code.
  /// </summary>
  public enum CrackCode : byte
  {
    E,
    N,
    W,
    S
  }
}
