/*
 * A filter that hands its results on: ConnectTo adds a sink, and DeliverDownStream passes an item
 * to every connected sink in the order they were connected.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public abstract class SourceProcessingFilterBase : ProcessingFilterBase, ISourceProcessingFilter
    {
        private readonly List<ISinkProcessingFilter> sinks = new List<ISinkProcessingFilter>();

        protected SourceProcessingFilterBase(string filterName)
            : base(filterName)
        {
        }

        public void ConnectTo(ISinkProcessingFilter sink)
        {
            lock (this.sinks)
            {
                if (sink != null && !this.sinks.Contains(sink))
                {
                    this.sinks.Add(sink);
                }
            }
        }

        /// <summary>
        /// The connected sinks, in the order they were connected.
        /// </summary>
        protected IList<ISinkProcessingFilter> DownStreamFilters
        {
            get
            {
                lock (this.sinks)
                {
                    return this.sinks.ToArray();
                }
            }
        }

        protected void DeliverDownStream(IProcessingItem dataItem)
        {
            ISinkProcessingFilter[] targets;
            lock (this.sinks)
            {
                targets = this.sinks.ToArray();
            }

            foreach (var sink in targets)
            {
                sink.AddProcessingItem(dataItem);
            }
        }
    }
}
