using System;

namespace Zenlelio.Micro;

/// <summary>
/// Defines modes to use when searching for files with regular expressions.
/// </summary>
[Flags]
public enum FindFileModes
{
    /// <summary>
    /// No specific behaviour requested.
    /// </summary>
    None = 0,

    /// <summary>
    /// Find the first matching file only and stop.
    /// </summary>
    FirstMatch = 1,

    /// <summary>
    /// Recursively searches in sub-folders.
    /// </summary>
    Recursive = 2,
    // Names that callers of another version use
    TopDirectoryOnly = 1 << 2,
    NoTemplateFiles = 1 << 3,
    SortByFileNameAscending = 1 << 4,
    ForceRefresh = 1 << 5,
    FilterInternal = 1 << 6,
    EmptyInfo = 1 << 7,
    InSystemFolders = 1 << 8,
    // Names that callers of another version use
    AllFileSystems = 1 << 9,
    DesignTime = 1 << 10,
}
