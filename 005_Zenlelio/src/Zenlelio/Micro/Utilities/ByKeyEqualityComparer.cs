/*
 * Factory methods that build a ByKeyEqualityComparer from a key selector, with a caller-given key
 * comparer or without one; each call passes its arguments to the matching constructor and returns
 * a new instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Utilities;

public static class ByKeyEqualityComparer
{
    [return: NotNull]
    public static ByKeyEqualityComparer<TItem, TKey> Create<TItem, TKey>([NotNull] Func<TItem, TKey> getKey, [NotNull] IEqualityComparer<TKey> keyComparer)
        => new ByKeyEqualityComparer<TItem, TKey>(getKey, keyComparer);

    [return: NotNull]
    public static ByKeyEqualityComparer<TItem, TKey> Create<TItem, TKey>([NotNull] Func<TItem, TKey> getKey)
        => new ByKeyEqualityComparer<TItem, TKey>(getKey);
}
