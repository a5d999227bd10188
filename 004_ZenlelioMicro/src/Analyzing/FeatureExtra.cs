/*
 * Provides a cached read-only list of extra measurement features built from two parallel lists of
 * names and unit types. The first read of Features builds the list with GetFeatures, and later
 * reads return the cached instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    /// <summary>
    /// Le informazioni sulle features extra di misura.
    /// </summary>
    public static class FeatureExtra
    {
        /// <summary>
        /// Le informazioni su tutte le features della misurazione.
        /// </summary>
        public static ReadOnlyCollection<AvailableMeasurementFeatureInfo> Features
        {
            get
            {
                if (features == null)
                {
                    features = GetFeatures();
                }

                return features;
            }
        }

        /// <summary>
        /// Creates one feature per index, up to the shorter of the two lists, so an unmatched name
        /// or unit is ignored. With the single pair shown, the result is one ElementID feature with
        /// unit type Count, group None, hierarchy User and an empty string argument.
        /// </summary>
        private static ReadOnlyCollection<AvailableMeasurementFeatureInfo> GetFeatures()
        {
            // L'elenco delle features.
            IList<AvailableMeasurementFeatureInfo> results = new List<AvailableMeasurementFeatureInfo>();

            // Il numero delle features.
            var count = System.Math.Min(names.Count, unitTypes.Count);

            // Inserisce le features nell'elenco.
            for (var i = 0; i < count; i++)
            {
                results.Add(new AvailableMeasurementFeatureInfo(names[i], FeatureGroup.None, FeatureHierarchy.User, unitTypes[i], string.Empty, null));
            }

            // Restituisce l'informazione.
            return new ReadOnlyCollection<AvailableMeasurementFeatureInfo>(results);
        }

        // Le informazioni su tutte le features dell'analisi.
        private static ReadOnlyCollection<AvailableMeasurementFeatureInfo> features;
        // La lista dei nomi di base.
        private static ReadOnlyCollection<string> names = new ReadOnlyCollection<string>(new[] { "ElementID" });
        // La lista dei tipi di unita'.
        private static ReadOnlyCollection<MeasureUnitType> unitTypes = new ReadOnlyCollection<MeasureUnitType>(new[] { MeasureUnitType.Count });
    }
}
