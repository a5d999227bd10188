/*
 * Lists the eight drawing feature names as one read-only collection shared by all callers. Every
 * entry also appears in FeatureNamesHidden, so FeatureNamesGenerator.Append skips all of them.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    internal static class FeatureModuleDraw
    {
        #region Properties

        public static ReadOnlyCollection<string> Names
        {
            get { return names; }
        }

        private static ReadOnlyCollection<string> names = new ReadOnlyCollection<string>(new string[]
        {
            "DrawBoundingRectangle",
            "DrawCenter",
            "DrawDiameter",
            "DrawFeretMax",
            "DrawFeretMin",
            "DrawOctangle",
            "DrawOrientedRectangle",
            "DrawOuterBoundingPolygon",        
        });


        #endregion

    }
}
