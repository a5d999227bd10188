using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Zero means the element belongs to no feature group.
    /// </summary>
    public enum FeatureGroup
    {
        None = 0,
        Region1d,
        Region2d,
        Region3d,
        Line,
        Lines,
        Point,
        Points,
        Angle,
        Image,
        Regions2d,
        Draw
    }

    /// <summary>
    /// Names are looked up as localized strings under "FillStyle". Unlike most of these enums, the
    /// value 0 here is Solid and not None.
    /// </summary>
    [LocalizedEnum(GroupKey = "FillStyle", ResourcesType = typeof(ResourceStrings))]
    public enum FillStyle
    {
        Solid,
        None,
        HorizontalLine,
        VerticalLine,
        DownwardsDiagonal,
        UpwardsDiagonal,
        Cross,
        DiagonalCross
    }

    /// <summary>
    /// Defines the possible edit operation flags.
    /// </summary>
    public enum GraphicEditFlags
    {
        /// <summary>
        /// No specific edit will be made to the graphic.
        /// </summary>
        NoEdit,

        /// <summary>
        /// Only the graphic coordinates are changeable.
        /// </summary>
        ChangeGraphicsOnly,

        /// <summary>
        /// The current graphic can only be moved.
        /// </summary>
        MoveOnly,

        /// <summary>
        /// The current graphic can only be resized.
        /// </summary>
        ResizeOnly,

        /// <summary>
        /// All possible edit operations are allowed (e.g. coordinates, appearance, moving, resizing)
        /// </summary>
        All
    }

    /// <summary>
    /// Values are fixed help context ids numbered 7701 through 7726, so an existing value must not
    /// be renumbered.
    /// </summary>
    public enum GraphicElementsHelpID
    {
        PolygonGraphics = 7701,

        BezierGraphics = 7702,

        ActivePolygonGraphics = 7703,

        MultiPolygonGraphics = 7704,

        RectangleGraphics = 7705,

        TiltRectangleGraphics = 7706,

        CircleGraphics = 7707,

        InOutCircleGraphics = 7708,

        OutInCircleGraphics = 7709,

        PointsCircleGraphics = 7710,

        LengthGraphics = 7711,

        LineGraphics = 7712,

        DistanceGraphics = 7713,

        CaliperGraphics = 7714,

        PolylineGraphics = 7715,

        OpenBezierGraphics = 7716,

        ActivePolylineGraphics = 7717,

        MultiCalipersGraphics = 7718,

        MultiDistanceGraphics = 7719,

        ConnectedAngleGraphics = 7720,

        DisconnectedAngleGraphics = 7721,

        MarkerGraphics = 7722,

        EventsGraphics = 7723,

        PointsRelativeGraphics = 7724,

        WeldingGraphics = 7725,

        MultiInterdistanceGraphics = 7726
    };

    /// <summary>
    /// GraphicLayerFlags used for new customisable GraphicLayers,
    /// </summary>
    [Flags]
    public enum GraphicLayerFlags
    {
        /// <summary>
        /// No flag set.
        /// </summary>
        None = 0,
        /// <summary>
        /// Single flags each use one bit, so they can be combined with bitwise OR.
        /// </summary>
        Visible = 0x0001,
        ElementsNoCreate = 0x0002,
        ElementsNoMove = 0x0004,
        ElementsNoResize = 0x0008,
        ElementsNoRemove = 0x0010,
        ElementsNoSelect = 0x0020,
        ElementsNoAttributeChange = 0x0040,
        ElementsNoRotate = 0x0080,
        /// <summary>
        /// 0xFE is the OR of every ElementsNo flag from 0x02 to 0x80, and it does not include
        /// Visible or NoPersist.
        /// </summary>
        ElementsNoAction = 0x00FE,
        /// <summary>
        /// This bit is independent of the edit restrictions, so a layer can be editable and still
        /// not be saved.
        /// </summary>
        NoPersist = 0x0100,
        InvisibleOnClipboard = 0x0200,
        InvisibleOnImage = 0x0400,
        Protected = 0x0800,
    };

    /// <summary>
    /// Graphic Layers source of GraphicElements
    /// </summary>
    [Flags]
    public enum GraphicLayersSource
    {
        /// <summary>
        /// Graphic Layers from graphics
        /// </summary>
        DocumentLayers = 0x0001,

        /// <summary>
        /// Graphic Layers vector/subsets layer
        /// </summary>
        SubsetLayer = 0x0002,

        /// <summary>
        /// Graphic Layers fixed layer
        /// </summary>
        FixedLayer = 0x0004
    };

    /// <summary>
    /// Defines the operation modes used by <see cref="Zenlelio.Micro.GraphicsManager"/>.
    /// </summary>
    public enum GraphicOperationMode
    {
        /// <summary>
        /// Graphic elements are activated, new graphics elements
        /// can be created.
        /// </summary>
        DrawGraphics,

        /// <summary>
        /// Existing graphics elements can be edited or removed.
        /// </summary>
        EditGraphics
    }

    /// <summary>
    /// The order runs clockwise from NorthWest, with Center placed last.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public enum HandleType
    {
        None,
        NorthWest,
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        Center
    }

    /// <summary>
    /// None is the first member and so has the value 0, which makes it the default.
    /// </summary>
    public enum LineDrawStyle
    {
        None,
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot
    }

    public enum LineEndingsStyle
    {
        Flat,
        Round,
        SmallBar,
        LargeBar,
        OpenArrow,
        ClosedArrow,
        OpenReverseArrow,
        /// <summary>A dot (a small filled circle) at the line end.</summary>
        Dot,
        /// <summary>A plain arrow head (two strokes) at the line end.</summary>
        Arrow
    }

    public enum LineInterpolationStyle
    {
        Line,
        Bezier
    }

    public enum MarkerStyle
    {
        Cross,
        Rect,
        Triangle,
        Circle,
    }

    public enum PictureAlignment
    {
        None,
        Stretch,
        Clip
    }

    /// <summary>
    /// Side flags combine with Center; for example CenterLeft is 0x10 | 0x01, which is 0x11.
    /// </summary>
    [Flags]
    public enum RelativePosition
    {
        /// <summary>
        /// A HasFlag test against None is always true, so None should be checked by comparing
        /// equality with zero.
        /// </summary>
        None = 0x00,
        Left = 0x01,
        Right = 0x02,
        Top = 0x04,
        Bottom = 0x08,
        Center = 0x10,

        TopLeft = Top | Left,
        TopRight = Top | Right,

        BottomLeft = Bottom | Left,
        BottomRight = Bottom | Right,

        CenterLeft = Center | Left,
        CenterRight = Center | Right,

        TopCenter = Top | Center,
        BottomCenter = Bottom | Center,
    }

    public enum TextAlignmentMode
    {
        Inside,
        Outside,
        Custom
    }

    public enum TextRotationBehavior
    {
        ScreenAligned,
        ElementAligned
    }

    /// <summary>
    /// Each returned collection holds the points of one inner region.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public interface IHasInnerRegions
    {
        System.Collections.Generic.IList<ObservablePointCollection> GetInnerRegionsPoints();
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal interface IHasPoints
    {
        System.Windows.Media.PointCollection Points { get; set; }
    }

    public interface IHasRelativePosition
    {
        Point RelativePosition { get; set; }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public interface IHasRoiBounds
    {
        bool UseRoiBounds { get; set; }
    }

    public interface IHasZoomableSize
    {
        bool IsSizeZoomable { get; set; }
    }

    /// <summary>
    /// Returns whether the render viewport was taken for the given owner. ForgetOwnerViewModel
    /// releases the state held for that owner.
    /// </summary>
    public interface IRenderViewportDependent
    {
        bool SetRenderViewport(object ownerViewModel, Rect renderViewport);

        void ForgetOwnerViewModel(object ownerViewModel);
    }
}
