/*
 * Collects incoming items into groups keyed by tile row, tile column and focal-plane index, and
 * forwards one item per group. The constructor gives the base class a bounds reducer that keeps
 * only the T, C and S ranges. CreateDependencyMapping lists every key an item's position depends
 * on, and MapItemToMinorTileId gives the key that an arriving item fills. ProcessMultipleItems
 * receives a collected list from the base class and delivers only its first element.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// test filter to check if multiple streams in z list of zeroes can be handled
    /// </summary>
    [PlugIn(typeof(IProcessingFilter))]
    public class CollectZsTestFilter : CollectionStrategyFilterBase<Tuple<int, int, int>>
    {
        // Major tile id: for each position consider each Z.
        public CollectZsTestFilter(string filterName)
            : base(filterName, bounds => new SubsetBounds(bounds.GetRange(ImageDimension.T), bounds.GetRange(ImageDimension.C), bounds.GetRange(ImageDimension.S)))
        {
            // Fixed at 10, so each position always expects Z indices 0 through 9.
            NumberOfZs = 10;
        }

        /// <summary>
        /// Z index
        /// </summary>
        private int NumberOfZs { get; set; }

        protected override void ProcessMultipleItems(string key, IList<IProcessingItem> dataItems, CancellationToken cancelToken)
        {
            // Only the first collected item goes downstream; the others are not delivered here. An
            // empty list would throw on this index.
            IProcessingItem firstDataItem = dataItems[0];

            DeliverDownStream(firstDataItem);
        }

        protected override Tuple<int, int, int> MapItemToMinorTileId(IProcessingItem item)
        {
            RowCol op = item.ItemTags.TileLocation;
            // Must match the keys from CreateDependencyMapping. An item whose StartZ lies outside
            // 0..9 yields a key that is not in that list.
            return Tuple.Create(op.Row, item.ItemTags.TileLocation.Column, item.Bounds.StartZ);
        }

        protected override IEnumerable<Tuple<int, int, int>> CreateDependencyMapping(IProcessingItem dataItem)
        {
            SubsetBounds bounds = dataItem.Bounds;
            // Yields lazily; for example, a tile at row 2, column 3 yields (2,3,0) through
            // (2,3,9).
            for (int z = 0; z < NumberOfZs; z++)
            {
                Tuple<int, int, int> key = Tuple.Create(dataItem.ItemTags.TileLocation.Row, dataItem.ItemTags.TileLocation.Column, z);
                yield return key;
            }
        }
    }

}
