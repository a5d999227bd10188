using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// Provides a collection of <see cref="IEqualityComparer{Asset}"/> used to compare <see cref="Asset"/>s.
    /// </summary>
    public static class AssetEqualityComparer
    {
        /// <summary>
        /// Lazy so the comparer is built once, on first use, and shared by all callers.
        /// </summary>
        static readonly Lazy<EqualityComparer<Asset>> byUri = new(
            () => ByKeyEqualityComparer.Create<Asset, string>(
                asset => asset.Uri,
                StringComparer.OrdinalIgnoreCase) );

        /// <summary>
        /// An <see cref="IEqualityComparer{Asset}"/> that only <see cref="Asset.Uri"/> for comparisons.
        /// </summary>
        public static EqualityComparer<Asset> UriOnly
        {
            [return: NotNull]
            get => byUri.Value;
        }
    }
}
