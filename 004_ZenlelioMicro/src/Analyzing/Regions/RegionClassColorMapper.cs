/*
 * Builds a 256-entry colour table indexed by region class ID. Every slot first gets
 * LabelRegions2d.GetUniqueColor of its index. Then the classes in the subtree of the current class
 * overwrite their slots with their own Color; when no current class is set, the whole tree from
 * the root does this.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;

namespace Zenlelio.Micro.Analyzing.Regions {
  public class RegionClassColorMapper {
    /// <summary>
    /// The array is allocated once and refilled on every ClassMap read, so every caller receives
    /// the same array instance. Class IDs must lie in 0 to 255.
    /// </summary>
    private System.Windows.Media.Color[] classMap = new System.Windows.Media.Color[256];
    private RegionClass regionClassRoot;
    private RegionClass regionClassCur;
    public RegionClassColorMapper(RegionClass regionClassRoot, RegionClass regionClassCur)
    { 
        this.regionClassRoot = regionClassRoot;
        this.regionClassCur = regionClassCur; 
    }
 
    public System.Windows.Media.Color[] ClassMap
    {
        get
        {
          for (int i = 0; i < 256; i++)
            classMap[i] = LabelRegions2d.GetUniqueColor(i);
          Map();
          return classMap; 
        }
    }

    private void Map()
    {
      this.Walk(item => { });
    }

    private void Walk(Action<RegionClass> itemAction)
    {
      RegionClass rc = regionClassRoot;
      RegionClass sts = regionClassCur; 
      Stack<RegionClass> items = new Stack<RegionClass>();
      items.Push(rc);
      if (sts == null)
        sts = rc; 
      while (items.Count > 0)
      {
        RegionClass item = items.Pop();
        if (item == sts)
        { 
          var Color = item.Color;
          int pending = 1;
          items.Push(item);
          // pending counts the subtree nodes still on the stack. They sit above the other pending
          // items, so only the selected class and its descendants are recoloured. For example, a
          // selected class with two leaf parts pops three items.
          while (pending-- != 0)
          {
            item = items.Pop();
            classMap[item.ID] = item.Color;
            itemAction(item);
            foreach (RegionClass rchild in item.Parts)
            {
              items.Push(rchild);
              pending++;
            }
          }
        }
        else
        {  
          foreach (RegionClass rchild in item.Parts)            
            items.Push(rchild);          
        }
      }
    }
  }
}
