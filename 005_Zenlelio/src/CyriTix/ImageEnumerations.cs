using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Reflection;

namespace CyriTix
{
    public enum AutoMappingMode
    {
        /// <summary>
        /// BestFit and MinMax name how display mapping is chosen automatically.
        /// </summary>
        BestFit,
        MinMax
    }

    public enum BoundsOrigin
    {
        /// <summary>
        /// Absolute bounds are in image coordinates; Relative bounds are against a reference.
        /// </summary>
        Absolute,
        Relative,
        // Names that callers of another version use: they act as the default
        Document,
        Left,
        Logical,
        Physical,
        TopLeft,
        Zero,
        LowerLeft,
        // Names that callers of another version use
        Global = 9,
        LocalBounds = 10,
        Local = 11,
        Container = 12,

        // Names that callers of another version use
        Bounds,
        Start,
        Region,
        Unspecified
    }

    public enum CachingMode
    {
        /// <summary>
        /// OnDemand is the default value.
        /// </summary>
        OnDemand,
        Never,
        Always
    }

    /// <summary>
    /// Color component of an image.
    /// </summary>
    public enum ImageComponent
    {
        /// <summary>
        /// The order Blue, Green, Red follows the byte order of the Bgr pixel types.
        /// </summary>
        Blue,
        Green,
        Red,
        Gray,

        /// <summary>
        /// All color components together (the color pixel type is kept).
        /// </summary>
        RGB,
        // Names that callers of another version use: they act as the default
        I2,
        BitsPerPixel8,
        SingleUShort,
    }

    /// <summary>
    /// Dimensions of an image; the value is the character of the dimension.
    /// </summary>
    [LocalizedEnum]
    public enum ImageDimension
    {
        /// <summary>
        /// Each value is the character code of the letter, for example X is 88, so it can be turned
        /// straight into a dimension letter.
        /// </summary>
        None = 0,
        X = 'X',
        Y = 'Y',
        Z = 'Z',
        C = 'C',
        T = 'T',
        R = 'R',
        S = 'S',
        I = 'I',
        B = 'B',
        M = 'M',
        H = 'H',
        V = 'V',
        // Names that callers of another version use: no letter of the CZI dimensions
        CartesianXYZ = 256,
        Column = 257,
        D2 = 258,
        Dimension2d = 259,
        Dimension3d = 260,
        IMAGE = 261,
        Image2d = 262,
        IndexA = 263,
        LightChannel = 264,
        MacroImage = 265,
        MacroX = 266,
        MacroY = 267,
        Position = 268,
        Row = 269,
        STAGE_POSITIONS = 270,
        SizeT = 271,
        Stage = 272,
        ThreeD = 273,
        ThreeDimensional = 274,
        Tile = 275,
        TwoDimensional = 276,
        XZ = 277,
        Zeta = 278,
        Zfull = 279,
        // The half pupil index of an acquisition (013 HalfPupilSetup): no letter of the CZI dimensions
        HalfPupil = 280,
        // The focus map of an acquisition (013 FocusMapSetup): no letter of the CZI dimensions
        AutofocusMap = 281,
        // Names that callers of another version use
        U = 282,
        X3d = 283,
        Y3d = 284,
        ZdimT = 285,
        QuadWavelengthChannel = 286,
        RGBIntensity = 287,
        XYScAc = 288,
        XYC = 289,
        YX = 290,
        Focus = 291,
        Plane = 292,
        // Names that callers of another version use
        Unit = 293,
        // The dimension DyadicArithmeticBase names (W): no letter of the CZI dimensions
        W = 294,
        // Names that callers of another version use (014 FusionTransform): no letter of the CZI dimensions
        ProjectionX = 295,
        ProjectionY = 296,
    }

    [Flags]
    public enum ImageInitializeModes
    {
        None = 0,
        Bounds = 1 << 0,
        SubBlocks = 1 << 1,
        Metadata = 1 << 2,
        Pixels = 1 << 3,
        MetadataNodes = 1 << 4,
        Attachments = 1 << 5,
        AllResolutions = 1 << 6,
        /// <summary>
        /// All leaves out Attachments and KeepExistingData.
        /// </summary>
        All = Bounds | SubBlocks | Metadata | Pixels | MetadataNodes | AllResolutions,
        /// <summary>
        /// Same as All except for Pixels.
        /// </summary>
        AllButNoContent = Bounds | SubBlocks | Metadata | MetadataNodes | AllResolutions,
        /// <summary>
        /// KeepExistingData is at bit 8, apart from the content flags.
        /// </summary>
        KeepExistingData = 1 << 8,
        // Names that callers of another version use: they act as the default
        Recipe = 1 << 9,
        Subsets = 1 << 10,
        Texts = 1 << 11,
        Timestamps = 1 << 12,

