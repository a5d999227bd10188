/*
 * Code-behind for the experiment hardware autofocus control, marked as supporting advanced mode;
 * the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for ExperimentHardwareAutofocusControl.xaml
	/// </summary>
    [Zenlelio.Micro.Reflection.SupportsAdvancedMode(true)]
    public partial class ExperimentHardwareAutofocusControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
	{
		public ExperimentHardwareAutofocusControl()
		{
			this.InitializeComponent();
		}
	}
}
