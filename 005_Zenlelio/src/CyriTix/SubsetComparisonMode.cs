using System;
using System.Diagnostics.CodeAnalysis;

namespace CyriTix
{
    /// <summary>
    /// Tells how to compare subsets.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags")]
    [Flags]
    public enum SubsetComparisonMode
    {
        /// <summary>
        /// Compares C,T,Z,R,S,H dimensions.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Ignore M-index (block index).
        /// </summary>
        IgnoreM = 1,

        /// <summary>
        /// Ignore dimensions which are invalid either by the
        /// actual selector or by the referenced dimensions.
        /// 
        /// Note: Be cautios when using this mode, since it avoid
        /// comparing dimensions the user may want to see.
        /// That means potentially wrong images by mistake.
        /// </summary>
        ExcludeInvalidDimensions = 2,
        // Names that callers of another version use: they act as the default
        Size = 1 << 2,
        Start = 1 << 3,
        // Names that callers of another version use
        FirstCoversSecond = 1 << 4,

        // Names that callers of another version use
        IgnoreBounds = 1 << 5,
        OutBoundsEquals = 1 << 6,
        UseDimensionsAvailableInBoth = 1 << 7,
        DimensionType = 1 << 8,
        MatchPlanesOnly = 1 << 9
    }
}
