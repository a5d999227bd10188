namespace Zenlelio.Micro;

/// <summary>
/// Kind of memory block supported in implementation.
/// </summary>
public enum MemoryKind
{
    /// <summary>
    /// Use machine dependent memory kind.
    /// </summary>
    Auto,

    /// <summary>
    /// Use native memory mapped file.
    /// </summary>
    Shared,

    /// <summary>
    /// Use managed heap unmanaged memory.
    /// </summary>
    Unmanaged,

    /// <summary>
    /// Use managed heap byte array.
    /// </summary>
    Managed,

    /// <summary>
    /// Use plain disk file access.
    /// </summary>
    FileStream,

    /// <summary>
    /// Use connected service for memory mapping.
    /// </summary>
    MmfService,

    /// <summary>
    /// The names some callers use: File for <see cref="FileStream"/>, Native for <see cref="Unmanaged"/>.
    /// </summary>
}
