/*
 * Sets up the camera, VivaTome device, HXP120 shutter and reflector changer for calibration and
 * runs the wizard steps that use them. Initialize snapshots each device's settings, applies
 * calibration settings in one synchronous request and takes the hardware context. For each wizard
 * step, PreStepActions sets the shutters, calibration pattern and live view, and PostStepActions
 * starts the step's acquisition or, for the calculation step, cancels it. The calculation runs
 * ElnerioCalibration asynchronously on the pattern and fluorescent chart images and reports through
 * ProgressChanged, CalibrationStarted and CalibrationCompleted. Uninitialize cancels pending work,
 * restores the snapshots, saves UI options and releases the hardware context.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.VivaTome;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Passes itself to the HardwareContext it creates as that context's delegate, so
    /// HardwareAllocator calls back into ActiveStateChanged and CanReleaseTo.
    /// </summary>
    public class VivaTomeCalibrationWizardCore : BindableObject, IHardwareContextDelegate, IDisposable
    {
        #region Private member variables

        /// <summary>
        /// Allowed distance of the center line from the frame middle, as a fraction of frame width
        /// rather than a percentage; IsCenterLinePositionInvalid multiplies it by the width.
        /// </summary>
        private const double CenterLineDeviationPercentage = 0.2;

        private const bool DefaultIsOptionsControlCollapsed = false;
        private const bool DefaultIsRasterDisplayActivated = true;
        /// <summary>
        /// Section key for every value read and written in InitializationSettings, and the
        /// requester name of the initial apply request in Initialize.
        /// </summary>
        private const string UniqueName = "VivaTomeCalibrationWizard";

        private bool disposed = false;

        /// <summary>
        /// Created in the constructor, activated in Initialize, and released and set to null by
        /// ReleaseHardwareContext, so a second Initialize after Uninitialize fails the null check
        /// there.
        /// </summary>
        private HardwareContext hardwareContext = null;
        private Rect currentCameraFrame = new Rect();

        /// <summary>
        /// Stays null when no reflector changer is found; InitializeReflectorChanger then treats
        /// the light path as clear.
        /// </summary>
        private Zenlelio.Micro.Devices.Mtb.ReflectorChanger reflectorChanger = null;
        /// <summary>
        /// Clones of each device's actual parameters, taken before the calibration settings are
        /// applied; RestoreHardwareState merges only those that are not null.
        /// </summary>
        private ParameterCollectionGroup vivaTomeStartupState = null;
        private ParameterCollectionGroup cameraStartupState = null;
        private ParameterCollectionGroup hxp120ShutterStartupState = null;
        private ParameterCollectionGroup reflectorChangerStartupState = null;

        /// <summary>
        /// Serializes UpdateCenterLineRange, which both SelectImageSource and the camera's
        /// LiveImageRectangle notifications call.
        /// </summary>
        private object updateCenterLineLock = new object();

        /// <summary>
        /// Shared by InitiateCalibration and CalibrationFunction_CancellationCompleted, so the
        /// decision to start a calibration is made in only one of them.
        /// </summary>
        private object calibrationFunctionLock = new object();

        private bool createNewShadingCorrection;
        private bool isShadingCorrectionAvailable;
        private bool isOptionsControlCollapsed;

        private bool isRasterDisplayActivated;

        /// <summary>
        /// -1 means no known position; ExtractPreviousCalibrationInformation may load one, and
        /// UpdateCenterLineRange recenters any value outside the current frame.
        /// </summary>
        private double centerLinePosition;

        /// <summary>
        /// Written only through SelectImageSource; while true, AcquireSnap hands out the test image
        /// instead of acquiring from the camera.
        /// </summary>
        private bool useTestImage;
        private ImageDocument testImage;

        /// <summary>
        /// Not null only while a snap is in flight; CameraFunction_Completed and
        /// AbortSnapAcquisition set it back to null.
        /// </summary>
        private CameraFunction snapFunction;

        /// <summary>
        /// Input of the alignment step. PostStepActions assigns the new document at once, and the
        /// asynchronous snap fills it later.
        /// </summary>
        private ImageDocument calibrationPatternImage;

        /// <summary>
        /// Created by each StartCalibration and stopped and disposed by
        /// StopCalibrationProgressTimer when the calculation completes or is aborted.
        /// </summary>
        private System.Timers.Timer calibrationProgressTimer;

        private ImageDocument fluorescentChartImage;

        /// <summary>
        /// Tells CalibrationFunction_CancellationCompleted whether it must start the calculation
        /// once the previous run has finished cancelling.
        /// </summary>
        private bool isCalibrationStartedInEventHandler;

        #endregion

        #region  Constructor

        public VivaTomeCalibrationWizardCore()
        {
            // The instance is passed as its own hardware context delegate; the context is only
            // activated later, in Initialize.
            this.hardwareContext = new HardwareContext(this);
            this.createNewShadingCorrection = true;
            this.isShadingCorrectionAvailable = false;
            this.centerLinePosition = -1;

            // One calibration function is kept for the object's lifetime, reused by every
            // calculation run and disposed in Dispose.
            this.CalibrationFunction = new ElnerioCalibration();

            this.IsInitialized = false;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised by snap progress, and once a second during calculation from the progress timer's
        /// Elapsed callback; with no SynchronizingObject set, System.Timers.Timer raises Elapsed on
        /// a thread-pool thread.
        /// </summary>
        public event EventHandler<System.ComponentModel.ProgressChangedEventArgs> ProgressChanged;
        /// <summary>
        /// The payload string is empty when the calculation started and holds the error message
        /// when StartCalibration refused to start.
        /// </summary>
        public event EventHandler<Micro.EventArgs<string>> CalibrationStarted;
        /// <summary>
        /// Carries the processed image size, which is an empty Size whenever the calculation was
        /// cancelled, failed or gave no valid size.
        /// </summary>
        public event EventHandler<VivaTomeCalibrationCompletedEventArgs> CalibrationCompleted;
        /// <summary>
        /// Forwards the snap function's completion; an acquisition step's PostStepActions returns
        /// Unknown status until this fires.
        /// </summary>
        public event EventHandler<FunctionCompletedEventArgs> AcquisitionCompleted;

        #endregion

        #region Internal properties

        internal ElnerioCalibration CalibrationFunction
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only by UpdateCenterLineRange, from the camera's live rectangle or from the test
        /// image's bounds.
        /// </summary>
        internal Rect CurrentCameraFrame
        {
            get { return this.currentCameraFrame; }
            private set
            {
                if (this.currentCameraFrame != value)
                {
                    this.currentCameraFrame = value;
                    this.OnPropertyChanged("CurrentCameraFrame");
                }
            }
        }

        /// <summary>
        /// Replaced by a new document each time StartCalibration runs; its content is only
        /// meaningful once IsCalibrationImageValid is true.
        /// </summary>
        internal ImageDocument CalibrationImage
        {
            get;
            private set;
        }

        /// <summary>
        /// Cleared when a calculation starts and set by CalibrationFunction_Completed only when the
        /// run succeeded with a valid processed size.
        /// </summary>
        internal bool IsCalibrationImageValid
        {
            get;
            private set;
        }

        internal ImageDocument FluorescentChartImage
        {
            get { return this.fluorescentChartImage; }
            private set { this.fluorescentChartImage = value; }
        }

        internal bool IsCenterLinePositionInvalid
        {
            // True when the line is further from the frame middle than 20% of the width. For a
            // 1000-pixel frame at Left 0, 750 gives |750 − 500| = 250 > 200, so it is invalid,
            // while 650 gives 150 and is accepted.
            get { return (System.Math.Abs(this.CenterLinePosition - this.CurrentCameraFrame.Left - (this.CurrentCameraFrame.Width / 2)) > (this.CurrentCameraFrame.Width * CenterLineDeviationPercentage)); }
        }

        /// <summary>
        /// Read by LoadParameters and written back by SaveParameters, so it carries over between
        /// wizard sessions.
        /// </summary>
        internal bool IsOptionsControlCollapsed
        {
            get { return this.isOptionsControlCollapsed; }
            set
            {
                if (this.isOptionsControlCollapsed != value)
                {
                    this.isOptionsControlCollapsed = value;
                    this.OnPropertyChanged("IsOptionsControlCollapsed");
                }
            }
        }

        internal bool? OriginalIsRangeIndicatorActive { get; set; }

        /// <summary>
        /// Restored from settings only when InitializationSettings is available, and saved back in
        /// SaveParameters.
        /// </summary>
        internal bool IsRasterDisplayActivated
        {
            get { return this.isRasterDisplayActivated; }
            set
            {
                if (this.isRasterDisplayActivated != value)
                {
                    this.isRasterDisplayActivated = value;
                    this.OnPropertyChanged("IsRasterDisplayActivated");
                }
            }
        }

        /// <summary>
        /// Set by ExtractPreviousCalibrationInformation; true means a stored calibration has both
        /// images, so the shading correction can be reused instead of acquired.
        /// </summary>
        internal bool IsShadingCorrectionAvailable
        {
            get { return this.isShadingCorrectionAvailable; }
            set
            {
                if (this.isShadingCorrectionAvailable != value)
                {
                    this.isShadingCorrectionAvailable = value;
                    this.OnPropertyChanged("IsShadingCorrectionAvailable");
                }
            }
        }

        /// <summary>
        /// Drives the horizontal center passed to the calibration and is kept inside the current
        /// frame by UpdateCenterLineRange.
        /// </summary>
        internal double CenterLinePosition
        {
            get { return this.centerLinePosition; }
            set
            {
                if (this.centerLinePosition != value)
                {
                    this.centerLinePosition = value;
                    this.OnPropertyChanged("CenterLinePosition");
                }
            }
        }

        /// <summary>
        /// The setter raises a change notification on every assignment, even for the same instance;
        /// Dispose disposes whatever document is held here.
        /// </summary>
        internal ImageDocument TestImage
        {
            get
            {
                return this.testImage;
            }
            set
            {
                this.testImage = value;
                this.OnPropertyChanged("TestImage");
            }
        }

        /// <summary>
        /// Chooses the path in GetShadingCorrection: true acquires a new fluorescent chart snap,
        /// false reuses the chart stored with the previous calibration.
        /// </summary>
        internal bool CreateNewShadingCorrection
        {
            get { return this.createNewShadingCorrection; }
            set
            {
                if (this.createNewShadingCorrection != value)
                {
                    this.createNewShadingCorrection = value;
                    this.OnPropertyChanged("CreateNewShadingCorrection");
                }
            }
        }

        internal bool UseTestImage
        {
            get { return this.useTestImage; }
            private set
            {
                if (this.useTestImage != value)
                {
                    this.useTestImage = value;
                    this.OnPropertyChanged("UseTestImage");
                }
            }
        }

        /// <summary>
        /// Camera, VivaTome and Objective are assigned in Initialize; Camera and VivaTome are
        /// required, and Initialize returns an error before going on if either lookup throws.
        /// </summary>
        internal Camera Camera
        {
            get;
            private set;
        }

        internal VivaTomeHardware VivaTome
        {
            get;
            private set;
        }

        internal ObjectiveChanger Objective
        {
            get;
            private set;
        }

        /// <summary>
        /// May be null when no HXP120 shutter is present; every use in this class checks for that.
        /// </summary>
        internal HXP120Shutter Hxp120Shutter
        {
            get;
            private set;
        }

        internal bool IsInitialized
        {
            get;
            private set;
        }

        #endregion

        #region Public methods

        public void ActiveStateChanged(bool newState)
        {
            // Nothing to do
        }

        public bool CanReleaseTo(HardwareContext newContext)
        {
            return false;  // don't give up control on HardwareContext switching
        }

        /// <summary>
        /// Prepares the hardware for a wizard step before the user acts on it. Each step sets its
        /// own combination of live view, VivaTome shutter, calibration pattern and HXP120 shutter,
        /// and then clears that step's earlier result.
        /// </summary>
        internal void PreStepActions(VivaTomeCalibrationWizardStep wizardStep)
        {
            switch (wizardStep)
            {
                case VivaTomeCalibrationWizardStep.AlignmentCalibration:
                    // Passing false leaves the camera's PropertyChanged subscription as it is.
                    this.StartCameraLive(false);

                    this.VivaTome.IsDeviceOff = false;
                    // The pattern image is taken with the VivaTome shutter closed and the
                    // calibration pattern switched on.
                    this.VivaTome.IsShutterClosed = true;
                    this.VivaTome.IsCalibrationPatternOff = false;
                    this.VivaTome.Apply();

                    if (this.Hxp120Shutter != null)
                    {
                        this.Hxp120Shutter.IsClosed = true;
                        this.Hxp120Shutter.Apply();
                    }

                    // Drops the previous pattern image, so StartCalibration refuses to run until a
                    // new one is acquired.
                    this.calibrationPatternImage = null;
                    break;

                case VivaTomeCalibrationWizardStep.FactorCalibration:
                    // Cancels any running calculation before the light path and shutters change
                    // under it.
                    this.AbortCalibration();
                    VivaTomeCalibrationWizardCore.SwitchLightpathToCamera();
                    this.StartCameraLive(false);

                    this.VivaTome.IsDeviceOff = false;
                    // The fluorescent chart is imaged with the pattern off and both shutters open,
                    // the reverse of the alignment step.
                    this.VivaTome.IsCalibrationPatternOff = true;
                    this.VivaTome.IsShutterClosed = false;
                    this.VivaTome.Apply();

                    if (this.Hxp120Shutter != null)
                    {
                        this.Hxp120Shutter.IsClosed = false;
                        this.Hxp120Shutter.Apply();
                    }

                    this.fluorescentChartImage = null;
                    break;

                case VivaTomeCalibrationWizardStep.Calculation:
                    // Stops live view but keeps the PropertyChanged hook, so frame changes still
                    // update the center line.
                    this.StopCameraLive(false);

                    this.VivaTome.IsShutterClosed = true;
                    this.VivaTome.IsCalibrationPatternOff = true;
                    this.VivaTome.Apply();

                    if (this.Hxp120Shutter != null)
                    {
                        this.Hxp120Shutter.IsClosed = true;
                        this.Hxp120Shutter.Apply();
                    }

                    // Starts the calculation with whatever images and center line are current;
                    // InitiateCalibration first waits for any cancelled run to finish.
                    this.InitiateCalibration();
                    break;
            }
        }

        /// <summary>
        /// Ends a wizard step. Acquisition steps return Unknown status while an asynchronous snap
        /// is pending and Normal when the test image is used; completion comes through
        /// AcquisitionCompleted.
        /// </summary>
        internal VivaTomeCalibrationWizardResult PostStepActions(VivaTomeCalibrationWizardStep wizardStep)
        {
            switch (wizardStep)
            {
                case VivaTomeCalibrationWizardStep.AlignmentCalibration:
                    // The out argument writes the new document straight into the field, so the
                    // field holds a document that is still being filled.
                    return this.AcquireSnap(out this.calibrationPatternImage);

                case VivaTomeCalibrationWizardStep.FactorCalibration:
                    return this.GetShadingCorrection(out this.fluorescentChartImage);

                case VivaTomeCalibrationWizardStep.Calculation:
                    // Leaving the calculation step cancels the run and stops progress reporting.
                    this.AbortCalibration();
                    return new VivaTomeCalibrationWizardResult();

                default:
                    return new VivaTomeCalibrationWizardResult();
            }
        }

        /// <summary>
        /// Returns a normal result at once if already initialized. Any failure before IsInitialized
        /// is set leaves the object uninitialized, so Uninitialize does nothing and no device
        /// snapshot is restored.
        /// </summary>
        internal VivaTomeCalibrationWizardResult Initialize()
        {
            if (this.IsInitialized)
            {
                return new VivaTomeCalibrationWizardResult();
            }

            try
            {
                // Camera and VivaTome lookups report failure by throwing a localized exception,
                // which becomes an Error result carrying its localize id and message.
                this.Camera = VivaTomeWizardHelpers.GetVivaTomeCamera();
            }
            catch (VivaTomeCalibrationLocalizedException e)
            {
                return new VivaTomeCalibrationWizardResult(VivaTomeCalibrationWizardStatus.Error, e.LocalizeId, e.Message);
            }

            try
            {
                this.VivaTome = VivaTomeWizardHelpers.GetVivaTomeDevice();
            }
            catch (VivaTomeCalibrationLocalizedException e)
            {
                return new VivaTomeCalibrationWizardResult(VivaTomeCalibrationWizardStatus.Error, e.LocalizeId, e.Message);
            }

            this.Objective = new ObjectiveChanger();
            this.Objective.ConnectComplete();

            // The shutter and reflector changer are optional; the later initialize and restore
            // steps check each for null.
            this.Hxp120Shutter = VivaTomeWizardHelpers.GetHXP120Shutter();
            this.reflectorChanger = VivaTomeWizardHelpers.GetReflectorChanger();

            // Options are loaded before the hardware context is requested, so they are in place
            // even when activation fails.
            this.LoadParameters(InitializationSettings.Instance);

            // Activation fails if another context holds the hardware; CanReleaseTo returning false
            // keeps this context once it has been taken.
            if (this.hardwareContext == null || !HardwareAllocator.Instance.TryActivate(this.hardwareContext))
            {
                return new VivaTomeCalibrationWizardResult(VivaTomeCalibrationWizardStatus.Error, "VivaTomeCalibrationWizard_ErrorInitializationHWControl", "Failed to get hardware control.");
            }

            // Reads the stored center line before live view starts, so the first
            // UpdateCenterLineRange can keep it when it lies inside the frame.
            this.ExtractPreviousCalibrationInformation();

            ParameterCollectionGroup parameterGroup = new ParameterCollectionGroup();
            // Each initializer first clones its device's current parameters for
            // RestoreHardwareState and then adds its calibration settings to the shared group.
            this.InitializeCamera(parameterGroup);
            this.InitializeVivaTome(parameterGroup);
            this.InitializeHxp120Shutter(parameterGroup);
            bool isReflectorChangerEmpty = this.InitializeReflectorChanger(parameterGroup);

            // All device settings go out in one synchronous apply request with a Timeout of 10.
            ServiceRequest serviceRequest = new ServiceRequest(UniqueName, "ApplyParameterCollectionsSync", parameterGroup);
            HardwareFunction function = new HardwareFunction(serviceRequest) { Timeout = 10 };
            function.Execute();

            this.IsInitialized = true;

            // A true result means the light path is clear of a mounted reflector, or that the
            // changer was set to an empty position; otherwise the wizard goes on with a warning.
            if (isReflectorChangerEmpty)
            {
                return new VivaTomeCalibrationWizardResult();
            }
            else
            {
                return new VivaTomeCalibrationWizardResult(VivaTomeCalibrationWizardStatus.Warning, "VivaTomeCalibrationWizard_WarningEmptyReflectorBlock", "Make sure the reflector changer is set to an empty position.");
            }
        }

        /// <summary>
        /// Undoes Initialize in a fixed order: cancel the snap and the calculation, stop live view
        /// and unhook the camera, restore device settings, save options, and release the hardware
        /// context last.
        /// </summary>
        internal void Uninitialize()
        {
            if (!this.IsInitialized)
            {
                return;
            }

            // Aborting unsubscribes the completion handlers first, so cancelled work does not
            // raise events after the hardware has been restored.
            this.AbortSnapAcquisition();
            this.AbortCalibration();

            if (this.Camera != null)
            {
                this.StopCameraLive(true);
            }

            this.RestoreHardwareState();
            this.SaveParameters(InitializationSettings.Instance);
            this.ReleaseHardwareContext();
            this.IsInitialized = false;
        }

        /// <summary>
        /// Returns true and the test image when one is requested and loaded; otherwise it falls
        /// back to the camera's live image and returns false, even when a test image was requested
        /// but none is loaded.
        /// </summary>
        internal bool SelectImageSource(bool selectTestImage, out ImageDocument sourceImage)
        {
            bool useTestImage = selectTestImage && this.testImage != null;

            if (useTestImage)
            {
                // Assigns the backing field directly, so no UseTestImage change notification is
                // raised here.
                this.useTestImage = true;
                // Stops live view and unhooks the camera, so live rectangle changes no longer move
                // the center line while the test image is shown.
                this.StopCameraLive(true);

                // Recomputes the frame from the test image bounds instead of the camera's live
                // rectangle.
                this.UpdateCenterLineRange();

                sourceImage = this.testImage;
                return true;
            }

            // Passing true hooks PropertyChanged again before live starts, without adding a
            // duplicate subscription.
            this.StartCameraLive(true);
            this.useTestImage = false;

            this.UpdateCenterLineRange();

            sourceImage = this.Camera.LiveImageDocument;
            return false;
        }

        /// <summary>
        /// Writes the acquired input images to the diagnostic output folder. It does nothing while
        /// a calculation or a snap is still running, since either image may still be changing.
        /// </summary>
        internal void SaveCalibrationInput()
        {
            if (this.CalibrationFunction != null)
            {
                // WaitOne(0) only tests the started handle without blocking; a signalled handle
                // means the function is running.
                if (((IGetJobHandles)this.CalibrationFunction).GetIsStartedHandle().WaitOne(0))
                {
                    return;
                }
            }

            if (this.snapFunction != null)
            {
                if (((IGetJobHandles)this.snapFunction).GetIsStartedHandle().WaitOne(0))
                {
                    return;
                }
            }

            // Save all acquired calibration pattern image
            if (this.calibrationPatternImage != null)
            {
                // Each image is copied into a temporary document with its metadata, and only that
                // copy is saved and disposed; the wizard's own image is left unchanged.
                using (ImageDocument outputImage = new ImageDocument())
                {
                    CopyImage copyFunction = new CopyImage();
                    copyFunction.Input = this.calibrationPatternImage;
                    copyFunction.Output = outputImage;
                    copyFunction.Execute();

                    outputImage.SetMetadata(this.calibrationPatternImage.Metadata.Clone(true));
                    outputImage.SaveAs(Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.DiagnosticOutput), "VivaTomeCalibrationWizard_CalibrationPattern.czi"));
                }
            }

            // Save all acquired fluorescent chart image
            if (this.fluorescentChartImage != null)
            {
                using (ImageDocument outputImage = new ImageDocument())
                {
                    CopyImage copyFunction = new CopyImage();
                    copyFunction.Input = this.fluorescentChartImage;
                    copyFunction.Output = outputImage;
                    copyFunction.Execute();

                    outputImage.SetMetadata(this.fluorescentChartImage.Metadata.Clone());
                    outputImage.SaveAs(Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.DiagnosticOutput), "VivaTomeCalibrationWizard_FluorescentChart.czi"));
                }
            }
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Follows the standard dispose pattern: managed members are released only when disposing
        /// is true, and the flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // free managed resources

                    if (this.CalibrationFunction != null)
                    {
                        this.CalibrationFunction.Dispose();
                        this.CalibrationFunction = null;
                    }

                    if (this.snapFunction != null)
                    {
                        this.snapFunction.Dispose();
                        this.snapFunction = null;
                    }

                    if (this.hardwareContext != null)
                    {
                        this.hardwareContext.Dispose();
                        this.hardwareContext = null;
                    }

                    if (this.calibrationPatternImage != null)
                    {
                        this.calibrationPatternImage.Dispose();
                        this.calibrationPatternImage = null;
                    }

                    if (this.testImage != null)
                    {
                        this.testImage.Dispose();
                        this.testImage = null;
                    }

                    if (this.fluorescentChartImage != null)
                    {
                        this.fluorescentChartImage.Dispose();
                        this.fluorescentChartImage = null;
                    }

                    if (this.CalibrationImage != null)
                    {
                        this.CalibrationImage.Dispose();
                        this.CalibrationImage = null;
                    }

                    if (this.calibrationProgressTimer != null)
                    {
                        this.calibrationProgressTimer.Dispose();
                        this.calibrationProgressTimer = null;
                    }
                }

                this.disposed = true;
            }
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Puts the VivaTome camera into the current light path; returns false and changes nothing
        /// when that camera cannot be found.
        /// </summary>
        private static bool SwitchLightpathToCamera()
        {
            // To work properly, Luminist requires that the camera belongs to the
            // lightpath of the current experiment. Please note that another observation
            // port does not affect this observation port, so there won't be undesired
            // effects for the user experience

            var camera = VivaTomeWizardHelpers.GetImmediateVivaTomeCamera();

            if (camera == null)
            {
                return false;
            }

            LightPathHelper.RecursiveLightPathSetter(camera, string.Empty, null);
            return true;
        }

        /// <summary>
        /// Releases the context from HardwareAllocator before disposing it, then nulls the field so
        /// a second call does nothing.
        /// </summary>
        private void ReleaseHardwareContext()
        {
            if (this.hardwareContext != null)
            {
                HardwareAllocator.Instance.Release(this.hardwareContext);
                this.hardwareContext.Dispose();
                this.hardwareContext = null;
            }
        }

        /// <summary>
        /// Starts the calculation only after any previous run has finished cancelling. If the
        /// function is still running, CalibrationFunction_CancellationCompleted starts the new run
        /// when the old one completes; otherwise it starts here directly.
        /// </summary>
        private void InitiateCalibration()
        {
            this.AbortCalibration();

            // Set before taking the lock, so a cancellation completing in the meantime finds the
            // flag set once it gets the lock.
            this.isCalibrationStartedInEventHandler = true;

            lock (this.calibrationFunctionLock)
            {
                // Subscribes before testing the started handle, so a run that completes after the
                // test is not missed.
                this.CalibrationFunction.Completed += this.CalibrationFunction_CancellationCompleted;

                // The completion handler waits on the same lock. If the run finishes between
                // subscribing and this test, the flag is cleared here and the handler, once it
                // gets the lock, only unsubscribes, so the calculation never starts twice.
                if (!((IGetJobHandles)this.CalibrationFunction).GetIsStartedHandle().WaitOne(0))
                {
                    // Since the event handler will only be called on state changes (started to completed),
                    // the handler should not be called when the function is already completed.

                    this.isCalibrationStartedInEventHandler = false;
                    this.CalibrationFunction.Completed -= this.CalibrationFunction_CancellationCompleted;

                    this.EvaluatedCalibrationStart();
                }
            }
        }

        // NOTE: Be aware that this call might lock the UI thread, since the call to start the
        //       processing chain will initialize with gpu if the processing chain has
        //       not been initialized before.
        private void EvaluatedCalibrationStart()
        {
            // Turns the start result into the CalibrationStarted event: an empty message means
            // started, a non-empty one is the reason it did not start.
            VivaTomeCalibrationWizardResult startCalibrationResult = this.StartCalibration();
            if (startCalibrationResult.Status == VivaTomeCalibrationWizardStatus.Normal)
            {
                this.OnCalibrationStarted(new Micro.EventArgs<string>(string.Empty));
            }
            else
            {
                this.OnCalibrationStarted(new Micro.EventArgs<string>(startCalibrationResult.Message));
            }
        }

        /// <summary>
        /// Gives the fluorescent chart image either by snapping a new one or by copying the chart
        /// stored with the previous calibration, depending on CreateNewShadingCorrection.
        /// </summary>
        private VivaTomeCalibrationWizardResult GetShadingCorrection(out ImageDocument acquiredImage)
        {
            if (this.createNewShadingCorrection)
            {
                return this.AcquireSnap(out acquiredImage);
            }
            else
            {
                VivatomeCalibration vivaTomeCalibration = CalibrationManager.Instance.GetCalibrationFor<VivatomeCalibration>();

                // Reuse needs a stored calibration with a chart image; otherwise the result is an
                // error and the out image is null, which later makes StartCalibration fail.
                if (vivaTomeCalibration == null || vivaTomeCalibration.FluorescentChartImage == null)
                {
                    acquiredImage = null;
                    return new VivaTomeCalibrationWizardResult(VivaTomeCalibrationWizardStatus.Error, "VivaTomeCalibrationWizard_ErrorNoPreviousCalibration", "No previous calibration data found.");
                }

                // Copies into a new document instead of handing out the stored calibration's own
                // image.
                acquiredImage = new ImageDocument();
                acquiredImage.InitializeFrom(vivaTomeCalibration.FluorescentChartImage);

                return new VivaTomeCalibrationWizardResult();
            }
        }

        /// <summary>
        /// With a test image active the same test image instance is returned for every step and the
        /// result is Normal; otherwise a snap starts asynchronously.
        /// </summary>
        private VivaTomeCalibrationWizardResult AcquireSnap(out ImageDocument acquiredImage)
        {
            if (this.useTestImage)
            {
                acquiredImage = this.testImage;
                return new VivaTomeCalibrationWizardResult();
            }

            acquiredImage = null;

            this.StartSnapAcquisition(out acquiredImage);

            // Unknown status tells the caller the image is still being acquired;
            // AcquisitionCompleted reports the outcome.
            return new VivaTomeCalibrationWizardResult(VivaTomeCalibrationWizardStatus.Unknown, string.Empty, string.Empty);
        }

        /// <summary>
        /// Any previous snap is cancelled and unhooked first, so only the newest snap reports
        /// progress and completion.
        /// </summary>
        private void StartSnapAcquisition(out ImageDocument acquiredImage)
        {
            this.AbortSnapAcquisition();

            acquiredImage = new ImageDocument();
            this.snapFunction = this.Camera.CreateAcquisitionFunction(acquiredImage);
            this.snapFunction.Completed += this.CameraFunction_Completed;
            this.snapFunction.ProgressChanged += this.CameraFunction_ProgressChanged;
            this.snapFunction.ExecuteAsync();
        }
        /// <summary>
        /// Unsubscribes before cancelling so the cancelled snap raises no Completed or
        /// ProgressChanged through this class.
        /// </summary>
        private void AbortSnapAcquisition()
        {
            if (this.snapFunction != null)
            {
                this.snapFunction.Completed -= this.CameraFunction_Completed;
                this.snapFunction.ProgressChanged -= this.CameraFunction_ProgressChanged;
                this.snapFunction.Cancel();
                this.snapFunction = null;
            }
        }

        /// <summary>
        /// Checks the inputs, wires them into the calibration function, starts it asynchronously
        /// and starts the once-a-second progress timer. Every error result returns before anything
        /// is started or changed.
        /// </summary>
        private VivaTomeCalibrationWizardResult StartCalibration()
        {
            // The cast truncates, so a position of 688.7 becomes 688 and -1 stays -1, which the
            // range check rejects.
            int horizontalCenterLine = (int)this.CenterLinePosition;

            if (this.calibrationPatternImage == null || this.fluorescentChartImage == null)
            {
                return new VivaTomeCalibrationWizardResult(VivaTomeCalibrationWizardStatus.Error, "VivaTomeCalibrationWizard_ErrorCalibrationNoImages", "Calibration images not acquired. Calibration failed.");
            }

            // Pattern and chart must match in both dimensions, since the calibration works on them
            // pixel for pixel.
            if (this.calibrationPatternImage.Bounds.SizeX != this.fluorescentChartImage.Bounds.SizeX ||
                this.calibrationPatternImage.Bounds.SizeY != this.fluorescentChartImage.Bounds.SizeY)
            {
                return new VivaTomeCalibrationWizardResult(VivaTomeCalibrationWizardStatus.Error, "VivaTomeCalibrationWizard_ErrorCalibrationInconsistentImages", "Acuired images are inconsistent. Calibration failed.");
            }

            // Accepts 0 through SizeX; a 1376-pixel-wide image accepts 0 to 1376.
            if (horizontalCenterLine < 0 || horizontalCenterLine > this.calibrationPatternImage.Bounds.SizeX)
            {
                return new VivaTomeCalibrationWizardResult(VivaTomeCalibrationWizardStatus.Error, "VivaTomeCalibrationWizard_ErrorCalibrationInvalidCenterLine", "Center line position is invalid. Calibration failed.");
            }

            // A new output document is created for every run, and validity is reset until
            // CalibrationFunction_Completed confirms a size.
            this.IsCalibrationImageValid = false;
            this.CalibrationImage = new ImageDocument();

            this.CalibrationFunction.PatternImage = this.calibrationPatternImage;
            this.CalibrationFunction.FLChartImage = this.fluorescentChartImage;
            this.CalibrationFunction.CalibrationImage = this.CalibrationImage;

            this.CalibrationFunction.HorizontalCenter = horizontalCenterLine;

            // Removing before adding keeps exactly one subscription when StartCalibration runs
            // again on the same function.
            this.CalibrationFunction.Completed -= this.CalibrationFunction_Completed;
            this.CalibrationFunction.Completed += this.CalibrationFunction_Completed;

            this.CalibrationFunction.ExecuteAsync();

            // Timer Interval is in milliseconds, so progress is polled once a second until
            // StopCalibrationProgressTimer runs.
            this.calibrationProgressTimer = new System.Timers.Timer();
            this.calibrationProgressTimer.Interval = 1000;
            this.calibrationProgressTimer.Elapsed += this.CalibrationProgressTimer_Elapsed;
            this.calibrationProgressTimer.Start();

            return new VivaTomeCalibrationWizardResult();
        }

        private void StopCalibrationProgressTimer()
        {
            if (this.calibrationProgressTimer != null)
            {
                this.calibrationProgressTimer.Stop();
                this.calibrationProgressTimer.Dispose();
                this.calibrationProgressTimer = null;
            }
        }

        /// <summary>
        /// Stops the progress timer, removes both completion handlers and cancels the function.
        /// Because the handlers are removed first, a cancelled run raises no CalibrationCompleted.
        /// The function is used without a null check, so this only works before Dispose sets it to
        /// null.
        /// </summary>
        private void AbortCalibration()
        {
            this.StopCalibrationProgressTimer();

            this.CalibrationFunction.Completed -= this.CalibrationFunction_CancellationCompleted;
            this.CalibrationFunction.Completed -= this.CalibrationFunction_Completed;
            this.CalibrationFunction.Cancel();
        }

        /// <summary>
        /// Starts live only if not already running; true also renews the PropertyChanged hook
        /// without doubling it.
        /// </summary>
        private void StartCameraLive(bool resetEventHandlerHook)
        {
            if (resetEventHandlerHook)
            {
                this.Camera.PropertyChanged -= this.Camera_PropertyChanged;
                this.Camera.PropertyChanged += this.Camera_PropertyChanged;
            }

            if (!this.Camera.IsLiveRunning)
            {
                this.Camera.StartLive();
            }
        }

        /// <summary>
        /// Stops live only if running; false keeps the PropertyChanged hook for later frame
        /// updates.
        /// </summary>
        private void StopCameraLive(bool unhookEventHandler)
        {
            if (unhookEventHandler)
            {
                this.Camera.PropertyChanged -= this.Camera_PropertyChanged;
            }

            if (this.Camera.IsLiveRunning)
            {
                this.Camera.StopLive();
            }
        }

        /// <summary>
        /// Sets CurrentCameraFrame from the live rectangle, or from the test image bounds when the
        /// test image is active, and recenters the line when it falls outside the frame.
        /// </summary>
        private void UpdateCenterLineRange()
        {
            Rect liveFrameRectangle;
            double centerLineManipulationArea;

            lock (this.updateCenterLineLock)
            {
                liveFrameRectangle = this.Camera.LiveImageRectangle;

                // A test image always gives a frame at the origin with the image's own size.
                if (this.useTestImage && this.testImage != null)
                {
                    liveFrameRectangle = new Rect(new Point(0, 0), new Size(this.testImage.Bounds.SizeX, this.testImage.Bounds.SizeY));
                }

                centerLineManipulationArea = this.CenterLinePosition - liveFrameRectangle.Left;

                // Recenters when the offset leaves the span 0 to Width. With Left 0 and
                // Width 1376, the initial -1 is below 0, so the line becomes Round(688 + 0) = 688.
                if (centerLineManipulationArea < 0 || centerLineManipulationArea > liveFrameRectangle.Width)
                {
                    this.CenterLinePosition = Math.Round((liveFrameRectangle.Width / 2) + liveFrameRectangle.Left);
                }

                // Assigned last, so the frame notification fires after the center line has been
                // updated.
                this.CurrentCameraFrame = liveFrameRectangle;
            }
        }

        /// <summary>
        /// Applies registration options to the calibration function and UI options to this object.
        /// Without settings the built-in defaults are used; with settings, each value falls back to
        /// its default when missing.
        /// </summary>
        private void LoadParameters(IInitializationSettingsService initializationSettings)
        {
            if (this.CalibrationFunction == null)
            {
                return;
            }

            if (initializationSettings == null || string.IsNullOrEmpty(UniqueName))
            {
                this.CalibrationFunction.RegistrationMethod = VivaTomeCalibrationDefaults.CalibrationWizardDefaults.DefaultRegistrationMethod;
                this.CalibrationFunction.Quality = VivaTomeCalibrationDefaults.CalibrationWizardDefaults.DefaultQuality;
                this.CalibrationFunction.RegionOverlapPercentage = VivaTomeCalibrationDefaults.CalibrationWizardDefaults.DefaultRegionOverlapPercentage;
                this.CalibrationFunction.HorizontalRegions = VivaTomeCalibrationDefaults.CalibrationWizardDefaults.DefaultHorizontalRegions;
                this.CalibrationFunction.VericalRegions = VivaTomeCalibrationDefaults.CalibrationWizardDefaults.DefaultVerticalRegions;
                this.IsOptionsControlCollapsed = DefaultIsOptionsControlCollapsed;
            }
            else
            {
                // Enum values are stored as strings; an empty or unrecognised string gives the
                // default method or quality.
                this.CalibrationFunction.RegistrationMethod = Zenlelio.Micro.Utilities.PropertyConverter.GetEnumFromString<RegistrationMethod>(
                    initializationSettings.GetValue(UniqueName, "RegistrationMethod", string.Empty), VivaTomeCalibrationDefaults.CalibrationWizardDefaults.DefaultRegistrationMethod);
                this.CalibrationFunction.Quality = Zenlelio.Micro.Utilities.PropertyConverter.GetEnumFromString<RegistrationQuality>(
                    initializationSettings.GetValue(UniqueName, "Quality", string.Empty), VivaTomeCalibrationDefaults.CalibrationWizardDefaults.DefaultQuality);
                this.CalibrationFunction.RegionOverlapPercentage = initializationSettings.GetValue(UniqueName, "RegionOverlapPercentage", VivaTomeCalibrationDefaults.CalibrationWizardDefaults.DefaultRegionOverlapPercentage);
                this.CalibrationFunction.HorizontalRegions = initializationSettings.GetValue(UniqueName, "HorizontalRegions", VivaTomeCalibrationDefaults.CalibrationWizardDefaults.DefaultHorizontalRegions);
                this.CalibrationFunction.VericalRegions = initializationSettings.GetValue(UniqueName, "VerticalRegions", VivaTomeCalibrationDefaults.CalibrationWizardDefaults.DefaultVerticalRegions);
                this.IsOptionsControlCollapsed = initializationSettings.GetValue(UniqueName, "IsOptionsControlCollapsed", DefaultIsOptionsControlCollapsed);
                this.IsRasterDisplayActivated = initializationSettings.GetValue(UniqueName, "IsRasterDisplayActivated", DefaultIsRasterDisplayActivated);
            }
        }

        /// <summary>
        /// Only the two UI options are written; the registration values read by LoadParameters are
        /// never written back.
        /// </summary>
        private void SaveParameters(IInitializationSettingsService initializationSettings)
        {
            if (this.CalibrationFunction == null || initializationSettings == null || string.IsNullOrEmpty(UniqueName))
            {
                return;
            }

            // Registration parameters are fixed to default values
            initializationSettings.SetValue(UniqueName, "IsOptionsControlCollapsed", this.IsOptionsControlCollapsed);
            initializationSettings.SetValue(UniqueName, "IsRasterDisplayActivated", this.IsRasterDisplayActivated);
        }

        /// <summary>
        /// Needs a stored calibration with both a calibration image and a chart image. Otherwise
        /// the shading correction is marked unavailable and the center line is reset to -1 for
        /// UpdateCenterLineRange to recenter.
        /// </summary>
        private bool ExtractPreviousCalibrationInformation()
        {
            VivatomeCalibration vivaTomeCalibration = CalibrationManager.Instance.GetCalibrationFor<VivatomeCalibration>();

            if (vivaTomeCalibration == null || vivaTomeCalibration.CalibrationImage == null || vivaTomeCalibration.FluorescentChartImage == null)
            {
                this.IsShadingCorrectionAvailable = false;

                this.CenterLinePosition = -1;
                return false;
            }

            this.IsShadingCorrectionAvailable = true;
            // Takes the starting center line from the stored calibration image.
            this.CenterLinePosition = vivaTomeCalibration.CalibrationImage.GetCenterLinePosition();

            return true;
        }

        /// <summary>
        /// Snapshots the camera, then asks for the full sensor frame, with auto exposure over that
        /// frame where supported. Each setting is added only when the camera reports the feature
        /// available or enabled.
        /// </summary>
        private void InitializeCamera(ParameterCollectionGroup parameterGroup)
        {
            if (this.Camera == null)
            {
                return;
            }

            this.cameraStartupState = this.Camera.ActualParameterGroup.Clone();

            ParameterCollection parameters = new ParameterCollection(this.Camera.ComponentId);

            // Both Frame and AutoExposureFrame use the maximum frame size, written as an
            // invariant-culture string.
            Rect cameraFrame = new Rect(this.Camera.MaxFrameSize);
            parameters.Add(new Parameter("Frame", PropertyConverter.GetInvariantStringFromRect(cameraFrame)));

            if (this.Camera.IsColorModeAvailable && this.Camera.IsColorModeEnabled)
            {
                parameters.Add(new Parameter("ColorMode", 0));
            }

            if (this.Camera.IsAdjustAvailable && this.Camera.IsAdjustEnabled)
            {
                parameters.Add(new Parameter("Adjust", 0.5));
            }

            if (this.Camera.IsAutoExposureFrameEnabled)
            {
                parameters.Add(new Parameter("AutoExposureFrame", PropertyConverter.GetInvariantStringFromRect(cameraFrame)));
            }

            if (this.Camera.IsLiveSpeedAvailable)
            {
                parameters.Add(new Parameter("LiveSpeed", 0));
            }

            if (this.Camera.IsResolutionAvailable)
            {
                parameters.Add(new Parameter("Resolution", 0));
            }

            if (this.Camera.IsBinningAvailable)
            {
                parameters.Add(new Parameter("Binning", 0));
            }

            if (this.Camera.IsAutoExposureAvailable)
            {
                parameters.Add(new Parameter("AutoExposure", true));
            }

            if (this.Camera.IsImageOrientationEnabled)
            {
                parameters.Add(new Parameter("ImageOrientation", 0));
            }

            // Removing before adding leaves a single subscription even when Initialize runs again.
            this.Camera.PropertyChanged -= this.Camera_PropertyChanged;
            this.Camera.PropertyChanged += this.Camera_PropertyChanged;

            parameterGroup.Add(parameters);
        }

        /// <summary>
        /// Snapshots the VivaTome, then sets acquisition and live processing to pass-through and
        /// ImageAveraging to 3.
        /// </summary>
        private void InitializeVivaTome(ParameterCollectionGroup parameterGroup)
        {
            if (this.VivaTome == null)
            {
                return;
            }

            this.vivaTomeStartupState = this.VivaTome.ActualParameterGroup.Clone();

            ParameterCollection parameters = new ParameterCollection(ComponentIds.VivaTome);

            parameters.Add(new Parameter("AcquisitionProcessingMode", PropertyConverter.GetInvariantStringFromEnum(VivaTomeImageProcessingMode.PassThroughProcessing)));
            parameters.Add(new Parameter("LiveProcessingMode", PropertyConverter.GetInvariantStringFromEnum(VivaTomeImageProcessingMode.PassThroughProcessing)));
            parameters.Add(new Parameter("ImageAveraging", 3));

            parameterGroup.Add(parameters);
        }

        /// <summary>
        /// Returns true when the light path is clear or was made clear by choosing an empty
        /// position, and false when the user must empty it. Only a manually operated changer is
        /// ever repositioned here.
        /// </summary>
        private bool InitializeReflectorChanger(ParameterCollectionGroup parameterGroup)
        {
            // With no changer or no configuration there is nothing to block the path, so it counts
            // as clear.
            if (this.reflectorChanger == null || this.reflectorChanger.Configuration == null)
            {
                return true;
            }

            // Check if actual state of reflector changer would fit.
            ChangerConfiguration changerConfiguration = this.reflectorChanger.Configuration;
            // Changer positions are 1-based and elements 0-based, so position 3 checks element 2;
            // an out-of-range position skips this check.
            int index = this.reflectorChanger.ActualPosition - 1;
            if (index >= 0 && index < changerConfiguration.ChangerElements.Count)
            {
                if (!changerConfiguration.ChangerElements[index].IsMounted ||
                    changerConfiguration.ChangerElements[index].Type == ChangerElementType.None)
                {
                    return true;
                }
            }

            // Semi- and fully motorized changers are never moved here, even if a suitable position
            // exists.
            if (this.reflectorChanger.Configuration.Motorization == DeviceConfiguration.MotorizationMode.SemiMotorized ||
                this.reflectorChanger.Configuration.Motorization == DeviceConfiguration.MotorizationMode.FullyMotorized)
            {
                // Motorized switching not allowed
                return false;
            }

            // Check all possible positions to see if can we switch to an empty (unmounted) position
            if (this.reflectorChanger.Configuration.Motorization != DeviceConfiguration.MotorizationMode.ManuallyOperated)
            {
                // Not a manually operated reflector changer,
                // switching allowed but cannot find suitable target position
                return false;
            }

            // Save startup state
            this.reflectorChangerStartupState = this.reflectorChanger.ActualParameterGroup.Clone();

            // The snapshot is already taken at this point, so RestoreHardwareState resets the
            // changer even when no empty position is found.
            ParameterCollection parameters = new ParameterCollection(ComponentIds.ReflectorChanger);
            bool isPositionFound = false;
            for (index = 0; index < changerConfiguration.ChangerElements.Count; ++index)
            {
                if (!changerConfiguration.ChangerElements[index].IsMounted ||
                    changerConfiguration.ChangerElements[index].Type == ChangerElementType.None)
                {
                    // Takes the first unmounted or empty element; element 0 becomes position 1.
                    // The position is set on the device object and also applied through the shared
                    // parameter group.
                    this.reflectorChanger.Position = index + 1;
                    parameters.Add(new Parameter("Position", index + 1));
                    isPositionFound = true;
                    break;
                }
            }

            // With every position occupied no parameters are added and the caller gets a warning
            // result.
            if (!isPositionFound)
            {
                return false;
            }

            parameterGroup.Add(parameters);
            return true;
        }

        /// <summary>
        /// Only a snapshot is taken; the shutter is opened and closed later by PreStepActions.
        /// </summary>
        private void InitializeHxp120Shutter(ParameterCollectionGroup parameterGroup)
        {
            if (this.Hxp120Shutter == null)
            {
                return;
            }

            this.hxp120ShutterStartupState = this.Hxp120Shutter.ActualParameterGroup.Clone();
        }

        /// <summary>
        /// Merges each device's snapshot into one group and applies it asynchronously, so
        /// Uninitialize does not wait for the hardware to finish.
        /// </summary>
        private void RestoreHardwareState()
        {
            ParameterCollectionGroup collectionGroup = new ParameterCollectionGroup();

            bool hasParameters = false;

            if (this.reflectorChanger != null && this.reflectorChangerStartupState != null)
            {
                collectionGroup.Merge(this.reflectorChangerStartupState);
                hasParameters = true;
            }

            if (this.Hxp120Shutter != null && this.hxp120ShutterStartupState != null)
            {
                collectionGroup.Merge(this.hxp120ShutterStartupState);
                hasParameters = true;
            }

            if (this.VivaTome != null)
            {
                if (this.vivaTomeStartupState != null)
                {
                    // The VivaTome always ends with its calibration pattern disabled, whether or
                    // not a snapshot exists.
                    VivaTomeWizardHelpers.EnsureCalibrationPatternDisabled(this.vivaTomeStartupState);
                    collectionGroup.Merge(this.vivaTomeStartupState);
                }
                else
                {
                    // Without a snapshot, a group holding only the pattern-disabled setting is
                    // applied.
                    ParameterCollectionGroup vivaTomeDefaultParameterGroup = new ParameterCollectionGroup();
                    VivaTomeWizardHelpers.EnsureCalibrationPatternDisabled(vivaTomeDefaultParameterGroup);
                    collectionGroup.Merge(vivaTomeDefaultParameterGroup);
                }

                hasParameters = true;
            }

            if (this.Camera != null && this.cameraStartupState != null)
            {
                collectionGroup.Merge(this.cameraStartupState);
                hasParameters = true;
            }

            if (hasParameters)
            {
                // Every merged collection is activated before the apply request is sent.
                collectionGroup.ActivateAll();

                ServiceRequest serviceRequest = new ServiceRequest("VivaTomeWizard_RestoreHardwareState", "ApplyParameterCollectionsSync", collectionGroup);
                HardwareFunction function = new HardwareFunction(serviceRequest);
                function.ExecuteAsync();
            }
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Each raiser checks for subscribers first; events are raised on whatever thread called
        /// it.
        /// </summary>
        private void OnProgressChanged(ProgressChangedEventArgs e)
        {
            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(this, e);
            }
        }

        private void OnAcquisitionCompleted(FunctionCompletedEventArgs e)
        {
            if (this.AcquisitionCompleted != null)
            {
                this.AcquisitionCompleted(this, e);
            }
        }

        private void OnCalibrationCompleted(VivaTomeCalibrationCompletedEventArgs e)
        {
            if (this.CalibrationCompleted != null)
            {
                this.CalibrationCompleted(this, e);
            }
        }

        private void OnCalibrationStarted(Micro.EventArgs<string> e)
        {
            if (this.CalibrationStarted != null)
            {
                this.CalibrationStarted(this, e);
            }
        }

        /// <summary>
        /// Only live rectangle changes matter; any other camera property change is ignored.
        /// </summary>
        private void Camera_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("LiveImageRectangle", StringComparison.Ordinal))
            {
                this.UpdateCenterLineRange();
            }
        }

        private void CameraFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            // Remove event handlers
            this.snapFunction.Completed -= this.CameraFunction_Completed;
            this.snapFunction.ProgressChanged -= this.CameraFunction_ProgressChanged;
            // Clearing the field lets SaveCalibrationInput and AbortSnapAcquisition see that no
            // snap is running.
            this.snapFunction = null;

            // Propagate event as VivaTomeAcquisitionFunction is not available anymore.
            this.OnAcquisitionCompleted(e);
        }

        private void CameraFunction_ProgressChanged(object sender, Micro.Utilities.UpdateProgressChangedEventArgs e)
        {
            this.OnProgressChanged(e);
        }

        /// <summary>
        /// Polls the calibration function's progress and rounds it to an integer, so 42.6 percent
        /// is reported as 43.
        /// </summary>
        private void CalibrationProgressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // This should give the onscreen progress bar an illusion of real time progress reporting!
                this.OnProgressChanged(new ProgressChangedEventArgs((int)Math.Round(this.CalibrationFunction.GetProgressInfo().PercentComplete), null));
            }
            catch (ArgumentException)
            {
                // Sometimes when the calibration function just started, then GetProgressInfo throws this exception,
                // but there is nothing we can do to ignore it!
            }
        }

        /// <summary>
        /// Runs when the previously running calculation completes after InitiateCalibration. It
        /// unsubscribes itself and starts the new run only if InitiateCalibration left the flag
        /// set.
        /// </summary>
        private void CalibrationFunction_CancellationCompleted(object sender, FunctionCompletedEventArgs e)
        {
            lock (this.calibrationFunctionLock)
            {
                this.CalibrationFunction.Completed -= this.CalibrationFunction_CancellationCompleted;

                if (this.isCalibrationStartedInEventHandler)
                {
                    this.EvaluatedCalibrationStart();
                }
            }
        }

        /// <summary>
        /// Ends a calculation: unsubscribes, stops progress polling and reports one
        /// CalibrationCompleted event. Only a successful run with a valid processed size marks the
        /// image valid and reports 100 percent.
        /// </summary>
        private void CalibrationFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.CalibrationFunction.Completed -= this.CalibrationFunction_Completed;

            // Stop progress timer
            this.StopCalibrationProgressTimer();

            Size calibrationImageSize;

            // Check the calibration process status to establish a result
            if (!e.Cancelled && e.Error == null)
            {
                bool validSize = false;
                // The processed size is only trusted when validSize is set; the ref flag starts
                // false.
                calibrationImageSize = this.CalibrationImage.GetSizeOfProcessedImage(ref validSize);
                if (validSize)
                {
                    this.IsCalibrationImageValid = true;
                    // Progress reaches 100 before the completion event, so listeners see the full
                    // bar first.
                    this.OnProgressChanged(new ProgressChangedEventArgs(100, null));
                }
                else
                {
                    // A run that succeeded without a valid size is reported as failed with a
                    // localized exception and an empty size; the function's own arguments are not
                    // forwarded.
                    this.OnCalibrationCompleted(new VivaTomeCalibrationCompletedEventArgs(new FunctionCompletedEventArgs(e.Function, new VivaTomeCalibrationLocalizedException("Calibration failed.", "VivaTomeCalibrationWizard_ErrorCalibrationFailed"), e.Cancelled, e.UserState), new Size()));
                    return;
                }
            }
            else
            {
                // Cancelled or failed runs forward the original arguments with an empty size and
                // mark the image invalid.
                calibrationImageSize = new Size();
                this.IsCalibrationImageValid = false;
            }

            this.OnCalibrationCompleted(new VivaTomeCalibrationCompletedEventArgs(e, calibrationImageSize));
        }

        #endregion
    }
}
