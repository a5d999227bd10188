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
        // Names that callers of another version use: fft2d tests for Undefined (a mode left
        // unset), and only the left-out LabelImage2d names the two symmetric ones
        HorizontalSymmetric,
        Undefined,
        VerticalSymmetric,
    }
}
