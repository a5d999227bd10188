/*
 * Keeps one BorderTiles for each single region class of the analysis setting, keyed by class name,
 * and later connects and merges each one into the region collection of the same name; classes that
 * have no collection there are skipped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

#region using

using Zenlelio.Micro.Analyzing.Regions;
using CyriTix.Primitives;

#endregion

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    ///     List of all BorderTiles
    /// </summary>
    class BorderTilesCollection : KeyedCollection<string, BorderTiles>
    {

        public BorderTilesCollection(ImageAnalysisSetting ias, AnalysisImageTileCollection tiles)
        {
            // Two classes with the same name make Add throw, because KeyedCollection rejects
            // duplicate keys.
            var classnames = ias.GetRegionClassNames(RegionClassType.Single);
            foreach (var classname in classnames)
            {
                var borderTiles = new BorderTiles(classname, ias.MeasureFrame, tiles);
                this.Add(borderTiles);
            }
        }

        public void Merge(Regions2dCollection regsColl)
        {
            for (int i = 0; i < this.Count; i++)
            {
                var borderTiles = this[i];
                if(regsColl.Contains(borderTiles.Name))
                {
                    var regs = regsColl[borderTiles.Name];
                    // Connecting must come before merging, since merging reads the groups that
                    // connecting fills.
                    borderTiles.ConnectTileRegions();
                    borderTiles.MergeTileRegions(regs);
                }
            }
        }

        protected override string GetKeyForItem(BorderTiles item)
        {
            return item.Name;
        }

    }
}
