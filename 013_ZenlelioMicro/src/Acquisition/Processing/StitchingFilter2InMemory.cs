/*
 * Stitching filter variant that keeps tiles outside the reference plane in an in-memory maintainer
 * until they are released. Release happens in two ways: a full purge hands every buffered item
 * downstream, while a tentative purge releases only the grid positions that already have a
 * stitched position in StitchingResults.
 */
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Stitching in memory.
    /// 
    /// Used to keep all acquired tiles in memory until purging / flushing them gets induced.
    /// Be careful about running out of memory, specially on 32-Bit systems and as well
    /// be carefull with the number of data acquired and the camera using RAW mode including
    /// brighness and color correction afterwards.
    /// 
    /// Prefer to use StichtingFilter2Swap.
    /// </summary>
    public class StitchingFilter2InMemory : StitchingFilter2
    {
        /// <summary>
        /// Created by ConstructOffReferencePlaneDataMaintainer and set back to null by
        /// DestructOffReferencePlaneDataMaintainer. It is null outside that window.
        /// </summary>
        private OffReferencePlaneMaintainer offReferencePlaneMaintainer;

        public StitchingFilter2InMemory(string name, LimitedConcurrencyLevelTaskScheduler scheduler, IStitchingFilterEnvironment environment)
            : base(name, scheduler, environment)
        {
        }

        protected override IOffReferencePlaneDataMaintainer OffReferencePlaneMaintainer { get { return offReferencePlaneMaintainer; } }

        protected override void ConstructOffReferencePlaneDataMaintainer()
        {
            offReferencePlaneMaintainer = new OffReferencePlaneMaintainer();
        }
        protected override void DestructOffReferencePlaneDataMaintainer()
        {
            // The reference is only dropped here, with no Dispose call, unlike the swap variant.
            offReferencePlaneMaintainer = null;
        }

        protected override void PurgeOffReferencePlaneItems()
        {
            // The predicate accepts every row/column, so every buffered item is taken out and
            // delivered.
            OffReferencePlaneMaintainer.TakeOut((RowCol rc) => true, DeliverDownStreamOffReferencePlaneProcessingItems);
        }
        protected override void TryToPurgeOffReferencePlaneItems()
        {
            // Only cells whose tile already has a stitched position are released. The rest stay
            // buffered for a later call.
            OffReferencePlaneMaintainer.TakeOut((RowCol rc) => StitchingResults.IsTilePreset(rc.Column, rc.Row), DeliverDownStreamOffReferencePlaneProcessingItems);
        }
    }
}
