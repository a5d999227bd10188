/*
 * Routes each incoming item to a child filter chosen by the bounds that MappingFunction returns,
 * and creates and starts a child the first time a new bound appears. Children are keyed by the
 * string form of those bounds. Each child sends its output through a sink adapter to this filter's
 * DeliverDownStream and is configured by ApplyFilterParameters before it starts. Items whose
 * mapping is null skip the children and go straight downstream. The child dictionary exists only
 * between PrepareStartCore and StopCore; prepare-stop and stop calls are passed on to every child,
 * and finished pyramid children are stopped and removed whenever a new child is created.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Base class for <see cref="Zenlelio.Micro.Acquisition.Processing.ITransformProcessingFilter"/> that dispatches incoming <see cref="Zenlelio.Micro.Acquisition.Processing.IProcessingItem"/> items to internal branches.
    /// </summary>
    /// <remarks>
    /// <para>
    /// At least two types of dispatch filters exist, they can be distinguished by the origin of the dispatch rule that determines to which internal branch the item gets dispatched to.
    /// One type uses a kind of shift-filter that dispatches items, depending on the bounds of the incoming item, by shifting the rectangle into a certain direction.
    /// Note that this shifting can lead to overlaps, so special care has to be taken in such a setup if overlapping areas are a problem for the subsequent branches.
    /// The other type uses an external map to determine to which branch to dispatch to.
    ///</para> 
    /// <para>
    /// This class implements the common part of both types.
    /// It supports a property (<see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBase.ProposedWaitTime"/>) that filters can use to indicate that more time can be used to wait before acquiring next items.
    /// It also provide a <see cref="Zenlelio.Micro.ReferenceCountingObject"/>.<see cref="Zenlelio.Micro.ReferenceCountingObject.Cleanup"/> on finalizing.
    /// </para>
    /// </remarks>
    public abstract class CompositeDispatchFilterBase : SourceProcessingFilterBase, ITransformProcessingFilter
    {
        /// <summary>
        /// Taken only on the slow path in AddProcessingItem, so two threads that see the same new
        /// bound cannot both create, start and register a child.
        /// </summary>
        private readonly object lockBucketCreation = new object();

        /// <summary>
        /// Child filters keyed by the ToString of their projected bounds; created in
        /// PrepareStartCore and set to null at the end of StopCore.
        /// </summary>
        private ConcurrentDictionary<string, ITransformProcessingFilter> dispatchbuckets;
        /// <summary>
        /// The storage last passed to LoadFromXmlCore; Update hands this same instance to every
        /// child.
        /// </summary>
        private IXStorage loadedXml;

        /// <summary>
        /// Initializes a new instance of the CompositeDispatchFilterBase class
        /// </summary>
        /// <param name="filterName"></param>
        public CompositeDispatchFilterBase(string filterName)
            : base(filterName)
        {
        }

        /// <summary>
        /// The proposed time that the <see cref="Zenlelio.Micro.Acquisition.Pipelines.MicroscopeImageAcquisitionPipeline"/> should wait before trying to process a number of remaining <see cref="IProcessingItemProcessingItem"/>
        /// </summary>
        /// <value>Time in miliseconds</value>
        public int ProposedWaitTime { get; private set; }

        /// <summary>
        /// Call a function for each filter in <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBase.Buckets"/> and pass it as argument to a function.
        /// </summary>
        /// <param name="action">An action method for filter</param>
        /// <remarks>This supports a more functional style of programming when all buckets have the same task to perform</remarks>
        protected void ForAllFilters(Action<ITransformProcessingFilter> action)
        {
            // The field is copied to a local once, so the loop keeps working on the same
            // dictionary even if StopCore sets the field to null meanwhile.
            var buckets = dispatchbuckets;
            if (buckets != null)
            {
                foreach (var filter in buckets.Values)
                {
                    action(filter);
                }
            }
        }

        /// <summary>
        /// Call a function for each filter in <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBase.Buckets"/> and pass it as argument to a function.
        /// </summary>
        /// <param name="action">An action method for filter and its corresponding name</param>
        /// <remarks>This supports a more functional style of programming when all buckets have the same task to perform</remarks>
        protected void ForAllFilters(Action<String, ITransformProcessingFilter> action)
        {
            // Same local copy as above; a stopped filter gives an empty pass instead of an
            // exception.
            var buckets = dispatchbuckets;
            if (buckets != null)
            {
                foreach (var filter in buckets)
                {
                    action(filter.Key, filter.Value);
                }
            }
        }
        /// <summary>
        /// Retrieve the number of the number of known sub-buckets (filters)
        /// </summary>
        /// <returns></returns>
        protected int GetNumberOfFilters()
        {
            // Before start and after stop there is no dictionary, and the count is reported as 0.
            return dispatchbuckets != null ? dispatchbuckets.Count : 0;
        }

        /// <summary>
        /// Called if the base settings should be stored again
        /// </summary>
        protected override void Update()
        {
            // Reads the field directly, so Update needs the filter to be started; loadedXml is
            // null if LoadFromXmlCore has not run.
            foreach (var filter in dispatchbuckets)
            {
                filter.Value.RequestUpdate(loadedXml);
            }
        }

        /// <see cref="Zenlelio.Micro.Acquisition.Processing.SourceProcessingFilterBase.AddProcessingItem" />
        public void AddProcessingItem(IProcessingItem dataItem)
        {
            // Calculate the bounds of target bucket this item belongs to
            var projectedBounds = MappingFunction(dataItem.Bounds);

            // A null projection means the item belongs to no bucket; it is passed on unchanged and
            // not tagged.
            if (projectedBounds == null)
            {
                DeliverDownStream(dataItem);
                return;
            }

            ITransformProcessingFilter filter;
            // Lock-free fast path: most items go to a child that already exists, so the lock is
            // only taken for a bound not seen before.
            if (dispatchbuckets.TryGetValue(projectedBounds.ToString(), out filter))
            {
                dataItem.ItemTags.DispatchedBounds = projectedBounds;
                filter.AddProcessingItem(dataItem);
                return;
            }

            // Another thread may have created this child between the lookup above and taking the
            // lock, so the lookup is repeated while holding it.
            lock (lockBucketCreation)
            {
                // retry, maybe somebody was faster
                if (!dispatchbuckets.TryGetValue(projectedBounds.ToString(), out filter))
                {
                    filter = CreateNewFilter(projectedBounds);
                    // The child is connected, configured and started before it is added to the
                    // dictionary, so other threads never find a child that has not started.
                    InternalPrepareNewFilterObject(projectedBounds, filter);

                    dispatchbuckets.TryAdd(projectedBounds.ToString(), filter);
                    // Finished children are pruned only here, when a new child is created, and while
                    // the creation lock is held.
                    TryToRemoveBuckets();
                }
            }

            // The item is tagged with the bounds it was routed by before the child sees it, the
            // same as on the fast path.
            dataItem.ItemTags.DispatchedBounds = projectedBounds;
            filter.AddProcessingItem(dataItem);
        }


        /// <summary>
        /// Try to remove filters that no longer can be used.
        /// </summary>
        protected void TryToRemoveBuckets()
        {
            // The list is created only when a finished child is found, so the common case
            // allocates nothing.
            List<String> removeKeys = null;

            foreach (var bucket in dispatchbuckets)
            {
                // Only SimpleMultiTilePyramidFilter children are checked; children of other types
                // are never removed here.
                var p = bucket.Value as SimpleMultiTilePyramidFilter;
                if (p != null)
                {
                    if (p.IsDone)
                    {
                        if (removeKeys == null)
                        {
                            removeKeys = new List<string>();
                        }
                        // Keys are collected in this first pass and removed in the second pass
                        // below.
                        removeKeys.Add(bucket.Key);
                    }
                }
            }

            if (removeKeys != null)
            {
                foreach (var key in removeKeys)
                {
                    ITransformProcessingFilter bucket;
                    // TryRemove returns false when the key is already gone, and then the child is
                    // left untouched.
                    var removed = dispatchbuckets.TryRemove(key, out bucket);
                    if (removed)
                    {
                        // A running child gets PrepareStop before Stop; one already in
                        // WasStartedAndNowStopped needs only Stop; a child in any other state is
                        // dropped with no call.
                        if (bucket.State == ProcessingFilterState.Started)
                        {
                            bucket.PrepareStop();
                            bucket.Stop(false);
                        }
                        else if (bucket.State == ProcessingFilterState.WasStartedAndNowStopped)
                        {
                            bucket.Stop(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve the internal dispatch buckets
        /// </summary>
        protected ConcurrentDictionary<string, ITransformProcessingFilter> Buckets
        {
            get
            {
                return dispatchbuckets;
            }
        }

        #region Protected/Private methods


        /// <see cref="SourceProcessingFilterBase.PrepareStartCore()" />
        protected override void PrepareStartCore()
        {
            base.PrepareStartCore();
            dispatchbuckets = new ConcurrentDictionary<string, ITransformProcessingFilter>();
        }


        /// <see cref="SourceProcessingFilterBase.PrepareStopCore()" />
        protected override void PrepareStopCore()
        {
            // This filter's base prepare-stop runs first, then every child is told to prepare as
            // well.
            base.PrepareStopCore();

            foreach (var bucket in dispatchbuckets)
            {
                bucket.Value.PrepareStop();
            }
        }

        /// <see cref="SourceProcessingFilterBase.StopCore()" />
        protected override void StopCore(bool cancelPending)
        {
            // The base stop runs before the children are stopped.
            base.StopCore(cancelPending);
            foreach (var bucket in dispatchbuckets)
            {
                // cancelPending is passed on, so children flush or cancel their pending work the
                // same way as this filter.
                bucket.Value.Stop(cancelPending);
            }

            // Derived classes get StopCoreDone after all children have stopped but while the
            // dictionary is still set.
            StopCoreDone();

            // From here on GetNumberOfFilters returns 0 and ForAllFilters does nothing until the
            // next PrepareStartCore.
            dispatchbuckets = null;
        }

        /// <summary>
        /// Inject a downstream method into the dispatch filter that takes a tile, applies a sequence of filters and delivers the results directly downstream (instead of enqueuing them to the filter this is called within).
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="filter"></param>
        protected void InternalPrepareNewFilterObject(SubsetBounds bounds, ITransformProcessingFilter filter)
        {
            filter.IsActive = true;
            // The child's output goes through this adapter to this filter's DeliverDownStream
            // instead of being queued in this filter again.
            filter.ConnectTo(new SinkAdapterFilter(DeliverDownStream));

            // Parameters are set before PrepareStart so the child starts with its final settings
            // for this bucket.
            ApplyFilterParameters(bounds, filter);

            filter.PrepareStart();
            filter.Start();
        }

        /// <summary>
        /// When <see cref="SourceProcessingFilterBase.StopCore"/> is done.
        /// </summary>
        protected virtual void StopCoreDone()
        {
        }


        /// <see cref="ProcessingFilterBase.LoadFromXmlCore(IXStorage)" />
        protected override void LoadFromXmlCore(IXStorage st)
        {
            loadedXml = st;
            base.LoadFromXmlCore(st);
        }

        /// <see cref="ProcessingFilterBase.SaveToXmlCore(IXStorage)" />
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
        }

        /// <summary>
        /// Called internaly to determine the next bucket for a ProcessingItem
        /// </summary>
        /// <param name="boundsDataItem">The bounds of the to be processed ProcessingItem</param>
        /// <returns>The mapped bounds</returns>
        protected abstract SubsetBounds MappingFunction(SubsetBounds boundsDataItem);

        /// <summary>
        /// Called internaly to create an new filter for a specific bucket
        /// </summary>
        /// <param name="projectedBounds">The bounds of the target bucket the filter is for</param>
        /// <returns>The newly created Filter</returns>
        protected abstract ITransformProcessingFilter CreateNewFilter(SubsetBounds projectedBounds);

        /// <summary>
        /// Called internaly to set the parameters for a new filter to setup its execution environment
        /// </summary>
        /// <param name="bounds">The bounds of the target bucket the filter is for</param>
        /// <param name="filter">The filter to configure</param>
        protected abstract void ApplyFilterParameters(SubsetBounds bounds, ITransformProcessingFilter filter);
        #endregion
    }
}
