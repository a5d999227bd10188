/*
 * Presents a processing device's live mode, acquisition mode, averaging count, normalization and
 * shading correction as bindable properties, and registers a pass-through entry for it in the
 * light path. Getters read the device's Actual* values and setters write the requested values
 * followed by ApplyDevice(false), so the view only changes when the device reports back.
 * Device_PropertyChanged turns each reported Actual* name into a change event for the matching
 * view property. The three selection lists are shared instances that UpdateAll rebuilds in place
 * whenever the device changes. The Selected* getters can only find an entry after those lists have
 * been filled for a non-null device.
 */
namespace Zenlelio.Micro.Devices.VivaTome2.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;

    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Devices.Compounds.ViewModels;
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;
    
    /// <summary>
    /// ViewModel for an VivaTome2Processing-MTB-device.
    /// </summary>
    [DeviceViewModel("VivaTome2Processing")]
    public class VivaTome2ProcessingViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// Shared by all instances; the "[Apot]" prefix in the debug messages below makes these
        /// entries easy to filter.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(VivaTome2ProcessingViewModel));

        /// <summary>
        /// Created once and only ever cleared and refilled, so a binding to LiveModes keeps the
        /// same collection for the view model's whole life.
        /// </summary>
        private ObservableCollection<GenericMetaDataModeHelper<VivaTome2AcquisitionMode>> liveModes = new ObservableCollection<GenericMetaDataModeHelper<VivaTome2AcquisitionMode>>();

        /// <summary>
        /// Filled with the same four modes as liveModes but labelled under a separate localization
        /// key prefix, so the two lists can be translated independently.
        /// </summary>
        private ObservableCollection<GenericMetaDataModeHelper<VivaTome2AcquisitionMode>> acquisitionModes = new ObservableCollection<GenericMetaDataModeHelper<VivaTome2AcquisitionMode>>();

        /// <summary>
        /// Holds the counts 1 to 10 while a device is set and is empty otherwise; see
        /// UpdateAveragingCountList.
        /// </summary>
        private ObservableCollection<GenericMetaDataModeHelper<int>> averagingCountList = new ObservableCollection<GenericMetaDataModeHelper<int>>();

        /// <summary>
        /// Initializes a new instance of the VivaTome2ProcessingViewModel class.
        /// </summary>
        public VivaTome2ProcessingViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the VivaTome2Processing device that this ViewModel represents.
        /// </summary>
        public new VivaTome2Processing Device
        {
            get
            {
                // A hard cast, so the base must hold either null or a VivaTome2Processing; any
                // other device type throws InvalidCastException here.
                return (VivaTome2Processing)base.Device;
            }

            set
            {
                base.Device = value;
            }
        }

        /// <summary>
        /// Gets Header.
        /// </summary>
        public override string Header
        {
            get
            {
                if (this.Device == null)
                {
                    // With no device the header is blank rather than the fallback name.
                    return string.Empty;
                }

                // The second argument is the text returned when the key has no localized entry.
                // Device_PropertyChanged raises Header again on live and acquisition mode changes.
                return Localizer.Instance.GetString("VivaTome2Control_DeviceName", "VivaTome2");
            }
        }

        /// <summary>
        /// Gets ToolTip.
        /// </summary>
        public override string ToolTip => "VivaTome2 Processing";

        /// <summary>
        /// Gets a value indicating whether not running in Settings Editor.
        /// </summary>
        public bool NotRunningInSettingsEditor => !IsConnectedToHardwareSetting;

        /// <summary>
        /// Gets a value indicating whether the Vivatome2 is calibreated.
        /// </summary>
        public bool IsCalibrated => this.Device != null && this.Device.ActualIsCalibrated;

        /// <summary>
        /// Gets a value indicating whether controls are enabled.
        /// </summary>
        public bool ControlsEnabled => true;

        /// <summary>
        /// Gets or sets the selected live mode.
        /// </summary>
        public GenericMetaDataModeHelper<VivaTome2AcquisitionMode> SelectedLiveMode
        {
            get
            {
                if (this.Device == null)
                {
                    // The fallback is looked up in the same list. While no device is set
                    // UpdateLiveModes leaves the list empty, so this normally yields null.
                    return GetMetaDataByMode(this.liveModes, VivaTome2AcquisitionMode.StandardTransmitted);
                }

                // Returns null when the device reports a mode that is not one of the four list
                // entries, leaving the selector blank.
                return GetMetaDataByMode(this.liveModes, this.Device.ActualLiveMode);
            }

            set
            {
                // A null selection, which a selector can push while its list is being cleared, is
                // ignored instead of being written to the device.
                if (value != null && this.Device != null)
                {
                    // Writes the requested LiveMode, not ActualLiveMode. The getter keeps
                    // returning the old entry until the device raises ActualLiveMode and
                    // Device_PropertyChanged refreshes the binding.
                    this.Device.LiveMode = value.Value;
                    this.ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected acquisition mode.
        /// </summary>
        public GenericMetaDataModeHelper<VivaTome2AcquisitionMode> SelectedAcquisitionMode
        {
            get
            {
                if (this.Device == null)
                {
                    // Same fallback pattern as SelectedLiveMode: with no device the list is empty
                    // and null comes back.
                    return GetMetaDataByMode(this.acquisitionModes, VivaTome2AcquisitionMode.StandardTransmitted);
                }

                return GetMetaDataByMode(this.acquisitionModes, this.Device.ActualAcquisitionMode);
            }

            set
            {
                if (value != null && this.Device != null)
                {
                    // The requested value is applied immediately; the displayed selection follows
                    // only once the device reports ActualAcquisitionMode.
                    this.Device.AcquisitionMode = value.Value;
                    this.ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected averaging count.
        /// </summary>
        public GenericMetaDataModeHelper<int> SelectedAveragingCount
        {
            get
            {
                if (this.Device == null)
                {
                    // 1 is the "No Averaging" entry, but as with the mode getters the list is
                    // empty while no device is set.
                    return GetMetaDataByMode(this.averagingCountList, 1);
                }

                // Any count outside 1 to 10 reported by the device has no entry and yields null.
                return GetMetaDataByMode(this.averagingCountList, this.Device.ActualAveragingCount);
            }

            set
            {
                if (value != null && this.Device != null)
                {
                    // Passes the integer count itself, for example 4 for the "4" entry or 1 for
                    // "No Averaging".
                    this.Device.AveragingCount = value.Value;
                    this.ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether normalization mode is active.
        /// </summary>
        public bool NormalizationActive
        {
            get
            {
                if (this.Device == null)
                {
                    // Reads as off while no device is attached.
                    return false;
                }

                return this.Device.ActualNormalization;
            }

            set
            {
                if (this.Device != null)
                {
                    // Unlike the selections, a bool has no null case, so every toggle with a
                    // device present writes and applies.
                    this.Device.Normalization = value;
                    this.ApplyDevice(false);
                }
            }
        }

        public bool ShadingCorrectionActive
        {
            get
            {
                // Reads as off while no device is attached, matching NormalizationActive.
                if (this.Device == null)
                {
                    return false;
                }

                return this.Device.ActualShadingCorrection;
            }

            set
            {
                if (this.Device != null)
                {
                    // The checkbox state is corrected through ActualShadingCorrection if the
                    // device keeps a different value.
                    this.Device.ShadingCorrection = value;
                    this.ApplyDevice(false);
                }
            }
        }

        /// <summary>
        /// Gets the live modes.
        /// </summary>
        public ObservableCollection<GenericMetaDataModeHelper<VivaTome2AcquisitionMode>> LiveModes => this.liveModes;

        /// <summary>
        /// Gets the acquisition modes.
        /// </summary>
        public ObservableCollection<GenericMetaDataModeHelper<VivaTome2AcquisitionMode>> AcquisitionModes => this.acquisitionModes;

        /// <summary>
        /// Gets the averaging count list.
        /// </summary>
        public ObservableCollection<GenericMetaDataModeHelper<int>> AveragingCountList => this.averagingCountList;

        /// <summary>
        /// This enumeration provides a way to select which message will appear in the tooltip of the light path button
        /// </summary>
        private enum TooltipMessage
        {
            // nothing to display
            Empty = 0,

            // VivaTome2 is considered calibrated if its corresponding flags (FocusOffsetInitialized, ...) are set
            Calibrated = 1,

            // Even if the VivaTome2 is not considered calibrated, it makes sense to test if the grid is in the light path
            CalibratedCheckGrid = 2,

            // If the VivaTome2 is not calibrated, let the user know
            NotCalibrated = 3,

            // Tooltip message if the camera shall be checked.
            CheckCamera = 4,

            // No camera for the VivaTome2 is in the light path
            CameraNotSelected = 5,

            // In the (hopefully) rare case that a problem occurred even though everything seemed ok before
            UnspecifiedProblem = 6,
        }

        /// <summary>
        /// Eventhandler of a property change in the underlying device. Update all viewmodel properties and fire change events.
        /// </summary>
        /// <param name="sender">The underlying Vivatome2 device</param>
        /// <param name="e">The property name that has changed</param>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Logged before any handling, so every notification from the device is traced,
            // including names that match none of the branches below.
            log.DebugFormat("[Apot] VivaTome2ProcessingViewModel - Property Changed: {0}", e.PropertyName);

            // The base handler runs first so base-class state is up to date before this class
            // raises its own events.
            base.Device_PropertyChanged(sender, e);

            // A configuration change can affect every value, so all bindings are refreshed and no
            // further mapping is needed.
            if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                this.RaiseAllPropertiesChanged();
                return;
            }

            // Names are compared ordinally and must match the device's property names exactly.
            // Each branch returns because a notification carries a single name.
            if (e.PropertyName.Equals("ActualIsCalibrated", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("IsCalibrated");
                return;
            }

            if (e.PropertyName.Equals("ActualLiveMode", StringComparison.Ordinal))
            {
                // Only the selection is re-raised. LiveModes itself is unchanged because the list
                // depends on the device instance, not its mode.
                this.OnPropertyChanged("SelectedLiveMode");
                this.OnPropertyChanged("Header");
                return;
            }

            if (e.PropertyName.Equals("ActualAcquisitionMode", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("SelectedAcquisitionMode");
                this.OnPropertyChanged("Header");
                return;
            }

            // Maps the device's ActualAveragingCount onto the averaging selector. The other
            // Actual* branches follow the same pattern for their own properties.
            if (e.PropertyName.Equals("ActualAveragingCount", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("SelectedAveragingCount");
                return;
            }

            if (e.PropertyName.Equals("ActualShadingCorrection", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("ShadingCorrectionActive");
                return;
            }

            // Last branch, so it needs no return; unmatched names fall through with nothing raised
            // beyond the base handler's work.
            if (e.PropertyName.Equals("ActualNormalization", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("NormalizationActive");
            }
        }

        /// <summary>
        /// Method implemented by derived classes to initialize information needed for light path popups and buttons.
        /// This must initialize IconSource to at least one value and set ControlSource to a valid string.
        /// Everything else can be set directly on the LightPathButtonInformation property.
        /// This method is called within the setter of the ConnectedInLightPath property when the value changes to true.
        /// Overrides of this method can be left out if the derived class should not be represented in the UI as settable component.
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            // Make this a pass-through entry in the light path.
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.Transparent;
            // The string pairs an assembly name and a full type name separated by a semicolon,
            // naming the control shown in the popup.
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.VivaTome2.Controls.VivaTome2ProcessingControl";
            // Satisfies the requirement that at least one icon source be set, using the same
            // assembly;resource form.
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightVivaTome");
            // The popup headline is a fixed string, unlike Header, which is localized.
            LightPathButtonInformation.PopupHeadline = "VivaTome2 Processing";
        }

        /// <summary>
        /// Called when DeviceChanged.
        /// </summary>
        protected override void OnDeviceChanged()
        {
            // Logged before the base call, so the entry shows even if the base handler throws.
            log.DebugFormat("[Apot] VivaTome2ViewModel {0}) OnDeviceChanged", this);
            // The base runs first so Device already returns the new instance when UpdateAll checks
            // it for null.
            base.OnDeviceChanged();
            // Rebuilds all three lists, leaving them empty when the new device is null.
            this.UpdateAll();
        }

        /// <summary>
        /// Linear search that returns the first helper whose Value equals targetValue. It returns
        /// null for a null collection, an empty collection or no match, so every caller must accept
        /// a null selection.
        /// </summary>
        private static GenericMetaDataModeHelper<T> GetMetaDataByMode<T>(ObservableCollection<GenericMetaDataModeHelper<T>> metaDataCollection, T targetValue)
        {
            if (metaDataCollection == null)
            {
                return null;
            }

            foreach (var metaData in metaDataCollection)
            {
                // Equals compares values, so two helpers built separately for the same enum member
                // or integer both match.
                if (metaData.Value.Equals(targetValue))
                {
                    return metaData;
                }
            }

            return null;
        }

        private void UpdateLiveModes()
        {
            var metaDataCollection = this.liveModes;
            // Clearing keeps the same collection instance that the view is bound to; the
            // ObservableCollection reports the removal and the later additions itself.
            metaDataCollection.Clear();

            if (this.Device != null)
            {
                // yellow text 'Transmitted'
                var modeTransmitted = VivaTome2AcquisitionMode.StandardTransmitted;
                var defaultLabel = "Transmitted";
                // Concatenating an enum with a string uses the member name, so this key is
                // "VivaTome2Control_LiveModeStandardTransmitted"; the English text is used when no
                // localized entry exists.
                var label = Localizer.Instance.GetString("VivaTome2Control_LiveMode" + modeTransmitted, defaultLabel);
                // Each helper carries both the display item and the raw mode. GetMetaDataByMode
                // matches on that raw value.
                metaDataCollection.Add(new GenericMetaDataModeHelper<VivaTome2AcquisitionMode>(new MetadataListItem(modeTransmitted, label), modeTransmitted));

                // yellow text 'OptSec'
                var modeOptSec = VivaTome2AcquisitionMode.DeepTissueOpticalSectioning;
                defaultLabel = "Optical sectioning";
                label = Localizer.Instance.GetString("VivaTome2Control_LiveMode" + modeOptSec, defaultLabel);
                metaDataCollection.Add(new GenericMetaDataModeHelper<VivaTome2AcquisitionMode>(new MetadataListItem(modeOptSec, label), modeOptSec));

                // yellow text 'G'
                var modeConventional = VivaTome2AcquisitionMode.SuperficialConventional;
                defaultLabel = "Conventional fluorescence";
                label = Localizer.Instance.GetString("VivaTome2Control_LiveMode" + modeConventional, defaultLabel);
                metaDataCollection.Add(new GenericMetaDataModeHelper<VivaTome2AcquisitionMode>(new MetadataListItem(modeConventional, label), modeConventional));

                // The entries are added in a fixed order, which is the order the selector shows
                // them.
                var modeSideBySide = VivaTome2AcquisitionMode.DualCamera;
                defaultLabel = "Side-by-Side";
                label = Localizer.Instance.GetString("VivaTome2Control_LiveMode" + modeSideBySide, defaultLabel);
                metaDataCollection.Add(new GenericMetaDataModeHelper<VivaTome2AcquisitionMode>(new MetadataListItem(modeSideBySide, label), modeSideBySide));
            }

            // Raised even though the instance is unchanged, so bindings that read the property
            // rather than listen to the collection also refresh.
            this.OnPropertyChanged("LiveModes");
        }

        private void UpdateAcquisitionModes()
        {
            var metaDataCollection = this.acquisitionModes;
            // Rebuilt in place for the same reason as liveModes.
            metaDataCollection.Clear();

            if (this.Device != null)
            {
                // yellow text 'Transmitted'
                var modeTransmitted = VivaTome2AcquisitionMode.StandardTransmitted;
                var defaultLabel = "Transmitted";
                // Uses the AcquisitionMode key prefix, for example
                // "VivaTome2Control_AcquisitionModeStandardTransmitted", so these labels are
                // separate from the live mode labels.
                var label = Localizer.Instance.GetString("VivaTome2Control_AcquisitionMode" + modeTransmitted, defaultLabel);
                metaDataCollection.Add(new GenericMetaDataModeHelper<VivaTome2AcquisitionMode>(new MetadataListItem(modeTransmitted, label), modeTransmitted));

                // yellow text 'OptSec'
                var modeOptSec = VivaTome2AcquisitionMode.DeepTissueOpticalSectioning;
                defaultLabel = "Optical sectioning";
                label = Localizer.Instance.GetString("VivaTome2Control_AcquisitionMode" + modeOptSec, defaultLabel); // localize: Mode "OptSec" for the yellow letters
                metaDataCollection.Add(new GenericMetaDataModeHelper<VivaTome2AcquisitionMode>(new MetadataListItem(modeOptSec, label), modeOptSec));

                // yellow text 'G'
                var modeConventional = VivaTome2AcquisitionMode.SuperficialConventional;
                defaultLabel = "Conventional fluorescence";
                label = Localizer.Instance.GetString("VivaTome2Control_AcquisitionMode" + modeConventional, defaultLabel); // localize: Mode "Conventional" for the yellow letters
                metaDataCollection.Add(new GenericMetaDataModeHelper<VivaTome2AcquisitionMode>(new MetadataListItem(modeConventional, label), modeConventional));

                // Same four modes in the same order as the live list, so both selectors line up.
                var modeSideBySide = VivaTome2AcquisitionMode.DualCamera;
                defaultLabel = "Side-by-Side";
                label = Localizer.Instance.GetString("VivaTome2Control_AcquisitionMode" + modeSideBySide, defaultLabel);
                metaDataCollection.Add(new GenericMetaDataModeHelper<VivaTome2AcquisitionMode>(new MetadataListItem(modeSideBySide, label), modeSideBySide));
            }

            this.OnPropertyChanged("AcquisitionModes");
        }

        private void UpdateAveragingCountList()
        {
            var metaDataCollection = this.averagingCountList;
            metaDataCollection.Clear();

            if (this.Device != null)
            {
                // The range is inclusive, giving ten entries whose values equal their position: 1,
                // 2, and so on up to 10.
                for (int i = 1; i <= 10; i++)
                {
                    if (i == 1)
                    {
                        // A count of 1 is shown as "No Averaging" but still carries the value 1,
                        // which is what AveragingCount receives.
                        metaDataCollection.Add(new GenericMetaDataModeHelper<int>(new MetadataListItem(i, "No Averaging"), i));
                    }
                    else
                    {
                        // Counts 2 to 10 use their digits as the label with no localization.
                        metaDataCollection.Add(new GenericMetaDataModeHelper<int>(new MetadataListItem(i, i.ToString()), i));
                    }
                }
            }

            this.OnPropertyChanged("AveragingCountList");
        }

        private void UpdateAll()
        {
            // The three rebuilds are independent of each other. Each raises its own list property
            // but none raises the matching Selected* property.
            this.UpdateLiveModes();
            this.UpdateAcquisitionModes();
            this.UpdateAveragingCountList();
        }
    }
}
