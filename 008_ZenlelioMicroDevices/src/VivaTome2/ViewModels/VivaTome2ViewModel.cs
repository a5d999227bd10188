/*
 * Turns the state of the attached optical-sectioning hardware into text, flags and lists that the
 * panel binds to. Getters read the hardware's Actual* values. Setters write the requested values
 * and push them with ApplyDevice(false), so the panel only changes once the hardware reports back.
 * Device_PropertyChanged maps each reported hardware property to the view-model properties derived
 * from it and raises those. When the device or its configuration changes, UpdateAll rebuilds the
 * lookup tables before recomputing the warning and tooltip, because both read those tables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.VivaTome2.ViewModels
{
    /// <summary>
    /// Tagged with the device key VivaTome2, the same key the device popup window declares.
    /// </summary>
    [DeviceViewModelAttribute("VivaTome2")]
    public class VivaTome2ViewModel : Devices.ViewModels.LightPathDeviceViewModel
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(VivaTome2ViewModel));

        /// <summary>
        /// Keys for the tooltip suffix. UpdateTooltipMessages creates one entry per member, and
        /// Empty maps to empty text so the tooltip shows the device name alone.
        /// </summary>
        private enum TooltipMessage
        {
            Empty,
            Calibrated,
            CalibratedCheckGrid,
            NotCalibrated,
            DeviceSwitchedOff,
            UnspecifiedProblem,
        }

        /// <summary>
        /// Set by UpdateWarningStateAndTooltip from the status and the grid check. It starts as
        /// Empty, so the tooltip is only the device name until the first update.
        /// </summary>
        private TooltipMessage tooltipSuffix = TooltipMessage.Empty;

        /// <summary>
        /// Localized once in the constructor and used as the first part of every tooltip.
        /// </summary>
        private string localizedDeviceName;

        /// <summary>
        /// Status-to-text table rebuilt by UpdateStatusMessages. It stays empty while no device is
        /// attached, and ActualStatus then falls back to a literal text.
        /// </summary>
        private readonly Dictionary<VivaTome2Status, GenericMetaDataModeHelper<VivaTome2Status>> statuses = new Dictionary<VivaTome2Status, GenericMetaDataModeHelper<VivaTome2Status>>();
        /// <summary>
        /// Holds only the grids listed in the device configuration, in that order. SelectedGrid and
        /// RecommendedGridText search it, so a grid the configuration lacks resolves to null or to
        /// the undefined text.
        /// </summary>
        private readonly ObservableCollection<GenericMetaDataModeHelper<VivaTome2Grid>> grids = new ObservableCollection<GenericMetaDataModeHelper<VivaTome2Grid>>();
        private readonly ObservableCollection<string> filters = new ObservableCollection<string>();
        /// <summary>
        /// Filled for every TooltipMessage member whether or not a device exists. Until the first
        /// UpdateAll it is empty, which is why ToolTip and ActualStatus check ContainsKey first.
        /// </summary>
        private readonly Dictionary<TooltipMessage, GenericMetaDataModeHelper<TooltipMessage>> tooltipMessages = new Dictionary<TooltipMessage, GenericMetaDataModeHelper<TooltipMessage>>();

        /// <summary>
        /// A single instance refilled in place, so bindings to ActualDepthInfo keep the same
        /// reference.
        /// </summary>
        private readonly ObservableCollection<VivaTome2DepthInfoElement> actualDepthInfo = new ObservableCollection<VivaTome2DepthInfoElement>();

        /// <summary>
        /// Only logs and localizes the name. All tables stay empty until OnDeviceChanged or a
        /// Configuration change calls UpdateAll.
        /// </summary>
        public VivaTome2ViewModel()
        {
            log.DebugFormat(this.ToString() + "[VivaTome2ViewModel] created instance = {0}", this);

            localizedDeviceName = Localizer.Instance.GetString("VivaTome2Control_DeviceName", "VivaTome2");
        }

        /// <summary>
        /// Hides the base Device with a typed view. The getter casts, so a non-null base device of
        /// another type throws InvalidCastException.
        /// </summary>
        new public VivaTome2Hardware Device
        {
            get { return (VivaTome2Hardware)base.Device; }
            set { base.Device = value; }
        }

        public VivaTome2Configuration Configuration
        {
            // Null whenever no device is attached.
            get { return this.Device == null ? null : this.Device.Configuration; }
        }

        /// <summary>
        /// Shows the grid only in the Calibrated and NotCalibrated states. For example, ActualGrid
        /// LowGrid looks up the key VivaTome2GridShort_LowGrid and shows ? if that key has no text.
        /// Every other status shows the device name.
        /// </summary>
        public override string Header
        {
            get
            {
                if (this.Device == null)
                {
                    return string.Empty;
                }
                if (this.Device.ActualStatus == VivaTome2Status.Calibrated || this.Device.ActualStatus == VivaTome2Status.NotCalibrated)
                {
                    var prefixGrid = Localizer.Instance.GetString("VivaTome2Control_Grid", "Grid");
                    var gridSuffix = Localizer.Instance.GetString("VivaTome2GridShort_" + this.Device.ActualGrid, "?");
                    return prefixGrid + " " + gridSuffix;
                }
                else
                {
                    return Localizer.Instance.GetString("VivaTome2Control_DeviceName", "VivaTome2");
                }
            }
        }

        public override string ToolTip
        {
            get
            {
                // The suffix is dropped when connected to the hardware setting, so the settings
                // editor shows only the name. Otherwise, for example, NotCalibrated gives the
                // name, a dash, then that message's text.
                var basicTooltipText = tooltipMessages.ContainsKey(tooltipSuffix) && !IsConnectedToHardwareSetting ? tooltipMessages[tooltipSuffix].MetaData.Text : string.Empty;
                var compositeTooltip = string.IsNullOrEmpty(basicTooltipText) ? localizedDeviceName : string.Format("{0} - {1}", localizedDeviceName, basicTooltipText);

                return compositeTooltip;
            }
        }

        public bool NotRunningInSettingsEditor
        {
            get { return !IsConnectedToHardwareSetting; }
        }

        /// <summary>
        /// The setter stores the inverse as the requested switched-off flag and applies it. The
        /// getter keeps reading ActualDeviceSwitchedOff, so the toggle follows the hardware once it
        /// reports back and IsDeviceOn is raised.
        /// </summary>
        public bool IsDeviceOn
        {
            get { return (this.Device == null) ? false : !this.Device.ActualDeviceSwitchedOff; }
            set
            {
                if (this.Device != null)
                {
                    this.Device.DeviceSwitchedOff = !value;
                    ApplyDevice(false);
                }
            }
        }

        public bool IsCalibrated
        {
            get
            {
                if (this.Device == null)
                {
                    return false;
                }
                return this.Device.ActualIsCalibrated;
            }
        }

        public bool DepthInfoAvailable
        {
            // False in the settings editor even when depth data exists.
            get { return this.actualDepthInfo.Count > 0 && !IsConnectedToHardwareSetting; }
        }

        public ObservableCollection<VivaTome2DepthInfoElement> ActualDepthInfo
        {
            get { return this.actualDepthInfo; }
        }

        public string RecommendedGridText
        {
            get
            {
                if (this.Device != null)
                {
                    VivaTome2Grid grid = this.Device.ActualRecommendedGrid;
                    GenericMetaDataModeHelper<VivaTome2Grid> helper = GetMetaDataByMode(grids, grid);
                    if (helper != null)
                    {
                        return helper.MetaData.Text;
                    }
                }

                // Reached when there is no device or when the recommended grid is not among the
                // configured grids.
                return Localizer.Instance.GetString("VivaTome2Grid_Undefined", "-");
            }
        }

        public string ActualStatus
        {
            get
            {
                // Starting from UnknownDeviceError makes a missing device show that status text.
                // It also fails the Calibrated test below, so Device is never dereferenced while
                // null.
                VivaTome2Status actStatus = VivaTome2Status.UnknownDeviceError;
                if (this.Device != null)
                {
                    actStatus = this.Device.ActualStatus;
                }
                // A calibrated device on a grid other than the recommended one shows the
                // check-grid message instead of plain Calibrated, for example ActualGrid HighGrid
                // while LowGrid is recommended.
                if (actStatus == VivaTome2Status.Calibrated && this.Device.ActualGrid != this.Device.ActualRecommendedGrid &&
                    tooltipMessages.ContainsKey(TooltipMessage.CalibratedCheckGrid))
                {
                    return tooltipMessages[TooltipMessage.CalibratedCheckGrid].MetaData.Text;
                }

                // The literal applies while statuses is empty, that is, before
                // UpdateStatusMessages has run with a device.
                return statuses.ContainsKey(actStatus) ? statuses[actStatus].MetaData.Text : "Status unknown";
            }
        }

        /// <summary>
        /// Returns the entry matching the hardware's actual grid, or null if the configuration does
        /// not list that grid. Without a device, UpdateAll has emptied the list, so the lookup of
        /// Undefined also yields null.
        /// </summary>
        public GenericMetaDataModeHelper<VivaTome2Grid> SelectedGrid
        {
            get
            {
                if (this.Device == null)
                {
                    return GetMetaDataByMode(grids, VivaTome2Grid.Undefined);
                }
                else
                {
                    return GetMetaDataByMode(grids, this.Device.ActualGrid);
                }
            }
            set
            {
                // A null selection is ignored and nothing is sent to the device. The new grid is
                // only reflected once the hardware raises ActualGrid.
                if (value != null && this.Device != null)
                {
                    this.Device.Grid = value.Value;
                    ApplyDevice(false);
                }
            }
        }

        public string SelectedFilter
        {
            get
            {
                return "Nix";
            }
            set
            {
                OnPropertyChanged("SelectedFilter");
            }
        }

        /// <summary>
        /// Reports true without a device. The setter also raises Grids so that controls bound to
        /// the grid list re-evaluate when automatic control is switched.
        /// </summary>
        public bool AutomaticGridControlActive
        {
            get
            {
                if (this.Device == null)
                {
                    return true;
                }
                return this.Device.ActualAutomaticGridControl;
            }
            set
            {
                if (this.Device != null)
                {
                    this.Device.AutomaticGridControl = value;
                    ApplyDevice(false);
                }
                OnPropertyChanged("Grids");
            }
        }

        public Dictionary<VivaTome2Status, GenericMetaDataModeHelper<VivaTome2Status>> Statuses
        {
            get { return statuses; }
        }

        public ObservableCollection<GenericMetaDataModeHelper<VivaTome2Grid>> Grids
        {
            get { return grids; }
        }

        public ObservableCollection<string> Filters
        {
            get { return filters; }
        }

        /// <summary>
        /// Linear search that returns the first entry whose Value equals targetValue. It returns
        /// null for a null collection or when nothing matches. Equals compares the boxed enum
        /// values, so equal members match.
        /// </summary>
        private static GenericMetaDataModeHelper<T> GetMetaDataByMode<T>(ObservableCollection<GenericMetaDataModeHelper<T>> metaDataCollection, T targetValue)
        {
            if (metaDataCollection == null)
            {
                return null;
            }
            foreach (GenericMetaDataModeHelper<T> value in metaDataCollection)
            {
                if (value.Value.Equals(targetValue))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// The base handler runs first. Then each hardware property name, compared ordinally,
        /// raises only the view-model properties computed from it, and any other name has no
        /// further effect here. Configuration rebuilds everything because the grid, status and
        /// tooltip tables all depend on it.
        /// </summary>
        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            log.DebugFormat(this.ToString() + "[Device_PropertyChanged] PropertyName = {0}", e.PropertyName);
            base.Device_PropertyChanged(sender, e);
            if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                UpdateAll();
                RaiseAllPropertiesChanged();
            }
            else if (e.PropertyName.Equals("ActualStatus", StringComparison.Ordinal))
            {
                // The warning flag and the tooltip suffix are recomputed before the notifications,
                // so bindings read the new values.
                UpdateWarningStateAndTooltip();
                OnPropertyChanged("ActualStatus");
                OnPropertyChanged("AutomaticGridControlActive");
                OnPropertyChanged("IsAutomaticGridControlDisabled");
                OnPropertyChanged("Header");
            }
            else if (e.PropertyName.Equals("ActualIsCalibrated", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsCalibrated");
            }
            else if (e.PropertyName.Equals("ActualGrid", StringComparison.Ordinal))
            {
                // ActualStatus and Header are raised too, because a grid change can switch the
                // status between Calibrated and the check-grid message, and it changes the grid
                // shown in the header.
                UpdateWarningStateAndTooltip();
                OnPropertyChanged("SelectedGrid");
                OnPropertyChanged("ActualStatus");
                OnPropertyChanged("Header");
            }
            else if (e.PropertyName.Equals("ActualAutomaticGridControl", StringComparison.Ordinal))
            {
                OnPropertyChanged("AutomaticGridControlActive");
                OnPropertyChanged("IsAutomaticGridControlDisabled");
                OnPropertyChanged("Header");
            }
            else if (e.PropertyName.Equals("ActualRecommendedGrid", StringComparison.Ordinal))
            {
                UpdateWarningStateAndTooltip();
                OnPropertyChanged("RecommendedGridText");
                OnPropertyChanged("ActualStatus");
                OnPropertyChanged("Header");
            }
            else if (e.PropertyName.Equals("ActualRecommendedGridActive", StringComparison.Ordinal))
            {
                // The recommended grid's activity feeds the status text and the warning, so the
                // tooltip is recomputed along with the text.
                OnPropertyChanged("RecommendedGridText");
                UpdateWarningStateAndTooltip();
                OnPropertyChanged("ActualStatus");
            }
            else if (e.PropertyName.Equals("ActualDepthInfo", StringComparison.Ordinal))
            {
                // The collection is refilled before DepthInfoAvailable is raised, because that
                // property reads its count.
                UpdateDepthInfo();
                OnPropertyChanged("ActualDepthInfo");
                OnPropertyChanged("DepthInfoAvailable");
            }
            else if (e.PropertyName.Equals("ActualDeviceSwitchedOff", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsDeviceOn");
            }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            // The button opens a control rather than switching directly. Both sources below are
            // written as an assembly name and a full name separated by a semicolon.
            LightPathButtonInformation.LightPathButtonBehaviour = Devices.ViewModels.LightPathButtonBehaviour.ControlType;
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.VivaTome2.Controls.VivaTome2Control";
            LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightVivaTome");

            LightPathButtonInformation.PopupHeadline = "VivaTome2";
        }

        protected override void OnDeviceChanged()
        {
            log.DebugFormat(this.ToString() + "[OnDeviceChanged] for instance {0}", this);
            // The base work runs before UpdateAll, so the new device is in place when the tables
            // are rebuilt.
            base.OnDeviceChanged();

            UpdateAll();
        }

        /// <summary>
        /// Copies the device's depth entries into the bound collection, raising one collection
        /// change per Add. No device, or a null or empty device list, leaves the collection empty
        /// after Clear.
        /// </summary>
        private void UpdateDepthInfo()
        {
            var devDepthInfo = this.Device == null ? null : this.Device.ActualDepthInfo;
            actualDepthInfo.Clear();

            if (devDepthInfo!=null && devDepthInfo.Count>0)
            {
                foreach (var elem in devDepthInfo)
                {
                    actualDepthInfo.Add(elem);
                }
            }
        }

        /// <summary>
        /// Without a device it uses UnknownDeviceError with a grid counted as correct, which gives
        /// a warning and the UnspecifiedProblem suffix. The settings editor never shows the
        /// warning. NotCalibrated shows it, and so does Calibrated on HighGrid while LowGrid is
        /// recommended. Only Calibrated on the recommended grid clears it.
        /// </summary>
        private void UpdateWarningStateAndTooltip()
        {
            VivaTome2Status newStatus = VivaTome2Status.UnknownDeviceError;
            bool gridIsCorrect = true;

            if (this.Device != null)
            {
                newStatus = this.Device.ActualStatus;
                gridIsCorrect = (this.Device.ActualGrid == this.Device.ActualRecommendedGrid);
            }

            this.IsWarningShown =  (newStatus != VivaTome2Status.Calibrated || !gridIsCorrect) && !IsConnectedToHardwareSetting;
            switch (newStatus)
            {
                case VivaTome2Status.NotCalibrated:
                    tooltipSuffix = TooltipMessage.NotCalibrated;
                    break;

                case VivaTome2Status.DeviceSwitchedOff:
                    tooltipSuffix = TooltipMessage.DeviceSwitchedOff;
                    break;

                case VivaTome2Status.Calibrated:
                    if (gridIsCorrect)
                    {
                        tooltipSuffix = TooltipMessage.Calibrated;
                    }
                    else
                    {
                        tooltipSuffix = TooltipMessage.CalibratedCheckGrid;
                    }
                    break;

                default:
                    tooltipSuffix = TooltipMessage.UnspecifiedProblem;
                    break;
            }

            OnPropertyChanged("ToolTip");
        }

        /// <summary>
        /// Builds one entry per VivaTome2Status value. Each entry has an English fallback text and
        /// a localization key made of VivaTome2Control_Status plus the value name, for example
        /// VivaTome2Control_StatusCalibrated. The table is cleared first and stays empty with no
        /// device. Every branch, default included, assigns msg, so no entry inherits the previous
        /// text.
        /// </summary>
        private void UpdateStatusMessages()
        {
            var sp = statuses;
            sp.Clear();
            string msg = "";
            if (this.Device != null)
            {
                foreach (VivaTome2Status val in Enum.GetValues(typeof(VivaTome2Status)))
                {
                    switch (val)
                    {
                        case VivaTome2Status.Undefined:
                            msg = "Undefined";
                            break;

                        case VivaTome2Status.DevicePresent:
                            msg = "Device not present";
                            break;

                        case VivaTome2Status.CameraPresent:
                            msg = "Camera not present";
                            break;

                        case VivaTome2Status.FilterChangerPresent:
                            msg = "Filter changer not present";
                            break;

                        case VivaTome2Status.GridChangerPresent:
                            msg = "Grid changer not present";
                            break;

                        case VivaTome2Status.CalibrationChangerPresent:
                            msg = "Calibration on/off changer not present";
                            break;

                        case VivaTome2Status.DeviceSwitchedPresent:
                            msg = "Device on/off changer not present";
                            break;

                        case VivaTome2Status.ObjectiveChangerPresent:
                            msg = "Objective changer not present";
                            break;

                        case VivaTome2Status.UnknownDeviceError:
                            msg = "Unknown device error";
                            break;

                        case VivaTome2Status.DeviceSwitchedOff:
                            msg = "Device switched off / in standby";
                            break;

                        case VivaTome2Status.NotCalibrated:
                            msg = "Not calibrated";
                            break;

                        case VivaTome2Status.Calibrated:
                            msg = "Calibrated";
                            break;

                        case VivaTome2Status.MicroscopeNotSupported:
                            msg = "Microscope not supported";
                            break;

                        case VivaTome2Status.CamerasNotSupported:
                            msg = "Camers not supported";
                            break;

                        default:
                            msg = val.ToString();
                            break;
                    }
                    sp.Add(val, new GenericMetaDataModeHelper<VivaTome2Status>(new Micro.MetadataListItem(val, msg, string.Format("VivaTome2Control_Status{0}", val)), val));
                }
            }
            OnPropertyChanged("Statuses");
        }

        /// <summary>
        /// Lists the configured grids in their configured order. Each gets an English fallback text
        /// and the key VivaTome2Grid_ plus the grid name, for example VivaTome2Grid_LowGrid. A null
        /// Grids array leaves the list empty. When a device is present, its Configuration must be
        /// non-null.
        /// </summary>
        private void FillGridListItems()
        {
            var lst = grids;
            lst.Clear();

            string msg = "";

            if (this.Device != null)
            {
                int len = 0;
                if (this.Device != null)
                {
                    // This local array hides the field of the same name, which is filled through
                    // lst instead.
                    VivaTome2Grid[] grids = this.Device.Configuration.Grids;
                    if (grids != null)
                    {
                        len = grids.Length;
                        for (int i = 0; i < len; i++)
                        {
                            switch (grids[i])
                            {
                                case VivaTome2Grid.Undefined:
                                    msg = "UNDEFINED";
                                    break;

                                case VivaTome2Grid.Bypass:
                                    msg = "Bypass";
                                    break;

                                case VivaTome2Grid.HighGrid:
                                    msg = "High standard";
                                    break;

                                case VivaTome2Grid.HighThickGrid:
                                    msg = "High thick";
                                    break;

                                case VivaTome2Grid.LowGrid:
                                    msg = "Low standard";
                                    break;

                                default:
                                    msg = grids[i].ToString();
                                    break;
                            }

                            var metaData = new Micro.MetadataListItem(grids[i], msg, "VivaTome2Grid_" + grids[i]);
                            lst.Add(new GenericMetaDataModeHelper<VivaTome2Grid>(metaData, grids[i]));
                        }
                    }
                }
            }
            OnPropertyChanged("Grids");
        }

        /// <summary>
        /// Replaces the filter list with four fixed names and raises Filters.
        /// </summary>
        private void FillFilters()
        {
            var lst = filters;
            lst.Clear();
            lst.Add("Bypass");
            lst.Add("Low");
            lst.Add("High");
            lst.Add("High Thick");
            OnPropertyChanged("Filters");
        }

        /// <summary>
        /// Adds one entry per TooltipMessage member. Empty gets empty text. The others use the
        /// member name as fallback text and a key made of VivaTome2Control_ToolTip plus the name,
        /// for example VivaTome2Control_ToolTipNotCalibrated. ToolTip is raised later by
        /// UpdateWarningStateAndTooltip rather than here.
        /// </summary>
        private void UpdateTooltipMessages()
        {
            var tm = tooltipMessages;
            tm.Clear();

            foreach (TooltipMessage val in Enum.GetValues(typeof(TooltipMessage)))
            {
                if (val == TooltipMessage.Empty)
                {
                    tm.Add(val, new GenericMetaDataModeHelper<TooltipMessage>(new Micro.MetadataListItem(val, string.Empty), val));
                }
                else
                {
                    tm.Add(val, new GenericMetaDataModeHelper<TooltipMessage>(new Micro.MetadataListItem(val, val.ToString() ?? "", string.Format("VivaTome2Control_ToolTip{0}", val.ToString())), val));
                }
            }
        }

        /// <summary>
        /// The status, grid and tooltip tables are rebuilt before UpdateWarningStateAndTooltip
        /// raises ToolTip and before RaiseAllPropertiesChanged. This order ensures every getter
        /// reads the fresh tables.
        /// </summary>
        private void UpdateAll()
        {
            log.DebugFormat(this.ToString() + "[UpdateAll] for instance = {0}", this);
            UpdateStatusMessages();
            FillGridListItems();
            UpdateTooltipMessages();
            UpdateDepthInfo();
            UpdateWarningStateAndTooltip();
            RaiseAllPropertiesChanged();
        }
    }
}
