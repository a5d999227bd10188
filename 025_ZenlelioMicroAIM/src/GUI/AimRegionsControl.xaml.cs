/*
 * Code-behind for a user control with ZisSupportsInfo, ZisIcon, ZisSupportsAdvancedMode and
 * ZisSupportsEnabled attributes that loads its XAML and can pass its DataContext to another
 * element.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimRegionsControl.xaml
    /// </summary>
    [ZisSupportsInfo(false), ZisIcon(typeof(ToolheaderBleaching)), ZisSupportsAdvancedMode(true), ZisSupportsEnabled(true)]
    public partial class AimRegionsControl : UserControl
    {
        public AimRegionsControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Assigns this control's DataContext to the sender; the cast requires the sender to be a
        /// UserControl, so any other element type raises InvalidCastException.
        /// </summary>
        public void OnGridLoaded(object sender, RoutedEventArgs e)
        {
            ((UserControl)sender).DataContext = this.DataContext;
        }
    }
}
