/*
 * Finds a light source for bleaching and a laser module filter changer on the microscope, and
 * connects both with the bleaching setting held by the current acquisition block's BleachingSetup.
 * Devices are set up when the microscope is, or becomes, initialized, and are torn down when it is
 * uninitialized. Replacing the setup reconnects both devices against the new setup's setting. Time
 * series activation gates the feature: switching time series off saves the current activation and
 * forces bleaching off, and switching it back on restores the saved value. Activating bleaching
 * while a z-stack is on asks the user whether to switch the z-stack off.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.MtbRt;
using Zenlelio.Micro.Devices.MtbRt.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
	/// <summary>
	/// 	This view model provides data for the FRAP control of the experiment view.
	/// </summary>
	public class BleachingViewModel : SetupViewModelBase
	{
		#region Fields

		/// <summary>
		/// A frapSlider instance
		/// </summary>
		private FRAPSlider frapSlider;

		/// <summary>
		/// Device view model
		/// </summary>
		private LightPathDeviceViewModel bleachingDeviceViewModel;

		/// <summary>
		/// Flag for availablity control
		/// </summary>
		private bool isBleachingDeviceAvailable;

		/// <summary>
		/// Filter changer device view model
		/// </summary>
		private LaserModuleFilterChangerViewModel filterChangerViewModel;

		/// <summary>
		/// Flag for availablity control
		/// </summary>
		private bool isFilterChangerAvailable;

		/// <summary>
		/// Buffer for is activated flag
		/// </summary>
		private bool? isActivatedBuffer;

		/// <summary>
		/// Flag for time series activation state
		/// </summary>
		private bool isTimeSeriesActivated;

		#endregion Fields

		#region Constructor

		/// <summary>
		/// 	Initializes a new instance of the <see cref="BleachingViewModel" /> class.
		/// </summary>
		/// <param name="owner">Owner of the viewmodel</param>
		public BleachingViewModel(TransactedExperimentViewModel owner)
		{
			// The owner is what CoerceSetupActivation later casts to reach the z-stack view model.
			OwnerViewModel = owner;

			// Subscribing first means later initialization or shutdown is handled by the event
			// handler, and the check below covers a microscope that was already initialized when
			// this view model was created.
			DeviceManager.Instance.MicroscopeInitializationStateChanged += DeviceManager_MicroscopeInitializationStateChanged;

			if (DeviceManager.Instance.IsMicroscopeInitialized)
			{
				InitializeDevices();
			}
		}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// Gets or sets the setup of the view model.
		/// </summary>
		/// <value>The setup.</value>
		public new BleachingSetup Setup
		{
			get
			{
				// The cast needs the base setup to be a BleachingSetup; this class only assigns
				// setups fetched with GetHelperSetup(typeof(BleachingSetup)).
				return (BleachingSetup)base.Setup;
			}
			set
			{
				base.Setup = value;
			}
		}

		/// <summary>
		/// Gets the information.
		/// </summary>
		/// <value>The information.</value>
		public override string Information
		{
			get
			{
				// Bleaching adds no information text; every call returns an empty string.
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets whether the FRAP control instances are available or not.
		/// </summary>
		public bool IsFeatureAvailable
		{
			// True only after InitializeDevices found an MTBFRAP device and created the slider,
			// and only while the slider reports itself alive; UninitializeDevices nulls the
			// slider, so this becomes false.
			get { return frapSlider != null && frapSlider.IsAlive; }
		}

		/// <summary>
		/// Gets whether the FRAP control instances are activated or not.
		/// </summary>
		public bool IsFeatureEnabled
		{
			// Follows the time series activation recorded by SetTimeSeriesDependencies, not the
			// bleaching setup's own IsActivated.
			get { return this.isTimeSeriesActivated; }
		}

		/// <summary>
		/// Gets whether the tool window is available or not.
		/// </summary>
		public bool IsToolWindowAvailable
		{
			// Depends on both IsActivated and IsFeatureAvailable, so change notification for it is
			// raised wherever either of them changes.
			get { return this.IsActivated && this.IsFeatureAvailable; }
		}

		/// <summary>
		/// Gets the bleaching device view model
		/// </summary>
		public LightPathDeviceViewModel BleachingDeviceViewModel
		{
			get
			{
				// Lazy lookup: this may still return null when no bleaching-capable source is
				// found, because SetBleachingDeviceViewModel then returns before creating
				// anything.
				if (bleachingDeviceViewModel == null)
				{
					SetBleachingDeviceViewModel();
				}

				return bleachingDeviceViewModel;
			}
		}

		/// <summary>
		/// Gets whether the bleaching device view model is available
		/// </summary>
		public bool IsBleachingDeviceAvailable
		{
			get { return isBleachingDeviceAvailable; }
		}

		/// <summary>
		/// Gets the filter changer view model
		/// </summary>
		public LaserModuleFilterChangerViewModel FilterChangerViewModel
		{
			get
			{
				// Still null afterwards when the microscope reports no MTBLaserModuleFilterChanger
				// device.
				if (filterChangerViewModel == null)
				{
					SetFilterChangerViewModel();
				}

				return filterChangerViewModel;
			}
		}

		/// <summary>
		/// Gets whether the filter changer view model is available
		/// </summary>
		public bool IsFilterChangerAvailable
		{
			get { return isFilterChangerAvailable; }
		}

		/// <summary>
		/// Gets or sets the HasStartIndex
		/// </summary>
		public bool HasStartIndex
		{
			get
			{
				// These pass-through properties need an assigned Setup; values live in the setup,
				// so switching experiment blocks changes what they show.
				return Setup.HasStartIndex;
			}

			set
			{
				Setup.HasStartIndex = value;
			}
		}

		/// <summary>
		/// Gets or sets the StartIndex
		/// </summary>
		public int StartIndex
		{
			get
			{
				return Setup.StartIndex;
			}

			set
			{
				Setup.StartIndex = value;
			}
		}

		/// <summary>
		/// Gets or sets the HasRepetition
		/// </summary>
		public bool HasRepetition
		{
			get
			{
				return Setup.HasRepetition;
			}

			set
			{
				Setup.HasRepetition = value;
			}
		}

		/// <summary>
		/// Gets or sets the Repetition
		/// </summary>
		public int Repetition
		{
			get
			{
				return Setup.Repetition;
			}

			set
			{
				Setup.Repetition = value;
			}
		}

		/// <summary>
		/// Gets or sets the PulseDuration
		/// </summary>
		public double PulseDuration
		{
			get
			{
				return Setup.PulseDuration;
			}

			set
			{
				Setup.PulseDuration = value;
			}
		} 

		#endregion Properties

		#region Overrides

		/// <summary>
		/// 	Called when the HardwareExperiment has been changed.
		/// </summary>
		protected override void OnHardwareExperimentChanged()
		{
			if (HardwareExperiment != null)
			{
				AcquisitionBlock acqBlock = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

				if (acqBlock != null)
				{
					// Only an AcquisitionBlock supplies a bleaching setup; any other block leaves
					// the previous setup in place.
					this.Setup = (BleachingSetup)acqBlock.GetHelperSetup(typeof(BleachingSetup));

					// Clearing the buffer first stops a value saved from the previous block from
					// overriding the new setup. With time series on and an empty buffer,
					// IsActivated is left as the new setup has it.
					isActivatedBuffer = null;							
					TimeSeriesSetup timeSeriesSetup = acqBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
					// A block without a time series setup counts as time series off, which
					// disables bleaching.
					this.SetTimeSeriesDependencies((timeSeriesSetup != null) ? timeSeriesSetup.IsActivated : false);
				}
			}
		}

		/// <summary>
		/// 	Called when the HardwareExperiment's PropertyChanged event has been arised.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Both names mean the bleaching setup object may have been replaced, so it is fetched
			// again exactly as in OnHardwareExperimentChanged.
			if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal)
				|| e.PropertyName.Equals("BleachingSetup", StringComparison.Ordinal))
			{
				AcquisitionBlock acqBlock = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

				if (acqBlock != null)
				{
					this.Setup = (BleachingSetup)acqBlock.GetHelperSetup(typeof(BleachingSetup));

					isActivatedBuffer = null;							
					TimeSeriesSetup timeSeriesSetup = acqBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
					this.SetTimeSeriesDependencies((timeSeriesSetup != null) ? timeSeriesSetup.IsActivated : false);
				}
			}
			else if (e.PropertyName.Equals("IsActivated", StringComparison.Ordinal))
			{
				RoutedPropertyChangedEventArgs routedEventArgs = e as RoutedPropertyChangedEventArgs;

				// IsActivated changes from other setups, such as the z-stack, pass through here;
				// only those from a TimeSeriesSetup change bleaching gating.
				if (routedEventArgs != null && routedEventArgs.OriginalSource is TimeSeriesSetup)
				{
					this.SetTimeSeriesDependencies(((TimeSeriesSetup)routedEventArgs.OriginalSource).IsActivated);
				}
			}
		}

		/// <summary>
		/// Occurs when setup changed. 
		/// </summary>
		protected override void OnSetupChanged()
		{
			base.OnSetupChanged();

			// A new setup carries its own BleachingSetting and BleachingComponentId, so both
			// devices are looked up and reconnected against it.
			SetBleachingDeviceViewModel();
			SetFilterChangerViewModel();
		}

		/// <summary>
		/// Called when setups property has changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		protected override void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.Setup_PropertyChanged(sender, e);

			if (e.PropertyName == "IsActivated")
			{
				// Keeps the tool window state in step when the bleaching setup is switched on or
				// off.
				this.OnPropertyChanged("IsToolWindowAvailable");
			}
		}

		/// <summary>
		/// Coerces the setup activation.
		/// </summary>
		/// <param name="newIsActivated">if set to <c>true</c> [new is activated].</param>
		/// <returns>
		/// The new IsActivated value for the setup
		/// </returns>
		protected override bool CoerceSetupActivation(bool newIsActivated)
		{
			// Base coercion runs first. The z-stack prompt only appears when the result would be
			// "activated"; deactivating never prompts.
			bool isActivated = base.CoerceSetupActivation(newIsActivated);

			if (isActivated)
			{
				TransactedExperimentViewModel transactedExpVm = OwnerViewModel as TransactedExperimentViewModel;

				// Example: with the z-stack on, the user activates bleaching. Yes switches the
				// z-stack off and bleaching on; No returns false, so bleaching stays off and the
				// z-stack stays unchanged.
				if (transactedExpVm != null && transactedExpVm.ZStackViewModel.IsActivated)
				{
					StringBuilder sb = new StringBuilder(Localizer.Instance.GetString("BleachingControl_DimensionsMismatchMessage", "Bleaching experiments are not possible when ZStack is activated. If you continue, this feature will be deactivated."));
					sb.AppendLine();
					sb.AppendLine();
					sb.Append(Localizer.Instance.GetString("BleachingControl_DimensionsMismatchQuestion", "Are you sure you want to continue?"));

					MessageBoxResult userResult = ExtendedMessageBox.Show(sb.ToString(),
							Localizer.Instance.GetString("BleachingControl_DimensionsMismatchTitle", "Bleaching Activation"),
							MessageBoxButton.YesNo);

					if (userResult == MessageBoxResult.Yes)
					{
						transactedExpVm.ZStackViewModel.IsActivated = false;
					}
					else
					{
						isActivated = false;
					}
				}
			}

			return isActivated;
		}

		#endregion Overrides

		#region Private Methods

		/// <summary>
		/// Sets the isTimeSeriesActivated flag.
		/// </summary>
		/// <param name="isTimeSeriesActivated">if set to <c>true</c> if TimeSeries is activated.</param>
		private void SetTimeSeriesDependencies(bool isTimeSeriesActivated)
		{
			// Stored before the notification so that bindings read the new value.
			this.isTimeSeriesActivated = isTimeSeriesActivated;

			this.OnPropertyChanged("IsFeatureEnabled");

			// Trace: bleaching on, time series switched off, buffer becomes true and bleaching
			// goes off; time series on again, bleaching is restored to true. The buffer is not
			// cleared after restoring, so a later time series on-notification restores the same
			// value again.
			if (this.isTimeSeriesActivated)
			{
				if (isActivatedBuffer.HasValue)
				{
					this.IsActivated = isActivatedBuffer.Value;
				}
			}
			else
			{
				isActivatedBuffer = this.IsActivated;
				this.IsActivated = false;
			}
		}

		/// <summary>
		/// Initializes the FRAP device
		/// </summary>
		private void InitializeDevices()
		{
			// The slider is only created when the microscope reports an MTBFRAP device. An
			// existing slider is unhooked and disconnected first, so repeated initialization never
			// leaves two handlers attached.
			if (Microscope.Instance != null && Microscope.Instance.HasDevice("MTBFRAP"))
			{
				if (frapSlider != null)
				{
					frapSlider.ConfigurationChanged -= FRAPSlider_ConfigurationChanged;
					frapSlider.Disconnect();
					frapSlider = null;
				}

				frapSlider = new FRAPSlider();
				frapSlider.ConfigurationChanged += FRAPSlider_ConfigurationChanged;
				frapSlider.ConnectComplete();
			}

			// The bleaching source and filter changer are set up whether or not the MTBFRAP check
			// succeeded.
			SetBleachingDeviceViewModel();
			SetFilterChangerViewModel();

			this.OnPropertyChanged("IsFeatureAvailable");
			this.OnPropertyChanged("IsToolWindowAvailable");
		}

		/// <summary>
		/// Uninitializes the FRAP device
		/// </summary>
		private void UninitializeDevices()
		{
			if (frapSlider != null)
			{
				frapSlider.ConfigurationChanged -= FRAPSlider_ConfigurationChanged;
				frapSlider.Disconnect();
				frapSlider = null;
			}

			if (bleachingDeviceViewModel != null)
			{
				// Teardown order: dispose the view model, disconnect and detach its device, then
				// drop the field and notify.
				bleachingDeviceViewModel.Dispose();

				if (bleachingDeviceViewModel.Device != null)
				{
					bleachingDeviceViewModel.Device.Disconnect();
					bleachingDeviceViewModel.Device = null;
				}

				bleachingDeviceViewModel = null;
				this.OnPropertyChanged("BleachingDeviceViewModel");
			}

			// Reset even when nothing was created, so the UI always shows unavailable after
			// shutdown.
			isBleachingDeviceAvailable = false;
			this.OnPropertyChanged("IsBleachingDeviceAvailable");

			if (filterChangerViewModel != null)
			{
				filterChangerViewModel.Dispose();

				if (filterChangerViewModel.Device != null)
				{
					filterChangerViewModel.Device.Disconnect();
					filterChangerViewModel.Device = null;
				}

				filterChangerViewModel = null;
				this.OnPropertyChanged("FilterChangerViewModel");
			}

			isFilterChangerAvailable = false;
			this.OnPropertyChanged("IsFilterChangerAvailable");

			this.OnPropertyChanged("IsFeatureAvailable");
			this.OnPropertyChanged("IsToolWindowAvailable");
		}

		/// <summary>
		/// Called when [configuration changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void FRAPSlider_ConfigurationChanged(object sender, System.EventArgs e)
		{
			this.OnPropertyChanged("IsFeatureAvailable");
			this.OnPropertyChanged("IsToolWindowAvailable");
		}

		/// <summary>
		/// DeviceManager_s the microscope initialization state changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Zenlelio.Micro.Utilities.EventArgs{System.Boolean}"/> instance containing the event data.</param>
		private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs<bool> e)
		{
			// True means the microscope is now initialized; false means it went down.
			if (e.Data)
			{
				InitializeDevices();
			}
			else
			{
				UninitializeDevices();
			}
		}

		/// <summary>
		/// Sets the bleaching device view model
		/// </summary>
		private void SetBleachingDeviceViewModel()
		{
			// Stays null when no source qualifies; it is still written to the setup below, so an
			// id left from an earlier device list is cleared.
			ComponentId componentId = null;

			Microscope microscope = Microscope.Instance;

			if (microscope != null)
			{
				AOTF1 aotf1 = microscope.GetDeviceByLocation("MTBAOTF1") as AOTF1;
				AOTF2 aotf2 = microscope.GetDeviceByLocation("MTBAOTF2") as AOTF2;
				FRAPLaserPort frapLaserPort = microscope.GetDeviceByLocation("MTBFRAPLaserPort") as FRAPLaserPort;

				// Priority: AOTF1 with the Bleaching function, then AOTF2 with it, then any FRAP
				// laser port without a function check. Example: AOTF1 present without the flag and
				// AOTF2 with it gives AOTF2.
				if (aotf1 != null && aotf1.Configuration.Functions.HasFlag(AOTFFunctions.Bleaching))
				{
					componentId = ComponentIds.AOTF1;
				}
				else if(aotf2 != null && aotf2.Configuration.Functions.HasFlag(AOTFFunctions.Bleaching))
				{
					componentId = ComponentIds.AOTF2;
				}
				else if (frapLaserPort != null)
				{
					componentId = ComponentIds.FRAPLaserPort;
				}
			}

			if (Setup != null)
			{
				Setup.BleachingComponentId = componentId;
			}

			if (componentId == null || Setup == null)
			{
				// Returning here leaves any existing bleaching view model and the availability
				// flag unchanged.
				return;
			}

			// An existing view model is reused; a new one is built only when none exists, with the
			// type matching the chosen component id.
			if (bleachingDeviceViewModel == null)
			{
				if (componentId == ComponentIds.AOTF1)
				{
					AOTF1ViewModel aotfViewModel = new AOTF1ViewModel();
					aotfViewModel.DisableSubsettableParameters = true;
					aotfViewModel.InitializeSubViewModels();
					aotfViewModel.Device = new AOTF1();
					bleachingDeviceViewModel = aotfViewModel;
				}
				else if (componentId == ComponentIds.AOTF2)
				{
					AOTF2ViewModel aotfViewModel = new AOTF2ViewModel();
					aotfViewModel.DisableSubsettableParameters = true;
					aotfViewModel.InitializeSubViewModels();
					aotfViewModel.Device = new AOTF2();
					bleachingDeviceViewModel = aotfViewModel;
				}
				else if (componentId == ComponentIds.FRAPLaserPort)
				{
					FRAPLaserPortViewModel laserPortViewModel = new FRAPLaserPortViewModel();
					laserPortViewModel.DisableSubsettableParameters = true;
					laserPortViewModel.InitializeSubViewModels();
					laserPortViewModel.Device = new FRAPLaserPort();
					bleachingDeviceViewModel = laserPortViewModel;
				}
			}

			try
			{
				// The finally block always reactivates experiment modification with the same tag,
				// even if connecting throws.
				DeactivateExperimentModification("BleachingViewModel.SetBleachingDeviceViewModel");

				HardwareSetting setting = Setup.BleachingSetting;

				if (componentId == ComponentIds.AOTF1 || componentId == ComponentIds.AOTF2)
				{
					AOTFViewModel aotfViewModel = bleachingDeviceViewModel as AOTFViewModel;

					aotfViewModel.ConnectSubDevices(setting);

					AOTF device = aotfViewModel.Device;
					// Disconnecting and resetting first makes the device start from reset
					// parameters and then take the values of the setup's BleachingSetting rather
					// than those of an earlier setup.
					device.Disconnect();
					device.ResetParameters();
					device.ConnectComplete(setting);
					device.IsActivated = true;
					// The device is activated and the view model unblanked, so the source is ready
					// for bleaching.
					aotfViewModel.IsBlanked = false;
				}
				else if(componentId == ComponentIds.FRAPLaserPort)
				{
					// The FRAP laser port view model is used through its LaserPortViewModel base,
					// so the same connect sequence as for the AOTF follows.
					LaserPortViewModel laserPortViewModel = bleachingDeviceViewModel as FRAPLaserPortViewModel;

					laserPortViewModel.ConnectSubDevices(setting);

					LaserPort device = laserPortViewModel.Device;
					device.Disconnect();
					device.ResetParameters();
					device.ConnectComplete(setting);
					device.IsActivated = true;
				}
			}
			finally
			{
				ActivateExperimentModification("BleachingViewModel.SetBleachingDeviceViewModel");
			}

			// All properties are raised again so that bindings read the reconnected device's
			// values.
			this.bleachingDeviceViewModel.RaiseAllPropertiesChanged();
			this.OnPropertyChanged("BleachingDeviceViewModel");

			isBleachingDeviceAvailable = true;
			this.OnPropertyChanged("IsBleachingDeviceAvailable");
		}

		/// <summary>
		/// Sets the filter changer view model
		/// </summary>
		private void SetFilterChangerViewModel()
		{
			if (Microscope.Instance != null && Microscope.Instance.HasDevice("MTBLaserModuleFilterChanger"))
			{
				if (filterChangerViewModel == null)
				{
					filterChangerViewModel = new LaserModuleFilterChangerViewModel();
				}

				// An existing device is disconnected and reused; a new one is created only when
				// none is attached.
				if (filterChangerViewModel.Device != null)
				{
					filterChangerViewModel.Device.Disconnect();
				}
				else
				{
					filterChangerViewModel.Device = new LaserModuleFilterChanger();
				}

				// fake detect for identifying installed filters
				filterChangerViewModel.Device.ConnectComplete();
				// After detection the device is disconnected again, so the final connect below
				// applies the setup's BleachingSetting.
				filterChangerViewModel.Device.Disconnect();

				try
				{
					DeactivateExperimentModification("BleachingViewModel.SetFilterChangerViewModel");

					// Connecting with the bleaching setting is wrapped in the same
					// deactivate/activate pair as the bleaching source, with its own tag.
					if (Setup != null)
					{
						filterChangerViewModel.Device.ConnectComplete(Setup.BleachingSetting);
						filterChangerViewModel.Device.IsActivated = true;
					}
				}
				finally
				{
					ActivateExperimentModification("BleachingViewModel.SetFilterChangerViewModel");
				}

				this.filterChangerViewModel.RaiseAllPropertiesChanged();
				this.OnPropertyChanged("FilterChangerViewModel");

				isFilterChangerAvailable = true;
			}
			else
			{
				// With the device no longer reported, the old device is disconnected and the view
				// model is discarded.
				if (filterChangerViewModel != null && filterChangerViewModel.Device != null)
				{
					filterChangerViewModel.Device.Disconnect();
					filterChangerViewModel.Device = null;
				}

				filterChangerViewModel = null;

				isFilterChangerAvailable = false;
			}

			// Raised on both branches, so availability bindings update whether the changer
			// appeared or disappeared.
			this.OnPropertyChanged("IsFilterChangerAvailable");
		}

		#endregion Private Methods
	}
}
