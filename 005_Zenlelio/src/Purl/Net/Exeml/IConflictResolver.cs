namespace Purl.Net.Exeml
{
	/// <summary>
	/// Represents an interface to a conflict resolver.
	/// </summary>
	public interface IConflictResolver
	{
		/// <summary>
		/// Resolves an <see cref="ExemlCollection" /> conflict that takes place when merging
		/// data sets.
		/// </summary>
		/// <param name="collection">The collection representing pre-existing data.</param>
		/// <param name="dataSetAboutToBeAdded">The new data to be added.</param>
		void Merge(ExemlCollection collection, ExemlDataSet dataSetAboutToBeAdded);
	}
}
