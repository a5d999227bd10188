/*
 * Runs a guided calibration that measures the angle offset of the TIRF slider and stores it for
 * the current objective, reflector and laser settings. InitializeCore must run first. It checks
 * the hardware, claims a hardware context, finds and reconfigures the camera behind a TIRF camera
 * adapter, starts live imaging into a document container, registers seven steps in a fixed order
 * and sets up the laser helper. The steps call the internal methods to choose the calibration
 * document, start the asynchronous calibration function or set the pupil borders by hand. Any
 * change of the document's Offset is forwarded to the slider view model. FinishWizardCore hands
 * the document to the calibration manager, and CleanUp, run on closing or on failed
 * initialization, restores the reflector and camera, releases the context and disconnects every
 * device.
 */
using Zenlelio.Micro.Document;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Acquisition.Wizards
{
	/// <summary>
	/// Acts as the delegate of its own hardware context and answers every release request with
	/// false, so no other context can take the hardware while the wizard holds it.
	/// </summary>
	[Wizard("TIRFOffsetCalibration")]
	public class TIRFOffsetCalibrationWizard : WizardBase, IHardwareContextDelegate
	{
		#region Private Fields Declaration

		private static readonly ILog2 log =
			Log4NetWrapper.GetLogger( typeof( TIRFOffsetCalibrationWizard ) );
		/// <summary>
		/// Pairs the camera's live image document with the views of the calibration document
		/// template; it is built once in InitializeDocumentContainer.
		/// </summary>
		private DocumentContainer documentContainer;

		/// <summary>
		/// Each device field except camera is created and connected by its property on first read;
		/// camera is set only by InitializeHardware. UninitializeDevices disconnects whichever of
		/// them exist.
		/// </summary>
		private TIRFSlider tirfSlider;
		private ObjectiveChanger objectiveChanger;
		private ReflectorChanger reflectorChanger;
		private Zenlelio.Micro.Devices.Mtb.Stage stage;
		private Zenlelio.Micro.Devices.Mtb.Focus focus;
		private Camera camera;

		/// <summary>
		/// Created by the constructor with this wizard as delegate, activated in
		/// InitializeHardware, then released, disposed and nulled in ReleaseHardwareContext.
		/// </summary>
		private HardwareContext hardwareContext;
		/// <summary>
		/// Device view models are created lazily by their properties; the three laser-related ones
		/// below are supplied by laserHelper in InitializeLaserHelper instead.
		/// </summary>
		private ReflectorViewModel reflectorViewModel;
		private CameraViewModel cameraViewModel;
		private StageViewModel stageViewModel;
		private FocusViewModel focusViewModel;
		private StageAndFocusViewModel stageAndFocusViewModel;
		private TIRFSliderViewModel tirfSliderViewModel;
		private LightPathDeviceViewModel laserModuleViewModel;
		private LightPathDeviceViewModel laserPortViewModel;
		private TIRFFiltersetSelectionViewModel filtersetSelectionViewModel;

		/// <summary>
		/// Step objects are created and added in InitializeWizardSteps; ValidateCancelCore compares
		/// CurrentStep against executeCalibration, and CleanUp drops them all.
		/// </summary>
		private SpecimenPreparationStep specimenPreparationStep;
		private FiltersetSelectionStep filtersetSelectionStep;
		private IntensityAndLocalizationStep intensityAndLocalizationStep;
		private BertrandLensStep bertrandLensStep;
		private CameraROIStep cameraROIStep;
		private ExecuteCalibrationStep executeCalibration;
		private EditOffsetStep editOffsetStep;

		/// <summary>
		/// PrepareCamera saves the camera settings here before overwriting them, and
		/// UninitializeCamera writes them back under the same availability checks; -1 is only the
		/// value before anything was read.
		/// </summary>
		private Rect originalCameraFrame = new Rect();
		private Rect originalCameraAutoExposureFrame = new Rect();
		private int originalLiveSpeed = -1;
		private int originalResolution = -1;
		private int originalBinning = -1;
		private int originalColorMode = -1;
		private bool originalAutoExposure;
		private bool isCameraPrepared;
		/// <summary>
		/// Captured at the end of InitializeHardware; CleanUp moves the reflector changer back to
		/// this position.
		/// </summary>
		private int originalReflectorChangerPosition;

		/// <summary>
		/// Outside CleanUp, assign through the CalibrationDocument property so the PropertyChanged
		/// subscription, CalculatedOffset and the calibration view stay in step.
		/// </summary>
		private TIRFOffsetCalibration calibrationDocument;
		private TIRFOffsetCalibrationView calibrationView;

		/// <summary>
		/// Callback given to ExecuteCalibration; CalibrationFunction_Completed invokes it after a
		/// run, whether that run succeeded, failed or was cancelled.
		/// </summary>
		private Action actionAfterCalibration;
		/// <summary>
		/// Holds the most recent calibration run; each call to ExecuteCalibration replaces it after
		/// detaching the handlers of the previous one.
		/// </summary>
		private TIRFOffsetCalibrationFunction calibrationFunction;

		// Workaround: When the DIRAC adapter (replacement for the laser port) is available,
		// then the filterset and laserline selection is offered by a single control, because
		// the common laserline view is not suitable for it.
		// Probably, this should be changed in future with Bayonet2:
		// - Bayonet 1: Laser Port and Laser Module are installed at the beam-splitter cube port.
		// - Bayonet 2: The Laser Module can be either installed at the beam-splitter cube port
		//   or at the scored bottom.
		// Maybe there will also be a DIRAC2 if another adapter is needed.
		// In this case, the filterset and laserline selection could be handled like with CORVUS.
		private TIRFOffsetCalibrationLaserHelper laserHelper = new TIRFOffsetCalibrationLaserHelper();

		/// <summary>
		/// Set by InitializeHardware from which laser module device is present, and passed to
		/// laserHelper.Initialize.
		/// </summary>
		private bool isLaserBenchModule;
		private double calculatedOffset;
		/// <summary>
		/// Smoothing settings are copied into each new calibration function when a run starts, so
		/// changing them during a run does not affect that run.
		/// </summary>
		private bool isGraphSmoothingOn = true;
		private double smoothingIterationCount = 5d;

		#endregion
		#region Construction and Initialization

		/// <summary>
		/// Only builds the hardware context and registers with the object observer; no hardware is
		/// touched until InitializeCore.
		/// </summary>
		public TIRFOffsetCalibrationWizard()
			: base( typeof( TIRFAngleOffsetCalibrationMainControl ),
			Localizer.Instance.GetString( "TIRFCalibrationWizard_Name", "TIRF Calibration Wizard" ) )
		{
			hardwareContext = new HardwareContext( this );
			ObjectObserver.Instance.Register( this );
		}

		#endregion
		#region Public Properties

		/// <summary>
		/// Raises a change notification only when a different container instance is assigned.
		/// </summary>
		public DocumentContainer DocumentContainer
		{
			get { return documentContainer; }
			private set
			{
				if ( documentContainer != value )
				{
					documentContainer = value;
					OnPropertyChanged( "DocumentContainer" );
				}
			}
		}

		/// <summary>
		/// Moves the PropertyChanged handler from the old document to the new one, copies the new
		/// Offset into CalculatedOffset and passes the document to the calibration view. Assigning
		/// null detaches the handler and clears the view's document, but leaves CalculatedOffset
		/// unchanged.
		/// </summary>
		public TIRFOffsetCalibration CalibrationDocument
		{
			get { return calibrationDocument; }
			private set
			{
				if ( calibrationDocument != value )
				{
					if ( calibrationDocument != null )
					{
						calibrationDocument.PropertyChanged -=
							CalibrationDocument_PropertyChanged;
					}

					calibrationDocument = value;

					if ( calibrationDocument != null )
					{
						calibrationDocument.PropertyChanged +=
							CalibrationDocument_PropertyChanged;
						// Only CalculatedOffset is synchronized here; the slider view model's
						// angle offset follows the document only on later Offset change events.
						CalculatedOffset = calibrationDocument.Offset;
					}

					if ( calibrationView != null )
					{
						calibrationView.CalibrationDocument = calibrationDocument;
					}

					OnPropertyChanged( "CalibrationDocument" );
				}
			}
		}

		/// <summary>
		/// Like Focus, TIRFSlider, ReflectorChanger and ObjectiveChanger, the stage is created and
		/// connected on first read and reused afterwards.
		/// </summary>
		public Zenlelio.Micro.Devices.Mtb.Stage Stage
		{
			get
			{
				if ( stage == null )
				{
					stage = new Zenlelio.Micro.Devices.Mtb.Stage();
					stage.ConnectComplete();
				}

				return stage;
			}
		}

		public Zenlelio.Micro.Devices.Mtb.Focus Focus
		{
			get
			{
				if ( focus == null )
				{
					focus = new Zenlelio.Micro.Devices.Mtb.Focus();
					focus.ConnectComplete();
				}

				return focus;
			}
		}

		/// <summary>
		/// Has no lazy creation: it returns null until InitializeHardware has found the camera on
		/// the TIRF adapter.
		/// </summary>
		public Camera Camera
		{
			get { return camera; }
		}

		public TIRFSlider TIRFSlider
		{
			get
			{
				if ( tirfSlider == null )
				{
					tirfSlider = new TIRFSlider();
					tirfSlider.ConnectComplete();
				}
				return tirfSlider;
			}
		}

		public ReflectorViewModel ReflectorViewModel
		{
			get
			{
				if ( reflectorViewModel == null )
				{
					reflectorViewModel = new ReflectorViewModel { Device = ReflectorChanger };
				}
				return reflectorViewModel;
			}
		}

		/// <summary>
		/// Binds to whatever camera is set when first read, so it must be read only after
		/// InitializeHardware has assigned the camera.
		/// </summary>
		public CameraViewModel CameraViewModel
		{
			get
			{
				if ( cameraViewModel == null )
				{
					cameraViewModel = new CameraViewModel { Device = camera };
				}
				return cameraViewModel;
			}
		}

		public StageViewModel StageViewModel
		{
			get
			{
				if ( stageViewModel == null )
				{
					stageViewModel = new StageViewModel { Device = Stage };
				}
				return stageViewModel;
			}
		}

		public FocusViewModel FocusViewModel
		{
			get
			{
				if ( focusViewModel == null )
				{
					focusViewModel = new FocusViewModel { Device = Focus };
				}
				return focusViewModel;
			}
		}

		/// <summary>
		/// Shares the same Stage and Focus instances as StageViewModel and FocusViewModel.
		/// </summary>
		public StageAndFocusViewModel StageAndFocusViewModel
		{
			get
			{
				if ( stageAndFocusViewModel == null )
				{
					stageAndFocusViewModel =
						new StageAndFocusViewModel { Stage = Stage, Focus = Focus };
				}
				return stageAndFocusViewModel;
			}
		}

		public TIRFSliderViewModel TIRFSliderViewModel
		{
			get
			{
				if ( tirfSliderViewModel == null )
				{
					tirfSliderViewModel = new TIRFSliderViewModel { Device = TIRFSlider };
				}
				return tirfSliderViewModel;
			}
		}

		/// <summary>
		/// Null until InitializeLaserHelper has run, as are LaserPortViewModel and
		/// FiltersetSelectionViewModel.
		/// </summary>
		public LightPathDeviceViewModel LaserModuleViewModel
		{
			get { return laserModuleViewModel; }
		}

		public LightPathDeviceViewModel LaserPortViewModel
		{
			get { return laserPortViewModel; }
		}

		public TIRFFiltersetSelectionViewModel FiltersetSelectionViewModel
		{
			get { return filtersetSelectionViewModel; }
		}

		public ViewInfoCollection ViewInfos
		{
			get
			{
				// Null before InitializeDocumentContainer has created the container.
				return DocumentContainer != null ? DocumentContainer.ViewInfos : null;
			}
		}

		public bool IsLaserBenchModule
		{
			get { return isLaserBenchModule; }
			private set
			{
				if ( isLaserBenchModule != value )
				{
					isLaserBenchModule = value;
					OnPropertyChanged( "IsLaserBenchModule" );
				}
			}
		}

		/// <summary>
		/// Updated only when a document is assigned and when a calibration run completes. Setting
		/// the pupil borders by hand changes the document's Offset but not this value, so the
		/// automatically found or loaded offset stays available for comparison.
		/// </summary>
		public double CalculatedOffset
		{
			get { return calculatedOffset; }
			private set
			{
				if ( calculatedOffset != value )
				{
					calculatedOffset = value;
					OnPropertyChanged( "CalculatedOffset" );
				}
			}
		}

		/// <summary>
		/// Unlike the other setters, these two raise a change notification even when the value is
		/// unchanged.
		/// </summary>
		public bool IsGraphSmoothingOn
		{
			get { return isGraphSmoothingOn; }
			set
			{
				isGraphSmoothingOn = value;
				OnPropertyChanged( "IsGraphSmoothingOn" );
			}
		}

		public double SmoothingIterationCount
		{
			get { return smoothingIterationCount; }
			set
			{
				smoothingIterationCount = value;
				OnPropertyChanged( "SmoothingIterationCount" );
			}
		}

		#endregion
		#region Internal Properties

		internal TIRFOffsetCalibrationView CalibrationView
		{
			get { return calibrationView; }
		}

		internal ReflectorChanger ReflectorChanger
		{
			get
			{
				if ( reflectorChanger == null )
				{
					reflectorChanger = new ReflectorChanger();
					reflectorChanger.ConnectComplete();
				}

				return reflectorChanger;
			}
		}

		internal ObjectiveChanger ObjectiveChanger
		{
			get
			{
				if ( objectiveChanger == null )
				{
					objectiveChanger = new ObjectiveChanger();
					objectiveChanger.ConnectComplete();
				}

				return objectiveChanger;
			}
		}

		#endregion
		#region Public Methods and Operators

		public void ActiveStateChanged( bool newState )
		{
		}

		/// <summary>
		/// Returning false keeps the hardware context with this wizard for as long as it is active.
		/// </summary>
		public bool CanReleaseTo( HardwareContext newContext )
		{
			return false;
		}

		/// <summary>
		/// Does nothing, and never runs the callback, when no calibration document exists.
		/// Otherwise it detaches the previous run so a late completion cannot call back, builds a
		/// new function from the document, camera, slider and objective changer, copies the
		/// smoothing settings and starts it asynchronously; progress goes to ShowProgress and
		/// completion to CalibrationFunction_Completed.
		/// </summary>
		internal void ExecuteCalibration( Action action )
		{
			if ( calibrationDocument != null )
			{
				actionAfterCalibration = action;

				if ( calibrationFunction != null )
				{
					calibrationFunction.ProgressChanged -= CalibrationFunction_ProgressChanged;
					calibrationFunction.Completed -= CalibrationFunction_Completed;
				}

				calibrationFunction = new TIRFOffsetCalibrationFunction(
					calibrationDocument, camera, TIRFSlider, ObjectiveChanger );

				calibrationFunction.ProgressChanged += CalibrationFunction_ProgressChanged;
				calibrationFunction.Completed += CalibrationFunction_Completed;
				calibrationFunction.IsGraphSmoothingOn = isGraphSmoothingOn;
				calibrationFunction.SmoothingIterationCount = smoothingIterationCount;
				calibrationFunction.ExecuteAsync();
			}
		}

		/// <summary>
		/// Takes the slider's actual angle as the lower pupil border and recomputes the offset;
		/// ExecuteSaveTIRFAngleAsB2 does the same for the upper border.
		/// </summary>
		internal void ExecuteSaveTIRFAngleAsB1()
		{
			if ( calibrationDocument != null )
			{
				calibrationDocument.LowerPupilBorder = TIRFSliderViewModel.ActualTIRFAngle;
				UpdateOffset();
			}
		}

		internal void ExecuteSaveTIRFAngleAsB2()
		{
			if ( calibrationDocument != null )
			{
				calibrationDocument.UpperPupilBorder = TIRFSliderViewModel.ActualTIRFAngle;
				UpdateOffset();
			}
		}

		/// <summary>
		/// Builds a lookup key from the reflector's actual parameters plus the laser parameters the
		/// calibration needs, and asks the calibration manager for a stored calibration. With no
		/// current document, the stored one is used, or a new empty one if none is stored. A
		/// modified current document is always kept. An unmodified one is replaced only when a
		/// stored calibration exists and its component and property values differ. For example,
		/// after switching the filterset, unmodified document A is replaced by stored document B;
		/// had a run already marked A modified, A would stay.
		/// </summary>
		internal void UpdateCalibrationDocument()
		{
			TIRFOffsetCalibration newCalibrationDocument = null;

			ParameterCollectionGroup actualParameters = new ParameterCollectionGroup();

			//# Add: Actual parameters of the reflector
			actualParameters.Merge( ReflectorChanger.ActualParameterGroup );

			//# Add: Actual parameters required for calibration from the laser (e.g. laserline, laser aperture, laser state).
			ParameterCollectionGroup actualLaserParameters = laserHelper.GetActualParametersOfRequiredLaserComponents();
			actualParameters.Merge( actualLaserParameters );

			TIRFOffsetCalibration tmpCalibrationDocument =
				CalibrationManager.Instance.GetCalibrationFor<TIRFOffsetCalibration>(
					actualParameters );

			// Initial calibration document
			if ( calibrationDocument == null )
			{
				if ( tmpCalibrationDocument != null )
				{
					newCalibrationDocument = tmpCalibrationDocument;
				}
				else // tmpCalibrationDocument == null
				{
					newCalibrationDocument = new TIRFOffsetCalibration();
				}
			}
			else // calibrationDocument != null
			{
				if ( !calibrationDocument.IsModified )
				{
					if ( tmpCalibrationDocument != null )
					{
						//# IF the previously calibration document and the calibration document in the CalibrationRepository have the same
						// settings of the relevant properties, then there is NO need for a new calibration document!
						if ( !tmpCalibrationDocument.ComponentIdAndPropertyValuesListEquals(
								calibrationDocument ) )
						{
							newCalibrationDocument = tmpCalibrationDocument;
						}
					}
				}
			}

			// Assigning through the property, and only when a replacement was chosen, resubscribes
			// the handler and updates the view.
			if ( newCalibrationDocument != null )
			{
				CalibrationDocument = newCalibrationDocument;
			}
		}

		internal void ShowCalibrationView()
		{
			if ( calibrationView != null )
			{
				calibrationView.IsCalibrationViewVisible = true;
			}
		}

		/// <summary>
		/// Unlike ShowCalibrationView, this also switches the live image back on.
		/// </summary>
		internal void HideCalibrationView()
		{
			if ( calibrationView != null )
			{
				calibrationView.IsCalibrationViewVisible = false;
				calibrationView.IsLiveViewVisible = true;
			}
		}

		internal void SetIsCalibrationRunning( bool isCalibrationRunning )
		{
			if ( calibrationView != null )
			{
				calibrationView.IsCalibrationRunning = isCalibrationRunning;
			}
		}

		internal double? GetSelectedLaserWavelength()
		{
			return laserHelper.GetSelectedLaserWavelength();
		}

		internal void UpdateInitialLaserLine()
		{
			laserHelper.UpdateInitialLaserLine();
		}

		#endregion
		#region Protected Methods

		/// <summary>
		/// The order matters: the document container needs the camera found and prepared by
		/// InitializeHardware, and the laser helper's view models are created last. Any exception
		/// triggers CleanUp and returns an error result that carries the exception message;
		/// otherwise a default success result is returned.
		/// </summary>
		protected override InitializeWizardResult InitializeCore()
		{
			try
			{
				InitializeHardware();
				InitializeDocumentContainer();
				InitializeWizardSteps();
				InitializeLaserHelper();
			}
			catch ( Exception ex )
			{
				log.DebugFormat( "InitializeCore(): The wizard could not be initialized: {0}", ex );
				CleanUp();
				return new InitializeWizardResult( WizardCallerHint.Error, ex.Message );
			}

			return new InitializeWizardResult();
		}

		/// <summary>
		/// Stores nothing when no document exists. Otherwise it stamps the document with the
		/// selected reflector item's name and, only if the helper reports one, the selected laser
		/// wavelength, refreshes its component and property list and hands it to the calibration
		/// manager.
		/// </summary>
		protected override FinishWizardResult FinishWizardCore()
		{
			if ( calibrationDocument != null )
			{
				calibrationDocument.Filterset =
					ReflectorViewModel.SelectedChangerItem.Name;

				double? laserWavelength = laserHelper.GetSelectedLaserWavelength();
				if ( laserWavelength != null )
				{
					calibrationDocument.LaserWavelength = (double)laserWavelength;
				}

				calibrationDocument.RefreshComponentIdAndPropertyListFromCurrent( false );
				CalibrationManager.Instance.AddCalibration( calibrationDocument, true );
			}
			return new FinishWizardResult();
		}

		/// <summary>
		/// Requests cancellation only while the execute step is current and running; it always
		/// returns true, so cancelling is never refused.
		/// </summary>
		protected override bool ValidateCancelCore()
		{
			if ( ( CurrentStep == executeCalibration ) &&
				executeCalibration.IsCalibrationRunning &&
				calibrationFunction != null )
			{
				calibrationFunction.Cancel();
			}

			return true;
		}

		/// <summary>
		/// CleanUp runs after the base closing logic, whatever the close option is.
		/// </summary>
		protected override void OnWizardClosing( WizardCloseOptions closeOptions )
		{
			base.OnWizardClosing( closeOptions );
			CleanUp();
		}

		#endregion
		#region Private Methods and Operators

		/// <summary>
		/// View models that do not implement IDisposable, and null references, are skipped.
		/// </summary>
		private static void DisposeDeviceViewModel( object deviceViewModel )
		{
			if ( deviceViewModel != null )
			{
				IDisposable disposableViewModel = deviceViewModel as IDisposable;
				if ( disposableViewModel != null )
				{
					disposableViewModel.Dispose();
				}
			}
		}

		private static void DisconnectDevice( LightPathDevice device )
		{
			if ( device != null )
			{
				device.Disconnect();
			}
		}

		/// <summary>
		/// Requires DocumentContainer to be set; it yields null if the registered viewer is not a
		/// TIRFOffsetCalibrationView.
		/// </summary>
		private TIRFOffsetCalibrationView GetCalibrationView()
		{
			return DocumentContainer.ViewInfos[ typeof( TIRFOffsetCalibrationView ) ].Viewer as TIRFOffsetCalibrationView;
		}

		/// <summary>
		/// Recomputes the offset from both pupil borders and the current objective and slider.
		/// Marking the document modified keeps UpdateCalibrationDocument from replacing it with a
		/// stored calibration.
		/// </summary>
		private void UpdateOffset()
		{
			if ( calibrationDocument != null )
			{
				calibrationDocument.Offset = TIRFOffsetCalibrationFunction.CalculateTIRFOffset(
					ObjectiveChanger,
					TIRFSlider,
					calibrationDocument.LowerPupilBorder,
					calibrationDocument.UpperPupilBorder );

				calibrationDocument.IsModified = true;
			}
		}

		/// <summary>
		/// Checks run in order: device manager and microscope initialized, reflector changer,
		/// objective changer, a laser module, a TIRF-capable objective, a camera on a TIRF adapter,
		/// and finally activation of the hardware context. Any failure is rethrown with a localized
		/// prefix followed by the inner message. The camera is prepared and the slider moved only
		/// after the context is active.
		/// </summary>
		private void InitializeHardware()
		{
			try
			{
				DeviceManager deviceManager = DeviceManager.Instance;
				Microscope microscope = Microscope.Instance;

				if ( ( deviceManager == null ) || ( !deviceManager.IsMicroscopeInitialized ) || ( microscope == null ) )
				{
					throw new InvalidOperationException( "The device manager or the microscope is not initialized." );
				}

				if ( !microscope.HasDevice( "MTBReflectorChanger" ) )
				{
					throw new InvalidOperationException( "There is no reflector changer available." );
				}

				if ( !microscope.HasDevice( "MTBObjectiveChanger" ) )
				{
					throw new InvalidOperationException( "There is no objective changer available." );
				}

				bool isLaserModulePresent = false;
				// The laser bench module device is checked first, so when both kinds are present
				// IsLaserBenchModule becomes true.
				if ( microscope.HasDevice( "MTBLaserModule" ) )
				{
					log.Debug( "InitializeHardware(): The laser bench module (DIRAC) is used." );
					IsLaserBenchModule = true;
					isLaserModulePresent = true;
				}
				else if ( microscope.HasDevice( "LaserModule" ) )
				{
					log.Debug( "InitializeHardware(): The laser module (CORVUS) is used." );
					IsLaserBenchModule = false;
					isLaserModulePresent = true;
				}

				if ( !isLaserModulePresent )
				{
					throw new InvalidOperationException( "There is no laser module available." );
				}

				// Check current objective
				CheckCurrentObjective();

				// Camera
				camera = GetCameraMountedToTIRFAdapter();
				if ( camera == null )
				{
					throw new InvalidOperationException( "There is no camera available which is mounted to the TIRF camera adapter. Please check your hardware configuration in the MTB." );
				}

				// Hardware context
				if ( ( hardwareContext == null ) || !HardwareAllocator.Instance.TryActivate( hardwareContext ) )
				{
					throw new InvalidOperationException( "The wizard was not allowed to get hardware control" );
				}

				PrepareCamera();

				// To be sure that TIRF angle is initially set to minimum 
				TIRFSlider.TIRFAngle = 0d;
				TIRFSlider.Apply();

				// Reading ReflectorChanger here also creates and connects it; if initialization
				// fails before this line, the field stays null and CleanUp skips restoring the
				// reflector.
				originalReflectorChangerPosition = ReflectorChanger.ActualPosition;
			}
			catch ( Exception ex )
			{
				string errorText = Localizer.Instance.GetString(
					"TIRFControl_ExceptText_HWInitializationImpossible",
					"The required hardware could not be initialized: " );

				throw new InvalidOperationException( errorText + ex.Message, ex );
			}
		}

		/// <summary>
		/// Live mode is started first because the camera's live image document is needed to build
		/// the container; the calibration view is then taken from the container's views.
		/// </summary>
		private void InitializeDocumentContainer()
		{
			StartCameraLive();

			var liveImageDocument = camera.LiveImageDocument;
			if ( liveImageDocument == null )
			{
				throw new InvalidOperationException( "The live image display could not be initialized." );
			}

			UIDocumentWindowTemplate documentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates[ "TIRFOffsetCalibration" ];
			DocumentContainer = new DocumentContainer( liveImageDocument, documentTemplate );

			calibrationView = GetCalibrationView();
		}

		/// <summary>
		/// Steps are added in the order they are shown. A failure in any constructor is wrapped,
		/// and no partly built list is used because InitializeCore then cleans up.
		/// </summary>
		private void InitializeWizardSteps()
		{
			try
			{
				specimenPreparationStep = new SpecimenPreparationStep(
					this,
					typeof( SpecimenPreperationControl ),
					Localizer.Instance.GetString(
								"TIRFCalibrationWizard_SpecimenStepTitle", "Specimen" ) );

				filtersetSelectionStep = new FiltersetSelectionStep(
					this,
					typeof( FiltersetSelectionControl ),
					Localizer.Instance.GetString(
								"TIRFCalibrationWizard_FiltersetStepTitle", "Filterset and Laserline" ) );

				bertrandLensStep = new BertrandLensStep(
					this,
					typeof( BertrandLensControl ),
					Localizer.Instance.GetString(
								"TIRFCalibrationWizard_BertrandLensStepTitle", "Bertrand Lens" ) );

				intensityAndLocalizationStep = new IntensityAndLocalizationStep(
					this,
					typeof( IntensityAndLocalizationControl ),
					Localizer.Instance.GetString(
								"TIRFCalibrationWizard_IntensityStepTitle", "Intensity" ) );

				cameraROIStep = new CameraROIStep(
					this,
					typeof( CameraROIControl ),
					Localizer.Instance.GetString(
								"TIRFCalibrationWizard_CameraRoiStepTitle", "Camera ROI" ) );

				executeCalibration = new ExecuteCalibrationStep(
					this,
					typeof( ExecuteCalibrationControl ),
					Localizer.Instance.GetString(
								"TIRFCalibrationWizard_ExecuteStepTitle", "Execute Calibration" ) );

				editOffsetStep = new EditOffsetStep(
					this,
					typeof( EditOffsetControl ),
					Localizer.Instance.GetString(
								"TIRFCalibrationWizard_EditStepTitle", "Edit Offset" ) );

				// Initialization of the wizard
				AddStep( specimenPreparationStep );
				AddStep( filtersetSelectionStep );
				AddStep( bertrandLensStep );
				AddStep( intensityAndLocalizationStep );
				AddStep( cameraROIStep );
				AddStep( executeCalibration );
				AddStep( editOffsetStep );
			}
			catch ( Exception ex )
			{
				throw new InvalidOperationException( "The wizard steps could not be initialized.", ex );
			}
		}

		/// <summary>
		/// The helper must be initialized with the module kind before it can hand out the view
		/// models.
		/// </summary>
		private void InitializeLaserHelper()
		{
			laserHelper.Initialize( isLaserBenchModule );

			laserModuleViewModel = laserHelper.GetLaserModuleViewModel();
			laserPortViewModel = laserHelper.GetLaserPortViewModel();
			filtersetSelectionViewModel = laserHelper.GetFiltersetSelectionViewModel();
		}

		/// <summary>
		/// Only Offset changes are forwarded, so the slider view model always applies the
		/// document's current offset.
		/// </summary>
		private void CalibrationDocument_PropertyChanged(
			object sender, PropertyChangedEventArgs e )
		{
			if ( e.PropertyName == "Offset" )
			{
				TIRFSliderViewModel.TIRFAngleOffset = calibrationDocument.Offset;
			}
		}

		/// <summary>
		/// Formats the run's percentage into the localized text, for example 40 gives "Calibration
		/// Running... 40 %".
		/// </summary>
		private void CalibrationFunction_ProgressChanged(
			object sender, UpdateProgressChangedEventArgs e )
		{
			ShowProgress( Localizer.Instance.GetStringFormat(
				"TIRFCalibrationWizard_CalibrationRunningProgress",
				"Calibration Running... {0} %", e.ProgressPercentage ) );
		}

		/// <summary>
		/// On success the pupil borders are made visible and the document is marked modified. In
		/// every case the handlers are detached before the callback runs, so a callback that starts
		/// a new run finds nothing left to detach. Afterwards the document's manual flag is cleared
		/// and CalculatedOffset is refreshed from its Offset.
		/// </summary>
		private void CalibrationFunction_Completed(
			object sender, FunctionCompletedEventArgs e )
		{
			if ( ( !e.Cancelled ) && ( e.Error == null ) )
			{
				calibrationDocument.ArePupilBordersVisible = true;
				calibrationDocument.IsModified = true;
			}

			calibrationFunction.ProgressChanged -= CalibrationFunction_ProgressChanged;
			calibrationFunction.Completed -= CalibrationFunction_Completed;

			if ( actionAfterCalibration != null )
			{
				actionAfterCalibration();
			}

			calibrationDocument.IsManuallyCalibrated = false;
			CalculatedOffset = calibrationDocument.Offset;
		}

		/// <summary>
		/// Both live helpers check the current state, so calling them twice has no further effect.
		/// </summary>
		private void StartCameraLive()
		{
			if ( !camera.IsLiveRunning )
			{
				camera.StartLive();
			}
		}

		private void StopCameraLive()
		{
			if ( camera.IsLiveRunning )
			{
				camera.StopLive();
			}
		}

		/// <summary>
		/// Saves each setting the camera supports and then uses the full frame, color mode 0 only
		/// when color is enabled, a full-frame auto-exposure area, 0 for live speed, resolution and
		/// binning, and auto exposure on. All changes are committed by the single Apply at the end.
		/// </summary>
		private void PrepareCamera()
		{
			originalCameraFrame = camera.FrameRectangle;
			camera.FrameRectangle = new Rect( camera.MaxFrameSize );

			if ( camera.IsColorModeAvailable )
			{
				// The color mode is saved whenever it is available but changed only when enabled;
				// the restore writes it back whenever it is available.
				originalColorMode = camera.ColorMode;
				if ( camera.IsColorModeEnabled )
				{
					camera.ColorMode = 0;
				}
			}

			if ( camera.IsAutoExposureFrameEnabled )
			{
				originalCameraAutoExposureFrame = camera.AutoExposureFrameRectangle;
				camera.AutoExposureFrameRectangle = new Rect( camera.MaxFrameSize );
			}

			if ( camera.IsLiveSpeedAvailable )
			{
				originalLiveSpeed = camera.LiveSpeed;
				camera.LiveSpeed = 0;
			}

			if ( camera.IsResolutionAvailable )
			{
				originalResolution = camera.Resolution;
				camera.Resolution = 0;
			}

			if ( camera.IsBinningAvailable )
			{
				originalBinning = camera.BinningEntry;
				camera.BinningEntry = 0;
			}

			if ( camera.IsAutoExposureAvailable )
			{
				originalAutoExposure = camera.IsAutoExposure;
				camera.IsAutoExposure = true;
			}

			isCameraPrepared = true;
			camera.Apply();
		}

		/// <summary>
		/// Returns at once if initialization failed before a camera was found. Otherwise it stops
		/// live imaging and, if the camera was prepared, restores the saved settings and commits
		/// them with one Apply.
		/// </summary>
		private void UninitializeCamera()
		{
			if ( camera == null )
			{
				return;
			}

			StopCameraLive();

			if ( !isCameraPrepared )
			{
				return;
			}

			camera.FrameRectangle = originalCameraFrame;

			if ( camera.IsColorModeAvailable )
			{
				camera.ColorMode = originalColorMode;
			}

			if ( camera.IsAutoExposureFrameEnabled )
			{
				camera.AutoExposureFrameRectangle = originalCameraAutoExposureFrame;
			}

			if ( camera.IsLiveSpeedAvailable )
			{
				camera.LiveSpeed = originalLiveSpeed;
			}

			if ( camera.IsResolutionAvailable )
			{
				camera.Resolution = originalResolution;
			}

			if ( camera.IsBinningAvailable )
			{
				camera.BinningEntry = originalBinning;
			}

			if ( camera.IsAutoExposureAvailable )
			{
				camera.IsAutoExposure = originalAutoExposure;
			}

			camera.Apply();
		}

		/// <summary>
		/// Restores the reflector position and camera settings, then releases the hardware context,
		/// detaches from the calibration function and the document, disconnects the devices,
		/// disposes the view models, uninitializes the laser helper and drops the steps. The
		/// calibration view is detached from the document before it is disposed.
		/// </summary>
		private void CleanUp()
		{
			if ( reflectorChanger != null )
			{
				reflectorChanger.Position = originalReflectorChangerPosition;
				reflectorChanger.Apply();
			}

			UninitializeCamera();

			ReleaseHardwareContext();

			if ( calibrationFunction != null )
			{
				calibrationFunction.ProgressChanged -=
					CalibrationFunction_ProgressChanged;

				calibrationFunction.Completed -=
					CalibrationFunction_Completed;
			}

			if ( calibrationDocument != null )
			{
				calibrationDocument.PropertyChanged -=
					CalibrationDocument_PropertyChanged;

				// The field is cleared directly rather than through the property, so the view's
				// document is cleared separately below.
				calibrationDocument = null;
			}

			UninitializeDevices();
			UninitializeDeviceViewModels();
			laserHelper.Uninitialize();

			specimenPreparationStep = null;
			filtersetSelectionStep = null;
			intensityAndLocalizationStep = null;
			bertrandLensStep = null;
			cameraROIStep = null;
			executeCalibration = null;
			editOffsetStep = null;

			if ( calibrationView != null )
			{
				// Important note:
				// It is needed to remove a possible calibration document,
				// because the calibration document is currently edited by
				// this wizard. This would lead to a problem when there is more than
				// one WizardManager instance simultaneously.
				calibrationView.CalibrationDocument = null;
				calibrationView.Dispose();
				calibrationView = null;
			}
		}

		/// <summary>
		/// Releases the context from the allocator, then disposes it; nulling the field makes later
		/// calls do nothing.
		/// </summary>
		private void ReleaseHardwareContext()
		{
			if ( hardwareContext != null )
			{
				HardwareAllocator.Instance.Release( hardwareContext );
				hardwareContext.Dispose();
				hardwareContext = null;
			}
		}

		/// <summary>
		/// Disconnects every device that was created, including the camera copy made for this
		/// wizard.
		/// </summary>
		private void UninitializeDevices()
		{
			DisconnectDevice( tirfSlider );
			DisconnectDevice( objectiveChanger );
			DisconnectDevice( reflectorChanger );
			DisconnectDevice( stage );
			DisconnectDevice( focus );
			DisconnectDevice( camera );
		}

		private void UninitializeDeviceViewModels()
		{
			DisposeDeviceViewModel( reflectorViewModel );
			DisposeDeviceViewModel( cameraViewModel );
			DisposeDeviceViewModel( stageViewModel );
			DisposeDeviceViewModel( focusViewModel );
			DisposeDeviceViewModel( stageAndFocusViewModel );
			DisposeDeviceViewModel( tirfSliderViewModel );

			reflectorViewModel = null;
			cameraViewModel = null;
			stageViewModel = null;
			focusViewModel = null;
			stageAndFocusViewModel = null;
		}

		/// <summary>
		/// The current changer item must be an objective configuration that carries the Tirf
		/// feature flag; otherwise it throws, and InitializeHardware wraps the message.
		/// </summary>
		private void CheckCurrentObjective()
		{
			string errorText = string.Empty;
			ObjectiveConfiguration objectiveConfiguration = ObjectiveChanger.CurrentChangerItem as ObjectiveConfiguration;

			if ( objectiveConfiguration == null )
			{
				throw new InvalidOperationException( "The current objective position could not be evaluated." );
			}

			if ( !objectiveConfiguration.Features.HasFlag( ObjectiveFeatureTypes.Tirf ) )
			{
				errorText = Localizer.Instance.GetString(
					"TIRFControl_ExceptText_ObjectiveWithoutTIRFFeature",
					"The current objective does not have the TIRF feature. Please select an objective which is TIRF capable." );

				throw new InvalidOperationException( errorText );
			}
		}

		/// <summary>
		/// Gets the camera mounted to the TIRF camera adapter, i.e. searches in the device manager.
		/// Note: It is not possible to use the active camera, because there are 2 camera adapter
		/// which have a camera beneath. Perhaps the wrong one is taken!
		/// </summary>
		/// <returns>The camera which is mounted to the TIRF camera adapter.</returns>
		private Camera GetCameraMountedToTIRFAdapter()
		{
			// Looks for every device whose configuration matches one of the two TIRF adapter
			// names. With a single adapter, its camera is taken. With several, the adapter whose
			// first imaging successor is the active camera wins, and otherwise the first adapter
			// found is used. The result is always a new, separately connected camera instance, or
			// null when the chosen successor is not a camera.
			Camera cameraCopy = null;

			// First, we need to find the TIRF camera adapter itself.
			// There are 2 TIRF camera adapter available. One is a MTB device "CameraAdapter.1xTIRF"
			// (with LEAP option), the other is a TFT device "CameraAdapterCSU.1xTIRF".
			// Both needs to be collected, because we do not know exactly which one is installed.
			List<CameraAdapter> tirfCameraAdapters = new List<CameraAdapter>();
			Device newDevice;
			string configName;

			// Every device is resolved through the primary location of its component id.
			foreach ( ComponentId newComponentId in Microscope.Instance.DeviceIds )
			{
				newDevice = Microscope.Instance.GetDeviceByLocation( newComponentId.Primary );
				configName = newDevice.Configuration.UniqueName;

				if ( configName == "CameraAdapter.1xTIRF" ||
					configName == "CameraAdapterCSU.1xTIRF" )
				{
					tirfCameraAdapters.Add( newDevice as CameraAdapter );
				}
			}

			if ( tirfCameraAdapters.Count == 0 )
			{
				throw new InvalidOperationException( "A TIRF camera adapter could not be found. Please check your hardware configuration in the MTB." );
			}

			log.DebugFormat( "GetCameraMountedToTIRFAdapter(): Found {0} TIRF camera adapter.", tirfCameraAdapters.Count );

			Camera activeSuccessor;
			try
			{
				Camera newCamera = null;

				// With two adapters where the active camera sits behind the second, the loop picks
				// the second adapter's camera; when there is no match, newCamera stays null and
				// the fallback below applies.
				if ( tirfCameraAdapters.Count > 1 )
				{
					// Get the active camera from the DeviceManager
					if ( !( AcquisitionDeviceManager.Instance.ActiveImagingDevice is Camera ) )
					{
						throw new InvalidOperationException( "Device must be a Camera" );
					}

					Camera activeCamera = AcquisitionDeviceManager.Instance.ActiveImagingDevice as Camera;
					if ( activeCamera != null )
					{
						foreach ( CameraAdapter cameraAdapter in tirfCameraAdapters )
						{
							activeSuccessor =
								cameraAdapter.GetLightPath( LightPathType.Observation ).Successors[ 0 ] as Camera;

							if ( ( activeSuccessor != null ) &&
								activeSuccessor.ComponentId.Equals( activeCamera.ComponentId ) )
							{
								if ( log.IsDebugEnabled )
								{
									log.DebugFormat(
										"GetCameraMountedToTIRFAdapter(): Taking the camera which is the active one from the adapter: Name = {0}, ComponentId = {1}",
										cameraAdapter.Name, cameraAdapter.ComponentId );
								}

								newCamera = activeSuccessor;
								break;
							}
						}
					}
				}

				if ( newCamera == null )
				{
					// Use simply the camera which is attached to the first found adapter.
					CameraAdapter tirfCameraAdapter = tirfCameraAdapters[ 0 ];

					if ( log.IsDebugEnabled )
					{
						log.DebugFormat(
							"GetCameraMountedToTIRFAdapter(): Taking the camera from the first found adapter: Name = {0}, ComponentId = {1}",
							tirfCameraAdapter.Name, tirfCameraAdapter.ComponentId );
					}

					newCamera = tirfCameraAdapter.GetLightPath( LightPathType.Observation ).Successors[ 0 ] as Camera;
				}

				// A new instance built from the same component id is connected and returned in
				// place of the found device.
				if ( newCamera != null )
				{
					// Create a copy of the device, otherwise the GUI will not be possible to start.
					// The created camera copy is used for streaming etc.
					cameraCopy = new Camera( newCamera.ComponentId );
					cameraCopy.ConnectComplete();

					if ( log.IsDebugEnabled )
					{
						log.DebugFormat(
							"GetCameraMountedToTIRFAdapter(): Found and connected the camera on a TIRF camera adapter: Name = {0}, ComponentId = {1}",
							cameraCopy.Name, cameraCopy.ComponentId );
					}
				}
			}
			catch ( Exception ex )
			{
				// Any failure during selection, including a missing imaging successor, is rethrown
				// with a message that points to the hardware configuration.
				throw new InvalidOperationException( "Could not get the camera which is mounted to a TIRF camera adapter. Please check your hardware configuration in the MTB.", ex );
			}

			return cameraCopy;
		}

		#endregion
	}
}
