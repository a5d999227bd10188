/*
 * Hosts the laser port control for a FRAPLaserPort in a device window. InitializeWindow builds and
 * connects the view model's sub view models, then attaches a new FRAPLaserPort. Only after that
 * does it read the window name, headline, icon and mode flags from the view model. A configuration
 * change of the attached device rebuilds and reconnects the sub view models before the base
 * handler runs. A change in the microscope's initialization state does the same before the
 * device-dependent visuals are refreshed.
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
    /// Popup for the LaserPort device.
    /// </summary>
    [Window("MTBFRAPLaserPort", false)]
    public class FRAPLaserPortPopup : DeviceElementWindow
    {
        /// <summary>
        /// This method is called before the window is shown and everything has been attached to it.
        /// This method is not called before the first Show or ShowDialog. It is only called before the window is shown after other properties have been attached. All view model initialization must be done here.
        /// </summary>
        public override void InitializeWindow()
        {
            // ControlCreationScope initialization shall be there
            this.Control = new LaserPortControl();
            this.Control.Uid = "LaserPort_LaserPortPopup_WindowUid";

            // Sub view models are built and connected before the view model is assigned to the
            // window.
            FRAPLaserPortViewModel viewModel = new FRAPLaserPortViewModel();
            viewModel.InitializeSubViewModels();
            viewModel.ConnectSubDevices(DeviceManager.Instance);
            this.ViewModel = viewModel;

            // Must follow the ViewModel assignment: with no view model, Attach ignores the device.
            // The Name set below also reads the attached device's component id.
            this.Attach(new FRAPLaserPort());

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

            // Keeps the port's lines in step with the microscope whenever its initialization state
            // changes.
            DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManager_MicroscopeInitializationStateChanged;
            this.Closed += (sender, e) => DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManager_MicroscopeInitializationStateChanged;
        }

        /// <summary>
        /// Attaches a component to the window. After connection the visuals are adjusted. Needs not to be overwritten for subclasses.
        /// </summary>
        /// <param name="data">Data packed into an object. It has to be one of the types that are supported by the window. See also the remarks.</param>
        public override void Attach(object data)
        {
            // Anything but a FRAPLaserPort, null included, goes to the exception below. A matching
            // device with no view model yet is neither connected nor stored.
            FRAPLaserPort newDeviceComponent = data as FRAPLaserPort;
            if (newDeviceComponent != null)
            {
                if (this.ViewModel != null)
                {
                    if (this.ViewModel.Device != null)
                    {
                        // Unhooks the previous device first, so configuration changes of a
                        // replaced device no longer rebuild this window.
                        this.ViewModel.Device.ConfigurationChanged -= new EventHandler<EventArgs>(this.Device_ConfigurationChanged);
                    }

                    // The new device is connected before it is subscribed and before it reaches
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
            // Rebuilds before the base handler so the base works with the new sub view models. A
            // view model of another type gets only the base behaviour.
            LaserPortViewModel viewModel = this.ViewModel as LaserPortViewModel;
            if (viewModel != null)
            {
                viewModel.InitializeSubViewModels();
                viewModel.ConnectSubDevices(DeviceManager.Instance);
            }

            base.Device_ConfigurationChanged(sender, e);
        }

        /// <summary>
        /// Called when Microscope changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
        {
            // Same rebuild as for a configuration change, followed by a refresh of the
            // device-dependent visuals.
            LaserPortViewModel viewModel = this.ViewModel as LaserPortViewModel;
            if (viewModel != null)
            {
                viewModel.InitializeSubViewModels();
                viewModel.ConnectSubDevices(DeviceManager.Instance);
            }

            this.SetDeviceDependentVisuals();
        }
    }
}
