using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro;

/// <summary>
/// Service that allows to change the location of special folders.
/// </summary>
public interface ISetSpecialFolderService : IService
{
    /// <summary>
    /// Tries to set the path of a special folder.
    /// </summary>
    /// <param name="folder">The special folder.</param>
    /// <param name="path">The new path.</param>
    bool TrySetSpecialFolder(SpecialFolder folder, string path);

    /// <summary>
    /// Tries to reset a special folder to its default path.
    /// </summary>
    /// <param name="folder">The special folder.</param>
    bool TryResetSpecialFolder(SpecialFolder folder);
}
