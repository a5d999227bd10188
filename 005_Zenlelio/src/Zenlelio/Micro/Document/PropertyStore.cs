/*
 * A string-keyed property bag that is safe to share between threads: every operation takes the
 * lock on the private dictionary, so reads, writes, removals and clearing never interleave. Keys
 * compare ordinally, so "Key" and "key" are separate entries.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// A thread-safe property bag keyed by string (ordinal).
    /// </summary>
    public sealed class PropertyStore : IPropertyBag
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.Ordinal);

        public bool TryGetProperty(string key, out object value)
        {
            lock (this.properties)
            {
                return this.properties.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// Overwrites any value already stored under the key. A null key throws before the lock is
        /// taken, while a null value is stored like any other.
        /// </summary>
        public void SetProperty(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            lock (this.properties)
            {
                this.properties[key] = value;
            }
        }

        public bool RemoveProperty(string key)
        {
            lock (this.properties)
            {
                return this.properties.Remove(key);
            }
        }

        public void Clear()
        {
            lock (this.properties)
            {
                this.properties.Clear();
            }
        }
    }
}
