/*
 * Lets the unit be picked as a direct device: ActivateDirectDevice creates or reuses the device,
 * resets it, prepares up to six laser-line view models, connects the unit and then sets up or
 * drops a TIRF slider view model according to the configured functions. AdaptDeviceManager reacts
 * to whichever direct device is selected by forcing activation on or off, unblanking or blanking
 * the unit and opening or closing the laser module shutter. FillForcedActivatedDevices records in
 * the hardware setting which IDs must stay activated. FillSubsettableParameters maps each
 * available line and blanking to a localized parameter subset. Property changes of the TIRF slider
 * view model are rerouted under a "TIRFSlider_" prefix, and the WPF template is built once and
 * cached.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Provides a view model for the AOTF1 device.
    /// </summary>
    [DeviceViewModel("MTBAOTF1")]
    [PlugInAttribute("DirectDevice", "MTBAOTF1")]
    public class AOTF1ViewModel : AOTFViewModel, IDirectDevice
    {
        #region Private fields

        /// <summary>
        /// The control template for this logical tree item.
        /// </summary>
        private DataTemplate controlTemplate;
        /// <summary>
        /// Localized once per type, not per instance, and appended after the Functions text in
        /// DirectDeviceDisplayName.
        /// </summary>
        private static string directDeviceFiber = Localizer.Instance.GetGroupedString("MultiTrackControl", "DirectDeviceFiber", "Fiber");
        private TIRFSliderViewModel tirfSliderViewModel;

        /// <summary>
        /// Set only by AfterConnectLogic, from the TIRF flag of the configured functions. It can
        /// stay true while the slider failed to connect, which is why IsTIRFAvailable checks the
        /// slider device as well.
        /// </summary>
        private bool isTIRFAttached = false;
        #endregion

        #region Public properties

        /// <summary>
        /// The display name of the AOTF1 device.
        /// </summary>
        public string DirectDeviceDisplayName
        {
            get
            {
                // Reads Functions from the device the microscope holds at location "MTBAOTF1", not
                // from this.Device, so the text does not depend on activation. If Functions
                // formats as "TIRF" and the localized word is "Fiber", the name is "TIRF Fiber".
                return String.Format("{0} {1}", ((AOTF1)Microscope.Instance.GetDeviceByLocation("MTBAOTF1")).Configuration.Functions, directDeviceFiber);
            }
        }

        /// <summary>
        /// The component ID of the AOTF1 device.
        /// </summary>
        public ComponentId DirectDeviceId
        {
            get
            {
                return ComponentIds.AOTF1;
            }
        }

        /// <summary>
        /// The DataTemplate of the AOTF1 device.
        /// </summary>
        public DataTemplate ControlTemplate
        {
            get
            {
                // Built on first access and then reused. The TIRF angle control binds to the
                // slider view model, so one created or replaced later still reaches it.
                if (controlTemplate == null)
                {
                    controlTemplate = this.CreateControlTemplate();
                }
                return controlTemplate;
            }
        }

        /// <summary>
        /// The view model of the TIRF slider.
        /// </summary>
        public TIRFSliderViewModel TIRFSliderViewModel
        {
            get
            {
                return this.tirfSliderViewModel;
            }
        }

        /// <summary>
        /// Indicates, whether the TIRF slider is attached.
        /// </summary>
        public bool IsTIRFAvailable
        {
            get
            {
                // False if the TIRF function is absent, the slider view model was never created,
                // its device was cleared after the microscope did not report it, or the device is
                // not alive.
                return isTIRFAttached && tirfSliderViewModel != null && tirfSliderViewModel.Device != null && tirfSliderViewModel.Device.IsAlive == true;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Makes all preparations to activate this direct device.
        /// </summary>
        /// <param name="deviceManager">The device manager, that's needed for this direct device.</param>
        /// <returns>True, if the device is ready to activate, false otherwise.</returns>
        public bool ActivateDirectDevice(IDeviceManager deviceManager, Action<ComponentId> setSelectedDirectDevice)
        {
            // An existing device is reused across repeated activations; a new one is created only
            // after a failed activation cleared it or on first use.
            if (this.Device == null)
            {
                this.Device = new AOTF1();
            }

            // Disconnecting and resetting first means every activation starts from a disconnected
            // device with reset parameters rather than from earlier state.
            this.Device.IsActivated = true;
            this.Device.Disconnect();
            this.Device.ResetParameters();

            bool isActivationReady = false;

            // Both the microscope must report the unit's primary ID and a manager must be given.
            // Otherwise Device is set back to null and false is returned, so a failed activation
            // leaves no half-connected device behind.
            if (Microscope.Instance != null && Microscope.Instance.HasDevice(this.Device.ComponentId.Primary) && deviceManager != null)
            {
                isActivationReady = true;

                // Order matters: laser lines are set up and connected before the unit itself, and
                // the TIRF slider only afterwards, once the unit's configuration has been read
                // through the connected device.
                BeforeConnectLogic(deviceManager);

                this.Device.ConnectComplete(deviceManager);

                AfterConnectLogic(deviceManager);

                // Refreshes every binding, since device, lines and TIRF state may all have
                // changed.
                this.RaiseAllPropertiesChanged();
            }
            else
            {
                this.Device = null;
            }

            return isActivationReady;
        }

        /// <summary>
        /// Adds the AOTF1 device to the given <c>MetadataListItemCollection</c> collection.
        /// </summary>
        /// <param name="directDevices">The collection to which the AOTF1 device shall be added.</param>
        public void AddToDirectDevices(MetadataListItemCollection directDevices)
        {
            // The lookup by ID keeps repeated calls from adding the same entry twice.
            if (directDevices.GetAtValue(this.DirectDeviceId) == null)
            {
                directDevices.Add(new MetadataListItem(this.DirectDeviceId, this.DirectDeviceDisplayName));
            }
        }

        /// <summary>
        /// Fills the collection of ForcedActivatedDevices of the DeviceManager with devices that have to be forced activated for this direct device to work.
        /// </summary>
        /// <param name="selectedDirectDevice">The ID of the selected direct device.</param>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="otherDirectDevices">The other direct devices.</param>
        public void FillForcedActivatedDevices(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
        {
            // Only a HardwareSetting carries the ForcedActivatedDevices list; any other manager
            // makes this a no-op.
            var hardwareSetting = deviceManager as HardwareSetting;
            if (hardwareSetting == null)
            {
                return;
            }

            // Entries are only added when this unit is selected; selecting another device never
            // removes them here.
            if (selectedDirectDevice == this.DirectDeviceId)
            {
                if (!hardwareSetting.ForcedActivatedDevices.Contains(this.DirectDeviceId))
                {
                    hardwareSetting.ForcedActivatedDevices.Add(this.DirectDeviceId);
                }
            }

            // Depends on IsTIRFAvailable at call time, so the slider is only forced if
            // ActivateDirectDevice already connected a live slider.
            if (selectedDirectDevice == this.DirectDeviceId && IsTIRFAvailable && !hardwareSetting.ForcedActivatedDevices.Contains(ComponentIds.TIRFSlider))
            {
                hardwareSetting.ForcedActivatedDevices.Add(ComponentIds.TIRFSlider);
            }
        }

        /// <summary>
        ///  Adapts the device manager to this direct device.
        /// </summary>
        /// <param name="selectedDirectDevice">The ID of the selected direct device.</param>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="otherDirectDevices">The other direct devices.</param>
        public void AdaptDeviceManager(ComponentId selectedDirectDevice, IDeviceManager deviceManager, List<IDirectDevice> otherDirectDevices)
        {
            // A "Standard" selection leaves activation, blanking, shutter and slider exactly as
            // they are.
            if (selectedDirectDevice.Id != "Standard")
            {
                // This branch writes to this.Device, so it needs a preceding successful
                // ActivateDirectDevice that left Device set.
                if (selectedDirectDevice == this.DirectDeviceId)
                {
                    // Force device activation for external setting (i.e. Microcommand)
                    this.IsActivationForced = true;
                    this.IsActivated = true;

                    // It does not show the default settings, if an other direct device was selected before (blanking has to be switched of at start-up)
                    this.Device.IsBlanked = false;

                    // Pushes the unblanked state to the hardware before the shutter is opened.
                    this.Device.Apply();

                    // Force device activation of linked LaserModuleShutter device for external setting (i.e. Microcommand)
                    LaserModuleShutter laserModuleShutter = deviceManager.FindDevice(ComponentIds.LaserModuleShutter) as LaserModuleShutter;
                    // The shutter is optional; when the manager has none, only the unit and slider
                    // are switched.
                    if (laserModuleShutter != null)
                    {
                        laserModuleShutter.IsActivationForced = true;
                        laserModuleShutter.IsActivated = true;
                        laserModuleShutter.IsClosed = false;
                        laserModuleShutter.Apply();
                    }

                    // Force device activation of TIRFSlider for external setting (i.e. Microcommand)
                    if (IsTIRFAvailable)
                    {
                        this.tirfSliderViewModel.IsActivationForced = true;
                        this.tirfSliderViewModel.IsActivated = true;
                    }
                }
                else
                {
                    // Any other selection drops forced activation for this unit.
                    this.IsActivationForced = false;
                    this.IsActivated = false;


                    // When AOTF2 is selected, this unit's blanking and the shared shutter are left
                    // untouched and only the MDS controller group is activated; for every other
                    // direct device the unit is blanked and the shutter closed and deactivated.
                    if (selectedDirectDevice != ComponentIds.AOTF2)
                    {
                        this.Device.IsBlanked = true;
                        this.Device.Apply();

                        LaserModuleShutter laserModuleShutter = deviceManager.FindDevice(ComponentIds.LaserModuleShutter) as LaserModuleShutter;
                        if (laserModuleShutter != null)
                        {
                            laserModuleShutter.IsActivationForced = false;
                            laserModuleShutter.IsActivated = false;
                            laserModuleShutter.IsClosed = true;
                            laserModuleShutter.Apply();
                        }
                    }
                    else
                    {
                        // Returns null when the unit has no MDS controller group, in which case
                        // nothing is switched.
                        var mdsController = this.Device.TargetParameterGroup.Find(ComponentIds.MDSController);
                        if (mdsController != null)
                        {
                            mdsController.IsActivated = true;
                        }
                    }

                    // Mirrors the selected case, releasing forced activation of the slider only
                    // when it is live.
                    if (IsTIRFAvailable)
                    {
                        this.tirfSliderViewModel.IsActivationForced = false;
                        this.tirfSliderViewModel.IsActivated = false;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes all sub view models by the created sub devices and resets the corresponding parameters.
        /// </summary>
        public override void InitializeSubViewModels()
        {
            // Without a microscope the existing laser lines are kept, because the clear below is
            // never reached.
            Microscope microscope = Microscope.Instance;
            if (microscope == null)
            {
                return;
            }

            // Cleared first so a repeated call rebuilds the six lines instead of appending to the
            // old ones.
            this.LaserLines.Clear();

            // One call per line, pairing the line's device type, view model type, component ID and
            // location name.
            CreateLaserLineAndViewModel<AOTF1LaserLine1, AOTF1LaserLine1ViewModel>(ComponentIds.AOTF1LaserLine1, "AOTF1LaserLine1", microscope);
            CreateLaserLineAndViewModel<AOTF1LaserLine2, AOTF1LaserLine2ViewModel>(ComponentIds.AOTF1LaserLine2, "AOTF1LaserLine2", microscope);
            CreateLaserLineAndViewModel<AOTF1LaserLine3, AOTF1LaserLine3ViewModel>(ComponentIds.AOTF1LaserLine3, "AOTF1LaserLine3", microscope);
            CreateLaserLineAndViewModel<AOTF1LaserLine4, AOTF1LaserLine4ViewModel>(ComponentIds.AOTF1LaserLine4, "AOTF1LaserLine4", microscope);
            CreateLaserLineAndViewModel<AOTF1LaserLine5, AOTF1LaserLine5ViewModel>(ComponentIds.AOTF1LaserLine5, "AOTF1LaserLine5", microscope);
            CreateLaserLineAndViewModel<AOTF1LaserLine6, AOTF1LaserLine6ViewModel>(ComponentIds.AOTF1LaserLine6, "AOTF1LaserLine6", microscope);

            this.FillLaserLineCollection();
        }

        /// <summary>
        /// Dispatches on the concrete view model type to one of six slots. Any other type,
        /// including the AOTF2 line view models declared below, is ignored without error.
        /// </summary>
        public override void SetLaserLineViewModel(LaserLineViewModel viewModel)
        {
            if (viewModel is AOTF1LaserLine1ViewModel)
            {
                this.LaserLine1 = viewModel;
            }
            else if (viewModel is AOTF1LaserLine2ViewModel)
            {
                this.LaserLine2 = viewModel;
            }
            else if (viewModel is AOTF1LaserLine3ViewModel)
            {
                this.LaserLine3 = viewModel;
            }
            else if (viewModel is AOTF1LaserLine4ViewModel)
            {
                this.LaserLine4 = viewModel;
            }
            else if (viewModel is AOTF1LaserLine5ViewModel)
            {
                this.LaserLine5 = viewModel;
            }
            else if (viewModel is AOTF1LaserLine6ViewModel)
            {
                this.LaserLine6 = viewModel;
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Iterates through all ParameterGroups of the Device and adds the ParameterGroups to the SubsettableParameters collection.
        /// </summary>
        protected override void FillSubsettableParameters()
        {
            // Base entries are added first; the early return below keeps them but adds no line or
            // blanking subsets.
            base.FillSubsettableParameters();

            if (this.Device == null || this.Configuration == null)
            {
                return;
            }

            // Create subgroup for line1
            if (this.Configuration.LaserLine1 != null && this.Configuration.LaserLine1.IsAvailable)
            {
                // Looked up in the target parameter group by component ID; a configured line
                // without its own parameter group is skipped.
                ParameterCollection line1Parameters = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF1LaserLine1);
                if (line1Parameters != null)
                {
                    string line1Header = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line1", "Line1");
                    // Assigning by header replaces an existing entry with the same localized
                    // header, so repeated fills do not duplicate subsets.
                    this.SubsettableParameters[line1Header] = new ParametersSubset(line1Parameters);
                }
            }

            // Create subgroup for line2
            if (this.Configuration.LaserLine2 != null && this.Configuration.LaserLine2.IsAvailable)
            {
                ParameterCollection line2Parameters = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF1LaserLine2);
                if (line2Parameters != null)
                {
                    string line2Header = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line2", "Line2");
                    this.SubsettableParameters[line2Header] = new ParametersSubset(line2Parameters);
                }
            }

            // Create subgroup for line3
            if (this.Configuration.LaserLine3 != null && this.Configuration.LaserLine3.IsAvailable)
            {
                ParameterCollection line3Parameters = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF1LaserLine3);
                if (line3Parameters != null)
                {
                    string line3Header = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line3", "Line3");
                    this.SubsettableParameters[line3Header] = new ParametersSubset(line3Parameters);
                }
            }

            // Create subgroup for line4
            if (this.Configuration.LaserLine4 != null && this.Configuration.LaserLine4.IsAvailable)
            {
                ParameterCollection line4Parameters = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF1LaserLine4);
                if (line4Parameters != null)
                {
                    string line4Header = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line4", "Line4");
                    this.SubsettableParameters[line4Header] = new ParametersSubset(line4Parameters);
                }
            }

            // Create subgroup for line5
            if (this.Configuration.LaserLine5 != null && this.Configuration.LaserLine5.IsAvailable)
            {
                ParameterCollection line5Parameters = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF1LaserLine5);
                if (line5Parameters != null)
                {
                    string line5Header = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line5", "Line5");
                    this.SubsettableParameters[line5Header] = new ParametersSubset(line5Parameters);
                }
            }

            // Create subgroup for line6
            if (this.Configuration.LaserLine6 != null && this.Configuration.LaserLine6.IsAvailable)
            {
                ParameterCollection line6Parameters = this.Device.TargetParameterGroup.Find(ComponentIds.AOTF1LaserLine6);
                if (line6Parameters != null)
                {
                    string line6Header = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Line6", "Line6");
                    this.SubsettableParameters[line6Header] = new ParametersSubset(line6Parameters);
                }
            }

            // Create subgroup for blanking
            if (this.Configuration.IsBlankingAvailable)
            {
                // Blanking is exposed through the MDS controller group, only when the
                // configuration reports blanking.
                ParameterCollection mdsController = this.Device.TargetParameterGroup.Find(ComponentIds.MDSController);
                if (mdsController != null)
                {
                    string mdsControllerHeader = Localizer.Instance.GetString("AOTFControl_ParameterGroup_Blanking", "Blanking");
                    this.SubsettableParameters[mdsControllerHeader] = new ParametersSubset(mdsController);
                }
            }

            // Runs after all line and blanking subsets are in place.
            CompleteFillSubsettableParameters();
        }

        /// <summary>
        /// Initializes the information of the light path button.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Opens the control in a popup; the control source and icon strings below use a
            // semicolon to separate two names.
            this.LightPathButtonInformation.LightPathButtonBehaviour = Zenlelio.Micro.Devices.ViewModels.LightPathButtonBehaviour.LightPathPopup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.AOTFControl";
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLaser");
            this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetString("AOTF1Control_Popup_Headline", "Fiber 1");
        }

        /// <summary>
        /// Unhooking the handler stops the slider view model from holding a reference back to this
        /// view model after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing && this.tirfSliderViewModel != null)
            {
                this.tirfSliderViewModel.PropertyChanged -= TIRFSliderViewModel_PropertyChanged;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Same sequence as for the unit itself: activate, disconnect, reset, connect and refresh
        /// bindings, applied to one line. It requires a non-null line Device, which the generic
        /// overload creates beforehand.
        /// </summary>
        private static void AOTFViewModelLogicHelper(LaserLineViewModel laserLineViewModel, IDeviceManager deviceManager)
        {
            laserLineViewModel.Device.IsActivated = true;
            laserLineViewModel.Device.Disconnect();
            laserLineViewModel.Device.ResetParameters();
            laserLineViewModel.Device.ConnectComplete(deviceManager);
            laserLineViewModel.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Tries all six line indices; lines the microscope does not report are skipped, and the
        /// collection is rebuilt from whatever slots are filled.
        /// </summary>
        private void BeforeConnectLogic(IDeviceManager deviceManager)
        {
            AOTFViewModelLogicHelper<AOTF1LaserLine1ViewModel, AOTF1LaserLine1>(this, 1, deviceManager);
            AOTFViewModelLogicHelper<AOTF1LaserLine2ViewModel, AOTF1LaserLine2>(this, 2, deviceManager);
            AOTFViewModelLogicHelper<AOTF1LaserLine3ViewModel, AOTF1LaserLine3>(this, 3, deviceManager);
            AOTFViewModelLogicHelper<AOTF1LaserLine4ViewModel, AOTF1LaserLine4>(this, 4, deviceManager);
            AOTFViewModelLogicHelper<AOTF1LaserLine5ViewModel, AOTF1LaserLine5>(this, 5, deviceManager);
            AOTFViewModelLogicHelper<AOTF1LaserLine6ViewModel, AOTF1LaserLine6>(this, 6, deviceManager);

            this.FillLaserLineCollection();
        }

        private void AfterConnectLogic(IDeviceManager deviceManager)
        {
            // Whether a slider is set up depends only on the TIRF flag in the configured
            // functions, read from the connected unit.
            if (this.Device.Configuration.Functions.HasFlag(AOTFFunctions.TIRF))
            {
                isTIRFAttached = true;

                // Initialize TIRFSlider View model
                if (this.tirfSliderViewModel == null)
                {
                    // View model and device are reused across activations and created only when
                    // missing.
                    this.tirfSliderViewModel = new TIRFSliderViewModel();
                }

                if (this.tirfSliderViewModel.Device == null)
                {
                    this.tirfSliderViewModel.Device = new TIRFSlider();
                }

                // Reset before connecting, as for the unit and its lines.
                this.tirfSliderViewModel.Device.IsActivated = true;
                this.tirfSliderViewModel.Device.Disconnect();
                this.tirfSliderViewModel.Device.ResetParameters();

                // Same presence check as for the unit. On failure only the slider device is
                // cleared and the view model kept, so isTIRFAttached stays true while
                // IsTIRFAvailable reports false.
                if (Microscope.Instance != null && Microscope.Instance.HasDevice(this.tirfSliderViewModel.Device.ComponentId.Primary) && deviceManager != null)
                {
                    // The handler is removed during ConnectComplete and re-added afterwards, so
                    // changes raised while connecting are not rerouted.
                    BeforeTIRFSliderViewModelLogic();

                    this.tirfSliderViewModel.Device.ConnectComplete(deviceManager);

                    AfterTIRFSliderViewModelLogic();

                    this.tirfSliderViewModel.RaiseAllPropertiesChanged();
                }
                else
                {
                    this.tirfSliderViewModel.Device = null;
                }

                // Raised whatever the connection outcome, because either the view model or its
                // availability may have changed.
                OnPropertyChanged("TIRFSliderViewModel");
                OnPropertyChanged("IsTIRFAvailable");
            }
            else
            {
                // Without the TIRF function the slider is unhooked, disconnected and dropped
                // completely, so the TIRF panel collapses.
                isTIRFAttached = false;

                if (this.tirfSliderViewModel != null)
                {
                    this.tirfSliderViewModel.PropertyChanged -= TIRFSliderViewModel_PropertyChanged;

                    if (this.tirfSliderViewModel.Device != null)
                    {
                        this.tirfSliderViewModel.Device.Disconnect();
                        this.tirfSliderViewModel.Device = null;
                    }

                    this.tirfSliderViewModel = null;
                }

                OnPropertyChanged("TIRFSliderViewModel");
                OnPropertyChanged("IsTIRFAvailable");
            }
        }

        /// <summary>
        /// T1 is the line view model type and T2 the line device type; both are created through
        /// new() only when their slot is empty. The ID is built from the unit's ID text, the word
        /// "LaserLine" and the index, so an ID text of "MTBAOTF1" with index 3 gives
        /// "MTBAOTF1LaserLine3". An index outside 1 to 6 does nothing.
        /// </summary>
        private void AOTFViewModelLogicHelper<T1, T2>(AOTFViewModel aotfViewModel, int laserLineIndex, IDeviceManager deviceManager) where T1 : LaserLineViewModel, new() where T2 : LaserLine, new()
        {
            if (aotfViewModel == null || aotfViewModel.Device == null || Microscope.Instance == null)
            {
                return;
            }

            ComponentId id = ComponentId.FromString(aotfViewModel.Device.ComponentId + "LaserLine" + laserLineIndex.ToString());

            // Each branch follows the same pattern for its own slot, and only runs when the
            // microscope reports the built ID.
            if (laserLineIndex == 1 && Microscope.Instance.HasDevice(id.Primary))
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
            else if (laserLineIndex == 2 && Microscope.Instance.HasDevice(id.Primary))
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
            else if (laserLineIndex == 3 && Microscope.Instance.HasDevice(id.Primary))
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
            else if (laserLineIndex == 4 && Microscope.Instance.HasDevice(id.Primary))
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
            else if (laserLineIndex == 5 && Microscope.Instance.HasDevice(id.Primary))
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
            else if (laserLineIndex == 6 && Microscope.Instance.HasDevice(id.Primary))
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
        /// First half of the pair around the slider's ConnectComplete.
        /// </summary>
        private void BeforeTIRFSliderViewModelLogic()
        {
            if (this.tirfSliderViewModel != null)
            {
                tirfSliderViewModel.PropertyChanged -= TIRFSliderViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Second half of the pair, run after the slider is connected.
        /// </summary>
        private void AfterTIRFSliderViewModelLogic()
        {
            if (this.tirfSliderViewModel != null)
            {
                tirfSliderViewModel.PropertyChanged -= TIRFSliderViewModel_PropertyChanged;
                // Removing before adding keeps exactly one subscription, even when activation runs
                // several times.
                tirfSliderViewModel.PropertyChanged += TIRFSliderViewModel_PropertyChanged;
            }
        }

        private void TIRFSliderViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A slider property named Angle, for example, is routed from this view model as
            // "TIRFSlider_Angle".
            this.OnRoutedPropertyChanged("TIRFSlider_" + e.PropertyName, this);
        }

        private DataTemplate CreateControlTemplate()
        {
            // The root panel uses this view model as DataContext, and its enabled state follows
            // IsAlive.
            FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(StackPanel));
            frameworkElementFactory.SetValue(StackPanel.DataContextProperty, this);
            frameworkElementFactory.SetBinding(StackPanel.IsEnabledProperty, new System.Windows.Data.Binding("IsAlive"));

            // Disabled elements do not show tooltips unless this is set. The inverted binding
            // below enables the warning tooltip only while IsAlive is false.
            frameworkElementFactory.SetValue(ToolTipService.ShowOnDisabledProperty, true);
            frameworkElementFactory.SetValue(StackPanel.ToolTipProperty, Localizer.Instance.GetGroupedString("MultiTrackControl", "NoAOTF1Warning", "No AOTF1 device available!"));
            Binding toolTipIsEnabledBinding = new Binding("IsAlive");
            toolTipIsEnabledBinding.Converter = ValueConverters.InvertBool;
            frameworkElementFactory.SetBinding(ToolTipService.IsEnabledProperty, toolTipIsEnabledBinding);

            // The main control inherits this view model as its DataContext from the root panel.
            FrameworkElementFactory aotfControl = new FrameworkElementFactory(typeof(AOTFControl));
            frameworkElementFactory.AppendChild(aotfControl);


            // Holds the TIRF options and collapses, taking no space, whenever IsTIRFAvailable is
            // false.
            FrameworkElementFactory advancedStackPanel = new FrameworkElementFactory(typeof(StackPanel));
            // Advanced Container
            advancedStackPanel.SetValue(AdvancedContainer.ShowAdvancedModeProperty, true);

            Binding isTIRFAvailableBinding = new Binding("IsTIRFAvailable");
            isTIRFAvailableBinding.Converter = ValueConverters.BoolToVisibilityCollapsed;
            advancedStackPanel.SetBinding(StackPanel.VisibilityProperty, isTIRFAvailableBinding);
            frameworkElementFactory.AppendChild(advancedStackPanel);

            FrameworkElementFactory tirfSynchronizedCheckBox = new FrameworkElementFactory(typeof(CheckBox));
            tirfSynchronizedCheckBox.SetValue(ContentControl.ContentProperty, Localizer.Instance.GetGroupedString("MultiTrackControl", "SeparateTIRFAngle", "Separate TIRF Angle and Section for all Channels"));
            Binding tirfSynchronizedBinding = new Binding();
            // Resolved by name in the scope where the template is used; the inverted value means a
            // checked box stands for an unsynchronized TIRF angle.
            tirfSynchronizedBinding.ElementName = "thisTrackDeviceControl";
            tirfSynchronizedBinding.Path = new PropertyPath("DataContext.IsTIRFAngleSynchronized");
            tirfSynchronizedBinding.Converter = ValueConverters.InvertBool;
            tirfSynchronizedCheckBox.SetBinding(CheckBox.IsCheckedProperty, tirfSynchronizedBinding);
            advancedStackPanel.AppendChild(tirfSynchronizedCheckBox);


            FrameworkElementFactory tirfAngleControl = new FrameworkElementFactory(typeof(TIRFAngleControl));
            // Bound to this instance's slider view model, so later changes to
            // TIRFSliderViewModel reach this control.
            tirfAngleControl.SetBinding(StackPanel.DataContextProperty, new Binding("TIRFSliderViewModel") { Source = this });
            advancedStackPanel.AppendChild(tirfAngleControl);

            // DataType ties the template to this view model type.
            return new DataTemplate() { DataType = typeof(AOTF1ViewModel), VisualTree = frameworkElementFactory };
        }
        #endregion
    }

    /// <summary>
    /// View model for the first LaserLine of the AOTF2.
    /// </summary>
    [DeviceViewModel("MTBAOTF2LaserLine1")]
    public class AOTF2LaserLine1ViewModel : LaserLineViewModel
    {
    }

    /// <summary>
    /// View model for the second LaserLine of the AOTF2.
    /// </summary>
    [DeviceViewModel("MTBAOTF2LaserLine2")]
    public class AOTF2LaserLine2ViewModel : LaserLineViewModel
    {
    }

    /// <summary>
    /// View model for the third LaserLine of the AOTF2.
    /// </summary>
    [DeviceViewModel("MTBAOTF2LaserLine3")]
    public class AOTF2LaserLine3ViewModel : LaserLineViewModel
    {
    }

    /// <summary>
    /// View model for the fourth LaserLine of the AOTF2.
    /// </summary>
    [DeviceViewModel("MTBAOTF2LaserLine4")]
    public class AOTF2LaserLine4ViewModel : LaserLineViewModel
    {
    }

    /// <summary>
    /// View model for the fifth LaserLine of the AOTF2.
    /// </summary>
    [DeviceViewModel("MTBAOTF2LaserLine5")]
    public class AOTF2LaserLine5ViewModel : LaserLineViewModel
    {
    }

    /// <summary>
    /// View model for the sixth LaserLine of the AOTF2.
    /// </summary>
    [DeviceViewModel("MTBAOTF2LaserLine6")]
    public class AOTF2LaserLine6ViewModel : LaserLineViewModel
    {
    }
}
