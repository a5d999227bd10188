/*
 * Code-behind for the TIRF options panel, a plain UserControl whose constructor only loads its
 * XAML-defined content.
 */
namespace Zenlelio.Micro.Devices.Controls {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;
	using Zenlelio.Micro.Devices.Mtb;
	using Zenlelio.Micro.Reflection;

	public partial class TIRFOptionsControl :UserControl {
		public TIRFOptionsControl() {
			InitializeComponent();
		}
	}
}
