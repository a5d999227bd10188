using System;

namespace Zenlelio.Micro;

/// <summary>
/// Flags describing how a memory unit is created.
/// </summary>
[Flags]
public enum MemoryCreationModes
{
    /// <summary>
    /// No specific behaviour requested.
    /// </summary>
    None = 0,

    /// <summary>
    /// Keep the backing file when the unit is closed.
    /// </summary>
    KeepFileOnClose = 1,

    /// <summary>
    /// Use the system paging file as backing store.
    /// </summary>
    UseSystemPagingFile = 4,

    /// <summary>
    /// Synchronize access across processes.
    /// </summary>
    CrossProcessSynchronized = 16,

    /// <summary>
    /// Allocate the memory immediately.
    /// </summary>
    AllocateImmediately = 128,

    /// <summary>
    /// Initialize the memory with zeros.
    /// </summary>
    ZeroInit = 256,

    /// <summary>
    /// Truncate existing data.
    /// </summary>
    Truncate = 512,

    /// <summary>
    /// Create the unit read only.
    /// </summary>
    ReadOnly = 1024,
}
