/*
 * Exposes five fixed feature names through a ReadOnlyCollection wrapper, so callers of Names can
 * read them but cannot add, remove or replace any. The same list instance is returned on every
 * access.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    /// <summary>
    /// I parametri che vanno inclusi per default all'analisi.
    /// </summary>
    internal static class FeatureDefaultBase
    {
        /// <summary>
        /// Restituisce la lista dei nomi.
        /// </summary>
        public static ReadOnlyCollection<string> Names
        {
            get { return names; }
        }

        // Le informazioni su tutte le features dell'analisi.
        private static ReadOnlyCollection<string> names = new ReadOnlyCollection<string>(new[] { "Area", "Diameter", "Distance", "IntensityMean", "Number" });
    }
}
