/*
 * Supplies the default feature names, and whether each is shown, for a drawing element identified
 * by its type name. Eight static lists of name and flag pairs hold the defaults. Three identical
 * switches map each element name to one of these lists, so adding an element type means adding its
 * case to all three. The public methods flatten the chosen list into separate collections of names
 * and of flags, where index i of one matches index i of the other.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    internal static class ElementDefaultFeatures
    {
        /// <summary>
        /// Returns a new collection of names, or null when elementName matches no case. For
        /// example, CircleGraphics selects GroupFeature3 and yields Area, IntensityMean and
        /// Diameter. GetNames(GroupFeatureN) binds to the private IEnumerable overload because its
        /// argument is not a string.
        /// </summary>
        public static Collection<string> GetNames(string elementName)
        {
            // Valutazione del nome dell'elemento.
            switch (elementName)
            {
                // Element names are matched exactly and case-sensitively, so a type name with
                // different casing falls through and returns null.
                case "PolygonGraphics":
                case "BezierGraphics":
                case "ActivePolygonGraphics":
                case "RectangleGraphics":
                case "TiltRectangleGraphics":
                case "SFRoiGraphics":
                    return GetNames(GroupFeature1);

                case "MultiPolygonGraphics":
                    return GetNames(GroupFeature2);

                case "CircleGraphics":
                case "InOutCircleGraphics":
                case "OutInCircleGraphics":
                case "PointsCircleGraphics":
                    return GetNames(GroupFeature3);

                case "LengthGraphics":
                case "LineGraphics":
                case "DistanceGraphics":
                case "CaliperGraphics":
                case "PolylineGraphics":
                case "OpenBezierGraphics":
                case "ActivePolylineGraphics":
                    return GetNames(GroupFeature4);

                case "MultiCalipersGraphics":
                case "MultiDistanceGraphics":
                    return GetNames(GroupFeature5);

                case "ConnectedAngleGraphics":
                case "DisconnectedAngleGraphics":
                    return GetNames(GroupFeature6);

                case "MarkerGraphics":
                case "SFPoiGraphics":
                    return GetNames(GroupFeature7);

                case "EventsGraphics":
                case "PointsRelativeGraphics":
                    return GetNames(GroupFeature8);
            }

            // A null elementName also lands here, since a string switch matches no case for null,
            // so callers must handle null rather than an empty list.
            return null;
        }

        /// <summary>
        /// Mirrors GetNames with the visibility flags of the same list, so the two results line up
        /// by index. For MultiPolygonGraphics, the names Area, IntensityMean and HoleCount pair
        /// with true, true and false.
        /// </summary>
        public static Collection<bool> GetVisibility(string elementName)
        {
            // Valutazione del nome dell'elemento.
            switch (elementName)
            {
                case "PolygonGraphics":
                case "BezierGraphics":
                case "ActivePolygonGraphics":
                case "RectangleGraphics":
                case "TiltRectangleGraphics":
                case "SFRoiGraphics":
                    return GetVisibility(GroupFeature1);

                case "MultiPolygonGraphics":
                    return GetVisibility(GroupFeature2);

                case "CircleGraphics":
                case "InOutCircleGraphics":
                case "OutInCircleGraphics":
                case "PointsCircleGraphics":
                    return GetVisibility(GroupFeature3);

                case "LengthGraphics":
                case "LineGraphics":
                case "DistanceGraphics":
                case "CaliperGraphics":
                case "PolylineGraphics":
                case "OpenBezierGraphics":
                case "ActivePolylineGraphics":
                    return GetVisibility(GroupFeature4);

                case "MultiCalipersGraphics":
                case "MultiDistanceGraphics":
                    return GetVisibility(GroupFeature5);

                case "ConnectedAngleGraphics":
                case "DisconnectedAngleGraphics":
                    return GetVisibility(GroupFeature6);

                case "MarkerGraphics":
                case "SFPoiGraphics":
                    return GetVisibility(GroupFeature7);
                    
                case "EventsGraphics":
                case "PointsRelativeGraphics":
                    return GetVisibility(GroupFeature8);
            }

            return null;
        }

        /// <summary>
        /// Returns the shared static list itself rather than a copy, so anything added or removed
        /// through the result changes the defaults that GetNames and GetVisibility hand out.
        /// </summary>
        private static Collection<Pair<string, bool>> Get(string elementName)
        {
            // Valutazione del nome dell'elemento.
            switch (elementName)
            {
                case "PolygonGraphics":
                case "BezierGraphics":
                case "ActivePolygonGraphics":
                case "RectangleGraphics":
                case "TiltRectangleGraphics":
                case "SFRoiGraphics":
                    return GroupFeature1;

                case "MultiPolygonGraphics":
                    return GroupFeature2;

                case "CircleGraphics":
                case "InOutCircleGraphics":
                case "OutInCircleGraphics":
                case "PointsCircleGraphics":
                    return GroupFeature3;

                case "LengthGraphics":
                case "LineGraphics":
                case "DistanceGraphics":
                case "CaliperGraphics":
                case "PolylineGraphics":
                case "OpenBezierGraphics":
                case "ActivePolylineGraphics":
                    return GroupFeature4;

                case "MultiCalipersGraphics":
                case "MultiDistanceGraphics":
                    return GroupFeature5;

                case "ConnectedAngleGraphics":
                case "DisconnectedAngleGraphics":
                    return GroupFeature6;

                case "MarkerGraphics":
                case "SFPoiGraphics":
                    return GroupFeature7;

                case "EventsGraphics":
                case "PointsRelativeGraphics":
                    return GroupFeature8;
            }

            return null;
        }

        /// <summary>
        /// Copies each pair's First, the feature name, into a fresh collection in list order, so
        /// callers may change the result without touching the static defaults. A null argument
        /// gives an empty collection.
        /// </summary>
        private static Collection<string> GetNames(IEnumerable<Pair<string, bool>> groupFeature)
        {
            var results = new Collection<string>();

            if (groupFeature != null)
            {
                foreach (var pair in groupFeature)
                {
                    results.Add(pair.First);
                }
            }

            return results;
        }

        /// <summary>
        /// Same walk as the names overload, but it copies Second, the visibility flag, keeping the
        /// order that lets both results be read side by side.
        /// </summary>
        private static Collection<bool> GetVisibility(IEnumerable<Pair<string, bool>> groupFeature)
        {
            var results = new Collection<bool>();

            if (groupFeature != null)
            {
                foreach (var pair in groupFeature)
                {
                    results.Add(pair.Second);
                }
            }

            return results;
        }

        /// <summary>
        /// Used by the six element names in the first case group; the pair order here is the order
        /// in which names and flags are returned.
        /// </summary>
        private static readonly Collection<Pair<string, bool>> GroupFeature1 = new Collection<Pair<string, bool>>
                                                                {
                                                                    new Pair<string, bool>("Area", true),
                                                                    new Pair<string, bool>("IntensityMean", true),
                                                                };

        /// <summary>
        /// Like GroupFeature1 plus HoleCount, which is listed but hidden by default.
        /// </summary>
        private static readonly Collection<Pair<string, bool>> GroupFeature2 = new Collection<Pair<string, bool>>
                                                                {
                                                                    new Pair<string, bool>("Area", true),
                                                                    new Pair<string, bool>("IntensityMean", true),
                                                                    new Pair<string, bool>("HoleCount", false),
                                                                };

        /// <summary>
        /// Like GroupFeature1 plus Diameter, all shown; used by the four circle element names.
        /// </summary>
        private static readonly Collection<Pair<string, bool>> GroupFeature3 = new Collection<Pair<string, bool>>
                                                                {
                                                                    new Pair<string, bool>("Area", true),
                                                                    new Pair<string, bool>("IntensityMean", true),
                                                                    new Pair<string, bool>("Diameter", true),
                                                                };

        /// <summary>
        /// This list and the two single-entry lists after it serve the line-type, multi-distance
        /// and angle element names respectively, each with one shown feature.
        /// </summary>
        private static readonly Collection<Pair<string, bool>> GroupFeature4 = new Collection<Pair<string, bool>>
                                                                {
                                                                    new Pair<string, bool>("Distance", true),
                                                                };

        private static readonly Collection<Pair<string, bool>> GroupFeature5 = new Collection<Pair<string, bool>>
                                                                {
                                                                    new Pair<string, bool>("Distances", true),
                                                                };

        private static readonly Collection<Pair<string, bool>> GroupFeature6 = new Collection<Pair<string, bool>>
                                                                {
                                                                    new Pair<string, bool>("Angle", true),
                                                                };

        /// <summary>
        /// Marker and SFPoi elements default to the X and Y coordinates plus PixelValue, all shown.
        /// </summary>
        private static readonly Collection<Pair<string, bool>> GroupFeature7 = new Collection<Pair<string, bool>>
                                                                {
                                                                    new Pair<string, bool>("CoordinateX", true),
                                                                    new Pair<string, bool>("CoordinateY", true),
                                                                    new Pair<string, bool>("PixelValue", true),
                                                                };

        /// <summary>
        /// Number is shown, while the two coordinate lists are listed but hidden by default.
        /// </summary>
        private static readonly Collection<Pair<string, bool>> GroupFeature8 = new Collection<Pair<string, bool>>
                                                                {
                                                                    new Pair<string, bool>("Number", true),
                                                                    new Pair<string, bool>("CoordinatesX", false),
                                                                    new Pair<string, bool>("CoordinatesY", false),
                                                                };
    }
}
