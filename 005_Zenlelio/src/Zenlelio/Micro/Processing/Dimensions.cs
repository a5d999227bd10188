using System;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Defines a bit mask of image dimensions.
    /// </summary>
    [Flags]
    public enum Dimensions
    {
        /// <summary>
        /// No dimension.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// X dimension.
        /// </summary>
        X = 0x0001,

        /// <summary>
        /// Y dimension.
        /// </summary>
        Y = 0x0002,

        /// <summary>
        /// Z dimension.
        /// </summary>
        Z = 0x0004,

        /// <summary>
        /// C dimension.
        /// </summary>
        C = 0x0008,

        /// <summary>
        /// T dimension.
        /// </summary>
        T = 0x0010,

        /// <summary>
        /// R dimension.
        /// </summary>
        R = 0x0020,

        /// <summary>
        /// S dimension.
        /// </summary>
        S = 0x0040,

        /// <summary>
        /// I dimension.
        /// </summary>
        I = 0x0080,

        /// <summary>
        /// B dimension.
        /// </summary>
        B = 0x0100,

        /// <summary>
        /// M dimension.
        /// </summary>
        M = 0x0200,

        /// <summary>
        /// H dimension.
        /// </summary>
        H = 0x0400,

        /// <summary>
        /// V dimension.
        /// </summary>
        V = 0x0800,
        // Names that callers of another version use: they act as the default
        D2d = 1 << 12,
    }
}
