/*
 * Code-behind for the sample holder illumination calibration panel. After loading its XAML, the
 * control registers itself with the shared ObjectObserver, but only when that observer's
 * TrackUIElements flag is set.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Resources.Icons;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    #region SampleHolderIlluminationSetupCalibrationControl

    public partial class SampleHolderIlluminationSetupCalibrationControl : ExtendedUserControl
    {
        #region ctor

        public SampleHolderIlluminationSetupCalibrationControl()
        {
            InitializeComponent();            
            // The flag is read once during construction, so changing it later does not affect
            // controls that have already been built.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                // Registration comes after InitializeComponent, so the observer receives a control
                // whose element tree is already built.
                ObjectObserver.Instance.Register(this);
            }
        }
        #endregion
    }        

    #endregion
}
