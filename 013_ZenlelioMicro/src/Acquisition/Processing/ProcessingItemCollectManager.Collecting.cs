/*
 * Tracks groups of expected tile ids, each tied to a collection identifier, and gathers each
 * incoming processing item into every group that lists the item's id. Initialize must run first.
 * AddProcessingItem then offers each item to all groups and moves any group that is now complete
 * from the pending dictionary into the done list. GetFinishedTiles hands these groups out one at a
 * time. After StopCollecting, GetAllRemainingItems drains the done list, then also returns every
 * incomplete group and clears both collections. A shared counter tracks the items currently held,
 * and two locks guard the done list and the groups' item lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Zenlelio.Micro.Logging;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public partial class ProcessingItemCollectManager<TWaitForId, TCollectionId>
    {
        /// <summary>
        /// Main Objects
        /// </summary>
        private ConcurrentDictionary<int, TileCoverageInfo> pyramidTileCoverageInfos;
        /// <summary>
        /// Guards doneItems, a plain list shared by threads that add items and threads that take
        /// finished groups.
        /// </summary>
        private readonly ReaderWriterLockSlim readWriteLockDonePyramidTiles = new ReaderWriterLockSlim();
        /// <summary>
        /// Completed groups waiting to be taken. Takers remove from the end, so the most recently
        /// completed group comes out first.
        /// </summary>
        private List<TileCoverageInfo> doneItems;
        /// <summary>
        /// Set by StopCollecting and never reset. Once set, it blocks adds and single takes and
        /// allows GetAllRemainingItems.
        /// </summary>
        private bool stopped = false;

        /// <summary>
        /// One lock instance shared by every TileCoverageInfo created in Initialize, so the item
        /// lists of all groups are guarded together.
        /// </summary>
        private readonly ReaderWriterLockSlim readWriteLockCoverageInfo = new ReaderWriterLockSlim();
        /// <summary>
        /// Number of non-null entries held across all groups; an item that lands in two groups
        /// counts twice. It is changed only through Interlocked.
        /// </summary>
        private int heldTilesCount;

        #region Public Api 

        /// <summary>
        /// For a given number of dependency groups (i.e. dependency Id <-> tileIds to wait for)
        /// initializes the manager.
        /// </summary>
        /// <param name="dependencies">The dependencies</param>
        public void Initialize(IEnumerable<Tuple<TCollectionId, IEnumerable<TWaitForId>>> dependencies)
        {
            // Calling Initialize again replaces both collections, which drops any groups and done
            // items gathered before.
            this.pyramidTileCoverageInfos = new ConcurrentDictionary<int, TileCoverageInfo>();
            this.doneItems = new List<TileCoverageInfo>();

            int count = 0;
            foreach (var dependency in dependencies)
            {
                TileCoverageInfo item = new TileCoverageInfo(
                    this.readWriteLockCoverageInfo, 
                    dependency.Item1,
                    dependency.Item2);
                // Keys are the running index 0, 1, 2 and so on, not the collection identifier, so
                // two dependencies with the same identifier stay separate groups.
                this.pyramidTileCoverageInfos.TryAdd(count, item);
                count++;
            }
        }

        /// <summary>
        /// Shows the number of held tiles.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfProcessingItemsHeld()
        {
            return this.heldTilesCount;
        }

        /// <summary>
        /// Adds the specified tile to the processing item list.
        /// </summary>
        /// <param name="item">The processing item.</param>
        /// <param name="tileId">The tile id.</param>
        public void AddProcessingItem(IProcessingItem item, TWaitForId tileId)
        {
            // With no intersect function, every group whose list contains tileId keeps the item.
            this.AddProcessingItem(item, tileId, null);
        }
    
        /// <summary>
        /// Gets a tile from the list containing all tiles,
        /// that were collected with AddTileResult.
        /// </summary>
        /// <returns></returns>
        public CompletedTileResult GetFinishedTiles()
        {
            if (this.stopped)
            {
                throw new InvalidOperationException("Manager has already been stopped!");
            }
            else
            {
                return this.InternalGetFinishedTiles();
            }
        }

        /// <summary>
        /// Gets all remaining items.
        /// </summary>
        /// <returns>enumeration of CompletedTileResult</returns>
        public IEnumerable<CompletedTileResult> GetAllRemainingItems()
        {
            if (this.stopped != true)
            {
                throw new InvalidOperationException("Manager must be stopped before calling this method!");
            }

            // The done list is emptied first, so groups that completed before the stop come back
            // as complete groups.
            List<CompletedTileResult> retList = new List<CompletedTileResult>(10);
            while (true)
            {
                var item = this.InternalGetFinishedTiles();
                if (item == null)
                {
                    break;
                }

                retList.Add(item);
            }

            // Pending groups are returned as well, with only the items received so far. For
            // example, a group waiting for 4 tiles that got 3 comes back with 3 items.
            foreach (KeyValuePair<int, TileCoverageInfo> keyValuePair in this.pyramidTileCoverageInfos)
            {
                CompletedTileResult pendingResult = new CompletedTileResult(keyValuePair.Value.UpperTileId, keyValuePair.Value.GetProcessingItemsList());
                Interlocked.Add(ref this.heldTilesCount, -pendingResult.ProcessingItems.Count);
                retList.Add(pendingResult);
            }

            // With both fields null, later calls to AddProcessingItem throw the not-initialized
            // exception, and a second call here throws through InternalGetFinishedTiles. This
            // method therefore works once per Initialize.
            this.pyramidTileCoverageInfos = null;
            this.doneItems = null;
            GC.SuppressFinalize(this);
            return retList;
        }

        /// <summary>
        /// Debugging
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // -1 means there is no dictionary, either before Initialize or after
            // GetAllRemainingItems.
            int count = -1;
            var dict = this.pyramidTileCoverageInfos;
            if (dict != null)
            {
                count = dict.Count;
            }

            return string.Format("ProcessingItemCollectManager - Waiting for {0} pyramid tiles.", count);
        }

        /// <summary>
        /// Stops the collecting.
        /// </summary>
        public void StopCollecting()
        {
            this.stopped = true;
        }

        /// <summary>
        /// Method for debugging purposes.
        /// </summary>
        /// <returns>Infor object.</returns>
        public string GetTableAsInformalString()
        {
            StringBuilder builder = new StringBuilder();
            // The key printed is the internal index from Initialize, not the collection
            // identifier.
            foreach (KeyValuePair<int, TileCoverageInfo> keyValuePair in this.pyramidTileCoverageInfos)
            {
                builder.AppendFormat(
                    "Pyramid-Tile-Identifier: {0}\r\n",
                    keyValuePair.Key.ToString(System.Globalization.CultureInfo.InvariantCulture));
                builder.AppendFormat("---------------------------------\r\n ");
                builder.Append(keyValuePair.Value.GetTileIdsAsInformalString());
                builder.AppendFormat("\r\n");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Method for debugging purposes.
        /// </summary>
        /// <returns>Infor object.</returns>
        public string GetTableAsInformalString2(Func<IProcessingItem, TWaitForId, bool> funcIsWaitForId)
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<int, TileCoverageInfo> keyValuePair in this.pyramidTileCoverageInfos)
            {
                builder.AppendFormat(
                    "Pyramid-Tile-Identifier: {0}\r\n",
                    keyValuePair.Key.ToString(System.Globalization.CultureInfo.InvariantCulture));
                builder.AppendFormat("---------------------------------\r\n ");
                // funcIsWaitForId decides which received item matches which expected id, so that
                // matched ids can be starred.
                builder.Append(keyValuePair.Value.GetTileIdsAsInformalString2(funcIsWaitForId));
                builder.AppendFormat("\r\n");
            }

            return builder.ToString();
        }

        #endregion

        /// <summary>
        /// Both public adds go through here. Derived classes can pass funcCheckIfIntersect to
        /// refuse an item for a given group. A refused item still counts as a received entry for
        /// that group, but it is not held.
        /// </summary>
        protected void AddProcessingItem(IProcessingItem item, TWaitForId tileId, Func<IProcessingItem, TCollectionId, bool> funcCheckIfIntersect)
        {
            if (this.pyramidTileCoverageInfos == null || this.doneItems == null)
            {
                throw new InvalidOperationException("The instance has not been initialized!");
            }
            else if (this.stopped)
            {
                throw new InvalidOperationException("Manager has already been stopped!");
            }

            List<int> doneTiles = null;
            // Every group sees every item. A group whose list lacks tileId ignores it, and one
            // item may go into several groups.
            foreach (KeyValuePair<int, TileCoverageInfo> keyValuePair in this.pyramidTileCoverageInfos)
            {
                if (keyValuePair.Value.CheckTile(tileId, item, funcCheckIfIntersect))
                {
                    Interlocked.Increment(ref this.heldTilesCount);
                }

                // Completion is checked for every group on each add, not only for the groups that
                // took this item.
                if (this.CheckIfDone(keyValuePair))
                {
                    if (doneTiles == null)
                    {
                        doneTiles = new List<int>();
                    }

                    doneTiles.Add(keyValuePair.Key);
                }
            }

            // Groups are removed after the loop, so the dictionary does not change while this
            // thread walks it. When several threads see the same group done, TryRemove succeeds
            // for only one of them, so a group enters doneItems once.
            if (doneTiles != null)
            {
                foreach (int index in doneTiles)
                {
                    TileCoverageInfo info;
                    if (this.pyramidTileCoverageInfos.TryRemove(index, out info))
                    {
                        this.readWriteLockDonePyramidTiles.EnterWriteLock();
                        this.doneItems.Add(info);
                        this.readWriteLockDonePyramidTiles.ExitWriteLock();
                    }
                }
            }
        }

        /// <summary>
        /// By default the collection manger only sends complete tiles for pyramids without missing entries.
        /// By overriding this method, this behavior can be customized.
        /// E.g. images of a multi-image aquisition can feasibly be partially projected via fusion
        /// </summary>
        /// <param name="keyValuePair">Key value pair</param>
        /// <returns>True, if considered as done </returns>
        protected virtual bool CheckIfDone(KeyValuePair<int, TileCoverageInfo> keyValuePair)
        {
            // By default a group is done once it holds as many entries as it has expected ids,
            // refused null entries included.
            return keyValuePair.Value.IsDone();
        }

        private CompletedTileResult InternalGetFinishedTiles()
        {
            if (this.pyramidTileCoverageInfos == null || this.doneItems == null)
            {
                throw new InvalidOperationException("The instance has not been initialized!");
            }

            // The upgradeable read lock lets only one taker at a time read the count and then
            // upgrade to write. Two takers therefore cannot both remove the same last entry.
            this.readWriteLockDonePyramidTiles.EnterUpgradeableReadLock();
            int count = this.doneItems.Count;
            if (count == 0)
            {
                this.readWriteLockDonePyramidTiles.ExitUpgradeableReadLock();
                return null;
            }
            else
            {
                this.readWriteLockDonePyramidTiles.EnterWriteLock();
                // Taking the last entry means groups come out newest first and the removal needs
                // no shifting.
                var tileCoverageInfo = this.doneItems[count - 1];
                this.doneItems.RemoveAt(count - 1);
                this.readWriteLockDonePyramidTiles.ExitWriteLock();
                this.readWriteLockDonePyramidTiles.ExitUpgradeableReadLock();

                // Items are copied out after the locks are released, with null entries dropped.
                // The held count then falls by the number of items that remain, so it matches the
                // increments made in AddProcessingItem.
                CompletedTileResult retValue = new CompletedTileResult(tileCoverageInfo.UpperTileId, tileCoverageInfo.GetProcessingItemsList());
                Interlocked.Add(ref this.heldTilesCount, -retValue.ProcessingItems.Count);
                return retValue;
            }
        }
    }
}
