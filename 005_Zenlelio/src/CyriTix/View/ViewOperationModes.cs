using Zenlelio.Micro.Reflection;

namespace CyriTix.View
{
    /// <summary>
    /// This enumerration is used to tell the interaction obejects which mode
    /// they should provide.
    /// </summary>
    public enum ViewOperationModes
    {
        /// <summary>The None mode.</summary>
        None = 0,
        /// <summary>The Select mode.</summary>
        Select = 1,
        /// <summary>The Draw mode.</summary>
        DrawAnnotations = 2,
        /// <summary>The Pan mode.</summary>
        Pan = 3,
        /// <summary>The Resize mode.</summary>
        ResizeAnnotations = 4,
        /// <summary>The Zoom mode.</summary>
        ZoomRectangle = 5,
        /// <summary>The PickPixel mode.</summary>
        PickPixelValues = 6,
        /// <summary>The SplitAnnotations mode.</summary>
        SplitAnnotations = 7,
        /// <summary>The CutAnnotations mode.</summary>
        CutAnnotations = 8,
        /// <summary>The MergeAnnotations mode.</summary>
        MergeAnnotations = 9,
        /// <summary>The Clone mode.</summary>
        Clone = 10,
        /// <summary>The EditPoints mode.</summary>
        EditPoints = 11,
        /// <summary>The MovePoints mode.</summary>
        MovePoints = 12,
        /// <summary>The Fly mode.</summary>
        Fly = 13,
        /// <summary>The Rotate mode.</summary>
        Rotate = 14,
        /// <summary>The Zoom mode.</summary>
        Zoom = 15,
        /// <summary>The Crop mode.</summary>
        Crop = 16,
        /// <summary>The StageMarks mode.</summary>
        StageMarks = 17,
        /// <summary>The Stage mode.</summary>
        Stage = 18,
        // Names that callers of another version use
        Stamp = 19,
        Rotation = 20,
        Rectangle = 21,
        Pipette = 22,
        Text = 23,
        Polyline = 24,
        PixelValue = 25,
        PixelValueInspector = 26,
        SelectElements = 27,
        Idle = 28,
        DrawElement = 29,
        MoveElements = 30,
        ResizeElements = 31,
        RotateElements = 32,
        EditElements = 33,
        CuttingArrow = 34,
        PathOfInterest = 35,
        RegionOfInterest = 36,
        Edit = 37,
        Move = 38,
        DrawRectangle = 39,
        Pixel = 40,
        PixelInfoUnderMouse = 41,
        RectangleZoom = 42,
        GraphicOperation = 43,
        DrawPolyline = 44,
        DrawPolygon = 45,
        DrawBoxAndWhiskers = 46,
        EditPointsMouseDown = 47,
        EyedropperMode = 48,
        GraphicManipulatorMode = 49,
        PointerMode = 50,
        SelectElementMode = 51,
        PanMode = 52,
        PanAndZoomSelectionMode = 53,
        RoiMode = 54,
        PartProgramMode = 55,
        PolylineMode = 56,
        PolygonMode = 57,
        PixelMode = 58,
        ZoomSelection = 59,
        Selecting = 60,
        Drawing = 61,
        DrawingNewShape = 62,
        GraphicEdit = 63,
        Panning = 64,
        GraphicDraw = 65,
        Pasting = 66,
        TraceContour = 67,
        ShapeCutterShape = 68,
        ShapeCutterTraceShape = 69,
        Picking = 70,
        Normal = 71,
        SelectionZoom = 72,
        ReshapePolygon = 73,
        Interactive = 74,
        AnnotationEditing = 75,
        MeasurementDraw = 76,
        ShapeDraw = 77,
        Default = 78,
        Navigate = 79,
        MoveImage = 80,
        OverlaySelect = 81,
        OverlayDraw = 82,
        Rotate3d = 83,
        Measure = 84,
        DragHand = 85,
        ZoomRect = 86,
        OrthoFly = 87,
        PickPixel = 88,
        DefaultView = 89,
        ShiftBackface = 90,
        MouseOperation = 91,
        Hand = 92,
        Draw = 93,
        View = 94,
        GraphicDrawing = 95,
    }
}
