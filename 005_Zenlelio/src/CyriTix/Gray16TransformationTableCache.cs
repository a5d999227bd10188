/*
 * Keeps one process-wide, bounded list of 16-bit gray transformation tables, so callers asking for
 * the same low, high and gamma share one table and its lazily built lookup. Instance creates the
 * single cache on first use, and GetItem does all searching, adding and evicting under one lock.
 */
using System;
using System.Collections.ObjectModel;

namespace CyriTix
{
    public class Gray16TransformationTableCache : Collection<Gray16TransformationTable>
    {
        private readonly object accessLock = new object();
        private const int MaxCache = 10;

        private static readonly Lazy<Gray16TransformationTableCache> Lazy =
            new Lazy<Gray16TransformationTableCache>(() => new Gray16TransformationTableCache());

        public static Gray16TransformationTableCache Instance
        {
            get
            {
                return Lazy.Value;
            }
        }

        /// <summary>
        /// This will caclculate a table based on low, high, and gamma, or it will return
        /// a cached table if one already exists (cache size=10).
        /// </summary>
        public Gray16TransformationTable GetItem(double low, double high, double gamma)
        {
            lock (accessLock)
            {
                Gray16TransformationTable ret;
                int i;
                // Linear scan; a hit is returned where it is, so the list stays in insertion
                // order.
                for (i = 0; i < this.Count; i++)
                {
                    if (this.Items[i] != null && this.Items[i].Match(low, high, gamma) == true)
                    {
                        ret = this.Items[i];
                        return ret;
                    }
                }
                ret = new Gray16TransformationTable(low, high, gamma);
                this.Add(ret);
                // Eviction removes index 0, the earliest added table: adding an 11th drops the
                // first, however recently it was returned.
                if (this.Count > MaxCache)
                {
                    this.RemoveAt(0);
                }
                return ret;
            }
        }
    }
}
