/*
 * Contract for a set of AssetProvider objects looked up by string id: providers can be added or
 * replaced, removed, fetched, narrowed into a subset group, and their assets enumerated by
 * extension and folder.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Document;
public interface IAssetProviderGroup
{
	IEnumerable<AssetProvider> Providers { get; }

	void AddOrReplace(AssetProvider provider);

	bool Remove(string id);

	IEnumerable<Asset> EnumerateAssets(string extension, string folder);

	IEnumerable<Asset> EnumerateAssets(string extension);

	IEnumerable<Asset> EnumerateAssets();

	IAssetProviderGroup CreateSubsetGroup(params string[] ids);

	AssetProvider TryGetProvider(string id);
}
