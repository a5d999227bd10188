/*
 * Keeps, for one collection identifier, the ids it waits for and the entries received for them,
 * guarded by a lock shared with all other groups. CheckTile records one entry for each matching
 * id, or a null entry when the optional intersect check refuses the item. IsDone compares the
 * entry count with the number of expected ids. Readers get filtered copies of the entries, and two
 * text builders describe the expected ids for debugging.
 */
using System;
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
        /// Auxiliary class to store the information about received tiles
        /// </summary>
        protected class TileCoverageInfo
        {
            private readonly List<TWaitForId> tileIdsToWaitFor;
            private readonly TCollectionId upperTileIdId;
            private readonly List<IProcessingItem> processingItems;
            private readonly ReaderWriterLockSlim lockForProcessingItemsAccess;
            /// <summary>
            /// Set after ExternalCheckIsDone runs and cleared by each non-null item, so the
            /// external check runs again only after new data arrives.
            /// </summary>
            private bool coverageAlreadyChecked;

            public TileCoverageInfo(
                ReaderWriterLockSlim readWriteLock, 
                TCollectionId upperTileIdId,
                IEnumerable<TWaitForId> lowerLevelTiles)
            {
                // The ids are copied, so later changes to the caller's sequence do not affect the
                // group. Duplicate ids stay in the list and count toward the expected total.
                this.tileIdsToWaitFor = new List<TWaitForId>(lowerLevelTiles);
                this.upperTileIdId = upperTileIdId;
                this.processingItems = new List<IProcessingItem>();
                // The lock is not owned here: the same instance guards every group of the manager.
                this.lockForProcessingItemsAccess = readWriteLock;
            }

            public TCollectionId UpperTileId
            {
                get { return this.upperTileIdId; }
            }

            public List<IProcessingItem> GetProcessingItemsList()
            {
                // The capacity is read before locking and serves only as a size hint. The copy
                // itself is made under the read lock and leaves out null entries, so callers never
                // see refused items.
                List<IProcessingItem> tmpList = new List<IProcessingItem>(this.processingItems.Count);
                this.lockForProcessingItemsAccess.EnterReadLock();
                tmpList.AddRange(this.processingItems.Where(pI => pI != null));
                this.lockForProcessingItemsAccess.ExitReadLock();
                return tmpList;
            }

            /// <summary>
            /// Checks the tile.
            /// </summary>
            /// <param name="id">The id.</param>
            /// <param name="processingItem">The processing item.</param>
            /// <param name="funcCheckIfIntersect">Optional function to check, if the processing item hast to be insert or not</param>
            /// <returns></returns>
            public bool CheckTile(TWaitForId id, IProcessingItem processingItem, Func<IProcessingItem, TCollectionId, bool> funcCheckIfIntersect)
            {
                // This is a linear search of the expected ids. Each call with a listed id adds one
                // entry, including repeated calls for the same id.
                if (this.tileIdsToWaitFor.Contains(id))
                {
                    if (funcCheckIfIntersect != null)
                    {
                        if (funcCheckIfIntersect(processingItem, UpperTileId) == false)
                        {
                            // A refused item still adds a null entry, so the group's count
                            // advances. For example, a group with 3 expected ids and one refused
                            // item reaches 3 entries and is done with 2 real items.
                            processingItem = null;
                        }
                    }

                    this.lockForProcessingItemsAccess.EnterWriteLock();
                    this.processingItems.Add(processingItem);
                    if (processingItem != null)
                    {
                        this.coverageAlreadyChecked = false;
                    }

                    this.lockForProcessingItemsAccess.ExitWriteLock();
                    // The return value tells the manager whether to count the item as held.
                    // Refused items and unlisted ids return false.
                    if (processingItem != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            public bool IsDone()
            {
                this.lockForProcessingItemsAccess.EnterReadLock();
                // This is exact equality: 4 expected ids and 4 entries give true.
                bool result = this.processingItems.Count == this.tileIdsToWaitFor.Count;
                this.lockForProcessingItemsAccess.ExitReadLock();
                return result;
            }

            public bool ExternalCheckIsDone(Func<TCollectionId, List<IProcessingItem>, bool> checkFunc)
            {
                // Returns false without calling checkFunc when no new non-null item has arrived
                // since the last check.
                if (this.coverageAlreadyChecked)
                {
                    return false;
                }
                else
                {
                    this.lockForProcessingItemsAccess.EnterReadLock();
                    // checkFunc receives the live list, null entries included, while the read lock
                    // is held.
                    bool result = checkFunc(this.upperTileIdId, this.processingItems);
                    this.coverageAlreadyChecked = true;
                    this.lockForProcessingItemsAccess.ExitReadLock();
                    return result;
                }
            }

            public string GetTileIdsAsInformalString()
            {
                StringBuilder builder = new StringBuilder();
                // Lists only the expected ids and does not read the entries, so it takes no lock.
                builder.AppendFormat("UpperTileId={0} -> ", upperTileIdId.ToString());
                foreach (TWaitForId tileId in this.tileIdsToWaitFor)
                {
                    builder.AppendFormat("{0} ", tileId.ToString());
                }

                return builder.ToString();
            }

            public string GetTileIdsAsInformalString2(Func<IProcessingItem, TWaitForId, bool> funcIsWaitForId)
            {
                // The counts are read under one read lock, and the lock is then taken again for
                // each id. While items keep arriving, the counts and the marks may reflect
                // different moments.
                this.lockForProcessingItemsAccess.EnterReadLock();
                int countAll = this.processingItems.Count;
                int countTile = this.tileIdsToWaitFor.Count;
                this.lockForProcessingItemsAccess.ExitReadLock();

                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("Wait-For-Tiles count: {0}  Tiles received count: {1}\r\n", countTile, countAll);
                builder.AppendFormat("UpperTileId={0} -> ", upperTileIdId.ToString());
                foreach (TWaitForId waitForId in this.tileIdsToWaitFor)
                {
                    this.lockForProcessingItemsAccess.EnterReadLock();
                    // An id gets an asterisk when funcIsWaitForId matches any entry to it.
                    // funcIsWaitForId also receives the null entries.
                    bool exist = this.processingItems.Exists(item => funcIsWaitForId(item, waitForId));
                    this.lockForProcessingItemsAccess.ExitReadLock();

                    if (exist)
                    {
                        builder.AppendFormat("{0}* ", waitForId.ToString());
                    }
                    else
                    {
                        builder.AppendFormat("{0} ", waitForId.ToString());
                    }
                }

                return builder.ToString();
            }
        }
    }
}
