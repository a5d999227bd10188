/*
 * Code-behind for a wizard view; the constructor only builds the element tree declared in its
 * XAML.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Acquisition.Wizards;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for ApoTomeWizardMainControl.xaml
	/// </summary>
	public partial class ApoTomeWizardMainControl : ExtendedUserControl
	{
        public ApoTomeWizardMainControl()
            : base()
        {
            this.InitializeComponent();
        }
	}
}
