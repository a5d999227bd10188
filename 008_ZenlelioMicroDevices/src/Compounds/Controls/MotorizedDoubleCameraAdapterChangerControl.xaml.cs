/*
 * Code-behind for the motorized double camera adapter changer panel. Constructing it only loads
 * the content defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// Interaction logic for MotorizedDoubleCameraAdapterChangerControl.xaml
    /// </summary>
    public partial class MotorizedDoubleCameraAdapterChangerControl : ExtendedUserControl
    {
        public MotorizedDoubleCameraAdapterChangerControl()
        {
            InitializeComponent();
        }
    }
}
