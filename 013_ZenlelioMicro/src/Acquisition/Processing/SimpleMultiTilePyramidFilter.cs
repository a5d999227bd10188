/*
 * Builds reduced-resolution pyramid tiles from tiled scans. Every item arriving through
 * AddProcessingItem is forwarded at once and also collected by the manager for its level (item tag
 * PyramidLevel). When a manager completes a group, PyramidizeTask renders the group into one tile
 * at the next level and feeds that tile back through AddProcessingItem, so levels cascade up to
 * NumberOfPyramidLayers. Level 0 uses TilesManager0 with an overlap check and statistics, and
 * level L uses TilesManagers[L-1]. FinishProcessing flushes partial groups one level at a time,
 * waiting for tasks in between, so that each level's new tiles reach the next manager before that
 * manager is flushed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
#region Using Directives
using CyriTix;
using Zenlelio.Micro.Reflection;
#endregion Using Directives

using System.Drawing;
using Zenlelio.Micro.Utilities;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// This implementation of the IProcessingFilter interface returns the same ProcessingItem that was received.
    /// It does not affect the image information in the ProcessingItem; it simply passes it through.
    /// </summary>
    [PlugIn(typeof(IProcessingFilter))]
    public class SimpleMultiTilePyramidFilter : SimpleMultiTilePyramidFilterBase
    {
        public SimpleMultiTilePyramidFilter(string filterName, LimitedConcurrencyLevelTaskScheduler scheduler)
            : base(filterName, scheduler)
        {
        }

        /// <summary>
        /// Adds a new dataitem.
        /// Overridden since we want to handle and pass down the item without any queuing or threading 
        /// </summary>
        /// <param name="dataItem">The data item.</param>
        public override void AddProcessingItem(IProcessingItem dataItem)
        {
            // Rejects items once the filter is stopped.
            if (State == ProcessingFilterState.Stopped)
            {
                throw new InvalidOperationException("Must not add items if State is stopped");
            }

            int curPyramidLevel = dataItem.ItemTags.PyramidLevel;
            Log.DebugFormat("AddProcessingItem: PyramidLevel={0} M={1}  X={2} Y={3} (Bounds={4})",
                curPyramidLevel, dataItem.Bounds.StartM, dataItem.Bounds.StartX, dataItem.Bounds.StartY, dataItem.Bounds);

            // Items above NumberOfPyramidLayers are only forwarded.
            if (curPyramidLevel < NumberOfPyramidLayers)
            {
                if (curPyramidLevel == 0)
                {
                    // "Level 0": tiles appear on a grid (may have different sizes in the last row and column though)
                    // treat a "no overlap" error like stitching
                    StatisticsObj.IncrementTotalCountProcessingItemsReceived();
                    var tilesMgr = TilesManager0;
                    tilesMgr.AddProcessingItemCheckForNoOverlap(
                                                                 dataItem,
                                                                 dataItem.Bounds.StartM);
                    CompletedTileResult<Rectangle> tileResult;
                    // Drains every group this item completed; one item can finish several groups.
                    while ((tileResult = tilesMgr.GetFinishedTiles()) != null)
                    {
                        TaskQueueHelper.AddTask(new DataItemsWrapperInternal(tileResult.CollectionIdentifier, tileResult.ProcessingItems), PyramidizeTask);
                        // Counted per queued group; PyramidizeTask decrements the counter when its
                        // source level is 0.
                        StatisticsObj.IncrementItemsInFlightLayer0();
                    }
                    StatisticsObj.UpdateStatistics(TilesManager0, EnableExcessiveLogging);
                }
                else
                {
                    var tilesMgr = TilesManagers[curPyramidLevel - 1];
                    // Places the item using LogicalSize, the full-resolution extent stored by
                    // PyramidizeTask, rather than its reduced pixel size. For example, a level-1
                    // tile with 1024x1024 pixels covering 2048x2048 is placed as 2048x2048.
                    Rectangle tileRect = new Rectangle(dataItem.ToRectangle().Location, dataItem.ItemTags.LogicalSize);
                    tilesMgr.AddProcessingItem(dataItem, tileRect);
                    ProcessingItemCollectManager<Rectangle, Rectangle>.CompletedTileResult tileResult;
                    while ((tileResult = tilesMgr.GetFinishedTiles()) != null)
                    {
                        TaskQueueHelper.AddTask(new DataItemsWrapperInternal(tileResult.CollectionIdentifier, tileResult.ProcessingItems), PyramidizeTask);
                    }
                }
            }
            else if (curPyramidLevel == NumberOfPyramidLayers)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("{0} ALL DONE!", Name);
                }
                // The item at the final level is still delivered downstream after IsDone is set.
                IsDone = true;
            }

            // we don't queue here but run the task directly
            // this also means we don't need to wait for the queue...
            DeliverDownStream(dataItem);
        }

        protected override void FinishProcessing()
        {
            var tilesMgr = TilesManager0;
            // StopCollecting followed by GetAllRemainingItems hands out the groups that never
            // filled.
            tilesMgr.StopCollecting();
            int tilesCreated = 0;
            foreach (var tileResult1 in tilesMgr.GetAllRemainingItems())
            {
                TaskQueueHelper.AddTask(new DataItemsWrapperInternal(tileResult1.CollectionIdentifier, tileResult1.ProcessingItems), PyramidizeTask);
                StatisticsObj.IncrementItemsInFlightLayer0();
                tilesCreated += 1;
            }
            Log.DebugFormat("StopCore: added {0} tiles to level 1.", tilesCreated);

            // Level-1 tiles rendered by these tasks must be re-added before the level-1 manager is
            // flushed in the loop below.
            TaskQueueHelper.WaitUntilCurrentTasksDone();
            TaskQueueHelper.WaitUntilCurrentTasksDone();

            int level = 1;
            // TilesManagers[i] holds level i+1 items, so this loop moves upward. Each pass
            // produces items for the next manager before that manager is flushed.
            foreach (var tilesManager in TilesManagers)
            {
                tilesManager.StopCollecting();

                tilesCreated = 0;
                foreach (var tileResult in tilesManager.GetAllRemainingItems())
                {
                    TaskQueueHelper.AddTask(new DataItemsWrapperInternal(tileResult.CollectionIdentifier, tileResult.ProcessingItems), PyramidizeTask);
                    tilesCreated += 1;
                }
                Log.DebugFormat("StopCore: added {0} tiles from level {1} to level {2}.", tilesCreated, level, level + 1);
                level += 1;

                TaskQueueHelper.WaitUntilCurrentTasksDone();
                TaskQueueHelper.WaitUntilCurrentTasksDone();
            }
            TaskQueueHelper.WaitUntilAllTasksDone();
        }

        private void PyramidizeTask(DataItemsWrapperInternal taskData, CancellationToken token)
        {
            try
            {
                // Empty groups and zero-area rectangles produce no tile.
                if (!taskData.DataItems.Any() || taskData.PyramidTileRect.Area() == 0)
                    return;

                // source tile
                IProcessingItem first = taskData.DataItems.First();
                int srcLevel = first.ItemTags.PyramidLevel;
                if (srcLevel == 0)
                    StatisticsObj.DecrementItemsInFlightLayer0();

                int dstLevel = srcLevel + 1;
                // destination tile shape
                int height = taskData.PyramidTileRect.Height >> dstLevel;
                int width = taskData.PyramidTileRect.Width >> dstLevel;

                // check
                if (width == 0 || height == 0)
                {
                    // Reached when a side is smaller than 2^dstLevel; for example, 3>>2 = 0.
                    Log.ErrorFormat("MUST NOT HAPPEN: pyramidtile of width/height zero w={0} h={1} shift={2} -> tile-width={3} tile-height={4}",
                            taskData.PyramidTileRect.Width, taskData.PyramidTileRect.Height, dstLevel, width, height);
                    return;
                }

                Imaging.PixelType destPixelType = ProcessingItemUtils.PixelTypeFromProcessingItem(first);

                // Bounds come from the first item, with position taken from the rectangle and the
                // reduced size applied; the M index is marked invalid.
                SubsetBounds bounds = first.Bounds.Clone();
                bounds.StartX = taskData.PyramidTileRect.X;
                bounds.StartY = taskData.PyramidTileRect.Y;
                bounds.SizeX = width;
                bounds.SizeY = height;
                bounds.ValidM = false;

                IProcessingItem result = ProcessingItemUtils.CreateProcessingItemOfTypeLikeExample(
                                                first,
                                                bounds,
                                                width,
                                                height,
                                                destPixelType);

                // make sure these pyramid tile get saved to czi and don't live outside the normal memory management
                ProcessingItemUtils.MarkAsPyramidTile(result);

                // LogicalSize keeps the full-resolution extent, which AddProcessingItem uses to
                // place this tile at the next level.
                result.ItemTags.PyramidLevel = srcLevel + 1;
                result.ItemTags.LogicalSize = taskData.PyramidTileRect.Size;

                TileCompositeRenderer.Render(
                                              taskData.DataItems,
                                              taskData.PyramidTileRect,
                                              result,
                                              (srcLevel == 0),
                                              BackgroundFillMethod);
                // Re-entering AddProcessingItem both forwards the tile and collects it for the
                // next level.
                AddProcessingItem(result);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("PyramidizeTask failed to build pyramid tile: {0}", ex);
            }
        }
    }
}
