/*
 * Axis view models for camera adapter adjusters. Four subclasses are registered under different
 * DeviceViewModel keys, and all share this light-path button setup and the micrometre header.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;



namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    public class CameraAdapterAdjustViewModel : AxisViewModel
    {
        #region Device


        /// <summary>
        /// Getter-only, so this type exposes no setter for Device; the cast throws if the stored
        /// device is not a CameraAdapterAdjust.
        /// </summary>
        public new CameraAdapterAdjust Device
        {
            get { return ( CameraAdapterAdjust ) base.Device; }
        }


        #endregion Device

        /// <summary>
        /// Uses the same format as AxisViewModel: two decimals followed by µm.
        /// </summary>
        public override string Header
        {
            get { return string.Format ( "{0:F2} µm", ActualPosition ); }
        }

        /// <summary>
        /// Sets the button to Advanced behaviour, opening ServoStopControl, with the side-port icon
        /// and its popup headline.
        /// </summary>
        protected override void InitializeLightPathButtonInformation ()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = Devices.ViewModels.LightPathButtonBehaviour.Advanced;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ServoStopControl";
            LightPathButtonInformation.AddIconSource ( "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightSidePortRight" );
            LightPathButtonInformation.PopupHeadline = "CameraAdapterAdjust";
        }
    }

    /// <summary>
    /// The four subclasses add no members; they differ only in the DeviceViewModel key that maps a
    /// device to them.
    /// </summary>
    [DeviceViewModel ( @"MTBCameraAdapterFocusAdjust" )]
    public class CameraAdapterFocusAdjustViewModel : CameraAdapterAdjustViewModel
    {
    }

    [DeviceViewModel ( @"MTBCameraAdapterXAdjust" )]
    public class CameraAdapterXAdjustViewModel : CameraAdapterAdjustViewModel
    {
    }

    [DeviceViewModel ( @"MTBCameraAdapterYAdjust" )]
    public class CameraAdapterYAdjustViewModel : CameraAdapterAdjustViewModel
    {
    }

    [DeviceViewModel ( @"MTBCameraAdapterPhiAdjust" )]
    public class CameraAdapterPhiAdjustViewModel : CameraAdapterAdjustViewModel
    {
    }
}
