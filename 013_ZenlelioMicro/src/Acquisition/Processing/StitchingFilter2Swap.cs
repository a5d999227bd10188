/*
 * Stitching filter variant that buffers tiles outside the reference plane through a paging
 * maintainer in a swap folder. On purge, it collects proxy handles for the released cells and
 * orders them by Z, then by C. It then turns them back into processing items one at a time. After
 * each delivery it blocks while any downstream filter reports overload, so the swapped data is
 * released only as fast as the consumers can take it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// The proper StitchingFilter version.
    /// 
    /// This version uses swapping to disk to handle large amount of data and big
    /// tile sizes but still having good performance.
    /// </summary>
    public class StitchingFilter2Swap : StitchingFilter2
    {
        private string swapFolder;
        private PagingOffReferencePlaneMaintainer offReferencePlaneMaintainer;

        public StitchingFilter2Swap(string name, string swapFolder, LimitedConcurrencyLevelTaskScheduler scheduler, IStitchingFilterEnvironment environment)
            : base(name, scheduler, environment)
        {
            // Only stored here. The maintainer that uses the folder is created later, in
            // ConstructOffReferencePlaneDataMaintainer.
            this.swapFolder = swapFolder;
        }

        protected override IOffReferencePlaneDataMaintainer OffReferencePlaneMaintainer { get { return offReferencePlaneMaintainer; } }

        protected string SwapFolder { get { return swapFolder; } set { swapFolder = value; } }

        protected override void ConstructOffReferencePlaneDataMaintainer()
        {
            offReferencePlaneMaintainer = new PagingOffReferencePlaneMaintainer(SwapFolder);
            // Logs the maintainer's SwapPath rather than the folder argument.
            log.InfoFormat("PagingOffReferencePlaneMaintainer created - folder: \"{0}\"", offReferencePlaneMaintainer.SwapPath);
        }
        protected override void DestructOffReferencePlaneDataMaintainer()
        {
            // Disposes the paging maintainer before dropping the reference. A second call without
            // a new Construct would hit a null reference.
            offReferencePlaneMaintainer.Dispose();
            offReferencePlaneMaintainer = null;
        }

        protected override void PurgeOffReferencePlaneItems()
        {
            // Full purge: the predicate accepts all cells.
            CommonPurgeOffReferencePlaneItems((RowCol rc) => true);
        }
        protected override void TryToPurgeOffReferencePlaneItems()
        {
            // Tentative purge: only cells that already have a stitched position are released.
            CommonPurgeOffReferencePlaneItems((RowCol rc) => StitchingResults.IsTilePreset(rc.Column, rc.Row));
        }

        private void CommonPurgeOffReferencePlaneItems(Func<RowCol, bool> checkFunc)
        {
            var proxyObjects = new List<Tuple<RowCol, object>>();
            // Every proxy is paired with its row/column, so the items can be sorted across cells
            // before any of them is delivered.
            OffReferencePlaneMaintainer.TakeOutProxy(checkFunc, (rc, x) =>
            {
                proxyObjects.AddRange(x.Select(i => new Tuple<RowCol, object>(rc, i)));
            });
            if (log.IsDebugEnabled)
                log.DebugFormat("CommonPurgeOffReferencePlaneItems - got {0} item(s).",
                    proxyObjects.Count);

            // Sort incoming buffers because they may arrive out of order.
            proxyObjects.Sort(new Comparison<Tuple<RowCol, object>>((Tuple<RowCol, object> a, Tuple<RowCol, object> b) =>
                {
                    var aBounds = OffReferencePlaneMaintainer.GetBoundsFromProxy(a.Item2);
                    var bBounds = OffReferencePlaneMaintainer.GetBoundsFromProxy(b.Item2);

                    // Z is compared first, but only when both bounds have a valid Z. Otherwise the
                    // comparison falls through to C.
                    if (aBounds.ValidZ && bBounds.ValidZ)
                    {
                        if (aBounds.StartZ > bBounds.StartZ) return 1;
                        if (aBounds.StartZ < bBounds.StartZ) return -1;
                    }
                    if (aBounds.ValidC && bBounds.ValidC)
                    {
                        if (aBounds.StartC > bBounds.StartC) return 1;
                        if (aBounds.StartC < bBounds.StartC) return -1;
                    }

                    // Items equal in Z and C, or lacking valid bounds, compare as equal. List.Sort
                    // is not stable, so their relative order is not guaranteed.
                    return 0;
                }));

            foreach (var proxy in proxyObjects)
            {
                // Each proxy is converted to a processing item only at delivery time and sent as a
                // single-item sequence, so only one item is materialized per step.
                DeliverDownStreamOffReferencePlaneProcessingItems(proxy.Item1,
                    Enumerable.Repeat(OffReferencePlaneMaintainer.ProxyToProcessingItem(proxy.Item2), 1));

                // The overload check follows every delivery, so at most one extra item is pushed
                // into an overloaded downstream filter before waiting.
                if (CheckIfADownstreamFilterIsOverloaded())
                {
                    WaitUntilDownStreamFilterIsNotOverloadedAnyMore();
                }
            }
        }

        private void WaitUntilDownStreamFilterIsNotOverloadedAnyMore()
        {
            log.Info("Entering Wait-until-not-overloaded-anymore-loop");
            do
            {
                // Polls every 500 ms and blocks the purging thread, with no timeout.
                Thread.Sleep(500);
            } while (CheckIfADownstreamFilterIsOverloaded());
            log.Info("Leaving Wait-until-not-overloaded-anymore-loop");
        }
        private bool CheckIfADownstreamFilterIsOverloaded()
        {
            var ds = DownStreamFilters;
            // A null downstream list counts as not overloaded.
            return ds != null && ds.Any(sinkFilter => sinkFilter.IsOverLoaded);
        }
    }
}
