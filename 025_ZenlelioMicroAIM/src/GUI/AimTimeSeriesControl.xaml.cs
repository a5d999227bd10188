/*
 * Code-behind for a WPF user control whose constructor loads its XAML layout. Class attributes
 * attach metadata to the type: two flags set to true, one set to false, and an icon type.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimTimeSeriesControl.xaml
    /// </summary>
    [ZisSupportsEnabled(true)]
    [ZisSupportsAdvancedMode(true)]
    [ZisIcon(typeof(ToolheaderTimeSeries))]
    [ZisSupportsInfo(false)]
    public partial class AimTimeSeriesControl : UserControl
    {
        public AimTimeSeriesControl()
        {
            this.InitializeComponent();
        }
    }
}
