/*
 * Code-behind for the live scan settings control; the constructor just loads the XAML layout
 * defined in markup.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for LiveScanControl.xaml
    /// </summary>
    public partial class LiveScanControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public LiveScanControl()
        {
            this.InitializeComponent();
        }
    }
}
