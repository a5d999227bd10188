/*
 * Exposes the enabled state of the coupled zoom device to a toggle in the CoupledZoomControl
 * popup. A user change is written to the device object, announced to bindings, and then pushed to
 * the hardware through ApplyDevice. The light-path button uses the magnification-lens icon.
 */
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Represents the CoupledZoom view model
    /// </summary>
    [DeviceViewModel("MTBCoupledZoom")]
    public class CoupledZoomViewModel : LightPathDeviceViewModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the device
        /// </summary>
        public CoupledZoom Device
        {
            get => (CoupledZoom)base.Device;

            set => base.Device = value;
        }

        /// <summary>
        /// Gets or sets whether the coupled zoom is enabled.
        /// </summary>
        public bool IsEnabled
        {
            // Reads straight from the device, so the value shown is whatever the device object
            // currently holds.
            get => Device.IsEnabled;

            set
            {
                // Acts only on a real change, so binding the same value back neither notifies nor
                // applies again.
                if (Device.IsEnabled != value)
                {
                    Device.IsEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                    // Applies after the notification, so bindings already show the requested state
                    // while the device is being updated.
                    ApplyDevice(false);
                }
            }
        }

        #endregion Properties

        #region ViewModelBase

        /// <summary>
        /// Initializes the light path button information (icons, toggle buttons, etc.).
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OwnButton;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.CoupledZoomControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightMagnificationLens");
            LightPathButtonInformation.PopupHeadline = "Coupled Zoom";
        }

        #endregion ViewModelBase
    }
}
