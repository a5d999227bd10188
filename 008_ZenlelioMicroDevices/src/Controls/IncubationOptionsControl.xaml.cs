/*
 * Code-behind for the incubation options panel, based on ExtendedUserControl; the constructor only
 * loads the XAML-defined content, so layout and behaviour come from markup and its bindings.
 */
namespace Zenlelio.Micro.Devices.Controls {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;
	using Zenlelio.Micro.CoreControls;
	using Zenlelio.Micro.Devices;
	using Zenlelio.Micro.Devices.Mtb;
	using Zenlelio.Micro.Devices.ViewModels;
	using Zenlelio.Micro.Reflection;

	public partial class IncubationOptionsControl : ExtendedUserControl{
		public IncubationOptionsControl() {
			InitializeComponent();
		}
	}
}
