/*
 * Keeps the shortest feature-name list, six basic measures from Area to Perimeter, wrapped once in
 * a read-only collection. Distance and Number are also in FeatureNamesHidden.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    internal static class FeatureModuleLE
    {
        #region Properties

        public static ReadOnlyCollection<string> Names
        {
            get { return names; }
        }

        private static ReadOnlyCollection<string> names = new ReadOnlyCollection<string>(new string[]
        {
            "Area",
            "Diameter",
            "Distance",
            "IntensityMean",
            "Number",
            "Perimeter",
        });

        #endregion

    }
}
