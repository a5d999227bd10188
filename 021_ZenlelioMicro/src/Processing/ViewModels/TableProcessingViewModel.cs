using Zenlelio.Micro.Processing.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// ViewModel for displaying table processing functions.
	/// </summary>
	[DataContextEntry("TableProcessingViewModel")]
	public class TableProcessingViewModel : ProcessingViewModel
	{
		/// <summary>
		/// Initializes a new instance of the TableProcessingViewModel class.
		/// </summary>
		public TableProcessingViewModel()
			: base(Application.ConfigurationManager.Instance.UIConfiguration.TableProcessingMethods)
		{
		}
	}
}
