using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Collection of ObbevikTableColumn.
	/// </summary>
	public class ObbevikTableColumnCollection : ObservableCollection<ObbevikTableColumn>
	{
		/// <returns>Constructor.</returns>
		public ObbevikTableColumnCollection() : base() { }
}
}
