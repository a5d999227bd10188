/*
 * Parameter view model for the SplitScenes function, adding only constructors to the batchable
 * base and tagged with DataContextEntry.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
	using Zenlelio.Micro.Reflection;

	[DataContextEntry("SplitScenesViewModel")]
	public class SplitScenesViewModel : BatchableFunctionParametersViewModel<SplitScenes>
	{
		#region Constructors and Destructors

		public SplitScenesViewModel(FunctionViewModel functionViewModel)
			: base(functionViewModel)
		{
		}

		public SplitScenesViewModel()
		{
		}

		#endregion
	}
}
