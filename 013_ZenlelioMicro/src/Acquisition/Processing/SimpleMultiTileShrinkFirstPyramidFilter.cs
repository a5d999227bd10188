/*
 * Builds the reduced-resolution pyramid for tile scans by halving every incoming tile on a worker
 * queue before any compositing. Each item goes downstream unchanged and is also queued for
 * ShrinkTask. The halved copy is filed in the tile manager of its pyramid level, and every
 * completed group of tiles becomes a PyramidizeTask on the base class queue. PyramidizeTask
 * composes one tile of the next level and feeds it back through AddProcessingItem, so it is
 * delivered, halved and collected in turn until NumberOfPyramidLayers is reached. FinishProcessing
 * flushes incomplete groups level by level and drains both queues between levels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Acquisition.Tiles;
using CyriTix;
using Zenlelio.Micro.Logging;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Filter generates the data pyramid required when CZI shall be saved with IsCompressedPyramidRequested.
    /// The SimpleMultiTilePyramidFilter works well for smaller images or with a low number of tiles, but results in
    /// unnecessary high memory pressure with large images. The current filter works on a different concept.
    /// It uses additional threads for shrinking the images outside the tile compositing. Thus the image size is already
    /// reduced when the tile compositing happens. This is done to reduce the memory requirements for large images.
    /// If too much data has come in, the incoming items will get blocked until compression frees up some space (otherwise memory would run dry).
    /// </summary>
    public class SimpleMultiTileShrinkFirstPyramidFilter : SimpleMultiTilePyramidFilterBase
    {
        /// <summary>
        /// A separate queue for halving work, so shrinking runs apart from the compositing tasks on
        /// TaskQueueHelper.
        /// </summary>
        private readonly TaskQueueHelper<IProcessingItem> shrinkTaskQueueHelper;

        public SimpleMultiTileShrinkFirstPyramidFilter(string filterName, LimitedConcurrencyLevelTaskScheduler scheduler) : base(filterName, scheduler)
        {
            // With a scheduler the shrink queue shares its concurrency limit; without one the
            // helper's default limit is used.
            if (scheduler != null)
            {
                this.shrinkTaskQueueHelper = new TaskQueueHelperLimitConcurrencyLevel<IProcessingItem>(scheduler);
            }
            else
            {
                this.shrinkTaskQueueHelper = new TaskQueueHelperLimitConcurrencyLevel<IProcessingItem>();
            }
        }

        protected override int ExtraAlignment
        {
            get { return 1; }
        }

        public override void AddProcessingItem(IProcessingItem dataItem)
        {
            if (State == ProcessingFilterState.Stopped)
            {
                throw new InvalidOperationException("Must not add items if State is stopped");
            }
            // The item is queued for halving and delivered downstream at once, so downstream never
            // waits on pyramid work. Pyramid tiles made by PyramidizeTask also come back in here.
            shrinkTaskQueueHelper.AddTask(dataItem, ShrinkTask);
            DeliverDownStream(dataItem);
        }

        protected override void PrepareStartCore()
        {
            // The shrink queue must be ready before the base start lets items arrive, because
            // AddProcessingItem uses it straight away.
            shrinkTaskQueueHelper.Initialize();
            base.PrepareStartCore();
        }

        protected override void FinishProcessing()
        {
            // All pending halvings are awaited first, so every layer-0 tile has reached
            // TilesManager0 before it stops collecting.
            shrinkTaskQueueHelper.WaitUntilCurrentTasksDone();
            TilesManager0.StopCollecting();
            int nTiles = 0;
            // Groups that never completed are composed from whatever tiles they hold.
            foreach (var ti in TilesManager0.GetAllRemainingItems())
            {
                // this will call PyramidizeTask for all remaining processing tasks
                // tasks are queued
                IList<IProcessingItem> items = ti.ProcessingItems;
                Rectangle rect = ti.CollectionIdentifier;
                TaskQueueHelper.AddTask(new DataItemsWrapperInternal(rect, items), PyramidizeTask);
                StatisticsObj.IncrementItemsInFlightLayer0();
                nTiles++;
            }
            Log.DebugFormat("StopCore: added {0} tiles to level 1.", nTiles);
            // The waits alternate because each composed tile re-enters through AddProcessingItem
            // and queues a halving. That halving files the tile at the next level and may complete
            // a group, which queues another compose. Two rounds drain this chain before the next
            // level's manager is stopped.
            TaskQueueHelper.WaitUntilCurrentTasksDone();
            shrinkTaskQueueHelper.WaitUntilCurrentTasksDone();
            TaskQueueHelper.WaitUntilCurrentTasksDone();
            shrinkTaskQueueHelper.WaitUntilCurrentTasksDone();
            int level = 1;
            // TilesManagers are visited in level order, so level k is flushed only after
            // everything from level k-1 has been composed into it.
            foreach (var tm in TilesManagers)
            {
                tm.StopCollecting();
                nTiles = 0;
                foreach (var ti in tm.GetAllRemainingItems())
                {
                    // this will call PyramidizeTask for all remaining processing tasks
                    // tasks are queued
                    IList<IProcessingItem> items = ti.ProcessingItems;
                    Rectangle rect = ti.CollectionIdentifier;
                    TaskQueueHelper.AddTask(new DataItemsWrapperInternal(rect, items), PyramidizeTask);
                    nTiles++;
                }
                Log.DebugFormat("StopCore: added {0} tiles from level {1} to level {2}.", nTiles, level, (level + 1));
                level++;
                TaskQueueHelper.WaitUntilCurrentTasksDone();
                shrinkTaskQueueHelper.WaitUntilCurrentTasksDone();
                TaskQueueHelper.WaitUntilCurrentTasksDone();
                shrinkTaskQueueHelper.WaitUntilCurrentTasksDone();
            }
            // A final full wait on both queues catches any task still running from the last level.
            TaskQueueHelper.WaitUntilAllTasksDone();
            shrinkTaskQueueHelper.WaitUntilAllTasksDone();
        }

        /// <summary>
        /// calls <see cref="ShrinkTaskCore"/>, declared to conform to <see cref="Action{IProcessingItem , CancellationToken}"/>.
        /// </summary>
        /// <param name="pi">processing item from which to build pyramid layer 1</param>
        /// <param name="token">cancellation token</param>
        protected void ShrinkTask(IProcessingItem pi, CancellationToken token)
        {
            ShrinkTaskCore(pi, token);
        }

        /// <summary>
        /// calculates shrinked tile at layer 0, adds to queue.
        /// </summary>
        /// <param name="pi">processing item from which to build pyramid layer 1</param>
        /// <param name="token">cancellation token</param>
        protected virtual void ShrinkTaskCore(IProcessingItem pi, CancellationToken token)
        {
            // The target is half the size, rounded up, and keeps the source's pyramid level, so a
            // halved level-0 item is filed in TilesManager0.
            IProcessingItem shrinkedDataItem = CreateShrinkedProcessingItem(pi);
            var shrink = new PyramidDown2
            {
                Input = ProcessingItemUtils.Image2dFromProcessingItem(pi),
                Output = ProcessingItemUtils.Image2dFromProcessingItem(shrinkedDataItem)
            };
            // Execute writes the halved pixels into shrinkedDataItem; only after that is the item
            // handed on for collecting.
            shrink.Execute();
            AddShrinkedProcessingItem(shrinkedDataItem);
        }

        /// <summary>
        /// Add shrinked processing item to queue for further processing.
        /// </summary>
        /// <param name="dataItem">shrinked processing item</param>
        protected void AddShrinkedProcessingItem(IProcessingItem dataItem)
        {
            int pyrLevel = dataItem.ItemTags.PyramidLevel;
            Log.DebugFormat("AddProcessingItem: PyramidLevel={0} M={1}  X={2} Y={3} (Bounds={4})", pyrLevel, dataItem.Bounds.StartM, dataItem.Bounds.StartX, dataItem.Bounds.StartY, dataItem.Bounds);
            // Items at or above NumberOfPyramidLayers are dropped here, which ends the chain of
            // composed tiles feeding back in.
            if (pyrLevel < NumberOfPyramidLayers)
            {
                if (pyrLevel == 0)
                {
                    // update counters
                    StatisticsObj.IncrementTotalCountProcessingItemsReceived();
                    // stuff into Tile Manager for layer 0
                    TilesManager0.AddProcessingItemCheckForNoOverlap(dataItem, dataItem.Bounds.StartM);
                    // get completed Tile
                    CompletedTileResult<Rectangle> completedTile;
                    // Layer-0 tiles are keyed by their M start. One tile can complete several
                    // groups, so the loop drains them all, and each group counts as in flight
                    // until PyramidizeTask takes it.
                    while ((completedTile = TilesManager0.GetFinishedTiles()) != null)
                    {
                        IList<IProcessingItem> items = completedTile.ProcessingItems;
                        Rectangle rect = completedTile.CollectionIdentifier;
                        TaskQueueHelper.AddTask(new DataItemsWrapperInternal(rect, items), PyramidizeTask);
                        StatisticsObj.IncrementItemsInFlightLayer0();
                    }
                    StatisticsObj.UpdateStatistics(TilesManager0, EnableExcessiveLogging);
                }
                else
                {
                    // The manager for level k sits at index k-1, because level 0 has its own
                    // manager.
                    var tm = TilesManagers[pyrLevel - 1];
                    // A halved item's pixels cover less than its logical extent, so the client
                    // area combines its location with LogicalSize. For example, a level-1 tile
                    // with logical size 2048x2048 holds 1024x1024 pixels, and 512x512 after
                    // halving, yet it still claims the full 2048x2048 area.
                    var fixedClientArea = new Rectangle(dataItem.ToRectangle().Location, dataItem.ItemTags.LogicalSize);
                    tm.AddProcessingItem(dataItem, fixedClientArea);
                    ProcessingItemCollectManager<Rectangle, Rectangle>.CompletedTileResult completedTile;
                    while ((completedTile = tm.GetFinishedTiles()) != null)
                    {
                        IList<IProcessingItem> items = completedTile.ProcessingItems;
                        Rectangle rect = completedTile.CollectionIdentifier;
                        TaskQueueHelper.AddTask(new DataItemsWrapperInternal(rect, items), PyramidizeTask);
                    }
                }
            }
        }

        /// <summary>
        /// Composes the collected tiles into one tile of the next pyramid level and feeds it back into the filter.
        /// </summary>
        /// <param name="taskData">tiles and target rectangle of the pyramid tile</param>
        /// <param name="token">cancellation token</param>
        private void PyramidizeTask(DataItemsWrapperInternal taskData, CancellationToken token)
        {
            // Empty groups or zero-area rectangles produce no tile.
            if (!taskData.DataItems.Any() || taskData.PyramidTileRect.Area() == 0)
            {
                return;
            }
            // This hook runs before any input pixels are read and is paired with
            // PyramidizeTaskLeave after rendering.
            PyramidizeTaskEnter(taskData);
            IProcessingItem firstItem = taskData.DataItems.First();
            int pyrLevel = firstItem.ItemTags.PyramidLevel;
            if (pyrLevel == 0)
            {
                // Balances the in-flight count raised when the layer-0 group was queued.
                StatisticsObj.DecrementItemsInFlightLayer0();
            }
            // The rectangle is in full-resolution units and the inputs were already halved, so the
            // pixel size shifts by level+1. For example, a 2048x1536 rectangle of level-0 tiles
            // gives 1024x768 pixels at level 1, and the same rectangle of level-1 tiles gives
            // 512x384 at level 2.
            int shift = pyrLevel + 1;
            int sizeY = taskData.PyramidTileRect.Height >> shift;
            int sizeX = taskData.PyramidTileRect.Width >> shift;
            PixelType pixelType = ProcessingItemUtils.PixelTypeFromProcessingItem(firstItem);
            // Bounds cloned from the first tile keep its other dimensions; X, Y and the size are
            // overwritten below.
            IProcessingItem pyramidItem = ProcessingItemUtils.CreateProcessingItemOfTypeLikeExample(firstItem, firstItem.Bounds.Clone(), sizeX, sizeY, pixelType);
            pyramidItem.Bounds.StartX = taskData.PyramidTileRect.X;
            pyramidItem.Bounds.StartY = taskData.PyramidTileRect.Y;
            pyramidItem.Bounds.SizeX = sizeX;
            pyramidItem.Bounds.SizeY = sizeY;
            // The composed tile is built from several tiles, so no single M index applies.
            pyramidItem.Bounds.ValidM = false;
            pyramidItem.ItemTags.PyramidLevel = pyrLevel + 1;
            // LogicalSize keeps the full-resolution extent, which the next level uses as the
            // client area when it collects this tile.
            pyramidItem.ItemTags.LogicalSize = taskData.PyramidTileRect.Size;
            TileCompositeRenderer.RenderShrinkedFirst(taskData.DataItems, taskData.PyramidTileRect, pyramidItem, pyrLevel == 0, BackgroundFillMethod);
            // Quality is measured only for layer-0 groups, where each input is one scanned tile
            // with its own M index.
            if (pyrLevel == 0 && StitchingQualityStoreInternal != null)
            {
                CalcStitchingQualityMeasure.CalcMeasure(taskData.DataItems, StitchingQualityStoreInternal);
            }
            PyramidizeTaskLeave(taskData);
            // Feeds the new tile back in, so it is delivered downstream and halved for the next
            // level.
            AddProcessingItem(pyramidItem);
        }

        /// <summary>
        /// Called before the tiles of <paramref name="taskData"/> are composed.
        /// </summary>
        /// <param name="taskData">tiles to be composed</param>
        protected virtual void PyramidizeTaskEnter(DataItemsWrapperInternal taskData)
        {
        }

        /// <summary>
        /// Called after the tiles of <paramref name="taskData"/> have been composed.
        /// </summary>
        /// <param name="taskData">tiles that were composed</param>
        protected virtual void PyramidizeTaskLeave(DataItemsWrapperInternal taskData)
        {
        }

        /// <summary>
        /// creates a shrinked processing item
        /// </summary>
        /// <param name="pi">source processing item</param>
        /// <returns>new processing item, fitting to float size of the source pi shrinked to half size.</returns>
        protected IProcessingItem CreateShrinkedProcessingItem(IProcessingItem pi)
        {
            // Rounding up keeps the last pixel of odd sizes: 1025 gives 513, and 1 gives 1.
            int shrinkedSizeX = (pi.Bounds.SizeX + 1) / 2;
            int shrinkedSizeY = (pi.Bounds.SizeY + 1) / 2;
            PixelType pixelType = ProcessingItemUtils.PixelTypeFromProcessingItem(pi);
            IProcessingItem shrinkedDataItem = ProcessingItemUtils.CreateProcessingItemOfTypeLikeExample(pi, pi.Bounds.Clone(), shrinkedSizeX, shrinkedSizeY, pixelType);
            // Level and logical size carry over unchanged; only the pixel size halves.
            shrinkedDataItem.ItemTags.PyramidLevel = pi.ItemTags.PyramidLevel;
            shrinkedDataItem.ItemTags.LogicalSize = pi.ItemTags.LogicalSize;
            return shrinkedDataItem;
        }
    }
}
