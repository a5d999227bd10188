/*
 * Code-behind for the objective correction panel. Its constructor only builds the control's
 * content from the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// Interaction logic for ObjectiveCorrectionControl.xaml
    /// </summary>
    public partial class ObjectiveCorrectionControl : ExtendedUserControl
    {
        /// <summary>
        /// Inits a new instance of the <see cref="ObjectiveCorrectionControl"/> type.
        /// </summary>
        public ObjectiveCorrectionControl()
        {
            // Must run before the control is used, because it creates the elements named in the
            // XAML.
            InitializeComponent();
        }
    }
}
