/*
 * Keeps an experiment block's list of tracks (each holding up to two camera channels) in step with
 * an observable list of track view models, and builds new tracks or channels when the contrast
 * window reports a chosen contrast method. Changes flow both ways. Edits to Setup.Tracks arrive
 * through the weak collection listener and rebuild or reorder the view models. Edits to the view
 * model list are mirrored back into Setup.Tracks. The flag isCurrentlyCollectionSynchronizing
 * stops each mirror from echoing back. Hardware settings for a new track come from the smart setup
 * engine's best proposal when one exists, otherwise from empty settings with unique names. The
 * class also runs exposure measurement across activated channels, copies TIRF angles from one
 * track to the others, and pushes the ApoTome activity flag to every track.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using Application;
    using Devices;
    using Devices.ApoTome;
    using Diagnostics;
    using LM;
    using SmartSetup;
    using SmartSetup.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using Utilities;

    /// <summary>
    /// Holds the track view models, listens to the Tracks collection of the current
    /// MultiTrackSetup, and reacts to microscope initialization. It must be disposed to detach from
    /// the singleton helper's PropertyChanged event, because that event keeps a reference to this
    /// instance.
    /// </summary>
    public class MultiTrackViewModel : SetupViewModelBase, ICollectionChangedHandler, IDisposable
    {
        #region Variables
        /// <summary>
        /// One view model per TrackSetup in Setup.Tracks, kept in the same order; its
        /// CollectionChanged handler writes adds, removes and moves back into Setup.Tracks.
        /// </summary>
        private ObservableCollection<TrackViewModel> trackViewModels = new ObservableCollection<TrackViewModel>();

        private bool isAreServoStopsShown = true;

        /// <summary>
        /// Receives collection changes of Setup.Tracks and calls OnObservedObjectCollectionChanged.
        /// It is created first in the constructor because OnSetupChanging and OnSetupChanged use it
        /// as soon as Setup is assigned.
        /// </summary>
        private WeakCollectionChangedEventListener collectionListener;

        /// <summary>
        /// True while the contrast base window is shown, so a second open request only retargets
        /// existingTrack instead of opening another window.
        /// </summary>
        private bool isContrastBaseWindowOpen;
        private Window contrastBaseWindow;
        /// <summary>
        /// Re-entrancy guard shared by the two synchronize methods and the two sort methods.
        /// Changing one collection raises a change on the other, and without this guard the handler
        /// would start the opposite mirror in the middle of the first one.
        /// </summary>
        private bool isCurrentlyCollectionSynchronizing;
        /// <summary>
        /// Target of contrast objects added from the window: null means each added contrast becomes
        /// a new track, otherwise it becomes a channel of this track. The field is cleared when the
        /// window closes.
        /// </summary>
        private TrackSetup existingTrack;
        /// <summary>
        /// Channels whose exposure measurement was started by the last StartExposureMeasure call;
        /// ChannelViewModel_PropertyChanged checks it to decide whether any measurement is still
        /// running.
        /// </summary>
        private List<ChannelViewModel> currentlyMeasuringChannelViewModels;
        /// <summary>
        /// Created on first access to ContrastBaseViewModel, so the contrast view model does not
        /// exist until the window is first opened.
        /// </summary>
        private Lazy<ContrastBaseViewModel> contrastBaseViewModel = new Lazy<ContrastBaseViewModel>();
        /// <summary>
        /// Guard for SetTIRFSynchronization, which sets IsTIRFAngleSynchronized on other tracks and
        /// so raises property changes that route back into that same method.
        /// </summary>
        private bool isTIRFAlreadySynchronizing;
        /// <summary>
        /// Created in InitializeDevices and released in UninitializeDevices; while it is null
        /// GetApoTomeActivity always reports false.
        /// </summary>
        private ApoTomeHardware apoTome;
        private bool isInitialized = false;
        private HardwareSetting deviceManager = null;
        #endregion Variables

        #region Events (1)

        public event EventHandler<ObjectDataEventArgs> TracksModified;

        #endregion Events

        #region Constructors (1)

        /// <summary>
        /// Order matters here: the listener must exist before OwnerViewModel is assigned, because
        /// that assignment can lead to a Setup assignment. The -= before += on the DeviceManager
        /// event prevents a double subscription. Device setup runs now only when the microscope is
        /// already initialized; otherwise the initialization-state event triggers it later.
        /// </summary>
        public MultiTrackViewModel(TransactedExperimentViewModel owner)
        {
            this.collectionListener = new WeakCollectionChangedEventListener(this);
            this.trackViewModels.CollectionChanged += new NotifyCollectionChangedEventHandler(TrackViewModels_CollectionChanged);
            MultiImagingDeviceHelper.Instance.PropertyChanged += new PropertyChangedEventHandler(MultiImagingDeviceHelper_PropertyChanged);
            this.OwnerViewModel = owner;

            DeviceManager.Instance.MicroscopeInitializationStateChanged -= new EventHandler<Zenlelio.Micro.EventArgs<bool>>(DeviceManager_MicroscopeInitializationStateChanged);
            DeviceManager.Instance.MicroscopeInitializationStateChanged += new EventHandler<Zenlelio.Micro.EventArgs<bool>>(DeviceManager_MicroscopeInitializationStateChanged);
            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                this.InitializeDevices();
            }
        }

        #endregion Constructors

        #region Properties (15)

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized
        {
            // Set by InitializeDevices and cleared by UninitializeDevices; both raise a change
            // notification for it.
            get { return this.isInitialized; }
        }

        /// <summary>
        /// Gets a value indicating whether [are tracks visible].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [are tracks visible]; otherwise, <c>false</c>.
        /// </value>
        public bool AreTracksVisible
        {
            // Mirrors the helper's dual camera flag; MultiImagingDeviceHelper_PropertyChanged
            // raises the change notification for it when that flag changes.
            get 
            {
                return MultiImagingDeviceHelper.Instance.IsDualCameraAvailable;
            }
        }

        /// <summary>
        /// Gets or sets the setup.
        /// </summary>
        /// <value>
        /// The setup.
        /// </value>
        public new MultiTrackSetup Setup
        {
            // The cast assumes base.Setup holds a MultiTrackSetup; a base setup of any other type
            // makes the getter throw InvalidCastException, while null passes through.
            get { return (MultiTrackSetup)base.Setup; }
            set { base.Setup = value; }
        }

        /// <summary>
        /// Gets the channel view models.
        /// </summary>
        /// <value>
        /// The channel view models.
        /// </value>
        public ObservableCollection<TrackViewModel> TrackViewModels
        {
            get { return this.trackViewModels; }
        }

        /// <summary>
        /// Gets the microscope configuration.
        /// </summary>
        /// <value>
        /// The microscope configuration.
        /// </value>
        public string MicroscopeConfiguration
        {
            // Returns null until both the device manager and the microscope singletons exist. It
            // is recomputed on each read, and InitializeDevices, UninitializeDevices and the
            // microscope Configuration change raise its notification.
            get
            {
                if (DeviceManager.Instance == null || Microscope.Instance == null)
                {
                    return null;
                }

                return DeviceManager.Instance.GetMergedConfigurationXml();
            }
        }

        /// <summary>
        /// Gets the device manager.
        /// </summary>
        /// <value>
        /// The device manager.
        /// </value>
        public HardwareSetting MicroscopeDeviceManager
        {
            // The hardware setting named by the imaging track's before setting name, assigned by
            // SetImagingSetupTrackProperties; null when no track exists or the devices are
            // uninitialized.
            get { return this.deviceManager; }
            private set
            {
                this.deviceManager = value;
                this.OnPropertyChanged("MicroscopeDeviceManager");
            }
        }

        /// <summary>
        /// Gets the property if the servo stops should be shown.
        /// </summary>
        /// <value>
        /// The channel view models.
        /// </value>
        public bool AreServoStopsShown
        {
            get { return this.isAreServoStopsShown; }
            set 
            {
                // Notifies only on a real change, so re-assigning the same value raises no event.
                if (this.isAreServoStopsShown != value)
                {
                    this.isAreServoStopsShown = value;
                    this.OnPropertyChanged("AreServoStopsShown");
                }
            }
        }

        /// <summary>
        /// Gets the imaging track.
        /// </summary>
        /// <value>
        /// The imaging track.
        /// </value>
        public TrackViewModel ImagingTrackViewModel
        {
            // Picks the track by the rules of GetImagingSetupTrack and returns the view model
            // whose Setup is that track, or null when no view model wraps it.
            get
            {
                TrackSetup currentTrack = this.GetImagingSetupTrack();

                TrackViewModel result = this.TrackViewModels.FirstOrDefault(x => x.Setup == currentTrack);

                return result;
            }
        }

        internal ContrastBaseViewModel ContrastBaseViewModel
        {
            get { return this.contrastBaseViewModel.Value; }
        }

        private TrackSetupCollection Tracks
        {
            // Shortcut to the current setup's tracks; it requires Setup to be assigned.
            get { return this.Setup.Tracks; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Always records the target track, even when the window is already open, so that the next
        /// contrast added in the open window goes to this track.
        /// </summary>
        public void OpenContrastWindow(TrackSetup trackReference)
        {
            this.existingTrack = trackReference;

            // Hack: As long as changing channels inside the window also lead to the creation of new tracks open only one instance of the contrast base window.
            if (!this.isContrastBaseWindowOpen)
            {
                this.OpenContrastWindowInternal();
            }
        }

        /// <summary>
        /// A null target makes ContrastBaseAdded create a separate new track for each contrast
        /// chosen.
        /// </summary>
        public void UserAddNewTrack()
        {
            this.OpenContrastWindow(null);
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift unvisited items. A track left with no
        /// channels is removed from trackViewModels, and TrackViewModels_CollectionChanged then
        /// removes its TrackSetup from Setup.Tracks.
        /// </summary>
        public void RemoveSelectedChannels(TrackViewModel trackViewModel)
        {
            for (int iPos = trackViewModel.ChannelViewModels.Count - 1; iPos >= 0; iPos--)
            {
                if (trackViewModel.ChannelViewModels[iPos].IsSelected)
                {
                    trackViewModel.ChannelViewModels.RemoveAt(iPos);
                }
            }

            if (trackViewModel.ChannelViewModels.Count == 0)
            {
                this.trackViewModels.Remove(trackViewModel);
            }
        }

        /// <summary>
        /// Re-running detaches the handler from the previous batch before the list is reused. Only
        /// activated channels inside activated tracks are measured. The -= before += keeps a
        /// channel from being subscribed twice when it was still in an earlier batch. A warning is
        /// logged when no channel qualifies.
        /// </summary>
        public void StartExposureMeasure(bool isLiveAlreadyStarted)
        {
            if (this.currentlyMeasuringChannelViewModels == null)
            {
                this.currentlyMeasuringChannelViewModels = new List<ChannelViewModel>();
            }
            else
            {
                foreach (ChannelViewModel oItem in this.currentlyMeasuringChannelViewModels)
                {
                    oItem.PropertyChanged -= new PropertyChangedEventHandler(ChannelViewModel_PropertyChanged);
                }

                this.currentlyMeasuringChannelViewModels.Clear();
            }

            bool isContainsChannel = false;
            // Iterate through all activated tracks and their channels.
            foreach (TrackViewModel trackViewModel in this.trackViewModels)
            {
                if (trackViewModel.IsActivated)
                {
                    foreach (ChannelViewModel channelViewModel in trackViewModel.ChannelViewModels)
                    {
                        if (channelViewModel.IsActivated)
                        {
                            isContainsChannel = true;

                            channelViewModel.PropertyChanged -= new PropertyChangedEventHandler(ChannelViewModel_PropertyChanged);
                            channelViewModel.PropertyChanged += new PropertyChangedEventHandler(ChannelViewModel_PropertyChanged);

                            this.currentlyMeasuringChannelViewModels.Add(channelViewModel);
                            
                            // This will start the exposure measure.
                            channelViewModel.StartExposureMeasure(isLiveAlreadyStarted);
                        }
                    }
                }
            }

            if (!isContainsChannel)
            {
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetGroupedString("MultiTrackControl", "ExposureMeasureWarningNoChannels",
                     "No activated channel found!\n\nPlease add a valid channel or activate existing ones.")));
            }
        }

        /// <summary>
        /// Stops only channels still reporting IsCameraMeasuring. Their handlers stay attached
        /// until each channel reports the end of measuring, which ChannelViewModel_PropertyChanged
        /// uses to detach them.
        /// </summary>
        public void StopExposureMeasure()
        {
            if (this.currentlyMeasuringChannelViewModels == null || this.currentlyMeasuringChannelViewModels.Count == 0)
            {
                return;
            }

            foreach (ChannelViewModel item in this.currentlyMeasuringChannelViewModels)
            {
                if (item.IsCameraMeasuring)
                {
                    item.StopMeasureExposureTime();
                }
            }
        }

        /// <summary>
        /// The first selected channel in track order wins. Otherwise the first activated channel
        /// wins, ignoring whether its track is activated. Null is returned when no channel is
        /// selected or activated.
        /// </summary>
        public ChannelViewModel GetLiveCameraChannel()
        {
            foreach (TrackViewModel trackViewModel in this.trackViewModels)
            {
                foreach (ChannelViewModel channelViewModel in trackViewModel.ChannelViewModels)
                {
                    if (channelViewModel.IsSelected)
                    {
                        return channelViewModel;
                    }
                }
            }

            foreach (TrackViewModel trackViewModel in this.trackViewModels)
            {
                foreach (ChannelViewModel channelViewModel in trackViewModel.ChannelViewModels)
                {
                    if (channelViewModel.IsActivated)
                    {
                        return channelViewModel;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Clears IsSelected on every other track and on all their channels; the given track and
        /// its own channels are left unchanged.
        /// </summary>
        public void DeselectAllBut(TrackSetup track)
        {
            foreach (TrackSetup item in this.Tracks)
            {
                if (!item.Equals(track))
                {
                    item.IsSelected = false;
                    foreach (ChannelSetup channel in item.Channels)
                    {
                        channel.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Called through the weak listener for changes of Setup.Tracks. A Move only reorders the
        /// existing view models; every other action rebuilds the view model list to match the
        /// tracks.
        /// </summary>
        void ICollectionChangedHandler.OnObservedObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Move)
            {
                this.SynchronizeTrackViewModelsWithTracks();
            }
            else
            {
                this.SortTrackViewModels();
            }
        }

        /// <summary>
        /// Returns desiredName unchanged for a null setup or empty name. Otherwise it keeps the
        /// text before the first underscore and adds "_count" when count is above 1. On a clash it
        /// retries with count + 1, and the outer loop goes on checking the remaining channels
        /// against the retried name. Example: desired "DAPI_3" with existing channels "DAPI" and
        /// "DAPI_2": "DAPI" clashes, count 2 gives "DAPI_2", which clashes, count 3 gives "DAPI_3",
        /// which is returned.
        /// </summary>
        internal static string GetUniqueChannelName(MultiTrackSetup multiTrackSetup, int count, string desiredName)
        {
            if (multiTrackSetup == null || string.IsNullOrEmpty(desiredName))
            {
                return desiredName;
            }

            string[] splittedChannelName =  desiredName.Split('_');
            string name = splittedChannelName[0];
            string uniqueChannelName = name + (count == 0 || count == 1 ? string.Empty : "_" + count.ToString());

            foreach (TrackSetup track in multiTrackSetup.Tracks)
            {
                foreach (ChannelSetup channel in track.Channels)
                {
                    if (channel.Name == uniqueChannelName)
                    {
                        count++;
                        uniqueChannelName = MultiTrackViewModel.GetUniqueChannelName(multiTrackSetup, count, desiredName);
                    }
                }
            }

            return uniqueChannelName;
        }

        /// <summary>
        /// Sets the selected camera availability.
        /// </summary>
        internal void SetSelectedCameraAvailability()
        {
            // Lets each channel re-evaluate which imaging devices it can use; every channel in
            // every track is visited, activated or not.
            foreach (TrackViewModel trackViewModel in this.TrackViewModels)
            {
                foreach (ChannelViewModel channelViewModel in trackViewModel.ChannelViewModels)
                {
                    channelViewModel.SetImagingDeviceAvailability();
                }
            }
        }

        /// <summary>
        /// Reloads Setup from the current block only when that block is an AcquisitionBlock; for
        /// other blocks the previous Setup stays in place.
        /// </summary>
        protected override void OnHardwareExperimentChanged()
        {
            if (this.HardwareExperiment != null)
            {
                AcquisitionBlock currentBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

                if (currentBlock != null)
                {
                    this.Setup = (MultiTrackSetup)currentBlock.GetDimensionSetup(typeof(MultiTrackSetup));

                    this.SetApoTomeModeEnabledFlag();
                }
            }
        }

        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new current block or a replaced MultiTrackSetup reloads Setup. Only a block change
            // also refreshes the ApoTome flag, since a different block can carry a different phase
            // setup.
            if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal)
                || e.PropertyName.Equals("MultiTrackSetup", StringComparison.Ordinal))
            {
                AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

                if (acquisitionBlock != null)
                {
                    this.Setup = (MultiTrackSetup)acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));
                }

                if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal))
                {
                    this.SetApoTomeModeEnabledFlag();
                }
            }
            else if (e.PropertyName.Equals("ApoTomePhaseSetup", StringComparison.Ordinal))
            {
                this.SetApoTomeModeEnabledFlag();
            }
            else if (e.PropertyName.Equals("IsActivated", StringComparison.Ordinal))
            {
                // An activation toggle counts here only when it started on an ApoTomePhaseSetup;
                // IsActivated changes from any other source do not touch the ApoTome flag.
                RoutedPropertyChangedEventArgs routedArgs = e as RoutedPropertyChangedEventArgs;

                if (routedArgs != null)
                {
                    if (routedArgs.OriginalSource is ApoTomePhaseSetup)
                    {
                        this.SetApoTomeModeEnabledFlag();
                    }
                }
            }
        }

        /// <summary>
        /// The old Tracks collection must be detached before Setup is replaced; otherwise its
        /// changes would keep driving the view models of the new setup.
        /// </summary>
        protected override void OnSetupChanging()
        {
            base.OnSetupChanging();

            if (this.Setup != null)
            {
                this.collectionListener.StopListening(this.Setup.Tracks);
            }
        }

        /// <summary>
        /// The listener is attached before the view models are rebuilt, so later changes to the new
        /// tracks are seen. Indices and the imaging track are set after the rebuild because both
        /// depend on the new view model list.
        /// </summary>
        protected override void OnSetupChanged()
        {
            base.OnSetupChanged();

            if (this.Setup != null)
            {
                this.collectionListener.StartListening(this.Setup.Tracks);
                
                this.SynchronizeTrackViewModelsWithTracks();
                this.SetTrackViewModelIndices();
                this.SetImagingSetupTrackProperties();
            }
        }

        /// <summary>
        /// Calls the disposing path and suppresses finalization, following the standard dispose
        /// pattern.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches from the owned collection, the singleton helper and the device manager, and
        /// releases the devices; those events would otherwise keep this instance reachable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.trackViewModels.CollectionChanged -= new NotifyCollectionChangedEventHandler(TrackViewModels_CollectionChanged);
                MultiImagingDeviceHelper.Instance.PropertyChanged -= new PropertyChangedEventHandler(MultiImagingDeviceHelper_PropertyChanged);
                DeviceManager.Instance.MicroscopeInitializationStateChanged -= new EventHandler<Zenlelio.Micro.EventArgs<bool>>(DeviceManager_MicroscopeInitializationStateChanged);
                this.UninitializeDevices();
            }
        }

        /// <summary>
        /// Only track view model changes are handled here. Each is first re-raised through
        /// OnRoutedPropertyChanged with the track view model as sender. TIRF-related changes start
        /// angle synchronization with that track as origin. Selection and activation changes
        /// refresh the imaging track only when their original source is a TrackSetup.
        /// </summary>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnObservedObjectPropertyChanged(sender, e);

            if (sender is TrackViewModel)
            {
                this.OnRoutedPropertyChanged(e.PropertyName, sender);

                switch (e.PropertyName)
                {
                    case "IsTIRFAngleSynchronized":
                    case "TIRFSlider_ActualTIRFAngle":
                    case "TIRFSlider_ActualTIRFAngleSection":
                        {
                            TrackViewModel trackViewModel = (TrackViewModel)sender;
                            this.SetTIRFSynchronization(trackViewModel, trackViewModel.IsTIRFAngleSynchronized);
                            break;
                        }
                    case "IsSelected":
                    case "IsActivated":
                        {
                            RoutedPropertyChangedEventArgs routedArgs = e as RoutedPropertyChangedEventArgs;

                            if (routedArgs != null)
                            {
                                // Is the change really caused by track view model.
                                if (routedArgs.OriginalSource is TrackSetup)
                                {
                                    this.SetImagingSetupTrackProperties();
                                }
                            }
                            break;
                        }
					default:
                        break;
                }
            }
        }

        /// <summary>
        /// Copies TIRFAngleSection and TIRFAngle from the origin's before setting into every other
        /// track's before setting, and sets IsTIRFAngleSynchronized on every track to match. It
        /// returns early when already running or when the origin has no before setting name. When a
        /// target setting lacks a parameter, a clone of the origin's parameter is applied with
        /// IsActivated false. The guard is reset on both exit paths.
        /// </summary>
        private void SetTIRFSynchronization(TrackViewModel origin, bool newIsTIRFAngleSynchronized)
        {
            if (this.isTIRFAlreadySynchronizing || String.IsNullOrEmpty(origin.BeforeHardwareSettingName))
            {
                return;
            }

            this.isTIRFAlreadySynchronizing = true;

            this.Setup.IsTIRFAngleSynchronized = newIsTIRFAngleSynchronized;

            HardwareSetting originBeforeHardwareSetting = this.HardwareExperiment.GetHardwareSetting(origin.BeforeHardwareSettingName);

            if (originBeforeHardwareSetting == null)
            {
                this.isTIRFAlreadySynchronizing = false;
                return;
            }

            // One collection is reused for all tracks and cleared per track, so each
            // ApplyParameters call receives only that track's parameters.
            ParameterCollection modifiedTIRFParameters = new ParameterCollection(ComponentIds.TIRFSlider);
            foreach (TrackViewModel trackViewModel in this.trackViewModels)
            {
                if (trackViewModel != origin)
                {
                    HardwareSetting trackHardwareSetting = this.HardwareExperiment.GetHardwareSetting(trackViewModel.BeforeHardwareSettingName);

                    // The angle values are copied only when synchronization is switched on.
                    // Switching it off just clears the flag on the other tracks and leaves their
                    // angles unchanged.
                    if (newIsTIRFAngleSynchronized)
                    {
                        if (trackHardwareSetting != null)
                        {
                            modifiedTIRFParameters.Clear();

                            Parameter originTIRFSectionParameter = originBeforeHardwareSetting.Find(ComponentIds.TIRFSlider, "TIRFAngleSection");

                            if (originTIRFSectionParameter != null)
                            {
                                Parameter changedTIRFSectionParameter = trackHardwareSetting.Find(ComponentIds.TIRFSlider, "TIRFAngleSection");

                                if (changedTIRFSectionParameter != null)
                                {
                                    changedTIRFSectionParameter.Value = originTIRFSectionParameter.Value;
                                }
                                else
                                {
                                    changedTIRFSectionParameter = originTIRFSectionParameter.Clone();
                                    changedTIRFSectionParameter.IsActivated = false;
                                }

                                modifiedTIRFParameters.Add(changedTIRFSectionParameter);
                            }

                            Parameter originTIRFParameter = originBeforeHardwareSetting.Find(ComponentIds.TIRFSlider, "TIRFAngle");

                            if (originTIRFParameter != null)
                            {
                                Parameter changedTIRFParameter = trackHardwareSetting.Find(ComponentIds.TIRFSlider, "TIRFAngle");

                                if (changedTIRFParameter != null)
                                {
                                    changedTIRFParameter.Value = originTIRFParameter.Value;
                                }
                                else
                                {
                                    changedTIRFParameter = originTIRFParameter.Clone();
                                    changedTIRFParameter.IsActivated = false;
                                }

                                modifiedTIRFParameters.Add(changedTIRFParameter);
                            }

                            if (modifiedTIRFParameters.Count > 0)
                            {
                                trackHardwareSetting.ApplyParameters(modifiedTIRFParameters);
                            }
                        }
                    }

                    trackViewModel.IsTIRFAngleSynchronized = newIsTIRFAngleSynchronized;
                }
            }

            this.isTIRFAlreadySynchronizing = false;
        }

        /// <summary>
        /// Uses the first track as origin and the setup's stored flag as the value, so newly added
        /// track view models take over the experiment-wide TIRF state. The finally block makes the
        /// Activate call run even if synchronization throws, keeping it paired with the Deactivate
        /// call and its tag.
        /// </summary>
        private void SetTIRFSynchronizationFromDefault()
        {
            if (this.trackViewModels.Count > 0)
            {
                try
                {
                    this.DeactivateExperimentModification("MultiTrackViewModel.SetTIRFSynchronizationFromDefault");
                    TrackViewModel defaultOriginTrackViewModel = this.trackViewModels[0];
                    defaultOriginTrackViewModel.IsTIRFAngleSynchronized = this.Setup.IsTIRFAngleSynchronized;
                    this.SetTIRFSynchronization(defaultOriginTrackViewModel, this.Setup.IsTIRFAngleSynchronized);
                }
                finally
                {
                    this.ActivateExperimentModification("MultiTrackViewModel.SetTIRFSynchronizationFromDefault");
                }
            }
        }

        /// <summary>
        /// Reacts only to IsCameraMeasuring. After every change it tells the owner whether any
        /// channel of the current batch is still measuring, so auto exposure counts as running
        /// until the last channel finishes. Each channel detaches itself here once it stops
        /// measuring.
        /// </summary>
        private void ChannelViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsCameraMeasuring", StringComparison.Ordinal))
            {
                if (this.currentlyMeasuringChannelViewModels == null || this.currentlyMeasuringChannelViewModels.Count == 0)
                {
                    return;
                }

                ChannelViewModel channelViewModel = sender as ChannelViewModel;

                if (channelViewModel == null)
                {
                    return;
                }

                bool isAnyChannelMeasuring = false;
                foreach (ChannelViewModel currentChannelViewModel in this.currentlyMeasuringChannelViewModels)
                {
                    if (currentChannelViewModel.IsCameraMeasuring)
                    {
                        isAnyChannelMeasuring = true;
                        break;
                    }
                }
                
                ((TransactedExperimentViewModel)this.OwnerViewModel).SetIsAutoExposureRunning(isAnyChannelMeasuring);

                if (!channelViewModel.IsCameraMeasuring)
                {
                    channelViewModel.PropertyChanged -= new PropertyChangedEventHandler(ChannelViewModel_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Derives the after name by replacing lowercase "before" with "after"; a name without
        /// "before" is checked as both before and after name.
        /// </summary>
        private int GetHardwareSettingIndex(int index, string name)
        {
            return this.GetHardwareSettingIndex(index, name, name.Replace("before", "after"));
        }

        /// <summary>
        /// Finds the first index at which neither suffixed name occurs in the settings pool; index
        /// 0 or 1 means no suffix. Example: a pool holding "X" and "Y_2", called with (1, "X",
        /// "Y"): "X" matches, so index 2 is tried; "Y_2" matches, so index 3 is tried; nothing
        /// matches and 3 is returned. After a recursive retry, the loop goes on checking the
        /// remaining pool entries against the new index.
        /// </summary>
        private int GetHardwareSettingIndex(int index, string originalBeforeName, string originalAfterName)
        {
            string expNameBefore = string.Empty;
            string tmpNameAfter = string.Empty;
            foreach (HardwareSetting hs in this.HardwareExperiment.HardwareSettingsPool)
            {
                expNameBefore = originalBeforeName + ((index == 0 || index == 1) ? string.Empty : "_" + index);
                tmpNameAfter = originalAfterName + ((index == 0 || index == 1) ? string.Empty : "_" + index);
                if (expNameBefore.Equals(hs.Name) || tmpNameAfter.Equals(hs.Name))
                {
                    index = this.GetHardwareSettingIndex(++index, originalBeforeName, originalAfterName);
                }
            }

            return index;
        }

        /// <summary>
        /// The wait cursor covers the loading of the recently added list and window creation. The
        /// callback is wired before the window is shown so every contrast chosen reaches
        /// ContrastBaseAdded. The -= before += keeps Closed from being handled twice when the
        /// window object is reused.
        /// </summary>
        private void OpenContrastWindowInternal()
        {
            using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
            {
                this.ContrastBaseViewModel.ContrastBaseAdded = this.ContrastBaseAdded;
                this.ContrastBaseViewModel.LoadRecentlyAddedCollection();

                this.contrastBaseWindow = WindowManager.GetWindow("ContrastBaseWindow");
                this.contrastBaseWindow.DataContext = this.ContrastBaseViewModel;
                this.contrastBaseWindow.Closed -= new EventHandler(ContrastBaseWindow_Closed);
                this.contrastBaseWindow.Closed += new EventHandler(ContrastBaseWindow_Closed);
                this.contrastBaseWindow.Show();

                this.isContrastBaseWindowOpen = true;
            }
        }

        /// <summary>
        /// Callback from the contrast window; the target recorded by OpenContrastWindow decides
        /// whether the contrast becomes a channel of that track or a new track.
        /// </summary>
        private void ContrastBaseAdded(ChannelContrastObject contrastObject)
        {
            if (this.existingTrack != null)
            {
                this.AddChannelToTrack(contrastObject);
            }
            else
            {
                this.AddNewTrack(contrastObject);
            }
        }

        /// <summary>
        /// Creates before and after settings with localized names and a shared suffix, so a pair
        /// stays matched. Example: when a before or after setting without suffix is already in the
        /// pool and nothing uses suffix 2, both names get "_2". A track that already names a before
        /// or after setting keeps it, and the new setting for that slot is not added to the pool.
        /// </summary>
        public void AddEmptyTrackHardwareSettings(TrackSetup trackSetup)
        {
            if (trackSetup == null)
            {
                return;
            }

            HardwareSetting beforeSetting = new HardwareSetting();
            beforeSetting.Name = Localizer.Instance.GetGroupedString("MultiTrackControl", "EmptyBeforeSettingFileName", "EmptyBeforeSetting");
            HardwareSetting afterSetting =new HardwareSetting();
            afterSetting.Name = Localizer.Instance.GetGroupedString("MultiTrackControl", "EmptyAfterSettingFileName", "EmptyAfterSetting");

            int index = this.GetHardwareSettingIndex(1, beforeSetting.Name, afterSetting.Name);
            if (index > 1)
            {
                beforeSetting.Name = beforeSetting.Name + "_" + index;
                afterSetting.Name = afterSetting.Name + "_" + index;
            }

            if (string.IsNullOrEmpty(trackSetup.BeforeHardwareSettingName))
            {
                this.HardwareExperiment.HardwareSettingsPool.Add(beforeSetting);
                trackSetup.BeforeHardwareSettingName = beforeSetting.Name;
            }

            if (string.IsNullOrEmpty(trackSetup.AfterHardwareSettingName))
            {
                this.HardwareExperiment.HardwareSettingsPool.Add(afterSetting);
                trackSetup.AfterHardwareSettingName = afterSetting.Name;
            }
        }

        /// <summary>
        /// The track-level settings of the proposal always go into the pool and are named on the
        /// proposal's track. Experiment-level settings are adopted only while the experiment has
        /// none and the proposal supplies one; their names are first made unique against the pool.
        /// </summary>
        private void AddHardwareSettingsFromSetupProposal(SmartSetup.StupidProposal setupProposal)
        {
            this.HardwareExperiment.HardwareSettingsPool.Add(setupProposal.BeforeTrackSetting);
            this.HardwareExperiment.HardwareSettingsPool.Add(setupProposal.AfterTrackSetting);
            setupProposal.TrackSetup.BeforeHardwareSettingName = setupProposal.BeforeTrackSetting.Name;
            setupProposal.TrackSetup.AfterHardwareSettingName = setupProposal.AfterTrackSetting.Name;

            if (string.IsNullOrEmpty(this.HardwareExperiment.BeforeHardwareSettingName) && setupProposal.BeforeExperimentSetting != null)
            {
                int index = this.GetHardwareSettingIndex(1, setupProposal.BeforeExperimentSetting.Name);
                if (index > 1)
                {
                    setupProposal.BeforeExperimentSetting.Name = setupProposal.BeforeExperimentSetting.Name + "_" + index;
                }

                this.HardwareExperiment.HardwareSettingsPool.Add(setupProposal.BeforeExperimentSetting);
                this.HardwareExperiment.BeforeHardwareSettingName = setupProposal.BeforeExperimentSetting.Name;
            }

            if (string.IsNullOrEmpty(this.HardwareExperiment.AfterHardwareSettingName) && setupProposal.AfterExperimentSetting != null)
            {
                int index = this.GetHardwareSettingIndex(1, setupProposal.AfterExperimentSetting.Name);
                if (index > 1)
                {
                    setupProposal.AfterExperimentSetting.Name = setupProposal.AfterExperimentSetting.Name + "_" + index;
                }
                
                this.HardwareExperiment.HardwareSettingsPool.Add(setupProposal.AfterExperimentSetting);
                this.HardwareExperiment.AfterHardwareSettingName = setupProposal.AfterExperimentSetting.Name;
            }
        }

        /// <summary>
        /// Returns null, so that callers fall back to empty settings, when: there is no contrast
        /// object; the owner is not a TransactedExperimentViewModel; no smart setup view model or
        /// engine exists; the contrast is excluded; the engine gives no best-signal proposal; or
        /// the engine throws SmartException.
        /// </summary>
        private SmartSetup.StupidProposal GetSmartSetupProposal(ChannelContrastObject contrastObject)
        {
            SmartSetup.StupidProposal result = null;

            if (contrastObject == null)
            {
                return result;
            }

            TransactedExperimentViewModel parentExperimentViewModel = this.OwnerViewModel as TransactedExperimentViewModel;

            if (parentExperimentViewModel == null)
            {
                return result;
            }

            bool isSmartSetupEngineAvailable = true;
            SmartSetupViewModel sVM = parentExperimentViewModel.SmartSetupViewModel;
            if (sVM == null)
            {
                isSmartSetupEngineAvailable = false;
            }

            SmartSetupEngine smartSetupEngine = sVM != null ? sVM.Engine : null;
            if (smartSetupEngine == null)
            {
                isSmartSetupEngineAvailable = false;
            }

            if (isSmartSetupEngineAvailable)
            {
                // No Smart Settings for "UsrCo", because "Transmitted Light Bright Field" is not available.
                if (contrastObject.ShortName != "UsrCo")
                {
                    FluorescenceContrastObject fluorescenceContrastObject = contrastObject as FluorescenceContrastObject;
                    if (fluorescenceContrastObject == null 
                        || fluorescenceContrastObject.Dye.Id != "UsrCo")
                    {
                        try
                        {
                            // Falls back to an empty component id when no microscope or no active
                            // imaging device exists, and to an empty parameter collection when the
                            // "Immediate" context holds nothing for that device.
                            ComponentId activeImagingDeviceComponentId = new ComponentId(string.Empty);
                            if (Microscope.Instance != null && AcquisitionDeviceManager.Instance.ActiveImagingDevice != null)
                            {
                                activeImagingDeviceComponentId = AcquisitionDeviceManager.Instance.ActiveImagingDevice.ComponentId;
                            }

                            ParameterCollection currentImagingDeviceParameters = null;
                            HardwareContext immediateContext = HardwareAllocator.Instance.GetContextById("Immediate");
                            if (immediateContext != null)
                            {
                                currentImagingDeviceParameters = immediateContext.GetStoredParametersForComponent(activeImagingDeviceComponentId);
                            }

                            if (currentImagingDeviceParameters == null)
                            {
                                currentImagingDeviceParameters = new ParameterCollection();
                            }

                            SmartSetup.StupidProposalCollection stupidProposals = smartSetupEngine.DoStupidSetup(contrastObject, activeImagingDeviceComponentId.Id, currentImagingDeviceParameters);

                            if (stupidProposals.HasBestSignalProposal)
                            {
                                SmartSetup.StupidProposal bestProposal = stupidProposals.BestSignalProposal;

                                if (bestProposal.TrackSetup != null && bestProposal.TrackSetup.Channels.Count > 0)
                                {
                                    foreach (ChannelSetup channel in bestProposal.TrackSetup.Channels)
                                    {
                                        // Each proposed channel name is made unique against the
                                        // existing tracks, starting from count 1, so the first
                                        // free name keeps no suffix.
                                        channel.Name = MultiTrackViewModel.GetUniqueChannelName(this.Setup, 1, channel.Name);
                                    }
                                }

                                // The proposal's before and after track settings get one shared
                                // suffix, computed before they are added to the pool, so a matched
                                // pair never collides with existing settings.
                                int index = this.GetHardwareSettingIndex(1, bestProposal.BeforeTrackSetting.Name, bestProposal.AfterTrackSetting.Name);
                                if (index > 1)
                                {
                                    bestProposal.BeforeTrackSetting.Name = bestProposal.BeforeTrackSetting.Name + "_" + index;
                                    bestProposal.AfterTrackSetting.Name = bestProposal.AfterTrackSetting.Name + "_" + index;
                                }

                                result = bestProposal;
                            }
                        }
                        catch (SmartException)
                        {
                            // No Smart Settings available for this channel.
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetGroupedString("MultiTrackControl",
                                "AddChannelWarningNoSmartSettings", "Sorry, but on the basis of your hardware and selected camera no proper smart settings can be made. Using empty settings instead!")));

                            result = null;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The proposal path clones the proposal's TrackSetup after its setting names were
        /// assigned. The fallback path builds a one-channel track with empty settings. The new
        /// track and all its channels are selected before it is added, and every other track is
        /// then deselected. OnTracksModified raises its event only if a view model already wraps
        /// the new track.
        /// </summary>
        private void AddNewTrack(ChannelContrastObject contrastObject)
        {
            if (contrastObject == null)
            {
                return;
            }

            TransactedExperimentViewModel parentExperimentViewModel = this.OwnerViewModel as TransactedExperimentViewModel;

            if (parentExperimentViewModel == null)
            {
                return;
            }

            TrackSetup trackSetup = new TrackSetup();

            SmartSetup.StupidProposal setupProposal = this.GetSmartSetupProposal(contrastObject);

            if (setupProposal != null)
            {
                // Smart Setup is available
                this.AddHardwareSettingsFromSetupProposal(setupProposal);

                trackSetup = setupProposal.TrackSetup.Clone() as TrackSetup;
            }
            else
            {
                // Smart Setup is not available - take empty or default settings
                TrackSetup tmpTrack = this.CreateTrackWithDefaultChannel(contrastObject);

                this.AddEmptyTrackHardwareSettings(tmpTrack);

                trackSetup = tmpTrack;
            }
            
            trackSetup.IsSelected = true;

            foreach (ChannelSetup channel in trackSetup.Channels)
            {
                channel.IsSelected = true;
            }

            // Adding to Tracks notifies the collection listener, which rebuilds the view models to
            // include this track.
            this.Tracks.Add(trackSetup);
            this.DeselectAllBut(trackSetup);

            this.OnTracksModified(trackSetup);
        }

        /// <summary>
        /// Fills the track recorded by OpenContrastWindow. A track that already has channels gets
        /// one more channel through CreateNewChannel, which picks a camera not yet used by that
        /// track. An empty track takes the channels, setting names and direct device of a proposal
        /// or default track; the channels are cloned and set activated and selected. No channel is
        /// added once the track holds two. A track not yet in Tracks is added and reported; a track
        /// already in Tracks is removed when the new channel could not be built.
        /// </summary>
        private void AddChannelToTrack(ChannelContrastObject contrastObject)
        {
            if (this.existingTrack == null)
            {
                return;
            }

            if (this.existingTrack.Channels.Count >= 2)
            {
                // We don't allow more than two channels per track.
                return;
            }

            bool isTrackInvalid = false;
            if (this.existingTrack.Channels.Count > 0)
            {
                // Track has already channels, use the same settings as the previous ones.
                ChannelSetup channel = this.CreateNewChannel(contrastObject, this.existingTrack);

                if (channel != null)
                {
                    this.existingTrack.Channels.Add(channel);
                }
                else
                {
                    isTrackInvalid = true;
                }
            }
            else
            {
                TrackSetup tmpTrack = null;

                SmartSetup.StupidProposal setupProposal = this.GetSmartSetupProposal(contrastObject);

                if (setupProposal != null)
                {
                    // Smart Setup Proposal is valid
                    this.AddHardwareSettingsFromSetupProposal(setupProposal);

                    // Add created track to existing track. 
                    // Simple assigning does not work, because track has the wrong name.
                    tmpTrack = setupProposal.TrackSetup;
                }
                else
                {
                    // Smart Setup Proposal is not valid. Take default setup.
                    tmpTrack = this.CreateTrackWithDefaultChannel(contrastObject);

                    this.AddEmptyTrackHardwareSettings(tmpTrack);
                }

                if (tmpTrack != null)
                {
                    foreach (ChannelSetup channelSetup in tmpTrack.Channels)
                    {
                        ChannelSetup clonedSetup = channelSetup.Clone() as ChannelSetup;
                        clonedSetup.IsActivated = true;
                        clonedSetup.IsSelected = true;
                        this.existingTrack.Channels.Add(clonedSetup);
                    }

                    this.existingTrack.BeforeHardwareSettingName = tmpTrack.BeforeHardwareSettingName;
                    this.existingTrack.AfterHardwareSettingName = tmpTrack.AfterHardwareSettingName;
                    this.existingTrack.SelectedDirectDevice = tmpTrack.SelectedDirectDevice.Clone();
                }
                else
                {
                    isTrackInvalid = true;
                }
            }

            if (!this.Tracks.Contains(this.existingTrack))
            {
                this.Tracks.Add(this.existingTrack);
                // Inform experiment that new track has been added.
                this.OnTracksModified(this.existingTrack);
            }
            else if (isTrackInvalid)
            {
                // Remove track because it was insert while adding the channel.
                this.Tracks.Remove(this.existingTrack);
            }
        }

        /// <summary>
        /// Returns null only when CreateNewChannel returns null, which happens only for a null
        /// contrast object. Otherwise the track is activated and selected and holds that one
        /// channel.
        /// </summary>
        private TrackSetup CreateTrackWithDefaultChannel(ChannelContrastObject contrastObject)
        {
            TrackSetup track = new TrackSetup();
            track.IsActivated = true;
            track.IsSelected = true;
            ChannelSetup channel = this.CreateNewChannel(contrastObject, track);
            if (channel == null)
            {
                return null;
            }

            track.Channels.Add(channel);

            return track;
        }

        /// <summary>
        /// The new channel takes the contrast's original color and a unique name, and is activated
        /// and selected. Its camera is the first one not yet used by the given track, when one
        /// exists. Exposure time, auto exposure, adjust and EM gain come from the camera's
        /// immediate parameters, falling back to 20, false, 0.8 and 0.0. A parameter missing from a
        /// non-null collection leaves that value as CameraFrameSetup sets it.
        /// </summary>
        private ChannelSetup CreateNewChannel(ChannelContrastObject contrastObject, TrackSetup existingTrack)
        {
            if (contrastObject == null)
            {
                return null;
            }

            ChannelSetup channel = new ChannelSetup();
            
            channel.SelectedChannelContrastObject = contrastObject;
            channel.PseudoColor = contrastObject.GetOriginalColor(); 
            channel.Name = MultiTrackViewModel.GetUniqueChannelName(this.Setup, 1, contrastObject.Name);

            channel.IsActivated = true;
            channel.IsSelected = true;

            // A new ChannelSetup may not yet hold a CameraFrameSetup, so one is created and
            // attached before the camera and exposure values are written into it.
            CameraFrameSetup cameraFrameSetup = channel.DataGrabberSetup as CameraFrameSetup;
            if (cameraFrameSetup == null)
            {
                cameraFrameSetup = new CameraFrameSetup();
                channel.DataGrabberSetup = cameraFrameSetup;
            }

            ComponentId firstNotUsedComponentId = MultiImagingDeviceHelper.GetUnusedCameras(existingTrack);
            if (!ComponentId.IsNullOrEmpty(firstNotUsedComponentId))
            {
                cameraFrameSetup.SelectedImagingDevice = firstNotUsedComponentId.Clone();
            }

            ParameterCollection parameters = MultiImagingDeviceHelper.GetImmediateImagingDeviceParameters(cameraFrameSetup.SelectedImagingDevice);
            if (parameters != null)
            {
                Parameter exposureParameter = parameters.Find("ExposureTime");
                if (exposureParameter != null)
                {
                    cameraFrameSetup.ExposureTime = exposureParameter.ToDoubleValue(20.0d);
                }

                Parameter autoExposureParameter = parameters.Find("AutoExposure");
                if (autoExposureParameter != null)
                {
                    cameraFrameSetup.IsAutoExposureChecked = autoExposureParameter.ToBooleanValue(false);
                }

                Parameter exposureAdjustParameter = parameters.Find("Adjust");
                if (exposureAdjustParameter != null)
                {
                    cameraFrameSetup.ExposureAdjust = exposureAdjustParameter.ToDoubleValue(0.8);
                }

                Parameter eMGainParameter = parameters.Find("EMGain");
                if (eMGainParameter != null)
                {
                    cameraFrameSetup.EMGain = eMGainParameter.ToDoubleValue(0.0);
                }
            }
            else
            {
                // ExposureTime
                cameraFrameSetup.ExposureTime = 20;

                // AutoExposure
                cameraFrameSetup.IsAutoExposureChecked = false;

                // Adjust
                cameraFrameSetup.ExposureAdjust = 0.8;

                // EMgain
                cameraFrameSetup.EMGain = 0.0;
            }
            return channel;
        }

        /// <summary>
        /// Resets the target track and the open flag so the next request opens a fresh window. It
        /// saves the recently added list, drops the callback so later adds from this view model
        /// stop, and detaches from the closed window.
        /// </summary>
        private void ContrastBaseWindow_Closed(object sender, EventArgs e)
        {
            this.existingTrack = null;
            this.isContrastBaseWindowOpen = false;

            this.ContrastBaseViewModel.SaveRecentlyAddedCollection();
            this.ContrastBaseViewModel.ContrastBaseAdded = null;
            this.contrastBaseWindow.Closed -= new EventHandler(ContrastBaseWindow_Closed);
        }

        /// <summary>
        /// Raises TracksModified with the view model wrapping the modified track, found by its
        /// Setup; nothing is raised when no handler is attached or no view model wraps the track.
        /// </summary>
        private void OnTracksModified(TrackSetup modifiedTrack)
        {
            EventHandler<ObjectDataEventArgs> handler = this.TracksModified;

            if (handler != null)
            {
                foreach (TrackViewModel trackViewModel in this.TrackViewModels)
                {
                    if (trackViewModel.Setup == modifiedTrack)
                    {
                        handler(this, new ObjectDataEventArgs(trackViewModel));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Numbers tracks from 1 in list order; it is re-run after every change to the list.
        /// </summary>
        private void SetTrackViewModelIndices()
        {
            for (int i = 0; i < this.TrackViewModels.Count; i++)
            {
                this.TrackViewModels[i].Index = i + 1;
            }
        }

        /// <summary>
        /// Starts or stops listening to each added, replaced or removed track view model. Every
        /// added one re-runs TIRF synchronization from the first track and receives the current
        /// ApoTome flag. A Reset only triggers the mirror step. Afterwards the change is mirrored
        /// into Setup.Tracks (a Move only reorders them), the tracks are renumbered and the imaging
        /// track is refreshed.
        /// </summary>
        private void TrackViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in e.NewItems)
                {
                    TrackViewModel trackViewModel = item as TrackViewModel;

                    if (trackViewModel != null)
                    {
                        this.StartListening(trackViewModel);                        
                        
                        this.SetTIRFSynchronizationFromDefault();
                        this.SetApoTomeModeEnabledFlag(trackViewModel);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (object item in e.OldItems)
                {
                    TrackViewModel trackViewModel = item as TrackViewModel;

                    if (trackViewModel != null)
                    {
                        trackViewModel.ReleaseListenings();
                        this.StopListening(trackViewModel);
                    }
                }

                foreach (object item in e.NewItems)
                {
                    TrackViewModel trackViewModel = item as TrackViewModel;

                    if (trackViewModel != null)
                    {
                        this.StartListening(trackViewModel);

                        this.SetTIRFSynchronizationFromDefault();
                        this.SetApoTomeModeEnabledFlag(trackViewModel);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in e.OldItems)
                {
                    TrackViewModel trackViewModel = item as TrackViewModel;

                    if (trackViewModel != null)
                    {
                        trackViewModel.ReleaseListenings();
                        this.StopListening(trackViewModel);
                    }
                }
            }
            
            if (e.Action != NotifyCollectionChangedAction.Move)
            {
                this.SynchronizeTracksWithTrackViewModels();
            }
            else
            {
                this.SortTracks();
            }

            this.SetTrackViewModelIndices();
            this.SetImagingSetupTrackProperties();
            this.OnPropertyChanged("TrackViewModels");
        }

        /// <summary>
        /// Makes Setup.Tracks match the view models. It first removes tracks no view model wraps,
        /// walking backwards so RemoveAt skips nothing, then inserts missing tracks at their view
        /// model's position. The guard flag makes the resulting changes to Tracks, reported back
        /// through the listener, end early.
        /// </summary>
        private void SynchronizeTracksWithTrackViewModels()
        {
            if (this.isCurrentlyCollectionSynchronizing
                || this.Setup == null || this.Setup.Tracks == null)
            {
                return;
            }

            this.isCurrentlyCollectionSynchronizing = true;

            for (int i = this.Setup.Tracks.Count - 1; i >= 0; i--)
            {
                bool isItemFound = false;
                
                foreach (TrackViewModel item in this.trackViewModels)
                {
                    if (this.Setup.Tracks[i].Equals(item.Setup))
                    {
                        isItemFound = true;
                        break;
                    }
                }

                if (!isItemFound)
                {
                    this.Setup.Tracks.RemoveAt(i);
                }
            }

            foreach (TrackViewModel item in this.trackViewModels)
            {
                bool isItemFound = false;

                foreach (TrackSetup track in this.Setup.Tracks)
                {
                    if (track.Equals(item.Setup))
                    {
                        isItemFound = true;
                        break;
                    }
                }

                if (!isItemFound)
                {
                    int index = this.trackViewModels.IndexOf(item);
                    this.Setup.Tracks.Insert(index, item.Setup);
                }
            }

            this.isCurrentlyCollectionSynchronizing = false;
        }

        /// <summary>
        /// The mirror of SynchronizeTracksWithTrackViewModels. It removes view models whose track
        /// is gone, then creates a view model for each new track, wired to the experiment, at the
        /// track's position. Inserting in track order lets each position line up with the entries
        /// placed before it.
        /// </summary>
        public void SynchronizeTrackViewModelsWithTracks()
        {
            if (this.isCurrentlyCollectionSynchronizing
                || this.Setup == null || this.Setup.Tracks == null)
            {
                return;
            }

            this.isCurrentlyCollectionSynchronizing = true;

            for (int i = this.trackViewModels.Count - 1; i >= 0; i--)
            {
                bool isItemFound = false;

                foreach (TrackSetup track in this.Setup.Tracks)
                {
                    if (this.trackViewModels[i].Setup.Equals(track))
                    {
                        isItemFound = true;
                        break;
                    }
                }

                if (!isItemFound)
                {
                    this.trackViewModels.RemoveAt(i);
                }
            }

            foreach (TrackSetup track in this.Setup.Tracks)
            {
                bool isItemFound = false;

                foreach (TrackViewModel item in this.trackViewModels)
                {
                    if (item.Setup.Equals(track))
                    {
                        isItemFound = true;
                        break;
                    }
                }

                if (!isItemFound)
                {
                    TrackViewModel trackViewModel = new TrackViewModel(this);

                    trackViewModel.HardwareExperiment = this.HardwareExperiment;

                    trackViewModel.Setup = track;

                    int index = this.Setup.Tracks.IndexOf(track);
                    this.trackViewModels.Insert(index, trackViewModel);
                }
            }

            this.isCurrentlyCollectionSynchronizing = false;
        }

        /// <summary>
        /// Brings the view models into track order with Move calls. For each position i it searches
        /// from i onward for the view model of Tracks[i] and moves it to i. Example: tracks A,B,C
        /// with view models c,a,b: i=0 moves a from 1 to 0, giving a,c,b; i=1 moves b from 2 to 1,
        /// giving a,b,c.
        /// </summary>
        private void SortTrackViewModels()
        {
            if (this.isCurrentlyCollectionSynchronizing
                || this.Setup == null || this.Setup.Tracks == null || this.trackViewModels == null)
            {
                return;
            }

            this.isCurrentlyCollectionSynchronizing = true;

            for (int i = 0; i < this.Tracks.Count; i++)
            {
                for (int j = i; j < this.trackViewModels.Count; j++)
                {
                    if (this.trackViewModels[j].Setup.Equals(this.Tracks[i]))
                    {
                        this.trackViewModels.Move(j, i);
                        break;
                    }
                }
            }

            this.isCurrentlyCollectionSynchronizing = false;
        }

        /// <summary>
        /// The same selection-style reordering as SortTrackViewModels in the other direction: it
        /// moves tracks into view model order, and the guard flag stops the resulting Move events
        /// on Tracks from reordering the view models again.
        /// </summary>
        private void SortTracks()
        {
            if (this.isCurrentlyCollectionSynchronizing
                || this.Setup == null || this.Setup.Tracks == null || this.trackViewModels == null)
            {
                return;
            }

            this.isCurrentlyCollectionSynchronizing = true;

            for (int i = 0; i < this.trackViewModels.Count; i++)
            {
                for (int j = i; j < this.Tracks.Count; j++)
                {
                    if (this.Tracks[j].Equals(this.trackViewModels[i].Setup))
                    {
                        this.Tracks.Move(j, i);
                        break;
                    }
                }
            }

            this.isCurrentlyCollectionSynchronizing = false;
        }
        
        private void MultiImagingDeviceHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDualCameraAvailable")
            {
                this.OnPropertyChanged("AreTracksVisible");
            }
        }

        /// <summary>
        /// Reports ApoTome activity only when the current block is an AcquisitionBlock whose
        /// ApoTomePhaseSetup exists and is activated, and the ApoTome hardware object exists and
        /// reports IsAlive.
        /// </summary>
        private bool GetApoTomeActivity()
        {
            AcquisitionBlock currentBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

            if (currentBlock != null)
            {
                ApoTomePhaseSetup phaseSetup = currentBlock.GetDimensionSetup(typeof(ApoTomePhaseSetup)) as ApoTomePhaseSetup;

                return phaseSetup != null && phaseSetup.IsActivated && this.apoTome != null && this.apoTome.IsAlive;
            }

            return false;
        }

        /// <summary>
        /// Evaluates the activity once and writes the same value to every track view model.
        /// </summary>
        private void SetApoTomeModeEnabledFlag()
        {
            bool isApoTomeEnabled = this.GetApoTomeActivity();

            foreach (TrackViewModel item in this.trackViewModels)
            {
                item.IsApoTomeModeEnabled = isApoTomeEnabled;
            }
        }

        /// <summary>
        /// Used when a single track view model is added, so only that one is updated.
        /// </summary>
        private void SetApoTomeModeEnabledFlag(TrackViewModel trackViewModel)
        {
            if (trackViewModel != null)
            {
                trackViewModel.IsApoTomeModeEnabled = this.GetApoTomeActivity();
            }
        }

        /// <summary>
        /// The event data tells whether the microscope is now initialized; true sets up the devices
        /// and false tears them down.
        /// </summary>
        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, Zenlelio.Micro.EventArgs<bool> e)
        {
            if (e.Data)
            {
                this.InitializeDevices();
            }
            else
            {
                this.UninitializeDevices();
            }
        }

        /// <summary>
        /// Can run more than once: the microscope handler is re-subscribed with -= before +=, and
        /// the ApoTome object is created only when none exists. It is connected after its
        /// ConfigurationChanged handler is attached, so changes raised from that point on are seen.
        /// </summary>
        private void InitializeDevices()
        {
            this.OnPropertyChanged("MicroscopeConfiguration");

            if (Microscope.Instance != null)
            {
                Microscope.Instance.PropertyChanged -= new PropertyChangedEventHandler(Microscope_PropertyChanged);
                Microscope.Instance.PropertyChanged += new PropertyChangedEventHandler(Microscope_PropertyChanged);
            }
            if (this.apoTome == null)
            {
                this.apoTome = new ApoTomeHardware();
                this.apoTome.ConfigurationChanged += new EventHandler<EventArgs>(ApoTome_ConfigurationChanged);
                this.apoTome.ConnectComplete();
            }
            this.isInitialized = true;
            this.OnPropertyChanged("IsInitialized");
        }

        /// <summary>
        /// Clears the imaging track's hardware setting first, then detaches from the microscope and
        /// disconnects and drops the ApoTome object, so GetApoTomeActivity reports false until the
        /// next initialization.
        /// </summary>
        private void UninitializeDevices()
        {
            this.MicroscopeDeviceManager = null;
            this.OnPropertyChanged("MicroscopeConfiguration");

            if (Microscope.Instance != null)
            {
                Microscope.Instance.PropertyChanged -= new PropertyChangedEventHandler(Microscope_PropertyChanged);
            }
            if (this.apoTome != null)
            {
                this.apoTome.ConfigurationChanged -= new EventHandler<EventArgs>(ApoTome_ConfigurationChanged);
                this.apoTome.Disconnect();
                this.apoTome = null;
            }

            this.isInitialized = false;
            this.OnPropertyChanged("IsInitialized");
        }

        /// <summary>
        /// Only a Configuration change invalidates the merged configuration text that
        /// MicroscopeConfiguration returns.
        /// </summary>
        private void Microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Configuration")
            {
                this.OnPropertyChanged("MicroscopeConfiguration");
            }
        }

        /// <summary>
        /// A changed ApoTome configuration can change IsAlive, so the flag is re-evaluated for
        /// every track.
        /// </summary>
        private void ApoTome_ConfigurationChanged(object sender, EventArgs e)
        {
            this.SetApoTomeModeEnabledFlag();
        }

        private void SetImagingSetupTrackProperties()
        {
            TrackSetup selectedTrack = this.GetImagingSetupTrack();

            this.SetImagingSetupTrackProperties(selectedTrack);
        }

        /// <summary>
        /// Looks up the hardware setting named by the track's before setting name, which may give
        /// null when the pool has no such setting. ImagingTrackViewModel is re-announced in every
        /// case because the chosen track may have changed.
        /// </summary>
        private void SetImagingSetupTrackProperties(TrackSetup selectedTrack)
        {
            if (selectedTrack != null)
            {
                string settingName = selectedTrack.BeforeHardwareSettingName;
                
                this.MicroscopeDeviceManager = this.HardwareExperiment.GetHardwareSetting(settingName);
            }
            else
            {
                this.MicroscopeDeviceManager = null;
            }
            this.OnPropertyChanged("ImagingTrackViewModel");
        }

        /// <summary>
        /// Picks the first selected track, else the first activated track, else the first track. It
        /// returns null only when there are no tracks.
        /// </summary>
        private TrackSetup GetImagingSetupTrack()
        {
            foreach (TrackSetup item in this.Tracks)
            {
                if (item.IsSelected)
                {
                    return item;
                }
            }

            foreach (TrackSetup item in this.Tracks)
            {
                if (item.IsActivated)
                {
                    return item;
                }
            }

            if (this.Tracks.Count > 0)
            {
                return this.Tracks[0];
            }

            return null;
        }

        #endregion Methods
    }
}
