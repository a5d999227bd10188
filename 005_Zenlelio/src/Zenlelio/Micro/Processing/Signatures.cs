#region Using Directives

using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

#endregion Using Directives

namespace Zenlelio.Micro.Processing
{
    #region Enumerations

    /// <summary>
    /// Defines parts of an <see cref="IImage"/> object which are affected by an operation.
    /// </summary>
    [Flags]
    public enum AffectedImageParts
    {
        /// <summary>
        /// Unspecified or no information about the affected image part.
        /// </summary>
        Unspecified = 0x00,

        /// <summary>
        /// Pixels affected.
        /// </summary>
        Pixels = 0x01,

        /// <summary>
        /// <see cref="PixelType">Pixel type</see> of an <see cref="IImage"/> changed.
        /// </summary>
        PixelType = 0x02,

        /// <summary>
        /// Image bounds and resolution changed.
        /// </summary>
        ImageBounds = 0x04,

        /// <summary>
        /// <see cref="ImageMetadata"/> associated with an image has been changed.
        /// </summary>
        ImageMetadata = 0x08,

        /// <summary>
        /// The <see cref="ImageMetadata"/> structure has been changed.
        /// </summary>
        ImageStructure = 0x10,

        /// <summary>
        /// <see cref="Attachments"/> associated with an image has been changed.
        /// </summary>
        Attachments = 0x20,

        /// <summary>
        /// Every part of the image.
        /// </summary>
        All = Pixels | PixelType | ImageBounds | ImageMetadata | ImageStructure | Attachments,

        /// <summary>
        /// The names the functions use: Metadata for <see cref="ImageMetadata"/>, Data and PixelData for
        /// <see cref="Pixels"/>, Dimensions for <see cref="ImageBounds"/>.
        /// </summary>
    }

    /// <summary>
    /// An enumeration of the physical image dimension provided by <see cref="ImageDimension"/> for specifying
    /// the processing direction of an used algorithm.
    /// </summary>
    [Flags]
    [LocalizedEnum(GroupKey = "CyriTix.ImageDimension")]
    public enum ProcessingDimensions
    {
        /// <summary>
        /// <see cref="X"/> dimension.
        /// </summary>
        X = 0x01,

        /// <summary>
        /// <see cref="Y"/> dimension.
        /// </summary>
        Y = 0x02,

        /// <summary>
        /// <see cref="CyriTix.ImageDimension.Z"/> dimension. 
        /// </summary>
        Z = 0x04,

        /// <summary>
        /// <see cref="CyriTix.ImageDimension.T"/> dimension.
        /// </summary>
        T = 0x08,

        /// <summary>
        /// <see cref="CyriTix.ImageDimension.C"/> dimension.
        /// </summary>
        C = 0x10,

        /// <summary>
        /// <see cref="CyriTix.ImageDimension.A"/> dimension.
        /// </summary>
        A = 0x20,

        /// <summary>
        /// Represents a <see cref="X"/>, <see cref="Y"/> plane ( 2D ).
        /// </summary>
        XY = X | Y,

        /// <summary>
        /// Represents an <see cref="X"/>, <see cref="Z"/> plane ( 2D ).
        /// </summary>
        XZ = X | Z,

        /// <summary>
        /// Represents an <see cref="Y"/>, <see cref="Z"/> plane ( 2D ).
        /// </summary>
        YZ = Y | Z,

        /// <summary>
        /// Equals a fully qualified image volume (3D).
        /// </summary>
        XYZ = X | Y | Z,
        // Names that callers of another version use: they act as the default
        None = 0,
        All = X|Y|Z|T|C|A,
        Combined = 1 << 6,
        Complex = 1 << 7,
        Cpp = 1 << 8,
        D2D = 1 << 9,
        Dim1 = 1 << 10,
        Dim1D = 1 << 11,
        Dim1_Dim2 = 1 << 12,
        Dim2 = 1 << 13,
        Dim3 = 1 << 14,
        FrameSlice = 1 << 15,
        FrequencyX = 1 << 16,
        FrequencyXY = 1 << 17,
        FrequencyY = 1 << 18,
        MultiDim = 1 << 19,
        Padding = 1 << 20,
        Planar = 1 << 21,
        SecondDimension2 = 1 << 22,
        SpatialZ = 1 << 23,
        Triple = 1 << 24,
        Triple2 = 1 << 25,
        Triple3 = 1 << 26,
        Unknown = 1 << 27,
        outOfFrame = 1 << 28,

