using System;

namespace Zenlelio.Micro;

/// <summary>
/// Flags describing the access to a memory unit.
/// </summary>
[Flags]
public enum MemoryAccessFlags
{
    /// <summary>
    /// No access requested.
    /// </summary>
    None = 0,

    /// <summary>
    /// Read access.
    /// </summary>
    Read = 1,

    /// <summary>
    /// Write access.
    /// </summary>
    Write = 2,

    /// <summary>
    /// Flush the buffer after writing.
    /// </summary>
    FlushBufferAfterWrite = 4,
}
