using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using System.Collections.Generic;

namespace Zenlelio.Micro;

/// <summary>
/// Represents a container suitable to store storage components.
/// </summary>
public interface IStorageContainer : IStorageComponent
{
    /// <summary>
    /// Gets the container subcontainers.
    /// </summary>
    [return: NotNull]
    IEnumerable<IStorageContainer> GetContainers();

    /// <summary>
    /// Gets the items that are stored within the container.
    /// </summary>
    [return: NotNull]
    IEnumerable<IStorageItem> GetItems();

    /// <summary>
    /// Gets a subcontainer by its name.
    /// </summary>
    /// <param name="name">The name of the subcontainer.</param>
    /// <returns>The subcontainer.</returns>
    IStorageContainer GetContainer(string name);

    /// <summary>
    /// Gets an item by its name.
    /// </summary>
    /// <param name="name">The name of the item.</param>
    /// <returns>The item.</returns>
    IStorageItem GetItem(string name);
}
