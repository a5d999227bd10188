/*
 * Code-behind for the OME-TIFF export view: raw or display-settings processing as radio buttons,
 * annotation burn-in, destination folder and file-name prefix. Prefix keystrokes go to the shared
 * base-class handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
	/// <summary>
	/// Interaktionslogik für OmeTiffExportControl.xaml
	/// </summary>
	public partial class OmeTiffExportControl
		: ExportBaseControl
	{
		#region Constructors

		/// <summary>
		/// Create a new instance of Ome-TIFF export control.
		/// </summary>
		public OmeTiffExportControl()
			: base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Create a new instance of OmeTiff export control with the specified view model.
		/// </summary>
		public OmeTiffExportControl( OmeTiffExportViewModel viewModel )
			: this()
		{
			// The chained parameterless constructor loads the markup first, so the view model
			// becomes the binding source afterwards.
			this.DataContext = viewModel;
		}
		#endregion Constructors


		#region Event Handling
		private void OnPrefixTextBoxTextInputPreview( object sender, TextCompositionEventArgs e )
		{
			// A sender that is not an IInputElement reaches the handler as null.
			HandlePrefixTextBoxTextInputPreview( sender as IInputElement, e );
		}
		#endregion Event Handling
	}
}
