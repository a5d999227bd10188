/*
 * Keeps a track's channel setups and channel view models in two-way step, in both membership and
 * order, with one shared flag so a change made on one side is not bounced back. The track's
 * activation and selection flags are worked out from its channels, and setting them on the track
 * pushes them down to every channel; lock flags stop the two directions from feeding each other.
 * Switching detection mode stores cloned channels for the mode being left, so coming back restores
 * them. Direct devices are created from plugins once lamps are initialized, and the selected one
 * is written into the track's "before" hardware setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Runtime.CompilerServices;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
	/// <summary>
	/// Wraps a TrackSetup and listens both to its Channels collection and to each channel view
	/// model, so it receives change events from both sides.
	/// </summary>
	public class TrackViewModel : SetupViewModelBase, ICollectionChangedHandler
	{
		#region Nested Classes

		/// <summary>
		/// Snapshot of one detection mode's state. Channels are cloned when captured and cloned
		/// again when applied, so later edits to the track never change the snapshot and one
		/// snapshot can be applied any number of times.
		/// </summary>
		public class TrackDetectionModeSettings
		{
			public TrackDetectionMode TrackDetectionMode { get; private set; }

			private readonly List<ChannelSetup> channels = new List<ChannelSetup>();

			public TrackDetectionModeSettings(TrackSetup trackSetup)
			{
				TrackDetectionMode = trackSetup.SelectedDetectionMode;

				foreach (var setup in trackSetup.Channels)
				{
					channels.Add((ChannelSetup) setup.Clone());
				}
			}

			public void Apply(TrackSetup trackSetup)
			{
				// The old channel list is replaced completely; the resulting collection events are
				// what rebuild the channel view models.
				trackSetup.Channels.Clear();

				foreach (var channel in channels)
				{
					trackSetup.Channels.Add((ChannelSetup) channel.Clone());
				}

				// The mode is set only after its channels are back in place.
				trackSetup.SelectedDetectionMode = TrackDetectionMode;
			}
		}

		#endregion
		#region Fields and Properties

		/// <summary>
		/// Static and built lazily, so every track shares the same z-stack option list.
		/// </summary>
		private static MetadataListItemCollection zstackModes;
		/// <summary>
		/// Static and shared by all tracks; entry 0 is always the standard entry, and
		/// InitializeDevices adds device entries after it.
		/// </summary>
		private static MetadataListItemCollection directDevices;
		private static string directDeviceFiber = Localizer.Instance.GetGroupedString("MultiTrackControl", "DirectDeviceFiber", "Fiber");
		private readonly ObservableCollection<ChannelViewModel> channelViewModels = new ObservableCollection<ChannelViewModel>();
		/// <summary>
		/// One snapshot per mode that has been left at least once; leaving the same mode again
		/// overwrites its snapshot.
		/// </summary>
		private readonly Dictionary<TrackDetectionMode, TrackDetectionModeSettings> trackDetectionModeSettings = new Dictionary<TrackDetectionMode, TrackDetectionModeSettings>();

		private List<IDirectDevice> directDevicesList;
		private int index;

		/// <summary>
		/// Forwards collection changes of Setup.Channels to OnObservedObjectCollectionChanged.
		/// </summary>
		private readonly WeakCollectionChangedEventListener collectionListener;

		/// <summary>
		/// Shared by all four sync and sort methods, so the collection events one of them causes
		/// make the opposite method return at once.
		/// </summary>
		private bool isCurrentlyCollectionSynchronizing;
		/// <summary>
		/// Set while the track flag is worked out from channels or pushed to them, so the two paths
		/// don't call each other in a loop.
		/// </summary>
		private bool isActivationChangeLocked;
		private bool isSelectionChangeLocked;
		private bool canChannelsBeAdded;
		private string canChannelsBeAddedToolTip;
		private bool isApoTomeModeEnabled;
		private bool isAnyDeviceAvailable;
		/// <summary>
		/// Remembers the device chosen while a before setting existed, so it can be restored when
		/// that setting returns.
		/// </summary>
		private ComponentId selectedDirectDeviceBuffer;
		private bool isBeforeSettingAvailable;
		private bool isTIRFAngleSynchronized = true;
		private HardwareSetting beforeHardwareSettingInstance;
		private TrackDetectionModeViewModel trackDetectionModeViewModel;

		/// <summary>
		/// Hooks are attached before the owner and Setup are assigned. Devices are created now if
		/// lamps are already initialized, otherwise when the lamp event fires. A new TrackSetup is
		/// created only when none was supplied.
		/// </summary>
		public TrackViewModel(MultiTrackViewModel owner)
		{
			collectionListener = new WeakCollectionChangedEventListener(this);
			channelViewModels.CollectionChanged += ChannelViewModels_CollectionChanged;
			MultiImagingDeviceHelper.Instance.PropertyChanged += MultiImagingDeviceHelper_PropertyChanged;

			OwnerViewModel = owner;

			LampHelper.Instance.AllLampInitializationsCompleted += LampHelper_AllLampInitializationsCompleted;

			if (LampHelper.Instance.AllLampsInitialized)
			{
				InitializeDevices();
			}

			if (Setup == null)
			{
				Setup = new TrackSetup();
			}
		}

		#region Static Properties

		/// <summary>
		/// Entry 0 is always the standard "Use Setting" entry, and code elsewhere uses
		/// DirectDevices[0] as the fallback selection.
		/// </summary>
		public static MetadataListItemCollection DirectDevices
		{
			get
			{
				if (directDevices == null)
				{
					directDevices = new MetadataListItemCollection();
					directDevices.Add(new MetadataListItem(TrackSetup.StandardDirectDeviceEntry, "Use Setting", "MultiTrackControl_DirectDeviceUseSetting"));
				}
				return directDevices;
			}
		}

		/// <summary>
		/// Built once on first access; the order of the options is fixed by the order of these Add
		/// calls.
		/// </summary>
		public static MetadataListItemCollection ZStackModes
		{
			get
			{
				if (zstackModes == null)
				{
					zstackModes = new MetadataListItemCollection();

					zstackModes.Add(new MetadataListItem(ZStackMode.Yes,                  "Full Z-Stack",                  "MultiTrackControl_ZStackModeYes"               ));
					zstackModes.Add(new MetadataListItem(ZStackMode.No,                   "Single slice only",             "MultiTrackControl_ZStackModeNo"                ));
					zstackModes.Add(new MetadataListItem(ZStackMode.NoFillWithCenter,     "Fill with single slice",        "MultiTrackControl_ZStackModeNoFillWithCenter"  ));
					zstackModes.Add(new MetadataListItem(ZStackMode.NoFillWithBlack,      "Single slice, rest black",      "MultiTrackControl_ZStackModeNoFillWithBlack"   ));
				}
				return zstackModes;
			}
		}

		#endregion
		#region Public Properties

		/// <summary>
		/// Holds the device plugin instances made by InitializeDevices; it is created empty on
		/// first access.
		/// </summary>
		public List<IDirectDevice> DirectDevicesList
		{
			get
			{
				if (directDevicesList == null)
				{
					directDevicesList = new List<IDirectDevice>();
				}
				return directDevicesList;
			}
		}

		public TrackSetup Setup
		{
			get { return (TrackSetup) base.Setup; }
			set { base.Setup = value; }
		}

		public TrackDetectionModeViewModel TrackDetectionModeViewModel
		{
			get { return trackDetectionModeViewModel; }
			private set
			{
				if (trackDetectionModeViewModel != value)
				{
					trackDetectionModeViewModel = value;
					OnPropertyChanged("TrackDetectionModeViewModel");
				}
			}
		}
		/// <summary>
		/// Wrapper for a list of <see cref="ChannelViewModel"/>.
		/// </summary>
		public ObservableCollection<ChannelViewModel> ChannelViewModels
		{
			get { return channelViewModels; }
		}

		public bool CanChannelsBeAdded
		{
			get { return this.canChannelsBeAdded; }
			private set
			{
				if (this.canChannelsBeAdded != value)
				{
					this.canChannelsBeAdded = value;
					OnPropertyChanged("CanChannelsBeAdded");
				}
			}
		}

		public string CanChannelsBeAddedToolTip
		{
			get { return this.canChannelsBeAddedToolTip; }
			private set
			{
				if (this.canChannelsBeAddedToolTip != value)
				{
					this.canChannelsBeAddedToolTip = value;
					OnPropertyChanged("CanChannelsBeAddedToolTip");
				}
			}
		}


		public bool IsTIRFAngleSynchronized
		{
			get { return isTIRFAngleSynchronized; }
			set
			{
				if (value != isTIRFAngleSynchronized)
				{
					isTIRFAngleSynchronized = value;
					OnRoutedPropertyChanged("IsTIRFAngleSynchronized",this);
				}
			}
		}

		/// <summary>
		/// A null value is ignored, so the selection can never be cleared through this setter.
		/// </summary>
		public ComponentId SelectedDirectDevice
		{
			get { return Setup.SelectedDirectDevice; }
			set
			{
				if (value != null)
				{
					Setup.SelectedDirectDevice = value;
				}
			}
		}

		public bool IsAnyDeviceAvailable
		{
			get { return this.isAnyDeviceAvailable; }
			private set
			{
				if (value != isAnyDeviceAvailable)
				{
					this.isAnyDeviceAvailable = value;
					OnPropertyChanged("IsAnyDeviceAvailable");
				}
			}
		}

		/// <summary>
		/// When the before setting goes away, the current device is saved and the selection falls
		/// back to entry 0. When the setting comes back, the saved device is restored only if the
		/// selection is still entry 0. For example, with device X selected, losing the setting
		/// gives buffer = X and selection = standard; gaining it again gives X back.
		/// </summary>
		public bool IsBeforeSettingAvailable
		{
			get { return this.isBeforeSettingAvailable; }
			private set
			{
				if (value != isBeforeSettingAvailable)
				{
					this.isBeforeSettingAvailable = value;

					if (isBeforeSettingAvailable)
					{
						if (!ComponentId.IsNullOrEmpty(selectedDirectDeviceBuffer) && SelectedDirectDevice == DirectDevices[0].Value as ComponentId)
						{
							SelectedDirectDevice = selectedDirectDeviceBuffer;
						}
					}
					else
					{
						selectedDirectDeviceBuffer = SelectedDirectDevice;
						SelectedDirectDevice = DirectDevices[0].Value as ComponentId;
					}

					OnPropertyChanged("IsBeforeSettingAvailable");
				}
			}
		}

		/// <summary>
		/// Raises the change on every set, even when the value is unchanged.
		/// </summary>
		public int Index
		{
			get { return index; }
			set
			{
				index = value;
				OnPropertyChanged("Index");
			}
		}

		public bool IsSelected
		{
			get { return Setup.IsSelected; }
			set { Setup.IsSelected = value; }
		}

		public ZStackMode SelectedZStackMode
		{
			get { return Setup.SelectedZStackMode;  }
			set { Setup.SelectedZStackMode = value; }
		}

		public bool UseZStackCenter
		{
			get { return Setup.UseZStackCenter;  }
			set { Setup.UseZStackCenter = value; }
		}

		public int ZStackSliceIndex
		{
			get { return Setup.ZStackSliceIndex;  }
			set { Setup.ZStackSliceIndex = value; }
		}

		public bool IsDisabledForApoTome
		{
			get { return Setup.IsDisabledForApoTome; }
			set { Setup.IsDisabledForApoTome = value; }
		}

		public bool IsApoTomeModeEnabled
		{
			get { return this.isApoTomeModeEnabled; }
			internal set
			{
				if (value != this.isApoTomeModeEnabled)
				{
					this.isApoTomeModeEnabled = value;
					OnPropertyChanged("IsApoTomeModeEnabled");
				}
			}
		}

		public double FocusOffset
		{
			get { return Setup.FocusOffset; }
			set { Setup.FocusOffset = value; }
		}

		public double MinFocusOffset
		{
			get { return Setup.MinFocusOffset; }
		}

		public double MaxFocusOffset
		{
			get { return Setup.MaxFocusOffset; }
		}

		public string Name
		{
			get { return index.ToString(); }
		}

		public string BeforeHardwareSettingName
		{
			get { return Setup.BeforeHardwareSettingName; }
			set { Setup.BeforeHardwareSettingName = value; }
		}

		public string AfterHardwareSettingName
		{
			get { return Setup.AfterHardwareSettingName; }
			set { Setup.AfterHardwareSettingName = value; }
		}

		/// <summary>
		/// Shortcut to the setup's channel collection, used by the sort and flag methods.
		/// </summary>
		private ChannelSetupCollection Channels
		{
			get { return Setup.Channels; }
		}

		#endregion
		#endregion

		#region External States


		/// <summary>
		/// Detaches this view model from the setup, the channel view models, the device helper and
		/// the settings pool, and disposes every channel view model it owns.
		/// </summary>
		public void ReleaseListenings()
		{
			StopListening(Setup);

			foreach (ChannelViewModel channelViewModel in channelViewModels)
			{
				channelViewModel.ReleaseListenings();
				StopListening(channelViewModel);

				channelViewModel.Dispose();
			}

			if (channelViewModels != null)
			{
				channelViewModels.CollectionChanged -= ChannelViewModels_CollectionChanged;
			}

			MultiImagingDeviceHelper.Instance.PropertyChanged -= MultiImagingDeviceHelper_PropertyChanged;
			LampHelper.Instance.AllLampInitializationsCompleted -= LampHelper_AllLampInitializationsCompleted;

			if (HardwareExperiment != null && HardwareExperiment.HardwareSettingsPool != null)
			{
				HardwareExperiment.HardwareSettingsPool.CollectionChanged -= HardwareSettingsPool_CollectionChanged;
			}
		}

		/// <summary>
		/// Counts channel view models whose IsSelected is exactly true.
		/// </summary>
		public int GetSelectedChannelsCount()
		{
			int selectedChannelsCount = 0;

			foreach (ChannelViewModel channelViewModel in channelViewModels)
			{
				if (channelViewModel.IsSelected == true)
				{
					selectedChannelsCount++;
				}
			}
			return selectedChannelsCount;
		}

		/// <summary>
		/// Returns the first selected channel view model in list order, or null when none is
		/// selected.
		/// </summary>
		public ChannelViewModel GetFirstSelectedChannelViewModel()
		{
			foreach (ChannelViewModel channelViewModel in channelViewModels)
			{
				if (channelViewModel.IsSelected == true)
				{
					return channelViewModel;
				}
			}
			return null;
		}


		/// <summary>
		/// A Move only reorders the view models. Every other action rebuilds their membership.
		/// After either, the aggregate flags and the channel limit are worked out again.
		/// </summary>
		void ICollectionChangedHandler.OnObservedObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
            if(e.Action != NotifyCollectionChangedAction.Move)
            {
                SynchronizeChannelViewModelsWithChannels();
            }
            else
            {
                SortChannelViewModels();
            }
			
			SetIsActivatedProperty();
			SetIsSelectedProperty();
			SetCanChannelsBeAdded();
		}
		#endregion

		/// <summary>
		/// The track is active when at least one channel is activated; with channels [off, on] it
		/// becomes true. An empty channel list leaves the flag unchanged. The lock stops
		/// Setup_PropertyChanged from pushing the new value back down to all channels.
		/// </summary>
		internal void SetIsActivatedProperty()
		{
			if (isActivationChangeLocked || Channels.Count == 0)
			{
				return;
			}
		
			isActivationChangeLocked = true;

			bool isActive = false;

			foreach (ChannelSetup channelSetup in Channels)
			{
				if (channelSetup.IsActivated == true)
				{
					isActive = true;
					break;
				}
			}

			if (IsActivated != isActive)
			{
				IsActivated = isActive;
			}

			isActivationChangeLocked = false;
		}

		/// <summary>
		/// The lock makes the SetIsActivatedProperty calls set off by each channel change return
		/// early, so a half-updated list can't flip the track flag back.
		/// </summary>
		internal void SetActivationStateOfAllChannels(bool activationState)
		{
			isActivationChangeLocked = true;

			foreach (var channelViewModel in channelViewModels)
			{
				if (channelViewModel.IsActivated != activationState)
				{
					channelViewModel.IsActivated = activationState;
				}
			}

			isActivationChangeLocked = false;
		}

		/// <summary>
		/// Unlike activation, an empty channel list makes the track unselected, because no channel
		/// is selected.
		/// </summary>
		internal void SetIsSelectedProperty()
		{
			if (isSelectionChangeLocked)
			{
				return;
			}

			isSelectionChangeLocked = true;

			bool isSelected = false;

			foreach (ChannelSetup channelSetup in Channels)
			{
				if (channelSetup.IsSelected == true)
				{
					isSelected = true;
					break;
				}
			}

			if (IsSelected != isSelected)
			{
				IsSelected = isSelected;
			}

			isSelectionChangeLocked = false;
		}

		/// <summary>
		/// While the lock is set, the SetIsSelectedProperty calls set off by each channel's change
		/// return at once.
		/// </summary>
		internal void SetSelectionStateOfAllChannels(bool selectionState)
		{
			isSelectionChangeLocked = true;

			foreach (var channelViewModel in channelViewModels)
			{
				if (channelViewModel.IsSelected != selectionState)
				{
					channelViewModel.IsSelected = selectionState;
				}
			}

			isSelectionChangeLocked = false;
		}

		#region External Events


		/// <summary>
		/// Takes the hardware experiment from the owner when the owner is a MultiTrackViewModel.
		/// </summary>
		protected override void OnOwnerViewModelChanged()
		{
			var mtvm = OwnerViewModel as MultiTrackViewModel;

			if (mtvm != null)
			{
				this.HardwareExperiment = mtvm.HardwareExperiment;
			}
		}

		/// <summary>
		/// Copies the owner's hardware experiment again whenever the owner reports that it changed.
		/// </summary>
		protected override void OwnerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("HardwareExperiment", StringComparison.Ordinal))
			{
				var mtvm = OwnerViewModel as MultiTrackViewModel;

				if (mtvm != null)
				{
					this.HardwareExperiment = mtvm.HardwareExperiment;
				}
			}
		}

		/// <summary>
		/// Unsubscribes from the old experiment's settings pool before the experiment is replaced.
		/// </summary>
		protected override void OnHardwareExperimentChanging()
		{
			if (HardwareExperiment != null)
			{
				HardwareExperiment.HardwareSettingsPool.CollectionChanged -= HardwareSettingsPool_CollectionChanged;
			}

			base.OnHardwareExperimentChanging();
		}

		/// <summary>
		/// Removing the handler before adding it means the handler is never attached twice to the
		/// same pool.
		/// </summary>
		protected override void OnHardwareExperimentChanged()
		{
			base.OnHardwareExperimentChanged();

			if (HardwareExperiment != null)
			{
				HardwareExperiment.HardwareSettingsPool.CollectionChanged -= HardwareSettingsPool_CollectionChanged;
				HardwareExperiment.HardwareSettingsPool.CollectionChanged += HardwareSettingsPool_CollectionChanged;
			}
		}

		/// <summary>
		/// Stops the channel listener on the old setup's channels before the setup is swapped.
		/// </summary>
		protected override void OnSetupChanging()
		{
			base.OnSetupChanging();

			if (Setup != null)
			{
				collectionListener.StopListening(Setup.Channels);
			}
		}

		/// <summary>
		/// Order matters: the channel listener must be running before the view models are synced,
		/// and the before-setting availability is set before the direct device is activated against
		/// that setting. A fresh detection-mode detail view model is then built for the new setup.
		/// </summary>
		protected override void OnSetupChanged()
		{
			base.OnSetupChanged();

			if (Setup != null)
			{
				SetCanChannelsBeAdded();

				collectionListener.StartListening(Setup.Channels);
				SynchronizeChannelViewModelsWithChannels();
				SetIsActivatedProperty();
				SetIsSelectedProperty();

				IsBeforeSettingAvailable = !string.IsNullOrEmpty(BeforeHardwareSettingName);

				ActivateDirectDevice();

                var factory = TrackDetectionModeUiFactory.GetFactory(Setup.SelectedDetectionMode);
                var tdmvm = factory.CreateTrackDetailsViewModel(Setup);
                TrackDetectionModeViewModel = tdmvm;           
			}
		}

		/// <summary>
		/// Dispatches setup property changes. Activation is pushed to channels only when this class
		/// did not cause it. Selection is pushed to channels. A new before-setting name re-applies
		/// the direct device. A new device choice re-applies it to the named setting. A channel's
		/// imaging-device change re-checks the channel limit.
		/// </summary>
		protected override void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.Setup_PropertyChanged(sender, e);

			// The lock check stops SetIsActivatedProperty from setting off a push to every
			// channel.
			if (e.PropertyName.Equals("IsActivated", StringComparison.Ordinal) && !isActivationChangeLocked)
			{
				SetActivationStateOfAllChannels(IsActivated);
			}
			else if (e.PropertyName.Equals("BeforeHardwareSettingName", StringComparison.Ordinal))
			{
				ActivateDirectDevice();

				IsBeforeSettingAvailable = !string.IsNullOrEmpty(BeforeHardwareSettingName);
			}
			else if (e.PropertyName.Equals("SelectedDirectDevice", StringComparison.Ordinal) &&
					 HardwareExperiment != null)
			{
				var HardwareSetting =
					HardwareExperimentFactory.GetHardwareSetting(HardwareExperiment, BeforeHardwareSettingName);

				if (HardwareSetting != null)
				{
					SynchronizeConnectedHardwareSetting(HardwareSetting);
				}
			}
			else if (e.PropertyName == "IsSelected")
			{
				SetSelectionStateOfAllChannels(IsSelected);
			}
			else if (e.PropertyName.Equals("Channel_SelectedImagingDevice"))
			{
				SetCanChannelsBeAdded();
			}
		}
        /// <summary>
        /// Each category name appears once, in the order it first appears among all modes.
        /// </summary>
        public IEnumerable<string> AllDetectionModeCategories 
        {
            get 
            {
                return TrackDetectionMode.AllDetectionModes.Select(x => x.CategoryName).Distinct().ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// The current mode is snapshotted before switching. A mode seen before is restored from
        /// its snapshot; a new mode gets its default settings. For example, A to B to A gives A
        /// back its channels as they were left. The new detail view model gets
        /// OnChangeDetectionMode only when there was none before or its type differs.
        /// </summary>
        public TrackDetectionMode SelectedDetectionMode
		{
			get
			{
                if (Setup == null)
                {
                    return null;
                }
				return Setup.SelectedDetectionMode;
			}
			set
			{
				trackDetectionModeSettings[Setup.SelectedDetectionMode] = new TrackDetectionModeSettings(Setup);

				if (trackDetectionModeSettings.ContainsKey(value))
				{
					trackDetectionModeSettings[value].Apply(Setup);
				}
				else
				{
				    Setup.SelectedDetectionMode = value;
				    Setup.SelectedDetectionMode.ApplyDefaultSettings(Setup);
				}

                OnPropertyChanged("SelectedDetectionMode");

                var factory = TrackDetectionModeUiFactory.GetFactory(Setup.SelectedDetectionMode);
                var tdmvm = factory.CreateTrackDetailsViewModel(Setup);
                if (tdmvm != null)
                {
                    if (this.TrackDetectionModeViewModel == null || tdmvm.GetType() != this.TrackDetectionModeViewModel.GetType())
                    {
                        tdmvm.OnChangeDetectionMode();
                    }

                }
                this.TrackDetectionModeViewModel = tdmvm;
			}
		}

        /// <summary>
        /// Setting a category picks the mode with the lowest Order in it, then also reports the
        /// mode list for the category as changed.
        /// </summary>
        public string SelectedDetectionModeCategory
        {
            get
            {
                if (this.SelectedDetectionMode != null)
                {
                    return this.SelectedDetectionMode.CategoryName;
                }

                return null;
            }
            set
            {
                this.SelectedDetectionMode = TrackDetectionMode.AllDetectionModes.Where(x => x.CategoryName == value).OrderBy(x => x.Order).FirstOrDefault();

                OnPropertyChanged("SelectedDetectionModeCategory");
                OnPropertyChanged("DetectionModesForSelectedCategory");
            }
        }

        /// <summary>
        /// Modes of the current category, sorted by Order.
        /// </summary>
        public IEnumerable<TrackDetectionMode> DetectionModesForSelectedCategory
        {
            get 
            {
                return TrackDetectionMode.AllDetectionModes.Where(x => x.CategoryName == this.SelectedDetectionModeCategory).OrderBy(x => x.Order).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Setup changes go to the base class. Channel view model changes update the track's
        /// aggregate flags. Other senders are ignored.
        /// </summary>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is TrackSetup)
			{
				base.OnObservedObjectPropertyChanged(sender, e);
			}
			else if (sender is ChannelViewModel)
			{
				if (e.PropertyName.Equals("IsActivated", StringComparison.Ordinal))
				{
					SetIsActivatedProperty();
				}
				else if (e.PropertyName.Equals("IsSelected", StringComparison.Ordinal))
				{
					SetIsSelectedProperty();
				}
			}
		}

		/// <summary>
		/// A track holds at most 2 channels. The first channel can always be added, and a second
		/// only when a dual camera is in use. So 0 channels gives true; 1 channel with dual gives
		/// true; 1 channel without dual gives false with an explaining tooltip; 2 or more gives
		/// false.
		/// </summary>
		private void SetCanChannelsBeAdded()
		{
			string dualCameraError = string.Empty;
			bool isPossibleWithDualCam = MultiImagingDeviceHelper.IsAnyDualCameraUsed(Setup, ref dualCameraError);

			if (Channels.Count == 0 || (Channels.Count < 2 && isPossibleWithDualCam))
			{
				CanChannelsBeAdded = true;
				CanChannelsBeAddedToolTip = Localizer.Instance.GetGroupedString("MultiTrackControl", "CanChannelsBeAddedToolTip",
					"Add another channel to track");
			}
			else if (Channels.Count < 2 && !isPossibleWithDualCam)
			{
				CanChannelsBeAdded = false;
				CanChannelsBeAddedToolTip = Localizer.Instance.GetGroupedString(
					"MultiTrackControl", "CanChannelsBeAddedToolTipNotDualCapable",
					"The existing channels do not use camera which are dual capable!");
			}
			else if (Channels.Count >= 2)
			{
				CanChannelsBeAdded = false;
				CanChannelsBeAddedToolTip =
					Localizer.Instance.GetGroupedString("MultiTrackControl",
						"CanChannelsBeAddedToolTipChannelLimitReached", "Channel limit of 2 reached");
			}
			else
			{
				CanChannelsBeAdded = false;
				CanChannelsBeAddedToolTip = string.Empty;
			}
		}

		/// <summary>
		/// Dual-camera availability affects whether a second channel is allowed.
		/// </summary>
		void MultiImagingDeviceHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsDualCameraAvailable")
			{
				SetCanChannelsBeAdded();
			}
		}

		#endregion

		#region Internal States

		/// <summary>
		/// Added view models are subscribed. Replaced or removed ones are unsubscribed and disposed
		/// here, so this collection owns them. After that the setup's channel list is updated to
		/// match, or reordered when the action was a Move.
		/// </summary>
		private void ChannelViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (var item in e.NewItems)
				{
					ChannelViewModel channelViewModel = item as ChannelViewModel;
					if (channelViewModel != null)
					{
						StartListening(channelViewModel);
					}
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Replace)
			{
				foreach (var item in e.OldItems)
				{
					ChannelViewModel channelViewModel = item as ChannelViewModel;
					if (channelViewModel != null)
					{
						channelViewModel.ReleaseListenings();
						StopListening(channelViewModel);

						channelViewModel.Dispose();
					}
				}

				foreach (var item in e.NewItems)
				{
					ChannelViewModel channelViewModel = item as ChannelViewModel;
					if (channelViewModel != null)
					{
						StartListening(channelViewModel);
					}
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (var item in e.OldItems)
				{
					ChannelViewModel channelViewModel = item as ChannelViewModel;
					if (channelViewModel != null)
					{
						channelViewModel.ReleaseListenings();
						StopListening(channelViewModel);

						channelViewModel.Dispose();
					}
				}
			}

			if(e.Action != NotifyCollectionChangedAction.Move)
			{
				SynchronizeChannelsWithChannelViewModels();
			}
			else
			{
				SortChannels();
			}
			OnPropertyChanged("ChannelViewModels");
		}

		/// <summary>
		/// Matches by Equals. Removal runs backwards so that RemoveAt doesn't shift indexes not yet
		/// visited. Missing setups are inserted at their view model's index. Because earlier view
		/// models already have setups, that index is never beyond the list. For example, view
		/// models [a,b,c] with channels [a,c] gives b inserted at 1.
		/// </summary>
		private void SynchronizeChannelsWithChannelViewModels()
		{
			if (isCurrentlyCollectionSynchronizing || Setup == null || Setup.Channels == null)
			{
				return;
			}

			isCurrentlyCollectionSynchronizing = true;

			for (int i = Setup.Channels.Count - 1; i >= 0; i--)
			{
				bool isFound = false;

				foreach (var channelViewModel in channelViewModels)
				{
					if (Setup.Channels[i].Equals(channelViewModel.Setup))
					{
						isFound = true;
						break;
					}
				}

				if (!isFound)
				{
					Setup.Channels.RemoveAt(i);
				}
			}

			foreach (ChannelViewModel channelViewModel in channelViewModels)
			{
				bool isFound = false;

				foreach (ChannelSetup channelSetup in Setup.Channels)
				{
					if (channelSetup.Equals(channelViewModel.Setup))
					{
						isFound = true;
						break;
					}
				}

				if (!isFound)
				{
					int index = channelViewModels.IndexOf(channelViewModel);
					Setup.Channels.Insert(index, channelViewModel.Setup);
				}
			}

			isCurrentlyCollectionSynchronizing = false;
		}

		/// <summary>
		/// Mirror of SynchronizeChannelsWithChannelViewModels. A new ChannelViewModel gets its
		/// hardware experiment before its setup, then is inserted at the setup's index. For
		/// example, channels [a,b] with view models [a] gives a new view model at 1.
		/// </summary>
		private void SynchronizeChannelViewModelsWithChannels()
		{
			if (isCurrentlyCollectionSynchronizing || Setup == null || Setup.Channels == null)
			{
				return;
			}

			isCurrentlyCollectionSynchronizing = true;

			for (int i = channelViewModels.Count - 1; i >= 0; i--)
			{
				bool isFound = false;

				foreach (ChannelSetup channelSetup in Setup.Channels)
				{
					if (channelViewModels[i].Setup.Equals(channelSetup))
					{
						isFound = true;
						break;
					}
				}

				if (!isFound)
				{
					channelViewModels.RemoveAt(i);
				}
			}

			foreach (ChannelSetup channelSetup in Setup.Channels)
			{
				bool isFound = false;

				foreach (ChannelViewModel channelViewModel in channelViewModels)
				{
					if (channelViewModel.Setup.Equals(channelSetup))
					{
						isFound = true;
						break;
					}
				}

				if (!isFound)
				{
					var channelViewModel = new ChannelViewModel(this);
					channelViewModel.HardwareExperiment = HardwareExperiment;
					channelViewModel.Setup = channelSetup;

					int index = Setup.Channels.IndexOf(channelSetup);
					channelViewModels.Insert(index, channelViewModel);
				}
			}

			isCurrentlyCollectionSynchronizing = false;
		}

		/// <summary>
		/// Selection-sort style: for each channel index i, the matching view model at or after i is
		/// moved to i. For example, channels [a,b,c] with view models [c,a,b] goes to [a,c,b] and
		/// then [a,b,c]. The Move events this raises reach SortChannels, which returns early
		/// because of the shared flag.
		/// </summary>
		private void SortChannelViewModels()
		{
			if (isCurrentlyCollectionSynchronizing || Setup == null || Setup.Channels == null || channelViewModels == null)
			{
				return;
			}

			isCurrentlyCollectionSynchronizing = true;

			for (int i = 0; i < Channels.Count; i++)
			{
				for (int j = i; j < channelViewModels.Count; j++)
				{
					if (channelViewModels[j].Setup.Equals(Channels[i]))
					{
						channelViewModels.Move(j, i);
						break;
					}
				}
			}

			isCurrentlyCollectionSynchronizing = false;
		}

		/// <summary>
		/// Mirror of SortChannelViewModels, moving setups in Channels to follow the view model
		/// order.
		/// </summary>
		private void SortChannels()
		{
			if (isCurrentlyCollectionSynchronizing || Setup == null || Setup.Channels == null || channelViewModels == null)
			{
				return;
			}

			isCurrentlyCollectionSynchronizing = true;

			for (int i = 0; i < channelViewModels.Count; i++)
			{
				for (int j = i; j < Channels.Count; j++)
				{
					if (Channels[j].Equals(channelViewModels[i].Setup))
					{
						Channels.Move(j, i);
						break;
					}
				}
			}

			isCurrentlyCollectionSynchronizing = false;
		}

		/// <summary>
		/// Runs device setup that was put off because lamps were not ready when the constructor
		/// ran.
		/// </summary>
		private void LampHelper_AllLampInitializationsCompleted(object sender, EventArgs e)
		{
			LampHelper.Instance.AllLampInitializationsCompleted -= LampHelper_AllLampInitializationsCompleted;
			InitializeDevices();
		}

		/// <summary>
		/// Only Remove and Replace are handled. A before or after setting name that points to a
		/// removed setting is cleared, so the track never names a setting that no longer exists.
		/// </summary>
		private void HardwareSettingsPool_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems == null ||
				e.OldItems.Count == 0 ||
				(e.Action != NotifyCollectionChangedAction.Remove &&
				e.Action != NotifyCollectionChangedAction.Replace))
			{
				return;
			}

			foreach (var item in e.OldItems)
			{
				var setting = item as HardwareSetting;
				if (setting != null)
				{
					if (setting.Name == BeforeHardwareSettingName)
					{
						BeforeHardwareSettingName = string.Empty;
					}
					if (setting.Name == AfterHardwareSettingName)
					{
						AfterHardwareSettingName = string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Old device handlers are detached, then each DirectDevice plugin type is created through
		/// its parameterless constructor. Only instances whose primary device exists on the
		/// microscope are kept. Activation runs before the list is sorted by display name. Each
		/// device then adds its entries to the shared DirectDevices list, and finally the selection
		/// is checked against that list.
		/// </summary>
		private void InitializeDevices()
		{
			if (Microscope.Instance == null)
			{
				return;
			}

			if (directDevicesList != null)
			{
				foreach (IDirectDevice directDevice in directDevicesList)
				{
					directDevice.PropertyChanged -= IDirectDevice_PropertyChanged;
				}
			}

			DirectDevicesList.Clear();

			TypesCollection collection = AssemblyAttributeReflector.Instance.GetTypesForPlugIn("DirectDevice");
			foreach (TypeInformation info in collection.Values)
			{
				Type type = info.GetTypeInstance();

				if (type != null)
				{
					IDirectDevice instance = Activator.CreateInstance(type) as IDirectDevice;

					if (instance != null && Microscope.Instance.HasDevice(instance.DirectDeviceId.Primary))
					{
						instance.PropertyChanged += IDirectDevice_PropertyChanged;
						DirectDevicesList.Add(instance);
					}
				}
			}

			ActivateDirectDevice();

			DirectDevicesList.Sort((device1, device2) =>
								   device1.DirectDeviceDisplayName.CompareTo(device2.DirectDeviceDisplayName));

			foreach (IDirectDevice directDevice in DirectDevicesList)
			{
				if (Microscope.Instance.HasDevice(directDevice.DirectDeviceId.Primary))
				{
					directDevice.AddToDirectDevices(DirectDevices);
				}
			}

			SetToDefaultDirectDevice();
		}

		private void IDirectDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Falls back to entry 0 when the current selection is not in DirectDevices. The finally
		/// block re-enables experiment modification even if the setter throws. Otherwise it only
		/// raises the change so bindings read the value against the new list.
		/// </summary>
		private void SetToDefaultDirectDevice()
		{

			if (Setup != null &&
				DirectDevices.GetAtValue(SelectedDirectDevice) == null)
			{
				try
				{
					DeactivateExperimentModification("TrackViewModel.InitializeDevices");
					SelectedDirectDevice = DirectDevices[0].Value as ComponentId;
				}
				finally
				{
					ActivateExperimentModification("TrackViewModel.InitializeDevices");
				}
			}
			else
			{
				OnPropertyChanged("SelectedDirectDevice");
			}
		}

		/// <summary>
		/// Finds the before setting by name and asks every device to activate against it. A device
		/// may change the selection through the SetSelectedDirectDevice callback. The
		/// non-short-circuit |= makes every device run even after one succeeds. With no before
		/// setting, no device is found and IsAnyDeviceAvailable becomes false.
		/// </summary>
		private void ActivateDirectDevice()
		{
			if (Setup == null || HardwareExperiment == null)
			{
				return;
			}

			beforeHardwareSettingInstance = HardwareExperimentFactory.GetHardwareSetting(HardwareExperiment,BeforeHardwareSettingName);

			try
			{
				DeactivateExperimentModification("TrackViewModel.SetDeviceViewModels");

				bool foundDevice = false;
				if((Setup != null) && (HardwareExperiment!=null) && (beforeHardwareSettingInstance!=null) )
				{
					foreach(IDirectDevice dd in DirectDevicesList)
					{
						foundDevice |= dd.ActivateDirectDevice(beforeHardwareSettingInstance as IDeviceManager,SetSelectedDirectDevice);
					}
				}
				if(foundDevice && (Setup!=null) && (HardwareExperiment!=null) && (beforeHardwareSettingInstance!=null))
				{
					SynchronizeConnectedHardwareSetting(beforeHardwareSettingInstance);
				}

				IsAnyDeviceAvailable = foundDevice;

			}
			finally
			{
				ActivateExperimentModification("TrackViewModel.SetDeviceViewModels");
			}
		}

		/// <summary>
		/// Callback passed to devices so they can set the track's selection during activation.
		/// </summary>
		private void SetSelectedDirectDevice(ComponentId newSelectedDirectDevice)
		{
			SelectedDirectDevice = newSelectedDirectDevice;
		}


		/// <summary>
		/// Forced devices are filled before the device manager is adapted.
		/// </summary>
		private void SynchronizeConnectedHardwareSetting(HardwareSetting setting)
		{
			FillHardwareSettingForcedActivatedDevices(setting);
			AdaptHardwareSettingForDirectDevice(setting);
		}


		/// <summary>
		/// The list is cleared first so only entries for the current selection remain; each device
		/// then adds its own.
		/// </summary>
		private void FillHardwareSettingForcedActivatedDevices(HardwareSetting setting)
		{
			if(setting==null)
			{
				return;
			}

			setting.ForcedActivatedDevices.Clear();
			
			foreach(IDirectDevice dd in DirectDevicesList)
			{
				dd.FillForcedActivatedDevices(SelectedDirectDevice,setting,DirectDevicesList);
			}
		}


		/// <summary>
		/// Every device sees the current selection and the full device list, not only the selected
		/// device.
		/// </summary>
		private void AdaptHardwareSettingForDirectDevice(HardwareSetting setting)
		{
			foreach(IDirectDevice dd in DirectDevicesList)
			{
				dd.AdaptDeviceManager(SelectedDirectDevice,setting,DirectDevicesList);
			}
		}

       
		#endregion
	}
}
