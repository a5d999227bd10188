/*
 * Stores plot view models in a keyed collection, using each model's Key string as its key.
 */
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Data.Views;

namespace Zenlelio.Micro.Data
{
	public class PlotViewModelsCollection : ObservableKeyedCollection<string, PlotViewModel>
	{
		protected override string GetKeyForItem(PlotViewModel item)
		{
			return item.Key;
		}
	}
}
