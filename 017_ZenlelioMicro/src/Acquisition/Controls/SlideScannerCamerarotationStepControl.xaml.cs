/*
 * Code-behind for a step showing one label, rot; the class spells CameraRotation with a capital R,
 * unlike the file name, and the XAML x:Class matches the class.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SlideScannerCamerarotationStepControl.xaml
    /// </summary>
    public partial class SlideScannerCameraRotationStepControl : ExtendedUserControl
    {

        public SlideScannerCameraRotationStepControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }



    }
}
