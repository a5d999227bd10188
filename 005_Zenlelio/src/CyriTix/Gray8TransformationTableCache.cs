/*
 * Keeps one shared, bounded list of 8-bit gray transformation tables, so identical low, high and
 * gamma requests reuse one table and its lazily computed 256-byte lookup. Instance builds the
 * single cache on first access, and GetItem searches, adds and evicts while holding one lock.
 */
using System;
using System.Collections.ObjectModel;

namespace CyriTix
{
    public class Gray8TransformationTableCache : Collection<Gray8TransformationTable>
    {
        private readonly object accessLock = new object();
        private const int MaxCache = 10;

        private static readonly Lazy<Gray8TransformationTableCache> Lazy =
              new Lazy<Gray8TransformationTableCache>(() => new Gray8TransformationTableCache());

        public static Gray8TransformationTableCache Instance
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
        public Gray8TransformationTable GetItem(double low, double high, double gamma)
        {
            lock (accessLock)
            {
                Gray8TransformationTable ret;
                int i;
                // A table whose Match reports true is returned without changing its position in
                // the list.
                for (i = 0; i < this.Count; i++)
                {
                    if (this.Items[i] != null && this.Items[i].Match(low, high, gamma) == true)
                    {
                        ret = this.Items[i];
                        return ret;
                    }
                }
                ret = new Gray8TransformationTable(low, high, gamma);
                this.Add(ret);
                // Past 10 entries, index 0, the oldest insertion, is dropped; hits never refresh
                // an entry.
                if (this.Count > MaxCache)
                {
                    this.RemoveAt(0);
                }
                return ret;
            }
        }
    }
}
