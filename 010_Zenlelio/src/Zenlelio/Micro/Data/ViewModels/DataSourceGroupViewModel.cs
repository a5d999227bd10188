/*
 * Wraps a data source group with a display text localized by LocalizeId or by "DataSource_" plus
 * Id, passing Text, or Id when Text is null, as the second argument.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Data.ViewModels
{
	public class DataSourceGroupViewModel
		: BindableObject
	{
		#region c'tor
		public DataSourceGroupViewModel(DataSourceGroup model)
		{
			this.Model = model;
            Text       = Localizer.Instance.GetString(string.IsNullOrEmpty(model.LocalizeId) ? $"DataSource_{model.Id}" : model.LocalizeId, model.Text ?? model.Id);
    	}
		#endregion
		#region properties
		public DataSourceGroup Model { get; private set; }
		public string Text { get; private set; }
		#endregion
	}
}
