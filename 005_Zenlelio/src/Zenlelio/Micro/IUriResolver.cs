using System.Diagnostics.CodeAnalysis;
using System;

namespace Zenlelio.Micro;

/// <summary>
/// Maps an <see cref="Uri"/> to a <see cref="IStorageItem"/>.
/// </summary>
public interface IUriResolver
{
    /// <summary>
    /// Gets the uri scheme
    /// </summary>
    string? UriScheme { get; }

    /// <summary>
    /// Tries to resolves a Uri to a storage item. 
    /// </summary>
    /// <param name="uri">The Uri to resolve.</param>
    /// <param name="storageItem">The resolved storage item.</param>
    /// <returns>True if successful.</returns>
    /// <remarks> 
    /// Uri missmatch is not handled as error but the result is false and no
    /// storage item will be assigned.
    /// </remarks>
    bool TryResolve([MaybeNull] Uri uri, out IStorageItem storageItem);
}
