/*
 * Code-behind for a template support points options view that only loads its XAML-defined content
 * in the constructor; any behaviour comes from the markup and its bindings.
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
	/// Interaction logic for TemplateSupportPointsOptionsControl.xaml
	/// </summary>
	public partial class TemplateSupportPointsOptionsControl
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="TemplateSupportPointsOptionsControl"/> class.
		/// </summary>
		public TemplateSupportPointsOptionsControl()
		{
			this.InitializeComponent();
		}

		#endregion Construction
	}
}
