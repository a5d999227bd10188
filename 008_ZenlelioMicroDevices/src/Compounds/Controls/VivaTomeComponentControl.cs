/*
 * Hosts a light path control and disposes of it through the Unloaded handler subscribed in the
 * constructor, so its resources are released when the user control leaves the tree.
 */
using System.Windows;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    [SupportsAdvancedMode(true)]
    public partial class VivaTomeComponentControl : ExtendedUserControl
    {
        public VivaTomeComponentControl()
        {
            InitializeComponent();

            this.Unloaded += YokogawaCSUControl_Unloaded;
        }

        void YokogawaCSUControl_Unloaded(object sender, RoutedEventArgs e)
        {
            lightPathControl.Dispose();    
        }

    }
}
