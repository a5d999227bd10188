/*
 * Code-behind for an empty user control marked as not supporting advanced mode. Its constructor
 * only loads the markup.
 */
using System.Windows;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    [SupportsAdvancedMode(false)]
    public partial class VivaTomeDepthInfoControl : ExtendedUserControl
    {
        public VivaTomeDepthInfoControl()
        {
            InitializeComponent();
        }
    }
}
