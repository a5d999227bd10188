using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro;

/// <summary>
/// Represents a storage component like a container or an item.
/// </summary>
/// <remarks> Represents the root element of the storage hierarchy. A non existing component denotes the root element.</remarks>
public interface IStorageComponent
{
    /// <summary>
    /// Gets the name of the component.
    /// </summary>
    string Name { [return: NotNull] get; }

    /// <summary>
    /// Gets the absolute unique uri super string.
    /// </summary>
    string UriString { [return: NotNull] get; }

    /// <summary>
    /// Gets the position of the component
    /// </summary>
    string UserFriendlyUriString { [return: NotNull] get; }

    /// <summary>
    /// Returns true if the storage element is read only.
    /// </summary>
    bool IsReadOnly { get; }

    /// <summary>
    /// Gets the storeage container.
    /// </summary>
    IStorageContainer Container { [return: MaybeNull] get; }

    /// <summary>
    /// Returns true if the element exists.
    /// </summary>
    /// <returns> True if the component exists.</returns>
    bool Exists();

    /// <summary>
    /// Deletes the element.
    /// </summary>
    void Delete();
}
