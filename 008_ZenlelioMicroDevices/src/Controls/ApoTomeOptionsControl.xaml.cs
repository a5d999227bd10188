/*
 * Code-behind for the ApoTome options panel; the constructor only builds the XAML-defined content,
 * so behaviour comes from markup and bindings.
 */
namespace Zenlelio.Micro.Devices.Controls {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;
	using Zenlelio.Micro.Devices.Mtb;
	using Zenlelio.Micro.Reflection;

	public partial class ApoTomeOptionsControl {
		public ApoTomeOptionsControl() {
			InitializeComponent();
		}
	}
}
