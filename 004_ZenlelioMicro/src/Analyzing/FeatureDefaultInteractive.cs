/*
 * Exposes seven fixed feature names read-only: the five of FeatureDefaultBase in the same relative
 * order, plus FeretMax after Distance and IntensitySum1 at the end. Names returns the same
 * instance on every access.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    /// <summary>
    /// I parametri che vanno inclusi per default all'analisi.
    /// </summary>
    internal static class FeatureDefaultInteractive
    {
        /// <summary>
        /// Restituisce la lista dei nomi.
        /// </summary>
        public static ReadOnlyCollection<string> Names
        {
            get { return names; }
        }

        // Le informazioni su tutte le features dell'analisi.
        private static ReadOnlyCollection<string> names = new ReadOnlyCollection<string>(new[] { "Area", "Diameter", "Distance", "FeretMax", "IntensityMean", "Number", "IntensitySum1" });
    }
}
