/*
 * Answers the library's conflict callback for a data set whose id the collection already holds:
 * when the new data set has exactly the same content as the one held (their XML is deep-equal),
 * it is the same entry loaded twice and is dropped; any other conflict goes on to the wrapped
 * resolver.
 */
using System.Xml.Linq;
using Purl.Net.Exeml;

namespace Zenlelio.Micro.ViewModels
{
	/// <summary>
	/// An <see cref="IConflictResolver"/> that ignores exact duplicates and hands real conflicts to another resolver.
	/// </summary>
	internal class DeepEqualsConflictResolver : IConflictResolver
	{
		private readonly IConflictResolver conflictResolver;

		public DeepEqualsConflictResolver(IConflictResolver conflictResolver)
		{
			this.conflictResolver = conflictResolver;
		}

		public void Merge(ExemlCollection collection, ExemlDataSet dataSetAboutToBeAdded)
		{
			ExemlDataSet existing = collection.Contains(dataSetAboutToBeAdded.Id) ? collection[dataSetAboutToBeAdded.Id] : null;
			if (existing != null && XNode.DeepEquals(XElement.Parse(existing.WriteDocument()), XElement.Parse(dataSetAboutToBeAdded.WriteDocument())))
			{
				return;
			}

			if (this.conflictResolver != null)
			{
				this.conflictResolver.Merge(collection, dataSetAboutToBeAdded);
			}
		}
	}
}