        // Names that callers of another version use
        AdditionalData = 1 << 13,
        ChannelSettings = 1 << 14,
        CopyBitmaps = 1 << 15,
        Displaysettings = 1 << 16,
        DoNotCopyMetadata = 1 << 17,
        PhysicalPositions = 1 << 18,
        ProcessingChannelMap = 1 << 19,
        InitializeDimensionsAndFormat = 1 << 20,
        CopyAnnotations = 1 << 21,
        DeleteAnnotations = 1 << 22,
        AcquisitionInformation = 1 << 23,
        BoundingInformation = 1 << 24,
        PlaneSize = 1 << 25,
        Planes = 1 << 26,
        CopyMetadataFreezeCycleIndices = 1 << 27,
        SetArbitraryBounds = 1 << 28,
        AvoidUnnecessaryAllocation = 1 << 29,
        ResetIndices = 1 << 30
    }

    internal enum ImageInterpolation
    {
        NearestNeighbour,
        Linear,
        Cubic,
        Sinc,
        CubicSpline,
        BSplineOne,
        BSplineThree,
        None
    }

    [ComVisible(true)]
    [Flags]
    public enum ImageOrientation
    {
        /// <summary>
        /// Flip, Reverse and Rotate combine, so all eight orientations are covered.
        /// </summary>
        Original = 0,
        Flip = 1,
        Reverse = 2,
        FlipReverse = Flip | Reverse,
        Rotate = 4,
        FlipRotate = Flip | Rotate,
        ReverseRotate = Reverse | Rotate,
        FlipReverseRotate = Flip | Reverse | Rotate,

        /// <summary>
        /// No valid orientation: the value read back when a stored orientation cannot be parsed.
        /// </summary>
        Unknown = -1
    }

    [Flags]
    public enum ImageSubBlockInitializeModes
    {
        /// <summary>
        /// All is Bounds | Metadata | Pixels = 7.
        /// </summary>
        None = 0,
        Bounds = 1 << 0,
        Metadata = 1 << 1,
        Pixels = 1 << 2,
        All = Bounds | Metadata | Pixels,
        InitializeMinimum = 1 << 3,
        InitializeMaximum = 1 << 4,
        // Names that callers of another version use: they act as the default
        BinData = 1 << 5,
        CloneDisplaySettings = 1 << 6,
        DataPointingBitmap = 1 << 7,
        DisplaySetting = 1 << 8,
        Layers = 1 << 9,
        Location = 1 << 10,
        PixelType = 1 << 11,
        Size = 1 << 12,
        SkipComponentMetadata = 1 << 13,
        SubImage = 1 << 14,
        Zero = 1 << 15,
        // Everything but the pixel data and its view (013's processing filters): bounds and metadata
        AllExceptDataAndView = Bounds | Metadata,
    }

    public enum ImageSubsetSplitMode
    {
        ByDimensionality,
        BySubBlocks,
        // Names that callers of another version use: they act as the default
        Algorithm,
        All,
        AllPlanes,
        ByCompleteImage,
        ByComponents,
        ByPlane,
        ByPlanes,
        ByTiles,
        Channel,
        Dimension,
        Entire,
        Frame,
        Full,
        FullImages,
        ImageTiles,
        Line,
        MatchingSubset,
        Natural,
        NoSplitImageAccessor,
        NoXYSplit,
        None,
        OnePlaneAtATime,
        PageInBox,
        Plane,
        Plane2d,
        ResolutionValue,
        SelectedSubset,
        Single,
        SingleSites,
        SlicePane,
        Split,
        SplitAtImageDocument,
        SplitOverT,
        SplitToSpacetimes,
        Strips,
        SubsetPerImage,
        SubsetPerImagePart,
        Tile,
        Tiles,
        ZPlanes,
        _2d,

        // Names that callers of another version use
        Adjacent,
        ChannelOnly,
        SubBlock,
        WholeImage
    }

    public enum PyramidType
    {
        None,
        SingleSubblock,
        MultiSubblock,
        // Names that callers of another version use: they act as the default
        MacroPyramid,
        SubSampleZoomLevel,
        Subblock,
        Thumbnail,
        WholeImage,
        // A tile of a pyramid layer above the full resolution, made from several sub-blocks (013's pyramid filter)
    }

    public enum ReferenceDimensionalitySubset
    {
        Current2D,
        AllT,
        AllZ,
        AllTAndZ,
    }

    public enum SaveCompressionMode
    {
        /// <summary>
        /// AsIs keeps the current compression of each block.
        /// </summary>
        Uncompressed,
        AsIs,
        Compressed,
        ForceCompressed,
        // Names that callers of another version use: they act as the default
        LossyCompressed,
        ReusableCompressed,
    }
}
