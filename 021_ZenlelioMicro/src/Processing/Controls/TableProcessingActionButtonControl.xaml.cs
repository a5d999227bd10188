/*
 * Code-behind that only loads its XAML; routed commands go to the RoutedCommandExecuted handler
 * named in the markup binding.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Processing.Controls
{
	/// <summary>
	/// Interaction logic for TableProcessingActionButtonControl.xaml
	/// </summary>
	public partial class TableProcessingActionButtonControl : ExtendedUserControl
	{
		#region Constructors
		public TableProcessingActionButtonControl()
		{
			InitializeComponent();
		}
		#endregion
	}
}
