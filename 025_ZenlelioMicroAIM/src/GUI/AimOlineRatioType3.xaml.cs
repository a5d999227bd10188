/*
 * Code-behind for the AimOlineRatioType3 user control, whose constructor does nothing beyond
 * InitializeComponent loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimOnlineRatioType3.xaml
    /// </summary>
    public partial class AimOlineRatioType3 : UserControl
    {
        public AimOlineRatioType3()
        {
            InitializeComponent();
        }
    }
}
