/*
 * Sets up the AOTF2 pop-up by pairing an AOTFControl with an AOTF2ViewModel and AOTF2 data. The
 * view model's sub-devices come from the DeviceManager singleton. They are rebuilt, sub view
 * models first and connections second, at window setup and on every configuration change. They are
 * also rebuilt on microscope initialization state changes until the microscope is initialized, if
 * it was not yet initialized at setup.
 */
using System;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Mtb.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Windows
{
    [WindowAttribute("MTBAOTF2", false)]
    public class AOTF2Popup : Devices.Windows.DeviceElementWindow
    { 
        public override void InitializeWindow()
        {
            this.Control = new AOTFControl();
            Control.Uid = "AOTF2_AOTF2Popup_WindowUid";
            AOTF2ViewModel viewModel = new AOTF2ViewModel();
            // Sub view models must exist before ConnectSubDevices runs; both handlers below keep
            // the same order.
            viewModel.InitializeSubViewModels();
            viewModel.ConnectSubDevices(DeviceManager.Instance);

            ViewModel = viewModel;
            Attach(new AOTF2());

            // Subscribes only while initialization is pending, since an initialized microscope was
            // already connected above.
            if (!DeviceManager.Instance.IsMicroscopeInitialized)
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged += new EventHandler<Zenlelio.Micro.EventArgs<bool>>(DeviceManager_MicroscopeInitializationStateChanged);
            }

            base.InitializeWindow();
        }

        public override void Attach(object data)
        {
            Attach<AOTF2>(data);
        }

        protected override void Device_ConfigurationChanged(object sender, EventArgs e)
        {
            AOTF2ViewModel viewModel = ViewModel as AOTF2ViewModel;
            if (viewModel != null)
            {
                viewModel.InitializeSubViewModels();
                viewModel.ConnectSubDevices(DeviceManager.Instance);
            }

            base.Device_ConfigurationChanged(sender, e);
        }

        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
        {
            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged -= new EventHandler<Zenlelio.Micro.EventArgs<bool>>(DeviceManager_MicroscopeInitializationStateChanged);
            }
            AOTF2ViewModel viewModel = ViewModel as AOTF2ViewModel;
            if (viewModel != null)
            {
                viewModel.InitializeSubViewModels();
                viewModel.ConnectSubDevices(DeviceManager.Instance);
            }

            // Runs even when the cast yields null, so visuals are refreshed on every state change
            // received.
            SetDeviceDependentVisuals();
        }
    }
}
