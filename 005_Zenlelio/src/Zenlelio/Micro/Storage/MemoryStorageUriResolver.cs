/*
 * Resolves memstorage URIs to the environments it created, using the URI's host as the environment
 * name, and chooses names for new environments. Given names are lower-cased, missing names become
 * "unnamed1", "unnamed2" and so on, and a name that is already taken gets a numeric suffix.
 */
using Zenlelio.Micro.Reflection;
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Storage
{
    [PlugIn(typeof(IUriResolver))]
    public class MemoryStorageUriResolver : IUriResolver
    {
        public const string UriScheme = "memstorage";

        private readonly Dictionary<string, MemoryStorageEnvironment> environments = new();
        private int unnamedEnvironmentsCounter = 1;

        string IUriResolver.UriScheme => UriScheme;

        public bool TryResolve(Uri uri, out IStorageItem? storageItem)
        {
            if (uri != null && uri.Scheme == UriScheme)
            {
                var environmentName = uri.Host;
                if (this.environments.ContainsKey(environmentName))
                {
                    // AbsolutePath is the path part, for example "/a/b.txt"; GetItem returns an
                    // item object even when nothing is stored there, so resolving succeeds for any
                    // path in a known environment.
                    storageItem = this.environments[environmentName].GetItem(uri.AbsolutePath);
                    return true;
                }
            }

            storageItem = null;
            return false;
        }

        internal MemoryStorageEnvironment CreateNew(string? name, Func<string, MemoryStorageEnvironment> envCreator)
        {
            // The counter advances only when no name is given.
            name = name?.ToLowerInvariant() ?? $"unnamed{this.unnamedEnvironmentsCounter++}";
            if (this.environments.ContainsKey(name))
            {
                name = this.MakeEnvironmentNameUnique(name);
            }

            var environment = envCreator(name);
            this.environments.Add(name, environment);
            return environment;
        }

        private string MakeEnvironmentNameUnique(string name)
        {
            // If "test" is taken the result is "test_1", and if that is taken too, "test_2";
            // suffixes always go on the base name and are never stacked.
            var counter = 1;
            var recentPath = name;
            while (this.environments.ContainsKey(recentPath))
            {
                recentPath = $"{name}_{counter++}";
            }

            return recentPath;
        }
    }
}
