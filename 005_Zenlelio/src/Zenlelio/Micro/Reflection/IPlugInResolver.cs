using Zenlelio.Micro.Interfaces;
using System.Collections.Generic;

namespace Zenlelio.Micro.Reflection;

/// <summary>
///     A service that allows retrieval of plugin instances.
///     Preferably use constructor injection instead of this service.
/// </summary>
public interface IPlugInResolver : IService
{
    /// <summary>
    ///     Gets instances of all plugins detected that match the given plugin type.
    /// </summary>
    /// <typeparam name="TPlugIn">The type of plugin to search for.</typeparam>
    /// <returns>
    ///     An enumerable containing the instances if any found.
    /// </returns>
    IEnumerable<TPlugIn> ResolvePlugIns<TPlugIn>();
}
