/*
 * Code-behind for a user control with ZisIcon, ZisSupportsInfo and ZisSupportsAdvancedMode
 * attributes that loads its XAML and can pass its DataContext to another element.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimIlluminationControl.xaml
    /// </summary>
    [ZisIcon(typeof(ToolheaderIlluminationSetup))]
    [ZisSupportsInfo(false)]
    [ZisSupportsAdvancedMode(true)]
    public partial class AimIlluminationControl : UserControl
    {
        public AimIlluminationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies this control's DataContext onto the sender as a local value; the sender must be a
        /// FrameworkElement or the cast throws InvalidCastException.
        /// </summary>
        public void OnGridLoaded( object sender, RoutedEventArgs e )
        {
            ((FrameworkElement)sender).DataContext = this.DataContext;
        }
    }
}