        // Names that callers of another version use
        OneDimensional = 1 << 29,
        OneDimensionalInverse = 1 << 30,
        OneDimensionalInverse2d = 1 << 31
    }

    /// <summary>
    /// An enumeration of the third physical image dimension are allowed to process. This enumeration does not include
    /// <see cref="X"/> and <see cref="Y"/>.
    /// </summary>
    [LocalizedEnum(GroupKey = "CyriTix.ImageDimension")]
    [ScriptingAPI]
    public enum ThirdProcessingDimension
    {
        /// <summary>
        /// <see cref="CyriTix.ImageDimension.Z"/> dimension.
        /// </summary>
        Z       = 'Z',

        /// <summary>
        /// <see cref="CyriTix.ImageDimension.T"/> dimension.
        /// </summary>
        T       = 'T',

        /// <summary>
        /// <see cref="CyriTix.ImageDimension.C"/> dimension.
        /// </summary>
        C       = 'C',

        /// <summary>
        /// <see cref="CyriTix.ImageDimension.R"/> dimension.
        /// </summary>
        R       = 'R',

        /// <summary>
        /// <see cref="CyriTix.ImageDimension.V"/> dimension.
        /// </summary>
        V       = 'V',

        /// <summary>
        /// <see cref="CyriTix.ImageDimension.I"/> dimension.
        /// </summary>
        I       = 'I',

        /// <summary>
        /// <see cref="CyriTix.ImageDimension.H"/> dimension.
        /// </summary>
        H       = 'H',

        /// <summary>
        /// Identifies no dimension.
        /// </summary>
        None    = 0,
        // Names that callers of another version use: they act as the default
        All = 256,
        AllZTHS = 257,
        Ignore = 260,
        ImageIndex = 261,
        MDimension = 263,
        NotApplicable = 264,
        Process = 265,
        S = 266,
        Separate = 267,
        Show = 268,
        Single = 269,
        Size = 271,
        Stack = 272,
        TProcessZDim = 273,
        _2D = 274,
        // Names that callers of another version use
        CurrentPage = 275,

        // Names that callers of another version use
        OneByOne = 276,
        SplitByOne = 277,
        Sum = 278
    }

    /// <summary>
    /// Specifies channel processing modes.
    /// </summary>
    [ScriptingAPI]
    [LocalizedEnum]
    public enum ChannelProcessingMode
    {
        /// <summary>
        /// The selected channel is processed.
        /// </summary>
        ProcessChannel,

        /// <summary>
        /// The selected channel is skipped and not processed.
        /// </summary>
        SkipChannel,

        /// <summary>
        /// The selected channel is skipped and not processed, but copied to the output document.
        /// </summary>
        CopyChannel,
        // Names that callers of another version use: they act as the default
        EachChannel,
        Single,
        Normalized,
        Channels,
        UseMetadata,
    }

    /// <summary>
    /// Specifies the <see cref="VariableYExecutor"/> mode to run.
    /// </summary>
    /// <seealso cref="VariableYExecutor"/>
    public enum SplitMode
    {
        /// <summary>
        /// All Y lines build a group.
        /// </summary>
        Group,

        /// <summary>
        /// Every Y line is handle individual.
        /// </summary>
        Single
    }

    /// <summary>
    /// Defines options to handle the regions around an image processing <see cref="Roi"/>.
    /// </summary>
    /// <example>
    /// Let's assume a typical image processing operation, which convolves the input image over a rectangular
    /// image area, and the ROI is even smaller. Then you have to handle the exterior region of the operation.
    /// If you have specified <c>RoiExterior.Mean</c> as exterior behavior, then all pixels which were skipped
    /// by this operation are replaced by the mean value of this image area.
    /// </example>
    public enum RoiExterior
    {
        /// <summary>
        /// The region around a <see cref="Roi"/> will be filled with 0.
        /// </summary>
        Zero,

        /// <summary>
        /// The region around a <see cref="Roi"/> will be filled with the mean value of the rectangular image area.
        /// </summary>
        Mean,

        /// <summary>
        /// The region around a <see cref="Roi"/> will holds the corresponding reference values.
        /// </summary>
        /// <remarks>
        /// If there are insufficient reference values, then an exception will be throw.
        /// </remarks>
        ReferenceValues,

        /// <summary>
        /// No changes will be applied.
        /// </summary>
        /// <remarks>
        /// If no <see cref="Roi"/> is defined many algorithms behave like as they operates on the whole image.
        /// </remarks>
        KeepValues,

