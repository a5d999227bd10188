using System.IO;
using Zenlelio.Micro.Storage;

namespace Zenlelio.Micro;

/// <summary>
/// Represents an item suitable to be stored within a storage container.
/// </summary>
public interface IStorageItem : IStorageComponent
{
    /// <summary>
    /// Gets the file or item extension without the preceding point.
    /// </summary>
    string? Extension { get; }

    /// <summary>
    /// Gets the length of the item.
    /// </summary>
    long Length { get; }

    /// <summary>
    /// Opens the specific stream for reading or writing
    /// </summary>
    /// <param name="mode">Specifies weather the purpose is streaming for reading or writing.</param>
    Stream OpenStream(StreamOpenMode mode);
}
