/*
 * Code-behind for a focus control with no logic of its own: the constructor only builds the XAML
 * markup, and the attribute marks the control as supporting advanced mode.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Reflection;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for FocusDevicesControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class FocusDevicesControl : ExtendedUserControl
    {
		/// <summary>
		///Initializes a new instance of the FocusDevicesControl control.
		/// </summary>
		public FocusDevicesControl()
        {
			this.InitializeComponent();
		}
	}
}
