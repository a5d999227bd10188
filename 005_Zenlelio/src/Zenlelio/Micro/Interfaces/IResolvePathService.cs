/*
 * Resolves a path string against a root object and returns an object.
 */
namespace Zenlelio.Micro.Interfaces
{
    public interface IResolvePathService : IService
    {
        object ResolvePath(object root, string path);
    }
}
