/*
 * Variant of the shrink-first pyramid filter that limits memory by letting halved tiles leave RAM.
 * Camera tiles are wrapped in a ProcessingItemShim and registered with the pager after halving,
 * while other tiles have their data block asked to make space. While a group is composed, its
 * pageable tiles are locked resident and then unlocked, and the pager is dropped once processing
 * finishes.
 */
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Acquisition.Tiles;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// This filter is similar to <see cref="SimpleMultiTileShrinkFirstPyramidFilter"/>, but can also swap tiles.<br/>
    /// The swap operation is triggered when the code determines that the output file can not hold all the data at once. 
    /// The data will then be swaped to temporary files on disk.
    /// </summary>
    public class SimpleMultiTileShrinkFirstAndSwapPyramidFilter : SimpleMultiTileShrinkFirstPyramidFilter
    {
        private ProcessingItemPagerCameraImageStreamBase pager;

        public SimpleMultiTileShrinkFirstAndSwapPyramidFilter(string filterName, LimitedConcurrencyLevelTaskScheduler scheduler, ProcessingItemPagerCameraImageStreamBase pager)
            : base(filterName, scheduler)
        {
            this.pager = pager;
        }

        protected override void FinishProcessing()
        {
            base.FinishProcessing();
            // Clearing the pager after the base has drained every queue means tiles halved later
            // stay in memory.
            pager = null;
        }

        protected override void ShrinkTaskCore(IProcessingItem pi, CancellationToken token)
        {
            if (pi is ICameraProcessingItem)
            {
                // The shim wraps the halved item so that it can be registered with the pager.
                ProcessingItemShim shrinkedDataItem = new ProcessingItemShim(CreateShrinkedProcessingItem(pi));
                var shrink = new PyramidDown2()
                {
                    Input = ProcessingItemUtils.Image2dFromProcessingItem(pi),
                    Output = ProcessingItemUtils.Image2dFromProcessingItem(shrinkedDataItem)
                };
                shrink.Execute();
                // The pager is null after FinishProcessing, and then the halved tile is not paged.
                if (pager != null)
                {
                    shrinkedDataItem.AddToPager(pager);
                }
                AddShrinkedProcessingItem(shrinkedDataItem);
            }
            else
            {
                IProcessingItem shrinkedDataItem = CreateShrinkedProcessingItem(pi);
                var shrink = new PyramidDown2()
                {
                    Input = ProcessingItemUtils.Image2dFromProcessingItem(pi),
                    Output = ProcessingItemUtils.Image2dFromProcessingItem(shrinkedDataItem)
                };
                shrink.Execute();
                // Non-camera items do not go to the pager; MakeSpace is called on their block
                // instead, once halving is done.
                shrinkedDataItem.DataBlock.MakeSpace();
                AddShrinkedProcessingItem(shrinkedDataItem);
            }
        }

        protected override void PyramidizeTaskEnter(DataItemsWrapperInternal taskData)
        {
            // Only items implementing IProcessingItemEx are locked, and the rest are left alone.
            // Each lock here is matched by an unlock in PyramidizeTaskLeave over the same filtered
            // set.
            foreach (IProcessingItemEx item in taskData.DataItems.OfType<IProcessingItemEx>())
            {
                item.LockResident();
            }
        }

        protected override void PyramidizeTaskLeave(DataItemsWrapperInternal taskData)
        {
            foreach (IProcessingItemEx item in taskData.DataItems.OfType<IProcessingItemEx>())
            {
                item.UnlockResident();
            }
        }
    }
}
