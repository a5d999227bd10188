using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Storage;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Resolves an absolute URI to the storage
    /// </summary>
    [RegisterService(typeof(IUriResolverService))]
    public class UriResolverService : IUriResolverService
    {
        /// <summary>
        /// Built-in resolvers keyed by lower-case scheme.
        /// </summary>
        private static readonly Dictionary<String, IUriResolver> DefaultResolvers = new Dictionary<String, IUriResolver>
        {
            {Uri.UriSchemeFile, new FileUriResolver() },
            {"memstorage", new MemoryStorageUriResolver() }
        };
        /// <summary>
        /// Refers to the shared static dictionary, not a copy, so plug-in resolvers added by one
        /// instance are seen by every instance.
        /// </summary>
        private readonly Dictionary<String, IUriResolver> resolvers = DefaultResolvers;

        /// <summary>
        /// Initializes the service with the default resolvers and the resolvers provided as plug-ins.
        /// </summary>
        public UriResolverService(IPlugInProvider plugInProvider)
        {
            IEnumerable<TypeInformation> uriResolvers = plugInProvider.GetPlugInTypes(typeof(IUriResolver));
            IEnumerable<IUriResolver> resolvers = plugInProvider.CreatePlugInInstances<IUriResolver>(uriResolvers, null) ?? Enumerable.Empty<IUriResolver>();
            foreach (IUriResolver resolver in resolvers)
            {
                // Keys are lower-cased, and the first registration wins, so plug-ins cannot
                // replace the defaults or an earlier plug-in.
                String uriScheme = resolver.UriScheme.ToLowerInvariant();
                if (!this.resolvers.ContainsKey(uriScheme))
                {
                    this.resolvers.Add(uriScheme, resolver);
                }
            }
        }

        /// <inheritDoc/>
        public String[] RegisteredSchemes 
            => resolvers.Keys.ToArray();

        /// <summary>
        /// Supports the default file:/// Uri (<see cref="Uri.UriSchemeFile"/>) as well as memstorage://, if relative path also supports ./ ../.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="uriString"/> is <c>null</c>.</exception>
        public IStorageItem Resolve(String uriString)
        {
            if (uriString == null)
            {
                throw new ArgumentNullException(nameof(uriString));
            }

            // Text without a colon, or a rooted path such as "C:\data\x.csv", is taken as a local
            // file path. A relative path like "data\x.csv" is resolved against the current
            // directory.
            if (!uriString.Contains(':') || Path.IsPathRooted(uriString))
            {
                String path = Path.GetFullPath(uriString);
                return new FileStorageItem(path);
            }

            Uri uri;
            try
            {
                uri = new Uri(uriString);
            }
            catch (UriFormatException)
            {
                // A malformed URI yields null rather than an exception.
                return null;
            }

            IStorageItem result = null;
            // Uri.Scheme is lower case, matching the keys. An unknown scheme or a failed resolve
            // leaves result null.
            TryGetResolver(uri.Scheme, out IUriResolver resolver);
            resolver?.TryResolve(uri, out result);
            return result;
        }

        /// <summary>
        /// Tries to resolve an <see cref="IUriResolver"/> with a specific <paramref name="uriScheme"/>
        /// </summary>
        /// <param name="uriScheme">The <see cref="IUriResolver.UriScheme"/> that should be resolved</param>
        /// <param name="resolver"><see cref="IUriResolver"/> the resolver with the scheme if one with this scheme exists <see langword="null"/></param>
        /// <returns>Returns <c>true</c> if it was succesful <c>false</c> otherwise.</returns>
        public Boolean TryGetResolver(String uriScheme, out IUriResolver resolver)
        {
            if (uriScheme == null)
            {
                throw new ArgumentNullException(nameof(uriScheme));
            }
            // Lookup is case-sensitive, so callers must pass a lower-case scheme to match.
            return resolvers.TryGetValue(uriScheme, out resolver);
        }
    }
}
