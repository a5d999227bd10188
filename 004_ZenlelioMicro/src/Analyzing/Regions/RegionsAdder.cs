/*
 * Folds the region sets and region instances of successive analysis runs into one growing result.
 * Each Accumulate call first renumbers the incoming instance tree against a running ID offset and
 * a per-class table of first-seen instance IDs. It then merges region sets by name and instances
 * by region class ID, and gives each region a per-name Index that continues from the previous
 * call. AccumulateMeasureStatistic is called separately to fold measurement statistics into the
 * merged instances, and it skips one call whenever a merge has just taken over a new instance.
 * DisableAccumulate limits merging to registering names and classes not yet present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.Regions {
  internal class RegionsAdder {
    private Regions2dCollection regionsCollection;
    private Region2dInstanceCollection regionInstanceCollection;
    /// <summary>
    /// Next Region2d.Index for each region-set name. It starts at 1 and advances by the set's Count
    /// after each call.
    /// </summary>
    private Dictionary<string, int> currentIDs;
    /// <summary>
    /// Sum of CurrentID over every instance collection already merged. It is added to incoming
    /// instance IDs so that IDs from different runs don't collide.
    /// </summary>
    private int currentID;
    /// <summary>
    /// True after construction and whenever a merge adds a new instance. The next
    /// AccumulateMeasureStatistic call then only clears it and folds nothing.
    /// </summary>
    private bool dontAccumulateRegions;
    /// <summary>
    /// Indexed by region class ID, this holds the first instance ID seen for that class, or -1 when
    /// none has been seen. Class IDs must be below 256.
    /// </summary>
    private int[] currentRegionIDs1 = new int[256];
    private bool disableAccumulate;

    public RegionsAdder()
    {
      this.currentIDs = new Dictionary<string, int>();
      this.regionsCollection = new Regions2dCollection();
      this.regionInstanceCollection = new Region2dInstanceCollection();
      this.dontAccumulateRegions = true;
    }

    public Regions2dCollection RegionsCollection
    {
      get
      {
        return this.regionsCollection;
      }
    }

    public Region2dInstanceCollection RegionInstanceCollection
    {
      get
      {
        return this.regionInstanceCollection;
      }
    }

    public bool DisableAccumulate
    {
        get { return disableAccumulate; }
        set { disableAccumulate = value; }
    }

    /// <summary>
    /// Statistics are folded pairwise by position: entry i of ric goes into entry i of the
    /// accumulated collection. Both collections must therefore list instances in the same order,
    /// and the accumulated one must be at least as long. A missing target collection is replaced by
    /// a clone, while an existing one accumulates.
    /// </summary>
    public void AccumulateMeasureStatistic(Region2dInstanceCollection ric)
    {
      if (this.dontAccumulateRegions)
      {
        this.dontAccumulateRegions = false;
        return;
      }
      // Measure Statistic
      for(int index1 = 0;index1 < ric.Count;index1++)
      {
        Micro.Analyzing.Measurement.MeasureStatisticCollection msrc = ric[index1].MeasureStatisticCollection;
        if (msrc != null)
        {
          Micro.Analyzing.Measurement.MeasureStatisticCollection msdst = this.RegionInstanceCollection[index1].MeasureStatisticCollection;
          if (msdst == null)             
            msdst = msrc.Clone() as Micro.Analyzing.Measurement.MeasureStatisticCollection;
          else
            msdst.Accumulate(msrc);
          this.RegionInstanceCollection[index1].MeasureStatisticCollection = msdst;
        }
      }
    }

    public void Accumulate(ImageAnalysisSetting ias, Regions2dCollection regs, Region2dInstanceCollection ric)
    {
        // The table is reset only while no IDs have been accumulated, so later runs reuse the
        // instance IDs recorded during the first one.
        if (this.currentID == 0)
        {
            for (int i = 0; i < this.currentRegionIDs1.Length; i++)
                this.currentRegionIDs1[i] = -1;
        }
        int pid, count, k;
        RegionClass pRegionClass;
        foreach (Region2dInstance item in ric)
        {
            // Records the first instance ID for each parent class and for each part class of the
            // instance's class. The ID is read before AssignIds shifts it.
            pid = ias.GetParentID(item.ClassID);
            if (this.currentRegionIDs1[pid] < 0)
                this.currentRegionIDs1[pid] = item.ID + this.currentID;

            pRegionClass = ias.GetRegionClass(item.ClassID);
            if (pRegionClass.Parts != null)
            {
                count = pRegionClass.Parts.Count;
                for (k = 0; k < count; k++)
                {
                    RegionClass part = pRegionClass.Parts[k];
                    if (this.currentRegionIDs1[part.ID] < 0)
                        this.currentRegionIDs1[part.ID] = item.ID + this.currentID;
                }
            }
        }

        // Generate root instance
        Region2dInstance rootInstance = ric.MakeRootInstance(null);
        // Remapping must happen before currentID grows, because the offset applied here is the
        // total of earlier runs. For example, after a first run with CurrentID 40, a depth-3
        // instance with ID 5 becomes 45.
        this.AssignIds(rootInstance, 0);

        currentID += ric.CurrentID;
      
        this.Accumulate(regs);
        this.Accumulate(ric);
      
      // Update IDs and calculate Count
      foreach (Regions2d rc in (System.Collections.ObjectModel.Collection<Regions2d>) regs)
      {
        if (rc != null)
        {
          string name = rc.Name;
          if (!this.currentIDs.ContainsKey(name))
            this.currentIDs[name] = 1;
          int nextIndex = this.currentIDs[name];
          for (int index = 0; index < rc.Regions.Count; ++index)
          {
            Micro.Analyzing.Regions.Region2d region2d = rc.Regions[index];
            region2d.Index = nextIndex++;
          }  
          this.currentIDs[name] = this.currentIDs[name] + rc.Count;
        }
      }
    }

    private void Accumulate(Regions2dCollection src)
    {
      // With accumulation disabled, only unseen names are registered; their regions are not
      // appended.
      if(this.DisableAccumulate)
      {
        foreach (Regions2d regions2d in (System.Collections.ObjectModel.Collection<Regions2d>) src)
        {
          if (regions2d != null)
          {
            string str = regions2d.Name;
            int id = regions2d.ID;
            if (!this.RegionsCollection.Contains(str))
              this.RegionsCollection.Add(str, id);
          }    
        }
        return;
      }
      foreach (Regions2d regions2d in (System.Collections.ObjectModel.Collection<Regions2d>) src)
      {
        if (regions2d != null)
        {
          string str = regions2d.Name;
          int id = regions2d.ID;
          if (!this.RegionsCollection.Contains(str))
            this.RegionsCollection.Add(str, id);
          Regions2d regions2d1 = this.RegionsCollection[str];
          int count = regions2d.Count;
          for (int index = 0; index < count; ++index)
          {
            Region2d region2d = regions2d[index];
            if (region2d != null)
              regions2d1.Append(region2d);
          }
        }
      }
    }

    private void Accumulate(Region2dInstanceCollection ricsrc)
    {
      if(this.DisableAccumulate)
      {
        // Instances are matched by region class ID. An unseen class adds the incoming instance
        // itself and arms the statistics skip, while known classes receive nothing.
        foreach (Region2dInstance region2dInstance1 in ricsrc)
        {
          Region2dInstance region2dInstance2 = null;
          foreach (Region2dInstance region2dInstance3 in this.RegionInstanceCollection)
          {
            if (region2dInstance3.RegionClass.ID == region2dInstance1.RegionClass.ID)
            {
              region2dInstance2 = region2dInstance3;
              break;
            }
          }
          if (region2dInstance2 == null)
          {
            RegionInstanceCollection.Add(region2dInstance1);
            this.dontAccumulateRegions = true;
          }
        }
        return;
      }
      foreach (Region2dInstance region2dInstance1 in ricsrc)
      {
        Region2dInstance region2dInstance2 = null;
        foreach (Region2dInstance region2dInstance3 in this.RegionInstanceCollection)
        {
          if (region2dInstance3.RegionClass.ID == region2dInstance1.RegionClass.ID)
          {
            region2dInstance2 = region2dInstance3;
            break;
          }
        }
        // For an unknown class the incoming instance is taken over. For a known class, its parts
        // are appended to the existing instance's parts.
        if (region2dInstance2 == null)
        {
          this.RegionInstanceCollection.Add(region2dInstance1);
          this.dontAccumulateRegions = true;
        }
        else
        {
          int count = region2dInstance1.Parts.Count;
          if (count > 0)
          {
            for (int index = 0; index < count; ++index)
            {
              Region2dInstance region2dInstance3 = region2dInstance1.Parts[index];
              region2dInstance2.Parts.Add(region2dInstance3);
            }
          }
        }
      }
    }

    /// <summary>
    /// Walks the instance tree depth first. The region's ID is always set from the instance ID plus
    /// the offset before that ID changes. Depth-1 instances take the ID recorded for their class
    /// when there is one. Depth-2 instances take the recorded ID as their parent and shift their
    /// own ID. Deeper ones shift both ID and ParentID, and the root at depth 0 keeps its IDs.
    /// </summary>
    private void AssignIds(Region2dInstance ri, int depth)
    {
      if (ri.Region != null)
        ri.Region.ID = ri.ID + this.currentID;
      if (depth > 2)
      {
        ri.ParentID += this.currentID;
        ri.ID += this.currentID;
      }
      else if (depth > 1)
      {
        if (this.currentRegionIDs1[ri.ClassID] >= 0)
          ri.ParentID = this.currentRegionIDs1[ri.ClassID];
        ri.ID += this.currentID;
      }
      else if (depth > 0)
      {
        if (this.currentRegionIDs1[ri.ClassID] >= 0)
          ri.ID = this.currentRegionIDs1[ri.ClassID];
      }
      int count = ri.Parts.Count;
      for (int index = 0; index < count; index++)
        this.AssignIds(ri.Parts[index], depth + 1);
    }
  }
}
