/*
 * Runs a fixed calibration sequence. It takes exclusive hardware control on the WPF dispatcher,
 * saves and then overwrites the settings of the shutter (when given), the camera and the VivaTome,
 * measures exposure, snaps a raw pattern image and runs ElnerioCalibration against the chart image.
 * It then reapplies the saved settings and releases control. Every device operation is a child
 * FunctionBase run through ExecuteFunction, which starts it asynchronously and blocks on the
 * shared AutoResetEvent until completion, cancel or timeout, and turns the outcome into an
 * InvocationResult. ProcessInvocationResult maps a non-successful result to an exception plus a
 * failed step event, and ExecuteCore then restores the devices and releases the context before
 * throwing. ProgressConverter splits 0–100 into phase bands, so MoveToNextPhase must be called in
 * the same order in which the steps were added.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Threading;
	using System.Windows;
	using System.Windows.Threading;

	using Zenlelio.Micro;
	using Zenlelio.Micro.CoreControls;
	using Zenlelio.Micro.CoreControls.Converters;
	using Zenlelio.Micro.Devices;
	using Zenlelio.Micro.Devices.Cameras;
	using Zenlelio.Micro.Devices.Mtb;
	using Zenlelio.Micro.Devices.VivaTome;
	using Zenlelio.Micro.Document;
	using CyriTix;
	using Zenlelio.Micro.Processing;
	using Zenlelio.Micro.Reflection;
	using Zenlelio.Micro.Utilities;

	/// <summary>
	/// Provides functionality to quickly calibrate the VivaTome.
	/// </summary>
	[Function("VivaTomeQuickCalib", "VivaTome Quick Calibration", FunctionCategory.Calibration)]
	public class VivaTomeQuickCalibrationFunction : FunctionBase, IHardwareContextDelegate
	{
		/// <summary>
		/// Indicates the result of an asynchronously executed <see cref="FunctionBase"/>.
		/// </summary>
		private enum InvocationStatus
		{
			/// <summary>
			/// The invocation status is not set.
			/// </summary>
			Unknown = 0,

			/// <summary>
			/// The invocation completed normally.
			/// </summary>
			Successful,

			/// <summary>
			/// The invocation ended because of an error.
			/// </summary>
			Failed,

			/// <summary>
			/// The invocation was canceled by the user.
			/// </summary>
			Canceled,

			/// <summary>
			/// The invocation was aborted because of a timeout.
			/// </summary>
			TimedOut
		}

		/// <summary>
		/// Groups the result of an asynchronously executed <see cref="FunctionBase"/> together with a status.
		/// </summary>
		private struct InvocationResult
		{
			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="InvocationResult"/> structure.
			/// </summary>
			/// <param name="message">
			/// The error message associated with this result.
			/// </param>
			/// <param name="status">
			/// Indicates whether the invokation was successful. 
			/// </param>
			public InvocationResult(string message, InvocationStatus status)
				: this()
			{
				// The chained this() call zero-initializes the struct first; under C# 5 rules a
				// struct constructor cannot assign auto-implemented properties until all backing
				// fields are definitely assigned, so removing it breaks compilation.
				this.ErrorMesssage = message;
				this.Status = status;
			}

			#endregion

			#region Properties

			/// <summary>
			/// Gets the error message.
			/// </summary>
			public string ErrorMesssage
			{
				get;
				private set;
			}

			/// <summary>
			/// Gets the execution status.
			/// </summary>
			public InvocationStatus Status
			{
				get;
				private set;
			}

			/// <summary>
			/// Indicates whether the function execution was not successful.
			/// </summary>
			public bool IsCancelled
			{
				get
				{
					// True for every status other than Successful, so Failed, Canceled, TimedOut
					// and the default Unknown all count here; unlike ProcessInvocationResult,
					// which lets Unknown through, this reports Unknown as not successful.
					return (this.Status != InvocationStatus.Successful);
				}
			}

			#endregion
		}

		/// <summary>
		/// Converts the progress reported by individual calls to a common progress.
		/// </summary>
		private sealed class ProgressConverter
		{
			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="ProgressConverter"/> class.
			/// </summary>
			public ProgressConverter()
			{
				// Both lists are created before Reset so that Reset, Clear and Initialize never
				// see null; the converter starts at phase 0 with no steps, and UpdateProgress
				// throws until Initialize has filled the phase table.
				this.phasesPerStep = new List<int>();
				this.phaseData = new List<Pair<float, float>>();
				this.Reset();
			}

			#endregion

			#region Properties

			/// <summary>
			/// Gets the current progress in percent.
			/// </summary>
			public int Progress
			{
				get;
				private set;
			}

			#endregion

			#region Methods

			/// <summary>
			/// Resets the progress.
			/// </summary>
			public void Reset()
			{
				// Returns to the first phase but keeps the phase table and the step list, so a
				// reset converter can be reused without calling Initialize again.
				this.Progress = 0;
				this.phaseIndex = 0;
			}

			/// <summary>
			/// Clear all progress information.
			/// </summary>
			public void Clear()
			{
				// Besides resetting, empties both lists, so AddNewStep and Initialize must run
				// again before UpdateProgress works.
				this.Reset();
				this.phasesPerStep.Clear();
				phaseData.Clear();
			}

			/// <summary>
			/// Adds a new step to the progress indicator.
			/// </summary>
			/// <param name="numPhases">The amount of phases to perform in this step.</param>
			public void AddNewStep(int numPhases)
			{
				// Zero or negative counts are rejected because Initialize divides the step's share
				// by this value; a step with 0 phases would give an infinite factor and add no
				// table entry.
				if (numPhases < 1)
				{
					throw new ArgumentException("Value must be greater 1.", "numPhases");
				}

				// Steps are kept in call order, and that order fixes which percentage band each
				// later MoveToNextPhase lands in.
				this.phasesPerStep.Add(numPhases);
			}

			/// <summary>
			/// Initializes the progress manager.
			/// </summary>
			public void Initialize()
			{
				// Without steps the division below would be by zero and the phase table would stay
				// empty.
				if (this.phasesPerStep.Count < 1)
				{
					throw new InvalidOperationException("No steps were added.");
				}

				this.phaseData.Clear();
				// Each step gets an equal share of 100 whatever its phase count. With the shutter
				// present ExecuteCore adds steps of 3,1,1,1,3 phases, so each step is worth 20:
				// the first step's phases start at 0, 6.67 and 13.33, the single-phase steps at
				// 20, 40 and 60, and the last step's at 80, 86.67 and 93.33.
				float progressPerStep = 100.0f / this.phasesPerStep.Count;
				float progressPerPhase = 0.0f;
				float progressOffset = 0.0f;
				float progressFactor = 0.0f;
				foreach (int numPhases in this.phasesPerStep)
				{
					// A phase's share is its step's share split evenly, and the factor rescales a
					// child's 0–100 report into that share; for example 20 / 3 = 6.67 points,
					// which is a factor of 0.0667 per reported percent.
					progressPerPhase = progressPerStep / numPhases;
					progressFactor = progressPerPhase / 100.0f;
					for (int i = 0; i < numPhases; i++)
					{
						// Each entry holds (start offset, factor); offsets accumulate across all
						// steps, so the table is one flat list with one entry per phase: 9 entries
						// for 3+1+1+1+3 or 7 for 2+1+1+1+2.
						this.phaseData.Add(new Pair<float, float>(progressOffset, progressFactor));
						progressOffset += progressPerPhase;
					}
				}
			}

			/// <summary>
			/// Move to next phase.
			/// </summary>
			public void MoveToNextPhase()
			{
				// Refuses to move past the last table entry, so the number of calls must stay
				// below the total phase count; ExecuteCore reaches index 7 of 9 with the shutter
				// and index 5 of 7 without it. Calling this before Initialize also throws, because
				// Count - 1 is then -1.
				if (this.phaseIndex >= (this.phaseData.Count - 1))
				{
					throw new InvalidOperationException();
				}

				++this.phaseIndex;
			}

			/// <summary>
			/// Updates the progress for the current phase.
			/// </summary>
			/// <param name="phaseProgress">The progress in percent of the current step.</param>
			/// <returns>The converted progress.</returns>
			public int UpdateProgress(int phaseProgress)
			{
				// Out-of-range input throws ArgumentException, which both progress handlers catch,
				// so such a report is simply dropped.
				if (phaseProgress < 0 || phaseProgress > 100)
				{
					throw new ArgumentException("Value must be in [0,100].", "phaseProgress");
				}

				// The lock serializes reading the table and writing Progress, since the polling
				// timer calls this from a thread-pool thread.
				lock (this.lockObject)
				{
					if (this.phaseData.Count == 0)
					{
						throw new InvalidOperationException("Progress manager not initialized.");
					}

					// Overall progress = offset + child percent × factor, truncated toward zero by
					// the cast. Example: in the acquisition phase (offset 40, factor 0.2) a child
					// report of 50 gives 40 + 10 = 50; in the first setup phase with a shutter, 50
					// gives 0 + 3.33, which becomes 3.
					this.Progress = (int)(this.phaseData[this.phaseIndex].First + phaseProgress * this.phaseData[this.phaseIndex].Second);

					// Float rounding in the accumulated offsets can push the result for the last
					// phase slightly above 100, so it is capped.
					if (this.Progress > 100)
					{
						this.Progress = 100;
					}

					return this.Progress;
				}
			}

			#endregion

			#region Member variables

			/// <summary>
			/// Lock object for synchronization.
			/// </summary>
			private object lockObject = new object();

			/// <summary>
			/// Stores the number of phases per functional step.
			/// </summary>
			private List<int> phasesPerStep;

			/// <summary>
			/// Stores the progress data for individual phases.
			/// </summary>
			private List<Pair<float, float>> phaseData;

			/// <summary>
			/// The index of the current phase.
			/// </summary>
			private int phaseIndex;

			#endregion
		}
        
		/// <summary>
		/// Timeout for the calibration in milliseconds.
		/// </summary>
		private const int PerformCalibrationTimeout = 120000;

		/// <summary>
		/// Timeout for applying device parameters in milliseconds.
		/// </summary>
		private const int ApplyParametersTimeout = 60000;

		/// <summary>
		/// Timeout for AcquireSnap in milliseconds.
		/// </summary>
		private const int AcquireSnapTimeout = 60000;

		/// <summary>
		/// Timeout for MeasureExposure in milliseconds.
		/// </summary>
		private const int MeasureExposureTimeout = 60000;

		/// <summary>
		/// Timeout for aborting a function in milliseconds.
		/// </summary>
		private const int AbortFunctionTimeout = 10000;

		/// <summary>
		/// Target value for the brightness adjustment.
		/// </summary>
		private const double TargetAdjustValue = 0.55;

		/// <summary>
		/// Parameters valid at VivaTome function startup.
		/// </summary>
		private ParameterCollectionGroup vivaTomeStartupState;

		/// <summary>
		/// Parameters valid at camera function startup.
		/// </summary>
		private ParameterCollectionGroup cameraStartupState;

		/// <summary>
		/// Parameters valid at HXP 120 shutter function startup.
		/// </summary>
		private ParameterCollectionGroup hxp120ShutterStartupState;

		/// <summary>
		/// The camera device for accessing the VivaTome camera.
		/// </summary>
		private Camera cameraDevice;
	
		/// <summary>
		/// The device for accessing the VivaTome feature set.
		/// </summary>
		private VivaTomeHardware vivaTomeDevice;
	
		/// <summary>
		/// The device for closing the shutter of the HXP 120.
		/// </summary>
		private HXP120Shutter hxp120ShutterDevice;

		/// <summary>
		/// The fluorescent chart image.
		/// </summary>
		private ImageDocument fluorescentChartImage;

		/// <summary>
		/// Stores the resulting calibration image.
		/// </summary>
		private ImageDocument calibrationImage;
	
		/// <summary>
		/// Synchronizes the progress reported for the individual operations executed in this function. 
		/// </summary>
		private ProgressConverter progressManager;

		/// <summary>
		/// Synchronizes completion of an asynchronously exected function.
		/// </summary>
		private AutoResetEvent functionCompletedEvent = new AutoResetEvent(false);

		/// <summary>
		/// The position of the center line.
		/// </summary>
		private int centerLinePosition = -1;

		/// <summary>
		/// The hardware context this function is using.
		/// </summary>
		private HardwareContext hardwareContext;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="VivaTomeQuickCalibrationFunction"/> class.
		/// </summary>
		/// <param name="camera">The camera used for acquisition.</param>
		/// <param name="vivatome">The VivaTome device.</param>
		/// <param name="hxp120Shutter">The HXP120 shutter device.</param>
		/// <param name="chartImage">The fluorescent chart image.</param>
		/// <param name="centerLine">The position of the center line.</param>
		public VivaTomeQuickCalibrationFunction(Camera camera, VivaTomeHardware vivatome, HXP120Shutter hxp120Shutter, ImageDocument chartImage, int centerLine)
		{
			// The shutter is optional and may be null, while the camera, the VivaTome device and
			// the chart image are required.
			if (camera == null)
			{
				throw new ArgumentNullException("camera");
			}

			// Only a camera whose primary component id equals this fixed string is accepted; any
			// other camera throws ArgumentException.
			if (camera.ComponentId.Primary != "MTBCamera_MTBElnerioSD62")
			{
				throw new ArgumentException("Must be the VivaTome camera.", "camera");
			}

			if (vivatome == null)
			{
				throw new ArgumentNullException("vivatome");
			}

			if (chartImage == null)
			{
				throw new ArgumentNullException("chartImage");
			}

			this.cameraDevice = camera;
			this.vivaTomeDevice = vivatome;
			this.hxp120ShutterDevice = hxp120Shutter;

			// The chart image is kept by reference, Dispose never disposes it, and
			// FluorescentChartImage returns this same instance.
			this.fluorescentChartImage = chartImage;
			// The center line is stored unchecked and later passed to the calibration as
			// HorizontalCenter.
			this.centerLinePosition = centerLine;

			this.progressManager = new ProgressConverter();
			// This instance is passed as the IHardwareContextDelegate, whose CanReleaseTo refuses
			// every hand-over while the context is active.
			this.hardwareContext = new HardwareContext(this);
		}

		/// <summary>
		/// Prevents a default instance of the <see cref="VivaTomeQuickCalibrationFunction"/> class from being created.
		/// </summary>
		private VivaTomeQuickCalibrationFunction()
		{
		}

		#endregion

		/// <summary>
		/// Occurs when a step of the quick calibration process is completed.
		/// </summary>
		public event EventHandler<VivaTomeQuickCalibrationStepCompletedEventArgs> CalibrationStepCompleted;

		#region Properties

		/// <summary>
		/// Gets the generated calibration image.
		/// </summary>
		public ImageDocument CalibrationImage
		{
			get
			{
				// Null until PerformCalibration has run; after that it holds the output image even
				// if the later size check reports it as invalid or a restore fails.
				return this.calibrationImage;
			}
		}

		/// <summary>
		/// Gets the fluorescent chart image.
		/// </summary>
		public ImageDocument FluorescentChartImage
		{
			get
			{
				return this.fluorescentChartImage;
			}
		}

		#endregion

		#region IHardwareContextDelegate interface methods

		/// <summary>
		/// Callback method signaling that a new <see cref="HardwareContext"/> has been activated.
		/// </summary>
		/// <param name="newState">If this is <see langword="true"/>, the current <see cref="HardwareContext"/> has been activated.</param>
		public void ActiveStateChanged(bool newState)
		{
		}

		/// <summary>
		/// Returns if this context can be released to the given new <see cref="HardwareContext"/>.
		/// </summary>
		/// <param name="newContext">The new hardware context.</param>
		/// <returns>Returns <see langword="true"/> if newContext can be activated.</returns>
		public bool CanReleaseTo(HardwareContext newContext)
		{
			// This context is exclusive.
			return false;
		}

		#endregion

		/// <summary>
		/// Performs the functional call.
		/// </summary>
		protected override void ExecuteCore()
		{
			// Hardware control is taken first. When it fails no device state has been saved yet,
			// so nothing is restored before the exception. Because ReleaseHardwareContext disposes
			// and clears the context at the end of every run, a second run on the same instance
			// fails here.
			if (!this.ActivateHardwareContext())
			{
				string message = Localizer.Instance.GetString("VivaTomeQuickCalibration_ErrorInitializationHWControl", "Failed to get hardware control.");
				// The failure is reported as a step event before the exception, so listeners also
				// see the Initialization step fail.
				this.OnCalibrationStepCompleted(new VivaTomeQuickCalibrationStepCompletedEventArgs(VivaTomeQuickCalibrationStep.Initialization, message, false));
				throw new VivaTomeQuickCalibrationException(VivaTomeQuickCalibrationStep.Initialization, message);
			}

			// Setup progress manager
			this.progressManager.AddNewStep(this.hxp120ShutterDevice != null ? 3 : 2); // initialization
			this.progressManager.AddNewStep(1); // exposure time measurement
			this.progressManager.AddNewStep(1); // acquisition
			this.progressManager.AddNewStep(1); // calibration
			this.progressManager.AddNewStep(this.hxp120ShutterDevice != null ? 3 : 2); // finalization

			// Must come after all AddNewStep calls; the phase table is built once here, and
			// UpdateProgress throws before this point.
			this.progressManager.Initialize();

			// Initialize devices
			Exception error = this.InitializeDevices();
			// InitializeDevices stops at the first failing device. RestoreDeviceState(false) then
			// reapplies whatever startup states were captured without moving the progress phase,
			// and the context is released before rethrowing.
			if (error != null)
			{
				this.RestoreDeviceState(false);
				this.ReleaseHardwareContext();
				throw error;
			}

			// Raised only after every device has been applied successfully.
			this.OnCalibrationStepCompleted(new VivaTomeQuickCalibrationStepCompletedEventArgs(VivaTomeQuickCalibrationStep.Initialization, Localizer.Instance.GetString("VivaTomeQuickCalibration_StepInitializeSuccess", "VivaTome and camera initialized."), true));

			// Measure exposure time
			InvocationResult result = this.MeasureExposureTime(this.cameraDevice);
			error = this.ProcessInvocationResult(result, VivaTomeQuickCalibrationStep.ExposureTime);
			if (error != null)
			{
				this.RestoreDeviceState(false);
				this.ReleaseHardwareContext();
				throw error;
			}

			// Retrieve new exposure time
			this.cameraDevice.ResynchronizeInternal();
			double exposureTimeInMs = GetExposureTime(this.cameraDevice);
			// Adjust is a factor, so 0.12 is shown as 12%; a camera without adjust shows 0%, and
			// one without exposure time shows 0 ms.
			double exposureTimeAdjustPercent = GetExposureAdjust(this.cameraDevice) * 100d;

			// Moves from the exposure phase into the acquisition phase.
			this.progressManager.MoveToNextPhase();

			this.OnCalibrationStepCompleted(new VivaTomeQuickCalibrationStepCompletedEventArgs(
				VivaTomeQuickCalibrationStep.ExposureTime,
				string.Format(CultureInfo.CurrentCulture, Localizer.Instance.GetString("VivaTomeQuickCalibration_StepMeasureSuccess", "Exposure shift = {0}%."), exposureTimeAdjustPercent),
				true));

			// Take snap
			var image = new ImageDocument();
			// The document is created here and filled by the acquisition function; this method
			// owns it and disposes it on each error path and right after calibration.
			result = this.AcquireImage(this.cameraDevice, image);
			error = this.ProcessInvocationResult(result, VivaTomeQuickCalibrationStep.SnapAcquisition);
			if (error != null)
			{
				image.Dispose();
				image = null;
				this.RestoreDeviceState(false);
				this.ReleaseHardwareContext();
				throw error;
			}

			if (image == null)
			{
				string message = Localizer.Instance.GetString("VivaTomeQuickCalibration_NoImageAcquired", "No image acquired.");
				this.OnCalibrationStepCompleted(new VivaTomeQuickCalibrationStepCompletedEventArgs(VivaTomeQuickCalibrationStep.SnapAcquisition, message, false));

				this.RestoreDeviceState(false);
				this.ReleaseHardwareContext();
				throw new VivaTomeQuickCalibrationException(VivaTomeQuickCalibrationStep.SnapAcquisition, message);
			}

			// Advances into the calibration phase. No further move happens until restore, so the
			// calibration's timer-polled progress fills the 60–80 band.
			this.progressManager.MoveToNextPhase();
			this.OnCalibrationStepCompleted(new VivaTomeQuickCalibrationStepCompletedEventArgs(
				VivaTomeQuickCalibrationStep.SnapAcquisition,
				string.Format(CultureInfo.CurrentCulture, Localizer.Instance.GetString("VivaTomeQuickCalibration_StepAcquireSuccess", "Exposure time = {0} ms."), exposureTimeInMs),
				true));

			// Perform calibration
			result = this.PerformCalibration(image, this.fluorescentChartImage, this.centerLinePosition, out this.calibrationImage);
			error = this.ProcessInvocationResult(result, VivaTomeQuickCalibrationStep.CalibrationFunction);
			if (error != null)
			{
				image.Dispose();
				image = null;
				this.RestoreDeviceState(false);
				this.ReleaseHardwareContext();
				throw error;
			}

			// The pattern image is needed only as calibration input and is released once the
			// calibration has finished.
			image.Dispose();
			image = null;

			bool isValidImage = false;
			// The helper reports validity through the ref flag; an invalid result raises a failed
			// CalibrationFunction step even though the child function itself succeeded.
			Size imageSize = VivaTomeCalibrationHelpers.GetSizeOfProcessedImage(this.calibrationImage, ref isValidImage);

			if (!isValidImage)
			{
				string message = Localizer.Instance.GetString("VivaTomeQuickCalibration_CalibrationFailed", "Calibration failed.");
				this.OnCalibrationStepCompleted(new VivaTomeQuickCalibrationStepCompletedEventArgs(VivaTomeQuickCalibrationStep.CalibrationFunction, message, false));

				this.RestoreDeviceState(false);
				this.ReleaseHardwareContext();
				throw new VivaTomeQuickCalibrationException(VivaTomeQuickCalibrationStep.CalibrationFunction, message);
			}

			this.OnCalibrationStepCompleted(new VivaTomeQuickCalibrationStepCompletedEventArgs(
				VivaTomeQuickCalibrationStep.CalibrationFunction,
				string.Format(CultureInfo.CurrentCulture, Localizer.Instance.GetString("VivaTomeQuickCalibration_StepProcessSuccess", "Size of processed image = {0}."), ConvertDimensionsToString(imageSize)),
				true));

			// Only the successful path restores with progress updates, moving into the 80–100
			// band; a restore failure is still reported and thrown, but the hardware context is
			// released first.
			error = this.RestoreDeviceState(true);
			if (error != null)
			{
				this.ReleaseHardwareContext();
				throw error;
			}

			this.ReleaseHardwareContext();
		}

		#region FunctionBase overrides

		/// <summary>
		/// Releases the unmanaged resources used by this instance and optionally releases all managed objects referenced by this instance.
		/// </summary>
		/// <param name="disposing">
		/// If this is <see langword="true"/> all objects references by this class will be freed.
		/// This only occurs, if <see cref="FunctionBase.Dispose(bool)"/> is called directly and not by the finalizer.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// Runs only on explicit disposal and only once, and the fields are nulled so that
			// later calls skip them. After a completed run ReleaseHardwareContext has already
			// disposed and cleared the context, so only the event is left to dispose here.
			if (disposing && !this.IsDisposed)
			{
				if (this.functionCompletedEvent != null)
				{
					this.functionCompletedEvent.Dispose();
					this.functionCompletedEvent = null;
				}

				if (this.hardwareContext != null)
				{
					this.hardwareContext.Dispose();
					this.hardwareContext = null;
				}
			}

			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// Converts the dimensions of an image to a displayable string.
		/// </summary>
		/// <param name="imageSize">The dimension to convert.</param>
		/// <returns>The converted dimension.</returns>
		private static string ConvertDimensionsToString(Size imageSize)
		{
			// Example: a size of (-1, 480) is converted as (0, 480), with the unit forced to the
			// localized pixels text and 0 decimals.
			SizeToUnitStringConverter converter = ValueConverters.SizeToUnitString;
			try
			{
				// Converter won't work with negative values, replace by 0.
				string dimensions = (string)converter.Convert(
					new Size(Math.Max(imageSize.Width, 0), Math.Max(imageSize.Height, 0)),
					typeof(string),
					// Parameters: "unit|precision"
					// Force unit to "Pixels" (Keep synchronized with SizeToUnitStringConverter.Pixels)
					// Precision = digits after decimal point
					string.Format(CultureInfo.CurrentCulture, "{0}|0", Localizer.Instance.GetString("S_Pixels", "Pixels")), 
					CultureInfo.CurrentCulture);
				return dimensions;
			}
			catch (Exception)
			{
				// Any exception from the converter, including a failing cast of its result, is
				// turned into the localized invalid text, so building the step message never
				// throws.
				return Localizer.Instance.GetString("VivaTomeQuickCalibration_InvalidDimensions", "Invalid");
			}
		}

		/// <summary>
		/// Retrieves the exposure time of a camera in ms.
		/// </summary>
		/// <param name="cameraDevice">The camera device. Can be <see langword="null"/>.</param>
		/// <returns>The exposure time in ms. Returns 0, if the exposure time is not available.</returns>
		private static double GetExposureTime(Camera cameraDevice)
		{
			// Both a null camera and an unavailable exposure time fall back to 0, so the step
			// message shows 0 ms instead of failing.
			if ((cameraDevice != null) && (cameraDevice.IsExposureTimeAvailable))
			{
				// Measured in ms
				return cameraDevice.ExposureTime;
			}
			else
			{
				return 0.0d;
			}
		}

		/// <summary>
		/// Retrieves the exposure adjust value of a camera as factor.
		/// </summary>
		/// <param name="cameraDevice">The camera device. Can be <see langword="null"/>.</param>
		/// <returns>The exposure adjust value as factor where -1.0 equals -100% and +1.0 equals +100%. Returns 0, if adjustment is not possible.</returns>
		private static double GetExposureAdjust(Camera cameraDevice)
		{
			if ((cameraDevice != null) && (cameraDevice.IsAdjustAvailable))
			{
				// Percent as factor where -1.0 equals -100%
				return cameraDevice.Adjust;
			}
			else
			{
				return 0.0d;
			}
		}

		/// <summary>
		/// Sets the parameters initialized by the VivaTome wizard.
		/// </summary>
		/// <param name="vivaTomeDevice">The device using the modified parameters. Can not use Device.ChangeParameters.</param>
		private static void SetVivaTomeParameters(VivaTomeHardware vivaTomeDevice)
		{
			if (vivaTomeDevice == null)
			{
				throw new ArgumentNullException("vivaTomeDevice");
			}

			// Enables the device, sets both processing modes to Raw, closes the shutter, sets
			// averaging to 3 and switches the calibration pattern on; InitializeDevices follows
			// this with ApplyParameters(device), which runs the device's own apply-parameters
			// function.
			vivaTomeDevice.IsDeviceOff = false;
			vivaTomeDevice.AcquisitionProcessingMode = VivaTomeImageProcessingMode.Raw;
			vivaTomeDevice.LiveProcessingMode = VivaTomeImageProcessingMode.Raw;
			vivaTomeDevice.IsShutterClosed = true;
			vivaTomeDevice.ButtonIlluminationMode = VivaTomeLedMode.AfterImaging;
			vivaTomeDevice.ImageAveraging = 3;
			vivaTomeDevice.IsCalibrationPatternOff = false;
		}

		/// <summary>
		/// Switches the calibration pattern off.
		/// </summary>
		/// <param name="vivaTomeDevice">The device using the modified parameters. Can not use Device.ChangeParameters.</param>
		private static void ResetVivaTomeCalibrationPattern(VivaTomeHardware vivaTomeDevice)
		{
			if (vivaTomeDevice == null)
			{
				throw new ArgumentNullException("vivaTomeDevice");
			}

			// Touches only the pattern flag; every other VivaTome setting keeps its current value.
			vivaTomeDevice.IsCalibrationPatternOff = true;
		}

		/// <summary>
		/// Sets the parameters initialized by the quick calibration wizard.
		/// </summary>
		/// <param name="shutterDevice">The device using the modified parameters. Can not use Device.ChangeParameters.</param>
		private static void SetHxp120Parameters(HXP120Shutter shutterDevice)
		{
			if (shutterDevice == null)
			{
				throw new ArgumentNullException("shutterDevice");
			}

			shutterDevice.IsClosed = true;
		}

		/// <summary>
		/// Sets the parameters initialized by the quick calibration wizard.
		/// </summary>
		/// <param name="cameraDevice">The device using the modified parameters. Can not use Device.ChangeParameters.</param>
		private static void SetCameraParameters(Camera cameraDevice)
		{
			if (cameraDevice == null)
			{
				throw new ArgumentNullException("cameraDevice");
			}

			// The frame and auto-exposure rectangles cover the full sensor, and each optional
			// setting is changed only when the camera reports it as available or enabled, so
			// unsupported features keep their values.
			cameraDevice.FrameRectangle = new Rect(cameraDevice.MaxFrameSize);

			if (cameraDevice.IsColorModeAvailable && cameraDevice.IsColorModeEnabled)
			{
				cameraDevice.ColorMode = 0;
			}

			if (cameraDevice.IsAutoExposureFrameEnabled)
			{
				cameraDevice.AutoExposureFrameRectangle = new Rect(cameraDevice.MaxFrameSize);
			}

			if (cameraDevice.IsResolutionAvailable)
			{
				cameraDevice.Resolution = 0;
			}

			if (cameraDevice.IsBinningAvailable)
			{
				cameraDevice.BinningEntry = 0;
			}

			if (cameraDevice.IsAdjustAvailable)
			{
				// Clamps 0.55 into [MinAdjust, MaxAdjust]: with a range of -1 to 0.5 the result is
				// 0.5, and with 0.6 to 1 it is 0.6.
				double newAdjust = Math.Min(cameraDevice.MaxAdjust, Math.Max(cameraDevice.MinAdjust, TargetAdjustValue));
				cameraDevice.Adjust = newAdjust;
			}

			if (cameraDevice.IsAutoExposureAvailable)
			{
				cameraDevice.IsAutoExposure = false;
			}

			if (cameraDevice.IsImageOrientationEnabled)
			{
				cameraDevice.ImageOrientation = 0;
			}
		}

		/// <summary>
		/// Initializes all devices used in this function.
		/// </summary>
		/// <returns>Contains information about the failure. <see langword="null"/> indicates success.</returns>
		private Exception InitializeDevices()
		{
			// Devices are prepared in a fixed order: shutter (when present), camera, VivaTome.
			// Each startup state is cloned before the setters run, so RestoreDeviceState can
			// reapply the values that were in place before this function started.
			InvocationResult result;
			Exception error;
			if (this.hxp120ShutterDevice != null)
			{
				this.hxp120ShutterStartupState = this.hxp120ShutterDevice.ActualParameterGroup.Clone();
				SetHxp120Parameters(this.hxp120ShutterDevice);
				result = this.ApplyParameters(this.hxp120ShutterDevice);
				error = this.ProcessInvocationResult(result, VivaTomeQuickCalibrationStep.Initialization);
				if (error != null)
				{
					return error;
				}

				// Resynchronizes after a successful apply and then uses up one progress phase; a
				// failure returns before either step, which leaves the later devices untouched and
				// their startup states null.
				this.hxp120ShutterDevice.ResynchronizeInternal();
				this.progressManager.MoveToNextPhase();
			}

			this.cameraStartupState = this.cameraDevice.ActualParameterGroup.Clone();
			SetCameraParameters(this.cameraDevice);
			result = this.ApplyParameters(this.cameraDevice);
			error = this.ProcessInvocationResult(result, VivaTomeQuickCalibrationStep.Initialization);
			if (error != null)
			{
				return error;
			}

			this.cameraDevice.ResynchronizeInternal();
			this.progressManager.MoveToNextPhase();

			// The VivaTome state is cloned last; if an earlier device fails it stays null, and
			// RestoreDeviceState falls back to an empty group for this device.
			this.vivaTomeStartupState = this.vivaTomeDevice.ActualParameterGroup.Clone();
			SetVivaTomeParameters(this.vivaTomeDevice);
			result = this.ApplyParameters(this.vivaTomeDevice);
			error = this.ProcessInvocationResult(result, VivaTomeQuickCalibrationStep.Initialization);
			if (error != null)
			{
				return error;
			}

			this.vivaTomeDevice.ResynchronizeInternal();
			this.progressManager.MoveToNextPhase();

			return null;
		}

		/// <summary>
		/// Restores all device parameters after completition of the function.
		/// </summary>
		/// <param name="doProgressUpdate">
		/// If this is <see langword="true"/>, the progress moves to the next phase after the shutter and the camera have been restored.
		/// </param>
		/// <returns>Contains information about the failure. <see langword="null"/> indicates success.</returns>
		private Exception RestoreDeviceState(bool doProgressUpdate)
		{
			InvocationResult result;
			Exception error;
			// Devices are restored in the same order in which they were prepared. The shutter and
			// the camera are skipped when their startup state was never captured, and the first
			// failure returns at once, so devices after it are not restored.
			if ((this.hxp120ShutterDevice != null) && (this.hxp120ShutterStartupState != null))
			{
				this.hxp120ShutterStartupState.ActivateAll();
				result = this.ApplyParameters(this.hxp120ShutterDevice, this.hxp120ShutterStartupState);
				error = this.ProcessInvocationResult(result, VivaTomeQuickCalibrationStep.Finalization);
				if (error != null)
				{
					return error;
				}

				this.hxp120ShutterDevice.ResynchronizeInternal();
				// With doProgressUpdate false, as on the error paths, the phase index is left
				// alone, so MoveToNextPhase cannot run past the end of the table.
				if (doProgressUpdate)
				{
					this.progressManager.MoveToNextPhase();
				}
			}

			if ((this.cameraDevice != null) && (this.cameraStartupState != null))
			{
				this.cameraStartupState.ActivateAll();
				result = this.ApplyParameters(this.cameraDevice, this.cameraStartupState);
				error = this.ProcessInvocationResult(result, VivaTomeQuickCalibrationStep.Finalization);
				if (error != null)
				{
					return error;
				}

				this.cameraDevice.ResynchronizeInternal();
				if (doProgressUpdate)
				{
					this.progressManager.MoveToNextPhase();
				}
			}

			if (this.vivaTomeDevice != null)
			{
				// The VivaTome is always sent a group, which is an empty one when initialization
				// never reached it; EnsureCalibrationPatternDisabled is applied to that group
				// before it is activated and applied.
				ParameterCollectionGroup vivaStartupState = this.vivaTomeStartupState != null ? this.vivaTomeStartupState : new ParameterCollectionGroup();
				VivaTomeWizardHelpers.EnsureCalibrationPatternDisabled(vivaStartupState);
				vivaStartupState.ActivateAll();

				result = this.ApplyParameters(this.vivaTomeDevice, vivaStartupState);
				error = this.ProcessInvocationResult(result, VivaTomeQuickCalibrationStep.Finalization);
				if (error != null)
				{
					return error;
				}

				this.vivaTomeDevice.ResynchronizeInternal();
			}

			return null;
		}

		/// <summary>
		/// Activates the used hardware context.
		/// </summary>
		/// <returns><see langword="true"/> if hardware context was activated.</returns>
		private bool ActivateHardwareContext()
		{
			// Returns false once the context has been released or disposed.
			if (this.hardwareContext == null)
			{
				return false;
			}

			bool result;
			try
			{
				// The allocator call is marshalled to the WPF application's dispatcher, and this
				// thread blocks until it returns; a running Application is required. The object
				// result is cast to bool, and a failed cast counts as not activated.
				result = (bool)Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, delegate(HardwareContext x)
				{
					return HardwareAllocator.Instance.TryActivate(x);
				}, this.hardwareContext);
			}
			catch (InvalidCastException)
			{
				return false;
			}

			return result;
		}

		/// <summary>
		/// Releases the used hardware context.
		/// </summary>
		private void ReleaseHardwareContext()
		{
			if (this.hardwareContext != null)
			{
				// Released on the dispatcher just like activation, then disposed and cleared, so
				// this runs at most once per instance and later calls do nothing.
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, delegate(HardwareContext x)
				{
					HardwareAllocator.Instance.Release(x);
				}, this.hardwareContext);
				this.hardwareContext.Dispose();
				this.hardwareContext = null;
			}
		}

		/// <summary>
		/// Applies the device's settings.
		/// </summary>
		/// <param name="device">The device whose settings should be applied.</param>
		/// <returns>The invocation result.</returns>
		private InvocationResult ApplyParameters(LightPathDevice device)
		{
			// Uses the device's own apply function for the values just written through its
			// properties; the function is disposed once its result has been produced.
			using (ApplyParametersFunction function = device.GetApplyParametersFunction(false))
			{
				return this.ExecuteFunction(function, VivaTomeQuickCalibrationFunction.ApplyParametersTimeout, false);
			}
		}

		/// <summary>
		/// Applies the device's settings.
		/// </summary>
		/// <param name="device">The device whose settings should be applied.</param>
		/// <param name="parameterGroup">The new parameters.</param>
		/// <returns>The invocation result.</returns>
		private InvocationResult ApplyParameters(LightPathDevice device, ParameterCollectionGroup parameterGroup)
		{
			// Builds an apply function for an explicit parameter group, targets the device by id
			// and sets StopComponentId to the device's component; the finally block disposes it
			// even if execution throws.
			ApplyParametersFunction function = new ApplyParametersFunction(parameterGroup, device.DeviceId) { StopComponentId = device.ComponentId };
			try
			{
				return this.ExecuteFunction(function, VivaTomeQuickCalibrationFunction.ApplyParametersTimeout, false);
			}
			finally
			{
				if (function != null)
				{
					function.Dispose();
				}
			}
		}

		/// <summary>
		/// Measures the current exposure time of a camera.
		/// </summary>
		/// <param name="device">The camera device.</param>
		/// <returns>The invocation result.</returns>
		private InvocationResult MeasureExposureTime(Camera device)
		{
			// The child function is created by the camera; ExecuteFunction subscribes to its
			// progress events and waits at most MeasureExposureTimeout.
			using (CameraFunction function = device.CalculateExposureTimeFunction())
			{
				return this.ExecuteFunction(function, VivaTomeQuickCalibrationFunction.MeasureExposureTimeout, false);
			}
		}

		/// <summary>
		/// Acquires an image using the specified camera.
		/// </summary>
		/// <param name="device">The camera to use for acquisition. This must not be <see langword="null"/>.</param>
		/// <param name="acquiredImage">The image to store the acquisition in.</param>
		/// <returns>The invocation result.</returns>
		private InvocationResult AcquireImage(Camera device, ImageDocument acquiredImage)
		{
			using (CameraFunction function = device.CreateAcquisitionFunction(acquiredImage))
			{
				// Post-processing dispatch is turned off for this snap, and the acquisition fills
				// the caller's document.
				function.DoNotDispatchImagePostProcessing = true;
				return this.ExecuteFunction(function, VivaTomeQuickCalibrationFunction.AcquireSnapTimeout, false);
			}
		}

		/// <summary>
		/// Performs the calibration.
		/// </summary>
		/// <param name="patternImage">The calibration pattern.</param>
		/// <param name="chartImage">The image of the calibration chart.</param>
		/// <param name="center">The position of the center line.</param>
		/// <param name="calibrationImage">Outputs the geneated calibration image.</param>
		/// <returns>The invocation result.</returns>
		private InvocationResult PerformCalibration(ImageDocument patternImage, ImageDocument chartImage, int center, out ImageDocument calibrationImage)
		{
			InvocationResult result;
			using (ElnerioCalibration function = new ElnerioCalibration())
			{
				// The output document is created before execution and assigned to the out
				// parameter right away, so the caller receives it even when the calibration fails
				// or times out.
				calibrationImage = new ImageDocument();
				function.PatternImage = patternImage;
				function.FLChartImage = chartImage;
				function.CalibrationImage = calibrationImage;
				function.HorizontalCenter = center;

				// Use the default arguments for a quick calibration.
				function.RegistrationMethod = VivaTomeCalibrationDefaults.QuickCalibrationDefaults.DefaultRegistrationMethod;
				function.Quality = VivaTomeCalibrationDefaults.QuickCalibrationDefaults.DefaultQuality;
				function.RegionOverlapPercentage = VivaTomeCalibrationDefaults.QuickCalibrationDefaults.DefaultRegionOverlapPercentage;
				function.HorizontalRegions = VivaTomeCalibrationDefaults.QuickCalibrationDefaults.DefaultHorizontalRegions;
				function.VericalRegions = VivaTomeCalibrationDefaults.QuickCalibrationDefaults.DefaultVerticalRegions;

				// Timer polling is requested, and the longest timeout, PerformCalibrationTimeout
				// (120 s), applies.
				result = this.ExecuteFunction(function, PerformCalibrationTimeout, true);
			}

			return result;
		}

		/// <summary>
		/// Executes a function and processes errors.
		/// </summary>
		/// <param name="function">The function to execute.</param>
		/// <param name="timeout">Timeout for execution in milliseconds.</param>
		/// <param name="useProgressTimer">If this is <see langword="false"/> a callback handler is used to retrieve progress status, otherwise polling using a timer is performed.</param>
		/// <returns>The invocation result.</returns>
		private InvocationResult ExecuteFunction(FunctionBase function, int timeout, bool useProgressTimer)
		{
			// Currenlty used for synchronous execution only.
			// Some timing issues could occur in asynchronous mode.
			WaitHandle[] handles = new WaitHandle[] { ((IGetJobHandles)this).GetCancelHandle(), this.functionCompletedEvent };
			// The shared event is reset before the start so that a signal left over from an
			// earlier child cannot end this wait early; index 0 of handles is the cancel handle
			// and index 1 the completion event, which is how waitResult is read below.
			this.functionCompletedEvent.Reset();

			// Handlers are attached before ExecuteAsync so that an early completion or progress
			// report is not missed.
			function.Completed += this.Function_Completed;
			function.IsJobmanagerVisible = false;

			// For some calibrations a polling timer is required because we do not get any progress information.
			Timer progressUpdater = null;
			if (useProgressTimer)
			{
				// Polls the child's progress every second, starting one second after creation,
				// with the function passed as the timer state.
				progressUpdater = new Timer(this.ProgressTimer_Elapsed, function, 1000, 1000);
			}
			else
			{
				function.ProgressChanged += this.Function_ProgressChanged;
			}

			// Start execution
			function.ExecuteAsync();

			// Wait for either function completition or abort request or timeout
			int waitResult = WaitHandle.WaitAny(handles, timeout);
			
			// AbandonedMutexException => bit 7 set, bits 6 to 0 = event index
			// Timeout = 0x102

			InvocationResult result;
			// Cancel (index 0) and timeout both cancel the child and wait up to
			// AbortFunctionTimeout for its completion signal; that wait's outcome is not checked,
			// so the status is set either way. Completion (index 1) and any other value go to the
			// else branch and are judged by LastError alone.
			if ((waitResult == 0) || (waitResult == 0x102))
			{
				function.Cancel();

				// Give the function some time to cleanup.
				this.functionCompletedEvent.WaitOne(VivaTomeQuickCalibrationFunction.AbortFunctionTimeout);

				result = waitResult == 0
				? new InvocationResult(Localizer.Instance.GetString("VivaTomeQuickCalibration_OperationCanceled", "Operation canceled."), InvocationStatus.Canceled)
				: new InvocationResult(Localizer.Instance.GetString("VivaTomeQuickCalibration_OperationTimedOut", "Operation timed out."), InvocationStatus.TimedOut);
			}
			else
			{
				// A completed child counts as successful only when LastError is null; otherwise
				// its message becomes the error text of the result.
				result = function.LastError == null
				? new InvocationResult(string.Empty, InvocationStatus.Successful)
				: new InvocationResult(function.LastError.Message, InvocationStatus.Failed);
			}

			// Handlers and the timer are removed on every outcome, so later events from the child
			// are no longer handled here.
			function.Completed -= this.Function_Completed;

			if (useProgressTimer)
			{
				progressUpdater.Dispose();
				progressUpdater = null;
			}
			else
			{
				function.ProgressChanged -= this.Function_ProgressChanged;
			}

			return result;
		}

		/// <summary>
		/// Inspect an invocation result and raises a step completed event if an error occured.
		/// </summary>
		/// <param name="result">The result to process.</param>
		/// <param name="step">Indicates the current progress step.</param>
		/// <returns>The exception to throw. If this is <see langword="null"/> the invocation was successful.</returns>
		private Exception ProcessInvocationResult(InvocationResult result, VivaTomeQuickCalibrationStep step)
		{
			// Unknown is treated like success, so a default InvocationResult passes. Canceled
			// becomes an OperationCanceledException, while Failed and TimedOut become a
			// VivaTomeQuickCalibrationException; in each error case a failed step event is raised
			// and the exception is returned, not thrown.
			if ((result.Status == InvocationStatus.Successful) || (result.Status == InvocationStatus.Unknown))
			{
				return null;
			}

			if (result.Status == InvocationStatus.Canceled)
			{
				string message = Localizer.Instance.GetString("VivaTomeQuickCalibration_OperationCanceled", "Operation canceled.");
				this.OnCalibrationStepCompleted(new VivaTomeQuickCalibrationStepCompletedEventArgs(step, message, false));
				return new OperationCanceledException(message);
			}

			// An empty error text from the child is replaced by the generic localized failure
			// message, so the event never carries an empty message.
			string errorMessage = string.IsNullOrEmpty(result.ErrorMesssage)
			? Localizer.Instance.GetString("VivaTomeQuickCalibration_OperationFailed", "Operation failed.")
			: result.ErrorMesssage;

			this.OnCalibrationStepCompleted(new VivaTomeQuickCalibrationStepCompletedEventArgs(step, errorMessage, false));
			return new VivaTomeQuickCalibrationException(step, errorMessage);
		}

		#region Event raiser

		/// <summary>
		/// Raises the <see cref="CalibrationStepCompleted"/> event.
		/// </summary>
		/// <param name="e">Contains the event data.</param>
		private void OnCalibrationStepCompleted(VivaTomeQuickCalibrationStepCompletedEventArgs e)
		{
			// Handlers run synchronously on the thread that raises the event, inside the
			// calibration sequence.
			if (this.CalibrationStepCompleted != null)
			{
				this.CalibrationStepCompleted(this, e);
			}
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Event handler for completetion of an executed function.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">Data for the event.</param>
		private void Function_Completed(object sender, FunctionCompletedEventArgs e)
		{
			// Signals the wait in ExecuteFunction; because the event resets automatically, one
			// signal releases one wait, either the main WaitAny or the cleanup WaitOne after a
			// cancel.
			this.functionCompletedEvent.Set();
		}

		/// <summary>
		/// Event handler for progress information of an executed function.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">Data for the event.</param>
		private void Function_ProgressChanged(object sender, UpdateProgressChangedEventArgs e)
		{
			try
			{
				// Maps the child's 0–100 report into the current phase band; out-of-range values
				// are dropped by catching the ArgumentException.
				this.ProgressPercentage = this.progressManager.UpdateProgress(e.ProgressPercentage);
			}
			catch (ArgumentException)
			{
			}
		}

		/// <summary>
		/// Event handler for progress polling timer.
		/// </summary>
		/// <param name="state">Timer data.</param>
		private void ProgressTimer_Elapsed(object state)
		{
			// Runs on a thread-pool thread every second; a state that is not a FunctionBase is
			// ignored.
			FunctionBase function = state as FunctionBase;
			if (function == null)
			{
				return;
			}

			try
			{
				// Math.Round rounds to even by default, so 62.5 becomes 62 and 62.6 becomes 63;
				// the rounded percent is mapped into the current phase band, and an out-of-range
				// value is dropped.
				this.ProgressPercentage = this.progressManager.UpdateProgress((int)Math.Round(function.GetProgressInfo().PercentComplete));
			}
			catch (ArgumentException)
			{
			}
		}

		#endregion
	}
}
