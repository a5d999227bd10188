/*
 * View model for the append-table parameter panel. Beyond FunctionParametersViewModel it adds only
 * a Function property, which reads and writes the function held by the shared FunctionViewModel.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// ViewModel for appending values to table
	/// </summary>
	[DataContextEntry("AppendTableViewModel")]
	public class AppendTableViewModel : FunctionParametersViewModel
	{
		#region Construction
		/// <summary>
		/// Creates a new instance of AppendTableViewModel
		/// </summary>
		public AppendTableViewModel(FunctionViewModel functionViewModel)
			: base(functionViewModel)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets/Sets the AppendTable-Function
		/// </summary>
		public FunctionBase Function
		{
			// No copy is kept, so reads and writes go straight to the FunctionViewModel.
			get { return FunctionViewModel.Function; }
			set { FunctionViewModel.Function = value; }
		}
		#endregion
	}
}
