/*
 * Code-behind for a view holding only one ExtendedLightPathButton named objectiveButton; it adds
 * no logic beyond construction.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Controls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for ScanProfileWizardObjectiveControl.xaml
	/// </summary>
	public partial class ScanProfileWizardObjectiveControl : ExtendedUserControl
	{
		public ScanProfileWizardObjectiveControl()
		{
			InitializeComponent();

			// Registration runs after InitializeComponent, so the observer gets a control whose
			// named elements already exist.
			ObjectObserver.Instance.Register(this);
		}
	}
}
