/*
 * A graph of processing filters. Add puts a filter in at an index (the graph keeps its filters
 * ordered by index, highest first), Connect joins the output of one filter to the input of
 * another. Items given to the graph go to every filter that takes items and has no filter
 * before it. PrepareStart, Start, PrepareStop and Stop run the cycle on every filter (Ready after
 * PrepareStart, Working after Start); RequestUpdate hands new settings to the filters stored in
 * it under their names. Listeners of the filters' actions subscribe to each filter (Filters).
 * Compress drops the inactive filters and joins their neighbours. The graph is stored as its
 * filters (type, name, index and settings) and their connections, and loaded back by creating
 * each filter from its type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class ProcessingGraph : IProcessingGraph
    {
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ProcessingGraph));

        private readonly object graphLock = new object();

        private readonly List<KeyValuePair<int, IProcessingFilter>> filters = new List<KeyValuePair<int, IProcessingFilter>>();

        private readonly List<KeyValuePair<IProcessingFilter, IProcessingFilter>> connections = new List<KeyValuePair<IProcessingFilter, IProcessingFilter>>();

        public ProcessingGraph()
            : this("ProcessingGraph")
        {
        }

        public ProcessingGraph(string name)
        {
            this.Name = name ?? string.Empty;
            this.IsActive = true;
            this.State = ProcessingFilterState.Stopped;
        }

        public event EventHandler<EventArgs> ActionTriggered;

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public ProcessingFilterState State { get; private set; }

        public IEnumerable<IProcessingFilter> Filters
        {
            get
            {
                lock (this.graphLock)
                {
                    return this.filters.Select(f => f.Value).ToList();
                }
            }
        }

        public bool IsOverLoaded
        {
            get { return this.Filters.OfType<ISinkProcessingFilter>().Any(f => f.IsOverLoaded); }
        }

        public void Add(IProcessingFilter filter, int index)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            lock (this.graphLock)
            {
                int position = this.filters.FindIndex(f => f.Key < index);
                var entry = new KeyValuePair<int, IProcessingFilter>(index, filter);
                if (position < 0)
                {
                    this.filters.Add(entry);
                }
                else
                {
                    this.filters.Insert(position, entry);
                }
            }

        }

        public void Connect(IProcessingFilter source, IProcessingFilter sink)
        {
            var from = source as ISourceProcessingFilter;
            var to = sink as ISinkProcessingFilter;
            if (from == null || to == null)
            {
                throw new ArgumentException(string.Format("Can't connect '{0}' to '{1}'.", source, sink));
            }

            from.ConnectTo(to);
            lock (this.graphLock)
            {
                this.connections.Add(new KeyValuePair<IProcessingFilter, IProcessingFilter>(source, sink));
            }
        }

        /// <summary>
        /// The filter of type <typeparamref name="T"/> with the given name, or null.
        /// </summary>
        public T TryGetFilter<T>(string name) where T : class, IProcessingFilter
        {
            return this.Filters.OfType<T>().FirstOrDefault(f => f.Name == name);
        }

        /// <summary>
        /// The first filter of type <typeparamref name="T"/>, or null.
        /// </summary>
        public T TryGetFilter<T>() where T : class, IProcessingFilter
        {
            return this.Filters.OfType<T>().FirstOrDefault();
        }

        public void PrepareStart()
        {
            foreach (var filter in this.Filters)
            {
                filter.PrepareStart();
            }

            this.State = ProcessingFilterState.Ready;
        }

        public void Start()
        {
            // Downstream filters start first, so nothing is handed on to a filter that isn't
            // started yet.
            foreach (var filter in this.Filters.Reverse())
            {
                filter.Start();
            }

            this.State = ProcessingFilterState.Working;
        }

        public void PrepareStop()
        {
            this.State = ProcessingFilterState.Stopping;
            foreach (var filter in this.Filters)
            {
                filter.PrepareStop();
            }
        }

        /// <summary>
        /// Stops the filters from the first to the last, so each one has handed on what it still
        /// holds before the next one stops.
        /// </summary>
        public void Stop(bool cancelPending)
        {
            foreach (var filter in this.Filters)
            {
                try
                {
                    filter.Stop(cancelPending);
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Stop(): filter {0} failed to stop: {1}", filter, ex);
                }
            }

            this.State = ProcessingFilterState.Stopped;
        }

        public void AddProcessingItem(IProcessingItem item)
        {
            foreach (var entry in this.GetEntryFilters())
            {
                entry.AddProcessingItem(item);
            }
        }

        /// <summary>
        /// Hands each filter the element of the storage that carries its name (the storage as a
        /// whole if it holds the settings of one filter only).
        /// </summary>
        public void RequestUpdate(IXStorage storage)
        {
            if (storage == null)
            {
                return;
            }

            foreach (var filter in this.Filters)
            {
                IXStorage filterStorage = storage.GetElements("Filter").FirstOrDefault(e => e.GetAttributeValue("Name", string.Empty) == filter.Name);
                if (filterStorage == null && storage.GetAttributeValue("Name", string.Empty) == filter.Name)
                {
                    filterStorage = storage;
                }

                if (filterStorage != null)
                {
                    filter.RequestUpdate(filterStorage);
                }
            }
        }

        /// <summary>
        /// Removes the inactive filters; the filters before each removed one are connected to the
        /// filters after it.
        /// </summary>
        public void Compress()
        {
            List<IProcessingFilter> inactive;
            List<KeyValuePair<IProcessingFilter, IProcessingFilter>> oldConnections;
            lock (this.graphLock)
            {
                inactive = this.filters.Select(f => f.Value).Where(f => !f.IsActive).ToList();
                if (inactive.Count == 0)
                {
                    return;
                }

                oldConnections = this.connections.ToList();
            }

            var links = oldConnections;
            foreach (var filter in inactive)
            {
                var before = links.Where(c => c.Value == filter).Select(c => c.Key).ToList();
                var after = links.Where(c => c.Key == filter).Select(c => c.Value).ToList();
                links = links.Where(c => c.Key != filter && c.Value != filter).ToList();
                foreach (var b in before)
                {
                    foreach (var a in after)
                    {
                        links.Add(new KeyValuePair<IProcessingFilter, IProcessingFilter>(b, a));
                    }
                }
            }

            var kept = new List<KeyValuePair<int, IProcessingFilter>>();
            lock (this.graphLock)
            {
                kept.AddRange(this.filters.Where(f => f.Value.IsActive));
                this.filters.Clear();
                this.connections.Clear();
            }

            // The remaining filters are stored and loaded again, so they start without the
            // connections of the removed filters.
            var copies = new Dictionary<IProcessingFilter, IProcessingFilter>();
            foreach (var entry in kept)
            {
                IProcessingFilter copy = CopyFilter(entry.Value);
                copies.Add(entry.Value, copy);
                this.Add(copy, entry.Key);
            }

            foreach (var link in links)
            {
                if (copies.ContainsKey(link.Key) && copies.ContainsKey(link.Value))
                {
                    this.Connect(copies[link.Key], copies[link.Value]);
                }
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            lock (this.graphLock)
            {
                this.filters.Clear();
                this.connections.Clear();
            }

            this.Name = st.GetAttributeValue("Name", this.Name);
            this.IsActive = st.GetAttributeValue("IsActive", true);

            IXStorage filtersStorage = st.GetElement("Filters");
            if (filtersStorage != null)
            {
                foreach (IXStorage filterStorage in filtersStorage.GetElements("Filter"))
                {
                    IProcessingFilter filter = CreateFilter(filterStorage.GetAttributeValue("Type", string.Empty), filterStorage.GetAttributeValue("Name", string.Empty));
                    if (filter == null)
                    {
                        Log.WarnFormat("LoadFromXml(): unknown filter type '{0}' skipped.", filterStorage.GetAttributeValue("Type", string.Empty));
                        continue;
                    }

                    filter.LoadFromXml(filterStorage);
                    this.Add(filter, filterStorage.GetAttributeValue("Index", 0));
                }
            }

            IXStorage connectionsStorage = st.GetElement("Connections");
            if (connectionsStorage != null)
            {
                foreach (IXStorage connection in connectionsStorage.GetElements("Connection"))
                {
                    var from = this.Filters.FirstOrDefault(f => f.Name == connection.GetAttributeValue("From", string.Empty));
                    var to = this.Filters.FirstOrDefault(f => f.Name == connection.GetAttributeValue("To", string.Empty));
                    if (from != null && to != null)
                    {
                        this.Connect(from, to);
                    }
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Name", this.Name);
            st.SetAttributeValue("IsActive", this.IsActive);

            List<KeyValuePair<int, IProcessingFilter>> filterList;
            List<KeyValuePair<IProcessingFilter, IProcessingFilter>> connectionList;
            lock (this.graphLock)
            {
                filterList = this.filters.ToList();
                connectionList = this.connections.ToList();
            }

            IXStorage filtersStorage = st.AddElement("Filters");
            foreach (var entry in filterList)
            {
                IXStorage filterStorage = filtersStorage.AddElement("Filter");
                filterStorage.SetAttributeValue("Type", entry.Value.GetType().FullName);
                filterStorage.SetAttributeValue("Name", entry.Value.Name);
                filterStorage.SetAttributeValue("Index", entry.Key);
                entry.Value.SaveToXml(filterStorage);
            }

            IXStorage connectionsStorage = st.AddElement("Connections");
            foreach (var connection in connectionList)
            {
                IXStorage connectionStorage = connectionsStorage.AddElement("Connection");
                connectionStorage.SetAttributeValue("From", connection.Key.Name);
                connectionStorage.SetAttributeValue("To", connection.Value.Name);
            }
        }

        /// <summary>
        /// The filters that take items and have no filter before them.
        /// </summary>
        private List<ISinkProcessingFilter> GetEntryFilters()
        {
            lock (this.graphLock)
            {
                var fed = new HashSet<IProcessingFilter>(this.connections.Select(c => c.Value));
                return this.filters.Select(f => f.Value).Where(f => !fed.Contains(f)).OfType<ISinkProcessingFilter>().ToList();
            }
        }

        private static IProcessingFilter CopyFilter(IProcessingFilter filter)
        {
            IProcessingFilter copy = CreateFilter(filter.GetType().FullName, filter.Name);
            if (copy == null)
            {
                return filter;
            }

            var st = new XStorage("Filter");
            filter.SaveToXml(st);
            copy.LoadFromXml(st);
            return copy;
        }

        /// <summary>
        /// Creates a filter from its type name through its constructor that takes the filter name.
        /// </summary>
        private static IProcessingFilter CreateFilter(string typeName, string filterName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            Type type = Type.GetType(typeName);
            if (type == null)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName);
                    if (type != null)
                    {
                        break;
                    }
                }
            }

            if (type == null || !typeof(IProcessingFilter).IsAssignableFrom(type))
            {
                return null;
            }

            var constructor = type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            if (constructor != null)
            {
                return (IProcessingFilter)constructor.Invoke(new object[] { filterName });
            }

            return Activator.CreateInstance(type) as IProcessingFilter;
        }
    }
}
