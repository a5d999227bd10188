/*
 * Code-behind for the sample carrier selection dialog; the constructor only loads the XAML-defined
 * content through InitializeComponent, and no further behavior is defined here.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Provides a simple user control that displays the dialog for selection of a sample holder template.
	/// </summary>
	public partial class SampleCarrierSelectionControl : ExtendedUserControl
	{
		/// <summary>
		/// Creates a new instance of the <c>SampleCarrierSelectionControl</c> class.
		/// </summary>
		public SampleCarrierSelectionControl()
		{
			InitializeComponent();
		}
	}
}
