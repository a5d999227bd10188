/*
 * View model for the join-table-rows parameter panel. Beyond the base class it only exposes
 * Function, which passes through to the function held by the shared FunctionViewModel.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// ViewModel for joining table rows
	/// </summary>
	[DataContextEntry("JoinTableRowsViewModel")]
	public class JoinTableRowsViewModel : FunctionParametersViewModel
	{
		#region Construction
		/// <summary>
		/// Creates a new instance of JoinTableRowsViewModel
		/// </summary>
		public JoinTableRowsViewModel(FunctionViewModel functionViewModel)
			: base(functionViewModel)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets/Sets the JoinTableRows-Function
		/// </summary>
		public FunctionBase Function
		{
			// Reads and writes go straight to the FunctionViewModel.
			get { return FunctionViewModel.Function; }
			set { FunctionViewModel.Function = value; }
		}
		#endregion
	}
}
