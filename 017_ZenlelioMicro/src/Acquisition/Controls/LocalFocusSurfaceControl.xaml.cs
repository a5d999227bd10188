/*
 * Code-behind for a local focus surface view that only loads its XAML-defined content in the
 * constructor; any behaviour comes from the markup and its bindings.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
	#region Using Directives

	using System.Windows;
	using System.Windows.Controls;

	using Zenlelio.Micro.Acquisition.ViewModels;
	using Zenlelio.Micro.CoreControls;

	#endregion Using Directives

	/// <summary>
	/// Interaction logic for LocalFocusSurfaceControl.xaml
	/// </summary>
	public partial class LocalFocusSurfaceControl
	{
		#region Constructor(s)

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalFocusSurfaceControl"/> class.
		/// </summary>
		public LocalFocusSurfaceControl()
		{
			this.InitializeComponent();
		}

		#endregion Constructor(s)
	}
}
