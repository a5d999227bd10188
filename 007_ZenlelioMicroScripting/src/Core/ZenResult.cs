/*
 * Holds named result values and a cancel flag that code in this assembly fills through the
 * internal Results dictionary and the internal HasCanceled setter, while scripts can only read
 * them.
 */
namespace Zenlelio.Micro.Scripting.Core
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class encapsulates information about additional results of experiments at the moment only the Mosaic Experiment has this class.
    /// </summary>
    public class ZenResult : StandardOleMarshalObject
    {
        /// <summary>
        /// Har this object been cancelled
        /// </summary>
        private bool hasCanceled;

        /// <summary>
        /// Result List
        /// </summary>
        private Dictionary<string, object> results = new Dictionary<string, object>();

        /// <summary>  
        /// Gets the value whether results list.
        /// </summary>
        internal Dictionary<string, object> Results
        {
            get
            {
                return this.results;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the experiment has been canceled.
        /// </summary>
        public bool HasCanceled
        {
            get
            {
                return this.hasCanceled;
            }

            internal set
            {
                this.hasCanceled = value;
            }
        }

        /// <summary>
        /// Gets the result value by name.
        /// </summary>
        /// <param name="name">Name of the result parameter</param>
        /// <returns>Status Result</returns>
        public object GetValue(string name)
        {
            object value;
            // A missing name gives null, as does a name stored with a null value; Contains tells
            // the two apart. Keys use the dictionary's default case-sensitive comparison, and a
            // null name throws ArgumentNullException.
            if (this.results.TryGetValue(name, out value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Determines whether the specified name is available in the results.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <returns>True if available false otherwise.</returns>
        public bool Contains(string name)
        {
            return this.results.ContainsKey(name);
        }
    }
}
