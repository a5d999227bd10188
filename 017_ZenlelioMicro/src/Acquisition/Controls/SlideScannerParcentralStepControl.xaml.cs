/*
 * Code-behind for a step labelling OpticName1, StageX, StageY, Dx and Dy; its class name differs
 * from the file name, and the XAML x:Class must keep matching the class.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SlideScannerParcentralStepControl.xaml
    /// </summary>
    public partial class SlideScannerCalibrationParcentralStepControl : ExtendedUserControl
    {

        public SlideScannerCalibrationParcentralStepControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }



    }
}
