/*
 * Category strings for overlay shapes, each equal to the name of its own constant. GraphicElement
 * stores the string it is constructed with as both its Category and its initial Name. It looks up
 * its localized label under "GraphicElement_" plus the category, falling back to the raw category,
 * and by default returns the category as its icon name.
 */
namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The category names of the graphic elements (<see cref="GraphicElement.Category"/>): each element
    /// sets its category to the name of its class.
    /// </summary>
    public static class GraphicCategory
    {
        /// <summary>
        /// Each value doubles as a localization key suffix and as an icon name, so changing a value
        /// changes which string and icon a shape gets, not only its label.
        /// </summary>
        public const string ActivePolygonGraphics = "ActivePolygonGraphics";

        public const string ActivePolylineGraphics = "ActivePolylineGraphics";

        public const string AngleGraphics = "AngleGraphics";

        public const string ArrowBezierGraphics = "ArrowBezierGraphics";

        public const string ArrowGraphics = "ArrowGraphics";

        public const string ArrowPolylineGraphics = "ArrowPolylineGraphics";

        public const string BezierGraphics = "BezierGraphics";

        public const string CaliperGraphics = "CaliperGraphics";

        /// <summary>
        /// Circle variants such as InOutCircleGraphics and PointsCircleGraphics are separate
        /// strings, so each has its own localization key and icon name instead of sharing this one.
        /// </summary>
        public const string CircleGraphics = "CircleGraphics";

        public const string ClosedArrowGraphics = "ClosedArrowGraphics";

        public const string ClosedBezierGraphics = "ClosedBezierGraphics";

        public const string ClosedPolylineGraphics = "ClosedPolylineGraphics";

        public const string ConnectedAngleGraphics = "ConnectedAngleGraphics";

        public const string CoordinateSystemGraphics = "CoordinateSystemGraphics";

        public const string CrossHairsGraphics = "CrossHairsGraphics";

        public const string DisconnectedAngleGraphics = "DisconnectedAngleGraphics";

        public const string DistanceGraphics = "DistanceGraphics";

        /// <summary>
        /// With no localized string and DisplayId 0, CreateLocalizedName names an element of this
        /// category "EllipseGraphics 0".
        /// </summary>
        public const string EllipseGraphics = "EllipseGraphics";

        public const string EventsGraphics = "EventsGraphics";

        public const string FixedOrientationLineGraphics = "FixedOrientationLineGraphics";

        public const string FrequentAnnotationsGraphics = "FrequentAnnotationsGraphics";

        public const string HistogramGraphics = "HistogramGraphics";

        public const string ImageGraphics = "ImageGraphics";

        public const string InOutCircleGraphics = "InOutCircleGraphics";

        public const string LengthGraphics = "LengthGraphics";

        public const string LineGraphics = "LineGraphics";

        public const string MarkerGraphics = "MarkerGraphics";

        public const string MultiCalipersGraphics = "MultiCalipersGraphics";

        public const string MultiDistanceGraphics = "MultiDistanceGraphics";

        public const string MultiPolygonGraphics = "MultiPolygonGraphics";

        public const string OpenArrowGraphics = "OpenArrowGraphics";

        public const string OpenBezierGraphics = "OpenBezierGraphics";

        public const string OpenPolylineGraphics = "OpenPolylineGraphics";

        public const string OrthoCutLineGraphics = "OrthoCutLineGraphics";

        public const string OutInCircleGraphics = "OutInCircleGraphics";

        public const string PointsCircleGraphics = "PointsCircleGraphics";

        public const string PointsRelativeGraphics = "PointsRelativeGraphics";

        public const string PolygonGraphics = "PolygonGraphics";

        public const string PolylineGraphics = "PolylineGraphics";

        public const string ProfileGraphics = "ProfileGraphics";

        public const string RectRoiGraphics = "RectRoiGraphics";

        /// <summary>
        /// A shape made with this category looks up "GraphicElement_RectangleGraphics" for its
        /// label and, unless it overrides the icon, uses "RectangleGraphics" as its icon name.
        /// </summary>
        public const string RectangleGraphics = "RectangleGraphics";

        public const string RectangleProfileGraphics = "RectangleProfileGraphics";

        public const string ReferencePointGraphics = "ReferencePointGraphics";

        public const string SFPoiGraphics = "SFPoiGraphics";

        public const string SFRoiGraphics = "SFRoiGraphics";

        public const string ScaleBarGraphics = "ScaleBarGraphics";

        public const string ShapeGraphics = "ShapeGraphics";

        public const string TextBoxGraphics = "TextBoxGraphics";

        public const string TextGraphics = "TextGraphics";

        public const string TiltBoundsGraphics = "TiltBoundsGraphics";

        /// <summary>
        /// SaveToXml writes Name but not the category, so a loaded element keeps the category of
        /// the type it was created as.
        /// </summary>
        public const string TiltRectangleGraphics = "TiltRectangleGraphics";
    }
}
