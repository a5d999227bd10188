/*
 * Describes one overlap between two tiles by their indices: its angle, fixed and moving bounds,
 * matrix, confidence and spanning-tree flag. Equality and hashing depend only on the unordered
 * pair of tile indices, so a HashSet stores each tile pair once whichever tile came first.
 */
using System;

using CyriTix;
using Zenlelio.Micro.Processing.Numerics;


namespace Zenlelio.Micro.Processing
{
  public class Overlap : IEquatable<Overlap>
  {
    readonly int indexTile1;
    readonly int indexTile2;
    public Overlap(int indexTile1, int indexTile2)
    {
      this.indexTile1 = indexTile1;
      this.indexTile2 = indexTile2;
    }
    public int IndexTile1
    {
      get { return indexTile1; }
    }
    public int IndexTile2
    {
      get { return indexTile2; }
    }
    public int Id { get; set; }
    public double Angle { get; set; }
    public SubsetBounds MovingBounds { get; set; }
    public SubsetBounds FixedBounds { get; set; }
    public Matrix Matrix { get; set; }
    public double Confidence { get; set; }
    public bool IsPartOfMinimumSpanningTree { get; set; }

    public override bool Equals(object obj)
    {
      Overlap other = obj as Overlap;
      return other != null && Equals(other);
    }
    /// <summary>
    /// Tiles (3, 5) and (5, 3) compare equal; no other property takes part in the comparison.
    /// </summary>
    public bool Equals(Overlap other)
    {
      if (other == null)
      {
        return false;
      }
      return
        ((other.IndexTile1 == indexTile1) && (other.IndexTile2 == indexTile2))
        || ((other.IndexTile2 == indexTile1) && (other.IndexTile1 == indexTile2))
        // equal since each overlap may only exists once for a pair of tiles.
         ;
    }

    /// <summary>
    /// XOR is symmetric, so swapped pairs hash alike; for example both (3, 5) and (5, 3) give 6.
    /// </summary>
    public override int GetHashCode()
    {
      return indexTile1 ^ indexTile2;
    }

  }
}
