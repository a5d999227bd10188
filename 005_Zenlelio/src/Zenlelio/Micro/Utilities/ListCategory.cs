using System;

namespace Zenlelio.Micro.Utilities;

/// <summary>
///     Describes different directions of z-stacks.
/// </summary>
[Flags]
public enum ListCategory
{
    /// <summary>
    ///     Z-Stack, where z-positions are increasing.
    /// </summary>
    Ascending = 1 << 0,

    /// <summary>
    ///     Z-Stack, where z-positions are decreasing.
    /// </summary>
    Descending = 1 << 1,

    /// <summary>
    ///     Z-Stack, where z-positions are not changing.
    /// </summary>
    Constant = 1 << 2,

    /// <summary>
    ///     Z-Stack, where z-positions are getting smaller and higher from one z-picture.
    /// </summary>
    Monotonic = 1 << 8,

    /// <summary>
    ///     Z-Stack, where z-position are increasing and decreasing.
    /// </summary>
    Trend = 1 << 9,

    /// <summary>
    ///     Z-Stack, using a linear algorithm (grid algorithm) for z values.
    /// </summary>
    Linear = 1 << 10,
    // Names that callers of another version use: they act as the default
    ReverseC = 1 << 11,
    ReverseE = 1 << 12,
}
