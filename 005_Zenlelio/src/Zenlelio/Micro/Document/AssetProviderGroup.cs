/*
 * Keeps an ordered list of asset providers, with at most one per Id when filled through
 * AddOrReplace. Assets are enumerated from each provider in list order, and extension and folder
 * are passed on so each provider normalises them itself.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Document;

/// <summary>
/// Asset provider for asset providers
/// </summary>
public class AssetProviderGroup : IAssetProviderGroup
{
    private readonly List<AssetProvider> providers = [];

    public IEnumerable<AssetProvider> Providers => providers;

    public void AddOrReplace(AssetProvider provider)
    {
        // A provider whose Id is already present replaces that entry in place and keeps its
        // position; otherwise it is appended.
        for (var i = 0; i < providers.Count; i++)
        {
            if (providers[i].Id == provider.Id)
            {
                providers[i] = provider;
                return;
            }
        }
        providers.Add(provider);
    }

    public bool Remove(string id)
    {
        var providerToRemove = providers.FirstOrDefault(ap => ap.Id == id);
        if (providerToRemove == null)
        {
            return false;
        }
        providers.Remove(providerToRemove);
        return true;
    }

    public IEnumerable<Asset> EnumerateAssets(string? extension, string? folder) => Providers.SelectMany(provider => provider.EnumerateAssets(extension, folder));

    public IEnumerable<Asset> EnumerateAssets(string? extension) => EnumerateAssets(extension, null);

    public IEnumerable<Asset> EnumerateAssets() => EnumerateAssets(null, null);

    /// <summary>
    /// Ids that are not found are skipped. The subset holds the same provider instances, ordered as
    /// the ids are given.
    /// </summary>
    public IAssetProviderGroup CreateSubsetGroup(params string[] ids)
    {
        AssetProviderGroup apg = new AssetProviderGroup();
        foreach (var id in ids)
        {
            AssetProvider? current = TryGetProvider(id);
            if (current != null)
            {
                apg.AddOrReplace(current);
            }
        }
        return apg;
    }

    public AssetProvider? TryGetProvider(string id) => Providers.FirstOrDefault(p => p.Id == id);

}
