/*
 * Per-chord intensity accumulators: Init resets a running statistic and Inc folds in one pixel
 * value, with each subclass keeping a different subset of count, sum, sum of squares, minimum and
 * maximum.
 */
using System;
using System.Linq;


namespace Zenlelio.Micro.Analyzing.Regions
{
  internal abstract class ChordDens
  {
    public int X { get; set; }

    public abstract void Init();

    public abstract void Inc(int value);
  }

  internal class ChordDens1All : ChordDens
  {
    public long Sum0 { get; set; }
    public long Sum1 { get; set; }
    public long Sum2 { get; set; }
    public ushort Min { get; set; }
    public ushort Max { get; set; }


    public override void Init()
    {
      Sum0 = 0;
      Sum1 = 0;
      Sum2 = 0;
      // Min starts at the largest ushort so the first Inc always replaces it, and Max starts at 0
      // for the same reason.
      Min = 65535;
      Max = 0;
    }

    public override void Inc(int value)
    {
      Sum0 += 1;
      Sum1 += value;
      // The product is taken in long so the square of a large value can't overflow int; after
      // Init, Inc(10) and Inc(4) give Sum0=2, Sum1=14, Sum2=116, Min=4, Max=10.
      Sum2 += (long)value * value;
      // Min and Max compare values cast to ushort, so inputs are expected to lie in 0..65535.
      Min = Math.Min(Min, (ushort)value);
      Max = Math.Max(Max, (ushort)value);
    }
  }

  internal class ChordDens1Sum01 : ChordDens
  {

    public long Sum0 { get; set; }
    public long Sum1 { get; set; }

    public override void Init()
    {
      Sum0 = 0;
      Sum1 = 0;
    }

    public override void Inc(int value)
    {
      Sum0 += 1;
      Sum1 += value;
    }
  }

  internal class ChordDens1Sum012 : ChordDens
  {

    public long Sum0 { get; set; }
    public long Sum1 { get; set; }
    public long Sum2 { get; set; }

    public override void Init()
    {
      Sum0 = 0;
      Sum1 = 0;
      Sum2 = 0;
    }

    public override void Inc(int value)
    {
      Sum0 += 1;
      Sum1 += value;
      Sum2 += (long)value * value;
    }
  }

  internal class ChordDens1MinMax : ChordDens
  {
    public ushort Min { get; set; }
    public ushort Max { get; set; }

    public override void Init()
    {
      Min = 65535;
      Max = 0;
    }

    public override void Inc(int value)
    {
      Min = Math.Min(Min, (ushort)value);
      Max = Math.Max(Max, (ushort)value);
    }
  }
}
