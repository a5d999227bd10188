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
        Annotations = Annotation,
    }

    /// <summary>
    /// Specifies how a graphic element is highlighted.
    /// </summary>
    public enum HiLiteMode
    {
        BoundingBox
    }
}
