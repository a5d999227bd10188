/*
 * Code-behind for a step whose XAML shows the labels ScaleX, ScaleY and phi; the constructor loads
 * that layout and registers with ObjectObserver.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SlideScannerFinishStepControl.xaml
    /// </summary>
    public partial class SlideScannerFinishStepControl : ExtendedUserControl
    {

        public SlideScannerFinishStepControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }



    }
}
