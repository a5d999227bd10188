using System.Diagnostics.CodeAnalysis;

using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro;

/// <summary>
/// Provides access to the registered URI resolvers. Main method is Resolve- IStorageItem method.
/// </summary>
public interface IUriResolverService : IService
{
    /// <summary>
    /// Resolves the given uri to a <see cref="IStorageItem"/> by applying the correct resolver;
    /// </summary>
    /// <param name="uriString">Absolute URI to resolve.</param>
    [return: MaybeNull]
    IStorageItem Resolve([DisallowNull] string uriString);

    /// <summary>
    /// Tries to a get a resolver by its URI scheme.
    /// </summary>
    /// <param name="uriScheme">The URI scheme without trailing ':'.
    /// The following URI schemes are reserved within MMoBase:
    /// 
    /// db - Allows resolving objects from the database: db://Data/Mosaic:ProgramFolderHierarchy:ServicesTable:[0c236fbcf84342a39bf35fc6b4a0a58b]
    /// ms-resources - Allows resolving resources from embedded managed DLLs: ms-resources://Zenlelio.MMo.Resources.Icons/ImageCubeProject16x16.png
    /// </param>
    /// <param name="resolver">The resolver or null() if the requested scheme has no resolver.</param>
    /// <returns>True if there is a registered resolver with the specified uri scheme.</returns>
    bool TryGetResolver([DisallowNull] string uriScheme, out IUriResolver resolver);
}
