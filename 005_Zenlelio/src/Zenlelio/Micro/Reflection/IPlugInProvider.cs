using System.Collections;
using Zenlelio.Micro.Interfaces;
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Reflection;

/// <summary>
///     Do not use IPlugInProvider in new code. It is OK to continue
///     its use where it is already used.
///     New code should use constructor injection if possible.
///     If constructor injection cannot be used, use IPlugInResolver.
///     PlugInProvider has some extra features that are not directly available
///     in IPlugInResolver:
///     * IConditionalPlugIn: Use a plugin factory instead.
///     * Passing arguments to plugin constructors: Use a factory instead.
///     * UninitializePlugIns: Use disposable wrappers instead.
///     * Plug-in filtering by attribute type and (Key:
///     Implement filtering logic via plugin factories or use a key property
///     directly on the plugin interface.
///     * Plug-In sorting: Sort the plug-ins in a factory or after retrieval.
///     Immediate benefit of using IPlugInResolver
///     * Much easier mocking. No need for a complex test setup.
///     Constructor injection has the following main additional benefits:
///     * Honest dependencies: All dependencies of a class are visible.
///     * No dependency on a (ZEN-specific) service locator.
/// </summary>
[Obsolete(PlugInProviderMessages.ObsoleteMessage)]
public interface IPlugInProvider : IService
{

    /// <summary>
    ///     Gets the information on all available plug-ins.
    /// </summary>
    /// <value>The information on all available plug-ins.</value>
    IEnumerable<TypeInformation> PlugIns { get; }

    /// <summary>
    ///     Gets the types of the plug-ins for the specified contract type.
    /// </summary>
    /// <param name="contractType">Type of the contract.</param>
    /// <returns></returns>
    /// <exception cref="T:System.ArgumentNullException">contractType</exception>
    IEnumerable<TypeInformation> GetPlugInTypes(Type contractType);

    /// <summary>
    ///     Creates an instance of the specified plug-in type.
    /// </summary>
    /// <typeparam name="T">
    ///     The type the plug-in is expected to have. Must not be an interface
    /// </typeparam>
    /// <param name="typeInfo">The type info.</param>
    /// <param name="args">The arguments for the plugin constructor.</param>
    /// <returns>The instance of the plug-in.</returns>
    T CreatePlugInInstance<T>(TypeInformation typeInfo, IEnumerable<object>? args = null);

    /// <summary>
    ///     The helper method to create multiple plugins for an enumeration of type infos.
    /// </summary>
    /// <typeparam name="T">The type of the plugins to create.</typeparam>
    /// <param name="typeInfos">The collection of plugin type info</param>
    /// <param name="args">The arguments for the plugin constructor.</param>
    /// <returns>The collection of plugins</returns>
    IEnumerable<T> CreatePlugInInstances<T>(IEnumerable<TypeInformation> typeInfos, IEnumerable<object>? args = null)
        where T : class;

    /// <summary>
    ///     Initializes the specified plug-ins.
    /// </summary>
    /// <param name="contractType">The plug-in interface type.</param>
    /// <param name="plugIns">The plug-ins.</param>
    [Obsolete("Use PlugInProviderExtensions.GetPluginInstances<T>(this IPlugInProvider plugInProvider) instead.")]
    void InitializePlugIns(Type contractType, IList plugIns);

    /// <summary>
    ///     Uninitializes the specified plug-ins.
    /// </summary>
    /// <param name="plugIns">The plug-ins.</param>
    [Obsolete("Use Releasable.Wrap<T>(T item) instead.")]
    void UninitializePlugIns(IList plugIns);
}

/// <summary>Holds the message of the Obsolete attribute of <see cref="IPlugInProvider"/> (an interface cannot hold it on this runtime).</summary>
internal static class PlugInProviderMessages
{
    /// <summary>
    /// This constant is the message of the Obsolete attribute on this interface, so every use site
    /// under diagnostic ZMCA_LegacyOnly shows it; a const is needed because attribute arguments
    /// must be compile-time constants. It uses "\r\n" line breaks and holds the same guidance as
    /// the summary above plus a pointer to further reading, so change both together. Being
    /// internal, it is readable only inside this assembly. The members InitializePlugIns and
    /// UninitializePlugIns carry their own Obsolete messages with the same diagnostic id, so
    /// suppressing that id for the interface also hides those member warnings.
    /// </summary>
    internal const string ObsoleteMessage =
        "Do not use IPlugInProvider in new code. It is OK to continue\r\nits use where it is already used.\r\nNew code should use constructor injection if possible.\r\nIf constructor injection cannot be used, use IPlugInResolver.\r\n\r\nPlugInProvider has some extra features that are not directly available\r\nin IPlugInResolver:\r\n* IConditionalPlugIn: Use a plugin factory instead.\r\n* Passing arguments to plugin constructors: Use a factory instead.\r\n* UninitializePlugIns: Use disposable wrappers instead.\r\n* Plug-in filtering by attribute type and (Key:\r\nImplement filtering logic via plugin factories or use a key property\r\ndirectly on the plugin interface.\r\n* Plug-In sorting: Sort the plug-ins in a factory or after retrieval.\r\n\r\nImmediate benefit of using IPlugInResolver\r\n* Much easier mocking. No need for a complex test setup.\r\n\r\nConstructor injection has the following main additional benefits:\r\n* Honest dependencies: All dependencies of a class are visible.\r\n* No dependency on a (ZEN-specific) service locator.\r\n\r\nSee https://wiki.example/Instance-Creation-with-AutoFac-DI-Container for more information.";
}
