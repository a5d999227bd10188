using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;

namespace CyriTix.Primitives
{
    /// <summary>
    /// Ways to fill pixels that lie outside the image when an operation reads past its edge.
    /// </summary>
    public enum BorderMode
    {
        None,
        Reflect,
            Repeat,
        Continue,
        ValidData,
        Periodic,
        GrayMean,
        Zero,
        GrayMax,
        CosineZero,
        CosineMean,
        // Names that callers of another version use: they act as the default
        Bound,
        Constant,
        ConstantFill,
        Copy,
        Default,
        DuplicateAxisDependent,
        Extend,
        HorizontalSymmetric,
        Ignore,
        ImageBorder,
        MirrorLower,
        MirrorUpper,
        TopBottomLeftRight,
        Undefined,
        UpperEqualLower,
        Value,
        ValueMirror,
        VerticalSymmetric,
        Reflect101,
        ImageSize,
        Padding,
    }
}
