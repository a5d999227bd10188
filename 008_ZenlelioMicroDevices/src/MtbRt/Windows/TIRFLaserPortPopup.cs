/*
 * Builds the pop-up window for the TIRF laser port. It creates the laser port control and view
 * model, connects the view model's sub view models to devices from DeviceManager.Instance, then
 * attaches a TIRFLaserPort and fills the window's name, headline, icon and flags from that device.
 * Later, a device configuration change or a microscope start-up change rebuilds and reconnects the
 * sub view models and refreshes the device-dependent visuals.
 */
using System;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.MtbRt.ViewModels;
using Zenlelio.Micro.Devices.MtbRt.Controls;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Devices.Windows;

namespace Zenlelio.Micro.Devices.MtbRt.Windows
{
    [Window("MTBTIRFLaserPort", false)]
    public class TIRFLaserPortPopup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            this.Control = new LaserPortControl();
            this.Control.Uid = "LaserPort_LaserPortPopup_WindowUid";
            TIRFLaserPortViewModel tirfLaserPortViewModel = new TIRFLaserPortViewModel();
            tirfLaserPortViewModel.InitializeSubViewModels();
            tirfLaserPortViewModel.ConnectSubDevices(DeviceManager.Instance);
            this.ViewModel = tirfLaserPortViewModel;
            // ViewModel must be assigned before Attach, because Attach does nothing while
            // ViewModel is null, and the lines after it read ViewModel.Device, which Attach sets.
            Attach(new TIRFLaserPort());
            base.DataContext = this.ViewModel;
            base.Name = this.ViewModel.Device.ComponentId.Id;
            base.Content = this.Control;
            base.Description = this.ViewModel.LightPathButtonInformation.PopupHeadline;
            base.AdvancedModeVisibility = this.ViewModel.LightPathButtonInformation.AdvancedModeVisibility;
            base.IsManualWarningShown = this.ViewModel.LightPathButtonInformation.ShowManualWarningMessage;
            // With no icons IconSource is left unchanged; otherwise the first icon, index 0, is
            // used.
            if (this.ViewModel.LightPathButtonInformation.GetIconCount() > 0)
            {
                base.IconSource = this.ViewModel.LightPathButtonInformation.GetIcon(0);
            }
            // The handler ignores the bool payload and always rebuilds sub view models and
            // visuals.
            DeviceManager.Instance.MicroscopeInitializationStateChanged += new EventHandler<Zenlelio.Micro.EventArgs<bool>>(this.DeviceManager_MicroscopeInitializationStateChanged);
            this.Closed += (sender, e) => DeviceManager.Instance.MicroscopeInitializationStateChanged -= new EventHandler<Zenlelio.Micro.EventArgs<bool>>(this.DeviceManager_MicroscopeInitializationStateChanged);
        }

        /// <summary>
        /// Accepts only a TIRFLaserPort; any other object, including null, throws. A TIRFLaserPort
        /// passed while ViewModel is null is ignored without error.
        /// </summary>
        public override void Attach(object data)
        {
            TIRFLaserPort tIRFLaserPort = data as TIRFLaserPort;
            if (tIRFLaserPort != null)
            {
                if (this.ViewModel != null)
                {
                    if (this.ViewModel.Device != null)
                    {
                        // Unsubscribing from the previous device first keeps a re-attach from
                        // leaving this handler on both devices.
                        this.ViewModel.Device.ConfigurationChanged -= new EventHandler<EventArgs>(this.Device_ConfigurationChanged);
                    }
                    tIRFLaserPort.ConnectComplete();
                    tIRFLaserPort.ConfigurationChanged += new EventHandler<EventArgs>(this.Device_ConfigurationChanged);
                    this.ViewModel.Device = tIRFLaserPort;
                    base.SetDeviceDependentVisuals();
                    return;
                }
            }
            else
            {
                throw new InvalidOperationException("The given object " + data + " is not of the correct type needed for this window.");
            }
        }

        /// <summary>
        /// Rebuilds and reconnects the sub view models, then passes the event to the base handler;
        /// for a view model that is not a LaserPortViewModel only the base handler runs.
        /// </summary>
        protected override void Device_ConfigurationChanged(object sender, EventArgs e)
        {
            LaserPortViewModel laserPortViewModel = this.ViewModel as LaserPortViewModel;
            if (laserPortViewModel != null)
            {
                laserPortViewModel.InitializeSubViewModels();
                laserPortViewModel.ConnectSubDevices(DeviceManager.Instance);
            }
            base.Device_ConfigurationChanged(sender, e);
        }

        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
        {
            LaserPortViewModel laserPortViewModel = this.ViewModel as LaserPortViewModel;
            if (laserPortViewModel != null)
            {
                laserPortViewModel.InitializeSubViewModels();
                laserPortViewModel.ConnectSubDevices(DeviceManager.Instance);
            }
            base.SetDeviceDependentVisuals();
        }
    }
}
