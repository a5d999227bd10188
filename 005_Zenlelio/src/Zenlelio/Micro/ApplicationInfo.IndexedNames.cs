using Zenlelio.Micro.App;

namespace Zenlelio.Micro
{
	public partial class ApplicationInfo
	{
		private IndexedNamesCollection indexedNames;

		/// <summary>
		/// Gets the naming categories of the application (each with its counter for new names).
		/// </summary>
		public IndexedNamesCollection IndexedNames => this.indexedNames ??= new IndexedNamesCollection();
	}
}
