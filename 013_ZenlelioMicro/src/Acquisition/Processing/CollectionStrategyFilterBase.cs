/*
 * Groups incoming tiles into collections keyed by mapped bounds and hands each collection to the
 * derived class once every tile it depends on has arrived. AddProcessingItem maps a tile's bounds
 * to a key and creates a collect manager for that key when needed, seeded with the dependency list
 * from CreateDependencyMapping. It then registers the tile under the id from MapItemToMinorTileId
 * and queues each finished group on a task queue that calls ProcessMultipleItems. PrepareStartCore
 * must run first, since it creates the queue and the bucket dictionary. StopCore cancels or
 * flushes the remaining work, waits for the queue and releases both.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Abstract class for a generic collection strategy
    /// </summary>
    public abstract class CollectionStrategyFilterBase<TMinorTileId> : SourceProcessingFilterBase, ITransformProcessingFilter
    {
        /// <summary>
        /// Maps a tile's bounds to the bounds of its whole collection; the string form of the
        /// result is the bucket key.
        /// </summary>
        private readonly Func<SubsetBounds, SubsetBounds> mappingFunction;
        /// <summary>
        /// Runs ProcessMultipleItems for completed groups; exists only between PrepareStartCore and
        /// the end of StopCore.
        /// </summary>
        private TaskQueueHelper<Tuple<string, IList<IProcessingItem>>> taskQueueHelper;
        /// <summary>
        /// One collect manager per collection key string; null before start and after stop.
        /// </summary>
        private ConcurrentDictionary<string, ProcessingItemCollectManager<TMinorTileId, string>> dispatchbuckets;
        /// <summary>
        /// Guards the creation of a bucket's manager so other tiles of that key wait until it is stored.
        /// </summary>
        private readonly object bucketsLock = new object();


        /// <summary>
        /// Constructs a new instance of the CollectionStrategyFilterBase class
        /// </summary>
        /// <param name="filterName">The name of the filter</param>
        /// <param name="mappingFunction">A function to map the bounds of a tile to the bounds of the collection</param>
        public CollectionStrategyFilterBase(string filterName, Func<SubsetBounds, SubsetBounds> mappingFunction)
            : base(filterName)
        {
            this.mappingFunction = mappingFunction;
        }


        /// <summary>
        /// The proposed time that the <see cref="Zenlelio.Micro.Acquisition.Pipelines.MicroscopeImageAcquisitionPipeline"/> should wait before trying to process a number of remaining <see cref="IProcessingItemProcessingItem"/>
        /// </summary>
        /// <value>Time in miliseconds</value>
        public int ProposedWaitTime { get; private set; }


        /// <summary>
        /// Adds a ProcessingItem to the strategy. A processing item is commited, when all its dependend tiles are added to the strategy.
        /// </summary>
        /// <param name="dataItem">The item to add to the filter</param>
        public void AddProcessingItem(IProcessingItem dataItem)
        {
            // Tiles whose mapped bounds give the same string share one bucket; for example all
            // tiles of one region map to that region's bounds.
            var key = mappingFunction(dataItem.Bounds);
            var keyAsString = key.ToString();

            // TryAdd with a null placeholder claims the key, so only the first tile of a
            // collection builds its manager.
            lock (bucketsLock)
            {
                if (dispatchbuckets.TryAdd(keyAsString, null))
                {
                    var processingItemCollectManager = new ProcessingItemCollectManager<TMinorTileId, string>();
                    // The dependency list comes from the first tile that arrives for this key; later
                    // tiles of the same collection do not change it.
                    processingItemCollectManager.Initialize(
                        new[] { Tuple.Create(keyAsString, CreateDependencyMapping(dataItem)) });
                    dispatchbuckets[keyAsString] = processingItemCollectManager;
                }
            }

            // The item gets its own copy of the collection bounds as a tag rather than sharing the
            // instance returned by the mapping function.
            dataItem.ItemTags.CollectionKey = key.Clone();
            var processingItemCollectionManager = dispatchbuckets[keyAsString];

            processingItemCollectionManager.AddProcessingItem(
                dataItem,
                MapItemToMinorTileId(dataItem));

            ProcessingItemCollectManager<TMinorTileId, string>.CompletedTileResult finishedBlocksData;
            // GetFinishedTiles is polled until it returns null, so every group completed by this
            // tile is queued, not just the first.
            while ((finishedBlocksData = processingItemCollectionManager.GetFinishedTiles()) != null)
            {
                var itemTileData = finishedBlocksData.ProcessingItems;
                var collectionKey = finishedBlocksData.CollectionIdentifier;
                // The group is only queued here; ProcessMultipleItems runs later on the task
                // queue, not on the caller's thread.
                taskQueueHelper.AddTask(
                    Tuple.Create(collectionKey,
                        itemTileData),
                    InternalProcessMultipleItems);

                ProcessingItemCollectManager<TMinorTileId, string> itemTileDataOut;
                // After a group is queued its bucket is dropped, so a later tile that maps to the
                // same key starts a new manager with a fresh dependency list.
                dispatchbuckets.TryRemove(collectionKey, out itemTileDataOut);
            }
        }


        /// <summary>
        /// Retrieves all buckets 
        /// </summary>
        protected ConcurrentDictionary<string, ProcessingItemCollectManager<TMinorTileId, string>> Buckets
        {
            get { return dispatchbuckets; }
        }


        #region Protected/Private methods

        /// <summary>
        /// Called internally to process all ProcessingItems
        /// </summary>
        /// <param name="key">The key the ProcessingItems are grouped by</param>
        /// <param name="dataItems">The items to process</param>
        /// <param name="cancelToken">Used to indicate that all pending tasks should be canceld</param>
        protected abstract void ProcessMultipleItems(string key, IList<IProcessingItem> dataItems, CancellationToken cancelToken);

        /// <summary>
        /// Called internally to create the dependency mapping for all <see cref="Zenlelio.Micro.Acquisition.Processing.IProcessingItem"/> for a collection
        /// </summary>
        /// <param name="dataItem">Tile to create the dependency mapping for</param>
        /// <returns>The dependency mapping</returns>
        protected abstract IEnumerable<TMinorTileId> CreateDependencyMapping(IProcessingItem dataItem);

        /// <summary>
        /// Called internaly to map a ProcessingItem to a specific TileID
        /// </summary>
        /// <param name="item">The processing item</param>
        /// <returns>The TileID</returns>
        protected abstract TMinorTileId MapItemToMinorTileId(IProcessingItem item);


        /// <see cref="SourceProcessingFilterBase.PrepareStartCore()" />
        protected override void PrepareStartCore()
        {
            base.PrepareStartCore();
            taskQueueHelper = new TaskQueueHelper<Tuple<string, IList<IProcessingItem>>>();
            taskQueueHelper.Initialize();
            dispatchbuckets = new ConcurrentDictionary<string, ProcessingItemCollectManager<TMinorTileId, string>>();
        }

        /// <see cref="SourceProcessingFilterBase.PrepareStopCore()" />
        protected override void PrepareStopCore()
        {
            base.PrepareStopCore();
        }

        /// <see cref="SourceProcessingFilterBase.StopCore()" />
        protected override void StopCore(bool cancelPending)
        {
            if (cancelPending)
            {
                // On cancel, buckets that are still incomplete are not queued at all, so their
                // tiles never reach ProcessMultipleItems.
                taskQueueHelper.CancelTasks();
            }
            else
            {
                foreach (var dispatchbucket in dispatchbuckets.Values)
                {
                    // Each manager was initialized with exactly one collection, so Single()
                    // expects exactly one group of leftovers and throws if there are none or
                    // several.
                    var allData = dispatchbucket.GetAllRemainingItems().Single();

                    var itemTileData = allData.ProcessingItems;
                    var collectionKey = allData.CollectionIdentifier;
                    // Incomplete collections are flushed as partial groups, so
                    // ProcessMultipleItems must cope with fewer tiles than the dependency list
                    // names.
                    taskQueueHelper.AddTask(
                        Tuple.Create(collectionKey,
                            itemTileData),
                        InternalProcessMultipleItems);
                }
            }

            // Both branches wait here, so queued groups have finished or been cancelled before the
            // queue and buckets are set to null below.
            taskQueueHelper.WaitUntilAllTasksDone();

            dispatchbuckets = null;
            taskQueueHelper = null;

            base.StopCore(cancelPending);
        }

        /// <see cref="ProcessingFilterBase.LoadFromXmlCore(Zenlelio.Micro.IXStorage)" />
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
        }

        /// <see cref="ProcessingFilterBase.SaveToXmlCore(Zenlelio.Micro.IXStorage)" />
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
        }
        #endregion
        #region Private methods

        private void InternalProcessMultipleItems(Tuple<string, IList<IProcessingItem>> itemspacket,
            CancellationToken cancelToken)
        {
            // Item1 of the packet is the collection key and Item2 the tiles of that collection.
            ProcessMultipleItems(itemspacket.Item1, itemspacket.Item2, cancelToken);
        }

        #endregion
    }
}
