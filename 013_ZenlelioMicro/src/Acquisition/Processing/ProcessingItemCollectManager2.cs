/*
 * Collects processing items under the pyramid tiles they feed, using a table built once by
 * Initialize that maps each lower-level tile id to indices in a pyramid-tile list.
 * AddProcessingItem adds an item to every pyramid tile that depends on it; when the virtual
 * completeness check reports a tile as done, its list slot is set to null under the write lock and
 * the tile goes into a queue. GetFinishedTiles takes one completed tile at a time from that queue.
 * After StopCollecting, GetAllRemainingItems drains both queued and unfinished tiles and resets
 * all state, after which Initialize can be called again. heldTilesCount counts references, so an
 * item added to two tiles counts twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Processing
{
	/// <summary>
	/// Pairs a pyramid tile id with the items collected for it; the list is held as passed, not
	/// copied.
	/// </summary>
	public class CompletedTileResult<TPyrTileId>
	{
		private readonly TPyrTileId collectionIdentifier;
		private readonly IList<IProcessingItem> processingItems;

		public CompletedTileResult(TPyrTileId id, IList<IProcessingItem> processingItems)
		{
			this.collectionIdentifier = id;
			this.processingItems = processingItems;
		}

		public TPyrTileId CollectionIdentifier
		{
			get { return this.collectionIdentifier; }
		}

		public IList<IProcessingItem> ProcessingItems
		{
			get { return this.processingItems; }
		}
	}

	public class ProcessingItemCollectManager2<TLowerLevelTileId, TPyramidTileId>
	{
		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ProcessingItemCollectManager2<TLowerLevelTileId, TPyramidTileId>));

		/// <summary>
		/// Guards the doneItems queue.
		/// </summary>
		private readonly ReaderWriterLockSlim donePyramidTilesAccess;
		/// <summary>
		/// A single lock shared by every PyramidTileInfo, so it guards the item lists of all tiles
		/// at once.
		/// </summary>
		private readonly ReaderWriterLockSlim lockForProcessingItemsAccess; 
		/// <summary>
		/// Guards the slots of pyramidTileList, which are set to null when a tile is released.
		/// </summary>
		private readonly ReaderWriterLockSlim lockForPyramidTileListAccess;

		/// <summary>
		/// Maps a lower-level tile id to the indices of every pyramid tile it feeds; the indices
		/// stay valid because the list is never reordered after Initialize and released tiles leave
		/// a null slot rather than being removed.
		/// </summary>
		private Dictionary<TLowerLevelTileId, List<int>> lowerLevelTilesPointers;
		private List<PyramidTileInfo> pyramidTileList;

		private Queue<PyramidTileInfo> doneItems;

		private bool stopped;

		/// <summary>
		/// Changed only through Interlocked, because several threads add and release items at once.
		/// </summary>
		private int heldTilesCount;

		/// <summary>
		/// When null, tiles keep the input order and are looked up by a linear search with Equals.
		/// </summary>
		private IComparer<TPyramidTileId> pyramidTileIdComparer;

		public ProcessingItemCollectManager2()
			: this(null)
		{
		}

		
		public ProcessingItemCollectManager2(IComparer<TPyramidTileId> pyramidTileIdComparer)
		{
			this.lockForProcessingItemsAccess = new ReaderWriterLockSlim();
			this.lockForPyramidTileListAccess = new ReaderWriterLockSlim();
			this.donePyramidTilesAccess = new ReaderWriterLockSlim();

			this.pyramidTileIdComparer = pyramidTileIdComparer;
		}

		protected ReaderWriterLockSlim LockForPyramidTileListAccess
		{
			get { return this.lockForPyramidTileListAccess; }
		}

		/// <summary>
		/// Subclasses enumerate this under LockForPyramidTileListAccess, as the slots can turn null
		/// at any time.
		/// </summary>
		protected IList<PyramidTileInfo> PyramidTileList
		{
			get { return this.pyramidTileList; }
		}

		/// <summary>
		/// Initialize the internal data structures - before starting to acquire tiles.
		/// </summary>
		public void Initialize(IEnumerable<Tuple<TPyramidTileId, IEnumerable<TLowerLevelTileId>>> dependencies)
		{
			// Clear, called only from GetAllRemainingItems, sets this back to null, so a second
			// Initialize needs a full drain first.
			if (this.lowerLevelTilesPointers != null)
				throw new InvalidOperationException("Class is already initialized - must be cleared before initializing again.");
			this.lowerLevelTilesPointers = new Dictionary<TLowerLevelTileId, List<int>>();

			this.pyramidTileList = new List<PyramidTileInfo>();
			this.doneItems = new Queue<PyramidTileInfo>();

			// The dependencies are enumerated twice, so the sequence must give the same items on
			// every enumeration.
			foreach (var dependency in dependencies)
			{
				var pyramidTileInfo = new PyramidTileInfo(this.lockForProcessingItemsAccess, dependency.Item1);
				pyramidTileList.Add(pyramidTileInfo);
			}
			// The sort runs before any index is stored, so the indices recorded below point to the
			// sorted positions.
			if (pyramidTileIdComparer != null)
				this.pyramidTileList.Sort((a, b) => { return pyramidTileIdComparer.Compare(a.PyramidTileId, b.PyramidTileId); });

			// Example: pyramid tile P with lower tiles 3 and 4 gives lowerLevelTilesPointers[3] =
			// [iP] and [4] = [iP], and an expected count of 2 for P; a lower id listed twice for P
			// counts twice.
			foreach (var dependency in dependencies)
			{
				var pyramidIndex = dependency.Item1;
				foreach (var tileNrInLowerLevel in dependency.Item2)
				{
					this.AddOrCreateInLowerLevelTilesPointer(tileNrInLowerLevel, pyramidIndex);
				}
			}
			this.stopped = false;
		}

		public void AddProcessingItem(IProcessingItem item, TLowerLevelTileId tileId)
		{
			this.AddProcessingItem(item, tileId, null);
		}

		public void AddProcessingItem(IProcessingItem item, TLowerLevelTileId tileId, Func<IProcessingItem, TPyramidTileId, bool> funcCheckIfIntersect)
		{
			List<int> listOfUpperTileIndices;
			// Initialize must have run first; ids missing from the table are logged and dropped.
			if (!this.lowerLevelTilesPointers.TryGetValue(tileId, out listOfUpperTileIndices))
			{
				log.WarnFormat("Dropping tile {0} at level {1} with tileId {2} because I don't know where it belongs.", item, item.ItemTags.PyramidLevel, tileId);
				return;
			}

			// A read lock lets many threads add items at once; only releasing a tile needs the
			// write lock.
			lockForPyramidTileListAccess.EnterReadLock();
			foreach (var upperIndex in listOfUpperTileIndices)
			{
				PyramidTileInfo upperTile = null;
				upperTile = pyramidTileList[upperIndex];
				// A null slot means the tile was already released, and the item is not added to
				// it.
				if (upperTile != null)
				{
					// The item counts as received even when the filter rejects it, so rejected
					// items still move the tile toward completion.
					var itemWasAdded = upperTile.AddTile(item, funcCheckIfIntersect);
					if (itemWasAdded)
					{
                        Interlocked.Increment(ref heldTilesCount);
					}
					var isCompleted = CheckIfTileIsCompleted(upperTile, item);
					if (!isCompleted)
						continue;
					// ReaderWriterLockSlim cannot turn a plain read lock into a write lock, so the
					// read lock is released first; another thread may release the same tile in
					// that gap, which is why the slot is read again.
					this.lockForPyramidTileListAccess.ExitReadLock();
					lockForPyramidTileListAccess.EnterWriteLock();
					upperTile = this.pyramidTileList[upperIndex];
					if (upperTile != null)
					{
						// only take the PyramidTileInfo out, if it really is not taken out already by another thread.
						this.pyramidTileList[upperIndex] = null;
						this.lockForPyramidTileListAccess.ExitWriteLock();
						// holding the write lock here longer hold the read locks above for other waiting threads.
						this.donePyramidTilesAccess.EnterWriteLock();
						doneItems.Enqueue(upperTile);
						donePyramidTilesAccess.ExitWriteLock();
					}
					else this.lockForPyramidTileListAccess.ExitWriteLock();
					// The read lock is taken again so that the next loop step and the final
					// ExitReadLock stay balanced.
					lockForPyramidTileListAccess.EnterReadLock();
				}
			}
			this.lockForPyramidTileListAccess.ExitReadLock();
		}

		/// <summary>
		/// Returns null when no tile is waiting; calling it after StopCollecting throws.
		/// </summary>
		public CompletedTileResult<TPyramidTileId> GetFinishedTiles()
		{
			if (this.stopped)
				throw new InvalidOperationException("Manager has already been stopped!");
			return InternalGetFinishedTiles();
		}

		/// <summary>
		/// A plain read with no lock, so the value can be slightly stale while other threads add
		/// items.
		/// </summary>
		public int GetNumberOfProcessingItemsHeld()
		{
			return heldTilesCount;
		}

        /// <summary>
        /// this method takes a lock on all pyramid tiles, and as a slow operation changes the const complexity of
        /// GetNumberOfProcessingItemsHeld() to a linear complexity ( because of the distinct ).
        /// This makes that method only usable for debugging.
        /// </summary>
	    public int CountNumberOfDistinctProcessingItemsHeld()
	    {
	        lockForPyramidTileListAccess.EnterWriteLock();
	        int count = PyramidTileList.Where(item => item != null).SelectMany(item => item.GetListOfProcessingItems(), (item, pi) => pi).Distinct().Count();
	        lockForPyramidTileListAccess.ExitWriteLock();
	        return count;
	    }

		/// <summary>
		/// Takes no locks, so nothing may call AddProcessingItem while this runs.
		/// </summary>
		public IEnumerable<CompletedTileResult<TPyramidTileId>> GetAllRemainingItems()
		{
			if (!this.stopped)
				throw new InvalidOperationException("Manager must be stopped before calling this method!");

			var ret = new List<CompletedTileResult<TPyramidTileId>>();

            IList<IProcessingItem> processingItems;
			while (doneItems.Count > 0)
			{
				var nextResult = doneItems.Dequeue();
                processingItems = nextResult.GetListOfProcessingItems();
                Interlocked.Add(ref heldTilesCount, -processingItems.Count);
				ret.Add(new CompletedTileResult<TPyramidTileId>(nextResult.PyramidTileId, processingItems ));
			}

            // Unfinished tiles are returned as well, so some results may be incomplete.
            foreach (var pyrTileInfo in pyramidTileList)
			{
				if (pyrTileInfo != null)
				{
                    processingItems = pyrTileInfo.GetListOfProcessingItems();
                    Interlocked.Add(ref heldTilesCount, -processingItems.Count);
                    ret.Add(new CompletedTileResult<TPyramidTileId>(pyrTileInfo.PyramidTileId, processingItems));
				}
			}
			// Resets all state, including stopped, so the manager can be initialized again.
			Clear();
			return ret;
		}

		/// <summary>
		/// Only sets a flag; AddProcessingItem does not check it and keeps collecting.
		/// </summary>
		public void StopCollecting()
		{
			this.stopped = true;
		}

        /// <summary>
        /// this method can be overridden in subclasses to plug-in special completeness checks for processingtiles. the default implementation checks whether all expected lower-level tiles were received.
        /// </summary>
        /// <param name="pyramidTileInfo">currently modified pyramid tile.</param>
         /// <param name="item">last added processing item.</param>
        /// <returns>true iff collect manager should assume that the pyramidfile is complete.</returns>
        protected virtual bool CheckIfTileIsCompleted(PyramidTileInfo pyramidTileInfo, IProcessingItem item)
        {
            return pyramidTileInfo.GetIsDone();
        }

		private void Clear()
		{
			this.lowerLevelTilesPointers = null;
			this.pyramidTileList = null;
			this.doneItems = null;
			stopped = false;
            heldTilesCount = 0;
		}

		/// <summary>
		/// Checks the queue under a cheap read lock first, then checks again under the write lock,
		/// because another consumer may dequeue between the two locks.
		/// </summary>
		private CompletedTileResult<TPyramidTileId> InternalGetFinishedTiles()
		{
			donePyramidTilesAccess.EnterReadLock();
			// in worst-case we didn't catch valid done results, go back then.
			if (this.doneItems.Count == 0)
			{
				donePyramidTilesAccess.ExitReadLock();
				return null;
			}
			// first check with the read lock, then check again with the write lock.
			donePyramidTilesAccess.ExitReadLock();
			donePyramidTilesAccess.EnterWriteLock();
			if (this.doneItems.Count == 0)
			{
				donePyramidTilesAccess.ExitWriteLock();
				return null;
			}
			var nextResult = doneItems.Dequeue();
			donePyramidTilesAccess.ExitWriteLock();

            // The tile's slot is already null, so AddProcessingItem no longer reaches this tile
            // through the list.
            IList<IProcessingItem> processingItems = nextResult.GetListOfProcessingItems();
            Interlocked.Add(ref heldTilesCount, -processingItems.Count);
            return new CompletedTileResult<TPyramidTileId>(nextResult.PyramidTileId, processingItems);
		}

		/// <summary>
		/// Records the pyramid tile's index for the lower-level id and raises that tile's expected
		/// count by one.
		/// </summary>
		private void AddOrCreateInLowerLevelTilesPointer(TLowerLevelTileId lowerLevelTileId, TPyramidTileId pyrTileId)
		{
			var indexOfThisStructure = GetIndexForPyramidTileId(pyrTileId);

			List<int> valuesOfThisElement;
			if (this.lowerLevelTilesPointers.TryGetValue(lowerLevelTileId, out valuesOfThisElement))
			{
				valuesOfThisElement.Add(indexOfThisStructure);
			}
			else
			{
				valuesOfThisElement = new List<int>() { indexOfThisStructure };
				this.lowerLevelTilesPointers.Add(lowerLevelTileId, valuesOfThisElement);
			}

			AddLowerLevelTileToPyramidTile(indexOfThisStructure, lowerLevelTileId);
		}

		private void AddLowerLevelTileToPyramidTile(int index, TLowerLevelTileId lowerLevelTileId)
		{
			pyramidTileList[index].IncrementExpectedNumber();
		}

		/// <summary>
		/// The binary search needs the list sorted by the same comparer, which Initialize does; the
		/// temporary PyramidTileInfo with a null lock serves only as a search key. An id that is
		/// not found throws.
		/// </summary>
		private int GetIndexForPyramidTileId(TPyramidTileId pyrTileId)
		{
			int ret;
			if (pyramidTileIdComparer != null)
			{
                ret = pyramidTileList.BinarySearch(new PyramidTileInfo(null, pyrTileId), new PyramidTileInfoTPyramidTileIdComparer(pyramidTileIdComparer));
			}
			else
			{
				ret = pyramidTileList.FindIndex(pyrTileInfo => pyrTileInfo.PyramidTileId.Equals(pyrTileId));
			}
			if(ret < 0)
				throw new InvalidOperationException("Must not happen.");
			return ret;
		}

		/// <summary>
		/// Lets List.BinarySearch compare PyramidTileInfo entries by their ids alone.
		/// </summary>
		protected class PyramidTileInfoTPyramidTileIdComparer : IComparer<PyramidTileInfo>
		{
			IComparer<TPyramidTileId> comparer;

			public PyramidTileInfoTPyramidTileIdComparer(IComparer<TPyramidTileId> comparer)
			{
				this.comparer = comparer;
			}

			public int Compare(PyramidTileInfo x, PyramidTileInfo y)
			{
				return comparer.Compare(x.PyramidTileId, y.PyramidTileId);
			}
		}


		/// <summary>
		/// State of a single pyramid tile: accepted items, the expected lower-level count, the
		/// received count and a flag that limits repeated coverage checks.
		/// </summary>
		protected class PyramidTileInfo
		{
			private readonly ReaderWriterLockSlim readWriteLock;
			private readonly TPyramidTileId pyramidTileId;

			private readonly List<IProcessingItem> processingItems;
			/// <summary>
			/// Raised once for each dependency entry during Initialize; not changed afterwards.
			/// </summary>
			private int lowerLevelTilesToWaitFor;
			/// <summary>
			/// Counts every item offered, whether or not the filter accepted it.
			/// </summary>
			private int processingItemsCount;
			/// <summary>
			/// Set after an external check and cleared whenever a new item is accepted, so the
			/// costly check runs at most once for each new item.
			/// </summary>
			private bool coverageAlreadyChecked;

			public PyramidTileInfo(ReaderWriterLockSlim readWriteLock, TPyramidTileId pyramidTileId)
			{
				this.readWriteLock = readWriteLock;
				this.pyramidTileId = pyramidTileId;
				this.processingItems = new List<IProcessingItem>();
			}

			public TPyramidTileId PyramidTileId
			{
				get { return pyramidTileId; }
			}

			public void IncrementExpectedNumber()
			{
				this.lowerLevelTilesToWaitFor++;
			}

			/// <summary>
			/// Called during acquisition for the addition of a ProcessingItem to the collection.
			/// </summary>
			/// <param name="funcCheckIfIntersect">Sometimes a containment test is necessary - this has to be a test, that results in true, if the lower-level object possibly represents a part of the upper-level tile associated with this object, false iff. not</param>
			/// <returns>true if the item was added to the collection</returns>
			public bool AddTile(IProcessingItem pi, Func<IProcessingItem, TPyramidTileId, bool> funcCheckIfIntersect)
			{
				// The lock is shared by all tiles, so adds to different tiles also wait for one
				// another.
				readWriteLock.EnterWriteLock();
				var itemWasAdded = false;
				if (funcCheckIfIntersect == null || funcCheckIfIntersect(pi, PyramidTileId))
				{
					processingItems.Add(pi);
					coverageAlreadyChecked = false;
					itemWasAdded = true;
				}
				processingItemsCount++;
				readWriteLock.ExitWriteLock();
				return itemWasAdded;
			}

			/// <summary>
			/// Called during ProcessingOperations.
			/// </summary>
			/// <returns>true if all expected lower-level tiles were received</returns>
			public bool GetIsDone()
			{
				// Example: with 4 expected and 4 offered, of which the filter rejected 1, the tile
				// still counts as done.
				if (processingItemsCount < lowerLevelTilesToWaitFor)
					return false;
				return true;
			}

			public bool ExternalCheckIsDone(Func<TPyramidTileId, List<IProcessingItem>, bool> checkFunc)
			{
				// Returns false without calling checkFunc when nothing was accepted since the last
				// check, so a false result stays false until a new item arrives.
				if (coverageAlreadyChecked)
					return false;
				readWriteLock.EnterReadLock();
				var ret = checkFunc(PyramidTileId, processingItems);
				coverageAlreadyChecked = true;
				readWriteLock.ExitReadLock();
				return ret;
			}

			/// <summary>
			/// Returns the live list, not a copy.
			/// </summary>
			public IList<IProcessingItem> GetListOfProcessingItems()
			{
				return processingItems;
			}

			public string GetInformalString()
			{
				readWriteLock.EnterWriteLock();
				var retStr = string.Format("Wait for {0} tile(s), received {1} tile(s), holding {2} tile(s)", lowerLevelTilesToWaitFor,
										   processingItemsCount, processingItems.Count);
				readWriteLock.ExitWriteLock();
				return retStr;
			}
		}



	}
}
