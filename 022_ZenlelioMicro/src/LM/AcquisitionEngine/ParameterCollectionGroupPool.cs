/*
 * Named pool of parameter collection groups, keyed by string, handing out entries on request.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// A pool of ParameterCollectionGroups. 
    /// </summary>
    internal class ParameterCollectionGroupPool : Dictionary<string, ParameterCollectionGroup>
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ParameterCollectionGroupPool));

        /// <summary>
        /// Returns the clone of the parameter collection group pool entry with the given name or 
        /// an empty parameter collection group if the name does not exist.
        /// </summary>
        public ParameterCollectionGroup GetClonedEntry(string name)
        {
            // A null, empty or unknown name gives a new empty group, so callers never get null or
            // a KeyNotFoundException; a known name gives the entry's Clone().
            if (string.IsNullOrEmpty(name) == false && ContainsKey(name) == true)
            {
                return this[name].Clone();
            }
            else
            {
                return new ParameterCollectionGroup();
            }
        }
    }
}
