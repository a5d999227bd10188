/*
 * Binds an autofocus settings panel to the focus setup of the experiment's current acquisition
 * block and to a live focus drive. Setting the owner pulls in the active hardware experiment. Its
 * focus setup supplies the three parameter objects and the focus strategy that this model listens
 * to, and their changes are routed through OnObservedObjectPropertyChanged to the handlers below.
 * A nested helper caches the depth of focus in the software parameters and recomputes it lazily
 * after invalidation; that value drives Stepsize, the automatic relative range and the step-size
 * error text. Writes made during construction and during depth-of-focus updates are bracketed by
 * named modification blockers on the hardware experiment.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing;

#endregion

namespace Zenlelio.Micro.Acquisition.ViewModels
{
	/// <summary>
	/// Represents the viewmodel that is used by the ExperimentAutofocusControl.
	/// </summary>
	public class ExperimentAutofocusViewModel : ExtendedViewModelBase
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of <see cref="ExperimentAutofocusViewModel"/>.
		/// </summary>
		/// <param name="owner">The owner of this sub view model.</param>
		public ExperimentAutofocusViewModel(TransactedExperimentViewModel owner)
		{
			// Init
			// Through HardwareExperiment this also loads the setups and resolves the
			// reference-channel camera of the active experiment.
			this.OwnerViewModel = owner;

			// The focus handlers are attached before ConnectComplete, so any property,
			// configuration or status events raised while connecting already reach this view
			// model.
			focus = new Focus();
			focus.PropertyChanged += FocusPropertyChanged;
			focus.ConfigurationChanged += FocusConfigurationChanged;
			focus.ActualParameterStatusChanged += FocusActualParameterStatusChanged;
			focus.ConnectComplete();

			// Autofocus PropertyChanged goes to two handlers: FocusPropertyChanged and
			// AutofocusPropertyChanged. The second one refreshes the relative limits once a run
			// has ended.
			autofocus = new Autofocus();
			autofocus.PropertyChanged += FocusPropertyChanged;
			autofocus.ConnectComplete();
			autofocus.PropertyChanged += AutofocusPropertyChanged;

			DeviceManager.Instance.MicroscopeInitializationStateChanged += DeviceManager_MicroscopeInitializationStateChanged;

			// Reads the stand orientation now if the microscope is already initialized; otherwise
			// DeviceManager_MicroscopeInitializationStateChanged supplies it later. The
			// orientation decides the sign that DoBacklashCorrection stores.
			if (Microscope.Instance != null && DeviceManager.Instance.IsMicroscopeInitialized)
			{
				this.isMicroscopeInverted = Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.Inverted);
				this.OnPropertyChanged("IsMicroscopeInverted");
			}

			// The getter falls back to a default parameter object, so this block always runs. The
			// finally removes the named blocker even if one of the writes throws.
			if (SoftwareAutofocusSetup != null)
			{
				try
				{
					this.DeactivateExperimentModification("ExperimentAutofocusViewModel.Constructor");

					// Forces the sharpness set to "Best" unless it is already "Best" or "Basic".
					// It then enables channel information and the acquisition ROI and resets the
					// autofocus region to the whole rectangle.
					this.CheckActiveSharpnessMeasureSet();

					this.SoftwareAutofocusSetup.UseChannelInformation = true;
					this.SoftwareAutofocusSetup.UseAcquisitionROI = true;
					this.MaximizeFrame();
				}
				finally
				{
					this.ActivateExperimentModification("ExperimentAutofocusViewModel.Constructor");
				}
			}

			try
			{
				this.DeactivateExperimentModification("ExperimentAutofocusViewModel.Constructor");

				// The helper is created last, inside its own blocker, because its constructor
				// writes an initial depth of focus of 1 into the software parameters. Until this
				// line runs the helper is null, which is why OnSetupChanged and
				// OnHardwareExperimentChanged check it.
				this.depthOfFocusHelper = new DepthOfFocusHelper(this);
			}
			finally
			{
				this.ActivateExperimentModification("ExperimentAutofocusViewModel.Constructor");
			}
		}

		#endregion


		#region ViewModel Interface

		/// <summary>
		/// Moves the observed-object subscription from the old owner to the new one. It then
		/// reloads HardwareExperiment from the static active experiment rather than from the owner
		/// passed in.
		/// </summary>
		public ExtendedViewModelBase OwnerViewModel
		{
			get { return this.ownerViewModel; }
			set
			{
				if (this.ownerViewModel != null)
				{
					this.StopListening(this.ownerViewModel);
				}

				this.ownerViewModel = value;

				if (this.ownerViewModel != null)
				{
					this.StartListening(this.ownerViewModel);
				}

				this.OnOwnerViewModelChanged();

				this.OnPropertyChanged("OwnerViewModel");
			}
		}

		/// <summary>
		/// Order matters here. The old experiment's handler is removed and
		/// OnHardwareExperimentChanging runs while the field still holds the old experiment, so it
		/// can stop listening to the old strategy. Only after the assignment does
		/// OnHardwareExperimentChanged load the new block's setups.
		/// </summary>
		public HardwareExperiment HardwareExperiment
		{
			get { return this.hardwareExperiment; }
			set
			{
				if (this.hardwareExperiment != null)
				{
					this.hardwareExperiment.PropertyChanged -= this.HardwareExperiment_PropertyChanged;
				}

				this.OnHardwareExperimentChanging();

				this.hardwareExperiment = value;

				if (this.hardwareExperiment != null)
				{
					this.hardwareExperiment.PropertyChanged += this.HardwareExperiment_PropertyChanged;
				}

				this.OnHardwareExperimentChanged();

				this.OnPropertyChanged("HardwareExperiment");
			}
		}

		/// <summary>
		/// The getter never returns null: a missing setup is replaced by a lazily created default
		/// instance, which the setter also uses when given null, after a warning. On a real change
		/// the setter moves listening to the new object, runs OnSetupChanged and raises "Setup".
		/// The hardware and software setups below follow the same pattern.
		/// </summary>
		public AutofocusParameters AutofocusSetup
		{
			get
			{
				if (this.autofocusSetup == null)
				{
					this.autofocusSetup = this.fallbackAutofocusSetup.Value;
				}
				return this.autofocusSetup;
			}

			set
			{
				if (value == null)
				{
					Log.Warn("AutofocusSetup-set: Using autofocus fallback setup.");
				}

				var newAutofocusSetup = value ?? this.fallbackAutofocusSetup.Value;
				if (this.autofocusSetup != newAutofocusSetup)
				{
					this.StopListening(this.autofocusSetup);

					this.autofocusSetup = newAutofocusSetup;

					this.StartListening(this.autofocusSetup);

					this.OnSetupChanged();

					this.OnPropertyChanged("Setup");
				}
			}
		}

		public HardwareAutofocusParameters HardwareAutofocusSetup
		{
			get
			{
				if (this.hardwareAutofocusSetup == null)
				{
					this.hardwareAutofocusSetup = this.fallbackHardwareAutofocusSetup.Value;
				}
				return this.hardwareAutofocusSetup;
			}

			set
			{
				if (value == null)
				{
					Log.Warn("HardwareAutofocusSetup-set: Using hardware autofocus fallback setup.");
				}

				var newHardwareAutofocusSetup = value ?? this.fallbackHardwareAutofocusSetup.Value;
				if (this.hardwareAutofocusSetup != newHardwareAutofocusSetup)
				{
					this.StopListening(this.hardwareAutofocusSetup);

					this.hardwareAutofocusSetup = newHardwareAutofocusSetup;

					this.StartListening(this.hardwareAutofocusSetup);

					this.OnSetupChanged();

					this.OnPropertyChanged("Setup");
				}
			}
		}

		/// <summary>
		/// Most properties below read and write this object directly, so replacing it re-targets
		/// all of them at once.
		/// </summary>
		public SoftwareAutofocusParameters SoftwareAutofocusSetup
		{
			get
			{
				if (this.softwareAutofocusSetup == null)
				{
					this.softwareAutofocusSetup = this.fallbackSoftwareAutofocusSetup.Value;
				}
				return this.softwareAutofocusSetup;
			}

			set
			{
				if (value == null)
				{
					Log.Warn("SoftwareAutofocusSetup-set: Using software autofocus fallback setup.");
				}

				var newSoftwareAutofocusSetup = value ?? this.fallbackSoftwareAutofocusSetup.Value;
				if (this.softwareAutofocusSetup != newSoftwareAutofocusSetup)
				{
					this.StopListening(this.softwareAutofocusSetup);

					this.softwareAutofocusSetup = newSoftwareAutofocusSetup;

					this.StartListening(this.softwareAutofocusSetup);

					this.OnSetupChanged();

					this.OnPropertyChanged("Setup");
				}
			}
		}

		/// <summary>
		/// Holds the localized step-size failure text written by the depth-of-focus helper. It is
		/// null after a successful update, and notification is raised only when the text actually
		/// differs.
		/// </summary>
		public string StepsizeErrorMessage
		{
			get { return this.depthOfFocusError; }
			private set
			{
				var oldValue = this.StepsizeErrorMessage;
				var newValue = value;
				if (oldValue != newValue)
				{
					this.depthOfFocusError = newValue;

					this.OnPropertyChanged("StepsizeErrorMessage");
				}
			}
		}

		/// <summary>
		/// Gets or sets the FixedUpperLimit.
		/// </summary>
		public double FixedUpperLimit
		{
			get { return this.SoftwareAutofocusSetup.UpperLimit; }
			// A fixed limit also feeds AbsoluteSearchRange and UpperLimit, so both are notified
			// with it.
			set
			{
				if (this.SoftwareAutofocusSetup.UpperLimit != value)
				{
					this.SoftwareAutofocusSetup.UpperLimit = value;
					
					this.OnPropertyChanged("AbsoluteSearchRange");
					this.OnPropertyChanged("UpperLimit");
					this.OnPropertyChanged("FixedUpperLimit");
				}
			}
		}

		/// <summary>
		/// Gets or sets the FixedLowerLimit.
		/// </summary>
		public double FixedLowerLimit
		{
			get { return this.SoftwareAutofocusSetup.LowerLimit; }
			// Notifies AbsoluteSearchRange and LowerLimit along with the fixed lower limit for the
			// same reason.
			set
			{
				if (this.SoftwareAutofocusSetup.LowerLimit != value)
				{
					this.SoftwareAutofocusSetup.LowerLimit = value;
					
					this.OnPropertyChanged("AbsoluteSearchRange");
					this.OnPropertyChanged("LowerLimit");
					this.OnPropertyChanged("FixedLowerLimit");
				}
			}
		}

	    /// <summary>
		/// Gets or sets the RelativeSearchRange.
		/// </summary>
		public double RelativeSearchRange
		{
			// Reading DepthOfFocus first lets a pending helper update run. In automatic-range mode
			// that update can rewrite RelativeSearchRange from the new depth of focus before the
			// value is returned.
			get
			{
				// ReSharper disable once UnusedVariable

				var dof = this.depthOfFocusHelper.DepthOfFocus;
				return this.SoftwareAutofocusSetup.RelativeSearchRange;
			}
			set
			{
				// Changing the range moves both relative limits and, in relative mode, the
				// effective limits, so all of them are notified.
				if (this.SoftwareAutofocusSetup.RelativeSearchRange != value)
				{
					this.SoftwareAutofocusSetup.RelativeSearchRange = value;
					
					this.OnPropertyChanged("RelativeSearchRange");
					this.OnPropertyChanged("RelativeLowerLimit");
					this.OnPropertyChanged("RelativeUpperLimit");
					this.OnPropertyChanged("LowerLimit");
					this.OnPropertyChanged("UpperLimit");
				}
			}
		}

		/// <summary>
		/// Gets or sets the UseAcquisitionROI.
		/// </summary>
		public bool UseAcquisitionROI
		{
			get
			{
				return this.SoftwareAutofocusSetup.UseAcquisitionROI;
			}
			set
			{
				if (this.SoftwareAutofocusSetup.UseAcquisitionROI != value)
				{
					this.SoftwareAutofocusSetup.UseAcquisitionROI = value;
					this.OnPropertyChanged("UseAcquisitionROI");
				}
			}
		}

		/// <summary>
		/// Gets the DepthOfFocus.
		/// </summary>
		public double DepthOfFocus
		{
			// The helper read is wrapped in a blocker because a stale cache makes the helper write
			// a new depth of focus, and possibly a new relative range, into the software
			// parameters.
			get
			{
				double depthOfFocus = 0;

				try
				{
					this.DeactivateExperimentModification("ExperimentAutofocusViewModel.DepthOfFocusGetter");

					depthOfFocus = this.depthOfFocusHelper.DepthOfFocus;
				}
				finally
				{
					this.ActivateExperimentModification("ExperimentAutofocusViewModel.DepthOfFocusGetter");
				}
				return depthOfFocus;
			}
		}

		/// <summary>
		/// Gets or sets the SearchStrategy.
		/// </summary>
		public SearchStrategy SearchStrategy
		{
			get { return this.SoftwareAutofocusSetup.SearchStrategy; }
			set
			{
				if (this.SoftwareAutofocusSetup.SearchStrategy != value)
				{
					this.SoftwareAutofocusSetup.SearchStrategy = value;
					
					this.OnPropertyChanged("SearchStrategy");
				}
			}
		}

		/// <summary>
		/// Gets or sets the DoBacklashCorrection.
		/// </summary>
		public bool DoBacklashCorrection
		{
			// The stored value is an integer: 0 when off, 1 on an inverted stand and -1 otherwise,
			// and any nonzero value reads as true. The sign is fixed when the property is set, so
			// a later change of IsMicroscopeInverted leaves a stored value as it is until this is
			// set again.
			get { return this.SoftwareAutofocusSetup.DoBacklashCorrection != 0; }
			set
			{
				if (value)
				{
					if (this.IsMicroscopeInverted)
					{
						this.SoftwareAutofocusSetup.DoBacklashCorrection = Direction.PositiveDirection;
					}
					else
					{
						this.SoftwareAutofocusSetup.DoBacklashCorrection = Direction.NegativeDirection;
					}
				}
				else
				{
					this.SoftwareAutofocusSetup.DoBacklashCorrection = 0;
				}
				this.OnPropertyChanged("DoBacklashCorrection");
			}
		}

		/// <summary>
		/// Gets or sets the SharpnessMeasureSet.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">Thrown if value is null</exception>
		public AutofocusSharpnessMeasureSet SharpnessMeasureSet
		{
			get { return this.SoftwareAutofocusSetup.SharpnessMeasureSet; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				// Null throws before any comparison. The set is written only when its name or its
				// measure-list reference differs; for example, a new instance with the same name
				// and the same list object leaves the stored set unchanged.
				var oldSharpnessMeasureSet = this.SharpnessMeasureSet;
				var newSharpnessMeasureSet = value;
				if (oldSharpnessMeasureSet != newSharpnessMeasureSet)
				{
					if (oldSharpnessMeasureSet.Name != newSharpnessMeasureSet.Name || oldSharpnessMeasureSet.SharpnessMeasureList != newSharpnessMeasureSet.SharpnessMeasureList)
					{
						this.SoftwareAutofocusSetup.SharpnessMeasureSet = newSharpnessMeasureSet;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the DoBleachingCorrection.
		/// </summary>
		public bool DoBleachingCorrection
		{
			get { return this.SoftwareAutofocusSetup.DoBleachingCorrection; }
			set
			{
				this.SoftwareAutofocusSetup.DoBleachingCorrection = value;
			}
		}

		/// <summary>
		/// Gets or sets the AutofocusRegion.
		/// </summary>
		public Rect AutofocusRegion
		{
			get { return this.SoftwareAutofocusSetup.AutofocusRegion; }
			set
			{
				if (this.SoftwareAutofocusSetup.AutofocusRegion != value)
				{
					this.SoftwareAutofocusSetup.AutofocusRegion = value;
					this.OnPropertyChanged("AutofocusRegion");
				}
			}
		}

		/// <summary>
		/// Gets or sets the SearchRangeType.
		/// </summary>
		public SearchRangeType SearchRangeType
		{
			get { return this.SoftwareAutofocusSetup.SearchRangeType; }
			set
			{
				if (this.SoftwareAutofocusSetup.SearchRangeType != value)
				{
					this.SoftwareAutofocusSetup.SearchRangeType = value;
					
					this.OnPropertyChanged("SearchRangeType");
					this.OnPropertyChanged("LowerLimit");
					this.OnPropertyChanged("UpperLimit");
				}
			}
		}

		public double Stepsize
		{
			// Computed from the predefined step choice and the current depth of focus, so it
			// changes whenever the helper invalidates. Reading it may itself trigger a
			// depth-of-focus update.
			get { return AutofocusConfigurator.GetStepSize(this.PredefinedStepsize, this.DepthOfFocus); }
		}

		/// <summary>
		/// Gets or sets the PredefinedStepsize.
		/// </summary>
		public PredefinedStepsizes PredefinedStepsize
		{
			get { return this.SoftwareAutofocusSetup.PredefinedStepsize; }
			set
			{
				if (this.SoftwareAutofocusSetup.PredefinedStepsize != value)
				{
					this.SoftwareAutofocusSetup.PredefinedStepsize = value;
					
					this.OnPropertyChanged("PredefinedStepsize");
					// Stepsize is notified together with the choice because it is computed from
					// it.
					this.OnPropertyChanged("Stepsize");
				}

			}
		}

		/// <summary>
		/// Gets or sets the SelectedSharpnessMeasureMethod.
		/// </summary>
		public SharpnessMeasureMethod SelectedSharpnessMeasureMethod
		{
			get { return this.SoftwareAutofocusSetup.SelectedSharpnessMeasureMethod; }
			set
			{
				if (this.SoftwareAutofocusSetup.SelectedSharpnessMeasureMethod != value)
				{
					this.SoftwareAutofocusSetup.SelectedSharpnessMeasureMethod = value;
					this.OnPropertyChanged("SelectedSharpnessMeasureMethod");
				}
			}
		}

		public double UpperLimit
		{
			get
			{
				// Absolute mode uses the stored fixed limits; relative mode centres the range on
				// the live focus position.
				return this.SearchRangeType == SearchRangeType.Absolute ? this.FixedUpperLimit : this.RelativeUpperLimit;
			}
		}

		public double LowerLimit
		{
			get
			{
				return this.SearchRangeType == SearchRangeType.Absolute ? this.FixedLowerLimit : this.RelativeLowerLimit;
			}
		}

		public double RelativeLowerLimit
		{
			get
			{
				// For example, an actual position of 200 with a relative range of 15 gives limits
				// of 192.5 and 207.5. These move with the drive and are re-notified from the focus
				// handlers.
				return this.FocusActualPosition - this.RelativeSearchRange / 2;
			}
		}

		public double RelativeUpperLimit
		{
			get
			{
				return this.FocusActualPosition + this.RelativeSearchRange / 2;
			}
		}

		public double AbsoluteSearchRange
		{
			get
			{
				// Plain difference of the two fixed limits, which SetFirst and SetLast set
				// independently of each other.
				return this.FixedUpperLimit - this.FixedLowerLimit;
			}
		}

		/// <summary>
		/// Gets or sets the ActiveSharpnessMeasureSet.
		/// </summary>
		public string ActiveSharpnessMeasureSet
		{
			get { return this.SharpnessMeasureSet.Name; }
			set
			{
				var oldValue = this.ActiveSharpnessMeasureSet;
				var newValue = value;
				if (oldValue != newValue)
				{
					// The configurator returns null for names it does not know, and such names are
					// ignored, leaving the current set in place.
					var sharpnessMeasureSet = AutofocusConfigurator.GetSharpnessMeasureSetOrNull(newValue);
					if (sharpnessMeasureSet != null)
					{
						this.SharpnessMeasureSet = sharpnessMeasureSet;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the ScoreType.
		/// </summary>
		public ScoreType ScoreType
		{
			// Kept only in this view model rather than in the software parameters, and it defaults
			// to MaximumCurvature.
			get { return this.scoreType; }
			set { this.scoreType = value; }
		}

		/// <summary>
		/// Gets or sets the IsAutomaticRange.
		/// </summary>
		public bool IsAutomaticRange
		{
			get { return this.SoftwareAutofocusSetup.IsAutomaticRange; }
			set
			{
				if (this.SoftwareAutofocusSetup.IsAutomaticRange != value)
				{
					// When automatic range is switched on, the range is first recomputed as
					// RelativeSearchRangeSize times the depth of focus, for example 10 × 1.5 = 15.
					// The flag is still false while DepthOfFocus is read here, so a helper update
					// triggered by that read does not also rewrite the range.
					if (value)
					{
						this.RelativeSearchRange = this.AutofocusConfigurator.RelativeSearchRangeSize * this.DepthOfFocus;
					}
					this.SoftwareAutofocusSetup.IsAutomaticRange = value;
					this.OnPropertyChanged("IsAutomaticRange");
				}
			}
		}

		/// <summary>
		/// Gets or sets IsPreviewMode.
		/// </summary>
		public bool IsPreviewMode
		{
			get { return this.isPreviewMode; }
			set
			{
				if (this.isPreviewMode != value)
				{
					this.isPreviewMode = value;
					this.OnPropertyChanged("IsPreviewMode");
				}
			}
		}

		public bool ShowRangeTypeSelection
		{
			get { return this.showRangeTypeSelection; }
			set
			{
				if (this.showRangeTypeSelection != value)
				{
					this.showRangeTypeSelection = value;
					this.OnPropertyChanged("ShowRangeTypeSelection");
				}
			}
		}

		public bool ShowAutomaticRange
		{
			get { return this.showAutomaticRange; }
			set
			{
				if (this.showAutomaticRange != value)
				{
					this.showAutomaticRange = value;
					this.OnPropertyChanged("ShowAutomaticRange");
				}
			}
		}

		public bool ShowAutoFocusROIControls
		{
			get { return this.showAutoFocusROIControls; }
			set
			{
				if (this.showAutoFocusROIControls != value)
				{
					this.showAutoFocusROIControls = value;
					this.OnPropertyChanged("ShowAutoFocusROIControls");
				}
			}
		}
		public double FocusSpeedMagnitude
		{
			get { return this.focusSpeedMagnitude; }
			set
			{
				if (this.focusSpeedMagnitude != value)
				{
					this.focusSpeedMagnitude = value;
					// For example, a magnitude of 0.5 with a depth-of-field dependent speed of 2
					// gives 0.5 × 2 × 50 = 50. The speed is stored on the focus object either way
					// but only applied to the device while it is connected.
					this.focus.Speed = this.focusSpeedMagnitude * this.focus.DepthOfFieldDependentSpeed * 50;
					if (this.focus.IsConnected)
					{
						this.focus.Apply();
					}
				}
			}
		}

		public double FocusPosition
		{
			get { return this.focus.Position; }
			set
			{
				// As with the speed, the new target is stored on the focus object but only applied
				// while the drive is connected.
				if (this.focus.Position != value)
				{
					this.focus.Position = value;
					if (this.focus.IsConnected)
					{
						this.focus.Apply();
					}
				}
			}
		}

		public double FocusActualPosition
		{
			get
			{
				return this.focus.ActualPosition;
			}
		}

		public double FocusMinPosition
		{
			get { return this.focus.Configuration.MinPosition; }
		}

		public double FocusMaxPosition
		{
			get { return this.focus.Configuration.MaxPosition; }
		}

		public Camera Camera
		{
			get { return camera; }
			set
			{
				if (camera != value)
				{
					this.camera = value;
					this.OnPropertyChanged("Camera");
				}
			}
		}

		public BitmapSource OverviewBitmapSource
		{
			get
			{
				if (this.Camera == null)
				{
					// With no camera, a 1×1 black-and-white image with a single zero byte and a
					// stride of 1 is returned, so bindings always receive a bitmap. Freeze makes
					// it unchangeable and usable from any thread.
					var dummyOverviewBitmapSource = BitmapSource.Create(1, 1, 96, 96, System.Windows.Media.PixelFormats.BlackWhite, null, new byte[] { 0 }, 1);
					dummyOverviewBitmapSource.Freeze();
					return dummyOverviewBitmapSource;
				}
				return this.Camera.OverviewBitmapSource;
			}
		}

		public ObservableCollection<string> PredefinedFrameSizes
		{
			get
			{
				// A new collection is built on every read.
				return new ObservableCollection<string>
				{
					"Full image",
					"Center half",
					"Center quarter"
				};
			}
		}

		public AutofocusConfigurator AutofocusConfigurator
		{
			get
			{
				// Created on first use and kept for the life of the view model. OnSetupChanged
				// resets it and adds the current sharpness set.
				if (autofocusConfigurator == null)
				{
					autofocusConfigurator = new AutofocusConfigurator();
				}
				return autofocusConfigurator;
			}
		}

		public Size MaxFrameSize
		{
			get
			{
				// Returns an empty size when no camera has been resolved.
				return this.Camera == null ? new Size() : this.Camera.MaxFrameSize;
			}
		}

		public bool IsInitialized
		{
			get { return this.isInitialized; }
			private set
			{
				if (this.isInitialized != value)
				{
					this.isInitialized = value;
					this.OnPropertyChanged("IsInitialized");
				}
			}
		}

		public bool IsMicroscopeInverted
		{
			get { return this.isMicroscopeInverted; }
			set
			{
				if (this.isMicroscopeInverted != value)
				{
					this.isMicroscopeInverted = value;
					this.OnPropertyChanged("IsMicroscopeInverted");
				}
			}
		}

		public AutofocusMethodSelection CurrentAutofocusMethodSelection
		{
			get
			{
				// Returns the shared singleton, not state tied to this experiment.
				return AutofocusMethodSelection.Instance;
			}
		}
		#endregion

		#region Methods

		public void SetOptimalZDistance()
		{
			// Only marks the cached depth of focus stale; the new value is computed on the next
			// read.
			this.depthOfFocusHelper.InvalidateDepthOfFocus();
		}

		public void UpdateOptimalDistance()
		{
			// Same effect as SetOptimalZDistance: marks the depth of focus stale for the next
			// read.
			this.depthOfFocusHelper.InvalidateDepthOfFocus();
		}

		public void GoFirstPreviewStart()
		{

		}

		public void GoFirstPreviewStop()
		{

		}

		public void GoLastPreviewStart()
		{

		}

		public void GoLastPreviewStop()
		{

		}

		public void GoLast()
		{
			// The drive moves only in absolute mode. In relative mode the limits are centred on
			// the actual position, so GoLast and GoFirst leave the drive where it is.
			if (this.SearchRangeType == SearchRangeType.Absolute)
			{
				this.FocusPosition = this.UpperLimit;
			}
		}

		public void GoCenter()
		{
			// Midpoint of the effective range; for example, limits of 100 and 140 give 120. In
			// relative mode this midpoint equals the current actual position.
			this.FocusPosition = (this.UpperLimit - this.LowerLimit) / 2 + this.LowerLimit;
		}

		public void GoFirst()
		{
			if (this.SearchRangeType == SearchRangeType.Absolute)
			{
				this.FocusPosition = this.LowerLimit;
			}
		}

		public void SetLast()
		{
			// Captures the drive's actual position, not its target, as the fixed limit.
			this.FixedUpperLimit = this.focus.ActualPosition;
		}

		public void SetFirst()
		{
			this.FixedLowerLimit = this.focus.ActualPosition;
		}

		public void MaximizeFrame()
		{
			// Resets the region to the rectangle (0, 0, 1, 1); the constructor calls this.
			this.AutofocusRegion = new Rect(0, 0, 1, 1);
		}

		public void RefreshOverviewFrame()
		{
			if (this.Camera != null)
			{
				var refreshOverviewFrameFunction = this.Camera.RefreshOverviewFrame();
				// Starts the refresh without waiting for it to finish.
				refreshOverviewFrameFunction.ExecuteAsync();
			}
		}

		/// <summary>
		/// Updates the Camera depending on the <see cref="HardwareExperiment"/> and the <see cref="SoftwareAutofocusSetup"/> that are currently used.
		/// </summary>
		public void UpdateCamera()
		{
			if (this.camera != null)
			{
				// The old camera's handler is removed first, so a replaced camera no longer
				// forwards its property changes here.
				this.camera.PropertyChanged -= this.CameraPropertyChanged;
			}

			this.camera = null;

			if (this.HardwareExperiment == null)
			{
				this.OnCameraChanged();
				return;
			}

			var acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
			if (acquisitionBlock == null)
			{
				this.OnCameraChanged();
				return;
			}

			// The camera id comes from the reference channel's data-grabber setup, and only when
			// that setup is a CameraFrameSetup.
			ComponentId cameraId = null;
			var referenceChannel = GetReferenceChannel(acquisitionBlock);
			if (referenceChannel != null)
			{
				var cameraDataGrabberSetup = referenceChannel.DataGrabberSetup as CameraFrameSetup;
				if (cameraDataGrabberSetup != null)
				{
					cameraId = cameraDataGrabberSetup.SelectedImagingDevice;
				}
			}

			if (!ComponentId.IsNullOrEmpty(cameraId))
			{
				this.camera = DeviceManager.Instance.FindDevice(cameraId) as Camera;
			}

			if (this.camera != null)
			{
				// Removing before adding keeps a single subscription even when the same camera is
				// found again.
				this.camera.PropertyChanged -= this.CameraPropertyChanged;
				this.camera.PropertyChanged += this.CameraPropertyChanged;
			}

			this.OnCameraChanged();
		}

		public void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A newly assigned sharpness set is checked against the allowed names before the bound
			// name is refreshed.
			if (e.PropertyName == "SharpnessMeasureSet")
			{
				this.CheckActiveSharpnessMeasureSet();
				this.OnPropertyChanged("ActiveSharpnessMeasureSet");
			}
			else if (e.PropertyName == "UseAcquisitionROI")
			{
				this.OnPropertyChanged("UseAcquisitionROI");
			}

		}
		#endregion

		#region Internal Methods

		internal void ToggleDebugMode()
		{
			// Flips the flag and reports the new state in the local event log.
			this.SoftwareAutofocusSetup.IsDebugModeEnabled = !this.SoftwareAutofocusSetup.IsDebugModeEnabled;
			var information = "The debug mode for the experiment autofocus is now: " + (this.SoftwareAutofocusSetup.IsDebugModeEnabled ? "On" : "Off");
			LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, information));
		}

		#endregion

		#region Protected Methods

		protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Strategy events are checked first. Only a ReferenceChannelId change on the strategy
			// currently held invalidates the depth of focus, swaps the camera and refreshes the
			// overview frame. Events from AutofocusSetup and HardwareAutofocusSetup are dropped
			// here and not passed to the base class; only unmatched senders reach it.
			var observedFocusStrategySetup = sender as FocusStrategySetup;
			if (observedFocusStrategySetup != null)
			{
				if (e.PropertyName.Equals("ReferenceChannelId", StringComparison.Ordinal) && sender.Equals(this.localFocusStrategySetup))
				{
					this.depthOfFocusHelper.InvalidateDepthOfFocus();
					this.UpdateCamera();
					this.RefreshOverviewFrame();
				}
			}
			else if (sender.Equals(this.AutofocusSetup))
			{
			}
			else if (sender.Equals(this.SoftwareAutofocusSetup))
			{
				this.Setup_PropertyChanged(sender, e);
			}
			else if (sender.Equals(this.HardwareAutofocusSetup))
			{
			}
			else if (sender.Equals(this.ownerViewModel))
			{
				this.OwnerViewModel_PropertyChanged(sender, e);
			}
			else
			{
				base.OnObservedObjectPropertyChanged(sender, e);
			}
		}

		#endregion

		#region Private Methods

		private static ChannelSetup GetReferenceChannel(AcquisitionBlock acquisitionBlock)
		{
			// Returns the first channel, across all tracks in order, whose id matches the focus
			// strategy's ReferenceChannelId. It returns null when the block has no multi-track
			// setup, no focus setup or strategy, or no matching channel.
			var channelSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
			var focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;

			if (channelSetup != null)
			{
				foreach (var track in channelSetup.Tracks)
				{
					foreach (var channel in track.Channels)
					{
						// ReSharper disable once PossibleNullReferenceException
						if (focusSetup != null && (focusSetup.FocusStrategy != null && (channel.ChannelSetupId == focusSetup.FocusStrategy.ReferenceChannelId)))
						{
							return channel;
						}
					}
				}
			}
			return null;
		}

		private void OnCameraChanged()
		{
			this.OnPropertyChanged("Camera");
			this.OnPropertyChanged("MaxFrameSize");
			this.OnPropertyChanged("OverviewBitmapSource");
		}

		private void OwnerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("ActiveExperiment", StringComparison.Ordinal))
			{
				// The explicit cast throws if the active experiment is not a HardwareExperiment. A
				// null value passes through and clears the experiment.
				this.HardwareExperiment = (HardwareExperiment)TransactedExperimentViewModel.ActiveExperiment;
			}
		}

		private void OnOwnerViewModelChanged()
		{
			// The owner itself is not consulted; the static active experiment is used instead.
			this.HardwareExperiment = (HardwareExperiment)TransactedExperimentViewModel.ActiveExperiment;
		}

		private void OnHardwareExperimentChanging()
		{
			if (this.HardwareExperiment != null)
			{
				// HardwareExperiment still returns the old experiment at this point. Listening to
				// the held strategy stops whenever a strategy is held.
				if (this.localFocusStrategySetup != null)
				{
					this.StopListening(this.localFocusStrategySetup);
					this.localFocusStrategySetup = null;
				}
			}
		}

		private void OnHardwareExperimentChanged()
		{
			if (this.HardwareExperiment != null)
			{
				var acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

				if (acquisitionBlock != null)
				{
					// The three setups come from the block's focus setup and are assigned through
					// their setters, each of which runs OnSetupChanged when the value changes.
					var focusSetup = (FocusSetup)acquisitionBlock.GetHelperSetup(typeof(FocusSetup));

					if (focusSetup != null)
					{
						this.AutofocusSetup = focusSetup.AutofocusParameters;
						this.HardwareAutofocusSetup = focusSetup.HardwareAutofocusParameters;
						this.SoftwareAutofocusSetup = focusSetup.SoftwareAutofocusParameters;
						this.localFocusStrategySetup = focusSetup.FocusStrategy;
						this.StartListening(this.localFocusStrategySetup);
					}
				}

			}
			else
			{
				this.AutofocusSetup = this.fallbackAutofocusSetup.Value;
				this.HardwareAutofocusSetup = this.fallbackHardwareAutofocusSetup.Value;
				this.SoftwareAutofocusSetup = this.fallbackSoftwareAutofocusSetup.Value;
			}

			// The helper is null while the constructor is still running. Its provider receives
			// the experiment only if the provider already exists; otherwise it is created
			// later from the owner's current experiment.
			var helper = this.depthOfFocusHelper;
			if (helper != null)
			{
				helper.HardwareExperiment = this.HardwareExperiment;
				helper.InvalidateDepthOfFocus();
			}

			this.UpdateCamera();
		}

		private void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A block change reloads all three setups and moves listening to the new block's
			// strategy. If the new block has no focus setup, the old strategy is still held but no
			// longer listened to.
			if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal))
			{
				var acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
				if (acquisitionBlock != null)
				{
					var focusSetup = (FocusSetup)acquisitionBlock.GetHelperSetup(typeof(FocusSetup));

					if (focusSetup != null)
					{
						this.AutofocusSetup = focusSetup.AutofocusParameters;
						this.HardwareAutofocusSetup = focusSetup.HardwareAutofocusParameters;
						this.SoftwareAutofocusSetup = focusSetup.SoftwareAutofocusParameters;
					}

					if (this.localFocusStrategySetup != null)
					{
						this.StopListening(this.localFocusStrategySetup);
					}

					if (focusSetup != null)
					{
						this.localFocusStrategySetup = focusSetup.FocusStrategy;
						this.StartListening(this.localFocusStrategySetup);
					}
				}

				this.UpdateCamera();
			}
			else if (e.PropertyName.Equals("AutofocusParameters", StringComparison.Ordinal))
			{
				// A replaced parameter set reloads the three setups but keeps the current strategy
				// subscription.
				var acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
				if (acquisitionBlock != null)
				{
					var focusSetup = (FocusSetup)acquisitionBlock.GetHelperSetup(typeof(FocusSetup));

					if (focusSetup != null)
					{
						this.AutofocusSetup = focusSetup.AutofocusParameters;
						this.HardwareAutofocusSetup = focusSetup.HardwareAutofocusParameters;
						this.SoftwareAutofocusSetup = focusSetup.SoftwareAutofocusParameters;
					}
				}
			}
			else if (e.PropertyName.Equals("FocusStrategy", StringComparison.Ordinal))
			{
				// A replaced strategy only swaps the strategy subscription; the setups are left as
				// they are.
				var acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

				if (acquisitionBlock != null)
				{
					if (this.localFocusStrategySetup != null)
					{
						this.StopListening(this.localFocusStrategySetup);
					}

					var focusSetup = (FocusSetup)acquisitionBlock.GetHelperSetup(typeof(FocusSetup));
					if (focusSetup != null)
					{
						this.localFocusStrategySetup = focusSetup.FocusStrategy;
						this.StartListening(this.localFocusStrategySetup);
					}
				}
			}
		}

		private void OnSetupChanged()
		{
			if (this.SoftwareAutofocusSetup != null)
			{
				// The helper is null during construction, so the depth-of-focus invalidation is
				// skipped then.
				var depthOfFocusHelper = this.depthOfFocusHelper;
				if (depthOfFocusHelper != null)
				{
					depthOfFocusHelper.InvalidateDepthOfFocus();
				}

				try
				{
					// Channel information is forced on for every newly assigned software setup,
					// inside a blocker that the finally always removes.
					this.DeactivateExperimentModification("ExperimentAutofocusViewModel.OnSetupChanged");

					this.SoftwareAutofocusSetup.UseChannelInformation = true;
				}
				finally
				{
					this.ActivateExperimentModification("ExperimentAutofocusViewModel.OnSetupChanged");
				}

				// The configurator is rebuilt so that it holds only the current sharpness set.
				this.AutofocusConfigurator.Reset();
				this.AutofocusConfigurator.Add(this.SharpnessMeasureSet);
			}

			if (this.SoftwareAutofocusSetup != null)
			{
				// Re-raises the bindings after a setup swap, since every setup-backed property may
				// now read a different object.
				this.RaiseAllPropertiesChanged();
			}

			this.OnPropertyChanged("ActiveSharpnessMeasureSet");
		}

		private void DeactivateExperimentModification(string blockerId)
		{
			// Paired with ActivateExperimentModification by blocker id. Both do nothing when no
			// experiment is set.
			if (this.hardwareExperiment != null)
			{
				this.hardwareExperiment.AddModificationBlocker(blockerId);
			}
		}

		private void ActivateExperimentModification(string blockerId)
		{
			if (this.hardwareExperiment != null)
			{
				this.hardwareExperiment.RemoveModificationBlocker(blockerId);
			}
		}

		private void CheckActiveSharpnessMeasureSet()
		{
			// Any other name, including one coming from a loaded setup, is replaced by "Best"
			// through the ActiveSharpnessMeasureSet setter. That setter changes nothing if the
			// configurator cannot find "Best".
			if (this.ActiveSharpnessMeasureSet != "Best" && this.ActiveSharpnessMeasureSet != "Basic")
			{
				this.ActiveSharpnessMeasureSet = "Best";
			}
		}

		private void AutofocusPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Relative limits are held still during a run (see FocusPropertyChanged), so they are
			// refreshed once ActualIsRunning turns false.
			if (e.PropertyName.Equals("ActualIsRunning") && !this.autofocus.ActualIsRunning)
			{
				this.AdjustRelativeRangeLimits();
			}
		}

		private void AdjustRelativeRangeLimits()
		{
			this.OnPropertyChanged("RelativeLowerLimit");
			this.OnPropertyChanged("RelativeUpperLimit");
			this.OnPropertyChanged("LowerLimit");
			this.OnPropertyChanged("UpperLimit");
		}

		/// <summary>
		/// Handles the <see cref="PropertyChanged" />-event of the <see cref="Focus" /> .
		/// </summary>
		private void FocusPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A change of the target position is only forwarded to the FocusPosition binding.
			if (e.PropertyName.Equals("Position", StringComparison.Ordinal))
			{
				this.OnPropertyChanged("FocusPosition");
			}
			else if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
			{
				// Resynchronizes when three conditions hold: the parameter found with false is
				// OutOfSync, the one found with true is not at SoftLimit, and the drive is
				// connected.
				var focusPositionParameter = this.focus.FindParameter(
					ComponentIds.Focus, "Position", false);

				var focusActualPositionParameter = this.focus.FindParameter(
					ComponentIds.Focus, "Position", true);

				if (focusPositionParameter != null && focusPositionParameter.Status == ParameterStatus.Pending &&
					focusActualPositionParameter != null && focusActualPositionParameter.Status != ParameterStatus.InternallyChanged &&
					this.focus.IsConnected)
				{
					this.focus.ResynchronizeInternal();
				}

				// Only update range position if we do not require any other logic
				if (autofocus != null)
				{
					// In relative mode the limits follow the actual position. In preview mode or
					// during an autofocus run they are not re-notified, so the shown range stays
					// fixed while the drive moves.
					if (this.SearchRangeType == SearchRangeType.Relative && !this.IsPreviewMode && !this.autofocus.ActualIsRunning)
					{
						this.AdjustRelativeRangeLimits();
					}
				}
				else
				{
					this.AdjustRelativeRangeLimits();
				}

				this.OnPropertyChanged("FocusActualPosition");
			}
		}

		private void FocusActualParameterStatusChanged(object sender, RoutedPropertyChangedEventArgs e)
		{
			var focusActualPositionParameter = this.focus.FindParameter(
				ComponentIds.Focus, "Position", true);

			// Only the status of the parameter found with true is checked here, and
			// resynchronization still needs a connected drive.
			if (focusActualPositionParameter != null && focusActualPositionParameter.Status == ParameterStatus.Pending &&
				this.focus.IsConnected)
			{
				this.focus.ResynchronizeInternal();
			}
		}

		/// <summary>
		/// Handles the <see cref="ConfigurationChanged" />-event of the <see cref="Focus" /> .
		/// </summary>
		private void FocusConfigurationChanged(object sender, EventArgs e)
		{
			// Set diverse properties.
			this.IsInitialized = true;
			// IsInitialized has just been set on the first configuration. All position and range
			// bindings are re-read from the new configuration, including its min and max
			// positions.
			this.OnPropertyChanged("FocusPosition");
			this.OnPropertyChanged("FocusActualPosition");
			this.OnPropertyChanged("FocusMinPosition");
			this.OnPropertyChanged("FocusMaxPosition");
			this.OnPropertyChanged("LowerHardLimit");
			this.OnPropertyChanged("UpperHardLimit");
		}

		private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
		{
			// Written to the field directly so the notification is always raised. With no
			// microscope instance the stand counts as not inverted.
			this.isMicroscopeInverted = Microscope.Instance != null && Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.Inverted);

			this.OnPropertyChanged("IsMicroscopeInverted");
		}

		/// <summary>
		/// Propagates changes to the Camera.
		/// </summary>
		private void CameraPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Forwards the camera's property names unchanged. Bindings here with the same name,
			// such as OverviewBitmapSource or MaxFrameSize, refresh when the camera raises them.
			this.OnPropertyChanged(e.PropertyName);
		}

		#endregion

		#region Fields

		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ExperimentAutofocusViewModel));

		private readonly Focus focus;
		private readonly DepthOfFocusHelper depthOfFocusHelper;
		/// <summary>
		/// Fallback setups are created with their default constructors on first use and then
		/// reused, so assigning null always yields the same default instance.
		/// </summary>
		private readonly Lazy<AutofocusParameters> fallbackAutofocusSetup = new Lazy<AutofocusParameters>();
		private readonly Lazy<HardwareAutofocusParameters> fallbackHardwareAutofocusSetup = new Lazy<HardwareAutofocusParameters>();
		private readonly Lazy<SoftwareAutofocusParameters> fallbackSoftwareAutofocusSetup = new Lazy<SoftwareAutofocusParameters>();
		private ExtendedViewModelBase ownerViewModel;
		private HardwareExperiment hardwareExperiment;
		private AutofocusParameters autofocusSetup;
		private HardwareAutofocusParameters hardwareAutofocusSetup;
		private SoftwareAutofocusParameters softwareAutofocusSetup;
		private ScoreType scoreType = ScoreType.MaximumCurvature;
		private bool isInitialized;
		private bool showRangeTypeSelection = true;
		private bool showAutomaticRange = true;
		private bool showAutoFocusROIControls = true;
		private bool isMicroscopeInverted;
		private AutofocusConfigurator autofocusConfigurator;
		private Camera camera;
		/// <summary>
		/// The strategy of the current block's focus setup. It is kept so it can be unsubscribed
		/// when the block, the strategy or the experiment changes.
		/// </summary>
		private FocusStrategySetup localFocusStrategySetup;
		private bool isPreviewMode;
		private double focusSpeedMagnitude;
		/// <summary>
		/// Backing field of StepsizeErrorMessage.
		/// </summary>
		private string depthOfFocusError;
		private Autofocus autofocus;

		#endregion
		#region Private Class - DepthOfFocusHelper

		/// <summary>
		/// Caches the depth of focus in the software parameters' DepthOfFocus and recomputes it
		/// only after InvalidateDepthOfFocus. It resolves the setup through the owner on every
		/// access, so it follows setup swaps. It creates its optimal-distance provider lazily from
		/// the owner's experiment.
		/// </summary>
		private class DepthOfFocusHelper
		{
			private readonly ExperimentAutofocusViewModel owner;
			
			private ExperimentOptimalDistanceProvider optimalDistanceProvider;
			private bool isDepthOfFocusValid;

			public DepthOfFocusHelper(ExperimentAutofocusViewModel owner)
			{
				this.owner = owner;
				// Initial value, kept until the first successful update.
				this.SoftwareAutofocusSetup.DepthOfFocus = 1;
			}

			public double DepthOfFocus
			{
				get
				{
					if (!this.isDepthOfFocusValid)
					{
						// The recompute can write into the software parameters, so it runs between
						// adding and removing the helper's blocker.
						this.owner.DeactivateExperimentModification("ExperimentAutofocusViewModel.DepthOfFocusHelper");

						this.UpdateDepthOfFocus();

						this.owner.ActivateExperimentModification("ExperimentAutofocusViewModel.DepthOfFocusHelper");
					}
					return this.SoftwareAutofocusSetup.DepthOfFocus;
				}
			}

			public HardwareExperiment HardwareExperiment
			{
				// Reading creates the provider if it does not exist yet, using the owner's current
				// experiment.
				get { return this.OptimalDistanceProvider.HardwareExperiment; }
				set
				{
					// Writes reach only an existing provider; a provider created later picks up
					// the owner's experiment itself.
					if (this.optimalDistanceProvider != null)
					{
						this.optimalDistanceProvider.HardwareExperiment = value;
					}
				}
			}

			private SoftwareAutofocusParameters SoftwareAutofocusSetup
			{
				get { return this.owner.SoftwareAutofocusSetup; }
			}

			private ExperimentOptimalDistanceProvider OptimalDistanceProvider
			{
				get
				{
					if (this.optimalDistanceProvider == null)
					{
						// The provider's OptimalDistanceChanged invalidates the cache, so distance
						// changes reach the bindings.
						this.optimalDistanceProvider = new SelfUpdatingExperimentOptimalDistanceProvider(this.owner.HardwareExperiment);
						this.optimalDistanceProvider.OptimalDistanceChanged += this.OptimalDistanceProviderOptimalDistanceChanged;
					}
					return this.optimalDistanceProvider;
				}
			}

			internal void InvalidateDepthOfFocus()
			{
				// Marks the cache stale and raises every owner property derived from the depth of
				// focus. Bindings that re-read those properties then trigger the recompute.
				this.isDepthOfFocusValid = false;

				this.OnPropertyChanged("DepthOfFocus");
				this.OnPropertyChanged("Stepsize");
				this.OnPropertyChanged("RelativeSearchRange");
				this.OnPropertyChanged("RelativeLowerLimit");
				this.OnPropertyChanged("RelativeUpperLimit");
				this.OnPropertyChanged("LowerLimit");
				this.OnPropertyChanged("UpperLimit");
			}

			private void UpdateDepthOfFocus()
			{
				OptimalDistanceException exception = null;
				try
				{
					// Marked valid before trying, so a failure is not retried on every read but
					// only after the next invalidation.
					this.isDepthOfFocusValid = true;
					if (this.HardwareExperiment == null)
					{
						exception = OptimalDistanceExceptions.MissingHardwareExperiment();
					}
					else
					{
						// Get the optimal distance.
						var newOptimalDistance = this.OptimalDistanceProvider.GetOptimalDistance();

						// Only do something if the optimal distance has changed.
						if (this.SoftwareAutofocusSetup.DepthOfFocus != newOptimalDistance)
						{
							// With automatic range on, the relative range is rescaled by the new
							// distance before it is stored; for example, a size of 10 and a
							// distance of 2 give 20. Nothing is written when the distance is
							// unchanged.
							if (this.owner.IsAutomaticRange)
							{
								this.SoftwareAutofocusSetup.RelativeSearchRange = this.owner.AutofocusConfigurator.RelativeSearchRangeSize * newOptimalDistance;
							}
							this.SoftwareAutofocusSetup.DepthOfFocus = newOptimalDistance;
						}
					}
				}
				catch (OptimalDistanceException occurredException)
				{
					exception = occurredException;
				}

				// Handle error scenarios.
				if (exception == null)
				{
					// A successful update clears any earlier error text.
					this.owner.StepsizeErrorMessage = null;
					return;
				}

				var exceptionMessage = Localizer.Instance.GetString("Autofocus_FailedToCalculateStepsize", "Failed to calculate the autofocus step size:");

				// A warning is logged for every failure. The displayed text and the event-log
				// entry change only when the combined message differs from the current one, so a
				// repeated identical failure is reported once.
				Log.WarnFormat("UpdateDepthOfFocus(): Failed to update DepthOfFocus: {0}", exception.Id);

				var information = exceptionMessage + "\n" + exception.Message;

				if (this.owner.StepsizeErrorMessage != information)
				{
					this.owner.StepsizeErrorMessage = information;

					var userInformation = new UserInformation(UserInformationType.Info, exception.Message) { Title = exceptionMessage };
					LocalEventLog.Instance.Add(userInformation);
				}
			}

			private void OptimalDistanceProviderOptimalDistanceChanged(object sender, EventArgs e)
			{
				this.InvalidateDepthOfFocus();
			}

			private void OnPropertyChanged(string propertyName)
			{
				this.owner.OnPropertyChanged(propertyName);
			}
		}
		#endregion
	}
}
