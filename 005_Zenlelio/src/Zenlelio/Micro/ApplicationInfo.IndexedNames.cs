using Zenlelio.Micro.App;

namespace Zenlelio.Micro
{
	public partial class ApplicationInfo
	{
		private IndexedNamesCollection indexedNames;

		/// <summary>
		/// Gets the naming categories of the application (each with its counter for new names). The
		/// application context opens the categories of IndexedNameConstants when it starts and saves
		/// them on exit.
		/// </summary>
		public IndexedNamesCollection IndexedNames => this.indexedNames ??= new IndexedNamesCollection();
	}
}
