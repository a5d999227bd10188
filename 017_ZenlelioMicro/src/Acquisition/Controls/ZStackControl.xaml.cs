/*
 * Code-behind for the z-stack user control: the constructor only loads the XAML layout, leaving
 * all behaviour to markup and bindings.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ZStackControl.xaml
    /// </summary>
    [Zenlelio.Micro.Reflection.SupportsAdvancedMode(true)]
    public partial class ZStackControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public ZStackControl()
        {
            InitializeComponent();
        }
    }
}
