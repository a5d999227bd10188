/*
 * Provides stage, focus and incubation view models for an experiment once the microscope has been
 * initialized. The constructor subscribes to the DeviceManager's initialization-state event and
 * sets up at once if the microscope is already initialized; every later event repeats the same
 * setup. For each device, SetDeviceViewModel creates or reuses a view model and reconnects its
 * device when the microscope reports the component location, or disconnects and clears it
 * otherwise. The matching availability flag follows the result.
 */
using System;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Compounds.ViewModels;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
	/// <summary>
	/// This class provides the view model of the devices which can be configured during an acquisition.
	/// </summary>
	public class AcquisitionDevicesViewModel : SetupViewModelBase
	{
		private StageViewModel stageViewModel;
		private bool isStageAvailable;
		private FocusViewModel focusViewModel;
		private bool isFocusAvailable;
		private IncubationViewModel incubationViewModel;
		private bool isIncubationAvailable;
		
		#region constructors
	
		/// <summary>
		/// Initializes a new instance of the <see cref="AcquisitionDevicesViewModel" /> class.
		/// </summary>
		/// <param name="owner">The view model of the experiment. This one will own this view model.</param>
		public AcquisitionDevicesViewModel(TransactedExperimentViewModel owner)
		{
			OwnerViewModel = owner;
				
			// The handler is subscribed before the flag is checked, and setup can run any number
			// of times, so an initialization that completes in between is still picked up.
			DeviceManager.Instance.MicroscopeInitializationStateChanged += DeviceManager_MicroscopeInitializationStateChanged;
			if (DeviceManager.Instance.IsMicroscopeInitialized)
			{
				InitializeHardwareAndDependencies();
			}
		}

		#endregion constructors
		
		#region properties

		/// <summary>Gets the stage view model.</summary>
		public StageViewModel StageViewModel
		{
			get { return stageViewModel; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="StageViewModel"/> 
		/// is available and therefore a valid instance.
		/// </summary>
		public bool IsStageAvailable
		{
			get { return isStageAvailable; }
			private set
			{
				// Notifies only on an actual change, so repeated initializations with the same
				// hardware raise no availability events.
				if (value != isStageAvailable)
				{
					isStageAvailable = value;
					OnPropertyChanged("IsStageAvailable");
				}
			}
		}

		/// <summary>Gets the focus view model.</summary>
		public FocusViewModel FocusViewModel
		{
			get { return focusViewModel; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="FocusViewModel"/> 
		/// is available and therefore a valid instance.
		/// </summary>
		public bool IsFocusAvailable
		{
			get { return isFocusAvailable; }
			private set
			{
				if (value != isFocusAvailable)
				{
					isFocusAvailable = value;
					OnPropertyChanged("IsFocusAvailable");
				}
			}
		}

		/// <summary>Gets the incubation view model.</summary>
		public IncubationViewModel IncubationViewModel
		{
			get { return incubationViewModel; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="IncubationViewModel"/> 
		/// is available and therefore a valid instance.
		/// </summary>
		public bool IsIncubationAvailable
		{
			get { return isIncubationAvailable; }
			private set
			{
				if (value != isIncubationAvailable)
				{
					isIncubationAvailable = value;
					OnPropertyChanged("IsIncubationAvailable");
				}
			}
		}

		#endregion properties
		
		#region methods
	
		#region event handling
	
		/// <summary>
		/// Handles the MicroscopeInitializationStateChanged event of the DeviceManager.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
		{
			InitializeHardwareAndDependencies();
		}

		#endregion event handling
		
		/// <summary>
		/// Initializes the hardware devices and devices dependencies.
		/// </summary>
		private void InitializeHardwareAndDependencies()
		{
			// The view model reference may have been created, kept or set to null, so its
			// notification is always raised after the availability flag is updated.
			IsStageAvailable = SetDeviceViewModel<StageViewModel, Stage>(ref stageViewModel, "MTBStage");
			OnPropertyChanged("StageViewModel");

			IsFocusAvailable = SetDeviceViewModel<FocusViewModel, Focus>(ref focusViewModel, "MTBFocus");
			OnPropertyChanged("FocusViewModel");

			IsIncubationAvailable = SetDeviceViewModel<IncubationViewModel, Zenlelio.Micro.Devices.Compounds.Incubation>(ref incubationViewModel, "Incubation");
			OnPropertyChanged("IncubationViewModel");
		}

		/// <summary>
		/// Sets the view model of the device specified by the component location string.
		/// </summary>
		/// <typeparam name="T1">The type of view model to set.</typeparam>
		/// <typeparam name="T2">The type of the Device to set.</typeparam>
		/// <param name="deviceViewModel">The view model of the device.</param>
		/// <param name="componentLocation">The component location of the device.</param>
		/// <returns><see langword="true" /> if the referred device is available in the microscope; <see langword="false" /> otherwise.</returns>
		private static bool SetDeviceViewModel<T1, T2>(ref T1 deviceViewModel, string componentLocation)
			where T1 : LightPathDeviceViewModel, new()
			where T2 : LightPathDevice, new()
		{
			bool isDevice;
			
			if (Microscope.Instance != null && Microscope.Instance.HasDevice(componentLocation))
			{
				// An existing view model is kept, so bindings stay on the same object across
				// re-initializations.
				if (deviceViewModel == null) deviceViewModel = new T1();
				
				if (deviceViewModel.Device != null)
				{
					// A device that is already attached is disconnected first, so that
					// ConnectComplete always starts from a disconnected device on each
					// re-initialization.
					deviceViewModel.Device.Disconnect();
				}
				else
				{
					deviceViewModel.Device = new T2();
				}

				deviceViewModel.Device.ConnectComplete();
				isDevice = true;
			}
			else
			{
				// The device is missing, so any earlier device is disconnected and detached before
				// the view model reference is cleared; callers must check the availability flag
				// before using the view model.
				if (deviceViewModel != null && deviceViewModel.Device != null) 
				{
					deviceViewModel.Device.Disconnect();
					deviceViewModel.Device = null;
				}
				
				deviceViewModel = null;
				isDevice = false;
			}

			return isDevice;
		}

		#endregion methods
	}
}
