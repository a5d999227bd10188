namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Specifies the purpose of a graphic layer.
    /// </summary>
    public enum GraphicLayerUsage
    {
        /// <summary>
        /// Values are implicit, so inserting a member in the middle shifts every later value and
        /// breaks any stored integers.
        /// </summary>
        AutoFocus,
        Acquisition,
        AcquisitionHistory,
        Selection,
        Annotation,
        AutoMeasure,
        Preview,
        Group,
        DynamicRois,
        Linescan,
        TopoProfile,
        TopoIsoline,
        BleachRois,
        MeanOfRois,
        BackgroundRois,
        Temp,
        Crop,
        StageMarks,
        Positions,
        Stage,
        PhysiologyROI,
        InBackground,
        GraphicsWindows,
        Default,
        Live,
        // Names that callers of another version use: they act as the default
        Background,
        Extension,
        ImageMasking,
        Measure,
        Misc,
        ROI,
        RegionsOfInterest,
        UserGraphic,
        // Names that callers of another version use
        Analysis = 33,
        Controller = 34,
        Manipulation = 35,
        Presentation = 36,
        Defined = 37,
        Grid = 38,
        ScreenRoi = 39,
        DefaultDrawingLayer = 40,
        RectRoi = 41,
        Graphics = 42,
        FieldOfScan = 43,
        DataGrid = 44,
        CustomValue = 45,
        Measurement = 46,
        FrontView = 47,
        TestTile = 48,
        Bleach = 49,
        SubsetOverlay = 50,
        CenterLinePeriod = 51,
        CenterLineCorrection = 52,
        InfoHigh = 53,
        GeometrySketch = 54,
        // Names that callers of another version use
        Sample = 55,
        HiddenROI = 56,
        DetectionOfRegions = 57,
        Interaction = 58,
        MarkedPixel = 59,
        ROIOfInterestLayer = 60,
        // Missing in this version (the slide scanner calibration wizard's measurement frame); consumers act through their default branches
        OnceScale = 61,
        // The slide scanner's tissue contours
        Segmentation = 62,
        // The ApoTome wizard's custom layer (its focus ROI); consumers act through their default branches
        Custom = 63,
        // The VivaTome calibration wizard's raster layer (hidden, drawn over the others); consumers act through their default branches
        User3 = 64,
    }

    /// <summary>
    /// Specifies how a graphic element is highlighted.
    /// </summary>
    public enum HiLiteMode
    {
        BoundingBox,
        Default
    }
}
