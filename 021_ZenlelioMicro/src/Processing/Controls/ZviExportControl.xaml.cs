/*
 * Code-behind for the ZVI export view, which holds only a destination folder and a file-name
 * prefix box, with no processing choices; prefix input is sent to the shared base-class handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
	/// <summary>
	/// Interaktionslogik für ZviExportControl.xaml
	/// </summary>
	public partial class ZviExportControl
		: ExportBaseControl
	{
		#region Constructors

		/// <summary>
		/// Create a new instance of ZVI export control.
		/// </summary>
		public ZviExportControl()
			: base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Create a new instance of ZVI export control with the specified view model.
		/// </summary>
		public ZviExportControl( ZviExportViewModel viewModel )
			: this()
		{
			// Becomes the binding source after the chained constructor has loaded the markup.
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
