/*
 * An empty user control with no content or behaviour of its own; it only loads its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for TIRFCalibrationDisplayControl.xaml
	/// </summary>
	public partial class TIRFCalibrationDisplayControl : ExtendedUserControl
	{
		public TIRFCalibrationDisplayControl()
		{
			this.InitializeComponent();
		}
	}
}
