/*
 * Mergeable chord features: a ChordFeat folds in statistics either from another feature of its own
 * kind or from a matching ChordDens accumulator, and exposes them through out-parameter getters.
 * The base getters return zero, so a kind that doesn't keep a statistic reports 0 rather than
 * failing.
 */
using System;
using System.Linq;


namespace Zenlelio.Micro.Analyzing.Regions
{
  internal abstract class ChordFeat
  {
    public abstract void AppendValues(ref ChordFeat val);
    public abstract void AppendValues(ref ChordDens val);
    public abstract void Init();

    public virtual void GetSum0(out long val)
    {
      val = 0;
    }

    public virtual void GetSum1(out long val)
    {
      val = 0;
    }

    public virtual void GetSum2(out long val)
    {
      val = 0;
    }

    public virtual void GetMin(out ushort val)
    {
      val = 0;
    }

    public virtual void GetMax(out ushort val)
    {
      val = 0;
    }

    /// <summary>
    /// Three-channel getters; none of the classes here override them, so they return zeros.
    /// </summary>
    public virtual void GetSum1(out long valR, out long valG, out long valB)
    {
      valR = valG = valB = 0;
    }

    public virtual void GetSum2(out long valR, out long valG, out long valB)
    {
      valR = valG = valB = 0;
    }

    public virtual void GetMin(out ushort valR, out ushort valG, out ushort valB)
    {
      valR = valG = valB = 0;
    }

    public virtual void GetMax(out ushort valR, out ushort valG, out ushort valB)
    {
      valR = valG = valB = 0;
    }
  }

  internal class ChordFeat1All : ChordFeat
  {
    long sum0;
    long sum1;
    long sum2;
    ushort min;
    ushort max;

    /// <summary>
    /// Casts the argument to ChordFeat1All, so passing another kind throws InvalidCastException;
    /// sums add and min/max combine, e.g. merging sum0=2, min=4, max=10 with sum0=1, min=7, max=7
    /// gives sum0=3, min=4, max=10.
    /// </summary>
    public override void AppendValues(ref ChordFeat val)
    {
      sum0 += ((ChordFeat1All)val).sum0;
      sum1 += ((ChordFeat1All)val).sum1;
      sum2 += ((ChordFeat1All)val).sum2;
      min = Math.Min(min, ((ChordFeat1All)val).min);
      max = Math.Max(max, ((ChordFeat1All)val).max);
    }

    /// <summary>
    /// Folds one chord's ChordDens1All totals into this feature; any other ChordDens kind fails the
    /// cast.
    /// </summary>
    public override void AppendValues(ref ChordDens val)
    {
      sum0 += ((ChordDens1All)val).Sum0;
      sum1 += ((ChordDens1All)val).Sum1;
      sum2 += ((ChordDens1All)val).Sum2;
      min = Math.Min(min, ((ChordDens1All)val).Min);
      max = Math.Max(max, ((ChordDens1All)val).Max);
    }

    /// <summary>
    /// Must run before the first AppendValues: without it min keeps its default 0 and no merge
    /// could raise it.
    /// </summary>
    public override void Init()
    {
      sum0 = 0;
      sum1 = 0;
      sum2 = 0;
      min = 65535;
      max = 0;
    }

    public override void GetSum0(out long val)
    {
      val = sum0;
    }

    public override void GetSum1(out long val)
    {
      val = sum1;
    }

    public override void GetSum2(out long val)
    {
      val = sum2;
    }

    public override void GetMin(out ushort val)
    {
      val = min;
    }

    public override void GetMax(out ushort val)
    {
      val = max;
    }
  }
}
