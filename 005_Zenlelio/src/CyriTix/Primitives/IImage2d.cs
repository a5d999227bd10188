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
    public enum Image2dInitializeModes : long
    {
        /// <summary>
        /// Extent is zero, so it is only the absence of every other flag.
        /// </summary>
        Extent = 0,
        ExtentWithBorder = 1 << 0,
        CopyContent = 1 << 1,
        All = ExtentWithBorder | CopyContent,

        /// <summary>
        /// DataInit sits at bit 8 apart from the lower bits, so All does not include it.
        /// </summary>
        DataInit = 1 << 8,
        // Names that callers of another version use: the image initializes on the bits it knows
        AllocateBuffer = 1 << 2,
        AllocateMemory = 1 << 3,
        AllocateOrResizeImageData = 1 << 4,
        Border = 1 << 5,
        BorderCopy = 1 << 6,
        BorderDefault = 1 << 7,
        CopyAttachment = 1 << 9,
        CopyAxesInformation = 1 << 10,
        CopyBorders = 1 << 11,
        CreateDataOnly = 1 << 12,
        Dispose = 1 << 13,
        Fast = 1 << 14,
        FillDefault = 1 << 15,
        // Keeps the source's pixels: the adjustment functions ask for them together and map them in place
        KeepImageData = CopyContent,
        NoCopy = 1 << 17,
        OverlapCopy = 1 << 18,
        OverwriteOnlyMetaData = 1 << 19,
        ParentImageBorder = 1 << 20,
        Preserve = 1 << 21,
        PreservePixelsIfPossible = CopyContent,
        PullData = 1 << 23,
        Raw = 1 << 24,
        ReferenceOnly = 1 << 25,
        Replace = 1 << 26,
        Reset = 1 << 27,
        Scale = 1 << 28,
        UseData = 1 << 29,
        Zero = 1 << 30,

        // Names that callers of another version use
        MaxPossibleSize = 1L << 31,
        NoAutomaticOffset = 1L << 32,
        Plane = 1L << 33,
        AvoidUnnecessaryAllocation = 1L << 34,
        SetArbitraryBounds = 1L << 35
    }
}
