using System.Windows;
using System.Windows.Controls;
using AIM.Statistics;
using Zenlelio.Micro.AIM.Config;
using Zenlelio.Micro.AIM.Dynamics;
using Zenlelio.Micro.AIM.Helpers;
using Zenlelio.Micro.AIM.Helpers.Configuration;
using Zenlelio.Micro.Config;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.IntDataTypes;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimFcsFitViewControl.xaml
    /// </summary>
    public partial class AimFcsFitViewControl : UserControl
    {
        public AimFcsFitViewControl()
        {
            // Builds the visual tree declared in the XAML; the fit view is fully set up there and
            // through bindings.
            InitializeComponent();
        }
    }
}
