using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Specifies how result values are normalized into the range of the output pixel type.
    /// </summary>
    [ScriptingAPI]
    [LocalizedEnum(GroupKey = "Normalization")]
    public enum NormalizeMode
    {
        /// <summary>
        /// Values outside the range are clipped.
        /// </summary>
        Clip = 0,

        /// <summary>
        /// Values are scaled automatically.
        /// </summary>
        Auto = 1,

        /// <summary>
        /// Values outside the range wrap around.
        /// </summary>
        Wrap = 2,

        /// <summary>
        /// Values are shifted and then clipped.
        /// </summary>
        ShiftClip = 3,

        /// <summary>
        /// The absolute value is taken.
        /// </summary>
        Absolute = 4,
        // Names that callers of another version use. A consumer with a default branch (FilterBase2d,
        // Filter3dLine, Image2dDataPixels: clip) or its own comparison reads them; DyadicArithmetic2d.Norm
        // handles ToBitDepth, KeepBitDepth and Divide of these names and writes no pixel for the rest.
        // Negative values (cast, e.g. (NormalizeMode)(-1)) are the scaling modes of a second pass.
        ClipToType,
        Divide,
        Dynamically,
        Inten,
        KeepBitDepth,
        LinearScaling,
        Manual,
        MinMax,
        NoAuto,
        NoNormalization,
        None,
        Relative,
        Sum,
        ToBitDepth,
        UseValueRange,
        Windowing,
        WithClipping,

        // Names that callers of another version use
        Image,
        Normalized,
        UseRobustAccumulation
    }
}
