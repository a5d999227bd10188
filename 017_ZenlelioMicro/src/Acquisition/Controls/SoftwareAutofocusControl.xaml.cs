/*
 * Code-behind for the software autofocus control; the constructor only loads the XAML, and all
 * behaviour comes from markup.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for SoftwareAutofocusControl.xaml
	/// </summary>
    public partial class SoftwareAutofocusControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
	{
        public SoftwareAutofocusControl()
		{
			this.InitializeComponent();
		}
	}
}
