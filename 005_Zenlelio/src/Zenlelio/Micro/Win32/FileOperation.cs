namespace Zenlelio.Micro.Win32;

/// <summary>
///     Describes the kind of operation being performed on the specified file or files.
/// </summary>
public enum FileOperation
{
    /// <summary>
    ///     Move the files.
    /// </summary>
    Move = 0x0001,

    /// <summary>
    ///     Copy the files.
    /// </summary>
    Copy = 0x0002,

    /// <summary>
    ///     Delete the files.
    /// </summary>
    Delete = 0x0003,

    /// <summary>
    ///     Rename the files.
    /// </summary>
    Rename = 0x0004,

    /// <summary>
    ///     The Win32 names of the same operations (SHFILEOPSTRUCT.wFunc).
    /// </summary>
}
