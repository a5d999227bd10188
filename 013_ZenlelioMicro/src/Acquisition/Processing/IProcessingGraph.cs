/*
 * A processing graph as the acquisition engine drives it: its filters, its state, the start and
 * stop cycle, the items fed into it, its load, and the actions its filters trigger.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public interface IProcessingGraph : IXPersistable
    {
        event EventHandler<EventArgs> ActionTriggered;

        string Name { get; }

        IEnumerable<IProcessingFilter> Filters { get; }

        ProcessingFilterState State { get; }

        bool IsOverLoaded { get; }

        void PrepareStart();

        void Start();

        void PrepareStop();

        void Stop(bool cancelPending);

        void AddProcessingItem(IProcessingItem item);

        void RequestUpdate(IXStorage storage);

        T TryGetFilter<T>(string name) where T : class, IProcessingFilter;

        T TryGetFilter<T>() where T : class, IProcessingFilter;

        /// <summary>
        /// Drops the inactive filters, joining their sources to their sinks.
        /// </summary>
        void Compress();
    }
}
