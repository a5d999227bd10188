/*
 * Holds one chord position as a single X value.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// A chord position.
  /// </summary>
  internal struct ChordBin
  {
    public int X;
  }
}
