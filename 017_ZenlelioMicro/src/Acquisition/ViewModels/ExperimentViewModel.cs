/*
 * Lists, in the order they are applied, the points where an experiment applies a hardware setting,
 * and merges the selected one with the live microscope parameters so it can be shown and edited.
 * FillHardwareSettingUsers rebuilds HardwareSettingUsers from the experiment, its time series and
 * its activated tracks whenever they change. SetHardwareSettingFromSelectedTrack then picks the
 * selection, and assigning SelectedHardwareSetting recomputes the merged setting held in
 * deviceManager through GetMergedHardwareSetting. DeviceManager and Microscope handlers are
 * attached on initialization or activation and detached on uninitialization or deactivation.
 * Parameter responses are queued to the UI dispatcher and then written into deviceManager,
 * skipping any parameter that a setting up to the selected one actively controls.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Holds one selection at a time, and deviceManager is null whenever there is no selection, the
    /// selection has no setting name, or its setting cannot be resolved.
    /// </summary>
    public class ExperimentViewModel : SetupViewModelBase
    {
        /// <summary>
        /// Set by Initialize and cleared by Uninitialize, so it follows the microscope
        /// initialization events rather than being queried.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Resolved once, on the first read of GlobalHardwareSettings.
        /// </summary>
        private HardwareSettingCollection globalHardwareSettings;
        /// <summary>
        /// The merged HardwareSetting for the current selection, not the DeviceManager singleton;
        /// it is the object GetMergedHardwareSetting returns and the target of hardware updates.
        /// </summary>
        private HardwareSetting deviceManager;
        /// <summary>
        /// Created lazily by HardwareSettingUsers; its order is the apply order, which drives
        /// merging, the activation check for hardware updates and the Previous/Next walk.
        /// </summary>
        private ObservableCollection<HardwareSettingNode> hardwareSettingUsers;
        /// <summary>
        /// Static and stateless: it only asks WindowManager to show a window by name, and nothing
        /// in this view model is rebuilt by the call.
        /// </summary>
        public static void AddSetting()
        {
            WindowManager.Show("AddNewHardwareSettingWindow");
        }

        public ExperimentViewModel(TransactedExperimentViewModel owner)
        {
            // areChannelsDisabled is static, so constructing any instance overwrites the value
            // that every instance reads.
            areChannelsDisabled = AcquisitionOptions.IsChannelSupportDeactivated;
            PropertyChangedEventManager.AddHandler(Options.Instance, Options_PropertyChanged, string.Empty);
            this.OwnerViewModel = owner;
            // Removing before adding keeps exactly one handler even if this delegate was attached
            // before.
            DeviceManager.Instance.MicroscopeInitializationStateChanged -=
                DeviceManager_MicroscopeInitializationStateChanged;
            DeviceManager.Instance.MicroscopeInitializationStateChanged +=
                DeviceManager_MicroscopeInitializationStateChanged;
            // The state-change event reports only later changes, so an already initialized
            // microscope is handled here.
            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                Initialize();
            }
        }

        public HardwareSettingCollection ExperimentHardwareSettings
        {
            get
            {
                // Null when no experiment is set.
                return HardwareExperiment != null ? HardwareExperiment.HardwareSettingsPool : null;
            }
        }

        public DocumentInfoCollection GlobalHardwareSettings
        {
            get
            {
                // The cast throws InvalidCastException if the category holds another collection
                // type.
                if (globalHardwareSettings == null)
                {
                    globalHardwareSettings = (HardwareSettingCollection)
                        ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings];
                }

                // FindDataFiles is called on every read; the result is not cached.
                return ((IDocumentCollection)globalHardwareSettings).FindDataFiles(FindFileModes.None);
            }
        }

        public string BeforeHardwareSettingName
        {
            get
            {
                // Both name properties dereference HardwareExperiment directly, so they require an
                // experiment to be set.
                return HardwareExperiment.BeforeHardwareSettingName;
            }
            set
            {
                HardwareExperiment.BeforeHardwareSettingName = value;
            }
        }

        public string AfterHardwareSettingName
        {
            get
            {
                return HardwareExperiment.AfterHardwareSettingName;
            }
            set
            {
                HardwareExperiment.AfterHardwareSettingName = value;
            }
        }

        public string MicroscopeConfiguration
        {
            get
            {
                // Returns null unless both singletons exist; Initialize, Uninitialize and a
                // Configuration change raise this name so bindings re-read it.
                if (DeviceManager.Instance == null || Microscope.Instance == null)
                {
                    return null;
                }
                return DeviceManager.Instance.GetMergedConfigurationXml();
            }
        }

        public HardwareSetting MicroscopeDeviceManager
        {
            get { return deviceManager; }
        }

        HardwareSettingNode selectedHardwareSetting;

        public bool IsHardwareSettingSelected
        {
            // True only when a merged setting resolved; a selected node with an empty setting name
            // still yields false.
            get { return deviceManager != null; }
        }

        public bool IsInitialized
        {
            get
            {
                return isInitialized;
            }
        }

        public HardwareSettingNode SelectedHardwareSetting
        {
            get { return selectedHardwareSetting; }

            set
            {
                // Reference comparison: assigning the same node again neither notifies nor
                // recomputes the merge.
                if (value != selectedHardwareSetting)
                {
                    selectedHardwareSetting = value;
                    OnPropertyChanged("SelectedHardwareSetting");
                    // Runs after the notification, so listeners see the new node before
                    // MicroscopeDeviceManager changes.
                    this.SetDeviceManagerFromSelectedHardwareSetting();
                }
            }
        }

        public ObservableCollection<HardwareSettingNode> HardwareSettingUsers
        {
            get
            {
                if (hardwareSettingUsers == null)
                {
                    hardwareSettingUsers = new ObservableCollection<HardwareSettingNode>();
                }
                return hardwareSettingUsers;
            }
        }

        internal void OnActiveStateChanged(bool isActive)
        {
            // Activation re-attaches both DeviceManager handlers even when the microscope is not
            // initialized; deactivation detaches them, so responses and state changes are ignored
            // while inactive, and Microscope.PropertyChanged is left as it was.
            if (isActive)
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged -=
                    DeviceManager_MicroscopeInitializationStateChanged;
                DeviceManager.Instance.MicroscopeInitializationStateChanged +=
                    DeviceManager_MicroscopeInitializationStateChanged;

                DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ServiceResponseAvailable;
                DeviceManager.Instance.ServiceResponseAvailable += DeviceManager_ServiceResponseAvailable;
            }
            else
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged -=
                    DeviceManager_MicroscopeInitializationStateChanged;

                DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ServiceResponseAvailable;
            }
        }

        protected override void OnHardwareExperimentChanged()
        {
            // A null experiment leaves the list and the merged setting unchanged.
            if (HardwareExperiment != null)
            {
                OnPropertyChanged("ExperimentHardwareSettings");
                OnPropertyChanged("BeforeHardwareSettingName");
                OnPropertyChanged("AfterHardwareSettingName");

                // The old merged setting belongs to the previous experiment, so it is dropped
                // before the list is rebuilt.
                this.deviceManager = null;
                OnPropertyChanged("MicroscopeDeviceManager");
                OnPropertyChanged("IsHardwareSettingSelected");

                this.FillHardwareSettingUsers();
            }
        }

        public void ClearExperimentSettings()
        {
            HardwareExperimentFactory.ClearExperimentSettings(HardwareExperiment);
        }

        #region Walk through the LightPath selections

        /// <summary>
        /// Steps backwards with wrap-around: with three nodes and index 0 selected, the selection
        /// moves to index 2. With no selection, or one not in the list (IndexOf gives -1), it also
        /// goes to the last node.
        /// </summary>
        public void PreviousSetting()
        {
            if (HardwareSettingUsers.Count == 0)
            {
                return;
            }
            if (HardwareSettingUsers.Count > 0)
            {
                if (selectedHardwareSetting != null)
                {
                    int idx = HardwareSettingUsers.IndexOf(selectedHardwareSetting);
                    if (idx > 0)
                    {
                        SelectedHardwareSetting = HardwareSettingUsers[idx - 1];
                    }
                    else
                    {
                        SelectedHardwareSetting = HardwareSettingUsers[HardwareSettingUsers.Count - 1];
                    }
                }
                else
                {
                    SelectedHardwareSetting = HardwareSettingUsers[HardwareSettingUsers.Count - 1];
                }
            }
        }

        /// <summary>
        /// Steps forward with wrap-around: with three nodes and index 2 selected, Count 3 is not
        /// greater than idx + 1 = 3, so it wraps to index 0. A selection not in the list gives idx
        /// -1 and lands on index 0.
        /// </summary>
        public void NextSetting()
        {
            if (HardwareSettingUsers.Count == 0)
            {
                return;
            }
            if (HardwareSettingUsers.Count > 0)
            {
                if (selectedHardwareSetting != null)
                {
                    int idx = HardwareSettingUsers.IndexOf(selectedHardwareSetting);
                    if (HardwareSettingUsers.Count > idx + 1)
                    {
                        SelectedHardwareSetting = HardwareSettingUsers[idx + 1];
                    }
                    else
                    {
                        SelectedHardwareSetting = HardwareSettingUsers[0];
                    }
                }
                else
                {
                    SelectedHardwareSetting = HardwareSettingUsers[0];
                }
            }
        }

        #endregion //Walk through the LightPath selections

        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every experiment property name is forwarded unchanged before the special cases are
            // checked.
            OnPropertyChanged(e.PropertyName);

            // Track_IsActivated and Track_IsSelected are matched with Contains, so any name
            // containing them qualifies; the other names must match exactly by ordinal comparison.
            // A block switch, track change or channel change rebuilds the list, while a selection
            // change only reselects.
            if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal))
            {
                // An empty property name, which WPF treats as a change of every property, because
                // the whole block was replaced.
                OnPropertyChanged(string.Empty);
                this.FillHardwareSettingUsers();
            }
            else if (e.PropertyName.Contains("Track_IsActivated") ||
                     e.PropertyName.Equals("Track_Channels", StringComparison.Ordinal) ||
                     e.PropertyName.Equals("Tracks", StringComparison.Ordinal) ||
                     e.PropertyName.Equals("Track_Channel_Name", StringComparison.Ordinal))
            {
                this.FillHardwareSettingUsers();
            }
            else if (e.PropertyName.Contains("Track_IsSelected"))
            {
                this.SetHardwareSettingFromSelectedTrack();
            }
            else if (e.PropertyName == "IsActivated")
            {
                // IsActivated is handled only when it arrives as RoutedPropertyChangedEventArgs
                // from a TimeSeriesSetup, since that toggles the time point nodes.
                RoutedPropertyChangedEventArgs ex = e as RoutedPropertyChangedEventArgs;
                if (ex != null)
                {
                    if (ex.OriginalSource is TimeSeriesSetup)
                    {
                        this.FillHardwareSettingUsers();
                    }
                }
            }
        }

        private void SetDeviceManagerFromSelectedHardwareSetting()
        {
            // A node without a setting name has nothing to merge, so the merged setting is
            // cleared.
            if (selectedHardwareSetting != null && !string.IsNullOrEmpty(selectedHardwareSetting.HardwareSettingName))
            {
                deviceManager = this.GetMergedHardwareSetting(selectedHardwareSetting);
            }
            else
            {
                deviceManager = null;
            }

            OnPropertyChanged("MicroscopeDeviceManager");
            OnPropertyChanged("IsHardwareSettingSelected");
        }

        /// <summary>
        /// Builds the merge in list order: it starts from the actual hardware parameters, then
        /// folds in each node's setting until it reaches currentNode. It returns that node's own
        /// setting object, modified in place, or null when the list was never created, currentNode
        /// is not in the list, or its setting does not resolve. Nodes after currentNode are never
        /// read.
        /// </summary>
        private HardwareSetting GetMergedHardwareSetting(HardwareSettingNode currentNode)
        {
            if (hardwareSettingUsers == null)
            {
                return null;
            }

            var mergedCollectionGroup = new ParameterCollectionGroup();
            // The live hardware values are the base layer, so parameters that no setting mentions
            // still show their current state.
            mergedCollectionGroup.Merge(DeviceManager.Instance.GetActualParameterGroup(), false);
            foreach (var setting in HardwareSettingUsers)
            {
                var hwSetting = HardwareExperimentFactory.GetHardwareSetting(HardwareExperiment, setting.HardwareSettingName);
                // A node whose setting name resolves to nothing is skipped and contributes
                // nothing.
                if (hwSetting != null)
                {
                    mergedCollectionGroup.Merge(hwSetting.ParameterCollections, true);

                    // only one hardwaresetting (for merging) can be active at the moment.
                    if (setting != currentNode)
                    {
                        // After each earlier node, every collection accumulated so far is
                        // deactivated, so earlier settings pass on their values but not their
                        // activity. Only the current node is merged in without being deactivated
                        // afterwards.
                        foreach (var parameterCollection in mergedCollectionGroup)
                        {
                            parameterCollection.IsActivated = false;
                        }
                    }
                    else
                    {
                        // We need to catch 2 other special cases here:
                        // First all parameter values take from microscope, which may have wrong activity state
                        // second all parameters in the current profile are active. This leads to a problem
                        // as merging results in a hardware setting having certain none active parameters.
                        // when closing and reopening, these parameters are again activated overwriting the parameters
                        // originally in the collection.
                        bool oldRoutingStatus = hwSetting.ParameterCollections.IsEventRoutingEnabled;

                        // Event routing is off and a modification blocker keyed by this string is
                        // held while the merge writes into the setting; the same key must be
                        // removed and the prior routing state restored afterwards.
                        hwSetting.ParameterCollections.IsEventRoutingEnabled = false;
                        HardwareExperiment.AddModificationBlocker("ExperimentViewModel_GetMergedHardwareSetting");

                        // The accumulated group, which already holds this node's own collections,
                        // is merged back into them.
                        hwSetting.ParameterCollections.Merge(mergedCollectionGroup, false);

                        HardwareExperiment.RemoveModificationBlocker("ExperimentViewModel_GetMergedHardwareSetting");
                        hwSetting.ParameterCollections.IsEventRoutingEnabled = oldRoutingStatus;

                        hwSetting.IgnoreActivityOnLightPathUpdate = true;
                        return hwSetting;
                    }
                }
            }

            return null;
        }

        private void SettingChanged(string settingName, HardwareSettingType type)
        {
            // Every node shares this callback; the name and type are ignored and the merge for the
            // current selection is recomputed, even when another node changed.
            SetDeviceManagerFromSelectedHardwareSetting();
        }

        /// <summary>
        /// Rebuilds in apply order: Before Experiment, Before TimePoint, then Before and After for
        /// each activated track, After TimePoint, After Experiment. Time point nodes need an
        /// activated TimeSeriesSetup, track nodes need channel support enabled, and every
        /// block-level node needs an AcquisitionBlock.
        /// </summary>
        private void FillHardwareSettingUsers()
        {
            if (HardwareExperiment == null)
            {
                return;
            }

            // Old nodes are disposed before the list is cleared; the selected node may be one of
            // them and is afterwards used only to match its reference holder and type.
            foreach (var setting in HardwareSettingUsers)
            {
                setting.Dispose();
            }

            if (selectedHardwareSetting != null)
            {
                this.bufferOnFillNewUsers = selectedHardwareSetting;
            }

            HardwareSettingUsers.Clear();

            // Each add is skipped when a node with the same header and setting name already
            // exists.
            if (!UsedHardwareSettingsContains(headerBeforeExperiment, this.HardwareExperiment.BeforeHardwareSettingName))
            {
                HardwareSettingUsers.Add(new HardwareSettingNode(
                       HardwareExperiment,
                       HardwareSettingType.Before,
                       SettingChanged,
                       headerBeforeExperiment,
                       false));
            }

            var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (block != null)
            {
                var timeSeriesSetup = block.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
                if (timeSeriesSetup != null && timeSeriesSetup.IsActivated && !UsedHardwareSettingsContains(headerBeforeTimePoint, timeSeriesSetup.BeforeHardwareSettingName))
                {
                    HardwareSettingUsers.Add(new HardwareSettingNode(
                        timeSeriesSetup,
                        HardwareSettingType.Before,
                        SettingChanged,
                        headerBeforeTimePoint,
                        true));
                }

                var multiTrackSetup = block.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (multiTrackSetup != null && !areChannelsDisabled)
                {
                    foreach (var track in multiTrackSetup.Tracks)
                    {
                        if (track.IsActivated)
                        {
                            string label = string.Empty;
                            // Joins channel names with ", " and ends with ":". Channels A and B
                            // give "A, B:", so with the default text the header reads "Before A,
                            // B:"; a track without channels gives just ":".
                            for (int idxChname = 0; idxChname < track.Channels.Count; idxChname++)
                            {
                                label += track.Channels[idxChname].Name;
                                if (idxChname < track.Channels.Count - 1)
                                {
                                    label += ", ";
                                }
                            }

                            label += ":";

                            // Two activated tracks with the same channel names and the same
                            // setting name produce identical headers, so only the first gets a
                            // node.
                            if (!UsedHardwareSettingsContains(headerBeforeTrack + label, track.BeforeHardwareSettingName))
                            {
                                HardwareSettingUsers.Add(new HardwareSettingNode(
                                    track,
                                    HardwareSettingType.Before,
                                    SettingChanged,
                                    headerBeforeTrack + label,
                                    true));
                            }
                            if (!UsedHardwareSettingsContains(headerAfterTrack + label, track.AfterHardwareSettingName))
                            {
                                HardwareSettingUsers.Add(new HardwareSettingNode(
                                    track,
                                    HardwareSettingType.After,
                                    SettingChanged,
                                    headerAfterTrack + label,
                                    true));
                            }
                        }
                    }
                }

                if (timeSeriesSetup != null && timeSeriesSetup.IsActivated && !UsedHardwareSettingsContains(headerAfterTimePoint, timeSeriesSetup.AfterHardwareSettingName))
                {
                    HardwareSettingUsers.Add(new HardwareSettingNode(
                        timeSeriesSetup,
                        HardwareSettingType.After,
                        SettingChanged,
                        headerAfterTimePoint,
                        true));
                }
            }

            if (!UsedHardwareSettingsContains(headerAfterExperiment, this.HardwareExperiment.AfterHardwareSettingName))
            {
                HardwareSettingUsers.Add(new HardwareSettingNode(
                                        HardwareExperiment,
                                        HardwareSettingType.After,
                                        SettingChanged,
                                        headerAfterExperiment,
                                        false));
            }

            // The buffer is cleared here even if SetHardwareSettingFromSelectedTrack returned
            // early without using it.
            OnPropertyChanged("HardwareSettingUsers");
            this.SetHardwareSettingFromSelectedTrack();
            this.bufferOnFillNewUsers = null;
        }

        /// <summary>
        /// Chooses the selection in three steps. First, the node matching the buffered previous
        /// selection by reference holder and before/after type. Otherwise, the first node of the
        /// first track that is both selected and activated. Otherwise, only if nothing with a
        /// setting name is selected, the first node. Returns at once when there is no experiment,
        /// no AcquisitionBlock or no MultiTrackSetup.
        /// </summary>
        private void SetHardwareSettingFromSelectedTrack()
        {
            if (HardwareExperiment == null)
            {
                return;
            }

            var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (block == null)
            {
                return;
            }

            var multiTrackSetup = block.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            if (multiTrackSetup == null)
            {
                return;
            }

            HardwareSettingNode newSelection = null;
            if (this.bufferOnFillNewUsers != null)
            {
                foreach (var setting in this.HardwareSettingUsers)
                {
                    if (setting.HardwareSettingReferenceHolder.Equals(this.bufferOnFillNewUsers.HardwareSettingReferenceHolder) &&
                        setting.HardwareSettingType == this.bufferOnFillNewUsers.HardwareSettingType)
                    {
                        newSelection = setting;
                        this.bufferOnFillNewUsers = null;
                        break;
                    }
                }
            }

            if (newSelection == null)
            {
                foreach (var track in multiTrackSetup.Tracks)
                {
                    if (track.IsSelected && track.IsActivated)
                    {
                        foreach (var setting in this.HardwareSettingUsers)
                        {
                            // A track's Before node is added before its After node, so this finds
                            // the Before node unless it was skipped as a duplicate.
                            if (setting.HardwareSettingReferenceHolder.Equals(track))
                            {
                                newSelection = setting;
                                break;
                            }
                        }
                        // Only the first selected and activated track is considered, even if none
                        // of its nodes is in the list.
                        break;
                    }
                }
            }

            // Each branch assigns through the property, so changing the selection here also
            // recomputes the merged setting.
            if (this.HardwareSettingUsers.Count == 0)
            {
                this.SelectedHardwareSetting = null;
            }
            else if (newSelection != null && this.selectedHardwareSetting != newSelection)
            {
                this.SelectedHardwareSetting = newSelection;
            }
            else if (this.selectedHardwareSetting == null || string.IsNullOrEmpty(this.selectedHardwareSetting.HardwareSettingName))
            {
                if (this.HardwareSettingUsers.Count > 0)
                {
                    this.SelectedHardwareSetting = this.HardwareSettingUsers[0];
                }
            }
        }

        /// <summary>
        /// Linear search: header and setting name must both be equal by string ==, so two null
        /// setting names count as equal.
        /// </summary>
        private bool UsedHardwareSettingsContains(string header, string hardwareSettingName)
        {
            foreach (var setting in HardwareSettingUsers)
            {
                if (setting.Header == header && setting.HardwareSettingName == hardwareSettingName)
                {
                    return true;
                }
            }
            return false;
        }

        #region Localization

        /// <summary>
        /// The header strings are read once, at type initialization, and every node header and
        /// duplicate check uses these stored values.
        /// </summary>
        private static string headerBeforeExperiment = Localizer.Instance.GetGroupedString("AcquisitionLightPathSettingsControl", "HeaderBeforeExperiment", "Before Experiment:");
        private static string headerBeforeTimePoint = Localizer.Instance.GetGroupedString("AcquisitionLightPathSettingsControl", "HeaderBeforeTimePoint", "Before TimePoint:");
        private static string headerBeforeTrack = Localizer.Instance.GetGroupedString("AcquisitionLightPathSettingsControl", "HeaderBeforeTrack", "Before ");
        private static string headerAfterExperiment = Localizer.Instance.GetGroupedString("AcquisitionLightPathSettingsControl", "HeaderAfterExperiment", "After Experiment:");
        private static string headerAfterTimePoint = Localizer.Instance.GetGroupedString("AcquisitionLightPathSettingsControl", "HeaderAfterTimePoint", "After TimePoint:");
        private static string headerAfterTrack = Localizer.Instance.GetGroupedString("AcquisitionLightPathSettingsControl", "HeaderAfterTrack", "After ");

        #endregion //Localization

        #region new Stuff

        /// <summary>
        /// Static, so it is shared by all instances and updated by the constructor and by
        /// Options_PropertyChanged.
        /// </summary>
        private static bool areChannelsDisabled;
        /// <summary>
        /// Holds the previous selection during FillHardwareSettingUsers so it can be restored; it
        /// is cleared when matched or when the rebuild ends.
        /// </summary>
        private HardwareSettingNode bufferOnFillNewUsers;

        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs<bool> e)
        {
            // True means the microscope finished initializing; false tears the hardware link down.
            if (e.Data)
            {
                Initialize();
            }
            else
            {
                Uninitialize();
            }
        }

        private void Initialize()
        {
            OnPropertyChanged("MicroscopeConfiguration");

            if (Microscope.Instance != null)
            {
                Microscope.Instance.PropertyChanged -= Microscope_PropertyChanged;
                Microscope.Instance.PropertyChanged += Microscope_PropertyChanged;
            }

            DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ServiceResponseAvailable;
            DeviceManager.Instance.ServiceResponseAvailable += DeviceManager_ServiceResponseAvailable;

            isInitialized = true;
            OnPropertyChanged("IsInitialized");
        }

        private void Uninitialize()
        {
            // The merged setting is dropped first, so hardware updates, which require it, stop
            // applying.
            deviceManager = null;
            OnPropertyChanged("MicroscopeDeviceManager");
            OnPropertyChanged("IsHardwareSettingSelected");
            OnPropertyChanged("MicroscopeConfiguration");

            if (Microscope.Instance != null)
            {
                Microscope.Instance.PropertyChanged -= Microscope_PropertyChanged;
            }

            DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ServiceResponseAvailable;

            isInitialized = false;
            OnPropertyChanged("IsInitialized");
        }

        private void Microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Configuration change affects the merged configuration XML.
            if (e.PropertyName == "Configuration")
            {
                OnPropertyChanged("MicroscopeConfiguration");
            }
        }

        private void DeviceManager_ServiceResponseAvailable(object sender, ServiceResponseAvailableEventArgs eventArgs)
        {
            // Only parameter collection responses are used. The update is queued asynchronously on
            // the application dispatcher and works on the payload's Clone() result, from which it
            // removes entries.
            if (eventArgs.Response.Id == "ParameterCollections")
            {
                ParameterCollectionGroup coll = eventArgs.Response.GetPayload<ParameterCollectionGroup>().Clone();
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => UpdateMergedHardwareSettingFromHardware(coll)));
            }
        }

        /// <summary>
        /// Writes hardware-reported values into the merged setting, but only for writable
        /// parameters of non-camera devices that no setting up to the selected node actively
        /// controls. For example, if Before Experiment activates a parameter, a hardware report for
        /// it is dropped, while an inactive, writable parameter is applied.
        /// </summary>
        private void UpdateMergedHardwareSettingFromHardware(ParameterCollectionGroup updatedParameters)
        {
            if (updatedParameters == null || updatedParameters.Count == 0 || this.deviceManager == null || this.HardwareExperiment == null)
            {
                return;
            }

            // The blocker is held for the whole loop and removed with the same key afterwards.
            this.HardwareExperiment.AddModificationBlocker("ExperimentViewModel_UpdateMergedHardwareSettingFromHardware");
            foreach (var collection in updatedParameters)
            {
                var device = Microscope.Instance.GetDeviceById(collection.Id);
                if (device == null || device is Camera)
                {
                    continue; //handled by Camera.ParameterChanged
                }

                // Iterates backwards so RemoveAt does not shift entries not yet visited.
                for (int i = collection.Count - 1; i >= 0; i--)
                {
                    var parameter = device.FindParameter(collection.Id, collection[i].Name, false);
                    if ((parameter == null ||
                        parameter.IsReadOnly || IsParameterAnywhereInFrontActivated(selectedHardwareSetting, collection.Id, collection[i].Name)))
                    {
                        collection.RemoveAt(i);
                    }
                }

                if (collection.Count > 0)
                {
                    // Collections the filter has emptied are not applied at all.
                    deviceManager.ApplyParameters(collection);
                }
            }
            this.HardwareExperiment.RemoveModificationBlocker("ExperimentViewModel_UpdateMergedHardwareSettingFromHardware");
        }

        /// <summary>
        /// Walks the nodes in list order and returns true as soon as one resolved setting has the
        /// parameter activated, stopping after currentNode so later nodes are ignored. If
        /// currentNode is not in the list or its setting does not resolve, the walk runs to the
        /// end.
        /// </summary>
        private bool IsParameterAnywhereInFrontActivated(HardwareSettingNode currentNode, ComponentId deviceId, string parameterName)
        {
            if (hardwareSettingUsers == null || hardwareSettingUsers.Count == 0)
            {
                return false;
            }

            foreach (var setting in hardwareSettingUsers)
            {
                var hwSetting = HardwareExperimentFactory.GetHardwareSetting(this.HardwareExperiment, setting.HardwareSettingName);
                if (hwSetting != null)
                {
                    var param = hwSetting.Find(deviceId, parameterName);

                    if (param != null && param.IsActivated)
                    {
                        return true;
                    }

                    if (setting == currentNode)
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        private void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChannelSupportDeactivated")
            {
                // Refreshes the shared flag and rebuilds the list, which adds or removes the track
                // nodes.
                areChannelsDisabled = AcquisitionOptions.IsChannelSupportDeactivated;
                this.FillHardwareSettingUsers();
            }
        }
        #endregion new Stuff
    }
}
