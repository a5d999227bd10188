/*
 * Presents the processing settings of an ApoTomeProcessing device to the UI as option lists and
 * bound selections. When a device is attached or removed, OnDeviceChanged rebuilds every option
 * list. When the device reports a change to one of its Actual... properties,
 * Device_PropertyChanged raises the matching view-model property so bindings read it again. Each
 * setter writes the requested value to the device and calls ApplyDevice. Each getter reads the
 * device's Actual value and finds the matching list item, so the UI shows what the device reports
 * rather than what was requested. The lists are long-lived collections that are cleared and
 * refilled in place.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.ApoTome.ViewModels
{
    [DeviceViewModel("ApoTomeProcessing")]
    public class ApoTomeProcessingViewModel : LightPathDeviceViewModel
    {
        #region private members

        #region local enums

        private enum TooltipMessage
        {
            Empty,
            Calibrated,
            CalibratedCheckGrid,
            NotCalibrated,
            CheckCamera,
            CameraNotSelected,
            UnspecifiedProblem
        }

        #endregion

        #region loggin
        // ReSharper disable StaticFieldInGenericType
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ApoTomeProcessingViewModel));
        // ReSharper restore StaticFieldInGenericType
        #endregion

        private ObservableCollection<GenericMetaDataModeHelper<ApoTomeAcquisitionMode>> liveModes =
            new ObservableCollection<GenericMetaDataModeHelper<ApoTomeAcquisitionMode>>();

        /// <summary>
        /// Holds the same three modes as the live list, but their labels come from separate
        /// localization keys, so the two choices can be labelled differently.
        /// </summary>
        private ObservableCollection<GenericMetaDataModeHelper<ApoTomeAcquisitionMode>> acquisitionModes =
            new ObservableCollection<GenericMetaDataModeHelper<ApoTomeAcquisitionMode>>();

        /// <summary>
        /// Phase counts 3 through 15; UpdatePhaseCountList fills it only while a device is
        /// attached.
        /// </summary>
        private ObservableCollection<GenericMetaDataModeHelper<int>> phaseCountList =
            new ObservableCollection<GenericMetaDataModeHelper<int>>();

        /// <summary>
        /// One entry per ApoTomeFilter value, in the order Enum.GetValues returns them.
        /// </summary>
        private ObservableCollection<GenericMetaDataModeHelper<ApoTomeFilter>> filters =
            new ObservableCollection<GenericMetaDataModeHelper<ApoTomeFilter>>();

        /// <summary>
        /// When a device is attached, the first entry is the "-" placeholder with an empty id, and
        /// the rest are built from id/name pairs in the device's camera list.
        /// </summary>
        private ObservableCollection<GenericMetaDataModeHelper<ApoTomeCameraIdAndName>> genericCameras =
            new ObservableCollection<GenericMetaDataModeHelper<ApoTomeCameraIdAndName>>();

        #endregion

        #region constructor

        public ApoTomeProcessingViewModel()
        { }

        #endregion

        #region properties

        /// <summary>
        /// A direct cast: the getter throws InvalidCastException if base.Device holds a device of
        /// another type, and returns null if no device is set.
        /// </summary>
        public ApoTomeProcessing Device
        {
            get { return (ApoTomeProcessing)base.Device; }
            set { base.Device = value; }
        }

        public override string Header
        {
            get
            {
                // With no device the header is empty; otherwise it is the localized device name,
                // with "ApoTome" passed as the default text.
                if (Device == null)
                    return string.Empty;

                return Localizer.Instance.GetString("ApoTomeControl_DeviceName", "ApoTome");
            }
        }

        public override string ToolTip
        {
            get
            {
                return "ApoTome Image Processing";
            }
        }

        /// <summary>
        /// Inverse of IsConnectedToHardwareSetting, for bindings that need the negated value.
        /// </summary>
        public bool NotRunningInSettingsEditor
        {
            get { return !base.IsConnectedToHardwareSetting; }
        }

        public bool IsCalibrated
        {
            get
            {
                if (Device == null)
                    return false;
                return Device.ActualIsCalibrated;
            }
        }

        public GenericMetaDataModeHelper<ApoTomeAcquisitionMode> SelectedLiveMode
        {
            get
            {
                // With no device this looks up Grid; with a device it looks up ActualLiveMode. It
                // returns null when nothing matches, which is always the case while the list is
                // still empty.
                return Device == null ? GetMetaDataByMode(liveModes, ApoTomeAcquisitionMode.Grid) : GetMetaDataByMode(liveModes, Device.ActualLiveMode);
            }
            set
            {
                // A null selection, or a missing device, leaves the device untouched.
                if (value != null && Device != null)
                {
                    Device.LiveMode = value.Value;
                    // The getter keeps showing the old Actual value until the device reports
                    // ActualLiveMode and Device_PropertyChanged passes that change on.
                    ApplyDevice(false);
                }
            }
        }

        public GenericMetaDataModeHelper<ApoTomeAcquisitionMode> SelectedAcquisitionMode
        {
            get
            {
                return Device == null ? GetMetaDataByMode(acquisitionModes, ApoTomeAcquisitionMode.Grid) : GetMetaDataByMode(acquisitionModes, Device.ActualAcquisitionMode);
            }
            set
            {
                if (value != null && Device != null)
                {
                    Device.AcquisitionMode = value.Value;
                    ApplyDevice(false);
                }
            }
        }

        public GenericMetaDataModeHelper<int> SelectedPhaseCount
        {
            get
            {
                // Falls back to a phase count of 5 when there is no device. For example, a
                // reported count of 7 returns the "7" entry, while 2 or 16 is not in the 3–15 list
                // and gives null.
                return Device == null ? GetMetaDataByMode(phaseCountList, 5) : GetMetaDataByMode(phaseCountList, Device.ActualPhaseCount);
            }
            set
            {
                if (value != null && Device != null)
                {
                    Device.PhaseCount = value.Value;
                    ApplyDevice(false);
                }
            }
        }

        public GenericMetaDataModeHelper<ApoTomeFilter> SelectedFilter
        {
            get
            {
                return Device == null ? GetMetaDataByMode(filters, ApoTomeFilter.Off) : GetMetaDataByMode(filters, Device.ActualFilter);
            }
            set
            {
                if (value != null && Device != null)
                {
                    Device.Filter = value.Value;
                    ApplyDevice(false);
                }
            }
        }

        public GenericMetaDataModeHelper<ApoTomeCameraIdAndName> SelectedGenericCamera
        {
            get
            {
                // Without a device this looks up ApoTomeDefaults.GenericCamera by id; with one, it
                // looks up the device's ActualGenericCamera. An id missing from the list gives
                // null.
                if (Device == null)
                    return GetCameraNameByComponentId(genericCameras, ApoTomeDefaults.GenericCamera);
                GenericMetaDataModeHelper<ApoTomeCameraIdAndName> retVal = GetCameraNameByComponentId(genericCameras, Device.ActualGenericCamera);

                return retVal;
            }
            set
            {
                if (value != null && Device != null)
                {
                    // Only the component id goes to the device, so choosing the "-" placeholder
                    // writes an empty id.
                    Device.GenericCamera = value.Value.ComponentId;
                    ApplyDevice(false);
                    // Unlike the other setters, this one raises its own change notification
                    // straight away, in addition to the one sent later when the device reports
                    // ActualGenericCamera.
                    OnPropertyChanged("SelectedGenericCamera");
                }
            }
        }

        public bool ImageNormalizationActive
        {
            get
            {
                // Reports off when no device is attached; in that case the setter does nothing.
                if (Device == null)
                    return false;
                return Device.ActualImageNormalization;
            }
            set
            {
                if (Device != null)
                {
                    Device.ImageNormalization = value;
                    ApplyDevice(false);
                }
            }
        }

        public ObservableCollection<GenericMetaDataModeHelper<ApoTomeAcquisitionMode>> LiveModes
        {
            get { return liveModes; }
        }

        public ObservableCollection<GenericMetaDataModeHelper<ApoTomeAcquisitionMode>> AcquisitionModes
        {
            get { return acquisitionModes; }
        }

        public  ObservableCollection<GenericMetaDataModeHelper<int>> PhaseCountList
        {
            get { return phaseCountList; }
        }

        public ObservableCollection<GenericMetaDataModeHelper<ApoTomeFilter>> Filters
        {
            get { return filters; }
        }

        public ObservableCollection<GenericMetaDataModeHelper<ApoTomeCameraIdAndName>> GenericCameras
        {
            get { return genericCameras; }
        }

        #endregion

        #region protected methods
        /// <summary>
        /// Maps each Actual... name from the device to the view-model property that reads it. Names
        /// not listed here are only logged and passed to the base handler.
        /// </summary>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            log.DebugFormat("[Apot] ApoTomeProcessingViewModel - Property Changed: {0}", e.PropertyName);
            base.Device_PropertyChanged(sender, e);

            // A configuration change can affect every value, so all properties are raised again at
            // once. This does not rebuild the option lists.
            if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                RaiseAllPropertiesChanged();
                return;
            }

            if (e.PropertyName.Equals("ActualIsCalibrated", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsCalibrated");
                return;
            }

            if (e.PropertyName.Equals("ActualLiveMode", StringComparison.Ordinal))
            {
                OnPropertyChanged("SelectedLiveMode");
                OnPropertyChanged("Header");
                return;
            }

            if (e.PropertyName.Equals("ActualAcquisitionMode", StringComparison.Ordinal))
            {
                OnPropertyChanged("SelectedAcquisitionMode");
                OnPropertyChanged("Header");
                return;
            }

            if (e.PropertyName.Equals("ActualPhaseCount", StringComparison.Ordinal))
            {
                OnPropertyChanged("SelectedPhaseCount");
                return;
            }

            if (e.PropertyName.Equals("ActualImageNormalization", StringComparison.Ordinal))
            {
                OnPropertyChanged("ImageNormalizationActive");
                return;
            }

            if (e.PropertyName.Equals("ActualFilter", StringComparison.Ordinal))
            {
                OnPropertyChanged("SelectedFilter");
                return;
            }

            if (e.PropertyName.Equals("ActualGenericCamera", StringComparison.Ordinal))
            {
                OnPropertyChanged("SelectedGenericCamera");
                return;
            }
            // The camera list itself changed, so its entries are rebuilt before the selection is
            // raised again. Otherwise the getter would search the old entries.
            if (e.PropertyName.Equals("ActualGenericCameraList", StringComparison.Ordinal))
            {
                UpdateGenericCameras();
                OnPropertyChanged("SelectedGenericCamera");
                return;
            }
        }

        /// <summary>
        /// Sets up the light path button as a toggle whose popup loads ApoTomeProcessingControl.
        /// Control and icon sources are written as "assembly;type".
        /// </summary>
        protected override void InitializeLightPathButtonInformation()
        {
            LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.ToggleOpenClose;
            LightPathButtonInformation.ControlSource =
                "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.ApoTome.Controls.ApoTomeProcessingControl";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightApoTome");
            LightPathButtonInformation.PopupHeadline = "ApoTome Image Processing";
        }

        protected override void OnDeviceChanged()
        {
            log.DebugFormat("[Apot] ApoTomeViewModel {0}) OnDeviceChanged", this);
            base.OnDeviceChanged();
            // Rebuilds all option lists for the new device; if the device was removed, the lists
            // are left empty.
            UpdateAll();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Linear search using Equals on each item's Value; returns the first match, or null for a
        /// null collection or when nothing matches. For the enums and int, Equals compares values,
        /// so a target of 5 finds the entry built for 5.
        /// </summary>
        private static GenericMetaDataModeHelper<T> GetMetaDataByMode<T>(ObservableCollection<GenericMetaDataModeHelper<T>> metaDataCollection, T targetValue)
        {
            if (metaDataCollection == null)
                return null;
            foreach (GenericMetaDataModeHelper<T> metaDataModeHelper in metaDataCollection)
            {
                if (metaDataModeHelper.Value.Equals(targetValue))
                    return metaDataModeHelper;
            }
            return null;
        }

        /// <summary>
        /// Compares ComponentId with ordinal, case-sensitive string Equals. A null componentId
        /// matches nothing, and an empty id matches the "-" placeholder.
        /// </summary>
        private static GenericMetaDataModeHelper<ApoTomeCameraIdAndName> GetCameraNameByComponentId(ObservableCollection<GenericMetaDataModeHelper<ApoTomeCameraIdAndName>> cameraNameCollection, String componentId)
        {
            if (cameraNameCollection == null)
                return null;

            foreach (GenericMetaDataModeHelper<ApoTomeCameraIdAndName> idAndName in cameraNameCollection)
            {
                if (idAndName.Value.ComponentId.Equals(componentId))
                    return idAndName;
            }

            return null;
        }

        private void UpdateLiveModes()
        {
            // Clears and refills the same collection rather than replacing it, so the bindings
            // that use it stay attached. With no device the list stays empty.
            var modes = liveModes;
            modes.Clear();

            if (Device != null)
            {
                ApoTomeAcquisitionMode enumValue = ApoTomeAcquisitionMode.Grid;
                String defaultValue = "*~Grid vivible";
                // The key is ApoTomeControl_LiveMode plus the enum name, for example
                // ApoTomeControl_LiveModeGrid; the literal is passed as the default text.
                String title = Localizer.Instance.GetString("ApoTomeControl_LiveMode" + enumValue.ToString(), defaultValue);
                modes.Add(new GenericMetaDataModeHelper<ApoTomeAcquisitionMode>(new MetadataListItem(enumValue, title), enumValue));

                enumValue = ApoTomeAcquisitionMode.OpticalSectioning;
                defaultValue = "*~Optical sectioning";
                title = Localizer.Instance.GetString("ApoTomeControl_LiveMode" + enumValue.ToString(), defaultValue);
                modes.Add(new GenericMetaDataModeHelper<ApoTomeAcquisitionMode>(new MetadataListItem(enumValue, title), enumValue));

                enumValue = ApoTomeAcquisitionMode.ConventionalFluorescence;
                defaultValue = "*~Conventional fluorescence";
                title = Localizer.Instance.GetString("ApoTomeControl_LiveMode" + enumValue.ToString(), defaultValue);
                modes.Add(new GenericMetaDataModeHelper<ApoTomeAcquisitionMode>(new MetadataListItem(enumValue, title), enumValue));
            }
            OnPropertyChanged("LiveModes");
        }

        private void UpdateAcquisitionModes()
        {
            var modes = acquisitionModes;
            modes.Clear();

            if (Device != null)
            {
                ApoTomeAcquisitionMode enumValue = ApoTomeAcquisitionMode.Grid;
                String defaultValue = "*~Grid vivible";
                // Same three modes as the live list, but the keys start with
                // ApoTomeControl_AcquisitionMode, for example
                // ApoTomeControl_AcquisitionModeOpticalSectioning.
                String title = Localizer.Instance.GetString("ApoTomeControl_AcquisitionMode" + enumValue.ToString(), defaultValue);
                modes.Add(new GenericMetaDataModeHelper<ApoTomeAcquisitionMode>(new MetadataListItem(enumValue, title), enumValue));

                enumValue = ApoTomeAcquisitionMode.OpticalSectioning;
                defaultValue = "*~Optical sectioning";
                title = Localizer.Instance.GetString("ApoTomeControl_AcquisitionMode" + enumValue.ToString(), defaultValue);
                modes.Add(new GenericMetaDataModeHelper<ApoTomeAcquisitionMode>(new MetadataListItem(enumValue, title), enumValue));

                enumValue = ApoTomeAcquisitionMode.ConventionalFluorescence;
                defaultValue = "*~Conventional fluorescence";
                title = Localizer.Instance.GetString("ApoTomeControl_AcquisitionMode" + enumValue.ToString(), defaultValue);
                modes.Add(new GenericMetaDataModeHelper<ApoTomeAcquisitionMode>(new MetadataListItem(enumValue, title), enumValue));
            }
            OnPropertyChanged("AcquisitionModes");
        }

        // It may not be the best option to hardcode phase count list, but there is no other way
        private void UpdatePhaseCountList()
        {
            var phaseCount = phaseCountList;
            phaseCount.Clear();

            if (Device != null)
            {
                // The range is inclusive, so there are 13 entries (3, 4, …, 15), each labelled
                // with its own number.
                for (int i = 3; i <= 15; i++)
                {
                    phaseCount.Add(new GenericMetaDataModeHelper<int>(new MetadataListItem(i, i.ToString()), i));
                }
            }
            OnPropertyChanged("PhaseCountList");
        }

        private void UpdateFilters()
        {
            var filterCollection = filters;
            filterCollection.Clear();

            if (Device != null)
            {
                // Enum.GetValues orders values by their underlying number. A new ApoTomeFilter
                // member appears here without other changes, with the key ApoTomeControl_Filter
                // plus its name.
                foreach (ApoTomeFilter filterMode in Enum.GetValues(typeof(ApoTomeFilter)))
                {
                    String defaultValue = @"*~" + filterMode.ToString();
                    String key = "ApoTomeControl_Filter" + filterMode.ToString();
                    String title = Localizer.Instance.GetString(key, defaultValue);
                    filterCollection.Add(new GenericMetaDataModeHelper<ApoTomeFilter>(new MetadataListItem(filterMode, title), filterMode));
                }
            }
            OnPropertyChanged("Filters");
        }

        private void UpdateGenericCameras()
        {
            var cameras = genericCameras;
            cameras.Clear();

            if (Device != null)
            {
                // The list is flat, with ids and names alternating. For example, ["c1", "Cam A",
                // "c2", "Cam B"] adds two cameras after the placeholder.
                var values = Device.ActualGenericCameraList;
                ApoTomeCameraIdAndName idAndNameOff = new ApoTomeCameraIdAndName(String.Empty, "-");
                cameras.Add(new GenericMetaDataModeHelper<ApoTomeCameraIdAndName>(new MetadataListItem(idAndNameOff, idAndNameOff.Name), idAndNameOff));
                if (values != null)
                {
                    for (int i = 0; i < values.Count; i += 2)
                    {
                        // An odd count leaves a final id without a name. With 5 items, two cameras
                        // are added; at i = 4 this check logs an error and drops the last item.
                        if (i + 1 >= values.Count)
                        {
                            log.Error("Camera list corrupted.");
                            break;
                        }

                        ApoTomeCameraIdAndName idAndName = new ApoTomeCameraIdAndName(values[i], values[i + 1]);
                        cameras.Add(new GenericMetaDataModeHelper<ApoTomeCameraIdAndName>(new MetadataListItem(idAndName, idAndName.Name), idAndName));
                    }
                }
            }
            OnPropertyChanged("GenericCameras");
        }

        /// <summary>
        /// Each list is rebuilt independently, and each rebuild raises only its own list property.
        /// The Selected... properties are not raised again here.
        /// </summary>
        private void UpdateAll()
        {
            UpdateLiveModes();
            UpdateAcquisitionModes();
            UpdateFilters();
            UpdatePhaseCountList();
            UpdateGenericCameras();
        }
        #endregion
    }
}
