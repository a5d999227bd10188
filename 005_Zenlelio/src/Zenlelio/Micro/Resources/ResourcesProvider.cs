/*
 * Adds the ResourceStrings resource manager to the pool passed to Initialize; the class is marked
 * with PlugIn for IResourcesProvider.
 */
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Resources
{
    [PlugIn(typeof(IResourcesProvider), "Zenlelio.Micro")]
    public class ResourcesProvider : IResourcesProvider
    {
        public void Initialize(IResourcesPool pool)
        {
            pool.AddResourceManager(ResourceStrings.ResourceManager);
        }
    }
}
