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
    }
}
