/*
 * Hosts the laser module control in a device window. InitializeWindow builds and connects the
 * module view model's sub view models, then attaches a new LaserModule. Only after that does it
 * read the window name, headline, icon and mode flags from the view model. Both a configuration
 * change of the attached module and a change in the microscope's initialization state rebuild and
 * reconnect the sub view models and then refresh the device-dependent visuals.
 */
using System;
using System.Windows;

using Zenlelio.Micro.Devices.MtbRt.Controls;
using Zenlelio.Micro.Devices.MtbRt.ViewModels;
using Zenlelio.Micro.Devices.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.MtbRt.Windows
{
    /// <summary>
    /// Popup for the LaserModule device.
    /// </summary>
    [Window("MTBLaserModule", false)]
    public class LaserModulePopup : DeviceElementWindow
    {
        /// <summary>
        /// This method is called before the window is shown and everything has been attached to it.
        /// This method is not called before the first Show or ShowDialog. It is only called before the window is shown after other properties have been attached. All view model initialization must be done here.
        /// </summary>
        public override void InitializeWindow()
        {
            // ControlCreationScope initialization shall be there
            this.Control = new LaserModuleControl();
            this.Control.Uid = "RTLaserModule_LaserModulePopup_WindowUid";

            // Sub view models are built and connected before the view model is assigned to the
            // window.
            LaserModuleViewModel viewModel = new LaserModuleViewModel();
            viewModel.InitializeSubViewModels();
            viewModel.ConnectSubDevices(DeviceManager.Instance);
            this.ViewModel = viewModel;

            // Must follow the ViewModel assignment: with no view model, Attach ignores the device.
            // The Name set below also reads the attached device's component id.
            this.Attach(new LaserModule());

            this.DataContext = this.ViewModel;
            this.Name = this.ViewModel.Device.ComponentId.Id;
            this.Content = this.Control;

            this.Description = this.ViewModel.LightPathButtonInformation.PopupHeadline;
            this.AdvancedModeVisibility = this.ViewModel.LightPathButtonInformation.AdvancedModeVisibility;
            this.IsManualWarningShown = this.ViewModel.LightPathButtonInformation.ShowManualWarningMessage;
            // Only the first icon is used; with no icons, the window keeps its current icon
            // source.
            if (this.ViewModel.LightPathButtonInformation.GetIconCount() > 0)
            {
                this.IconSource = this.ViewModel.LightPathButtonInformation.GetIcon(0);
            }

            // Keeps the module's sub view models in step with the microscope whenever its
            // initialization state changes.
            DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManager_MicroscopeInitializationStateChanged;
            this.Closed += (sender, e) => DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManager_MicroscopeInitializationStateChanged;
        }

        /// <summary>
        /// Attaches a component to the window. After connection the visuals are adjusted. Needs not to be overwritten for subclasses.
        /// </summary>
        /// <param name="data">Data packed into an object. It has to be one of the types that are supported by the window. See also the remarks.</param>
        public override void Attach(object data)
        {
            // Anything but a LaserModule, null included, goes to the exception below. A matching
            // device with no view model yet is neither connected nor stored.
            LaserModule newDeviceComponent = data as LaserModule;
            if (newDeviceComponent != null)
            {
                if (this.ViewModel != null)
                {
                    if (this.ViewModel.Device != null)
                    {
                        // Unhooks the previous module first, so configuration changes of a
                        // replaced module no longer rebuild this window.
                        this.ViewModel.Device.ConfigurationChanged -= new EventHandler<EventArgs>(this.Device_ConfigurationChanged);
                    }

                    // The new module is connected before it is subscribed and before it reaches
                    // the view model, so on this path the view model only receives a connected
                    // device.
                    newDeviceComponent.ConnectComplete();
                    newDeviceComponent.ConfigurationChanged += new EventHandler<EventArgs>(this.Device_ConfigurationChanged);

                    this.ViewModel.Device = newDeviceComponent;

                    this.SetDeviceDependentVisuals();
                }
            }
            else
            {
                throw new InvalidOperationException("The given object " + data + " is not of the correct type needed for this window.");
            }
        }

        /// <summary>Is called when the configuration is changed.</summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected override void Device_ConfigurationChanged(object sender, EventArgs e)
        {
            // Unlike the port popups, this handler refreshes the device-dependent visuals itself
            // and does not call the base handler. A view model of another type only gets the
            // refresh.
            LaserModuleViewModel viewModel = this.ViewModel as LaserModuleViewModel;
            if (viewModel != null)
            {
                viewModel.InitializeSubViewModels();
                viewModel.ConnectSubDevices(DeviceManager.Instance);
            }

            this.SetDeviceDependentVisuals();
        }

        /// <summary>
        /// Called when Microscope changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
        {
            // Same rebuild and refresh as for a configuration change.
            LaserModuleViewModel viewModel = this.ViewModel as LaserModuleViewModel;
            if (viewModel != null)
            {
                viewModel.InitializeSubViewModels();
                viewModel.ConnectSubDevices(DeviceManager.Instance);
            }

            this.SetDeviceDependentVisuals();
        }
    }
}
