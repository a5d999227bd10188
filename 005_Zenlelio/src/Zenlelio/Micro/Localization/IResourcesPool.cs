/*
 * Collects ResourceManager instances, which are handed to it one at a time.
 */
using System.Resources;

namespace Zenlelio.Micro.Localization;

public interface IResourcesPool
{
	void AddResourceManager(ResourceManager resourceManager);
}
