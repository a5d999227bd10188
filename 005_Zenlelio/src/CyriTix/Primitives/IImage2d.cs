using System;
using Zenlelio.Micro.Diagnostics;

namespace CyriTix.Primitives
{
    public interface IImage2d
    {
        /// <summary>
        /// Stride is the length of one row in memory and may be longer than Width times the pixel
        /// size.
        /// </summary>
        int Stride { get; }
        
        int Width { get; }
        int Height { get; }
        
        /// <summary>
        /// The total sizes include the border, and Width and Height do not.
        /// </summary>
        int TotalWidth { get; }
        int TotalHeight { get; }

        Image2dBorder Border { get; }

        PixelType PixelType { get; }
    }

    [Flags]
    public enum Image2dInitializeModes
    {
        /// <summary>
        /// Extent is zero, so it is only the absence of every other flag.
        /// </summary>
        Extent = 0,
        None = Extent,
        ExtentWithBorder = 1 << 0,
        CopyContent = 1 << 1,
        All = ExtentWithBorder | CopyContent,

        /// <summary>
        /// DataInit sits at bit 8 apart from the lower bits, so All does not include it.
        /// </summary>
        DataInit = 1 << 8,

    }
}
