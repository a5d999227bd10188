/*
 * Event arguments that carry a fixed set of observables, each a key object paired with a double,
 * and expose them for enumeration.
 */
namespace Zenlelio.Micro.Acquisition.Processing.Analysis
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Provides the arguments delivered with an ObservablesAvailable event.
    /// </summary>
    public class ObservablesAvailableEventArgs : EventArgs, IEnumerable<KeyValuePair<object, double>>
    {
        private readonly IEnumerable<KeyValuePair<object, double>> observables;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservablesAvailableEventArgs"/> class.
        /// </summary>
        /// <param name="observables">The observables.</param>
        public ObservablesAvailableEventArgs([NotNull] IEnumerable<KeyValuePair<object, double>> observables)
        {
            if (observables == null)
            {
                throw new ArgumentNullException("observables");
            }

            // Copied into an array, so later changes to the caller's sequence do not alter the
            // event data. The array can also be enumerated any number of times.
            this.observables = observables.ToArray();
        }

        public IEnumerator<KeyValuePair<object, double>> GetEnumerator()
        {
            return this.observables.GetEnumerator();
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
