/*
 * Presents the second laser fibre unit as a direct light source that the user can pick, and drives
 * its hardware when it is picked or dropped. ActivateDirectDevice builds and connects the device
 * in a fixed order: first the six laser line view models, then the unit itself, then an optional
 * TIRF slider, whose presence is read from the connected configuration. FillForcedActivatedDevices
 * and AdaptDeviceManager then react to the selected direct device. They either force this unit,
 * the laser module shutter and the slider on, or release them and blank the unit. A WPF template
 * built on first use shows the laser control and, when a slider is present, its angle control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// allowed methods in ViewModels for Direct devices can be found in <see cref="IDirectDevice"/>
    /// </summary>
    [Zenlelio.Micro.Reflection.PlugIn("DirectDevice", "MTBAOTF2")]
    [Zenlelio.Micro.Reflection.DeviceViewModel("MTBAOTF2")]
    public class AOTF2ViewModel : AOTFViewModel, IDirectDevice
    {
        #region Non-Localizable Strings

        /// <summary>
        /// Localized word placed after the function flags in DirectDeviceDisplayName, with Fiber as
        /// the fallback text; it is read once, when the type is first used.
        /// </summary>
        private static string directDeviceFiber = Localizer.Instance.GetGroupedString("MultiTrackControl", "DirectDeviceFiber", "Fiber");

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name displayed in the UI for this <see cref="IDirectDevice"/>
        /// </summary>
        public string DirectDeviceDisplayName
        {
            get
            {
                // Looks the unit up by location on the shared Microscope rather than through
                // Device, so it does not depend on Device having been created. With the fallback
                // text the result is the formatted Functions value, a space, then Fiber.
                return string.Format("{0} {1}",
                                     ((AOTF)(AOTF2)Microscope.Instance.GetDeviceByLocation("MTBAOTF2")).Configuration.Functions,
                                     directDeviceFiber);
            }
        }

        /// <summary>
        /// Gets the ComponentId that identifies this <see cref="IDirectDevice"/>
        /// </summary>
        public ComponentId DirectDeviceId
        {
            get
            {
                // Fixed id that serves as the list key in AddToDirectDevices, as the selection
                // value compared in the selection methods, and as the forced-activation entry.
                return Micro.Devices.ComponentIds.AOTF2;
            }
        }

        /// <summary>
        /// Built on the first read of ControlTemplate and reused afterwards; the template holds
        /// this instance as its data context.
        /// </summary>
        private DataTemplate controlTemplate;
        /// <summary>
        /// Gets the control template for <see cref="IDirectDevice"/>'s media view
        /// </summary>
        public DataTemplate ControlTemplate
        {
            get
            {
                if (this.controlTemplate == null)
                {
                    this.controlTemplate = this.CreateControlTemplate();
                }

                return this.controlTemplate;
            }
        }

        /// <summary>
        /// Created and connected in AfterConnectLogic only when the configured functions include
        /// the TIRF slider, and set back to null when they do not; it stays null until the first
        /// activation.
        /// </summary>
        private TIRFSliderViewModel tirfSliderViewModel;
        /// <summary>
        /// Gets the TIRFSliderViewModel
        /// </summary>
        public TIRFSliderViewModel TIRFSliderViewModel
        {
            get
            {
                return this.tirfSliderViewModel;
            }
        }

        /// <summary>
        /// Mirrors the TIRF slider flag of the last connected configuration; on its own it does not
        /// mean the slider hardware answered, which is what IsTIRFAvailable adds.
        /// </summary>
        private bool isTIRFAttached;
        /// <summary>
        /// Gets wether the TIRFSlider is attached or not
        /// </summary>
        public bool IsTIRFAvailable
        {
            get
            {
                // True only when the configuration lists the slider, its view model and device
                // exist, and the device is alive. A slider that is configured but absent from the
                // microscope ends with a null device in AfterConnectLogic, so this gives false.
                return this.isTIRFAttached && this.tirfSliderViewModel != null && this.tirfSliderViewModel.Device != null && this.tirfSliderViewModel.Device.IsAlive;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Activates the ViewModel
        /// This method is only responsible for activation
        /// </summary>
        public bool ActivateDirectDevice(IDeviceManager deviceManager, Action<ComponentId> setSelectedDirectDevice)
        {
            // Create the Device if it is null
            if (this.Device == null)
            {
                this.Device = new AOTF2();
            }

            // Call your Device activation methods
            this.Device.IsActivated = true;
            // Disconnecting and resetting even a freshly created device makes every activation
            // start from default parameters before the new connect.
            this.Device.Disconnect();
            this.Device.ResetParameters();

            // If the microscopeconfiguration has the device connected
            // Connect the Device, and create further ViewModel for Subdevices
            bool result = false;
            // The device connects only when the shared microscope reports this component and a
            // device manager is given. Otherwise Device is dropped and false is returned, so later
            // callers see no device.
            if (Microscope.Instance != null && Microscope.Instance.HasDevice(this.Device.ComponentId.Primary) && deviceManager != null)
            {
                result = true;
                // Order matters here. The laser lines are connected before the unit, and the TIRF
                // handling runs after it because it reads the connected configuration's function
                // flags.
                this.BeforeConnectLogic(deviceManager);
                this.Device.ConnectComplete(deviceManager);
                this.AfterConnectLogic(deviceManager);
                // Refreshes every binding, since the display name, the availability and the laser
                // lines may all have changed.
                this.RaiseAllPropertiesChanged();
            }
            else
            {
                this.Device = null;
            }

            return result;
        }

        /// <summary>
        /// Adds this <see cref="IDirectDevice"/> to the passed directDevices collection
        /// </summary>
        public void AddToDirectDevices(MetadataListItemCollection directDevices)
        {
            // Looking the entry up by id keeps the list free of duplicates when this runs more
            // than once; the display name is read only when an entry is actually added.
            if (directDevices.GetAtValue(this.DirectDeviceId) == null)
            {
                directDevices.Add(new MetadataListItem(this.DirectDeviceId, this.DirectDeviceDisplayName));
            }
        }

        /// <summary>
        /// Fills forced activated devices    
        /// </summary>
        public void FillForcedActivatedDevices(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
        {
            // Only a HardwareSetting keeps a forced-activation list, so any other device manager
            // leaves this method without effect.
            HardwareSetting hardwareSetting = deviceManager as HardwareSetting;
            if (hardwareSetting == null)
            {
                return;
            }

            // Entries are added only for the selected unit and are never removed here; the
            // Contains checks stop repeated calls from adding an id twice.
            if (selectedDirectDevice == this.DirectDeviceId &&
                !hardwareSetting.ForcedActivatedDevices.Contains(this.DirectDeviceId))
            {
                hardwareSetting.ForcedActivatedDevices.Add(this.DirectDeviceId);
            }

            // The slider is forced along with the unit only while IsTIRFAvailable holds; for
            // example, a slider that is configured but not connected adds nothing.
            if (selectedDirectDevice == this.DirectDeviceId && this.IsTIRFAvailable && 
                !hardwareSetting.ForcedActivatedDevices.Contains(ComponentIds.TIRFSlider))
            {
                hardwareSetting.ForcedActivatedDevices.Add(ComponentIds.TIRFSlider);
            }
        }

        /// <summary>
        /// Changes stuff, if this <see cref="IDirectDevice"/> gets activated
        /// Changes stuff, if this <see cref="IDirectDevice"/> gets deactivated
        /// </summary>
        public void AdaptDeviceManager(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
        {
            // A selection whose Id is Standard leaves this unit, the shutter and the slider
            // exactly as they are.
            if (selectedDirectDevice.Id == "Standard")
            {
                return;
            }

            // Expects Device to be set, as it is after ActivateDirectDevice has returned true.
            if (selectedDirectDevice == this.DirectDeviceId)
            {
                // Adapt Device for this DirectDevice being active
                this.IsActivationForced = true;
                this.IsActivated = true;
                // Unblanking and applying lets light through this fibre, and the forced activation
                // keeps the unit active while it is the chosen source.
                this.Device.IsBlanked = false;
                this.Device.Apply();

                // The shutter is optional: a FindDevice result that is null or of another type is
                // skipped through the as-cast.
                LaserModuleShutter shutter = deviceManager.FindDevice(ComponentIds.LaserModuleShutter) as LaserModuleShutter;
                if (shutter != null)
                {
                    // If there is a LaserModuleShutter integrated,
                    // force it to be activated and open
                    shutter.IsActivationForced = true;
                    shutter.IsActivated = true;
                    shutter.IsClosed = false;
                    shutter.Apply();
                }

                if (this.IsTIRFAvailable)
                {
                    this.tirfSliderViewModel.IsActivationForced = true;
                    this.tirfSliderViewModel.IsActivated = true;
                }
            }
            else
            {
                // Adapt Device for this DirectDevice being inactive
                this.IsActivationForced = false;
                this.IsActivated = false;
                // When the first fibre unit is chosen, this unit is not blanked and only its MDS
                // group is activated. For any other choice this unit is blanked and applied, and
                // the laser module shutter, if present, is still forced active and open.
                if (selectedDirectDevice != ComponentIds.AOTF1)
                {
                    this.Device.IsBlanked = true;
                    this.Device.Apply();

                    LaserModuleShutter shutter = deviceManager.FindDevice(ComponentIds.LaserModuleShutter) as LaserModuleShutter;
                    if (shutter != null)
                    {
                        // If there is a LaserModuleShutter integrated,
                        // force it to be activated and open
                        shutter.IsActivationForced = true;
                        shutter.IsActivated = true;
                        shutter.IsClosed = false;
                        shutter.Apply();
                    }
                }
                else
                {
                    //Open MDS from the other laser to set the alignment properly
                    ParameterCollection mdsGroup = this.Device.TargetParameterGroup.Find(ComponentIds.MDSController);
                    // Find can return null when the parameter tree has no MDS group, in which case
                    // nothing changes.
                    if (mdsGroup != null)
                    {
                        mdsGroup.IsActivated = true;
                    }
                }

                // The slider is released only when it is available; an unavailable slider keeps
                // whatever flags it already had.
                if (this.IsTIRFAvailable)
                {
                    this.tirfSliderViewModel.IsActivationForced = false;
                    this.tirfSliderViewModel.IsActivated = false;
                }
            }
        }

        /// <summary>
        /// Call this method in the activate method to initialize subviewmodels
        /// </summary>
        public override void InitializeSubViewModels()
        {
            // Without a microscope instance the existing laser line list is left untouched.
            Microscope microscope = Microscope.Instance;
            if (microscope == null)
            {
                return;
            }

            // Clearing first means that re-initialising replaces the laser lines instead of
            // appending a second set of six.
            this.LaserLines.Clear();
            this.CreateLaserLineAndViewModel<AOTF2LaserLine1, AOTF2LaserLine1ViewModel>(ComponentIds.AOTF2LaserLine1, "AOTF2LaserLine1", microscope);
            this.CreateLaserLineAndViewModel<AOTF2LaserLine2, AOTF2LaserLine2ViewModel>(ComponentIds.AOTF2LaserLine2, "AOTF2LaserLine2", microscope);
            this.CreateLaserLineAndViewModel<AOTF2LaserLine3, AOTF2LaserLine3ViewModel>(ComponentIds.AOTF2LaserLine3, "AOTF2LaserLine3", microscope);
            this.CreateLaserLineAndViewModel<AOTF2LaserLine4, AOTF2LaserLine4ViewModel>(ComponentIds.AOTF2LaserLine4, "AOTF2LaserLine4", microscope);
            this.CreateLaserLineAndViewModel<AOTF2LaserLine5, AOTF2LaserLine5ViewModel>(ComponentIds.AOTF2LaserLine5, "AOTF2LaserLine5", microscope);
            this.CreateLaserLineAndViewModel<AOTF2LaserLine6, AOTF2LaserLine6ViewModel>(ComponentIds.AOTF2LaserLine6, "AOTF2LaserLine6", microscope);

            this.FillLaserLineCollection();
        }

        /// <summary>
        /// Sets the LaserLine Viewmodels
        /// </summary>
        public override void SetLaserLineViewModel(LaserLineViewModel viewModel)
        {
            // Each concrete line view model type maps to its fixed slot, one to six; any other
            // type is ignored and no slot changes.
            if (viewModel is AOTF2LaserLine1ViewModel)
            {
                this.LaserLine1 = viewModel;
            }
            else if (viewModel is AOTF2LaserLine2ViewModel)
            {
                this.LaserLine2 = viewModel;
            }
            else if (viewModel is AOTF2LaserLine3ViewModel)
            {
                this.LaserLine3 = viewModel;
            }
            else if (viewModel is AOTF2LaserLine4ViewModel)
            {
                this.LaserLine4 = viewModel;
            }
            else if (viewModel is AOTF2LaserLine5ViewModel)
            {
                this.LaserLine5 = viewModel;
            }
            else if (viewModel is AOTF2LaserLine6ViewModel)
            {
                this.LaserLine6 = viewModel;
            }
        }

        /// <summary>
        /// Fills/Refreshes the SubsettableParameters-Dictionary in this ViewModel
        /// </summary>
        protected override void FillSubsettableParameters()
        {
            // Base entries come first. The entries below are then added or overwritten by their
            // localized key, so refilling does not duplicate them.
            base.FillSubsettableParameters();

            // With no device or configuration the subset panel is hidden and
            // CompleteFillSubsettableParameters is skipped.
            if (this.Device == null || this.Configuration == null)
            {
                this.SubsettableParametersVisibility = Visibility.Hidden;
                return;
            }

            // A line is listed only when it is configured, reported available and has a matching
            // group in the target parameters; a configured line that is missing from the parameter
            // tree is left out.
            if (this.Configuration.LaserLine1 != null && this.Configuration.LaserLine1.IsAvailable)
            {
                ParameterCollection laserLine1Group = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF2LaserLine1);
                if (laserLine1Group != null)
                {
                    string loc = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line1", "Line1");
                    this.SubsettableParameters[loc] = new Micro.Devices.ViewModels.ParametersSubset(laserLine1Group);
                }
            }

            if (this.Configuration.LaserLine2 != null && this.Configuration.LaserLine2.IsAvailable)
            {
                ParameterCollection laseringLine2Group = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF2LaserLine2);
                if (laseringLine2Group != null)
                {
                    string loc = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line2", "Line2");
                    this.SubsettableParameters[loc] = new Micro.Devices.ViewModels.ParametersSubset(laseringLine2Group);
                }
            }

            if (this.Configuration.LaserLine3 != null && this.Configuration.LaserLine3.IsAvailable)
            {
                ParameterCollection laserLine3Group = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF2LaserLine3);
                if (laserLine3Group != null)
                {
                    string loc = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line3", "Line3");
                    this.SubsettableParameters[loc] = new Micro.Devices.ViewModels.ParametersSubset(laserLine3Group);
                }
            }

            if (this.Configuration.LaserLine4 != null && this.Configuration.LaserLine4.IsAvailable)
            {
                ParameterCollection laserLine4Group = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF2LaserLine4);
                if (laserLine4Group != null)
                {
                    string loc = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line4", "Line4");
                    this.SubsettableParameters[loc] = new Micro.Devices.ViewModels.ParametersSubset(laserLine4Group);
                }
            }

            if (this.Configuration.LaserLine5 != null && this.Configuration.LaserLine5.IsAvailable)
            {
                ParameterCollection laserLine5Group = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF2LaserLine5);
                if (laserLine5Group != null)
                {
                    string loc = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line5", "Line5");
                    this.SubsettableParameters[loc] = new Micro.Devices.ViewModels.ParametersSubset(laserLine5Group);
                }
            }

            if (this.Configuration.LaserLine6 != null && this.Configuration.LaserLine6.IsAvailable)
            {
                ParameterCollection laserLine6Group = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF2LaserLine6);
                if (laserLine6Group != null)
                {
                    string loc = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line6", "Line6");
                    this.SubsettableParameters[loc] = new Micro.Devices.ViewModels.ParametersSubset(laserLine6Group);
                }
            }

            // The blanking controls live in the MDS controller group, the same group that
            // AdaptDeviceManager activates when the first fibre unit is selected.
            if (this.Configuration.IsBlankingAvailable)
            {
                ParameterCollection blankingGroup = this.Device.TargetParameterGroup.Find(ComponentIds.MDSController);
                if (blankingGroup != null)
                {
                    string loc = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Blanking", "Blanking");
                    this.SubsettableParameters[loc] = new Micro.Devices.ViewModels.ParametersSubset(blankingGroup);
                }
            }

            // Reached only on the path where both the device and the configuration exist.
            this.CompleteFillSubsettableParameters();
        }

        /// <summary>
        /// Initialize the LightMode buttons for this device - mostly used for DirectDevices
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Multiple behaviour, together with the control source, icon and headline set below,
            // defines how this unit appears as a light path button.
            this.LightPathButtonInformation.LightPathButtonBehaviour = Micro.Devices.ViewModels.LightPathButtonBehaviour.Multiple;

            // Define the Popup to show the view
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.AOTFControl";

            // Define the Image Source for the Icon
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLaser");

            this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetString("AOTF2Control_Popup_Headline", "Fiber 2");
        }

        /// <summary>
        /// Releases the component's resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Base cleanup runs first. Then the slider handler attached in
            // AfterTIRFSliderViewModelLogic is removed, so the slider no longer routes its changes
            // into this instance.
            base.Dispose(disposing);

            if (disposing)
            {
                // Detach Event Handlers
                if (this.tirfSliderViewModel != null)
                {
                    this.tirfSliderViewModel.PropertyChanged -= this.TIRFSliderViewModel_PropertyChanged;
                }
            }
        }

        #endregion

        #region Internal Helper Methods

        /// <summary>
        /// Generic helper method for device logic
        /// </summary>
        private static void AOTFViewModelLogicHelper(LaserLineViewModel laserLineViewModel, IDeviceManager deviceManager)
        {
            // Runs the same activate, disconnect, reset and connect sequence as the unit in
            // ActivateDirectDevice, applied to one laser line device, and then refreshes all of
            // that line's properties.
            laserLineViewModel.Device.IsActivated = true;
            laserLineViewModel.Device.Disconnect();
            laserLineViewModel.Device.ResetParameters();
            laserLineViewModel.Device.ConnectComplete(deviceManager);

            laserLineViewModel.RaiseAllPropertiesChanged();
        }

        private void BeforeConnectLogic(IDeviceManager deviceManager)
        {
            // Indices one to six are passed with their matching view model and device types. The
            // generic helper connects only the lines the microscope reports, and
            // FillLaserLineCollection runs once after all six.
            this.AOTFViewModelLogicHelper<AOTF2LaserLine1ViewModel, AOTF2LaserLine1>(this, 1, deviceManager);
            this.AOTFViewModelLogicHelper<AOTF2LaserLine2ViewModel, AOTF2LaserLine2>(this, 2, deviceManager);
            this.AOTFViewModelLogicHelper<AOTF2LaserLine3ViewModel, AOTF2LaserLine3>(this, 3, deviceManager);
            this.AOTFViewModelLogicHelper<AOTF2LaserLine4ViewModel, AOTF2LaserLine4>(this, 4, deviceManager);
            this.AOTFViewModelLogicHelper<AOTF2LaserLine5ViewModel, AOTF2LaserLine5>(this, 5, deviceManager);
            this.AOTFViewModelLogicHelper<AOTF2LaserLine6ViewModel, AOTF2LaserLine6>(this, 6, deviceManager);

            this.FillLaserLineCollection();
        }

        private void AfterConnectLogic(IDeviceManager deviceManager)
        {
            // The slider is handled only when the connected configuration's function flags include
            // it, which is why this method must follow ConnectComplete.
            if (this.Device.Configuration.Functions.HasFlag(AOTFFunctions.TIRFSlider))
            {
                this.isTIRFAttached = true;

                // An existing view model and device are reused across activations; only missing
                // ones are created.
                if (this.tirfSliderViewModel == null)
                {
                    this.tirfSliderViewModel = new TIRFSliderViewModel();
                }

                if (this.tirfSliderViewModel.Device == null)
                {
                    this.tirfSliderViewModel.Device = new TIRFSlider();
                }

                // Uses the same reset sequence as the unit, so a reconnected slider starts from
                // default parameters.
                this.tirfSliderViewModel.Device.IsActivated = true;
                this.tirfSliderViewModel.Device.Disconnect();
                this.tirfSliderViewModel.Device.ResetParameters();

                // If the microscopeconfiguration has the device connected
                // Connect the Device, and create further ViewModel for Subdevices
                if (Microscope.Instance != null && Microscope.Instance.HasDevice(this.tirfSliderViewModel.Device.ComponentId.Primary) && deviceManager != null)
                {
                    // The handler is detached before the connect and reattached after it, so
                    // changes raised during the connect are not routed.
                    this.BeforeTIRFSliderViewModelLogic();
                    this.tirfSliderViewModel.Device.ConnectComplete(deviceManager);
                    this.AfterTIRFSliderViewModelLogic();
                    this.tirfSliderViewModel.RaiseAllPropertiesChanged();
                }
                else
                {
                    // A slider that is configured but absent keeps its view model with no device,
                    // which makes IsTIRFAvailable false.
                    this.tirfSliderViewModel.Device = null;
                }

                // Raise Property Changed to display the new TIRFSliderViewModel inside the Control, if External
                this.OnPropertyChanged("TIRFSliderViewModel");
                this.OnPropertyChanged("IsTIRFAvailable");
            }
            else
            {
                // Without the flag the slider is fully torn down: the handler is removed, the
                // device is disconnected and both references are cleared.
                this.isTIRFAttached = false;
                if (this.tirfSliderViewModel != null)
                {
                    this.tirfSliderViewModel.PropertyChanged -= this.TIRFSliderViewModel_PropertyChanged;

                    if (this.tirfSliderViewModel.Device != null)
                    {
                        this.tirfSliderViewModel.Device.Disconnect();

                        this.tirfSliderViewModel.Device = null;
                    }
                    this.tirfSliderViewModel = null;
                }

                // Raise Property Changed to remove the TIRFSliderViewModel inside the Control, if External
                this.OnPropertyChanged("TIRFSliderViewModel");
                this.OnPropertyChanged("IsTIRFAvailable");
            }
        }

        /// <summary>
        /// Returns without effect when the view model, its device or the microscope is missing, or
        /// when the index lies outside one to six.
        /// </summary>
        private void AOTFViewModelLogicHelper<T1, T2>(AOTFViewModel aotfViewModel, int laserLineIndex, IDeviceManager deviceManager)
            where T1 : LaserLineViewModel, new()
            where T2 : Devices.LaserLine, new()
        {
            if (aotfViewModel == null || aotfViewModel.Device == null || Microscope.Instance == null)
            {
                return;
            }

            // The id is the view model's device component id followed by LaserLine and the index;
            // for example, index 4 gives that id text followed by LaserLine4.
            ComponentId laserLineComponentId = ComponentId.FromString(aotfViewModel.Device.ComponentId + "LaserLine" + laserLineIndex);

            // For the matching index, the slot's view model and device are created only if
            // missing, so existing ones and their bindings are kept, and are then connected
            // through the static helper. An index whose line the microscope lacks leaves that slot
            // unchanged.
            if (laserLineIndex == 1 && Microscope.Instance.HasDevice(laserLineComponentId.Primary))
            {
                if (aotfViewModel.LaserLine1 == null)
                {
                    aotfViewModel.LaserLine1 = new T1();
                }

                if (aotfViewModel.LaserLine1.Device == null)
                {
                    aotfViewModel.LaserLine1.Device = new T2();
                }

                AOTFViewModelLogicHelper(aotfViewModel.LaserLine1, deviceManager);
            }
            else if (laserLineIndex == 2 && Microscope.Instance.HasDevice(laserLineComponentId.Primary))
            {
                if (aotfViewModel.LaserLine2 == null)
                {
                    aotfViewModel.LaserLine2 = new T1();
                }

                if (aotfViewModel.LaserLine2.Device == null)
                {
                    aotfViewModel.LaserLine2.Device = new T2();
                }

                AOTFViewModelLogicHelper(aotfViewModel.LaserLine2, deviceManager);
            }
            else if (laserLineIndex == 3 && Microscope.Instance.HasDevice(laserLineComponentId.Primary))
            {
                if (aotfViewModel.LaserLine3 == null)
                {
                    aotfViewModel.LaserLine3 = new T1();
                }

                if (aotfViewModel.LaserLine3.Device == null)
                {
                    aotfViewModel.LaserLine3.Device = new T2();
                }

                AOTFViewModelLogicHelper(aotfViewModel.LaserLine3, deviceManager);
            }
            else if (laserLineIndex == 4 && Microscope.Instance.HasDevice(laserLineComponentId.Primary))
            {
                if (aotfViewModel.LaserLine4 == null)
                {
                    aotfViewModel.LaserLine4 = new T1();
                }

                if (aotfViewModel.LaserLine4.Device == null)
                {
                    aotfViewModel.LaserLine4.Device = new T2();
                }

                AOTFViewModelLogicHelper(aotfViewModel.LaserLine4, deviceManager);
            }
            else if (laserLineIndex == 5 && Microscope.Instance.HasDevice(laserLineComponentId.Primary))
            {
                if (aotfViewModel.LaserLine5 == null)
                {
                    aotfViewModel.LaserLine5 = new T1();
                }

                if (aotfViewModel.LaserLine5.Device == null)
                {
                    aotfViewModel.LaserLine5.Device = new T2();
                }

                AOTFViewModelLogicHelper(aotfViewModel.LaserLine5, deviceManager);
            }
            else if (laserLineIndex == 6 && Microscope.Instance.HasDevice(laserLineComponentId.Primary))
            {
                if (aotfViewModel.LaserLine6 == null)
                {
                    aotfViewModel.LaserLine6 = new T1();
                }

                if (aotfViewModel.LaserLine6.Device == null)
                {
                    aotfViewModel.LaserLine6.Device = new T2();
                }

                AOTFViewModelLogicHelper(aotfViewModel.LaserLine6, deviceManager);
            }
        }

        /// <summary>
        /// Only detaches the handler; AfterTIRFSliderViewModelLogic attaches it again after the
        /// connect.
        /// </summary>
        private void BeforeTIRFSliderViewModelLogic()
        {
            if (this.tirfSliderViewModel != null)
            {
                this.tirfSliderViewModel.PropertyChanged -= this.TIRFSliderViewModel_PropertyChanged;
            }
        }

        private void AfterTIRFSliderViewModelLogic()
        {
            if (this.tirfSliderViewModel != null)
            {
                // Removing before adding keeps exactly one subscription, even though this runs on
                // every activation.
                this.tirfSliderViewModel.PropertyChanged -= this.TIRFSliderViewModel_PropertyChanged;
                this.tirfSliderViewModel.PropertyChanged += this.TIRFSliderViewModel_PropertyChanged;
            }
        }

        private void TIRFSliderViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Prefixes the slider's property name and routes it as coming from this view model;
            // for example, a change named IsActivated is routed as TIRFSlider_IsActivated.
            this.OnRoutedPropertyChanged("TIRFSlider_" + e.PropertyName, this);
        }

        private DataTemplate CreateControlTemplate()
        {
            FrameworkElementFactory stackpanel = new FrameworkElementFactory(typeof(StackPanel));
            // The panel's data context is fixed to this instance rather than inherited from
            // wherever the template is used.
            stackpanel.SetValue(StackPanel.DataContextProperty, this);

            stackpanel.SetBinding(StackPanel.IsEnabledProperty, new Binding("IsAlive"));
            // WPF shows no tooltip on a disabled element unless ShowOnDisabled is set. The
            // inverted IsAlive binding below enables the warning only while the device is not
            // alive, which is also when the panel is disabled.
            stackpanel.SetValue(ToolTipService.ShowOnDisabledProperty, true);
            stackpanel.SetValue(ToolTipService.ToolTipProperty, Localizer.Instance.GetGroupedString("MultiTrackControl", "NoAOTF2Warning", "No AOTF2 device available!"));

            Binding devicealiveToolTipBinding = new Binding("IsAlive");
            devicealiveToolTipBinding.Converter = ValueConverters.InvertBool;
            stackpanel.SetBinding(ToolTipService.IsEnabledProperty, devicealiveToolTipBinding);

            // Create AOTFControl
            FrameworkElementFactory aotfControl = new FrameworkElementFactory(typeof(AOTFControl));
            // The laser control inherits this view model as its data context from the panel.
            stackpanel.AppendChild(aotfControl);

            // CoreControls AdvancedContainer with TIRFControl only in Advanced Mode AND TIRFSlider exists
            FrameworkElementFactory advancedContainer = new FrameworkElementFactory(typeof(StackPanel));
            // The container is collapsed, not hidden, while IsTIRFAvailable is false, so the TIRF
            // block takes no space.
            advancedContainer.SetValue(AdvancedContainer.ShowAdvancedModeProperty, true);
            Binding advForAdvContTIRFAvailibilityBinding = new Binding("IsTIRFAvailable");
            advForAdvContTIRFAvailibilityBinding.Converter = ValueConverters.BoolToVisibilityCollapsed;
            advancedContainer.SetBinding(StackPanel.VisibilityProperty, advForAdvContTIRFAvailibilityBinding);
            stackpanel.AppendChild(advancedContainer);

            // TIRFAngleControl with IsTIRFAngleSynchronized CheckBox
            FrameworkElementFactory isTIRFAngleSynchronizedCheckBox = new FrameworkElementFactory(typeof(CheckBox));
            isTIRFAngleSynchronizedCheckBox.SetValue(ContentControl.ContentProperty, Localizer.Instance.GetGroupedString("MultiTrackControl", "SeparateTIRFAngle", "Separate TIRF Angle and Section for all Channels"));
            // Bound by element name to an element called thisTrackDeviceControl, which this
            // template does not contain, and inverted: checked means IsTIRFAngleSynchronized is
            // false.
            Binding isTIRFAngleSynchronizedBinding = new Binding() { ElementName = "thisTrackDeviceControl", Path = new PropertyPath("DataContext.IsTIRFAngleSynchronized"), Converter = ValueConverters.InvertBool };
            isTIRFAngleSynchronizedCheckBox.SetBinding(CheckBox.IsCheckedProperty, isTIRFAngleSynchronizedBinding);
            advancedContainer.AppendChild(isTIRFAngleSynchronizedCheckBox);

            FrameworkElementFactory tirfAngleSectionControl = new FrameworkElementFactory(typeof(Mtb.Controls.TIRFAngleControl));
            // Set as a binding, not a value, so the angle control follows the slider view model
            // that is current on this instance.
            tirfAngleSectionControl.SetBinding(TIRFAngleControl.DataContextProperty, new Binding("TIRFSliderViewModel") { Source = this });
            advancedContainer.AppendChild(tirfAngleSectionControl);

            // Create Template
            DataTemplate template = new DataTemplate();
            // The template is typed for this class and cached by ControlTemplate.
            template.DataType = typeof(AOTF2ViewModel);
            template.VisualTree = stackpanel;
            return template;
        }

        #endregion
    }
}
