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
        DiagonalCross,
    }

    /// <summary>
    /// Defines the possible edit operation flags.
    /// </summary>
    public enum GraphicEditFlags : long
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
        All,
        // Names that callers of another version use
        ProhibitMove = 1 << 3,
        ProhibitSize = 1 << 4,
        Position = 1 << 5,
        PropertyUpdated = 1 << 6,
        Start = 1 << 7,
        StartEnd = 1 << 8,
        Translated = 1 << 9,
        Geometry = 1 << 10,
        Resource = 1 << 11,
        TransformScale = 1 << 12,
        Transform = 1 << 13,
        GEOMETRY = 1 << 14,
        BOUNDING_BOX = 1 << 15,
        MovingHandle = 1 << 16,
        Moving = 1 << 17,
        AnywherePosition = 1 << 18,
        AnywhereSize = 1 << 19,
        Undo = 1 << 20,
        Resize = 1 << 21,
        MoveXY = 1 << 22,
        HandlePosition = 1 << 23,
        Layout = 1 << 24,
        LimitMovementToContainerBounds = 1 << 25,
        Line = 1 << 26,
        GeometryChanged = 1 << 27,
        TextChanged = 1 << 28,
        Translation = 1 << 29,
        ElementRelocated = 1 << 30,
        ElementTransformed = 1L << 31,
        Drawing = 1L << 32,
        DrawingFinished = 1L << 33,
        Points = 1L << 34,
        ImageView = 1L << 35,
        Size = 1L << 36,
        Bounds = 1L << 37,
        Handles = 1L << 38,
        Text = 1L << 39,
        New = 1L << 40,
        // Names that callers of another version use
        AllGraphicPositionMask = 1L << 41,
        HorizontalPositionMask = 1L << 42,
        LinearPositionMask = 1L << 43,
        VerticalPositionMask = 1L << 44,
        // Names that callers of another version use
        NoQuickList = 1L << 45,
        NoBoundingRectsDisplay = 1L << 46,
        UpdateMeasurement = 1L << 47,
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
    public enum GraphicLayerFlags : long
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
        // Names that callers of another version use
        ExcludeFromSpecialArrangements = 1 << 12,
        System = 1 << 13,
        Annotation = 1 << 14,
        Duplicate = 1 << 15,
        Resizable = 1 << 16,
        Locked = 1 << 17,
        NoRasterize = 1 << 18,
        NonResolvable = 1 << 19,
        FrontView = 1 << 20,
        CanCopy = 1 << 21,
        ReadOnly = 1 << 22,
        CanDelete = 1 << 23,
        Cache = 1 << 24,
        GenerateImage = 1 << 25,
        CreationMask = 1 << 26,
        Volatile = 1 << 27,
        ColorUndefined = 1 << 28,
        Transparent = 1 << 29,
        // Names that callers of another version use (long, above the 32 bits that GraphicLayer stores)
        Printing = 1L << 32,
        AlwaysInverse = 1L << 33,
        Editable = 1L << 34,
        Clippable = 1L << 35,
        Displayable = 1L << 36,
        Zoomable = 1L << 37,
        Snappable = 1L << 38,
        FillStrokeZoomWithImage = 1L << 39,
        EditEntireObject = 1L << 40,
        Select = 1L << 41,
        Move = 1L << 42,
        Rotate = 1L << 43,
        Measure = 1L << 44,
        AutomaticAddMeasurements = 1L << 45,
        AutomaticDeleteMeasurements = 1L << 46,
        NoMeasurementShowRegions = 1L << 47,
        // Names that callers of another version use: what a layer allows (AllFunctionalities is all of them)
        SupportsUserShapeDrawing = 1L << 48,
        SupportsInsertions = 1L << 49,
        SupportsUndoRedo = 1L << 50,
        AllFunctionalities = SupportsUserShapeDrawing | SupportsInsertions | SupportsUndoRedo,
        ListEditable = 1L << 51,
        ForbidSelectPixelContent = 1L << 52,
        ForbidAccessInPropertyView = 1L << 53,
        // Names that the slide scanner's scan-profile wizards (017, another version) use
        Hidden = 1L << 54,
        Synchronized = 1L << 55,
        IsDetached = 1L << 56,
        KeepAtTop = 1L << 57,
        IsExported = 1L << 58,
        HideShapesWithSelectionRectangle = 1L << 59,
        IsDefaultScalingLayer = 1L << 60,
        IsVisibleAtInspectImageControllerThumbnail = 1L << 61,
        SupportsSubsetBounds = 1L << 62,
        NoAutoAlpha = 1L << 63,
        // Names that the ApoTome wizard (017, another version) uses: its alignment layer shows its elements' texts; its
        // custom layer is bound to the investigation (the last two free bits)
        IsTextVisible = 1L << 30,
        InvestigationBound = 1L << 31,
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
        FixedLayer = 0x0004,
        // Names that callers of another version use
        ImageSubsetMetadata = 1 << 3,
        DocumentMetadata = 1 << 4,
        ImageMetadata = 1 << 5,
        Current = 1 << 6,
        All = 1 << 7,
        Overlay = 1 << 8,
        GraphicsImages = 1 << 9,
        Timelapse = 1 << 10,
        // Name that the ApoTome wizard (017, another version) uses: the layers being edited; consumers act through their defaults
        InEditing = 1 << 11,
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
        EditGraphics,
        // Names that callers of another version use
        Normal = 2,
        Transform = 3,
        Touch = 4,
        Done = 5,
        Created = 6,
        Modified = 7,
        Drawing = 8,
        Editing = 9,
        Modifying = 10,
        Idle = 11,
        Moving = 12,
        DrawElement = 13,
        EditElement = 14,
        Create = 15,
        Edition = 16,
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
        DashDotDot,
        // Names that callers of another version use
        Dotted = 6,
        Simple = 7,
        // Names that callers of another version use
        Common = 8,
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
        Arrow,
        // Names that callers of another version use
        TriangleArrowhead = 9,
        Arrow2Open = 10,
        Arrow2Closed = 11,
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
        Clip,
        // Names that callers of another version use
        Fit = 3,
        Centered = 4,
        UpperLeft = 5,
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
