/*
 * Two wizard steps share one view model base: the base exposes live view, auto exposure, light
 * source, shutter and camera controls, and the derived step lets the user pick a track for
 * calibration. The base BeginStepCore builds device view models from ParentWizard.Devices, and
 * EndStepCore releases them. The derived step reads the tracks once when it is constructed. On
 * Begin it resets the document and camera settings. On Next it resolves four hardware settings,
 * checks device state through the wizard, starts applying the "before" settings and stores the
 * "after" settings. It then sets Devices.LightSource from the applied parameters, and the base
 * BeginStepCore of the following step reads it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Wizards
{
	/// <summary>
	/// Reports fixed capabilities: snap, continuous and hardware autofocus are never offered. Live
	/// view and auto exposure start enabled and visible, and their flags raise change notifications
	/// only when the value actually changes.
	/// </summary>
	public class ApoTomeWizardStep : WizardStepBase, IExperimentActionsViewModel
	{
		public ApoTomeWizardStep( WizardBase parentWizard, Type control, String title ) :
			base( parentWizard, control, title )
		{
			// Devices goes through the cast in ParentWizard. The wizard passed in must therefore
			// be an ApoTomeWizard whose Devices is already set when the step is constructed.
			Devices.PropertyChanged += Devices_PropertyChanged;
		}

		#region Public properties

		public ApoTomeWizard ParentWizard
		{
			get
			{
				// Throws InvalidCastException if the step is hosted by any other wizard type.
				return (ApoTomeWizard)base.ParentWizard;
			}
		}

		public ApoTomeWizardDevices Devices
		{
			get
			{
				return ParentWizard.Devices;
			}
		}

		/// <summary>
		/// These three flags are constants, not tracked state.
		/// </summary>
		public bool IsInitialized
		{
			get
			{
				return true;
			}
		}

		public bool IsActive
		{
			get
			{
				return true;
			}
		}

		public bool IsLEMode
		{
			get
			{
				return false;
			}
		}

		private Boolean isSoftwareAutofocusEnabled = true;
		/// <summary>
		/// Has a protected setter, so only this class or a derived step can change it.
		/// </summary>
		public Boolean IsSoftwareAutofocusEnabled
		{
			get
			{
				return isSoftwareAutofocusEnabled;
			}
			protected set
			{
				if( isSoftwareAutofocusEnabled != value )
				{
					isSoftwareAutofocusEnabled = value;
					OnPropertyChanged( "IsSoftwareAutofocusEnabled" );
				}
			}
		}

		private Boolean isAutoExposureEnabled = true;
		public Boolean IsAutoExposureEnabled
		{
			get
			{
				return isAutoExposureEnabled;
			}
			protected set
			{
				if( isAutoExposureEnabled != value )
				{
					isAutoExposureEnabled = value;
					OnPropertyChanged( "IsAutoExposureEnabled" );
				}
			}
		}

		private Boolean isLiveEnabled = true;
		public Boolean IsLiveEnabled
		{
			get
			{
				return isLiveEnabled;
			}
			protected set
			{
				if( isLiveEnabled != value )
				{
					isLiveEnabled = value;
					OnPropertyChanged( "IsLiveEnabled" );
				}
			}
		}

		public Boolean IsContinuousEnabled
		{
			get
			{
				return false;
			}
		}

		public Boolean IsSnapEnabled
		{
			get
			{
				return false;
			}
		}

		public Boolean IsAutofocusVisible
		{
			get
			{
				// IsHardwareAutofocusAvailable is always false, so this result follows only
				// IsSoftwareAutofocusVisible.
				return IsSoftwareAutofocusVisible || IsHardwareAutofocusAvailable;
			}
		}

		private Boolean isSoftwareAutofocusVisible = true;
		public Boolean IsSoftwareAutofocusVisible
		{
			get
			{
				return isSoftwareAutofocusVisible;
			}
			protected set
			{
				if( isSoftwareAutofocusVisible != value )
				{
					isSoftwareAutofocusVisible = value;
					OnPropertyChanged( "IsSoftwareAutofocusVisible" );
					// IsAutofocusVisible is derived from this flag, so bindings on it must be told
					// to re-read too.
					OnPropertyChanged( "IsAutofocusVisible" );
				}
			}
		}

		public Boolean IsHardwareAutofocusAvailable
		{
			get
			{
				return false;
			}
		}

		private Boolean isAutoExposureVisible = true;
		public Boolean IsAutoExposureVisible
		{
			get
			{
				return isAutoExposureVisible;
			}
			protected set
			{
				if( isAutoExposureVisible != value )
				{
					isAutoExposureVisible = value;
					OnPropertyChanged( "IsAutoExposureVisible" );
				}
			}
		}

		private Boolean isLiveVisible = true;
		public Boolean IsLiveVisible
		{
			get
			{
				return isLiveVisible;
			}
			protected set
			{
				if( isLiveVisible != value )
				{
					isLiveVisible = value;
					OnPropertyChanged( "IsLiveVisible" );
				}
			}
		}

		public Boolean IsContinuousVisible
		{
			get
			{
				return false;
			}
		}

		public Boolean IsSnapVisible
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Nothing in this class writes this field, so it keeps its initial false.
		/// </summary>
		private Boolean isAutofocusRunning = false;
		public Boolean IsAutofocusRunning
		{
			get
			{
				return isAutofocusRunning;
			}
		}

		private Boolean isAutoExposureRunning;
		public Boolean IsAutoExposureRunning
		{
			get
			{
				return isAutoExposureRunning;
			}
			// Public so the auto exposure completion handler can clear the flag through this
			// setter and raise the notification.
			set
			{
				if( isAutoExposureRunning != value )
				{
					isAutoExposureRunning = value;
					OnPropertyChanged( "IsAutoExposureRunning" );
				}
			}
		}

		public Boolean IsLiveRunning
		{
			get
			{
				// Has no backing field and reads the camera each time. StartLive and StopLive
				// raise the change themselves.
				return Devices.Camera.IsLiveRunning;
			}
		}

		public Boolean IsContinuousRunning
		{
			get
			{
				return false;
			}
		}

		public Boolean IsSnapRunning
		{
			get
			{
				return false;
			}
		}

		public Boolean IsLightSourceAvailable
		{
			get
			{
				// Depends only on the type of Devices.LightSource, not on whether the view model
				// fields are set. The view model setters raise this name so that bindings
				// re-evaluate.
				return IsLEDViewModelAvailable || IsColibriViewModelAvailable ||
					IsHXP120VLampViewModelAvailable || IsSutterLambdaDGViewModelAvailable;
			}
		}

		public Boolean IsShutterAvailable
		{
			get
			{
				// Adding items to the collection does not raise this property, so BeginStepCore
				// raises it after it refills the list.
				return shutterViewModels.Count > 0;
			}
		}

		public Boolean IsLightSourceOrShutterAvailable
		{
			get
			{
				return IsLightSourceAvailable || IsShutterAvailable;
			}
		}

		public Boolean IsCameraAvailable
		{
			get
			{
				// The field starts as an empty CameraViewModel, so this is true before the first
				// BeginStepCore. Only a missing camera in BeginStepCore, or EndStepCore, makes it
				// false.
				return cameraViewModel != null;
			}
		}

		private ObservableCollection<LightShutterViewModel> shutterViewModels = new ObservableCollection<LightShutterViewModel>();
		public ObservableCollection<LightShutterViewModel> ShutterViewModels
		{
			get
			{
				return shutterViewModels;
			}
		}

		private CameraViewModel cameraViewModel = new CameraViewModel();
		public CameraViewModel CameraViewModel
		{
			get
			{
				return cameraViewModel;
			}
			set
			{
				if( cameraViewModel != value )
				{
					cameraViewModel = value;
					OnPropertyChanged( "CameraViewModel" );
					OnPropertyChanged( "IsCameraAvailable" );
				}
			}
		}

		public Boolean IsLEDViewModelAvailable
		{
			get
			{
				return Devices.LightSource != null && Devices.LightSource is FluorescenceLED;
			}
		}

		private LEDViewModel ledViewModel;
		public LEDViewModel LEDViewModel
		{
			get
			{
				return ledViewModel;
			}
			set
			{
				if( ledViewModel != value )
				{
					ledViewModel = value;
					OnPropertyChanged( "LEDViewModel" );
					OnPropertyChanged( "IsLEDViewModelAvailable" );
					OnPropertyChanged( "IsLightSourceAvailable" );
				}
			}
		}

		public Boolean IsColibriViewModelAvailable
		{
			get
			{
				// Also true for any FluorescenceLED. An LED source therefore makes both
				// IsLEDViewModelAvailable and this flag true, while a lamp whose ComponentId
				// equals ColibriAttachedLamp makes only this one true.
				return Devices.LightSource != null && 
					( Devices.LightSource is FluorescenceLED ||
					  Devices.LightSource.ComponentId == LampHelper.Instance.ColibriAttachedLamp );
			}
		}

		private ColibriViewModel colibriViewModel;
		public ColibriViewModel ColibriViewModel
		{
			get
			{
				return colibriViewModel;
			}
			set
			{
				if( colibriViewModel != value )
				{
					colibriViewModel = value;
					OnPropertyChanged( "ColibriViewModel" );
					OnPropertyChanged( "IsColibriViewModelAvailable" );
					OnPropertyChanged( "IsLightSourceAvailable" );
				}
			}
		}

		public Boolean IsHXP120VLampViewModelAvailable
		{
			get
			{
				return Devices.LightSource != null && Devices.LightSource is HXP120VLamp;
			}
		}

		private HXP120VLampViewModel hxp120VLampViewModel;
		public HXP120VLampViewModel HXP120VLampViewModel
		{
			get
			{
				return hxp120VLampViewModel;
			}
			set
			{
				if( hxp120VLampViewModel != value )
				{
					hxp120VLampViewModel = value;
					OnPropertyChanged( "HXP120VLampViewModel" );
					OnPropertyChanged( "IsHXP120VLampViewModelAvailable" );
					OnPropertyChanged( "IsLightSourceAvailable" );
				}
			}
		}

		public Boolean IsSutterLambdaDGViewModelAvailable
		{
			get
			{
				return Devices.LightSource != null && Devices.LightSource is SutterLambdaDG;
			}
		}

		private SutterLambdaDGViewModel sutterLambdaDGViewModel;
		public SutterLambdaDGViewModel SutterLambdaDGViewModel
		{
			get
			{
				return sutterLambdaDGViewModel;
			}
			set
			{
				if( sutterLambdaDGViewModel != value )
				{
					sutterLambdaDGViewModel = value;
					OnPropertyChanged( "SutterLambdaDGViewModel" );
					OnPropertyChanged( "IsSutterLambdaDGViewModelAvailable" );
					OnPropertyChanged( "IsLightSourceAvailable" );
				}
			}
		}

		public Object AutofocusViewModel
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region Public methods

		public void StartAutoExposure()
		{
			// Each call creates and subscribes a fresh function. The flag is set through its
			// setter, so the IsAutoExposureRunning change is raised on start. The completion
			// handler raises it again when the run ends.
			autoExposureFunction = Devices.Camera.CalculateExposureTimeFunction();
			autoExposureFunction.Completed += AutoExposureFunction_Completed;
			IsAutoExposureRunning = true;
			autoExposureFunction.ExecuteAsync();
		}

		public void StopAutoExposure()
		{
			// After completion the field is null, so a later stop does nothing.
			if( autoExposureFunction != null )
			{
				autoExposureFunction.Cancel();
			}
		}

		public void StartLive()
		{
			// The guard means repeated calls neither restart live view nor raise a redundant
			// notification; StopLive mirrors this.
			if( !Devices.Camera.IsLiveRunning )
			{
				Devices.Camera.StartLive();
				OnPropertyChanged( "IsLiveRunning" );
			}
		}

		public void StopLive()
		{
			if( Devices.Camera.IsLiveRunning )
			{
				Devices.Camera.StopLive();
				OnPropertyChanged( "IsLiveRunning" );
			}
		}

		#endregion

		#region Protected methods

		protected override void BeginStepCore( WizardStepOptions stepOptions )
		{
			base.BeginStepCore( stepOptions );

			// Finish is disabled every time a step of this kind begins.
			ParentWizard.IsFinishEnabled = false;

			// Only one of the LED, HXP120V and Sutter view models is created, chosen by the
			// runtime type of the light source.
			if( Devices.LightSource != null )
			{
				if( Devices.LightSource is FluorescenceLED )
				{
					LEDViewModel viewModel = new LEDViewModel();
					viewModel.Device = Devices.LightSource as FluorescenceLED;
					LEDViewModel = viewModel;
				}
				else if( Devices.LightSource is HXP120VLamp )
				{
					HXP120VLampViewModel viewModel = new HXP120VLampViewModel();
					viewModel.Device = Devices.LightSource as HXP120VLamp;
					HXP120VLampViewModel = viewModel;
				}
				else if( Devices.LightSource is SutterLambdaDG )
				{
					SutterLambdaDGViewModel viewModel = new SutterLambdaDGViewModel();
					viewModel.Device = Devices.LightSource as SutterLambdaDG;
					SutterLambdaDGViewModel = viewModel;
				}

				// This check is separate from the chain above, so an LED source gets both an LED
				// and a Colibri view model. The Colibri view model drives Devices.Colibri, not the
				// light source itself.
				if( Devices.LightSource is FluorescenceLED ||
					Devices.LightSource.ComponentId == LampHelper.Instance.ColibriAttachedLamp )
				{
					ColibriViewModel viewModel = new ColibriViewModel();
					viewModel.Device = Devices.Colibri;
					ColibriViewModel = viewModel;
				}
			}

			// Cleared first so that re-entering the step does not duplicate shutter entries.
			shutterViewModels.Clear();
			foreach( Shutter shutter in Devices.Shutters )
			{
				LightShutterViewModel viewModel = new LightShutterViewModel();
				viewModel.Device = shutter;
				ShutterViewModels.Add( viewModel );
			}
			OnPropertyChanged( "IsShutterAvailable" );

			if( Devices.Camera == null )
			{
				// Assigning null makes IsCameraAvailable false through the setter's notification.
				CameraViewModel = null;
			}
			else
			{
				CameraViewModel viewModel = new CameraViewModel();
				viewModel.Device = Devices.Camera;
				CameraViewModel = viewModel;
			}
		}

		protected override EndWizardStepResult OnEndingStepCore( WizardStepOptions stepOptions )
		{
			// Runs on every exit before the base decides; the derived step updates the ROI from
			// the image before it calls this.
			ParentWizard.SaveFocusRoi();

			return base.OnEndingStepCore( stepOptions );
		}

		protected override void EndStepCore( WizardStepOptions stepOptions )
		{
			// Each setter raises its availability names, but those flags still follow
			// Devices.LightSource, not these fields.
			LEDViewModel = null;
			ColibriViewModel = null;
			HXP120VLampViewModel = null;
			SutterLambdaDGViewModel = null;
			ShutterViewModels.Clear();

			if( CameraViewModel != null )
			{
				CameraViewModel = null;
			}

			base.EndStepCore( stepOptions );
		}

		protected void Devices_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
		}

		#endregion

		#region Private methods

		private void AutoExposureFunction_Completed( object sender, FunctionCompletedEventArgs e )
		{
			// Clearing the field makes StopAutoExposure a no-op and forces the next start to build
			// a new function.
			IsAutoExposureRunning = false;
			autoExposureFunction = null;
		}

		#endregion

		#region Private fields

		/// <summary>
		/// Non-null from StartAutoExposure until its Completed event fires.
		/// </summary>
		private CameraFunction autoExposureFunction;

		#endregion
	}

	#region class ApoTomeChannelSetupStep

	/// <summary>
	/// This ApoTome Setup wizard step allows the user to select a channel for calibration.
	/// </summary>
	public class ApoTomeChannelSetupStep : ApoTomeWizardStep
	{
		/// <summary>
		/// Tracks are gathered once here, not in BeginStepCore, so experiment changes made after
		/// construction are not reflected.
		/// </summary>
		public ApoTomeChannelSetupStep( WizardBase parentWizard )
			: base( parentWizard, typeof( Controls.ApoTomeChannelSetupStepControl ), Localizer.Instance.GetString( "ApoTomeWizard_Step100Title", "ApoTome Channel Setup Step" ) )
		{
			FindCalibrationChannels();
		}

		public ObservableCollection<TrackSetup> Tracks
		{
			get
			{
				return tracks;
			}
		}

		public TrackSetup SelectedTrack
		{
			get
			{
				return selectedTrack;
			}
			set
			{
				if( selectedTrack != value )
				{
					selectedTrack = value;
					OnPropertyChanged( "SelectedTrack" );
				}
			}
		}


		protected override void BeginStepCore( WizardStepOptions stepOptions )
		{
			// The base runs first, so the device view models exist before the document and camera
			// are reset.
			base.BeginStepCore( stepOptions );

			InitializeWizardResult result = ParentWizard.SetNoDocument();
			if( result.CallerHint == WizardCallerHint.NotAccepted )
			{
				// A general Exception aborts the step begin when removing the camera document
				// reports an error.
				throw new Exception( "Could not remove camera document" );
			}

			// Live view is stopped before the camera is reconfigured. ApplyCamera is then called
			// once, after all six setters.
			StopLive();

			ParentWizard.SetCameraLiveFullFrame();
			ParentWizard.SetCameraAutoexposureOff();
			ParentWizard.SetCameraBinningOff();
			ParentWizard.SetCameraLiveSpeedSlow();
			ParentWizard.SetCameraMonochromeMode();
			ParentWizard.SetCameraResolutionOriginal();

			// Apply camera settings
			ParentWizard.ApplyCamera();

			// Cleared on entry so that a value from an earlier pass cannot remain; EndStepCore
			// assigns the gathered group again.
			ParentWizard.CalibrationParameters = null;
		}

		protected override void EndStepCore( WizardStepOptions stepOptions )
		{
			// Runs when the step ends in either direction and stores the group returned by
			// GatherCalibrationParameters.
			ParentWizard.CalibrationParameters = GatherCalibrationParameters();

			base.EndStepCore( stepOptions );
		}

		protected override EndWizardStepResult OnEndingStepCore( WizardStepOptions stepOptions )
		{
			// Runs before the direction check, so going Back also updates the ROI; the base call
			// then saves it.
			ParentWizard.UpdateFocusRoiFromImage();

			// Any direction other than Next skips all hardware work and track validation.
			if( stepOptions.StepDirection != WizardStepDirection.Forward )
			{
				return base.OnEndingStepCore( stepOptions );
			}

			// If the experiment, block or track setup was not found at construction, the track
			// list is empty and this stays null. The step therefore stops here before it reads
			// activeExperiment.
			if( selectedTrack == null )
			{
				// Block the step progress
				UserInformation userInformation = new UserInformation( UserInformationType.Info, "The ApoTome wizard cannot continue when no channel is selected for calibration" );
				LocalEventLog.Instance.Add( userInformation );
				return new EndWizardStepResult( true );
			}

			// All four settings follow the same pattern: look up by name in the experiment's pool,
			// keep a shortened copy, and fall back to an empty HardwareSetting so the merges below
			// never see null.
			String beforeExperimentHardwareSettingName = activeExperiment.BeforeHardwareSettingName;
			HardwareSetting beforeExperimentHardwareSetting = activeExperiment.HardwareSettingsPool.TryFindItemByName( beforeExperimentHardwareSettingName );
			if( beforeExperimentHardwareSetting != null )
			{
				beforeExperimentSetting = beforeExperimentHardwareSetting.GetAsShortenedHardwareSetting();
			}
			if( beforeExperimentSetting == null )
			{
				beforeExperimentSetting = new HardwareSetting();
			}

			String afterExperimentHardwareSettingName = activeExperiment.AfterHardwareSettingName;
			HardwareSetting afterExperimentHardwareSetting = activeExperiment.HardwareSettingsPool.TryFindItemByName( afterExperimentHardwareSettingName );
			if( afterExperimentHardwareSetting != null )
			{
				afterExperimentSetting = afterExperimentHardwareSetting.GetAsShortenedHardwareSetting();
			}
			if( afterExperimentSetting == null )
			{
				afterExperimentSetting = new HardwareSetting();
			}

			beforeTrackSetting = null;
			afterTrackSetting = null;
			String beforeTrackHardwareSettingName = selectedTrack.BeforeHardwareSettingName;
			HardwareSetting beforeTrackHardwareSetting = activeExperiment.HardwareSettingsPool.TryFindItemByName( beforeTrackHardwareSettingName );
			if( beforeTrackHardwareSetting != null )
			{
				beforeTrackSetting = beforeTrackHardwareSetting.GetAsShortenedHardwareSetting();
			}
			if( beforeTrackSetting == null )
			{
				beforeTrackSetting = new HardwareSetting();
			}

			String afterTrackHardwareSettingName = selectedTrack.AfterHardwareSettingName;
			HardwareSetting afterTrackHardwareSetting = activeExperiment.HardwareSettingsPool.TryFindItemByName( afterTrackHardwareSettingName );
			if( afterTrackHardwareSetting != null )
			{
				afterTrackSetting = afterTrackHardwareSetting.GetAsShortenedHardwareSetting();
			}
			if( afterTrackSetting == null )
			{
				afterTrackSetting = new HardwareSetting();
			}

			// This call gets the full pool entries, which may be null when a name is not found,
			// not the shortened fields.
			ApoTomeWizardResult wizardResult = ParentWizard.SaveAndCheckTrackDevicesState( beforeExperimentHardwareSetting, beforeTrackHardwareSetting );
			if( wizardResult.Status != ApoTomeWizardStatus.Normal )
			{
				// A Warning status maps to a warning entry and any other non-Normal status maps to
				// an error; both block the step.
				UserInformationType informationType = wizardResult.Status == ApoTomeWizardStatus.Warning ?
					UserInformationType.Warning : UserInformationType.Error;
				UserInformation userInformation = new UserInformation( informationType, wizardResult.Message );
				LocalEventLog.Instance.Add( userInformation );
				return new EndWizardStepResult( true );
			}

			// Experiment "before" parameters are merged first, then the chosen track's "before"
			// parameters.
			ParameterCollectionGroup parameterGroup = new ParameterCollectionGroup();
			parameterGroup.Merge( beforeExperimentSetting.ParameterCollections );
			parameterGroup.Merge( beforeTrackSetting.ParameterCollections );
			ServiceRequest request = new ServiceRequest( typeof( ApoTomeChannelSetupStep ).Name, "ApplyParameterCollectionsSync", parameterGroup );
			HardwareFunction function = new HardwareFunction( request );
			function.Completed += HardwareFunction_Completed;
			// ExecuteAsync returns before the hardware is applied, so the step continues at once;
			// completion only signals hardwareEvent.
			function.ExecuteAsync();

			// The "after" settings are merged in reverse nesting order: the track's first, then
			// the experiment's.
			ParameterCollectionGroup endSetting = new ParameterCollectionGroup();
			endSetting.Merge( afterTrackSetting.ParameterCollections );
			endSetting.Merge( afterExperimentSetting.ParameterCollections );
			ParentWizard.EndSetting = endSetting;

			// The light source is chosen from the requested parameters, not from hardware state,
			// so it does not depend on the asynchronous apply having finished.
			FindLightSource( parameterGroup );

			return base.OnEndingStepCore( stepOptions );
		}

		private ParameterCollectionGroup GatherCalibrationParameters()
		{
			return new ParameterCollectionGroup();
		}

		private void FindCalibrationChannels()
		{
			tracks.Clear();
			// Each lookup in this chain returns early on null, which leaves tracks empty and
			// SelectedTrack at its initial null.
			activeExperiment = ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].CurrentItem as HardwareExperiment;
			if( activeExperiment == null )
			{
				return;
			}
			currentExperimentBlock = activeExperiment.CurrentExperimentBlock as AcquisitionBlock;
			if( currentExperimentBlock == null )
			{
				return;
			}
			multiTrackSetup = currentExperimentBlock.GetDimensionSetup( typeof( MultiTrackSetup ) ) as MultiTrackSetup;
			if( multiTrackSetup == null )
			{
				return;
			}

			foreach( TrackSetup trackSetup in multiTrackSetup.Tracks )
			{
				tracks.Add( trackSetup );
			}

			if( tracks.Count == 0 )
			{
				SelectedTrack = null;
			}
			else
			{
				// With tracks present, the first one is preselected; for example, three tracks
				// give tracks[0].
				SelectedTrack = tracks[ 0 ];
			}
		}

		/// <summary>
		/// Resets the light source, then walks Devices.LightSources in order and keeps the first
		/// one whose parameters mark it active. If none match, LightSource stays null and the next
		/// step creates no light source view model.
		/// </summary>
		private void FindLightSource( ParameterCollectionGroup parameterGroup )
		{
			Devices.LightSource = null;

			foreach( LightPathDevice lightSource in Devices.LightSources )
			{
				if( lightSource is FluorescenceLED )
				{
					ParameterCollection ledParameters = parameterGroup.Find( lightSource.ComponentId );
					if( ledParameters == null )
					{
						continue;
					}
					Parameter enableParameter = ledParameters.Find( "IsEnabled" );
					if( enableParameter == null )
					{
						continue;
					}
					// False is passed as the fallback, so a missing or unreadable value leaves the
					// LED unselected.
					Boolean enabled = enableParameter.ToBooleanValue( false );
					if( !enabled )
					{
						continue;
					}
					Devices.LightSource = lightSource;
					break;
				}
				else if( lightSource.ComponentId == LampHelper.Instance.ColibriAttachedLamp )
				{
					// The attached lamp is judged by the Colibri component's parameters, not by
					// its own ComponentId.
					ParameterCollection colibriParameters = parameterGroup.Find( ComponentIds.Colibri );
					if( colibriParameters == null )
					{
						continue;
					}
					Parameter enableParameter = colibriParameters.Find( "LampMode" );
					if( enableParameter == null )
					{
						continue;
					}
					// An unreadable mode falls back to ColibriMode.None and is skipped; only
					// HighPowerManual selects the lamp.
					ColibriMode mode = PropertyConverter.GetEnumFromString( enableParameter.Value, ColibriMode.None );
					if( mode != ColibriMode.HighPowerManual )
					{
						continue;
					}
					Devices.LightSource = lightSource;
					break;
				}
				else if( lightSource is SutterLambdaDG )
				{
					ParameterCollection filterParameters = parameterGroup.Find( ComponentIds.SutterLambdaDGExcitationFilter );
					if( filterParameters == null )
					{
						continue;
					}
					Parameter positionParameter = filterParameters.Find( "Position" );
					if( positionParameter == null )
					{
						continue;
					}
					// A missing or unreadable position becomes 0 and is skipped. For example, "3"
					// selects the Sutter source and "0" does not.
					Int32 position = positionParameter.ToInt32Value( 0 );
					if( position <= 0 )
					{
						continue;
					}
					Devices.LightSource = lightSource;
					break;
				}
			}
		}

		private void HardwareFunction_Completed( object sender, FunctionCompletedEventArgs e )
		{
			// An AutoResetEvent releases a single waiter and then resets itself.
			hardwareEvent.Set();
		}

		#region Private fields

		private TrackSetup selectedTrack = null;
		private ObservableCollection<TrackSetup> tracks = new ObservableCollection<TrackSetup>();

		private HardwareSetting beforeExperimentSetting;
		private HardwareSetting afterExperimentSetting;
		private HardwareSetting beforeTrackSetting;
		private HardwareSetting afterTrackSetting;

		private HardwareExperiment activeExperiment;
		private AcquisitionBlock currentExperimentBlock;
		private MultiTrackSetup multiTrackSetup;

		/// <summary>
		/// Starts unsignaled, so it is signaled only after a hardware apply completes.
		/// </summary>
		private AutoResetEvent hardwareEvent = new AutoResetEvent( false );

		#endregion
	}

	#endregion
}
