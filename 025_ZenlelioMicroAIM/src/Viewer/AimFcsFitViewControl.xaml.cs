/*
 * Code-behind for the AimFcsFitViewControl user control; apart from InitializeComponent, which
 * builds the XAML-declared tree, the constructor runs no logic and the class adds no members.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;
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
            InitializeComponent();
        }
    }
}