        /// <summary>
        /// Makes no sense for many algorithms and will lead to an exception like 'RoiExterior.None' is not supported.
        /// </summary>
        None,
        // Names that callers of another version use: they act as the default
        IsOutside,
        ExteriorLimits,
        Exterior,
        Replace,
        Mask,
        Cut,
        Crop,
        Contrast,
        Clip,
        Clear,
        Clamp,
        Inverse,
    }

    /// <summary>
    /// Defines options to control the data flow structured by <see cref="ImageDimension"/> based on the <see cref="TraversalStrategy"/>.
    /// </summary>
    /// <seealso cref="ImageDimension"/>
    /// <seealso cref="TraversalStrategy"/>
    [LocalizedEnum]
    public enum TraversalStrategy
    {
        /// <summary>
        /// The Y dimension will travel in the outer most loop, Z is the inner dimension.
        /// </summary>
        DepthFirst,

        /// <summary>
        /// The Y dimension will travel in the inner most loop, Z is the outer dimension.
        /// </summary>
        BreadthFirst
    }

    /// <summary>
    /// Defines a bit mask of the supported <see cref="PixelType"/> formats of an <see cref="IImageProcessingFunction"/> object.
    /// </summary>
    /// <seealso cref="PixelType"/>
    /// <seealso cref="IImageProcessingFunction"/>
    [Flags]
    public enum SupportedPixelTypes
    {
        /// <summary>
        /// No information available.
        /// </summary>
        Unspecified = 0x00000000,

        /// <summary>
        /// Support for the <see cref="PixelType.Gray8"/> type.
        /// </summary>
        Gray8 = 0x01,

        /// <summary>
        /// Support for the <see cref="PixelType.Gray16"/> type.
        /// </summary>
        Gray16 = 0x02,

        /// <summary>
        /// Support for the <see cref="PixelType.Gray32Float"/> type.
        /// </summary>
        Gray32Float = 0x04,

        /// <summary>
        /// Support for the <see cref="PixelType.Bgr24"/> type.
        /// </summary>
        Bgr24 = 0x08,

        /// <summary>
        /// Support for the <see cref="PixelType.Bgr48"/> type.
        /// </summary>
        Bgr48 = 0x10,

        /// <summary>
        /// Support for the <see cref="PixelType.Bgr96Float"/> type.
        /// </summary>
        Bgr96Float = 0x20,

        /// <summary>
        /// Support for the <see cref="PixelType.Bgra32"/> type.
        /// </summary>
        Bgra32 = 0x40,

        /// <summary>
        /// Support for the <see cref="PixelType.Gray64ComplexFloat"/> type.
        /// </summary>
        Gray64ComplexFloat = 0x80,

        /// <summary>
        /// Support for the <see cref="PixelType.Bgr192ComplexFloat"/> type.
        /// </summary>
        Bgr192ComplexFloat = 0x100,

        /// <summary>
        /// Support for all available pixel types.
        /// </summary>
        All = 0x1ff
    }

    /// <summary>
    /// Specified supported image types of an <see cref="IImageProcessingFunction"/> object.
    /// </summary>
    /// <seealso cref="IImageProcessingFunction"/>
    [Flags]
    public enum SupportedImageTypes
    {
        /// <summary>
        /// No information available.
        /// </summary>
        Unspecified = 0x00000000,

        /// <summary>
        /// Support for <see cref="ImageDocument"/> based types.
        /// </summary>
        ImageDocument = 0x01,

        /// <summary>
        /// Support for <see cref="ImageAccessor"/> based types.
        /// </summary>
        ImageAccessor = 0x02,

        /// <summary>
        /// Support for <see cref="SubBlock"/> based types.
        /// </summary>
        SubBlock = 0x04,

        /// <summary>
        /// Support for <see cref="SubBlockCollection"/> based types. This is equals to Document level processing.
        /// </summary>
        SubBlockCollection = 0x08,

        /// <summary>
        /// Support for all <see cref="IImage"/> related operations like SubBlockCollection based function.
        /// </summary>
        IImage = 0x1F,

        /// <summary>
        /// Support for plain two-dimensional images (CyriTix.Primitives.Image2d).
        /// </summary>
        Image2d = 0x20,

        /// <summary>
        /// Support for every image type.
        /// </summary>
        All = IImage | Image2d,

        /// <summary>
        /// The name the data checks use for <see cref="Unspecified"/>.
        /// </summary>
    }
    #endregion Enumerations
}
