/*
 * Popup window for the first AOTF. It creates the AOTF control and view model, builds and connects
 * the view model's sub view models, and attaches the AOTF1 device. The sub view models are rebuilt
 * and reconnected whenever the device configuration changes. If the microscope was not yet
 * initialized when the window opened, they are also rebuilt when its initialization state changes,
 * until it is initialized.
 */
namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Zenlelio.Micro.Localization;
    using Devices.Mtb.Controls;
    using Devices.Mtb.ViewModels;
    using Devices.Windows;
    using Reflection;
    using Utilities;

    [Window("MTBAOTF1", false)]
    public class AOTF1Popup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            this.Control = new AOTFControl { Uid = "AOTF1_AOTF1Popup_WindowUid" };
            var viewModel = new AOTF1ViewModel();
            // Sub view models must exist before the sub devices are connected. Both handlers below
            // repeat the same pair in the same order.
            viewModel.InitializeSubViewModels();
            viewModel.ConnectSubDevices(DeviceManager.Instance);
            this.ViewModel = viewModel;
            this.Attach(new AOTF1());

            // The window subscribes only when the microscope is not yet initialized; otherwise the
            // connection made above is the only one.
            if (!DeviceManager.Instance.IsMicroscopeInitialized)
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManager_MicroscopeInitializationStateChanged;
            }

            // Base initialization runs last, after the control, view model and device are in
            // place.
            base.InitializeWindow();
        }

        public override void Attach(object data)
        {
            // Forwards to the generic overload typed on AOTF1.
            this.Attach<AOTF1>(data);
        }

        protected override void Device_ConfigurationChanged(object sender, EventArgs e)
        {
            var viewModel = this.ViewModel as AOTF1ViewModel;

            if (viewModel != null)
            {
                viewModel.InitializeSubViewModels();
                viewModel.ConnectSubDevices(DeviceManager.Instance);
            }

            // The view model is rebuilt before the base handler runs.
            base.Device_ConfigurationChanged(sender, e);
        }

        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
        {
            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManager_MicroscopeInitializationStateChanged;
            }

            var viewModel = this.ViewModel as AOTF1ViewModel;

            if (viewModel != null)
            {
                viewModel.InitializeSubViewModels();
                viewModel.ConnectSubDevices(DeviceManager.Instance);
            }

            // After reconnecting, the visuals that depend on the device are refreshed.
            this.SetDeviceDependentVisuals();
        }
    }
}
