/*
 * Code-behind for the control that offers commands for a sample holder not assigned to the current
 * experiment; the constructor only loads the XAML-defined content through InitializeComponent.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;


namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Provides an ExtendedUserControl control that gives the user the opportunity of selecting
	/// a command to deal with a sample holder that is not assigned to the current experiment.
	/// </summary>
	public partial class SampleCarrierUnassignedControl : ExtendedUserControl
	{
		/// <summary>
		/// Creates a new instance of the <c>SampleCarrierUnassignedControl</c> class.
		/// </summary>
		public SampleCarrierUnassignedControl()
		{
			InitializeComponent();
		}
	}
}
