/*
 * Controls the laser port for total internal reflection illumination, with six fixed laser lines,
 * and adds a slider for the illumination angle when the microscope has one. The slider view model
 * is created in AfterConnectLogic and reset each time. It is connected only if the microscope
 * reports the slider's component; otherwise its device is dropped and IsTIRFAvailable stays false,
 * which hides the slider controls. While the slider is available, it is activated and forced along
 * with the port, and it is added to the forced-activated devices when this port is selected. It
 * also forwards its property changes under a "TIRFSlider_" prefix until Dispose removes that
 * forwarding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.MtbRt.ViewModels
{
    /// <summary>
    /// Display and control view model fpr TIRFLaserPort.
    /// </summary>
    [DeviceViewModel("MTBTIRFLaserPort")]
    [PlugIn("DirectDevice", "MTBTIRFLaserPort")]
    public class TIRFLaserPortViewModel : LaserPortViewModel
    {
        #region Class members

        /// <summary>
        /// Laser line locations for TIRF laser port.
        /// </summary>
        private static List<string> laserLineLocations = new List<string>
                                {
                                    "MTBTIRFLaserLine1",
                                    "MTBTIRFLaserLine2",
                                    "MTBTIRFLaserLine3",
                                    "MTBTIRFLaserLine4",
                                    "MTBTIRFLaserLine5",
                                    "MTBTIRFLaserLine6"
                                };

        /// <summary>
        /// The TIRF slider view model.
        /// </summary>
        private TIRFSliderViewModel tirfSliderViewModel;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a list of all laser line locations.
        /// </summary>
        /// <value>The laser line locations.</value>
        public override List<string> LaserLineLocations
        {
            get
            {
                // Returns the shared static list itself, so a caller that changes it changes it
                // for every instance.
                return laserLineLocations;
            }
        }

        /// <summary>
        /// Gets the name of this direct device.
        /// </summary>
        /// <value>Description given by the direct device.</value>
        public override string DirectDeviceDisplayName
        {
            get
            {
                return Localizer.Instance.GetString("RtLaserPortControl_DirectDeviceDisplayName_TIRF", "TIRF Lasers");
            }
        }

        /// <summary>
        /// Gets the direct device component id.
        /// </summary>
        /// <value>Component id of the direct device.</value>
        public override ComponentId DirectDeviceId
        {
            get
            {
                return ComponentIds.TIRFLaserPort;
            }
        }

        /// <summary>
        /// Gets the TIRFSlider view model.
        /// </summary>
        /// <value>The TIRF slider view model.</value>
        public TIRFSliderViewModel TIRFSliderViewModel
        {
            get
            {
                return this.tirfSliderViewModel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this TIRFSlider is available.
        /// </summary>
        public bool IsTIRFAvailable
        {
            get
            {
                // False until AfterConnectLogic has run, and false after it when the slider
                // component was not found, because the slider's device is then set to null. It is
                // also false while the device reports that it is not alive.
                return this.tirfSliderViewModel != null && this.tirfSliderViewModel.Device != null && this.tirfSliderViewModel.Device.IsAlive;
            }
        }

        #endregion

        #region RV Implementation

        /// <summary>
        /// Initializes all sub laser lines.
        /// </summary>
        protected override void InitializeSubViewModelsCore()
        {
            // Without a microscope instance, no lines are created and no change is raised.
            Microscope microscope = Microscope.Instance;

            if (microscope == null)
            {
                return;
            }

            this.CreateLaserLineAndViewModel(ComponentIds.TIRFLaserLine1, "TIRFLaserLine1", microscope);
            this.CreateLaserLineAndViewModel(ComponentIds.TIRFLaserLine2, "TIRFLaserLine2", microscope);
            this.CreateLaserLineAndViewModel(ComponentIds.TIRFLaserLine3, "TIRFLaserLine3", microscope);
            this.CreateLaserLineAndViewModel(ComponentIds.TIRFLaserLine4, "TIRFLaserLine4", microscope);
            this.CreateLaserLineAndViewModel(ComponentIds.TIRFLaserLine5, "TIRFLaserLine5", microscope);
            this.CreateLaserLineAndViewModel(ComponentIds.TIRFLaserLine6, "TIRFLaserLine6", microscope);

            // Raised once, after all six lines exist, so bindings see the complete set.
            this.RaiseAllPropertiesChanged();
        }
        #endregion

        #region public methods

        /// <summary>
        /// Fills the forced activated devices.
        /// </summary>
        /// <param name="selectedDirectDevice">The selected direct device.</param>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="otherDirectDevices">The other recently checked direct devices.</param>
        public override void FillForcedActivatedDevices(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
        {
            base.FillForcedActivatedDevices(selectedDirectDevice, deviceManager, otherDirectDevices);
            // Only a HardwareSetting carries the forced list; any other device manager gets the
            // base entries alone.
            HardwareSetting hardwareSetting = deviceManager as HardwareSetting;
            if (hardwareSetting != null)
            {
                if (selectedDirectDevice == this.DirectDeviceId)
                {
                    // The slider is added only when this port is the selected direct device and
                    // the slider is available. The Contains check keeps it in the list once,
                    // however often this runs.
                    if (this.IsTIRFAvailable && !hardwareSetting.ForcedActivatedDevices.Contains(ComponentIds.TIRFSlider))
                    {
                        hardwareSetting.ForcedActivatedDevices.Add(ComponentIds.TIRFSlider);
                    }
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The custom adaption for the activation.
        /// </summary>
        protected override void DoCustomAdaptionWhenActivated()
        {
            if (this.IsTIRFAvailable)
            {
                // The slider is forced and switched on together with the port. When it is
                // unavailable, the port activates alone.
                this.tirfSliderViewModel.IsActivationForced = true;
                this.tirfSliderViewModel.IsActivated = true;
            }
        }

        /// <summary>
        /// The custom adaption for the deactivation.
        /// </summary>
        protected override void DoCustomAdaptionWhenDeactivated()
        {
            if (this.IsTIRFAvailable)
            {
                // Mirrors activation: both flags are cleared when the port is deactivated.
                this.tirfSliderViewModel.IsActivationForced = false;
                this.tirfSliderViewModel.IsActivated = false;
            }
        }

        /// <summary>
        /// Releases unmanaged and the important managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> if disposing.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Removing the forwarding handler stops the slider view model from reaching this
                // disposed port through its event.
                if (this.tirfSliderViewModel != null)
                {
                    this.tirfSliderViewModel.PropertyChanged -= this.TIRFSliderViewModel_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Befores the TIRF foco slider view model logic.
        /// </summary>
        /// <param name="deviceManager">The device manager.</param>
        protected override void BeforeConnectLogic(IDeviceManager deviceManager)
        {
            // Adds nothing to the base; all slider setup happens after connecting.
            base.BeforeConnectLogic(deviceManager);
        }

        /// <summary>
        /// Afters the TIRF foco slider view model logic.
        /// </summary>
        /// <param name="deviceManager">The device manager.</param>
        protected override void AfterConnectLogic(IDeviceManager deviceManager)
        {
            base.AfterConnectLogic(deviceManager);

            // The slider view model and its device are created once and reused on every later
            // connect.
            if (this.tirfSliderViewModel == null)
            {
                this.tirfSliderViewModel = new TIRFSliderViewModel();
            }

            if (this.tirfSliderViewModel.Device == null)
            {
                this.tirfSliderViewModel.Device = new TIRFSlider();
            }

            // Each connect first switches the slider device on, then disconnects and resets it. It
            // therefore starts from the same state whether or not it is reconnected below.
            this.tirfSliderViewModel.Device.IsActivated = true;
            this.tirfSliderViewModel.Device.Disconnect();
            this.tirfSliderViewModel.Device.ResetParameters();

            // 1. if no microscope initialized there are nowhere devices.
            bool hasDevice = false;
            // hasDevice stays false when there is no microscope, no device manager, or no slider
            // component in the microscope.
            if (Microscope.Instance != null)
            {
                if (deviceManager != null)
                {
                    // 2. Does our Microscope have a TIRF slider device at all? Otherwise we also have to ignore it!
                    hasDevice = Microscope.Instance.HasDevice(this.tirfSliderViewModel.Device.ComponentId.Primary);
                    if (hasDevice)
                    {
                        // The forwarding handler is off while the device connects, so changes
                        // raised during ConnectComplete are not forwarded as routed changes. It is
                        // back on before the full refresh that follows.
                        this.BeforeTIRFSliderViewModelLogic();
                        this.tirfSliderViewModel.Device.ConnectComplete(deviceManager);
                        this.AfterTIRFSliderViewModelLogic();
                        this.tirfSliderViewModel.RaiseAllPropertiesChanged();
                    }
                }
            }

            if (!hasDevice)
            {
                // Dropping the device is what makes IsTIRFAvailable false. It also keeps the
                // activation and forcing logic away from an absent slider.
                this.tirfSliderViewModel.Device = null;
            }

            // Raised on every connect so the visibility binding on the added panel re-evaluates
            // IsTIRFAvailable.
            this.OnPropertyChanged("TIRFSliderViewModel");
            this.OnPropertyChanged("IsTIRFAvailable");
        }

        /// <summary>
        /// Adds the custom control to template.
        /// </summary>
        /// <param name="mainStackPanel">The main stack panel.</param>
        protected override void AddCustomControlToTemplate(FrameworkElementFactory mainStackPanel)
        {
            FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
            // The panel carries AdvancedContainer's advanced-mode flag and collapses while
            // IsTIRFAvailable is false.
            stackPanel.SetValue(AdvancedContainer.ShowAdvancedModeProperty, true);
            Binding readonlyBinding = new Binding("IsTIRFAvailable");
            readonlyBinding.Converter = ValueConverters.BoolToVisibilityCollapsed;
            stackPanel.SetBinding(UIElement.VisibilityProperty, readonlyBinding);
            mainStackPanel.AppendChild(stackPanel);

            FrameworkElementFactory checkBoxFactory = new FrameworkElementFactory(typeof(CheckBox));
            checkBoxFactory.SetValue(ContentControl.ContentProperty, Localizer.Instance.GetGroupedString("MultiTrackControl", "SeparateTIRFAngle", "Separate TIRF Angle and Section for all Channels"));
            Binding checkBoxBinding = new Binding();
            // The binding goes through the element named thisTrackDeviceControl, so the template
            // only works inside a control with that name. Because the value is inverted, a checked
            // box stands for IsTIRFAngleSynchronized being false.
            checkBoxBinding.ElementName = "thisTrackDeviceControl";
            checkBoxBinding.Path = new PropertyPath("DataContext.IsTIRFAngleSynchronized");
            checkBoxBinding.Converter = ValueConverters.InvertBool;
            checkBoxFactory.SetBinding(ToggleButton.IsCheckedProperty, checkBoxBinding);
            stackPanel.AppendChild(checkBoxFactory);

            FrameworkElementFactory tirfAngleControlFactory = new FrameworkElementFactory(typeof(TIRFAngleControl));
            // Bound to the slider view model, so the control follows the instance that is
            // current on this view model, also one created after the template was built.
            tirfAngleControlFactory.SetBinding(FrameworkElement.DataContextProperty, new Binding("TIRFSliderViewModel") { Source = this });
            stackPanel.AppendChild(tirfAngleControlFactory);
        }

        /// <summary>
        /// Initializes the light path button information.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Uses the popup-window button behaviour, unlike the shutter's direct toggle.
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.PopupWindow;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.MtbRt.Controls.LaserPortControl";
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLaser");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Befores the TIRF slider view model logic.
        /// </summary>
        private void BeforeTIRFSliderViewModelLogic()
        {
            if (this.tirfSliderViewModel != null)
            {
                this.tirfSliderViewModel.PropertyChanged -= this.TIRFSliderViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Afters the TIRF slider view model logic.
        /// </summary>
        private void AfterTIRFSliderViewModelLogic()
        {
            if (this.tirfSliderViewModel != null)
            {
                // for customizing PropertyNames correctly
                this.tirfSliderViewModel.PropertyChanged -= this.TIRFSliderViewModel_PropertyChanged;
                this.tirfSliderViewModel.PropertyChanged += this.TIRFSliderViewModel_PropertyChanged;
            }
        }

        #endregion

        #region TIRFSliderViewModel events

        /// <summary>
        /// This is needed for customizing the property names to the devicecontrol property names.
        /// </summary>
        /// <param name="sender">Sende of this event.</param>
        /// <param name="e">Property changed event parameters.</param>
        private void TIRFSliderViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A slider change of IsActivated, for example, reaches listeners as
            // "TIRFSlider_IsActivated", with this port given as the routing source.
            this.OnRoutedPropertyChanged("TIRFSlider_" + e.PropertyName, this);
        }

        #endregion
    }
}
