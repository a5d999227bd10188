/*
 * Provides one shared equality comparer that treats two lists of contrast objects as the same set,
 * ignoring their order. Equals checks the counts and then how often each item occurs, and
 * GetHashCode multiplies the item hashes, so the hash is order-independent and fits the
 * order-insensitive Equals. This lets lists built in different orders act as the same dictionary
 * or set key.
 */
namespace Zenlelio.Micro.SmartSetup
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.Micro.LM;

	/// <summary>
	/// Compares contrast object lists.
	/// </summary>
	public class ContrastObjectListComparer : IEqualityComparer<List<ChannelContrastObject>>
	{
		private static ContrastObjectListComparer instance;

		/// <summary>
		/// Gets the instance.
		/// </summary>
		public static ContrastObjectListComparer Instance
		{
			get
			{
				// Created on first access and reused after that.
				if (instance == null)
				{
					instance = new ContrastObjectListComparer();
				}
				return instance;
			}
		}

		/// <summary>
		/// Determines whether the specified List is equal to another List.
		/// </summary>
		/// <param name="x">The List to compare with the current List.</param>
		/// <param name="y">The List to compare with the current List.</param>
		/// <returns>
		/// true if the specified List is equal to the current List; otherwise, false.
		/// </returns>
		public bool Equals(List<ChannelContrastObject> x, List<ChannelContrastObject> y)
		{
			// Lists of different length are never equal; with equal length, every item of x must
			// occur in y equally often, so [A, B] equals [B, A], but [A, A, B] does not equal [A, B, B].
			if (x.Count != y.Count)
			{
				return false;
			}
			var comparer = EqualityComparer<ChannelContrastObject>.Default;
			foreach (var item in x)
			{
				if (x.Count(i => comparer.Equals(i, item)) != y.Count(i => comparer.Equals(i, item)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns a hash code for the specified object.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param>
		/// <returns>
		/// A hash code for the specified object.
		/// </returns>
		/// <exception cref="T:System.ArgumentNullException">The type of <paramref name="obj"/> is a reference type and <paramref name="obj"/> is null.</exception>
		public int GetHashCode(List<ChannelContrastObject> obj)
		{
			// A product is the same in any order, matching Equals; an empty list hashes to 1, and
			// any item hashing to 0 makes the whole hash 0.
			int hash = 1;
			foreach (var item in obj)
			{
				hash *= item.GetHashCode();
			}
			return hash.GetHashCode();
		}
	}
}
