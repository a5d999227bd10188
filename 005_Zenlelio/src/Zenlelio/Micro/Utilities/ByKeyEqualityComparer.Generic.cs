using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Provides equality comparer implementation for the given comparable object specified by its key.
/// </summary>
public sealed class ByKeyEqualityComparer<TItem, TKey> : EqualityComparer<TItem>
{
    private readonly Func<TItem, TKey> getKey;

    /// <summary>
    /// Initializes a new instance of the <see cref="ByKeyEqualityComparer{TItem, TKey}"/> class.
    /// </summary>
    /// <param name="getKey">
    /// Function to translate <typeparamref name="TItem"/> to <typeparamref name="TKey"/>.
    /// </param>
    /// <param name="keyComparer">
    /// The key comparer to be used for comparing keys.
    /// </param>
    public ByKeyEqualityComparer([DisallowNull] Func<TItem, TKey> getKey, [DisallowNull] IEqualityComparer<TKey> keyComparer)
    {
        if (getKey == null)
        {
            throw new ArgumentNullException(nameof(getKey));
        }

        if (keyComparer == null)
        {
            throw new ArgumentNullException(nameof(keyComparer));
        }

        this.getKey = getKey;
        this.KeyComparer = keyComparer;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ByKeyEqualityComparer{TItem, TKey}"/> class.
    /// </summary>
    /// <param name="getKey">
    /// Function to translate <typeparamref name="TItem"/> to <typeparamref name="TKey"/>.
    /// </param>
    public ByKeyEqualityComparer(Func<TItem, TKey> getKey)
      : this(getKey, EqualityComparer<TKey>.Default)
    {
    }

    /// <summary>
    /// Gets the key comparer used for comparing the keys.
    /// </summary>
    public IEqualityComparer<TKey> KeyComparer
    {
        [return: NotNull]
        get;
    }

    /// <inheritdoc/>
    public override bool Equals(TItem? x, TItem? y)
    {
        // This also covers two null items, which count as equal without calling getKey.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
        {
            return false;
        }

        // Both items are non-null here, so GetKey will not throw for them. Any exception from
        // getKey itself still propagates.
        return this.KeyComparer.Equals(this.GetKey(x), this.GetKey(y));
    }

    /// <inheritdoc/>
    public override int GetHashCode(TItem obj)
    {
        // Unlike Equals, hashing a null item throws rather than returning a value.
        if (ReferenceEquals(obj, null))
        {
            throw new ArgumentNullException(nameof(obj));
        }

        TKey key = this.GetKey(obj);

        // It's standard .NET multiplication/addition, but using "magic" constant numbers. :-(
        int hash = 0x13;
        // Equal keys always give equal item hashes, matching Equals. For example, a key hash of 5
        // gives 37 * 19 + 5 = 708.
        hash = (0x25 * hash) + this.GetHashCode(key);
        return hash;
    }

    /// <summary>
    /// Gets the key value from the item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>The key from the specified item.</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="item"/> is <c>null</c>.
    /// </exception>
    [return: MaybeNull]
    public TKey GetKey([DisallowNull] TItem item)
    {
        if (ReferenceEquals(item, null))
        {
            throw new ArgumentNullException(nameof(item));
        }

        return this.getKey(item);
    }

    private int GetHashCode([MaybeNull] TKey key)
    {
        // A null key hashes to 0 without calling KeyComparer, so the key comparer never sees a
        // null here. Equals still passes null keys to KeyComparer.
        return key != null ? this.KeyComparer.GetHashCode(key) : 0;
    }
}
