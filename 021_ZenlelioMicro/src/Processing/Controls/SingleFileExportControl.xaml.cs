/*
 * Code-behind for the single-file export view. Raw and display-settings processing are independent
 * check boxes here, next to burn-in, a choice between existing tiles and re-tiling, a destination
 * folder and a prefix box whose typed input goes to the shared base-class handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
	/// <summary>
	/// Interaction logic for the single file export control.
	/// </summary>
	public partial class SingleFileExportControl
		: ExportBaseControl
	{
		#region Constructors

		/// <summary>
		/// Create a new instance of single file export control.
		/// </summary>
		public SingleFileExportControl()
			: base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Create a new instance of single file export control with the specified view model.
		/// </summary>
		public SingleFileExportControl( SingleFileExportViewModel viewModel )
			: this()
		{
			// Assigned once the chained constructor has loaded the markup.
			this.DataContext = viewModel;
		}
		#endregion Constructors


		#region Event Handling
		private void OnPrefixTextBoxTextInputPreview( object sender, TextCompositionEventArgs e )
		{
			HandlePrefixTextBoxTextInputPreview( sender as IInputElement, e );
		}
		#endregion Event Handling
	}
}
