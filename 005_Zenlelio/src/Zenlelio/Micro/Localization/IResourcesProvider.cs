/*
 * Providers receive an IResourcesPool in Initialize and add their resources to it.
 */
namespace Zenlelio.Micro.Localization;

public interface IResourcesProvider
{
	void Initialize(IResourcesPool pool);
}
