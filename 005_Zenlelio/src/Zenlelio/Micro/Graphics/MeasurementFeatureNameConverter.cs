using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Maps the name of a measurement feature stored by an earlier version to its current name,
    /// before the name is looked up in the feature catalogue. A name that was not renamed is
    /// returned as it is.
    /// </summary>
    public static class MeasurementFeatureNameConverter
    {
        /// <summary>
        /// The renamed features: earlier name, current name (ordinal, ignoring case).
        /// </summary>
        private static readonly Dictionary<string, string> Renamed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the current name of the feature of the given (possibly earlier) name.
        /// </summary>
        public static string ChangeName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            string current;
            return Renamed.TryGetValue(name.Trim(), out current) ? current : name;
        }
    }
}
