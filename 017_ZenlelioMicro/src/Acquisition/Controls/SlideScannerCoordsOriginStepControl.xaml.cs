/*
 * Code-behind for a step laying out paired labels for three preview points and three scan points;
 * the constructor loads that layout, then registers with ObjectObserver.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SlideScannerCoordsOriginStepControl.xaml
    /// </summary>
    public partial class SlideScannerCoordsOriginStepControl : ExtendedUserControl
    {

        public SlideScannerCoordsOriginStepControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }



    }
}
