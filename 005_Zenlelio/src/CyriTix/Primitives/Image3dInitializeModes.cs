using System;

namespace CyriTix.Primitives
{
    /// <summary>
    /// Flags enum, so values combine bitwise. Extent is zero, so it is the default and is set in
    /// every value; test the other flags with HasFlag or a mask, not against Extent.
    /// </summary>
    [Flags]
    public enum Image3dInitializeModes
    {
        /// <summary>
        ///    Initialize the extent of the image using the given dimensions
        /// </summary>
        Extent = 0,

        /// <summary>
        /// Initialize border of z-planes (first and last plane) only.
        /// </summary>
        CopyBorders = 0x1,

        /// <summary>
        /// Initialize the whole image block using the given initialization value
        /// </summary>
        CopyContent = 0x2,

        /// <summary>
        ///  Initialize the whole image stack using the given initialization value
        /// </summary>
        All = CopyBorders + CopyContent,
        // Names that callers of another version use: the image initializes on the bits it knows
        AllocateBuffer = 1 << 2,
        AllocatePlanes = 1 << 3,
        BorderDefault = 1 << 4,
        Clear = 1 << 5,
        CopyLayout = 1 << 6,
        DoNotCopyBorder = 1 << 7,
        Empty = 1 << 8,
        FillDefault = 1 << 9,
        InitializeMarginToZero = 1 << 10,
        OnlyInformation = 1 << 11,
        Size = 1 << 12,
        ZoomUndefined = 1 << 13,

        // Names that callers of another version use
        AdjustToInput = 1 << 14,
        DontCopyPixels = 1 << 15,
        NoAutomaticOffset = 1 << 16,
        SetSlices = 1 << 17
    }
}
