/*
 * Holds one accumulator per summarized feature and handles them as a group. Add builds an instance
 * by reflection from a MeasureStatisticType: the enum name is appended to the namespace prefix, so
 * MeasureStatisticType.Max becomes Zenlelio.Micro.Analyzing.Measurement.MeasureStatisticMax, which
 * is created through Helpers.ObjectFromString for the Zenlelio.Micro.Processing assembly. When no
 * object comes back nothing is added, so the list can be shorter than the number of Add calls.
 * Accumulate merges another collection item by item, and Copy and Clone rebuild the list from
 * clones of the source items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// Collection of MeasureStatistic classes.
    /// </summary>
    public class MeasureStatisticCollection:List<MeasureStatisticBase>, ICloneable
    {
    #region Initialization
    #endregion
    #region Structuring
    #endregion

    #region Implementation
    /// <summary>
    /// Add an instance of the MeasureStatistic type to the collection.
    /// </summary>
    /// <param name="type">Base string of the type name.</param>
    public void Add(MeasureStatisticType type)
    {
      // Build type name
      string assemblyName = @"Zenlelio.Micro.Analyzing.Measurement.MeasureStatistic" + type.ToString();

      // Create object
      MeasureStatisticBase statisticValue = (MeasureStatisticBase)Helpers.ObjectFromString(@"Zenlelio.Micro.Processing", assemblyName);

      // Finished
      if (statisticValue == null)
        return;

      // Add the instance to our collection
      this.Add(statisticValue);
    }

    /// <summary>
    /// All item in the src collection are accumulated into
    /// the same item of this instance of the MeasureStatisticCollection class.
    /// </summary>
    /// <param name="src">Source collection.</param>
    public void Accumulate(MeasureStatisticCollection src)
    {
      // Items are paired by index, so src must hold at least as many items, built in the same
      // order. For [Sum0, Max] against [Sum0, Max] both pairs merge, while a mismatched pair such
      // as Sum0 with Max is skipped by the item's own type check; a shorter src makes the List
      // indexer throw ArgumentOutOfRangeException.
      for (int iInc = 0; iInc < this.Count; iInc++)
      {
        MeasureStatisticBase thisItem    = this[iInc];
        MeasureStatisticBase sourceItem  = src[iInc];
        thisItem.Accumulate(sourceItem);
      }
    }

    /// <summary>
    /// Copies all properties and fields from another instance of this class into this one.
    /// </summary>
    /// <param name="src">Source collection.</param>
    public void Copy(MeasureStatisticCollection src)
    {
      // Clearing first makes Copy replace the contents instead of appending to them.
      this.Clear();
      // Each item is cloned, so later accumulation on either collection leaves the other
      // unchanged.
      foreach (MeasureStatisticBase src1 in src)
        this.Add(src1.Clone() as MeasureStatisticBase);
    }

    /// <summary>
    /// Copies all properties and fields from this instance of this class into a new one.
    /// </summary>
    /// <returns>A copy of this object.</returns>
    public virtual object Clone()
    {
      MeasureStatisticCollection clone = new MeasureStatisticCollection();
      clone.Copy(this);
      return clone;
    }
    #endregion
  }
}
