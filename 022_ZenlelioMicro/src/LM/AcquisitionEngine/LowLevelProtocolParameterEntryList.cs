/*
 * Holds a protocol's per-step camera parameter groups, each paired with the experiment state it
 * applies to, and reduces them to the shortest form. PrepareParametersForLowLevelProtocol can
 * first fold runs of neighbouring entries with equal state into one entry. It then calls
 * ExtractPeriod, which cuts the list down to its shortest repeating block. GetParameterValues and
 * ExtractPeriodicalParameters read parameter values across all entries, and Debug writes the list
 * to the class logger.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{

    /// <summary>
    /// Defines a entry of the low level parameter list.
    /// </summary>
    public class LowLevelProtocolParameterEntry
    {
        /// <summary>
        /// Constructs a new instance of LowLevelProtocolParameterEntry. Use this constructor, if the parameterGroup is unbound (e.g. for a camera device).
        /// </summary>
        /// <param name="parameterGroup">The protocol command to store. Must not be null.</param>
        /// <param name="state">The camera state to store with the protocol. Must not be null.</param>
        public LowLevelProtocolParameterEntry(ParameterCollectionGroup parameterGroup, ExperimentStateData state)
        {
            // Both references are stored as given, so later changes to the group, such as a Merge
            // during preparation, are seen through this entry.
            ParameterGroup = parameterGroup;
            State = state;
        }

        private LowLevelProtocolParameterEntry()
        {
        }

        /// <summary>
        /// Gets the parameter group for the given entry.
        /// </summary>
        public ParameterCollectionGroup ParameterGroup { get; private set; }

        /// <summary>
        /// Gets the camera state for the given entry.
        /// </summary>
        public ExperimentStateData State { get; private set; }
    }

    /// <summary>
    /// Defines a list of low level protocol parameter entries with additional member functions.
    /// </summary>
    public class LowLevelProtocolParameterEntryList : List<LowLevelProtocolParameterEntry>
    {
        #region ctor

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public LowLevelProtocolParameterEntryList()
            : base()
        {
        }

        /// <summary>
        /// Constructor which initialized by an already allocated list.
        /// </summary>
        /// <param name="list">List with LowLevelProtocolParameterEntry members.</param>
        public LowLevelProtocolParameterEntryList(List<LowLevelProtocolParameterEntry> list)
            : base(list)
        {
        }
        #endregion ctor

        #region public methods

        /// <summary>
        /// Gets a list with all parameter groups.
        /// </summary>
        /// <returns>List of parameter groups.</returns>
        public List<ParameterCollectionGroup> GetParameterCollectionGroupList()
        {
            // Returns a new list in entry order, but the groups are the same objects the entries
            // hold, so changing them changes the entries.
            List<ParameterCollectionGroup> parameterCollections = new List<ParameterCollectionGroup>();
            foreach (LowLevelProtocolParameterEntry entry in this)
            {
                parameterCollections.Add(entry.ParameterGroup);
            }
            return parameterCollections;
        }

        /// <summary>
        /// Merges subsequent parameter groups with equally state. Then the period length is extracted.
        /// </summary>
        /// <param name="merge">True, to merge parameter groups.</param>
        public void PrepareParametersForLowLevelProtocol(bool merge)
        {
            // merge to parameter collections with equal state
            if (merge)
            {
                // Works on a copy of the entries so this list can be cleared and rebuilt while
                // iterating; the entry objects themselves are shared, not copied.
                LowLevelProtocolParameterEntryList lowLevelProtocolParameters = new LowLevelProtocolParameterEntryList(this);
                Clear();
                foreach (LowLevelProtocolParameterEntry parameterEntry in lowLevelProtocolParameters)
                {
                    // at least one entry and the current state is equal to the new one
                    if (this.Count > 0 && this[this.Count - 1].State != null && parameterEntry.State != null && this[this.Count - 1].State.IsCurrentEqual(parameterEntry.State))
                    {
                        // Only the last kept entry is compared, so only neighbouring entries
                        // merge, and an entry with null state never merges. Example: states A, A,
                        // B, A become three entries A, B, A, with the first A holding both groups
                        // merged.
                        this[this.Count - 1].ParameterGroup.Merge(parameterEntry.ParameterGroup);
                    }
                    else
                    {
                        Add(parameterEntry);
                    }
                }
            }

            // Runs also when merge is false, so the list is always cut to its period.
            ExtractPeriod();
        }

        /// <summary>
        /// Gets all values of a parameter along the low level protocol. 
        /// </summary>
        /// <param name="parameterName">The parameter to search for.</param>
        /// <param name="parameterValues">Resulting values.</param>
        /// <returns>True, if at least one value was found.</returns>
        public bool GetParameterValues(string parameterName, out List<string> parameterValues)
        {
            // Names match regardless of case; values are collected in list order and duplicates
            // are kept.
            parameterValues = new List<string>();

            foreach (LowLevelProtocolParameterEntry entry in this)
            {
                foreach (ParameterCollection parameterCollection in entry.ParameterGroup)
                {
                    foreach (Parameter parameter in parameterCollection)
                    {
                        if (string.Compare(parameterName, parameter.Name, true) == 0)
                        {
                            parameterValues.Add(parameter.Value);
                        }
                    }
                }
            }

            return parameterValues.Count > 0;
        }

        /// <summary>
        /// Extracts the parameters which vary during the period.
        /// </summary>
        /// <param name="periodicParameterNames">Variable parameter names.</param>
        /// <param name="staticParameterNames">Invariable parameter names.</param>
        public void ExtractPeriodicalParameters(out List<string> periodicParameterNames, out List<string> staticParameterNames)
        {
            // Maps each parameter name to its distinct values. Keys use the dictionary's default
            // comparer, so names differing only in case count as separate parameters, unlike in
            // GetParameterValues.
            Dictionary<string, List<string>> parameterNameValues = new Dictionary<string, List<string>>();

            // collect all parameters and its values
            foreach (LowLevelProtocolParameterEntry entry in this)
            {
                foreach (ParameterCollection parameterCollection in entry.ParameterGroup)
                {
                    foreach (Parameter parameter in parameterCollection)
                    {
                        List<string> values;

                        if (parameterNameValues.TryGetValue(parameter.Name, out values))
                        {
                            if (values.Contains(parameter.Value) == false)
                            {
                                values.Add(parameter.Value);
                            }
                        }
                        else
                        {
                            values = new List<string>();
                            values.Add(parameter.Value);
                            parameterNameValues.Add(parameter.Name, values);
                        }
                    }
                }
            }

            // evaluate 
            periodicParameterNames = new List<string>();
            staticParameterNames = new List<string>();
            foreach (KeyValuePair<string, List<string>> pair in parameterNameValues)
            {
                // More than one distinct value means the parameter changes across the protocol.
                // Example: Exposure seen as 10, 20, 10 stores 10 and 20 and is periodic; a
                // parameter that is always 1 is static.
                if (pair.Value.Count > 1)
                {
                    periodicParameterNames.Add(pair.Key);
                }
                else
                {
                    staticParameterNames.Add(pair.Key);
                }
            }
        }

        /// <summary>
        /// Extracts the cycle period of the whole low level protocol and changes the list.
        /// </summary>
        public void ExtractPeriod()
        {
            // int.MaxValue marks that no period was found; the check after the loop then removes
            // nothing.
            int period = int.MaxValue;
            int count = this.Count;
            // Candidate lengths run from 1 to half the count and must divide the count evenly, so
            // a list whose repeats do not fill it completely stays whole. Example: A, B, A, B, A,
            // B fails at length 1 (A against B) and matches at length 2, so four entries are
            // removed, leaving A, B; A, B, A is not cut.
            for (int numElements = 1; numElements <= count / 2; numElements++)
            {
                if (count % numElements == 0)
                {
                    bool isPeriod = true;

                    for (int periodCycle = 1; periodCycle < count / numElements; periodCycle++)
                    {
                        for (int periodElement = 0; periodElement < numElements; periodElement++)
                        {
                            // Every later cycle is compared element by element with the first
                            // cycle using IsEqual with its second argument true; one mismatch
                            // rules out this length.
                            if (this[periodElement].ParameterGroup.IsEqual(this[periodCycle * numElements + periodElement].ParameterGroup, true) == false)
                            {
                                isPeriod = false;
                            }
                        }
                    }
                    if (isPeriod)
                    {
                        // The smallest matching length wins because the search stops here.
                        period = numElements;
                        break;
                    }
                }
            }

            // remove all after the period
            if (period < this.Count)
            {
                // Lists with zero or one entry never enter the loop and stay unchanged.
                RemoveRange(period, this.Count - period);
            }
        }

        /// <summary>
        /// Outputs the content of the list in a debug message.
        /// </summary>
        /// <param name="componentId">Destination component.</param>
        /// <param name="full">True, for full content. False, to list only secondary level content.</param>
        public void Debug(string componentId, bool full)
        {
            // Nothing is formatted or written unless debug logging is enabled.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("LowLevelProtocolParameterEntryList of {0}", componentId);

                foreach (LowLevelProtocolParameterEntry entry in this)
                {
                    log.DebugFormat("----- State:{0}", entry.State != null ? entry.State.ToString() : "null");
                    foreach (ParameterCollection parameterCollection in entry.ParameterGroup)
                    {
                        // Without full, only each entry's State line is written; with full, each
                        // collection id and its name = value pairs follow.
                        if (full)
                        {
                            log.DebugFormat("  ID:{0}", parameterCollection.Id);

                            foreach (Parameter parameter in parameterCollection)
                            {
                                log.DebugFormat("    {0} = {1}", parameter.Name, parameter.Value);
                            }
                        }
                    }
                }
                log.Debug("-------------------------------------");
            }
        }
        #endregion public methods

        #region private member
        /// <summary>
        /// One logger shared by all instances and used only by Debug.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolParameterEntryList));
        #endregion private member
    }
}
