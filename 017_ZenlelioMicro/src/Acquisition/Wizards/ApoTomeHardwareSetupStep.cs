/*
 * Lets the user pick the light source, camera, objective, reflector and filters for calibration,
 * and prepares the camera and illumination unit when the step begins. The constructor fills the
 * choice lists once from the device configuration and subscribes to device property events.
 * Setting a Selected property only commands the device and applies it asynchronously. The getter
 * then reads the device's current item, and the matching handler raises the change notification
 * once the device reports its new position. When the step ends, the objective and reflector
 * parameter groups are handed to the parent wizard as its calibration parameters.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Text;

	using Zenlelio.Micro.Application.Wizards;
	using Zenlelio.Micro.Devices;
	using Zenlelio.Micro.Devices.Cameras;
	using Zenlelio.Micro.Devices.Mtb;
	using Zenlelio.Micro.Diagnostics;

	public class ApoTomeHardwareSetupStep : ApoTomeWizardStep
	{
		#region Private Fields

		/// <summary>
		/// Filled only by FindCalibrationItems during construction, so later changes to the device
		/// configuration are not reflected in these lists.
		/// </summary>
		private ObservableCollection<LightPathDevice> lightSources = new ObservableCollection<LightPathDevice>();
		private ObservableCollection<Camera> cameras = new ObservableCollection<Camera>();

		/// <summary>
		/// Objectives keep only mounted entries, while reflectors and filters keep every entry of
		/// the matching configuration type, mounted or not.
		/// </summary>
		private ObservableCollection<ChangerElementConfiguration> objectives = new ObservableCollection<ChangerElementConfiguration>();
		private ObservableCollection<ChangerElementConfiguration> reflectors = new ObservableCollection<ChangerElementConfiguration>();
		private ObservableCollection<ChangerElementConfiguration> externalFilters = new ObservableCollection<ChangerElementConfiguration>();
		private ObservableCollection<ChangerElementConfiguration> filters1 = new ObservableCollection<ChangerElementConfiguration>();
		private ObservableCollection<ChangerElementConfiguration> filters2 = new ObservableCollection<ChangerElementConfiguration>();
		private ObservableCollection<ChangerElementConfiguration> sutterLambdaDGExcitationFilters = new ObservableCollection<ChangerElementConfiguration>();

		#endregion Private Fields

		#region Constructors

		public ApoTomeHardwareSetupStep(WizardBase parentWizard)
			: base(parentWizard, typeof(Acquisition.Controls.ApoTomeHardwareSetupStepControl), Localizer.Instance.GetString("ApoTomeWizard_Step100Title", "ApoTome Hardware Setup Step"))
		{
			// The lists are filled before the device events are subscribed, so the camera handler
			// can already match incoming camera ids against the cameras list.
			this.FindCalibrationItems();

			// The objective and reflector changers and the processing device are subscribed
			// without a null check, so the step requires them; FindCalibrationItems also
			// dereferences both changers.
			this.Devices.ObjectiveChanger.PropertyChanged += new PropertyChangedEventHandler(this.ObjectiveChanger_PropertyChanged);
			this.Devices.ReflectorChanger.PropertyChanged += new PropertyChangedEventHandler(this.ReflectorChanger_PropertyChanged);
			this.Devices.ApoTomeProcessing.PropertyChanged += new PropertyChangedEventHandler(this.ApoTomeProcessing_PropertyChanged);

			// Optional changers are subscribed only when present, matching the availability checks
			// in the Selected filter properties.
			if (this.Devices.ExternalFilterChanger != null)
			{
				this.Devices.ExternalFilterChanger.PropertyChanged += new PropertyChangedEventHandler(this.ExternalFilterChanger_PropertyChanged);
			}
			if (this.Devices.FilterChanger1 != null)
			{
				this.Devices.FilterChanger1.PropertyChanged += new PropertyChangedEventHandler(this.FilterChanger1_PropertyChanged);
			}
			if (this.Devices.FilterChanger2 != null)
			{
				this.Devices.FilterChanger2.PropertyChanged += new PropertyChangedEventHandler(this.FilterChanger2_PropertyChanged);
			}
			if (this.Devices.SutterLambdaDG != null)
			{
				this.Devices.SutterLambdaDG.PropertyChanged += new PropertyChangedEventHandler(this.SutterLambdaDG_PropertyChanged);
			}

			ParentWizard.GetEffectiveImageGratingOrientation();
			ParentWizard.GetActualLiveGratingPeriod();
		}

		#endregion Constructors

		#region Public Properties

		public bool IsExternalFilterAvailable
		{
			get
			{
				return this.Devices.IsExternalFilterAvailable;
			}
		}

		public bool IsFilter1Available
		{
			get
			{
				return this.Devices.IsFilter1Available;
			}
		}

		public bool IsFilter2Available
		{
			get
			{
				return this.Devices.IsFilter2Available;
			}
		}

		public bool IsSutterLambdaDGExcitationFilterAvailable
		{
			get
			{
				return this.Devices.IsSutterLambdaDGAvailable;
			}
		}

		public ObservableCollection<LightPathDevice> LightSources
		{
			get
			{
				return this.lightSources;
			}
		}

		public ObservableCollection<Camera> Cameras
		{
			get
			{
				return this.cameras;
			}
		}

		public ObservableCollection<ChangerElementConfiguration> Objectives
		{
			get
			{
				return this.objectives;
			}
		}

		public ObservableCollection<ChangerElementConfiguration> Reflectors
		{
			get
			{
				return this.reflectors;
			}
		}

		public ObservableCollection<ChangerElementConfiguration> ExternalFilters
		{
			get
			{
				return this.externalFilters;
			}
		}

		public ObservableCollection<ChangerElementConfiguration> Filters1
		{
			get
			{
				return this.filters1;
			}
		}

		public ObservableCollection<ChangerElementConfiguration> Filters2
		{
			get
			{
				return this.filters2;
			}
		}

		public ObservableCollection<ChangerElementConfiguration> SutterLambdaDGExcitationFilters
		{
			get
			{
				return this.sutterLambdaDGExcitationFilters;
			}
		}

		/// <summary>
		/// There is no device event for the light source, so the setter raises the notification
		/// itself, and only when the value actually changes.
		/// </summary>
		public LightPathDevice SelectedLightSource
		{
			get
			{
				return this.Devices.LightSource;
			}
			set
			{
				if (this.Devices.LightSource != value)
				{
					this.Devices.LightSource = value;

					this.OnPropertyChanged("SelectedLightSource");
				}
			}
		}

		/// <summary>
		/// The setter does not assign Devices.Camera. It sends the camera's component id to the
		/// processing device, and ApoTomeProcessing_PropertyChanged later maps ActualGenericCamera
		/// back to a Camera. Null and the current camera are ignored.
		/// </summary>
		public Camera SelectedCamera
		{
			get
			{
				return this.Devices.Camera;
			}
			set
			{
				if (value != null && this.Devices.Camera != value)
				{
					Devices.ApoTomeProcessing.GenericCamera = value.ComponentId.Id;

					var applyFunction = Devices.ApoTomeProcessing.GetApplyParametersFunction();
					applyFunction.ExecuteAsync();
				}
			}
		}

		/// <summary>
		/// A null value throws here. The getter keeps returning the old item until the changer
		/// raises ActualPosition and ObjectiveChanger_PropertyChanged re-notifies the binding.
		/// </summary>
		public ChangerElementConfiguration SelectedObjective
		{
			get
			{
				return this.Devices.ObjectiveChanger.CurrentChangerItem;
			}
			set
			{
				this.Devices.ObjectiveChanger.Position = value.Position;
				var applyFunction = Devices.ObjectiveChanger.GetApplyParametersFunction();
				applyFunction.ExecuteAsync();
			}
		}

		public ChangerElementConfiguration SelectedReflector
		{
			get
			{
				return this.Devices.ReflectorChanger.CurrentChangerItem;
			}
			set
			{
				this.Devices.ReflectorChanger.Position = value.Position;
				var applyFunction = Devices.ReflectorChanger.GetApplyParametersFunction();
				applyFunction.ExecuteAsync();
			}
		}

		/// <summary>
		/// When the changer is unavailable, the getter yields null and the setter does nothing, so
		/// bindings stay harmless on systems without this changer; Filter1, Filter2 and the
		/// excitation filter follow the same pattern.
		/// </summary>
		public ChangerElementConfiguration SelectedExternalFilter
		{
			get
			{
				var element = this.IsExternalFilterAvailable
				              ? this.Devices.ExternalFilterChanger.CurrentChangerItem
				              : null;
				return element;
			}
			set
			{
				if (this.IsExternalFilterAvailable)
				{
					this.Devices.ExternalFilterChanger.Position = value.Position;
					var applyFunction = Devices.ExternalFilterChanger.GetApplyParametersFunction();
					applyFunction.ExecuteAsync();
				}
			}
		}

		public ChangerElementConfiguration SelectedFilter1
		{
			get
			{
				var element = this.IsFilter1Available
				              ? this.Devices.FilterChanger1.CurrentChangerItem
				              : null;
				return element;
			}
			set
			{
				if (this.IsFilter1Available)
				{
					this.Devices.FilterChanger1.Position = value.Position;
					var applyFunction = Devices.FilterChanger1.GetApplyParametersFunction();
					applyFunction.ExecuteAsync();
				}
			}
		}

		public ChangerElementConfiguration SelectedFilter2
		{
			get
			{
				var element = this.IsFilter2Available
				              ? this.Devices.FilterChanger2.CurrentChangerItem
				              : null;
				return element;
			}
			set
			{
				if (this.IsFilter2Available)
				{
					this.Devices.FilterChanger2.Position = value.Position;
					var applyFunction = Devices.FilterChanger2.GetApplyParametersFunction();
					applyFunction.ExecuteAsync();
				}
			}
		}

		/// <summary>
		/// Reads and writes the excitation position rather than a generic changer position; its
		/// notification comes from the ExcitationActualPosition event.
		/// </summary>
		public ChangerElementConfiguration SelectedSutterLambdaDGExcitationFilter
		{
			get
			{
				var element = this.IsSutterLambdaDGExcitationFilterAvailable
							  ? this.Devices.SutterLambdaDG.GetCurrentExcitationFilterItem()
							  : null;
				return element;
			}
			set
			{
				if (this.IsSutterLambdaDGExcitationFilterAvailable)
				{
					Devices.SutterLambdaDG.ExcitationPosition = value.Position;
					var applyFunction = Devices.SutterLambdaDG.GetApplyParametersFunction();
					applyFunction.ExecuteAsync();
				}
			}
		}

		/// <summary>
		/// With zero or one camera there is nothing to choose, so the selection is disabled.
		/// </summary>
		public bool IsCameraSelectionEnabled
		{
			get
			{
				return Devices.Cameras.Count > 1;
			}
		}
		#endregion Public Properties

		#region Protected Methods

		/// <summary>
		/// Order matters here: live is stopped before the camera settings are changed, and all of
		/// them are sent in the single ApplyCamera call. Only after that are the reflector, the
		/// processing device and the hardware reset.
		/// </summary>
		protected override void BeginStepCore(WizardStepOptions stepOptions)
		{
			base.BeginStepCore(stepOptions);

			var result = ParentWizard.SetNoDocument();
			if (result.CallerHint == WizardCallerHint.NotAccepted)
			{
				throw new Exception("Could not remove camera document");
			}

			this.StopLive();

			ParentWizard.SetCameraLiveFullFrame();
			ParentWizard.SetCameraAutoexposureOff();
			ParentWizard.SetCameraBinningOff();
			ParentWizard.SetCameraLiveSpeedSlow();
			ParentWizard.SetCameraMonochromeMode();
			ParentWizard.SetCameraResolutionOriginal();

			ParentWizard.ApplyCamera();

			// full phase grating check if 4249.30-9902 else other grating reflector is mounted
			if (ParentWizard.WizardType == ApoTomeWizardType.FullPhase
				&& Devices.ReflectorChanger != null
				&& Devices.ReflectorChanger != null)
			{
				// Zero means no grating reflector was found. Changer positions are treated as
				// 1-based.
				int bestReflector = 0;
				// iterate over changer elements
				ChangerConfiguration changerConfiguration = Devices.ReflectorChanger.Configuration;
				if (changerConfiguration != null)
				{
					for (int i = changerConfiguration.MinPosition; i <= changerConfiguration.MaxPosition; i++)
					{
						// Position i maps to element index i - 1. For example, with MinPosition 1
						// and MaxPosition 6, the elements at indices 0 to 5 are visited.
						var index = i - 1;
						if (changerConfiguration.ChangerElements[index].IsMounted
							&& changerConfiguration.ChangerElements[index].Type == ChangerElementType.ChangerElementReflector)
						{
							ReflectorConfiguration mounted = changerConfiguration.ChangerElements[index] as ReflectorConfiguration;
							if (mounted != null)
							{
								// Preference order: a -9902 name wins at once and ends the search.
								// A -9901 name replaces any earlier pick. Any other name with the
								// common prefix is taken only when nothing is chosen yet. Example:
								// a generic grating at 2 and -9901 at 4 gives 2, then 4. A -9901
								// at 2 and a generic grating at 5 stays 2.
								if (mounted.UniqueName.StartsWith("Reflector.424930-9902"))
								{
									bestReflector = i;
									break;
								}
								else if (mounted.UniqueName.StartsWith("Reflector.424930-9901"))
								{
									bestReflector = i;
								} 
								else if (mounted.UniqueName.StartsWith("Reflector.424930")
										 && bestReflector <= 0)
								{
									bestReflector = i;
								}
							}
						}
					}
				}

				// we found a grating reflector so move reflector changer to it
				if (bestReflector > 0
					&& Devices.ReflectorChanger.ActualPosition != bestReflector)
				{
					Devices.ReflectorChanger.Position = bestReflector;
					var applyFunction = Devices.ReflectorChanger.GetApplyParametersFunction();
					applyFunction.ExecuteAsync();
				}
			}

			// reset ApoTome device
			Devices.ApoTomeProcessing.LiveMode = ApoTomeAcquisitionMode.AcquisitionModeDefault;
            Devices.ApoTomeProcessing.AcquisitionMode = ApoTomeAcquisitionMode.AcquisitionModeDefault;

	        var applyFunctionApoTome = Devices.ApoTomeProcessing.GetApplyParametersFunction();
			applyFunctionApoTome.ExecuteAsync();

			// set ApoTome setup
			Devices.ApoTomeHardware.CalibrationMode = ApoTomeCalibrationMode.Idle;
			Devices.ApoTomeHardware.Apply();
			var applyFunctionApoTomeHardware = Devices.ApoTomeHardware.GetApplyParametersFunction();
			applyFunctionApoTomeHardware.ExecuteAsync();

			// for storing calibration data
			ParentWizard.CalibrationParameters = null;

			// Calibration parameters were cleared just above, so nothing from an earlier pass
			// survives until EndStepCore gathers new ones. The camera notification makes bindings
			// re-read the camera after the reset.
			this.OnPropertyChanged("SelectedCamera");
		}

		/// <summary>
		/// The calibration parameters are stored before the base class finishes the step, so they
		/// are available to later steps.
		/// </summary>
		protected override void EndStepCore(WizardStepOptions stepOptions)
		{
			ParentWizard.CalibrationParameters = this.GatherCalibrationParameters();

			base.EndStepCore(stepOptions);
		}

		/// <summary>
		/// Forward moves go straight to the base class. Only a backward move first saves and checks
		/// the device state. A Warning status is logged as a warning, any other non-normal status
		/// as an error, and the step returns EndWizardStepResult(true) instead of deferring to the
		/// base class.
		/// </summary>
		protected override EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
		{
			// on cancel, save devices state and check consistency

			if (stepOptions.StepDirection != WizardStepDirection.Backward)
			{
				return base.OnEndingStepCore(stepOptions);
			}

			// save and check current devices state
			var status = this.ParentWizard.SaveAndCheckCurrentDevicesState();

			if (status.Status != ApoTomeWizardStatus.Normal)
			{
				var userInformationType = status.Status == ApoTomeWizardStatus.Warning
					                          ? UserInformationType.Warning
					                          : UserInformationType.Error;
				var userInformation = new UserInformation(userInformationType, status.Message);
				LocalEventLog.Instance.Add(userInformation);

				// show illegal state and also paint wizard red/orange
				return new EndWizardStepResult(true);
			}

			return base.OnEndingStepCore(stepOptions);
		}

		#endregion Protected Methods

		#region Private Methods

		/// <summary>
		/// Merges the actual objective group first and the reflector group second, so it reflects
		/// device positions at the moment the step ends, not pending commands.
		/// </summary>
		private ParameterCollectionGroup GatherCalibrationParameters()
		{
			ParameterCollectionGroup result = new ParameterCollectionGroup();

			// Set expected objective, reflector in calibration mode
			result.Merge(this.Devices.ObjectiveChanger.ActualParameterGroup);
			result.Merge(this.Devices.ReflectorChanger.ActualParameterGroup);

			return result;
		}

		/// <summary>
		/// Objective and reflector configurations are read unguarded. Each optional changer is read
		/// inside a catch for NullReferenceException, so a missing configuration leaves that list
		/// empty instead of failing the constructor. Clear also drops entries added before the
		/// failure.
		/// </summary>
		private void FindCalibrationItems()
		{
			foreach (LightPathDevice lightPathDevice in this.Devices.LightSources)
			{
				this.lightSources.Add(lightPathDevice);
			}

			foreach (Camera camera in this.Devices.Cameras)
			{
				this.cameras.Add(camera);
			}

			foreach (ChangerElementConfiguration element in this.Devices.ObjectiveChanger.Configuration.ChangerElements)
			{
				var objective = element as ObjectiveConfiguration;
				if (objective != null && objective.IsMounted)
				{
					this.objectives.Add(objective);
				}
			}

			foreach (ChangerElementConfiguration element in this.Devices.ReflectorChanger.Configuration.ChangerElements)
			{
				var reflector = element as ReflectorConfiguration;
				// Unlike objectives, reflectors are not filtered by IsMounted, so unmounted
				// positions remain selectable.
				if (reflector != null)
				{
					this.reflectors.Add(element);
				}
			}

			if (this.Devices.IsExternalFilterAvailable)
			{
				try
				{
					foreach (ChangerElementConfiguration element in this.Devices.ExternalFilterChanger.Configuration.ChangerElements)
					{
						var filter = element as ExcitationFilterConfiguration;
						if (filter != null)
						{
							this.externalFilters.Add(element);
						}
					}
				}
				catch (NullReferenceException)
				{
					this.externalFilters.Clear();
				}
			}

			if (this.Devices.IsFilter1Available)
			{
				try
				{
					foreach (ChangerElementConfiguration element in this.Devices.FilterChanger1.Configuration.ChangerElements)
					{
						var filter = element as FilterConfiguration;
						if (filter != null)
						{
							this.filters1.Add(element);
						}
					}
				}
				catch (NullReferenceException)
				{
					this.filters1.Clear();
				}
			}
			if (this.Devices.IsFilter2Available)
			{
				try
				{
					foreach (ChangerElementConfiguration element in this.Devices.FilterChanger2.Configuration.ChangerElements)
					{
						var filter = element as FilterConfiguration;
						if (filter != null)
						{
							this.filters2.Add(element);
						}
					}
				}
				catch (NullReferenceException)
				{
					this.filters2.Clear();
				}
			}

			if (this.Devices.IsSutterLambdaDGAvailable)
			{
				try
				{
					foreach (ChangerElementConfiguration element in this.Devices.SutterLambdaDG.Configuration.ExcitationFilters)
					{
						var filter = element as ExcitationFilterConfiguration;
						if (filter != null)
						{
							// Uses the public property, which returns the same collection as the
							// backing field.
							this.SutterLambdaDGExcitationFilters.Add(element);
						}
					}
				}
				catch (NullReferenceException)
				{
					this.SutterLambdaDGExcitationFilters.Clear();
				}
			}
		}

		/// <summary>
		/// The changer handlers translate device position events into this step's property names,
		/// so bindings re-read the getters only after the hardware has actually moved.
		/// </summary>
		private void ObjectiveChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ActualPosition")
			{
				this.OnPropertyChanged("SelectedObjective");
			}
		}

		private void ReflectorChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ActualPosition")
			{
				this.OnPropertyChanged("SelectedReflector");
			}
		}

		/// <summary>
		/// Matches the reported id against the cameras list by ordinal string equality. If nothing
		/// matches, Devices.Camera is left unchanged, but the notification is still raised.
		/// </summary>
		private void ApoTomeProcessing_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ActualGenericCamera")
			{
				string actualCamera = Devices.ApoTomeProcessing.ActualGenericCamera;
				foreach (var availableCamera in cameras)
				{
					if (actualCamera == availableCamera.ComponentId.Id)
					{
						Devices.Camera = availableCamera;
						break;
					}
				}


				this.OnPropertyChanged("SelectedCamera");
			}
		}

		private void ExternalFilterChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ActualPosition")
			{
				this.OnPropertyChanged("SelectedExternalFilter");
			}
		}

		private void FilterChanger1_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ActualPosition")
			{
				this.OnPropertyChanged("SelectedFilter1");
			}
		}
		
		private void FilterChanger2_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ActualPosition")
			{
				this.OnPropertyChanged("SelectedFilter2");
			}
		}

		/// <summary>
		/// This device reports its excitation position under its own property name rather than
		/// ActualPosition.
		/// </summary>
		private void SutterLambdaDG_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ExcitationActualPosition")
			{
				this.OnPropertyChanged("SelectedSutterLambdaDGExcitationFilter");
			}
		}
		#endregion Private Methods
	}
}
