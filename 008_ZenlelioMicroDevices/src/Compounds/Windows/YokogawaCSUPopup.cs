/*
 * Builds the popup window for the spinning-disk confocal unit and connects it to a new YokogawaCSU
 * device. InitializeWindow creates the control and a compound view model, and fills in one
 * sub-view-model for each sub-device that reports itself available. It then attaches the device
 * and copies headline, icon and visibility settings from the view model's light-path information
 * onto the window. Attach moves the ConfigurationChanged subscription from the old device to the
 * new one. Each configuration change rebuilds the sub-view-models before the base handler runs.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Devices.Windows;
using Zenlelio.Micro.Devices.Yokogawa;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Compounds.Windows
{
    [Window("CSUControl", false)]
    public class YokogawaCSUPopup : DeviceElementWindow
    {
        public override void InitializeWindow()
        {
            Control = new Zenlelio.Micro.Devices.Compounds.Controls.YokogawaCSUControl
            {
                Uid = "YokogawaCSU_YokogawaCSUPopup_WindowUid"
            };

            // Sub-view-models are filled before the view model is assigned, so the control never
            // binds to a view model that is only partly built.
            var viewModel = new Zenlelio.Micro.Devices.Compounds.ViewModels.YokogawaCSUViewModel();
            YokogawaCSUPopup.InitializeSubViewModels(viewModel);
            // ViewModel must be assigned before Attach, because Attach does nothing while
            // ViewModel is null. Without this, Device would stay null and the Name assignment
            // below would fail.
            ViewModel = viewModel;

            Attach(new YokogawaCSU());

            DataContext = ViewModel;
            // This relies on Attach having just set ViewModel.Device.
            Name = ViewModel.Device.ComponentId.Id;
            Content = Control;
            Description = ViewModel.LightPathButtonInformation.PopupHeadline;
            AdvancedModeVisibility = ViewModel.LightPathButtonInformation.AdvancedModeVisibility;
            IsManualWarningShown = ViewModel.LightPathButtonInformation.ShowManualWarningMessage;

            // The icon is taken only when at least one exists, so a device without icons keeps the
            // window's existing IconSource instead of failing on index 0.
            if (ViewModel.LightPathButtonInformation.GetIconCount() > 0)
            {
                IconSource = ViewModel.LightPathButtonInformation.GetIcon(0);
            }
        }

        /// <summary>
        /// Accepts only a YokogawaCSU instance and throws InvalidOperationException for any other
        /// type. If ViewModel is still null, a valid device is silently ignored.
        /// </summary>
        public override void Attach(object data)
        {
            // Here you convert the parameter passed to the window (if window was attached via this device instance) into
            // a new object, you can guarantee will always be of the type you expect.
            var csuDevice = data as YokogawaCSU;

            if (csuDevice != null)
            {
                if (ViewModel != null)
                {
                    // Unregister from the previous device
                    if (ViewModel.Device != null)
                    {
                        // Unsubscribing first keeps the window from reacting to configuration
                        // changes of a device it no longer shows, and stops repeated Attach calls
                        // from stacking up handlers.
                        ViewModel.Device.ConfigurationChanged -= Device_ConfigurationChanged;
                    }

                    // The device is completed before it is subscribed and assigned, so the view
                    // model only ever sees a connected device.
                    csuDevice.ConnectComplete();
                    csuDevice.ConfigurationChanged += Device_ConfigurationChanged;

                    ViewModel.Device = csuDevice;

                    SetDeviceDependentVisuals();
                }
            }
            else
            {
                throw new InvalidOperationException("The given object " + data.ToString() + " is not of the correct type needed for this window.");
            }
        }

        /// <summary>
        /// Creates each of the six sub-devices anew, connects it, and wraps it in its view model
        /// only if its configuration reports it as available. An unavailable sub-device leaves the
        /// matching view model property as it was; Device_ConfigurationChanged clears all six
        /// first, so on a rebuild it stays null.
        /// A null view model makes the method return without creating any device.
        /// </summary>
        private static void InitializeSubViewModels(Zenlelio.Micro.Devices.Compounds.ViewModels.YokogawaCSUViewModel yokogawaCSUViewModel)
        {
            if (yokogawaCSUViewModel == null)
            {
                return;
            }

            var shutter = new Mtb.YokogawaCSUShutter();
            shutter.ConnectComplete();
            // Availability can only be read after ConnectComplete, so the check has to follow that
            // call.
            if (shutter.Configuration.IsAvailable)
            {
                var shutterViewModel = new Zenlelio.Micro.Devices.Mtb.ViewModels.YokogawaCSUShutterViewModel();
                shutterViewModel.Device = shutter;
                yokogawaCSUViewModel.Shutter = shutterViewModel;
            }

            var spinningdisk = new Mtb.YokogawaCSUSpinningDisk();
            spinningdisk.ConnectComplete();
            if (spinningdisk.Configuration.IsAvailable)
            {
                var spinningDiskViewModel = new Zenlelio.Micro.Devices.Mtb.ViewModels.YokogawaCSUSpinningDiskViewModel();
                spinningDiskViewModel.Device = spinningdisk;
                yokogawaCSUViewModel.SpinningDisk = spinningDiskViewModel;
            }

            var dichroicChanger = new Mtb.YokogawaCSUDichroicChanger();
            dichroicChanger.ConnectComplete();
            if (dichroicChanger.Configuration.IsAvailable)
            {
                var dichroicChangerViewModel = new Zenlelio.Micro.Devices.Mtb.ViewModels.YokogawaCSUDichroicChangerViewModel();
                dichroicChangerViewModel.Device = dichroicChanger;
                yokogawaCSUViewModel.DichroicChanger = dichroicChangerViewModel;
            }

            var filterChangerLeft = new Mtb.YokogawaCSUFilterChangerLeft();
            filterChangerLeft.ConnectComplete();
            if (filterChangerLeft.Configuration.IsAvailable)
            {
                var filterChangerLeftViewModel = new Zenlelio.Micro.Devices.Mtb.ViewModels.YokogawaCSUFilterChangerLeftViewModel();
                filterChangerLeftViewModel.Device = filterChangerLeft;
                yokogawaCSUViewModel.FilterChangerLeft = filterChangerLeftViewModel;
            }

            var filterChangerTop = new Mtb.YokogawaCSUFilterChangerTop();
            filterChangerTop.ConnectComplete();
            if (filterChangerTop.Configuration.IsAvailable)
            {
                var filterChangerTopViewModel = new Zenlelio.Micro.Devices.Mtb.ViewModels.YokogawaCSUFilterChangerTopViewModel();
                filterChangerTopViewModel.Device = filterChangerTop;
                yokogawaCSUViewModel.FilterChangerTop = filterChangerTopViewModel;
            }

            var portChanger = new Mtb.YokogawaCSUPortChanger();
            portChanger.ConnectComplete();
            if (portChanger.Configuration.IsAvailable)
            {
                var portChangerViewModel = new Zenlelio.Micro.Devices.Mtb.ViewModels.YokogawaCSUPortChangerViewModel();
                portChangerViewModel.Device = portChanger;
                yokogawaCSUViewModel.PortChanger = portChangerViewModel;
            }
        }

        protected override void Device_ConfigurationChanged(object sender, EventArgs e)
        {
            // Sub-view-models are rebuilt before the base handler runs, so any base refresh sees
            // the new set. If ViewModel is not a YokogawaCSUViewModel, the cast yields null and
            // the rebuild is skipped.
            var csuViewModel = ViewModel as Zenlelio.Micro.Devices.Compounds.ViewModels.YokogawaCSUViewModel;
            if (csuViewModel != null)
            {
                csuViewModel.Shutter = null;
                csuViewModel.SpinningDisk = null;
                csuViewModel.DichroicChanger = null;
                csuViewModel.FilterChangerLeft = null;
                csuViewModel.FilterChangerTop = null;
                csuViewModel.PortChanger = null;
            }

            InitializeSubViewModels(csuViewModel);

            base.Device_ConfigurationChanged(sender, e);
        }
    }
}
