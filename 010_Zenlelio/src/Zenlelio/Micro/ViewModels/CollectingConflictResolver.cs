/*
 * Answers the library's conflict callback by recording, under the collection's identifier, each
 * data set that was about to be added, without merging anything. The indexer reads these records
 * back, and Reset empties them.
 */
using System;
using System.Collections.Generic;
using Purl.Net.Exeml;

namespace Zenlelio.Micro.ViewModels
{
	/// <summary>
	/// A simple <see cref="IConflictResolver"/> implementation that collects duplicates checked into a persistence service.
	/// </summary>
	internal class CollectingConflictResolver : IConflictResolver
	{
		#region Indexing

		/// <summary>
		/// An unknown identifier yields an empty array, never null. The array is a copy, so later
		/// Merge calls do not change it.
		/// </summary>
		public ExemlDataSet[] this[Guid index]
		{
			get
			{
				List<ExemlDataSet> result;
				if (duplicates.TryGetValue(index, out result))
				{
					return result.ToArray();
				}
				return new ExemlDataSet[0];
			}
		}

		#endregion Indexing

		#region IConflictResolver implementation

		public void Merge(ExemlCollection collection, ExemlDataSet dataSetAboutToBeAdded) {
			var id = collection.Metadata.Identifier;
			if (!duplicates.ContainsKey(id)) {
				duplicates.Add(id, new List<ExemlDataSet>());
			}
			// Duplicates keep their arrival order, and the same data set passed twice is stored
			// twice.
			duplicates[id].Add(dataSetAboutToBeAdded);
		}

		#endregion IConflictResolver implementation

		#region Methods

		public void Reset() {
			duplicates.Clear();
		}

		#endregion Methods

		private readonly Dictionary<Guid, List<ExemlDataSet>> duplicates = new Dictionary<Guid, List<ExemlDataSet>>();
	}
}
