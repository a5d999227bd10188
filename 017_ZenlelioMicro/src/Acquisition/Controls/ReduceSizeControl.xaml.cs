/*
 * Code-behind for the size reduction control, flagged as supporting advanced mode; its constructor
 * only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ReduceSizeControl.xaml
    /// </summary>
    [Zenlelio.Micro.Reflection.SupportsAdvancedMode(true)]
    public partial class ReduceSizeControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public ReduceSizeControl()
        {
            this.InitializeComponent();
        }
    }
}
