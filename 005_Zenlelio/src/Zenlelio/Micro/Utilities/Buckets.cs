using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlelio.Micro.Utilities
	{
	/// <summary>
	///     Item container which stores contained items with aid of a key.
	/// </summary>
	/// <typeparam name="TKey">
	///     Data type of the comparer key.
	/// </typeparam>
	/// <typeparam name="TItem">
	///     Data type of the item.
	/// </typeparam>
	public class Buckets <TKey, TItem> : ILookup <TKey, TItem>
		{
		#region Constructors

		/// <summary>
		///     Constructor which receives a key item comparer.
		/// </summary>
		/// <param name="bucketSorter">
		///     Responsible comparer class for key comparison.
		/// </param>
		/// <param name="getKeyForItem">
		///     The delegate used to get the bucket key for a given item.
		/// </param>
		public Buckets(IEqualityComparer <TKey> bucketSorter, Func <TItem, TKey> getKeyForItem)
			{
			if(bucketSorter == null)
				{
				throw new ArgumentNullException("bucketSorter");
				}

			if(getKeyForItem == null)
				{
				throw new ArgumentNullException("getKeyForItem");
				}

			this.getKeyForItem = getKeyForItem;
			this.buckets = new Dictionary <TKey, Bucket> (bucketSorter);
			}

		/// <summary>
		///     Constructor which uses the EqualityComparer.Default for key item comparison.
		/// </summary>
		/// <param name="getKeyForItem">
		///     The delegate used to get the bucket key for a given item.
		/// </param>
		public Buckets(Func <TItem, TKey> getKeyForItem)
			: this(EqualityComparer <TKey>.Default, getKeyForItem)
			{
			}

		#endregion // Constructors
		#region Properties

		/// <summary>
		///     The number of buckets.
		/// </summary>
		int ILookup <TKey, TItem>.Count
			{
			get
				{
				return buckets.Count;
				}
			}

		/// <summary>
		///     Get all items which are related to a specific key.
		/// </summary>
		/// <param name="key">
		///     The bucket identifier.
		/// </param>
		/// <returns>
		///     All items within the bucket contrally to the passed key.
		/// </returns>
		IEnumerable <TItem> ILookup <TKey, TItem>.this[TKey key]
			{
			get
				{
				Bucket bucket;
				return buckets.TryGetValue(key, out bucket) ? bucket : Enumerable.Empty <TItem>();
				}
			}
		#endregion // Properties

		#region Methods

		/// <summary>
		///     Adds an item to a bucket.
		/// </summary>
		/// <param name="item">
		///     Item to add to a specific bucket in dependency to an specific key evaluatation.
		/// </param>
		/// <returns>
		///     The bucket other items with the same user specific evaluated key are added to.
		/// </returns>
		public ReadOnlyCollection <TItem> AddItem(TItem item)
			{
			Bucket bucket;
			var key = this.getKeyForItem(item);
			if(!this.buckets.TryGetValue(key, out bucket))
				{
				bucket = new Bucket(key, new List <TItem> { item });
				this.buckets.Add(key, bucket);
				}
			else
				{
				bucket.Items.Add(item);
				}

			return bucket;
			}

		/// <summary>
		///     Get all internal buckets.
		/// </summary>
		/// <returns>
		///     An array collection containing all available buckets.
		/// </returns>
		public ReadOnlyCollection <TItem>[] GetAllBuckets()
			{
			return this.buckets.Values.ToArray <ReadOnlyCollection <TItem>>();
			}

		/// <summary>
		///     Removes a bucket from this container.
		/// </summary>
		/// <param name="bucket">
		///     Bucket to remove.
		/// </param>
		/// <returns>
		///     True if the bucket could be removed otherwise false.
		/// </returns>
		public bool RemoveBucket(ReadOnlyCollection <TItem> bucket)
			{
			foreach(var bucketKey in from item in bucket
				let bucketKey = this.getKeyForItem(item)
				select bucketKey)
				{
				Bucket reference;
				return this.buckets.TryGetValue(bucketKey, out reference) && (ReferenceEquals(bucket, reference) && this.buckets.Remove(bucketKey));
			}

		return this.RemoveEmptyBucket(bucket);
	}

	#endregion // Methods

	#region Interface Implementations

	/// <summary>
	///     Area of ILookup interface implementation.
	/// </summary>
	bool ILookup <TKey, TItem>.Contains(TKey key)
		{
		return this.buckets.ContainsKey(key);
		}

	IEnumerator <IGrouping <TKey, TItem>> IEnumerable <IGrouping <TKey, TItem>>.GetEnumerator()
		{
		return this.buckets.Values.GetEnumerator();
		}

	IEnumerator IEnumerable.GetEnumerator()
		{
		return ((IEnumerable <IGrouping <TKey, TItem>>)this).GetEnumerator();
		}

	#endregion // Interface Implementations

	#region Protected methods

	/// <summary>
	///     Get the keys of a specific item.
	/// </summary>
	/// <param name="item">
	///     Item to evaluate the keys from.
	/// </param>
	/// <returns>
	///     Key of the specific item.
	/// </returns>
	protected TKey GetKeyForItem(TItem item)
		{
		return this.getKeyForItem(item);
		}

	#endregion // Protected methods

	#region Private Methods

	/// <summary>
	///     Removes an empty bucket.
	/// </summary>
	/// <param name="bucket">
	///     Bucket to remove.
	/// </param>
	/// <returns>
	///     True if the bucket could be removed otherwise false.
	/// </returns>
	bool RemoveEmptyBucket(ReadOnlyCollection <TItem> bucket)
		{
		var keys = from key in this.buckets.Keys
			where ReferenceEquals(this.buckets[key], bucket)
			select key;

		foreach(var key in keys)
			{
			return this.buckets.Remove(key);
			}

		return false;
		}

	#endregion // Private Methods

	#region Fields

	/// <summary>
	///     The internal bucket store
	/// </summary>
	readonly Dictionary <TKey, Bucket> buckets;

	/// <summary>
	///     The delegate used to get the bucket key for a given item.
	/// </summary>
	readonly Func <TItem, TKey> getKeyForItem;

	#endregion // Fields

	#region Inner Classes

	/// <summary>
	///     Bucket of items withing a bucker container.
	/// </summary>
	sealed class Bucket : ReadOnlyCollection <TItem>, IGrouping <TKey, TItem>
		{
		#region Constructors

		/// <summary>
		///     Initializes a new instance of the <see cref="Bucket" /> class.
		/// </summary>
		/// <param name="key">
		///     The key.
		/// </param>
		/// <param name="list">
		///     The list.
		/// </param>
		public Bucket(TKey key, IList <TItem> list)
			: base(list)
			{
			this.key = key;
			}

		#endregion // Constructors

		#region Properties

		/// <summary>
		///     Gets the key for whose elements are stored within this bucket.
		/// </summary>
		/// <value>
		///     The key.
		/// </value>
		public TKey Key
			{
			get
				{
				return this.key;
				}
			}

		/// <summary>
		///     Gets the items.
		/// </summary>
		/// <value>
		///     The items.
		/// </value>
		internal new IList <TItem> Items
			{
			get
				{
				return base.Items;
				}
			}

		#endregion // Properties

		#region Fields

		/// <summary>
		/// The key.
		/// </summary>
		readonly TKey key;

		#endregion // Fields
		}

	#endregion // Inner Classes
	}

/// <summary>
///     Containing object which provides an internal lookup table for the passed <typeparamref name="TItem" />.
/// </summary>
/// <typeparam name="TItem">
///     The type of the item.
/// </typeparam>
public class Buckets <TItem> : Buckets <TItem, TItem>
	{
	#region Constructors

	/// <summary>
	///     Constructor receiving an external EqualityComparer.
	/// </summary>
	/// <param name="bucketSorter">
	///     Possible external equality comparer. Overriding the EqualityComparer.Default.
	/// </param>
	public Buckets(IEqualityComparer <TItem> bucketSorter)
		: base(bucketSorter, x => x)
		{
		}

		#endregion // Constructors
	}
}
