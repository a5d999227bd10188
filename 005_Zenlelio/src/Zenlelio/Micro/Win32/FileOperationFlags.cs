using System;

namespace Zenlelio.Micro.Win32;

/// <summary>
///     Extended flags for the native file operation method.
///     <remarks>
///         For extended documentation on this flags, please refer to CSource/Win32/shellapi.h of this repository.
///     </remarks>
/// </summary>
[Flags]
public enum FileOperationFlags
{
    /// <summary>Do not confirm when simultaneous copy of multiple files to one destination file.</summary>
    MultipleDestinationFiles = 0x0001,

    /// <summary>Causes the Copy/Move save as dialog box to prompt the user before overwriting a file.</summary>
    ConfirmMouse = 0x0002,

    /// <summary>Do not display a progress dialog box.</summary>
    Silent = 0x0004,

    /// <summary>Give the file a new name if a file with the target name already exists.</summary>
    RenameOnCollision = 0x0008,

    /// <summary>Do not ask the user to confirm selection.</summary>
    NoConfirmation = 0x0010,

    /// <summary>
    ///     The lpszProgressTitle member is the actual title to display in the title bar of the progress dialog box. Only
    ///     useful if FOF_SILENT also specified.
    /// </summary>
    WantMappingHandle = 0x0020,

    /// <summary>Use Recycle Bin.</summary>
    AllowUndo = 0x0040,

    /// <summary>Only operate on files (not on directories).</summary>
    FilesOnly = 0x0080,

    /// <summary>Only display a progress dialog box and not displaying file names.</summary>
    SimpleProgress = 0x0100,

    /// <summary>Do not ask whether to create a directory if it is needed.</summary>
    NoConfirmMakingDirectory = 0x0200,

    /// <summary>Does not display a dialog box if an error occurs.</summary>
    NoErrorUI = 0x0400,

    /// <summary>Do not copy file security attributes.</summary>
    NoCopySecurityattributes = 0x0800,

    /// <summary>Only operate in the specified folder and do not operate on any of its subfolders.</summary>
    NoRecursion = 0x1000,

    /// <summary>Assume that SHFileOperation was called to operate on a file and not to operate on a folder.</summary>
    NoConnectedElements = 0x2000,

    /// <summary>
    ///     Display a warning if user gonna to delete the file to recycle bin or other locations. Extra flag for
    ///     SHFileOperation.
    /// </summary>
    WantNukeWarning = 0x4000,

    /// <summary>
    ///     Do not follow a reparse point. Extra flag for SHFileOperation.
    ///     To delete directories using the target path, call by using pFrom.
    /// </summary>
    NoRecurseReparse = 0x8000,

    /// <summary>Do not ask whether to confirm folder or file replacement. NT-only flag!</summary>
    NoUi = NoConfirmation | Silent | NoConfirmMakingDirectory | NoErrorUI, // Don't display any UI at all
}
