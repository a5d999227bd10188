/*
 * Overrides or restores a special folder's path, each reporting success as a boolean.
 */
namespace Zenlelio.Micro
{
    public interface ISetSpecialFolder
    {
        bool TrySetSpecialFolder(SpecialFolder folder, string path);

        bool TryResetSpecialFolder(SpecialFolder folder);
    }
}
