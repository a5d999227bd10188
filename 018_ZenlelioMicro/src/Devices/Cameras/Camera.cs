/*
 * Wraps one camera device as a set of bindable properties backed by two parameter collections:
 * setters write the target collection, and getters read the actual collection and fall back to a
 * default when a parameter is absent. A camera may own a slave camera. While the two are
 * synchronized, the synchronized setters, Apply and several function builders repeat their work on
 * the slave, and the pairing and the synchronization flag are mirrored into a shared
 * CameraInstance. Acquisition, exposure, white-balance and reference commands are returned as
 * CameraFunction objects, and most of them are tracked until they complete or are cancelled. Image
 * acquisition responses from the DeviceManager are matched against stored request ids and handled
 * on the WPF dispatcher, where they produce the overview bitmap or hand calibrations to
 * AddCalibrationMethod.
 */
namespace Zenlelio.Micro.Devices.Cameras
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Algorithm;
    using Zenlelio.Micro.Cameras;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.LM;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Defines a camera device.
    /// </summary>
    public class Camera : ImagingDevice, IDisposable
    {
        /// <summary>
        /// Signature of AddCalibrationMethod. The response handler calls it with a freshly built
        /// ShadingReference or BlackReferenceDocument and disposes that object in a finally block
        /// as soon as the call returns, so a receiver has to take whatever it needs during the call
        /// itself.
        /// </summary>
        public delegate void AddCalibration(CalibrationBase calibration);

        /// <summary>
        /// Static logger shared by all cameras. Here it only writes debug traces of the scaled-size
        /// calculations, and each trace is guarded by IsDebugEnabled so the format arguments are
        /// not evaluated when debug output is off.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(Camera));

        /// <summary>
        /// Values for the ColorMode property, which stores them as an integer in the "ColorMode"
        /// parameter.
        /// </summary>
        public const int ColorModeBW = 0;
        public const int ColorModeRGB = 1;

        /// <summary>
        /// Backing list for ParametersToSynchronize. It is static and so shared by every camera, it
        /// is built on first access, and that first access takes no lock.
        /// </summary>
        private static List<string> parametersToSynchronize;
        /// <summary>
        /// Built once when the type is initialized. It maps a device parameter key to one property
        /// name, or several separated by commas, for GetPropertyMapping. Its keys also mark
        /// parameters that already have a dedicated property, which keeps them out of
        /// ExtraParameterNames.
        /// </summary>
        private static Dictionary<string, string> parameterMappingTable = CreateParameterConversionTable();

        /// <summary>
        /// Collection that every setter writes to, opened by component id in the constructor.
        /// SetParametersToDefaultValue also changes its Parameter objects directly.
        /// </summary>
        public ParameterCollection targetParameters;
        /// <summary>
        /// Collection that every getter and every Is…Available/Is…Enabled check reads. A value
        /// written through a setter shows up here only after the actual set reports it, so a getter
        /// can still return the old value right after the setter runs.
        /// </summary>
        public ParameterCollection actualParameters;

        /// <summary>
        /// Public slave link. The constructor and CameraInstance_PropertyChanged assign this field
        /// directly. That skips the recursion check and the MasterCamera back link that the
        /// SlaveCamera setter maintains.
        /// </summary>
        public Camera slaveCamera;
        /// <summary>
        /// Back link to the camera whose SlaveCamera setter last attached this one. It is set only
        /// through the private MasterCamera setter.
        /// </summary>
        private Camera masterCamera;
        private bool isLiveRunning;
        /// <summary>
        /// When true, the camera never builds a slave from the shared CameraInstance, never writes
        /// its synchronization flag there, and ignores the instance's property changes. Slaves
        /// created by this class use the one-argument constructor, so they are not solo.
        /// </summary>
        private bool isSolo;
        /// <summary>
        /// When true and a slave exists, the synchronized setters, Apply, and the exposure and
        /// white-balance builders also act on the slave.
        /// </summary>
        private bool isSynchronized;
        /// <summary>
        /// Starts as the 1x1 placeholder from InitializeEmptyOverviewFrame. It is replaced only
        /// when the response to refreshOverviewRequest arrives.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource overviewBitmapSource;
        /// <summary>
        /// The three requests below are kept so that the response handler can recognise its own
        /// replies by RequestId. Only the most recent request of each kind is remembered, so
        /// creating a new function makes the response to an earlier one go unhandled.
        /// </summary>
        private ServiceRequest refreshOverviewRequest;
        private ServiceRequest defineShadingRequest;
        private ServiceRequest defineBlackReferenceRequest;
        /// <summary>
        /// Shared per-camera state obtained in the constructor. It supplies the live image
        /// document, the live frames-per-second calculator, the slave representative and the stored
        /// synchronization flag.
        /// </summary>
        private CameraInstance cameraInstance;
        /// <summary>
        /// Receives a tick from OnAcquireSnapImageCompleted for every tracked function that
        /// completes. FramesPerSecondCalculator returns it whenever live view is not running.
        /// </summary>
        private readonly FramesPerSecondCalculator continuousFramesPerSecondCalculator = new FramesPerSecondCalculator();
        /// <summary>
        /// Functions that have been created but have not yet completed or been cancelled. Every
        /// access locks on the collection itself, because completions can arrive from other
        /// threads.
        /// </summary>
        private ObservableCollection<FunctionBase> activeCameraFunctions = new ObservableCollection<FunctionBase>();
        /// <summary>
        /// Read when the shading response arrives, not when the function is created, so its value
        /// at response time decides the ShadingReference flag.
        /// </summary>
        private bool shadingWithReflector = false;
        /// <summary>
        /// Its State is overwritten with the CameraGeometry string each time a "CameraGeometry"
        /// property change passes through OnPropertyChanged.
        /// </summary>
        private CameraGeometry cameraGeometry = new CameraGeometry(0, 0);
        public CameraSetting cameraSetting;

        /// <summary>
        /// Cached results of the scaling calculations. They are recomputed from OnPropertyChanged
        /// and raise their own change notifications only when the value differs.
        /// </summary>
        private Rect scaledImageRectangle = new Rect();
        private Size scaledMaxImageSize = new Size();

        /// <summary>
        /// Created lazily through Usm2d. It serves as scratch space to parse and rebuild the
        /// serialized UnsharpMaskState string.
        /// </summary>
        private UnsharpMask2d usm2d;

        /// <summary>
        /// When null, shading and black references are still built from their responses but are
        /// disposed without being handed on.
        /// </summary>
        public AddCalibration AddCalibrationMethod;

        /// <summary>
        /// Creates a camera that is not solo, so a slave is built when the shared instance names
        /// one.
        /// </summary>
        public Camera(ComponentId componentId)
            : this(componentId, false)
        {
        }

        /// <summary>
        /// The parameter collections are opened before the scaled-size calculations because those
        /// read MaxImageSize, ImageRectangle and the magnification from actualParameters. The
        /// change notifications raised during construction match no case of the OnPropertyChanged
        /// override.
        /// </summary>
        public Camera(ComponentId componentId, bool solo)
            : base(componentId)
        {
            InstanceId = Guid.NewGuid();
            isSolo = solo;
            targetParameters = TargetParameterGroup.OpenById(componentId);
            actualParameters = ActualParameterGroup.OpenById(componentId);
            InitializeEmptyOverviewFrame();
            CalculateScaledMaxImageSize();
            CalculateScaledImageRectangle();
            cameraInstance = CameraInstance.GetCameraInstance(this);
            // The synchronization flag is copied from the shared instance only when a slave
            // exists. Otherwise it keeps its default of false.
            if (!isSolo && cameraInstance.SlaveRepresentative != null)
            {
                // Assigned to the field directly, so the new slave's MasterCamera stays null and
                // no SlaveCamera change is raised here.
                slaveCamera = new Camera(cameraInstance.SlaveRepresentative.ComponentId);
                isSynchronized = cameraInstance.IsSynchronized;
            }
        }

        #region Events

        /// <summary>
        /// Raised through CameraFunction_Completed for every tracked CameraFunction that completes,
        /// including exposure, white-balance and generic commands, not only snaps. It carries that
        /// function's SnapImageDocument.
        /// </summary>
        public event EventHandler<SingleImageEventArgs> AcquireSnapImageCompleted;

        /// <summary>
        /// This event and the others below are raised by dedicated handlers that the matching
        /// builder attaches to the function's Completed event. They fire in addition to
        /// AcquireSnapImageCompleted for functions that are tracked.
        /// </summary>
        public event EventHandler<FunctionCompletedEventArgs> GenericCommandCompleted;

        public event EventHandler<FunctionCompletedEventArgs> CalculateExposureTimeCompleted;

        public event EventHandler<FunctionCompletedEventArgs> DefineBlackReferenceCompleted;

        public event EventHandler<FunctionCompletedEventArgs> DefineShadingReferenceCompleted;

        public event EventHandler<FunctionCompletedEventArgs> SetWhiteBalanceAutomaticCompleted;

        public event EventHandler<FunctionCompletedEventArgs> SetWhiteBalanceInteractiveCompleted;

        #endregion Events

        #region Public Properties

        /// <summary>
        /// Gets the instance id.
        /// </summary>
        public Guid InstanceId { get; private set; }

        /// <summary>
        /// Plain flag with no change notification. The shading response reads it when it builds the
        /// ShadingReference.
        /// </summary>
        public bool ShadingWithReflector
        {
            get { return shadingWithReflector; }
            set { shadingWithReflector = value; }
        }

        #region Dual Camera System

        /// <summary>
        /// Gets the camera geometry for all cameras.
        /// </summary>
        /// <value>The geometry.</value>
        public CameraGeometry GetCameraGeometry
        {
            // Always the same CameraGeometry object, whose State is refreshed in place, so a
            // caller can keep the reference and still see updates.
            get { return cameraGeometry; }
        }

        /// <summary>
        /// Gets the master camera.
        /// </summary>
        /// <value>The master camera.</value>
        public Camera MasterCamera
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return masterCamera; }
            // Setting this raises "MasterCamera", and the OnPropertyChanged override reacts by
            // updating MultiCameraSetupSize across the chain.
            private set
            {
                masterCamera = value;
                OnPropertyChanged("MasterCamera");
            }
        }

        /// <summary>
        /// Gets or sets the slave camera.
        /// </summary>
        /// <value>The slave camera.</value>
        public Camera SlaveCamera
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return slaveCamera; }
            // Replaces the slave. In order, it detaches the old slave's back link, rejects a chain
            // that would loop back to this camera, links the new slave, resets dual-camera
            // calibration when the slave is removed, records the change in the shared instance,
            // and raises the property change.
            set
            {
                if (slaveCamera != null)
                {
                    // The old slave's MasterCamera is cleared first, so a slave that is replaced
                    // or removed no longer points back here.
                    slaveCamera.MasterCamera = null;
                }

                // Walks the chain from the proposed slave through each SlaveCamera. For example,
                // if B.SlaveCamera is A, then A.SlaveCamera = B visits B and then A, finds A's
                // ComponentId and throws. Assigning a camera to itself throws on the first step.
                if (null != value)
                {
                    Camera search = value;
                    while (null != search)
                    {
                        if (search.ComponentId == this.ComponentId)
                        {
                            throw new InvalidOperationException("Refusing to create a recursive chain of associated cameras");
                        }

                        search = search.SlaveCamera;
                    }
                }

                slaveCamera = value;

                if (slaveCamera != null)
                {
                    // Setting the back link raises "MasterCamera" on the slave, which updates the
                    // setup size starting from the slave.
                    slaveCamera.MasterCamera = this;
                }
                else
                {
                    // With the slave gone, DualCameraCalibration is written false through the
                    // synchronized setter, which now reaches only this camera.
                    IsDualCameraCalibration = false;
                }

                // The shared instance is updated only when the slave really changes, meaning it is
                // cleared or has a different ComponentId from the current representative. Apply
                // runs before that update, with the new slave already assigned, so a synchronized
                // slave is applied as well.
                if (value == null || cameraInstance.SlaveRepresentative == null || value.ComponentId != cameraInstance.SlaveRepresentative.ComponentId)
                {
                    Apply();
                    cameraInstance.SlaveRepresentative = value;
                }

                // Raising "SlaveCamera" also triggers UpdateMultiCameraSetupSize through the
                // OnPropertyChanged override.
                OnPropertyChanged("SlaveCamera");
            }
        }

        /// <summary>
        /// Gets the parameters to be synchronized.
        /// </summary>
        public static List<string> ParametersToSynchronize
        {
            // Names of the parameters whose setters go through
            // SetSynchronizedTargetParameterValue. The IsSynchronized setter copies exactly these
            // from master to slave when synchronization is switched on.
            get
            {
                if (parametersToSynchronize == null)
                {
                    parametersToSynchronize = new List<string>
                    {
                        "Adjust",
						"AutoExposure",
						"AutoExposureFrame",
						"Frame",
						"WhiteBalance",
						"WhiteBalanceOffset",
						"ColorSaturation",
						"Resolution",
						"LiveSpeed",
						"BinningList",
						"Binning",
						"ColorMode",
						"EMGain",
						"EMGainState",
						"EMGainLock",
						"AnalogGain",
						"AnalogGainModeList",
						"AnalogOffset",
						"EMGainProtection",
						"EMGainDirect",
						"NIRMode",
						"PhotonImagingMode",
						"OutputTriggerKind",
						"DualCameraCalibration"
                    };
                }

                return parametersToSynchronize;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is synchronized.
        /// </summary>
        public bool IsSynchronized
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return isSynchronized; }
            // Changing the flag first aligns the slave's target values when switching on, clears
            // dual-camera calibration when switching off, mirrors the flag to the shared instance,
            // applies both cameras if anything changed, and finally sets the slave's own flag
            // without running this logic on the slave.
            set
            {
                // Assigning the current value does nothing: no copying, no apply and no event.
                if (value != isSynchronized)
                {
                    isSynchronized = value;
                    bool apply = false;

                    // Each synchronized parameter is copied from master to slave only when the
                    // master has it, it is writable, the slave has it too, and the two values
                    // differ. For example, Adjust 0.8 on the master and 0.5 on the slave writes
                    // 0.8 to the slave's target and marks the cameras for applying.
                    if (value == true && slaveCamera != null)
                    {
                        foreach (string parameterName in ParametersToSynchronize)
                        {
                            var masterParameter = TargetParameterGroup.Find(ComponentId, parameterName);
                            var slaveParameter = slaveCamera.TargetParameterGroup.Find(slaveCamera.ComponentId, parameterName);

                            if (masterParameter != null && !masterParameter.IsReadOnly && slaveParameter != null && slaveParameter.Value != masterParameter.Value)
                            {
                                apply = true;
                                // Writes into the slave's target collection for the slave's own
                                // component id, so the value stays pending until ApplyAll runs
                                // below.
                                SetParameterValue(slaveCamera.TargetParameterGroup.Find(slaveCamera.ComponentId), masterParameter.Name, masterParameter.Value);
                            }
                        }
                    }

                    // Switching off writes DualCameraCalibration false. Because isSynchronized is
                    // already false at this point, the synchronized setter stops at this camera.
                    if (slaveCamera != null && !isSynchronized)
                    {
                        IsDualCameraCalibration = isSynchronized;
                        apply = true;
                    }

                    // The shared instance keeps the flag across Camera objects for the same
                    // device. A solo camera never writes to it.
                    if (!isSolo && cameraInstance != null)
                    {
                        cameraInstance.IsSynchronized = value;
                    }

                    if (apply)
                    {
                        // Both cameras are applied only when a value was copied or calibration was
                        // reset. Plain toggles with nothing to align skip this step.
                        ApplyAll();
                        slaveCamera.ApplyAll();
                    }

                    OnPropertyChanged("IsSynchronized");

                    if (slaveCamera != null)
                    {
                        // The slave's field is set directly and its event is raised, which keeps
                        // the slave's own setter from copying parameters or applying again.
                        slaveCamera.SetIsSynchronizedInternal(value, true);
                    }
                }
            }
        }

        /// <summary>
        /// Resynchronizes an actual parameter into the target parameters.
        /// </summary>
        /// <param name="actualParametersId">The id of the actual parameters.</param>
        /// <param name="actualParameter">The actual parameter.</param>
        public override void ResynchronizeInternal(ComponentId actualParametersId, Parameter actualParameter)
        {
            // With no actual parameters there is nothing to mirror, so even the base
            // resynchronization is skipped.
            if (ActualParameterGroup == null || ActualParameterGroup.Count == 0)
            {
                return;
            }

            base.ResynchronizeInternal(actualParametersId, actualParameter);

            lock (LockActualParameterGroup)
            {
                // Read-only actual parameters are never copied into the target set, so they never
                // become writable through it.
                if (actualParameter.IsReadOnly)
                {
                    return;
                }

                // Auto-apply is held off while the target collection is being changed here and
                // released afterwards.
                IsAutoApplyLocked = true;
                Parameter targetParameter = TargetParameterGroup.Find(actualParametersId, actualParameter.Name);
                // A missing target parameter is created as a clone of the actual one so that a
                // setter has something to write to. Names containing a dot are never copied this
                // way.
                if (targetParameter == null && !actualParameter.Name.Contains("."))
                {
                    targetParameter = actualParameter.Clone();
                    lock (LockTargetParameterGroup)
                    {
                        TargetParameterGroup.Add(actualParametersId, targetParameter);
                    }

                    // The null list makes the change be raised or collected by the base class,
                    // outside the lists that ResynchronizeActualParameter fills.
                    RaiseOrCollectPropertyChanges((List<string>)null, actualParametersId, actualParameter.Name, false);
                }

                IsAutoApplyLocked = false;
            }
        }

        /// <summary>
        /// Adds a new actual parameter if it does not exist yet, otherwise resynchronizes it.
        /// </summary>
        protected override void ResynchronizeActualParameter(ref List<Tuple<string, string, ComponentId>> changeNotifyList, ref List<Tuple<string, string, ComponentId>> statusChangeNotifyList, ref List<Tuple<string, string, ComponentId>> settledNotifyList, ComponentId parametersId, Parameter newParameter, Parameter actualParameter)
        {
            // An actual parameter that already exists is left entirely to the base implementation.
            // The code below handles only parameters that appear for the first time.
            if (actualParameter != null)
            {
                base.ResynchronizeActualParameter(ref changeNotifyList, ref statusChangeNotifyList, ref settledNotifyList, parametersId, newParameter, actualParameter);
                return;
            }

            lock (LockActualParameterGroup)
            {
                // The new parameter is added only when an actual collection exists for that id.
                // Otherwise it is silently dropped.
                ParameterCollection parameters = ActualParameterGroup.Find(parametersId);
                if (parameters != null)
                {
                    parameters.Add(newParameter.Clone());
                    // Created on demand so that the caller receives the queued notifications
                    // through the ref argument.
                    if (changeNotifyList == null)
                    {
                        changeNotifyList = new List<Tuple<string, string, ComponentId>>();
                    }

                    // Two entries are queued: the name itself, and the name with a leading "+" to
                    // signal a newly added parameter. Through GetPropertyMapping, a new "NIRMode"
                    // therefore refreshes IsNIRMode plus IsNIRModeAvailable and IsNIRModeEnabled,
                    // while an unmapped "Foo" refreshes ExtraParameterNames.
                    RaiseOrCollectPropertyChanges(parametersId, newParameter.Name, true, changeNotifyList);
                    RaiseOrCollectPropertyChanges(parametersId, "+" + newParameter.Name, true, changeNotifyList);
                }
            }
        }

        /// <summary>
        /// Sets the is synchronized internal.
        /// </summary>
        /// <param name="isSynchronized">if set to <c>true</c> [is synchronized].</param>
        public void SetIsSynchronizedInternal(bool isSynchronized)
        {
            // Sets only the field. Nothing is copied, applied, mirrored to the shared instance or
            // announced, so this is how a master updates its slave without recursing.
            this.isSynchronized = isSynchronized;
        }

        /// <summary>
        /// Sets the is synchronized internal.
        /// </summary>
        /// <param name="isSynchronized">if set to <c>true</c> [is synchronized].</param>
        /// <param name="doIssueEvent">if set to <c>true</c> [do issue event].</param>
        public void SetIsSynchronizedInternal(bool isSynchronized, bool doIssueEvent)
        {
            // Same field update, optionally followed by the change event so that bindings on the
            // slave refresh.
            this.SetIsSynchronizedInternal(isSynchronized);

            if (doIssueEvent)
            {
                OnPropertyChanged("IsSynchronized");
            }
        }

        #endregion Dual Camera System

        /// <summary>
        /// Gets the live image document.
        /// </summary>
        public LiveImageDocument LiveImageDocument
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return cameraInstance.LiveImageDocument; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is live running.
        /// </summary>
        public bool IsLiveRunning
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return isLiveRunning; }
            set
            {
                // FramesPerSecondCalculator depends on this flag, so both property changes are
                // raised together.
                isLiveRunning = value;
                OnPropertyChanged("IsLiveRunning");
                OnPropertyChanged("FramesPerSecondCalculator");
            }
        }

        /// <summary>
        /// Gets the FramesPerSecondCalculator for live or continuous.
        /// </summary>
        public FramesPerSecondCalculator FramesPerSecondCalculator
        {
            get
            {
                // A running live view uses the shared instance's calculator. Otherwise the
                // per-object continuous calculator is returned, which counts completed functions.
                return IsLiveRunning ? cameraInstance.FramesPerSecondCalculator : continuousFramesPerSecondCalculator;
            }
        }

        /// <summary>
        /// Gets the FramesPerSecondCalculator (for continuous/live view).
        /// </summary>
        public FramesPerSecondCalculator ContinuousFramesPerSecondCalculator
        {
            get { return continuousFramesPerSecondCalculator; }
        }

        /// <summary>
        /// Gets the total magnification (objective magn. * tube lens magn. * camera adapter magn.).
        /// </summary>
        /// <value>
        /// The total magnification.
        /// </value>
        public override double TotalMagnification
        {
            // Falls back to 1.0 when the parameter is missing, so the scaled sizes are then
            // computed at unit magnification.
            get { return GetParameterValue(actualParameters, "TotalMagnification", 1.0); }
        }

        /// <summary>
        /// Gets the theoretical total magnification (objective magn. * tube lens magn. * camera adapter magn.).
        /// </summary>
        /// <value>
        /// The theoretical total magnification.
        /// </value>
        public override double TheoreticalTotalMagnification
        {
            get { return GetParameterValue(actualParameters, "TheoreticalTotalMagnification", 1.0); }
        }

        /// <summary>
        /// Gets the current Frame size in displayed pixels, based on mag. and pixel distances.
        /// </summary>
        /// <value>The current frame size in displayed pixels.</value>
        public override Rect ScaledImageRectangle
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return scaledImageRectangle; }
        }

        /// <summary>
        /// Sets the the current max. Image size in displayed pixels, based on mag. and pixel distances.
        /// </summary>
        private void setScaledImageRectangle(Rect value)
        {
            // Notifies and logs only on a real change. The change notification reaches the
            // OnPropertyChanged override but matches none of its cases, so it cannot start another
            // recalculation.
            if (scaledImageRectangle != value)
            {
                scaledImageRectangle = value;
                OnPropertyChanged("ScaledImageRectangle");

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("ScaledImageRectangle = {0:F2}, Camera = {1}", scaledImageRectangle, ComponentId);
                }
            }
        }

        /// <summary>
        /// Gets the the current max. Image size in displayed pixels, based on mag. and pixel distances.
        /// </summary>
        public override Size ScaledMaxImageSize
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return scaledMaxImageSize; }
        }

        /// <summary>
        /// Sets the the current max. Image size in displayed pixels, based on mag. and pixel distances.
        /// </summary>
        private void setScaledMaxImageSize(Size value)
        {
            // Same guard as setScaledImageRectangle: no event and no log when the size is
            // unchanged.
            if (scaledMaxImageSize != value)
            {
                scaledMaxImageSize = value;
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("ScaledMaxImageSize = {0:F2}, Camera = {1}", scaledMaxImageSize, ComponentId);
                }
                OnPropertyChanged("ScaledMaxImageSize");
            }
        }

        /// <summary>
        /// Gets the camera configuration.
        /// </summary>
        public new CameraConfiguration Configuration
        {
            // Hides the base property. It returns null when the base configuration is not a
            // CameraConfiguration, though CreateConfiguration always supplies one.
            get { return base.Configuration as CameraConfiguration; }
            internal set { base.Configuration = value; }
        }

        private struct ListItem
        {
            public string Name;
            public string Value;
            public ListItem(string name, string value)
            {
                Name = name;
                Value = value;
            }
        }

        #endregion Public Properties

        #region Camera Description Depending Properties

        /// <summary>
        /// Gets or sets the parameter "ApplyCameraProfile".
        /// </summary>
        public bool ApplyCameraProfile
        {
            // Getters in this region read the actual set with a fallback default, and setters
            // write the target set. Parameters that are not in ParametersToSynchronize, such as
            // this one, are written only to this camera even while synchronized.
            get { return GetParameterValue(actualParameters, "ApplyCameraProfile", false); }
            set { SetParameterValue(targetParameters, "ApplyCameraProfile", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "CameraProfile".
        /// </summary>
        public string CameraProfile
        {
            get { return GetParameterValue(actualParameters, "CameraProfile", string.Empty); }
            set { SetParameterValue(targetParameters, "CameraProfile", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "ExposureTime".
        /// </summary>
        public double ExposureTime
        {
            // Written to this camera only. Exposure is not in the synchronized list, so it is
            // aligned with the slave through CalculateExposureTimeFunction instead.
            get { return GetParameterValue(actualParameters, "ExposureTime", 100.0); }
            set { SetParameterValue(targetParameters, "ExposureTime", value); }
        }

        /// <summary>
        /// Gets or sets the index of the parameter "ShutterTimeCamera".
        /// </summary>
        public int ShutterTime
        {
            get { return GetParameterValue(actualParameters, "ShutterTime", 0); }
            set { SetParameterValue(targetParameters, "ShutterTime", value); }
        }

        /// <summary>
        /// Gets or sets the index of the parameter "ISOSpeedCamera".
        /// </summary>
        public int ISOSpeed
        {
            get { return GetParameterValue(actualParameters, "ISOSpeed", 0); }
            set { SetParameterValue(targetParameters, "ISOSpeed", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "Adjust".
        /// </summary>
        public double Adjust
        {
            get { return GetParameterValue(actualParameters, "Adjust", 0.8); }
            // Goes through SetSynchronizedTargetParameterValue, so while synchronized the same
            // value is written down the whole slave chain.
            set { SetSynchronizedTargetParameterValue("Adjust", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is auto exposure.
        /// </summary>
        /// <value>The is auto exposure.</value>
        public bool IsAutoExposure
        {
            get { return GetParameterValue(actualParameters, "AutoExposure", false); }
            set { SetSynchronizedTargetParameterValue("AutoExposure", value); }
        }

        /// <summary>
        /// Gets or sets the auto exposure frame rectangle.
        /// </summary>
        /// <value>The auto exposure frame rectangle.</value>
        public Rect AutoExposureFrameRectangle
        {
            // An unreadable or missing frame yields Rect.Empty. FrameRectangle below falls back to
            // a zero rectangle instead.
            get { return PropertyConverter.GetRectFromString(GetParameterValue(actualParameters, "AutoExposureFrame", string.Empty), Rect.Empty); }
            // Rectangles are stored as invariant-culture strings, so the stored text does not
            // depend on the user's number format.
            set { SetSynchronizedTargetParameterValue("AutoExposureFrame", PropertyConverter.GetInvariantStringFromRect(value)); }
        }

        /// <summary>
        /// Gets or sets the parameter "Frame" (frame size of camera).
        /// </summary>
        public override Rect FrameRectangle
        {
            // A missing "Frame" gives a 0,0,0,0 rectangle rather than Rect.Empty.
            get { return PropertyConverter.GetRectFromString(GetParameterValue(actualParameters, "Frame", string.Empty), new Rect(0, 0, 0, 0)); }
            set { SetSynchronizedTargetParameterValue("Frame", PropertyConverter.GetInvariantStringFromRect(value)); }
        }

        /// <summary>
        /// Gets the overview frame of the camera.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource OverviewBitmapSource
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return overviewBitmapSource; }
        }

        /// <summary>
        /// Gets or sets the parameter "WhiteBalance".
        /// </summary>
        public CameraWhiteBalanceValues WhiteBalance
        {
            // Stored as text and parsed on every read, and the setter writes the ToString form
            // back. The object returned is a new parse each time.
            get { return CameraWhiteBalanceValues.Parse(GetParameterValue(actualParameters, "WhiteBalance", string.Empty)); }
            set { SetSynchronizedTargetParameterValue("WhiteBalance", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the parameter "WhiteBalanceOffset".
        /// </summary>
        public double WhiteBalanceOffset
        {
            get { return GetParameterValue(actualParameters, "WhiteBalanceOffset", 0.0); }
            set { SetSynchronizedTargetParameterValue("WhiteBalanceOffset", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "ColorSaturation".
        /// </summary>
        public double ColorSaturation
        {
            get { return GetParameterValue(actualParameters, "ColorSaturation", 0.5); }
            set { SetSynchronizedTargetParameterValue("ColorSaturation", value); }
        }

        /// <summary>
        /// Gets or sets the index of the parameter "ResolutionEntryIndex".
        /// </summary>
        public int Resolution
        {
            get { return GetParameterValue(actualParameters, "Resolution", 0); }
            set { SetSynchronizedTargetParameterValue("Resolution", value); }
        }

        /// <summary>
        /// Gets or sets the live speed ("VeryFast", "Fast", "Normal").
        /// </summary>
        public int LiveSpeed
        {
            get { return GetParameterValue(actualParameters, "LiveSpeed", 0); }
            set { SetSynchronizedTargetParameterValue("LiveSpeed", value); }
        }

        /// <summary>
        /// Gets or sets the the image orientation (standard, diagonally flipped).
        /// </summary>
        public int ImageOrientation
        {
            get { return GetParameterValue(actualParameters, "ImageOrientation", 0); }
            // Orientation is not in the synchronized list and is written to this camera only.
            set { SetParameterValue(targetParameters, "ImageOrientation", value); }
        }

        /// <summary>
        /// Gets the available binning entries of the parameter "BinningList".
        /// </summary>
        public CameraItemCollection Binnings
        {
            // Each of these list getters parses the list-items attribute of its parameter afresh
            // on every read and returns an empty parse when the attribute is missing.
            get { return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("BinningList"), string.Empty)); }
        }

        /// <summary>
        /// Gets or sets the index of the parameter "BinningEntry".
        /// </summary>
        public int BinningEntry
        {
            // The selected index is stored in the parameter named "BinningList", not in "Binning".
            // "Binning" holds the size read by BinningSize.
            get { return GetParameterValue(actualParameters, "BinningList", 0); }
            set { SetSynchronizedTargetParameterValue("BinningList", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "Binning" (x, y) of the camera.
        /// </summary>
        public Size BinningSize
        {
            // Defaults to 1x1 when the parameter is missing or cannot be parsed.
            get { return PropertyConverter.GetSizeFromString(GetParameterValue(actualParameters, "Binning", string.Empty), new Size(1, 1)); }
            set { SetSynchronizedTargetParameterValue("Binning", PropertyConverter.GetInvariantStringFromSize(value)); }
        }

        /// <summary>
        /// Gets the camera geometry.
        /// </summary>
        /// <value>The camera geometry.</value>
        public string CameraGeometry
        {
            // Raw geometry text. A change to it is pushed into the GetCameraGeometry object by
            // OnPropertyChanged.
            get { return GetParameterValue(actualParameters, "CameraGeometry", string.Empty); }
        }

        /// <summary>
        /// Gets or sets the parameter "ColorMode" (gray or color). The values can be
        /// <see cref="Camera.ColorModeBW"/> or <see cref="Camera.ColorModeRGB"/>.
        /// </summary>
        public int ColorMode
        {
            get { return GetParameterValue(actualParameters, "ColorMode", 0); }
            set { SetSynchronizedTargetParameterValue("ColorMode", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "BlackReference".
        /// </summary>
        public bool IsBlackReference
        {
            get { return GetParameterValue(actualParameters, "BlackReference", false); }
            set { SetParameterValue(targetParameters, "BlackReference", value); }
        }

        /// <summary>
        /// Gets or sets the is dual camera calibration.
        /// </summary>
        /// <value>The is dual camera calibration.</value>
        public bool IsDualCameraCalibration
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return GetParameterValue(actualParameters, "DualCameraCalibration", false); }
            // Synchronized, so disabling it on a master that is still synchronized clears it on
            // the slave chain as well.
            set { SetSynchronizedTargetParameterValue("DualCameraCalibration", value); }
        }

        /// <summary>
        /// Gets or sets the dual camera calibration id.
        /// </summary>
        /// <value>The dual camera calibration id.</value>
        public string DualCameraCalibrationId
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get
            {
                // Returns an empty string when no calibration id has been reported.
                return GetParameterValue(actualParameters, "DualCameraCalibrationId", string.Empty);
            }
            set { SetParameterValue(targetParameters, "DualCameraCalibrationId", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "ShadingReference".
        /// </summary>
        public bool IsShadingReference
        {
            get { return GetParameterValue(actualParameters, "ShadingReference", false); }
            set { SetParameterValue(targetParameters, "ShadingReference", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "SnapShutter".
        /// </summary>
        public bool IsSnapShutter
        {
            get { return GetParameterValue(actualParameters, "SnapShutter", false); }
            set { SetParameterValue(targetParameters, "SnapShutter", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "LiveShutter".
        /// </summary>
        public bool IsLiveShutter
        {
            get { return GetParameterValue(actualParameters, "LiveShutter", false); }
            set { SetParameterValue(targetParameters, "LiveShutter", value); }
        }

        /// <summary>
        /// Gets or sets the index of the parameter "ShutterMode".
        /// </summary>
        public int ShutterMode
        {
            get { return GetParameterValue(actualParameters, "ShutterMode", 0); }
            set { SetParameterValue(targetParameters, "ShutterMode", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "ShutterOpenDelay".
        /// </summary>
        public double ShutterOpenDelay
        {
            get
            {
                return GetParameterValue(actualParameters, "ShutterOpenDelay", 0.0);
            }

            set { SetParameterValue(targetParameters, "ShutterOpenDelay", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "ShutterCloseDelay".
        /// </summary>
        public double ShutterCloseDelay
        {
            get
            {
                return GetParameterValue(actualParameters, "ShutterCloseDelay", 0.0);
            }

            set { SetParameterValue(targetParameters, "ShutterCloseDelay", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "Trigger".
        /// </summary>
        public bool IsTrigger
        {
            get { return GetParameterValue(actualParameters, "Trigger", false); }
            set { SetParameterValue(targetParameters, "Trigger", value); }
        }

        /// <summary>
        /// Gets or sets the index of the parameter "TriggerMode".
        /// </summary>
        public int TriggerMode
        {
            get { return GetParameterValue(actualParameters, "TriggerMode", 0); }
            set { SetParameterValue(targetParameters, "TriggerMode", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "EMGain".
        /// </summary>
        public double EMGain
        {
            get
            {
                // While EMGainLock is on, the getter reports "EMGainLockGain" instead of "EMGain",
                // but the setter always writes "EMGain". With the lock on, setting 200 changes
                // "EMGain" while the getter keeps returning the lock gain.
                if (this.EMGainLock)
                {
                    return GetParameterValue(this.actualParameters, "EMGainLockGain", 50.0);
                }
                else
                {
                    return GetParameterValue(this.actualParameters, "EMGain", 50.0);
                }
            }

            set { SetSynchronizedTargetParameterValue("EMGain", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "EMGainLock".
        /// </summary>
        public bool EMGainLock
        {
            get { return GetParameterValue(actualParameters, "EMGainLock", false); }
            set { SetSynchronizedTargetParameterValue("EMGainLock", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "EMGainState".
        /// </summary>
        public bool EMGainState
        {
            get { return GetParameterValue(actualParameters, "EMGainState", false); }
            set { SetSynchronizedTargetParameterValue("EMGainState", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "AnalogGain".
        /// </summary>
        public double AnalogGain
        {
            get { return GetParameterValue(actualParameters, "AnalogGain", 50.0); }
            set { SetSynchronizedTargetParameterValue("AnalogGain", value); }
        }

        /// <summary>
        /// Gets or sets the index of the parameter "AnalogGainMode".
        /// </summary>
        public int AnalogGainMode
        {
            get { return GetParameterValue(actualParameters, "AnalogGainModeList", 0); }
            set { SetSynchronizedTargetParameterValue("AnalogGainModeList", value); }
        }

        /// <summary>
        /// Gets the available analog gain modes for the parameter "AnalogGainMode".
        /// </summary>
        public CameraItemCollection AnalogGainModes
        {
            get { return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("AnalogGainModeList"), string.Empty)); }
        }

        /// <summary>
        /// Gets or sets the parameter "AnalogOffset".
        /// </summary>
        public double AnalogOffset
        {
            get { return GetParameterValue(actualParameters, "AnalogOffset", 50.0); }
            set { SetSynchronizedTargetParameterValue("AnalogOffset", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "EMGainProtection".
        /// </summary>
        public bool IsEMGainProtection
        {
            get { return GetParameterValue(actualParameters, "EMGainProtection", false); }
            set { SetSynchronizedTargetParameterValue("EMGainProtection", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "EMGainDirect".
        /// </summary>
        public bool IsDirectEMGain
        {
            get { return GetParameterValue(actualParameters, "EMGainDirect", false); }
            set { SetSynchronizedTargetParameterValue("EMGainDirect", value); }
        }

        /// <summary>
        /// Gets or sets the parameter "NIRMode".
        /// </summary>
        public bool IsNIRMode
        {
            get { return GetParameterValue(actualParameters, "NIRMode", false); }
            set { SetSynchronizedTargetParameterValue("NIRMode", value); }
        }

        /// <summary>
        /// Gets or sets the photon imaging mode.
        /// </summary>
        /// <value>The photon imaging mode.</value>
        public int PhotonImagingMode
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return GetParameterValue(actualParameters, "PhotonImagingMode", 0); }
            set { SetSynchronizedTargetParameterValue("PhotonImagingMode", value); }
        }

        /// <summary>
        /// Gets or sets the output trigger kind.
        /// </summary>
        /// <value>The output trigger kind.</value>
        public int OutputTriggerKind
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return GetParameterValue(actualParameters, "OutputTriggerKind", 0); }
            set { SetSynchronizedTargetParameterValue("OutputTriggerKind", value); }
        }

        /// <summary>
        /// Gets or sets the dual camera setup size.
        /// </summary>
        /// <value>The dual camera setup size.</value>
        public int MultiCameraSetupSize
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return GetParameterValue(actualParameters, "MultiCameraSetupSize", 1); }
            [System.Diagnostics.DebuggerStepThrough()]
            set { SetParameterValue(targetParameters, "MultiCameraSetupSize", value); }
        }

        #endregion Camera Description Depending Properties

        #region Camera Geometry Properties

        /// <summary>
        /// Gets the pixel distance value in the X or Y direction, which is described by the camera description.
        /// </summary>
        public override Size PhysicalPixelDistances
        {
            // A missing value gives 0x0.
            get { return PropertyConverter.GetSizeFromString(GetParameterValue(actualParameters, "CameraPixelDistances", string.Empty), new Size(0, 0)); }
        }

        /// <summary>
        /// Gets the parameter "ImagePixelDistances" (distance of two pixels).
        /// </summary>
        public override Size ImagePixelDistances
        {
            // Feeds both scaled calculations. A change to it recomputes them through
            // OnPropertyChanged.
            get { return PropertyConverter.GetSizeFromString(GetParameterValue(actualParameters, "ImagePixelDistances", string.Empty), new Size(0, 0)); }
        }

        /// <summary>
        /// Gets the parameter "ImageFrame".
        /// </summary>
        /// <remarks>
        /// Note: this value is updated by snap() if an partial frame was snapped.
        /// </remarks>
        public override Rect ImageRectangle
        {
            // Changes to the image frame recompute ScaledImageRectangle through OnPropertyChanged.
            get { return PropertyConverter.GetRectFromString(GetParameterValue(actualParameters, "ImageFrame", string.Empty), new Rect()); }
        }

        /// <summary>
        /// Gets the max value of the parameter "ImageFrame".
        /// </summary>
        public Size MaxImageSize
        {
            get
            {
                // Only the size of the maximum image frame rectangle is used, and its offset is
                // dropped.
                return PropertyConverter.GetRectFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("ImageFrame"), string.Empty), new Rect()).Size;
            }
        }

        /// <summary>
        /// Gets the parameter "ImageByteSize".
        /// </summary>
        public int ImageByteSize
        {
            get { return GetParameterValue(actualParameters, "ImageByteSize", 0); }
        }

        /// <summary>
        /// Gets the parameter "ImagePixelType".
        /// </summary>
        public override PixelType ImagePixelType
        {
            // Falls back to Gray16 when the type text is missing or does not name a PixelType
            // value. The snap functions receive this value.
            get { return PropertyConverter.GetEnumFromString<PixelType>(GetParameterValue(actualParameters, "ImagePixelType", string.Empty), PixelType.Gray16); }
        }

        #endregion Camera Geometry Properties

        #region Camera Geometry Properties - Live Image

        /// <summary>
        /// Gets the parameter "LiveImagePixelDistances" (distance of two pixels, live image).
        /// </summary>
        public Size LiveImagePixelDistances
        {
            // The live counterparts below read their own parameters with the same defaults and are
            // not used by the scaling calculations.
            get { return PropertyConverter.GetSizeFromString(GetParameterValue(actualParameters, "LiveImagePixelDistances", string.Empty), new Size(0, 0)); }
        }

        /// <summary>
        /// Gets the parameter "LiveImageFrame".
        /// </summary>
        public Rect LiveImageRectangle
        {
            get { return PropertyConverter.GetRectFromString(GetParameterValue(actualParameters, "LiveImageFrame", string.Empty), new Rect()); }
        }

        /// <summary>
        /// Gets the max value of the parameter "LiveImageFrame".
        /// </summary>
        public Size MaxLiveImageSize
        {
            get
            {
                return PropertyConverter.GetRectFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("LiveImageFrame"), string.Empty), new Rect()).Size;
            }
        }

        /// <summary>
        /// Gets the parameter "LiveImageByteSize".
        /// </summary>
        public int LiveImageByteSize
        {
            get { return GetParameterValue(actualParameters, "LiveImageByteSize", 0); }
        }

        /// <summary>
        /// Gets the parameter "LiveImagePixelType".
        /// </summary>
        public PixelType LiveImagePixelType
        {
            get { return PropertyConverter.GetEnumFromString<PixelType>(GetParameterValue(actualParameters, "LiveImagePixelType", string.Empty), PixelType.Gray16); }
        }

        #endregion Camera Geometry Properties - Live Image

        #region Live Frame

        /// <summary>
        /// Gets the parameter "LiveFrame" (reduced frame size).
        /// </summary>
        public Rect LiveFrame
        {
            // Empty rectangle when the parameter is missing.
            get { return PropertyConverter.GetRectFromString(GetParameterValue(actualParameters, "LiveFrame", string.Empty), new Rect()); }
        }

        #endregion Live Frame

        #region Presentation Properties

        /// <summary>
        /// Gets the photon imaging modes.
        /// </summary>
        /// <value>The photon imaging modes.</value>
        public CameraItemCollection PhotonImagingModes
        {
            get
            {
                // Parsed from the list-items attribute of "PhotonImagingMode" on every read.
                return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("PhotonImagingMode"), string.Empty));
            }
        }

        /// <summary>
        /// Gets the output trigger kinds.
        /// </summary>
        /// <value>The output trigger kinds.</value>
        public CameraItemCollection OutputTriggerKindItems
        {
            get
            {
                return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("OutputTriggerKind"), string.Empty));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ExposureTime" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsExposureTimeEnabled
        {
            get
            {
                // The Is…Enabled properties in this region all require the parameter to exist and
                // its enabled attribute to be true. A parameter without an enabled attribute
                // counts as disabled.
                return HasParameter(actualParameters, "ExposureTime") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("ExposureTime"), false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ExposureTime" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsExposureTimeAvailable
        {
            // The Is…Available properties only test that the parameter exists in the actual set,
            // whatever its enabled state.
            get { return HasParameter(actualParameters, "ExposureTime"); }
        }

        /// <summary>
        /// Gets the minimum value of the parameter "ExposureTime".
        /// </summary>
        /// <value>The minimum value of the parameter "ExposureTime".</value>
        public double MinExposureTime
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMinKey("ExposureTime"), 0.0); }
        }

        /// <summary>
        /// Gets the maximum value of the parameter "ExposureTime".
        /// </summary>
        /// <value>The maximum value of the parameter "ExposureTime".</value>
        public double MaxExposureTime
        {
            // With no maximum reported, the range is left effectively open with a large fallback.
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("ExposureTime"), 1000000000.0); }
        }

        /// <summary>
        /// Gets the increment value of the parameter "ExposureTime".
        /// </summary>
        public double ExposureIncrement
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetIncrementKey("ExposureTime"), 1.0); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ISOSpeedCamera" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsISOSpeedAvailable
        {
            get { return HasParameter(actualParameters, "ISOSpeed"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ISOSpeed" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsISOSpeedEnabled
        {
            get
            {
                return HasParameter(actualParameters, "ISOSpeed") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("ISOSpeed"), false);
            }
        }

        /// <summary>
        /// Gets the parameter "ISOSpeedList" items.
        /// </summary>
        public CameraItemCollection ISOSpeedItems
        {
            get { return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("ISOSpeed"), string.Empty)); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ShutterTimeCamera" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsShutterTimeAvailable
        {
            get
            {
                return HasParameter(actualParameters, "ShutterTime");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ShutterTimeCamera" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsShutterTimeEnabled
        {
            get
            {
                return HasParameter(actualParameters, "ShutterTime") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("ShutterTime"), false);
            }
        }

        /// <summary>
        /// Gets the parameter "ShutterTimeCamera" items.
        /// </summary>
        public CameraItemCollection ShutterTimes
        {
            get { return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("ShutterTime"), string.Empty)); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "Adjust" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsAdjustAvailable
        {
            get
            {
                return HasParameter(actualParameters, "Adjust");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "Adjust" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsAdjustEnabled
        {
            get
            {
                return HasParameter(actualParameters, "Adjust") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("Adjust"), false);
            }
        }

        /// <summary>
        /// Gets the minimum value of the parameter "Adjust".
        /// </summary>
        /// <value>The minimum value of the parameter "Adjust".</value>
        public double MinAdjust
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMinKey("Adjust"), 0.0); }
        }

        /// <summary>
        /// Gets the maximum value of the parameter "Adjust".
        /// </summary>
        /// <value>The maximum value of the parameter "Adjust".</value>
        public double MaxAdjust
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("Adjust"), 1.0); }
        }

        /// <summary>
        /// Gets the increment value of the parameter "Adjust".
        /// </summary>
        public double AdjustIncrement
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetIncrementKey("Adjust"), 0.01); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AutoExposureFrame" of the camera is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsAutoExposureFrameRectangleAvailable
        {
            get { return HasParameter(actualParameters, "AutoExposureFrame"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AutoExposureFrame" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsAutoExposureFrameRectangleEnabled
        {
            get { return HasParameter(actualParameters, "AutoExposureFrame") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("AutoExposureFrame"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AutoExposure" of the camera is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsAutoExposureAvailable
        {
            get { return HasParameter(actualParameters, "AutoExposure"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AutoExposure" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsAutoExposureEnabled
        {
            get { return HasParameter(actualParameters, "AutoExposure") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("AutoExposure"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AutoExposureFrame" of the camera is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsAutoExposureFrameAvailable
        {
            get { return HasParameter(actualParameters, "AutoExposureFrame"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AutoExposureFrame" of the camera is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if  enabled; otherwise <c>false</c>.</value>
        public bool IsAutoExposureFrameEnabled
        {
            get { return HasParameter(actualParameters, "AutoExposureFrame") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("AutoExposureFrame"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "FrameRectangle" of the camera is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsFrameAvailable
        {
            get { return HasParameter(actualParameters, "Frame"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "Frame" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsFrameEnabled
        {
            get { return HasParameter(actualParameters, "Frame") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("Frame"), false); }
        }

        /// <summary>
        /// Gets the max value of the parameter "FrameMax".
        /// </summary>
        public override Size MaxFrameSize
        {
            get
            {
                // Only the size of the maximum frame is used. MaxFrameRect below keeps the offset,
                // and RefreshOverviewFrame builds a frame from this size at the origin.
                return PropertyConverter.GetRectFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("Frame"), string.Empty), new Rect()).Size;
            }
        }

        /// <summary>
        /// Gets the max value of the parameter "FrameMax".
        /// </summary>
        public override Rect MaxFrameRect
        {
            get
            {
                return PropertyConverter.GetRectFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("Frame"), string.Empty), new Rect());
            }
        }

        public CameraItemCollection PredefinedFrameItems
        {
            // Parsed with FromString, unlike the other lists in this class, which use
            // ItemsSourceFromString.
            get { return CameraItemCollection.FromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("Frame"), string.Empty)); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "WhiteBalance" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsWhiteBalanceAvailable
        {
            get { return HasParameter(actualParameters, "WhiteBalance"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "WhiteBalance" is enabled.
        /// </summary>
        public bool IsWhiteBalanceEnabled
        {
            // Reuses IsWhiteBalanceAvailable rather than repeating the HasParameter test.
            get { return IsWhiteBalanceAvailable && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("WhiteBalance"), false); }
        }

        /// <summary>
        /// Gets the WB calibration count.
        /// </summary>
        public int WhiteBalanceCalibrationCount
        {
            // Count of the white-balance list items. It parses the whole list on each read.
            get { return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("WhiteBalance"), string.Empty)).Count; }
        }

        public CameraWhiteBalanceCalibrations WhiteBalanceCalibrations
        {
            get
            {
                // Wraps the same list items. ResetWhiteBalance(int) picks an entry from its Values
                // by index.
                CameraItemCollection camItems = CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("WhiteBalance"), string.Empty));
                return new CameraWhiteBalanceCalibrations(camItems);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "WhiteBalanceOffset" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsWhiteBalanceOffsetAvailable
        {
            get
            {
                return HasParameter(actualParameters, "WhiteBalanceOffset");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "WhiteBalanceOffset" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsWhiteBalanceOffsetEnabled
        {
            get
            {
                return HasParameter(actualParameters, "WhiteBalanceOffset") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("WhiteBalanceOffset"), false);
            }
        }

        public double DefaultWhiteBalanceOffset
        {
            // The Default… getters read the default attribute of a parameter. ResetWhiteBalance,
            // ResetColorSaturation and ResetWhiteBalanceOffset write these values back through the
            // synchronized setters.
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetDefaultKey("WhiteBalanceOffset"), 0.0); }
        }

        public CameraWhiteBalanceValues DefaultWhiteBalance
        {
            get
            {
                return CameraWhiteBalanceValues.Parse(GetParameterValue(actualParameters, CameraParameterCollection.GetDefaultKey("WhiteBalance"), string.Empty));
            }
        }

        /// <summary>
        /// Gets the minimum value of the parameter "WhiteBalanceOffset".
        /// </summary>
        /// <value>The minimum value of the parameter "WhiteBalanceOffset".</value>
        public double MinWhiteBalanceOffset
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMinKey("WhiteBalanceOffset"), -3.0); }
        }

        /// <summary>
        /// Gets the maximum value of the parameter "WhiteBalanceOffset".
        /// </summary>
        /// <value>The maximum value of the parameter "WhiteBalanceOffset".</value>
        public double MaxWhiteBalanceOffset
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("WhiteBalanceOffset"), 3.0); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ColorSaturation" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsColorSaturationAvailable
        {
            get
            {
                return HasParameter(actualParameters, "ColorSaturation");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ColorSaturation" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsColorSaturationEnabled
        {
            get
            {
                return HasParameter(actualParameters, "ColorSaturation") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("ColorSaturation"), false);
            }
        }

        public double DefaultColorSaturation
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetDefaultKey("ColorSaturation"), 0.0); }
        }

        /// <summary>
        /// Gets the minimum value of the parameter "ColorSaturation".
        /// </summary>
        /// <value>The minimum value of the parameter "ColorSaturation".</value>
        public double MinColorSaturation
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMinKey("ColorSaturation"), -1.0); }
        }

        /// <summary>
        /// Gets the maximum value of the parameter "ColorSaturation".
        /// </summary>
        /// <value>The maximum value of the parameter "ColorSaturation".</value>
        public double MaxColorSaturation
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("ColorSaturation"), 1.0); }
        }

        /// <summary>
        /// Gets the increment value of the parameter "ColorSaturation".
        /// </summary>
        public double ColorSaturationIncrement
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetIncrementKey("ColorSaturation"), 0.1); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "Resolution" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsResolutionAvailable
        {
            get
            {
                return HasParameter(actualParameters, "Resolution");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "Resolution" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsResolutionEnabled
        {
            get
            {
                return HasParameter(actualParameters, "Resolution") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("Resolution"), false);
            }
        }

        /// <summary>
        /// Gets the resolution label.
        /// </summary>
        public string ResolutionLabel
        {
            get
            {
                if (HasParameter(actualParameters, "Resolution"))
                {
                    // Uses the device's label when it gives one, and otherwise the localized text.
                    // The literal fallback below applies only when the camera has no Resolution
                    // parameter at all.
                    return GetParameterValue(actualParameters, CameraParameterCollection.GetLabelKey("Resolution"), Localizer.Instance.GetString("CameraControl_Resolution", "Resolution"));
                }
                else
                {
                    return "Resolution";
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ImageOrientation" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsImageOrientationEnabled
        {
            get
            {
                // Reports availability only; no enabled attribute is consulted for orientation.
                return HasParameter(actualParameters, "ImageOrientation");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "BinningList" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsBinningAvailable
        {
            get { return HasParameter(actualParameters, "BinningList"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "BinningList" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsBinningEnabled
        {
            // The binning checks look at "BinningList", the parameter that holds the selected
            // index.
            get { return HasParameter(actualParameters, "BinningList") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("BinningList"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ColorMode" of the camera is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsColorModeAvailable
        {
            get { return HasParameter(actualParameters, "ColorMode"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ColorMode" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsColorModeEnabled
        {
            get { return HasParameter(actualParameters, "ColorMode") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("ColorMode"), false); }
        }

        /// <summary>
        /// Gets the resolutions (8-bit, 12-bit or 16-bit).
        /// </summary>
        public CameraItemCollection Resolutions
        {
            get { return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("Resolution"), string.Empty)); }
        }

        /// <summary>
        /// Gets the available image orientations.
        /// </summary>
        /// <value>The image orientations.</value>
        public CameraItemCollection ImageOrientations
        {
            get { return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("ImageOrientation"), string.Empty)); }
        }

        /// <summary>
        /// Gets the colormodes (GRAY or RGB)
        /// </summary>
        public CameraItemCollection ColorModes
        {
            get { return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("ColorMode"), string.Empty)); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "EMGain" of the camera is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsEMGainAvailable
        {
            get { return HasParameter(actualParameters, "EMGain"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "EMGainLock" is enabled.
        /// </summary>
        public bool IsEMGainLockEnabled
        {
            // Lock, state and gain enabled checks each build on their own availability property
            // first.
            get { return this.IsEMGainLockAvailable && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("EMGainLock"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "EMGainLock" is available.
        /// </summary>
        public bool IsEMGainLockAvailable
        {
            get { return HasParameter(actualParameters, "EMGainLock"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "EMGain" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsEMGainEnabled
        {
            get { return this.IsEMGainAvailable && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("EMGain"), false); }
        }

        /// <summary>
        /// Gets the parameter "EMGainDefault".
        /// </summary>
        public double DefaultEMGain
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetDefaultKey("EMGain"), 0.0); }
        }

        /// <summary>
        /// Gets the minimum value of the parameter "EMGain".
        /// </summary>
        /// <value>The minimum value of the parameter "EMGain".</value>
        public double MinEMGain
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMinKey("EMGain"), 1.0); }
        }

        /// <summary>
        /// Gets the maximum value of the parameter "EMGain".
        /// </summary>
        /// <value>The maximum value of the parameter "EMGain".</value>
        public double MaxEMGain
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("EMGain"), 2.0); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "EMGainState" is available.
        /// </summary>
        public bool IsEMGainStateAvailable
        {
            get { return HasParameter(actualParameters, "EMGainState"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "EMGainState" is enabled.
        /// </summary>
        public bool IsEMGainStateEnabled
        {
            get { return this.IsEMGainStateAvailable && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("EMGainState"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AnalogGain" of the camera is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsAnalogGainAvailable
        {
            get { return HasParameter(actualParameters, "AnalogGain"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AnalogGain" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsAnalogGainEnabled
        {
            get
            {
                return HasParameter(actualParameters, "AnalogGain") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("AnalogGain"), false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AnalogGainMode" of the camera is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsAnalogGainModeAvailable
        {
            get { return HasParameter(actualParameters, "AnalogGainModeList"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AnalogGainMode" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsAnalogGainModeEnabled
        {
            get
            {
                return HasParameter(actualParameters, "AnalogGainModeList") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("AnalogGainModeList"), false);
            }
        }

        /// <summary>
        /// Gets the minimum value of the parameter "AnalogGain".
        /// </summary>
        /// <value>The minimum value of the parameter "AnalogGain".</value>
        public double MinAnalogGain
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMinKey("AnalogGain"), 1.0); }
        }

        /// <summary>
        /// Gets the maximum value of the parameter "AnalogGain".
        /// </summary>
        /// <value>The maximum value of the parameter "AnalogGain".</value>
        public double MaxAnalogGain
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("AnalogGain"), 10.0); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AnalogOffset" of the camera is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsAnalogOffsetEnabled
        {
            get
            {
                return HasParameter(actualParameters, "AnalogOffset") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("AnalogOffset"), false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "AnalogOffset" of the camera is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsAnalogOffsetAvailable
        {
            get { return HasParameter(actualParameters, "AnalogOffset"); }
        }

        /// <summary>
        /// Gets the minimum value of the parameter "AnalogOffset".
        /// </summary>
        /// <value>The minimum value of the parameter "AnalogOffset".</value>
        public double MinAnalogOffset
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMinKey("AnalogOffset"), 0.0); }
        }

        /// <summary>
        /// Gets the maximum value of the parameter "AnalogOffset".
        /// </summary>
        /// <value>The maximum value of the parameter "AnalogOffset".</value>
        public double MaxAnalogOffset
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("AnalogOffset"), 1.0); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "EMGainProtection" of the camera is enabled.
        /// </summary>
        public bool IsEMGainProtectionEnabled
        {
            get
            {
                return HasParameter(actualParameters, "EMGainProtection") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("EMGainProtection"), false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "EMGainProtection" of the camera is available.
        /// </summary>
        public bool IsEMGainProtectionAvailable
        {
            get { return HasParameter(actualParameters, "EMGainProtection"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "EMGainDirect" of the camera is enabled.
        /// </summary>
        public bool IsDirectEMGainEnabled
        {
            get
            {
                return HasParameter(actualParameters, "EMGainDirect") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("EMGainDirect"), false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "EMGainDirect" of the camera is available.
        /// </summary>
        public bool IsDirectEMGainAvailable
        {
            get { return HasParameter(actualParameters, "EMGainDirect"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "PhotonImagingMode" is enabled.
        /// </summary>
        public bool IsPhotonImagingModeEnabled
        {
            get
            {
                return HasParameter(actualParameters, "PhotonImagingMode") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("PhotonImagingMode"), false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "PhotonImagingMode" is available.
        /// </summary>
        public bool IsPhotonImagingModeAvailable
        {
            get { return HasParameter(actualParameters, "PhotonImagingMode"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "OutputTriggerKind" is enabled.
        /// </summary>
        public bool IsOutputTriggerKindEnabled
        {
            get
            {
                return HasParameter(actualParameters, "OutputTriggerKind") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("OutputTriggerKind"), false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "OutputTriggerKind" is available.
        /// </summary>
        public bool IsOutputTriggerKindAvailable
        {
            get { return HasParameter(actualParameters, "OutputTriggerKind"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "NIRMode" of the camera is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsNIRModeEnabled
        {
            get
            {
                return HasParameter(actualParameters, "NIRMode") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("NIRMode"), false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "NIRMode" of the camera is available.
        /// </summary>
        public bool IsNIRModeAvailable
        {
            get { return HasParameter(actualParameters, "NIRMode"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "BlackReference" is enabled.
        /// </summary>
        public bool IsBlackReferenceEnabled
        {
            get { return this.IsBlackReferenceAvailable && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("BlackReference"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "BlackReference" is available.
        /// </summary>
        public bool IsBlackReferenceAvailable
        {
            get { return HasParameter(actualParameters, "BlackReference"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "DualCameraCalibration" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsDualCameraCalibrationEnabled
        {
            get { return this.IsDualCameraCalibrationAvailable && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("DualCameraCalibration"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "DualCameraCalibration" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsDualCameraCalibrationAvailable
        {
            get { return HasParameter(actualParameters, "DualCameraCalibration"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ShadingReference" is enabled.
        /// </summary>
        public bool IsShadingReferenceEnabled
        {
            get { return this.IsShadingReferenceAvailable && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("ShadingReference"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ShadingReference" is available.
        /// </summary>
        public bool IsShadingReferenceAvailable
        {
            get { return HasParameter(actualParameters, "ShadingReference"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "SnapShutter" is enabled.
        /// </summary>
        public bool IsSnapShutterEnabled
        {
            get { return HasParameter(actualParameters, "SnapShutter") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("SnapShutter"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "SnapShutter" is available.
        /// </summary>
        public bool IsSnapShutterAvailable
        {
            get { return HasParameter(actualParameters, "SnapShutter"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "LiveShutter" is enabled.
        /// </summary>
        public bool IsLiveShutterEnabled
        {
            get { return HasParameter(actualParameters, "LiveShutter") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("LiveShutter"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "LiveShutter" is available.
        /// </summary>
        public bool IsLiveShutterAvailable
        {
            get { return HasParameter(actualParameters, "LiveShutter"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ShutterMode" is available.
        /// </summary>
        public bool IsShutterModeAvailable
        {
            get { return HasParameter(actualParameters, "ShutterMode"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ShutterMode" is enabled.
        /// </summary>
        public bool IsShutterModeEnabled
        {
            get { return HasParameter(actualParameters, "ShutterMode") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("ShutterMode"), false); }
        }

        /// <summary>
        /// Gets the shutter modes.
        /// </summary>
        public CameraItemCollection ShutterModes
        {
            get { return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("ShutterMode"), string.Empty)); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ShutterOpenDelay" is available.
        /// </summary>
        public bool IsShutterOpenDelayAvailable
        {
            get { return HasParameter(actualParameters, "ShutterOpenDelay"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ShutterOpenDelay" is enabled.
        /// </summary>
        public bool IsShutterOpenDelayEnabled
        {
            get { return HasParameter(actualParameters, "ShutterOpenDelay") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("ShutterOpenDelay"), false); }
        }

        /// <summary>
        /// Gets the minimum value of the parameter "ShutterOpenDelay".
        /// </summary>
        /// <value>The minimum value of the parameter "ShutterOpenDelay".</value>
        public double MinShutterOpenDelay
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMinKey("ShutterOpenDelay"), 0.0); }
        }

        /// <summary>
        /// Gets the maximum value of the parameter "ShutterOpenDelay".
        /// </summary>
        /// <value>The maximum value of the parameter "ShutterOpenDelay".</value>
        public double MaxShutterOpenDelay
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("ShutterOpenDelay"), 1000.0); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ShutterCloseDelay" is available.
        /// </summary>
        public bool IsShutterCloseDelayAvailable
        {
            get { return HasParameter(actualParameters, "ShutterCloseDelay"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "ShutterCloseDelay" is enabled.
        /// </summary>
        public bool IsShutterCloseDelayEnabled
        {
            get { return HasParameter(actualParameters, "ShutterCloseDelay") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("ShutterCloseDelay"), false); }
        }

        /// <summary>
        /// Gets the minimum value of the parameter "ShutterCloseDelay".
        /// </summary>
        /// <value>The minimum value of the parameter "ShutterCloseDelay".</value>
        public double MinShutterCloseDelay
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMinKey("ShutterCloseDelay"), 0.0); }
        }

        /// <summary>
        /// Gets the maximum value of the parameter "ShutterCloseDelay".
        /// </summary>
        /// <value>The maximum value of the parameter "ShutterCloseDelay".</value>
        public double MaxShutterCloseDelay
        {
            get { return GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey("ShutterCloseDelay"), 1000.0); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "Trigger" of the camera is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsTriggerAvailable
        {
            get { return HasParameter(actualParameters, "Trigger"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "Trigger" of the camera is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsTriggerEnabled
        {
            get { return HasParameter(actualParameters, "Trigger") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("Trigger"), false); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "TriggerMode" of the camera is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsTriggerModeAvailable
        {
            get { return HasParameter(actualParameters, "TriggerMode"); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "TriggerMode" of the camera is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsTriggerModeEnabled
        {
            get { return HasParameter(actualParameters, "TriggerMode") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("TriggerMode"), false); }
        }

        /// <summary>
        /// Gets the trigger modes.
        /// </summary>
        public CameraItemCollection TriggerModes
        {
            get { return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("TriggerMode"), string.Empty)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter "NoiseFilter" is checked.
        /// </summary>
        /// <value>The is <c>true</c> if checked; otherwise <c>false</c>.</value>
        public bool IsNoiseFilter
        {
            get { return GetParameterValue(actualParameters, "NoiseFilter", false); }
            // Written to this camera only. The threshold limits below are fixed in code rather
            // than read from the device.
            set { SetParameterValue(targetParameters, "NoiseFilter", value); }
        }

        /// <summary>
        /// Gets a value indicating whether noise filter is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsNoiseFilterAvailable
        {
            get
            {
                return HasParameter(actualParameters, "NoiseFilter");
            }
        }

        /// <summary>
        /// Gets a value indicating whether noise filter is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsNoiseFilterEnabled
        {
            get
            {
                return HasParameter(actualParameters, "NoiseFilter") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("NoiseFilter"), false);
            }
        }

        /// <summary>
        /// Gets or sets the noise filter threshold.
        /// </summary>
        /// <value>The noise filter threshold.</value>
        public double NoiseFilterThreshold
        {
            get { return GetParameterValue(actualParameters, "NoiseFilterThreshold", 1.5); }
            set { SetParameterValue(targetParameters, "NoiseFilterThreshold", value); }
        }

        /// <summary>
        /// Gets the noise filter threshold increment.
        /// </summary>
        /// <value>The noise filter threshold increment.</value>
        public double NoiseFilterThresholdIncrement
        {
            get { return 0.1; }
        }

        /// <summary>
        /// Gets the maximum noise filter threshold.
        /// </summary>
        /// <value>The maximum noise filter threshold.</value>
        public double MaxNoiseFilterThreshold
        {
            get { return 10.0; }
        }

        /// <summary>
        /// Gets the minimum noise filter threshold.
        /// </summary>
        /// <value>The minimum noise filter threshold.</value>
        public double MinNoiseFilterThreshold
        {
            get { return 0.0; }
        }

        #endregion Presentation Properties

        #region Unsharp Mask Properties

        /// <summary>
        /// Gets or sets a value indicating whether the unsharp mask is in use.
        /// </summary>
        /// <value>The is <c>true</c> if the unsharp mask is checked; otherwise <c>false</c>.</value>
        public bool IsUnsharpMask
        {
            // Flag in the actual set. The detailed settings live in the serialized
            // UnsharpMaskState.
            get { return GetParameterValue(actualParameters, "UnsharpMask", false); }
            set { SetParameterValue(targetParameters, "UnsharpMask", value); }
        }

        /// <summary>
        /// Gets a value indicating whether Unsharp Mask algorithm is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsUnsharpMaskAvailable
        {
            get
            {
                return HasParameter(actualParameters, "UnsharpMask");
            }
        }

        /// <summary>
        /// Gets a value indicating whether Unsharp Mask algorithm is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsUnsharpMaskEnabled
        {
            get
            {
                return HasParameter(actualParameters, "UnsharpMask") && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("UnsharpMask"), false);
            }
        }

        /// <summary>
        /// Gets or sets the serialized state of the unsharp mask.
        /// </summary>
        /// <value>The unsharp mask state.</value>
        public string UnsharpMaskState
        {
            // Serialized state of all unsharp-mask settings. The getter reads the actual value,
            // while the typed properties below write their changes into the target value.
            get { return GetParameterValue(actualParameters, "UnsharpMaskState", string.Empty); }
            set { SetParameterValue(targetParameters, "UnsharpMaskState", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Unsharp Mask should be applied separately to the color channels.
        /// ColorModeLuminance applies the effect only to the intensity channel of the image.
        /// </summary>
        /// <value>The unsharp mask color mode.</value>
        public int UnsharpMaskColorMode
        {
            get
            {
                // Each typed getter first loads the current actual state into the shared scratch
                // object and then reads one field from it.
                Usm2d.State = UnsharpMaskState;
                return (int)Usm2d.ColorMode;
            }
            set
            {
                // The setter changes the scratch object as it stands and writes its whole
                // serialized state to the target. Every setting in that state is therefore
                // written, not only the color mode.
                Usm2d.ColorMode = (Zenlelio.Micro.Processing.Primitives.UnsharpMaskColorMode)value;
                UnsharpMaskState = Usm2d.State;
            }
        }

        /// <summary>
        /// Gets the unsharp mask color mode items.
        /// </summary>
        /// <value>
        /// The unsharp mask color mode items.
        /// </value>
        public CameraItemCollection UnsharpMaskColorModes
        {
            get
            {
                // A new collection with localized labels is built on every read. The item values
                // are the enum's integer values, which the setter casts back.
                var collection = new CameraItemCollection();
                collection.Add(new CameraItem((int)Zenlelio.Micro.Processing.Primitives.UnsharpMaskColorMode.Luminance, Localizer.Instance.GetString("UnsharpMaskColorMode_Luminance", "Luminance")));
                collection.Add(new CameraItem((int)Zenlelio.Micro.Processing.Primitives.UnsharpMaskColorMode.Rgb, Localizer.Instance.GetString("UnsharpMaskColorMode_RGB", "RGB")));
                return collection;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UnsharpMask is using Auto Contrast.
        /// </summary>
        /// <value>
        /// <c>true</c> if Unsharp Mask is using Auto Contrast; otherwise, <c>false</c>.
        /// </value>
        public bool IsUnsharpMaskAutoContrast
        {
            get
            {
                Usm2d.State = UnsharpMaskState;
                // True only for MinMax. The setter maps false to None,
                // so no other stretch mode can be chosen through this property.
                return (Usm2d.AutoContrastMode == UnsharpMaskStretchMode.MinMax);
            }

            set
            {
                Usm2d.AutoContrastMode = value ? UnsharpMaskStretchMode.MinMax : UnsharpMaskStretchMode.None;
                UnsharpMaskState = Usm2d.State;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the "Auto Contrast" output should be
        /// clipped to the valid bits of the data.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [clip to valid bits]; otherwise, <c>false</c>.
        /// </value>
        public bool IsUnsharpMaskClipToValidBits
        {
            get
            {
                Usm2d.State = UnsharpMaskState;
                return Usm2d.ClipToValidBits;
            }

            set
            {
                Usm2d.ClipToValidBits = value;
                UnsharpMaskState = Usm2d.State;
            }
        }

        /// <summary>
        /// Gets or sets the unsharp mask strength.
        /// </summary>
        /// <value>The unsharp mask strength.</value>
        public double UnsharpMaskStrength
        {
            get
            {
                Usm2d.State = UnsharpMaskState;
                return Usm2d.Strength;
            }

            set
            {
                Usm2d.Strength = value;
                UnsharpMaskState = Usm2d.State;
            }
        }

        /// <summary>
        /// Gets the unsharp mask strength increment.
        /// </summary>
        /// <value>The unsharp mask strength increment.</value>
        public double UnsharpMaskStrengthIncrement
        {
            get { return 0.1; }
        }

        /// <summary>
        /// Gets the maximum unsharp mask strength.
        /// </summary>
        /// <value>The maximum unsharp mask strength.</value>
        public double MaxUnsharpMaskStrength
        {
            // The upper limit comes from UnsharpMask2d itself. The increments and the other limits
            // in this region are constants.
            get { return UnsharpMask2d.MaxStrength; }
        }

        /// <summary>
        /// Gets the minimum unsharp mask strength.
        /// </summary>
        /// <value>The minimum unsharp mask strength.</value>
        public double MinUnsharpMaskStrength
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Gets or sets the unsharp mask tolerance.
        /// </summary>
        /// <value>The unsharp mask tolerance.</value>
        public double UnsharpMaskTolerance
        {
            get
            {
                Usm2d.State = UnsharpMaskState;
                return Usm2d.AutoContrastTolerance;
            }

            set
            {
                Usm2d.AutoContrastTolerance = value;
                UnsharpMaskState = Usm2d.State;
            }
        }

        /// <summary>
        /// Gets the unsharp mask tolerance increment.
        /// </summary>
        /// <value>The unsharp mask tolerance increment.</value>
        public double UnsharpMaskToleranceIncrement
        {
            get { return 0.1; }
        }

        /// <summary>
        /// Gets the maximum unsharp mask tolerance.
        /// </summary>
        /// <value>The maximum unsharp mask tolerance.</value>
        public double MaxUnsharpMaskTolerance
        {
            get { return 20.0; }
        }

        /// <summary>
        /// Gets the minimum unsharp mask tolerance.
        /// </summary>
        /// <value>The minimum unsharp mask tolerance.</value>
        public double MinUnsharpMaskTolerance
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Gets or sets the unsharp mask radius.
        /// </summary>
        /// <value>The unsharp mask radius.</value>
        public int UnsharpMaskRadius
        {
            get
            {
                Usm2d.State = UnsharpMaskState;
                return Usm2d.Radius;
            }

            set
            {
                Usm2d.Radius = value;
                UnsharpMaskState = Usm2d.State;
            }
        }

        /// <summary>
        /// Gets the unsharp mask radius increment.
        /// </summary>
        /// <value>The unsharp mask radius increment.</value>
        public int UnsharpMaskRadiusIncrement
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the maximum unsharp mask radius.
        /// </summary>
        /// <value>The maximum unsharp mask radius.</value>
        public int MaxUnsharpMaskRadius
        {
            get { return UnsharpMask2d.MaxRadius; }
        }

        /// <summary>
        /// Gets the minimum unsharp mask radius.
        /// </summary>
        /// <value>The minimum unsharp mask radius.</value>
        public int MinUnsharpMaskRadius
        {
            get { return 1; }
        }

        #endregion Unsharp Mask Properties

        #region Misc Properties

        /// <summary>
        /// Gets a value indicating whether the parameter "LiveSpeed" is available.
        /// </summary>
        /// <value>The is <c>true</c> if available; otherwise <c>false</c>.</value>
        public bool IsLiveSpeedAvailable
        {
            get
            {
                return HasParameter(actualParameters, "LiveSpeed");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter "LiveSpeed" is enabled.
        /// </summary>
        /// <value>The is <c>true</c> if enabled; otherwise <c>false</c>.</value>
        public bool IsLiveSpeedEnabled
        {
            get
            {
                return IsLiveSpeedAvailable && GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey("LiveSpeed"), false);
            }
        }

        /// <summary>
        /// Gets the parameter "LiveSpeed" items.
        /// </summary>
        public CameraItemCollection LiveSpeeds
        {
            get { return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey("LiveSpeed"), string.Empty)); }
        }

        /// <summary>
        /// Gets the valid bits.
        /// </summary>
        public int ValidBits
        {
            // Falls back to 8 bits. The snap and reference functions pass this value as their
            // valid bits.
            get { return GetParameterValue(actualParameters, "ValidBits", 8); }
        }

        /// <summary>
        /// Gets the live + snap valid bits. Default to <b>8</b>.
        /// </summary>
        public int LiveValidBits
        {
            get { return GetParameterValue(actualParameters, "LiveValidBits", 8); }
        }

        #endregion Misc Properties

        #region Extra Parameters

        public bool IsExtraParameterEnabled(string key)
        {
            // Reads the enabled attribute for any key and returns false when the attribute is
            // missing.
            return GetParameterValue(actualParameters, CameraParameterCollection.GetEnabledKey(key), false);
        }

        public bool IsExtraParameterReadOnly(string key)
        {
            // Returns false both when the actual set is null and when the key is not found.
            Parameter param = actualParameters == null ? null : actualParameters.Find(key);
            return (param != null) && param.IsReadOnly;
        }

        public List<string> ExtraParameterNames
        {
            get
            {
                // Lists the parameters that have no dedicated property: names without a dot, not
                // keys of the mapping table, and with a GUI hint other than DisplayNone. A
                // parameter with no hint counts as DisplayNone and is hidden. The list is rebuilt
                // and sorted on every read.
                List<string> parameterList = new List<string>();
                foreach (Parameter parameter in actualParameters)
                {
                    if (!parameter.Name.Contains(".") && !parameterMappingTable.ContainsKey(parameter.Name) && this.GetExtraParameterGuiHint(parameter.Name) != GuiHintType.DisplayNone)
                    {
                        parameterList.Add(parameter.Name);
                    }
                }

                parameterList.Sort();
                return parameterList;
            }
        }

        public GuiHintType GetExtraParameterGuiHint(string key)
        {
            // The DisplayNone fallback hides any parameter whose hint attribute is missing or
            // unreadable.
            return PropertyConverter.GetEnumFromString<GuiHintType>(GetParameterValue(actualParameters, CameraParameterCollection.GetGuiHintKey(key), string.Empty), GuiHintType.DisplayNone);
        }

        public ParameterType GetExtraParameterType(string key)
        {
            // Unknown or missing type text gives ParameterType.Any.
            return PropertyConverter.GetEnumFromString<ParameterType>(GetParameterValue(actualParameters, CameraParameterCollection.GetTypeKey(key), string.Empty), ParameterType.Any);
        }

        public ParameterMode GetExtraParameterMode(string key)
        {
            return PropertyConverter.GetEnumFromString<ParameterMode>(GetParameterValue(actualParameters, CameraParameterCollection.GetModeKey(key), string.Empty), ParameterMode.Normal);
        }

        /// <summary>
        /// Gets the extra parameter label.
        /// </summary>
        public string GetExtraParameterLabel(string key)
        {
            // Falls back to the key itself, so an unlabeled parameter still shows its raw name.
            return GetParameterValue(actualParameters, CameraParameterCollection.GetLabelKey(key), key);
        }

        /// <summary>
        /// Gets the extra parameter min.
        /// </summary>
        public string GetExtraParameterMinValue(string key)
        {
            // The min, max, interval and default values are returned as raw strings, and an empty
            // string means the attribute is missing. Callers have to parse them according to
            // GetExtraParameterType.
            return GetParameterValue(actualParameters, CameraParameterCollection.GetMinKey(key), string.Empty);
        }

        /// <summary>
        /// Gets the extra parameter max.
        /// </summary>
        public string GetExtraParameterMaxValue(string key)
        {
            return GetParameterValue(actualParameters, CameraParameterCollection.GetMaxKey(key), string.Empty);
        }

        /// <summary>
        /// Gets the extra parameter interval.
        /// </summary>
        public string GetExtraParameterInterval(string key)
        {
            return GetParameterValue(actualParameters, CameraParameterCollection.GetIncrementKey(key), string.Empty);
        }

        /// <summary>
        /// Gets the extra parameter default value.
        /// </summary>
        public string GetExtraParameterDefaultValue(string key)
        {
            return GetParameterValue(actualParameters, CameraParameterCollection.GetDefaultKey(key), string.Empty);
        }

        public bool HasExtraParameterDefaultValue(string key)
        {
            // Tests that the default attribute exists. An existing but empty default still counts
            // as present.
            return HasParameter(actualParameters, CameraParameterCollection.GetDefaultKey(key));
        }

        /// <summary>
        /// Gets the extra parameter list items.
        /// </summary>
        public CameraItemCollection GetExtraParameterListItems(string key)
        {
            return CameraItemCollection.ItemsSourceFromString(GetParameterValue(actualParameters, CameraParameterCollection.GetListItemsKey(key), string.Empty));
        }

        #endregion Extra Parameters

        #region Public Methods

        /// <summary>
        /// Called when functions of a device have been completed and the device manager did
        /// load a new configuration.
        /// </summary>
        /// <param name="deviceManager">The device manager.</param>
        public override void ConnectComplete(IDeviceManager deviceManager)
        {
            // The slave completes its connection together with this camera.
            base.ConnectComplete(deviceManager);

            if (slaveCamera != null)
            {
                slaveCamera.ConnectComplete(deviceManager);
            }
        }

        /// <summary>
        /// Creates the acquisition function for a camera.
        /// </summary>
        /// <returns>The <see cref="CameraFunction"/>.</returns>
        public CameraFunction CreateAcquisitionFunction()
        {
            // No target document and no setting overrides. CreateAcquisitionFunctionInternal also
            // attaches a slave snap when a slave exists.
            return CreateAcquisitionFunctionInternal(null, null);
        }

        /// <summary>
        /// Creates the acquisition function for a camera.
        /// </summary>
        /// <param name="document">The document where the image is stored into.</param>
        /// <returns>The <see cref="CameraFunction"/>.</returns>
        public CameraFunction CreateAcquisitionFunction(ImageDocument document)
        {
            return CreateAcquisitionFunctionInternal(document, null);
        }

        /// <summary>
        /// Create function to generate shading reference file.
        /// </summary>
        /// <returns>The <see cref="CameraFunction"/>.</returns>
        public CameraFunction DefineShadingReferenceFunction()
        {
            //create a specific cameraFunction, handle completed event
            CameraFunction function = new CameraFunction(
                "DefineShadingReference",
                DeviceId,
                ComponentId,
                null,
                0,
                ImagePixelType,
                0,
                0,
                ValidBits,
                null,
                false);

            // The request is remembered so that the manual-preview response carrying this id
            // becomes a ShadingReference. Because this function is built directly, it is not
            // tracked: CancelRunningFunctions does not reach it, and AcquireSnapImageCompleted is
            // not raised for it.
            defineShadingRequest = function.SnapServiceRequest;
            function.Completed += CameraFunction_DefineShadingReferenceCompleted;
            return function;
        }

        /// <summary>
        /// Create function to generate black reference file.
        /// </summary>
        /// <returns>The <see cref="CameraFunction"/>.</returns>
        public CameraFunction DefineBlackReferenceFunction()
        {
            //create a specific cameraFunction, handle completed event
            CameraFunction function = new CameraFunction(
                "DefineBlackReference",
                DeviceId,
                ComponentId,
                null,
                0,
                ImagePixelType,
                0,
                0,
                ValidBits,
                null,
                false);

            // Same arrangement as the shading reference: the stored request id routes the response
            // to a BlackReferenceDocument, and the function is not tracked.
            defineBlackReferenceRequest = function.SnapServiceRequest;
            function.Completed += CameraFunction_DefineBlackReferenceCompleted;
            return function;
        }

        /// <summary>
        /// Performs the generic command function.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="newParameters">The new parameters.</param>
        public CameraFunction PerformGenericCommandFunction(string command, ParameterCollection newParameters)
        {
            // Tracked like every CreateFunction result, so completion also raises
            // AcquireSnapImageCompleted before the generic event handler runs.
            CameraFunction function = CreateFunction(command, DeviceId, ComponentId, newParameters);
            function.Completed += CameraFunction_GenericCommandCompleted;
            return function;
        }

        /// <summary>
        /// Create function to calculate best camera settings for a given sample (calp).
        /// </summary>
        /// <returns>The <see cref="CameraFunction"/>.</returns>
        public CameraFunction CalculateExposureTimeFunction()
        {
            //create a specific cameraFunction, handle completed event
            CameraFunction function = CreateFunction(
                "CalculateExposureTime",
                DeviceId,
                ComponentId);

            // A slave gets its own exposure calculation only while synchronized, and it is
            // attached as a dependent function. The dependent is tracked too, but the exposure
            // event is hooked only on the master function.
            if (SlaveCamera != null && this.isSynchronized)
            {
                function.DependentFunction = CreateFunction(
                "CalculateExposureTime",
                SlaveCamera.DeviceId,
                SlaveCamera.ComponentId);
            }

            function.Completed += CameraFunction_CalculateExposureCompleted;
            return function;
        }

        public CameraFunction SetWhiteBalanceAutomaticFunction()
        {
            //create a specific cameraFunction, handle completed event
            CameraFunction function = CreateFunction(
                "SetWhiteBalanceAutomatic",
                DeviceId,
                ComponentId);

            // Same rule as the exposure calculation: the slave runs its own automatic white
            // balance only while synchronized.
            if (SlaveCamera != null && this.isSynchronized)
            {
                function.DependentFunction = CreateFunction(
                "SetWhiteBalanceAutomatic",
                SlaveCamera.DeviceId,
                SlaveCamera.ComponentId);
            }

            function.Completed += CameraFunction_SetWhiteBalanceAutomaticCompleted;
            return function;
        }

        public CameraFunction SetWhiteBalanceInteractiveFunction(int x, int y)
        {
            // The picked point is serialized as invariant text into a one-entry collection. The
            // master and the dependent slave function receive the same collection instance.
            Point wbPoint = new Point(x, y);

            ParameterCollection list = new ParameterCollection();
            Parameter listItem = new Parameter("WhiteBalanceMeasurementPoint");
            listItem.Value = PropertyConverter.GetInvariantStringFromPoint(wbPoint);
            list.Add(listItem);

            //create a specific cameraFunction, handle completed event
            CameraFunction function = CreateFunction(
                "SetWhiteBalanceInteractive",
                DeviceId,
                ComponentId,
                list);

            if (SlaveCamera != null && this.isSynchronized)
            {
                function.DependentFunction = CreateFunction(
                "SetWhiteBalanceInteractive",
                SlaveCamera.DeviceId,
                SlaveCamera.ComponentId, list);
            }

            function.Completed += CameraFunction_SetWhiteBalanceInteractiveCompleted;
            return function;
        }

        public CameraFunction RefreshOverviewFrame()
        {
            ParameterCollection command = new ParameterCollection();
            command.Id = ComponentId;
            // The overview always covers the full maximum frame from the origin, with trigger off
            // and SnapMode set to 6, whatever the camera's current frame settings are.
            command.Add(new Parameter("Frame", PropertyConverter.GetInvariantStringFromRect(new Rect(MaxFrameSize))));
            command.Add(new Parameter("Trigger", PropertyConverter.GetInvariantStringFromBoolean(false)));
            command.Add(new Parameter("SnapMode", PropertyConverter.GetInvariantStringFromInt32(6)));

            // This document only satisfies the acquisition function. The overview bitmap is built
            // from the response data in DeviceManager_ImageAcquisitionUpdated.
            ImageDocument refreshOverviewDoc = new ImageDocument();

            CameraFunction function = CreateAcquisitionFunctionInternal(refreshOverviewDoc, command);
            // Replaces any earlier pending overview request, so only the latest refresh updates
            // OverviewBitmapSource.
            refreshOverviewRequest = function.SnapServiceRequest;

            return function;
        }

        /// <summary>
        /// Reset the current white-balance to default value.
        /// </summary>
        public void ResetWhiteBalance()
        {
            // Without a configuration the reset is skipped entirely. With one, the synchronized
            // setter and Apply also reach a synchronized slave.
            if (Configuration == null)
            {
                return;
            }

            WhiteBalance = DefaultWhiteBalance;
            Apply();
        }

        public void ResetWhiteBalance(int index)
        {
            // Resets this camera and then each synchronized slave to the calibration at the same
            // index in its own list. For example, index 2 in a list of three entries applies entry
            // 2 here and asks the slave for its own entry 2.
            CameraWhiteBalanceCalibrations wbList = this.WhiteBalanceCalibrations;
            if (index < wbList.Values.Count)
            {
                bool synchronized = isSynchronized;

                try
                {
                    // Synchronization is switched off for the duration so that the WhiteBalance
                    // setter and Apply touch only this camera. The finally block restores it even
                    // if applying throws.
                    isSynchronized = false;
                    WhiteBalance = wbList.Values[index];
                    Apply();

                    if (synchronized && SlaveCamera != null)
                    {
                        // Called with the index rather than the value, so the slave uses its own
                        // calibration list and checks the index against its own count.
                        this.slaveCamera.ResetWhiteBalance(index);
                    }
                }
                finally
                {
                    isSynchronized = synchronized;
                }
            }
        }

        public void ResetColorSaturation()
        {
            if (Configuration == null)
            {
                return;
            }

            this.ColorSaturation = DefaultColorSaturation;
            Apply();
        }

        public void ResetWhiteBalanceOffset()
        {
            if (Configuration == null)
            {
                return;
            }

            WhiteBalanceOffset = DefaultWhiteBalanceOffset;
            Apply();
        }

        public CameraFunction ResetParametersFunction()
        {
            // Tracked and reported through AcquireSnapImageCompleted only. No dedicated completion
            // event is attached.
            return CreateFunction("ResetCameraParameters", DeviceId, ComponentId);
        }

        /// <summary>
        /// Sets the parameters to default value by using the state from UI.
        /// </summary>
        public void SetParametersToDefaultValue()
        {
            // Walks the target set and resets every writable, non-dotted parameter that has a
            // default and a visible GUI hint. SetValue writes to the Parameter object directly,
            // and a single Apply afterwards pushes all the changes.
            foreach (Parameter param in this.targetParameters)
            {
                if (!param.Name.Contains(".") && !param.IsReadOnly && HasExtraParameterDefaultValue(param.Name) && GetExtraParameterGuiHint(param.Name) != GuiHintType.DisplayNone)
                {
                    param.SetValue(GetExtraParameterDefaultValue(param.Name));
                }
            }

            Apply();
        }

        public void SetExtraParametersToDefaultValue()
        {
            foreach (string name in this.ExtraParameterNames)
            {
                // Looks up each extra parameter through FindParameter and writes its default only
                // when one exists and the parameter is not read-only. While connected, Apply runs
                // once for every name in the list.
                Parameter param = FindParameter(ComponentId, name, false);
                if ((param != null) && HasExtraParameterDefaultValue(name) && !IsExtraParameterReadOnly(name))
                {
                    param.SetValue(GetExtraParameterDefaultValue(name));
                }

                if (IsConnected)
                {
                    Apply();
                }
            }
        }

        /// <summary>
        /// Start live view.
        /// </summary>
        public void StartLive()
        {
            // The flag is raised first so that FramesPerSecondCalculator switches to the live
            // calculator before frames start.
            IsLiveRunning = true;
            cameraInstance.StartLive();
            this.LiveImageDocument.SetPause(false);
        }

        /// <summary>
        /// Stop live view.
        /// </summary>
        public void StopLive()
        {
            // Live is stopped in the shared instance before the flag drops and the live document
            // is paused.
            cameraInstance.StopLive();
            IsLiveRunning = false;
            this.LiveImageDocument.SetPause(true);
        }

        /// <summary>
        /// CancelRunningFunctions - Cancel all running function.
        /// </summary>
        public void CancelRunningFunctions()
        {
            // Cancels and untracks every pending function while holding the lock. Detaching
            // CameraFunction_Completed means cancelled functions do not raise
            // AcquireSnapImageCompleted, but handlers attached by the builders stay attached.
            lock (activeCameraFunctions)
            {
                while (activeCameraFunctions.Count > 0)
                {
                    FunctionBase activeFunction = activeCameraFunctions[0];
                    activeFunction.Cancel();
                    activeFunction.Completed -= CameraFunction_Completed;
                    activeCameraFunctions.Remove(activeFunction);
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Finalization is suppressed after the managed cleanup, which only stops live view.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        /// <summary>
        /// Applies the parameters.
        /// </summary>
        public override void Apply()
        {
            // Applies this camera, and then the slave while synchronized. The slave's own Apply
            // continues down the chain by the same rule.
            base.Apply();
            if (this.isSynchronized && this.slaveCamera != null)
            {
                this.slaveCamera.Apply();
            }
        }

        /// <summary>
        /// Disconnect server request from monitoring event.
        /// </summary>
        public override void Disconnect()
        {
            base.Disconnect();

            // Unsubscribes from acquisition responses and from the shared instance's changes, so a
            // disconnected camera no longer builds overviews or calibrations.
            DeviceManager dm = DeviceManager.Instance;
            if (dm != null)
            {
                dm.ServiceResponseAvailable -= this.DeviceManager_ImageAcquisitionUpdated;
            }

            if (cameraInstance != null)
            {
                cameraInstance.PropertyChanged -= CameraInstance_PropertyChanged;
            }

            if (slaveCamera != null)
            {
                slaveCamera.Disconnect();
            }
        }

        /// <summary>
        /// Overridable function for server connect action.
        /// </summary>
        /// <param name="deviceManager">The device manager.</param>
        protected override void ConnectInternal(IDeviceManager deviceManager)
        {
            base.ConnectInternal(deviceManager);

            DeviceManager dm = DeviceManager.Instance;
            if (dm != null)
            {
                // Removing the handler before adding it keeps repeated connects from subscribing
                // twice and handling each response more than once.
                dm.ServiceResponseAvailable -= this.DeviceManager_ImageAcquisitionUpdated;
                dm.ServiceResponseAvailable += this.DeviceManager_ImageAcquisitionUpdated;
            }

            if (cameraInstance != null)
            {
                cameraInstance.PropertyChanged -= CameraInstance_PropertyChanged;
                cameraInstance.PropertyChanged += CameraInstance_PropertyChanged;
            }

            if (slaveCamera != null)
            {
                // Protected members can be called on another instance of the same class, so the
                // slave connects through the same path.
                slaveCamera.ConnectInternal(deviceManager);
            }
        }

        /// <summary>
        /// Gets the property mapping.
        /// </summary>
        /// <param name="componentId">The component id</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="actualParameter">if set to <c>true</c> the parameterName is in the actual parameter.</param>
        /// <returns>The <see cref="string" />.</returns>
        public override string GetPropertyMapping(ComponentId componentId, string parameterName, bool actualParameter)
        {
            // Table entries take precedence. A "+" name that is not in the table maps to
            // ExtraParameterNames, or to nothing when it has a dot, so "+Foo" refreshes
            // ExtraParameterNames while "+Foo" followed by a dotted suffix refreshes nothing.
            if (parameterMappingTable.ContainsKey(parameterName))
            {
                return parameterMappingTable[parameterName];
            }
            else if (parameterName.StartsWith("+"))
            {
                if (parameterName.Contains("."))
                {
                    return string.Empty;
                }
                else
                {
                    return "ExtraParameterNames";
                }
            }

            return base.GetPropertyMapping(componentId, parameterName, actualParameter);
        }

        /// <summary>
        /// Determines whether the specified property name is actual property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns><c>true</c> if the specified property name is actual property; otherwise, <c>false</c>.</returns>
        public override bool IsActualProperty(string propertyName)
        {
            // Every property is treated as actual except those the base class marks as not
            // belonging to the device.
            if (IsNotDeviceProperty(propertyName))
            {
                return false;
            }

            return true;
        }

        protected override void RaiseActualParametersChanged(List<Tuple<string, string, ComponentId>> changeNotifyList)
        {
            // Dotted entries are raised in a first pass and plain names in a second, so a handler
            // reacting to a value change already sees the dotted entries of that batch announced.
            foreach (Tuple<string, string, ComponentId> tuple in changeNotifyList)
            {
                if (tuple.Item1.Contains("."))
                {
                    OnRoutedPropertyChanged(tuple.Item1, tuple);
                }
            }

            foreach (Tuple<string, string, ComponentId> tuple in changeNotifyList)
            {
                if (!tuple.Item1.Contains("."))
                {
                    OnRoutedPropertyChanged(tuple.Item1, tuple);
                }
            }
        }

        /// <summary>
        /// Overridable function to the server configuration change action.
        /// </summary>
        protected override void DeviceManagerConfigurationChanged()
        {
            // Only the display name is refreshed from the new configuration.
            Name = Configuration.Name;
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            switch (e.PropertyName)
            {
                // An empty name means all properties changed, so both scaled values are recomputed
                // like a magnification or pixel-distance change. A change to ImageRectangle or
                // MaxImageSize recomputes only the value that depends on it.
                case "":
                case "TotalMagnification":
                case "ImagePixelDistances":
                    CalculateScaledMaxImageSize();
                    CalculateScaledImageRectangle();
                    break;

                case "ImageRectangle":
                    CalculateScaledImageRectangle();
                    break;

                case "MaxImageSize":
                    CalculateScaledMaxImageSize();
                    break;

                case "CameraGeometry":
                    // Pushes the geometry text into the shared CameraGeometry object so that
                    // holders of GetCameraGeometry see it without rebinding.
                    cameraGeometry.State = this.CameraGeometry;
                    break;

                case "MasterCamera":
                    // Update the MultiCameraSetupSize in all camera parameter collections
                    UpdateMultiCameraSetupSize();
                    break;

                case "SlaveCamera":
                    UpdateMultiCameraSetupSize();
                    break;
            }
        }

        protected override bool HasDynamicParameterSet()
        {
            // Declares that the parameter set may grow at runtime, which matches
            // ResynchronizeActualParameter adding parameters that first appear in responses.
            return true;
        }

        /// <summary>
        /// Clean up the resources which are used by the camera.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed path does any work, and it stops live view through the shared
            // instance.
            if (disposing)
            {
                // stop camera live mode
                this.StopLive();
            }
        }

        /// <summary>
        /// Creates the configuration.
        /// </summary>
        /// <returns>The <see cref="DeviceConfiguration"/>.</returns>
        protected override DeviceConfiguration CreateConfiguration()
        {
            // Supplies the configuration type that the Configuration property casts to.
            return new CameraConfiguration();
        }

        protected override void UpdateLightPath()
        {
        }

        private void SetSynchronizedTargetParameterValue(string name, string value)
        {
            // Writes this camera's target and then recurses into the slave while synchronized, so
            // the value travels down the chain until a link is not synchronized. With A and B
            // synchronized and C as B's slave, A's Adjust reaches A, B and C. If B is not
            // synchronized, it stops at B.
            SetParameterValue(targetParameters, name, value);

            if (this.isSynchronized && this.slaveCamera != null)
            {
                this.slaveCamera.SetSynchronizedTargetParameterValue(name, value);
            }
        }

        private void SetSynchronizedTargetParameterValue(string name, double value)
        {
            SetParameterValue(targetParameters, name, value);

            if (this.isSynchronized && this.slaveCamera != null)
            {
                this.slaveCamera.SetSynchronizedTargetParameterValue(name, value);
            }
        }

        private void SetSynchronizedTargetParameterValue(string name, int value)
        {
            SetParameterValue(targetParameters, name, value);

            if (this.isSynchronized && this.slaveCamera != null)
            {
                this.slaveCamera.SetSynchronizedTargetParameterValue(name, value);
            }
        }

        private void SetSynchronizedTargetParameterValue(string name, bool value)
        {
            SetParameterValue(targetParameters, name, value);

            if (this.isSynchronized && this.slaveCamera != null)
            {
                this.slaveCamera.SetSynchronizedTargetParameterValue(name, value);
            }
        }

        /// <summary>
        /// For example, ("BinningList", "Binning") maps the enabled key of BinningList to
        /// "IsBinningEnabled" and "+BinningList" to "IsBinningAvailable,IsBinningEnabled".
        /// Dictionary.Add throws on a repeated key, and since this runs during type initialization,
        /// a duplicate makes the Camera type unusable.
        /// </summary>
        private static void AddParameterEnabledAvailable(Dictionary<string, string> m, string deviceParameterName, string parameterName)
        {
            m.Add(CameraParameterCollection.GetEnabledKey(deviceParameterName), "Is" + parameterName + "Enabled");
            m.Add("+" + deviceParameterName, "Is" + parameterName + "Available," + "Is" + parameterName + "Enabled");
        }

        private static Dictionary<string, string> CreateParameterConversionTable()
        {
            // Values may list several properties separated by commas. The entries include min,
            // max, increment, default and list-item keys, so a change to a range or a choice list
            // refreshes the property bound to it.
            Dictionary<string, string> m = new Dictionary<string, string>();
            m.Add("TotalMagnification", "TotalMagnification");
            m.Add("TheoreticalTotalMagnification", "TheoreticalTotalMagnification");
            m.Add("ExposureTime", "ExposureTime");
            m.Add("ShutterTime", "ShutterTime");
            m.Add("ISOSpeed", "ISOSpeed");
            m.Add("Adjust", "Adjust");
            m.Add("AutoExposure", "IsAutoExposure");
            m.Add("AutoExposureFrame", "AutoExposureFrameRectangle");
            m.Add("Frame", "FrameRectangle");
            m.Add("WhiteBalance", "WhiteBalance");
            m.Add("WhiteBalanceOffset", "WhiteBalanceOffset");
            m.Add("ColorSaturation", "ColorSaturation");
            m.Add("Resolution", "Resolution");
            m.Add("LiveSpeed", "LiveSpeed");
            m.Add("BinningList", "BinningEntry");
            m.Add("Binning", "BinningSize");
            m.Add("ColorMode", "ColorMode");
            m.Add("BlackReference", "IsBlackReference");
            m.Add("ShadingReference", "IsShadingReference");
            m.Add("SnapShutter", "IsSnapShutter");
            m.Add("LiveShutter", "IsLiveShutter");
            m.Add("ShutterMode", "ShutterMode");
            m.Add("ShutterOpenDelay", "ShutterOpenDelay");
            m.Add("ShutterCloseDelay", "ShutterCloseDelay");
            m.Add("Trigger", "IsTrigger");
            m.Add("TriggerMode", "TriggerMode");
            m.Add("UnsharpMask", "IsUnsharpMask");
            m.Add("UnsharpMaskState", "UnsharpMaskState");
            m.Add("NoiseFilter", "IsNoiseFilter");
            m.Add("NoiseFilterThreshold", "NoiseFilterThreshold");
            m.Add("EMGain", "EMGain");
            m.Add("EMGainLock", "EMGainLock");
            m.Add("EMGainLockGain", "EMGainLockGain");
            m.Add("EMGainState", "EMGainState");
            m.Add("AnalogGain", "AnalogGain");
            m.Add("AnalogGainModeList", "AnalogGainMode");
            m.Add("AnalogOffset", "AnalogOffset");
            m.Add("OutputTriggerKind", "OutputTriggerKind");
            m.Add("NIRMode", "IsNIRMode");
            m.Add("DualCameraCalibration", "IsDualCameraCalibration");
            m.Add("CameraGeometry", "CameraGeometry");
            m.Add("CameraOrientation", "CameraOrientation");
            m.Add("CameraPixelDistances", "CameraPixelDistances");
            m.Add("ImagePixelDistances", "ImagePixelDistances");
            m.Add("ImageFrame", "ImageRectangle,ImageSize");
            m.Add(CameraParameterCollection.GetMaxKey("ImageFrame"), "MaxImageSize");
            m.Add("ImageByteSize", "ImageByteSize");
            m.Add("ImagePixelType", "ImagePixelType");
            m.Add("LiveImagePixelDistances", "LiveImagePixelDistances");
            m.Add("LiveImageFrame", "LiveImageRectangle");
            m.Add(CameraParameterCollection.GetMaxKey("LiveImageFrame"), "MaxLiveImageSize");
            m.Add("LiveImageByteSize", "LiveImageByteSize");
            m.Add("LiveImagePixelType", "LiveImagePixelType");
            m.Add("LiveFrame", "LiveFrame");
            m.Add(CameraParameterCollection.GetListItemsKey("Resolution"), "Resolutions");
            m.Add(CameraParameterCollection.GetListItemsKey("BinningList"), "Binnings");
            m.Add(CameraParameterCollection.GetListItemsKey("ColorMode"), "ColorModes");
            m.Add(CameraParameterCollection.GetListItemsKey("AnalogGainModeList"), "AnalogGainModes");
            m.Add(CameraParameterCollection.GetListItemsKey("ShutterMode"), "ShutterModes");
            m.Add(CameraParameterCollection.GetListItemsKey("TriggerMode"), "TriggerModes");
            m.Add(CameraParameterCollection.GetListItemsKey("LiveSpeed"), "LiveSpeeds");
            m.Add(CameraParameterCollection.GetListItemsKey("ShutterTime"), "ShutterTimes");
            m.Add(CameraParameterCollection.GetListItemsKey("ISOSpeed"), "ISOSpeedItems");
            m.Add(CameraParameterCollection.GetMinKey("ExposureTime"), "MinExposureTime");
            m.Add(CameraParameterCollection.GetMaxKey("ExposureTime"), "MaxExposureTime");
            m.Add(CameraParameterCollection.GetIncrementKey("ExposureTime"), "ExposureIncrement");
            m.Add(CameraParameterCollection.GetMinKey("Adjust"), "MinAdjust");
            m.Add(CameraParameterCollection.GetMaxKey("Adjust"), "MaxAdjust");
            m.Add(CameraParameterCollection.GetIncrementKey("Adjust"), "AdjustIncrement");
            m.Add(CameraParameterCollection.GetMaxKey("Frame"), "MaxFrameSize,MaxFrameRect");
            m.Add(CameraParameterCollection.GetMinKey("WhiteBalanceOffset"), "MinWhiteBalanceOffset");
            m.Add(CameraParameterCollection.GetMaxKey("WhiteBalanceOffset"), "MaxWhiteBalanceOffset");
            m.Add(CameraParameterCollection.GetMinKey("ColorSaturation"), "MinColorSaturation");
            m.Add(CameraParameterCollection.GetMaxKey("ColorSaturation"), "MaxColorSaturation");
            m.Add(CameraParameterCollection.GetIncrementKey("ColorSaturation"), "ColorSaturationIncrement");
            m.Add(CameraParameterCollection.GetMinKey("EMGain"), "MinEMGain");
            m.Add(CameraParameterCollection.GetMaxKey("EMGain"), "MaxEMGain");
            m.Add(CameraParameterCollection.GetMinKey("AnalogGain"), "MinAnalogGain");
            m.Add(CameraParameterCollection.GetMaxKey("AnalogGain"), "MaxAnalogGain");
            m.Add(CameraParameterCollection.GetMinKey("AnalogOffset"), "MinAnalogOffset");
            m.Add(CameraParameterCollection.GetMaxKey("AnalogOffset"), "MaxAnalogOffset");
            m.Add(CameraParameterCollection.GetMinKey("ShutterOpenDelay"), "MinShutterOpenDelay");
            m.Add(CameraParameterCollection.GetMaxKey("ShutterOpenDelay"), "MaxShutterOpenDelay");
            m.Add(CameraParameterCollection.GetMinKey("ShutterCloseDelay"), "MinShutterCloseDelay");
            m.Add(CameraParameterCollection.GetMaxKey("ShutterCloseDelay"), "MaxShutterCloseDelay");
            m.Add(CameraParameterCollection.GetDefaultKey("WhiteBalance"), "DefaultWhiteBalance");
            m.Add(CameraParameterCollection.GetDefaultKey("WhiteBalanceOffset"), "DefaultWhiteBalanceOffset");
            AddParameterEnabledAvailable(m, "TriggerMode", "TriggerMode");
            AddParameterEnabledAvailable(m, "UnsharpMask", "UnsharpMask");
            AddParameterEnabledAvailable(m, "NoiseFilter", "NoiseFilter");
            AddParameterEnabledAvailable(m, "ShutterOpenDelay", "ShutterOpenDelay");
            AddParameterEnabledAvailable(m, "ShutterCloseDelay", "ShutterCloseDelay");
            AddParameterEnabledAvailable(m, "ShutterMode", "ShutterMode");
            AddParameterEnabledAvailable(m, "ColorSaturation", "ColorSaturation");
            AddParameterEnabledAvailable(m, "WhiteBalanceOffset", "WhiteBalanceOffset");
            AddParameterEnabledAvailable(m, "AutoExposure", "AutoExposure");
            AddParameterEnabledAvailable(m, "AutoExposureFrame", "AutoExposureFrameRectangle");
            AddParameterEnabledAvailable(m, "Frame", "Frame");
            AddParameterEnabledAvailable(m, "Adjust", "Adjust");
            AddParameterEnabledAvailable(m, "ExposureTime", "ExposureTime");
            AddParameterEnabledAvailable(m, "ShutterTime", "ShutterTime");
            AddParameterEnabledAvailable(m, "ISOSpeed", "ISOSpeed");
            AddParameterEnabledAvailable(m, "BlackReference", "BlackReference");
            AddParameterEnabledAvailable(m, "ShadingReference", "ShadingReference");
            AddParameterEnabledAvailable(m, "DualCameraCalibration", "DualCameraCalibration");
            AddParameterEnabledAvailable(m, "AnalogGainModeList", "AnalogGainMode");
            AddParameterEnabledAvailable(m, "ColorMode", "ColorMode");
            AddParameterEnabledAvailable(m, "NIRMode", "NIRMode");
            AddParameterEnabledAvailable(m, "SnapShutter", "SnapShutter");
            AddParameterEnabledAvailable(m, "LiveShutter", "LiveShutter");
            AddParameterEnabledAvailable(m, "Trigger", "Trigger");
            AddParameterEnabledAvailable(m, "LiveSpeed", "LiveSpeed");
            AddParameterEnabledAvailable(m, "OutputTriggerKind", "OutputTriggerKind");
            AddParameterEnabledAvailable(m, "EMGain", "EMGain");
            AddParameterEnabledAvailable(m, "AnalogOffset", "AnalogOffset");
            AddParameterEnabledAvailable(m, "AnalogGain", "AnalogGain");
            AddParameterEnabledAvailable(m, "BinningList", "Binning");
            AddParameterEnabledAvailable(m, "EMGainState", "EMGainState");
            AddParameterEnabledAvailable(m, "Resolution", "Resolution");
            AddParameterEnabledAvailable(m, "WhiteBalance", "WhiteBalance");
            m.Add("ValidBits", "ValidBits");
            return m;
        }

        private void CameraInstance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Rebuilds the slave whenever the shared instance names a different representative.
            // The field is assigned directly, so the new slave's MasterCamera stays null.
            if (e.PropertyName == "SlaveRepresentative" && !isSolo)
            {
                if (cameraInstance.SlaveRepresentative != null)
                {
                    if (slaveCamera != null && slaveCamera != cameraInstance.SlaveRepresentative)
                    {
                        slaveCamera.Disconnect();
                    }

                    slaveCamera = new Camera(cameraInstance.SlaveRepresentative.ComponentId);
                }
                else
                {
                    // When the representative is cleared, the current slave is disconnected before
                    // the reference is dropped.
                    if (slaveCamera != null)
                    {
                        slaveCamera.Disconnect();
                    }

                    slaveCamera = null;
                }

                // A new slave is connected only if this camera is already connected. Otherwise it
                // connects later through ConnectInternal.
                if (IsConnected && slaveCamera != null && !slaveCamera.IsConnected)
                {
                    slaveCamera.ConnectComplete();
                }

                OnPropertyChanged("SlaveCamera");
            }
            else if (e.PropertyName == "IsSynchronized" && !isSolo)
            {
                // Adopts the flag stored in the shared instance without copying parameters or
                // applying, then announces it.
                this.isSynchronized = cameraInstance.IsSynchronized;
                OnPropertyChanged("IsSynchronized");
            }
        }

        private void DeviceManager_ImageAcquisitionUpdated(object sender, ServiceResponseAvailableEventArgs e)
        {
            // Only image acquisition responses sent by this camera's device are considered.
            // Everything else returns before any work is queued.
            if (e.Response.Id != "ImageAcquisition")
            {
                return;
            }

            if (!e.Response.SenderId.Equals(DeviceId))
            {
                return;
            }

            // The work runs later on the UI thread. It reads the stored request fields when it
            // runs, not when the response arrived.
            ThreadStart cb = delegate()
            {
                // ManualPreview responses are checked against all three stored requests
                // independently. ExperimentDuringSetup and Undetermined throw on the dispatcher
                // thread, and any other mode is ignored.
                ImageAcquisitionData data = e.Response.GetPayload<ImageAcquisitionData>();
                switch (data.Mode)
                {
                    case ImageAcquisitionData.AcquisitionMode.ManualPreview:
                        if (refreshOverviewRequest != null && e.Response.RequestId == refreshOverviewRequest.RequestId)
                        {
                            ImageDocument document = new ImageDocument();
                            // The named image data is wrapped and then copied memberwise into a
                            // sub-block that the new document owns.
                            var sourceSubBlock = new ImageSubBlock(data.ImageName);
                            sourceSubBlock.Initialize(data.PixelType, data.SizeX, data.SizeY);

                            var targetSubBlock = new ImageSubBlock();
                            targetSubBlock.InitializeFrom(sourceSubBlock, ImageSubBlockInitializeModes.All);

                            // Hardware settings are carried over only when the response metadata
                            // has them.
                            if (data.Metadata != null && data.Metadata.HasHardwareSettingStorage)
                            {
                                document.Metadata.HardwareSettingStorage = data.Metadata.HardwareSettingStorage;
                            }

                            document.SubBlocks.Add(targetSubBlock);
                            document.RecalculateBounds();
                            // Channel 0 gets an accessor for the single sub-block before
                            // SetBestFit runs on the same channel.
                            document.Metadata.DisplaySetting.Channels[0].SetCurrentImageAccessor(new ImageAccessor(document.SubBlocks[0]));

                            document.Metadata.DisplaySetting.Channels[0].SetBestFit();

                            // adjust gamma value to fit live mode
                            if (null != this.LiveImageDocument && this.LiveImageDocument.Metadata.DisplaySetting.Channels.Count > 0)
                            {
                                document.Metadata.DisplaySetting.Channels[0].Gamma = this.LiveImageDocument.Metadata.DisplaySetting.Channels[0].Gamma;
                            }

                            // generate overview bitmap
                            overviewBitmapSource = document.SubBlocks[0].GetBitmapSource(document.Bounds, document.Metadata.DisplaySetting.Channels[0], 1.0, false, false);

                            // The request is cleared after a successful match, so a second
                            // response with the same id is not handled again.
                            OnPropertyChanged("OverviewBitmapSource");
                            refreshOverviewRequest = null;
                        }

                        if (this.defineShadingRequest != null && e.Response.RequestId == this.defineShadingRequest.RequestId)
                        {
                            ImageSubBlock sourceSubBlock = new ImageSubBlock(data.ImageName);
                            sourceSubBlock.Initialize(data.PixelType, data.SizeX, data.SizeY);

                            ImageSubBlock targetSubBlock = new ImageSubBlock();
                            targetSubBlock.InitializeFrom(sourceSubBlock, ImageSubBlockInitializeModes.All);

                            // The shading flag comes from ShadingWithReflector as it stands now.
                            // The calibration is disposed in the finally block whether or not
                            // AddCalibrationMethod is set.
                            ShadingReference calibration = new ShadingReference(this.ComponentId.Id, this.Configuration.UniqueName, shadingWithReflector);
                            try
                            {
                                calibration.DataBlock = targetSubBlock.Data;
                                calibration.RefreshComponentIdAndPropertyListFromCurrent(false);
                                if (this.AddCalibrationMethod != null)
                                {
                                    this.AddCalibrationMethod(calibration);
                                }
                            }
                            finally
                            {
                                if (calibration != null)
                                {
                                    ((IDisposable)calibration).Dispose();
                                }
                            }
                        }

                        if (this.defineBlackReferenceRequest != null && e.Response.RequestId == this.defineBlackReferenceRequest.RequestId)
                        {
                            ImageSubBlock sourceSubBlock = new ImageSubBlock(data.ImageName);
                            sourceSubBlock.Initialize(data.PixelType, data.SizeX, data.SizeY);

                            ImageSubBlock targetSubBlock = new ImageSubBlock();
                            targetSubBlock.InitializeFrom(sourceSubBlock, ImageSubBlockInitializeModes.All);

                            // Built the same way as the shading reference, minus the reflector
                            // flag, and disposed after the delegate call.
                            BlackReferenceDocument calibration = new BlackReferenceDocument(this.ComponentId.Id, this.Configuration.UniqueName);
                            try
                            {
                                calibration.DataBlock = targetSubBlock.Data;
                                calibration.RefreshComponentIdAndPropertyListFromCurrent(false);
                                if (this.AddCalibrationMethod != null)
                                {
                                    this.AddCalibrationMethod(calibration);
                                }
                            }
                            finally
                            {
                                if (calibration != null)
                                {
                                    ((IDisposable)calibration).Dispose();
                                }
                            }
                        }

                        break;

                    case ImageAcquisitionData.AcquisitionMode.ExperimentDuringSetup:
                        throw new InvalidProgramException("A camera must not receive Experiment responses.");

                    case ImageAcquisitionData.AcquisitionMode.Undetermined:
                        throw new InvalidProgramException("AcquisitionMode must be defined.");
                }
            };

            // Setting the parameters calls property changed methods whose results could change the GUI. Only the main thread of the application can change the GUI.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, cb);
        }

        private CameraFunction CreateFunction(string commandId, string deviceId, ComponentId componentId, ParameterCollection parameters)
        {
            // Every function from these helpers is tracked until completion or cancellation and
            // reports through CameraFunction_Completed.
            CameraFunction function = new CameraFunction(commandId, deviceId, componentId, parameters);
            lock (activeCameraFunctions)
            {
                activeCameraFunctions.Add(function);
            }

            function.Completed += CameraFunction_Completed;
            return function;
        }

        private CameraFunction CreateFunction(string commandId, string deviceId, ComponentId componentId)
        {
            CameraFunction function = new CameraFunction(commandId, deviceId, componentId);
            lock (activeCameraFunctions)
            {
                activeCameraFunctions.Add(function);
            }

            function.Completed += CameraFunction_Completed;
            return function;
        }

        private void OnAcquireSnapImageCompleted(SingleImageEventArgs e)
        {
            // Each tracked completion counts as a frame for the continuous calculator, whether or
            // not the function produced an image.
            continuousFramesPerSecondCalculator.NextFrameArrived();

            // The handler is copied to a local first, so an unsubscription on another thread
            // between the null check and the call cannot cause a null call. The On… methods below
            // follow the same pattern.
            EventHandler<SingleImageEventArgs> handler = AcquireSnapImageCompleted;
            if (null != handler)
            {
                handler(this, e);
            }
        }

        private void OnGenericCommandCompleted(FunctionCompletedEventArgs e)
        {
            EventHandler<FunctionCompletedEventArgs> handler = GenericCommandCompleted;
            if (null != handler)
            {
                handler(this, e);
            }
        }

        private void OnCalculateExposureCompleted(FunctionCompletedEventArgs e)
        {
            EventHandler<FunctionCompletedEventArgs> handler = CalculateExposureTimeCompleted;
            if (null != handler)
            {
                handler(this, e);
            }
        }

        private void OnDefineBlackReferenceCompleted(FunctionCompletedEventArgs e)
        {
            EventHandler<FunctionCompletedEventArgs> handler = DefineBlackReferenceCompleted;
            if (null != handler)
            {
                handler(this, e);
            }
        }

        private void OnDefineShadingReferenceCompleted(FunctionCompletedEventArgs e)
        {
            EventHandler<FunctionCompletedEventArgs> handler = DefineShadingReferenceCompleted;
            if (null != handler)
            {
                handler(this, e);
            }
        }

        private void OnSetWhiteBalanceAutomaticCompleted(FunctionCompletedEventArgs e)
        {
            EventHandler<FunctionCompletedEventArgs> handler = SetWhiteBalanceAutomaticCompleted;
            if (null != handler)
            {
                handler(this, e);
            }
        }

        private void OnSetWhiteBalanceInteractiveCompleted(FunctionCompletedEventArgs e)
        {
            EventHandler<FunctionCompletedEventArgs> handler = SetWhiteBalanceInteractiveCompleted;
            if (null != handler)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// These handlers only forward to their On… raisers. The builders attach them next to
        /// CameraFunction_Completed where a function is tracked.
        /// </summary>
        private void CameraFunction_GenericCommandCompleted(object sender, FunctionCompletedEventArgs e)
        {
            OnGenericCommandCompleted(e);
        }

        private void CameraFunction_CalculateExposureCompleted(object sender, FunctionCompletedEventArgs e)
        {
            OnCalculateExposureCompleted(e);
        }

        private void CameraFunction_DefineBlackReferenceCompleted(object sender, FunctionCompletedEventArgs e)
        {
            OnDefineBlackReferenceCompleted(e);
        }

        private void CameraFunction_DefineShadingReferenceCompleted(object sender, FunctionCompletedEventArgs e)
        {
            OnDefineShadingReferenceCompleted(e);
        }

        private void CameraFunction_SetWhiteBalanceAutomaticCompleted(object sender, FunctionCompletedEventArgs e)
        {
            OnSetWhiteBalanceAutomaticCompleted(e);
        }

        private void CameraFunction_SetWhiteBalanceInteractiveCompleted(object sender, FunctionCompletedEventArgs e)
        {
            OnSetWhiteBalanceInteractiveCompleted(e);
        }

        private void CameraFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            FunctionBase func = sender as FunctionBase;
            if (func == null)
            {
                return;
            }

            // Failures other than cancellation go to the local event log with message and stack
            // trace. A cancelled function is not logged.
            if (e.Error != null && !(e.Error is OperationCanceledException))
            {
                Zenlelio.Micro.Diagnostics.LocalEventLog.Instance.Add(
                    new Zenlelio.Micro.Diagnostics.UserInformation(
                        Zenlelio.Micro.Diagnostics.UserInformationType.Error,
                        string.Format("{0} {1}", e.Error.Message, e.Error.StackTrace)));
            }

            if (func is CameraFunction)
            {
                CameraFunction camFnc = func as CameraFunction;

                // Every CameraFunction, whatever its command, raises AcquireSnapImageCompleted
                // with its SnapImageDocument.
                SingleImageEventArgs imgArgs = new SingleImageEventArgs(camFnc.SnapImageDocument);
                OnAcquireSnapImageCompleted(imgArgs);
            }

            // Detached and untracked last, so CancelRunningFunctions no longer sees a function
            // that has already completed.
            func.Completed -= CameraFunction_Completed;
            lock (activeCameraFunctions)
            {
                activeCameraFunctions.Remove(func);
            }
        }

        private void CalculateScaledMaxImageSize()
        {
            // Converts the maximum image size from pixels to a distance on each axis, using the
            // total magnification and that axis's pixel distance, then stores the result through
            // setScaledMaxImageSize.
            Size maximumSize = MaxImageSize;
            Size imageSize = new Size(
                ScalingCalculator.ConvertPixelsToDistance(maximumSize.Width, TotalMagnification, ImagePixelDistances.Width),
                ScalingCalculator.ConvertPixelsToDistance(maximumSize.Height, TotalMagnification, ImagePixelDistances.Height));

            if (log.IsDebugEnabled)
            {
                log.DebugFormat(
                    "CalculateScaledMaxImageSize(): {0:F2}, {1}/{2}, MaxImageSize = {3}, ImagePixelDistances = {4}, TotalMagnification = {5}, TheoreticalTotalMagnification = {6}",
                    imageSize,
                    this.ComponentId,
                    this.DeviceId,
                    this.MaxImageSize,
                    this.ImagePixelDistances,
                    this.TotalMagnification,
                    this.TheoreticalTotalMagnification);
            }

            setScaledMaxImageSize(imageSize);
        }

        private void CalculateScaledImageRectangle()
        {
            // X and width use the horizontal pixel distance, while Y and height use the vertical
            // one, so non-square pixels scale each axis on its own.
            Rect actualScaledRectangle = ImageRectangle;
            Rect scaledRectangle = new Rect(
                ScalingCalculator.ConvertPixelsToDistance(actualScaledRectangle.X, TotalMagnification, ImagePixelDistances.Width),
                ScalingCalculator.ConvertPixelsToDistance(actualScaledRectangle.Y, TotalMagnification, ImagePixelDistances.Height),
                ScalingCalculator.ConvertPixelsToDistance(actualScaledRectangle.Width, TotalMagnification, ImagePixelDistances.Width),
                ScalingCalculator.ConvertPixelsToDistance(actualScaledRectangle.Height, TotalMagnification, ImagePixelDistances.Height));

            if (log.IsDebugEnabled)
            {
                log.DebugFormat(
                    "CalculateScaledImageRectangle(): {0:F2}, {1}/{2}, ImageRectangle = {3}, ImagePixelDistances = {4}, TotalMagnification = {5}, TheoreticalTotalMagnification = {6}",
                    scaledRectangle,
                    this.ComponentId,
                    this.DeviceId,
                    this.ImageRectangle,
                    this.ImagePixelDistances,
                    this.TotalMagnification,
                    this.TheoreticalTotalMagnification);
            }

            setScaledImageRectangle(scaledRectangle);
        }

        /// <summary>
        /// Starts the continuous frame calculator.
        /// </summary>
        public void StartContinuousFrameCalculator()
        {
            // Start and stop only the per-object continuous calculator. The live calculator
            // belongs to the shared instance.
            continuousFramesPerSecondCalculator.Start();
        }

        /// <summary>
        /// Stops the continuous frame calculator.
        /// </summary>
        public void StopContinuousFrameCalculator()
        {
            continuousFramesPerSecondCalculator.Stop();
        }

        /// <summary>
        /// Calculates the current Frame size in displayed pixels, based on mag. and pixel distances.
        /// </summary>
        /// <param name="parameters">The Camera parameter collection</param>
        /// <param name="magnification">The magnification</param>
        /// <returns>The current Frame size in displayed pixels.</returns>
        public static Size CalculateScaledMaxImageSize(ParameterCollection parameters, double magnification)
        {
            // Same conversion as the instance method, but read from any parameter collection at a
            // magnification the caller supplies. Nothing on the camera is changed.
            Size maximumSize = PropertyConverter.GetRectFromString(GetParameterValue(parameters, CameraParameterCollection.GetMaxKey("ImageFrame"), string.Empty), new Rect()).Size;
            Size pixelDistance = PropertyConverter.GetSizeFromString(GetParameterValue(parameters, "ImagePixelDistances", string.Empty), new Size(0, 0));
            Size imageSize = new Size(
                ScalingCalculator.ConvertPixelsToDistance(maximumSize.Width, magnification, pixelDistance.Width),
                ScalingCalculator.ConvertPixelsToDistance(maximumSize.Height, magnification, pixelDistance.Height));

            if (log.IsDebugEnabled)
            {
                log.DebugFormat(
                    "CalculateScaledMaxImageSize([params]): {0:F2}, parameters.Id = {1}, MaxImageSize = {2}, ImagePixelDistances = {3}, TotalMagnification = {4}",
                    imageSize,
                    parameters.Id,
                    maximumSize,
                    pixelDistance,
                    magnification);
            }

            return imageSize;
        }

        /// <summary>
        /// Calculates the current Frame size in displayed pixels, based on mag. and pixel distances.
        /// </summary>
        /// <param name="parameters">The Camera parameter collection</param>
        /// <param name="magnification">The magnification</param>
        /// <returns>The current Frame size in displayed pixels.</returns>
        public static Rect CalculateScaledImageRectangle(ParameterCollection parameters, double magnification)
        {
            // Stateless counterpart of CalculateScaledImageRectangle. Missing parameters give a
            // zero rectangle and zero distances.
            Rect actualScaledRectangle = PropertyConverter.GetRectFromString(GetParameterValue(parameters, "ImageFrame", string.Empty), new Rect());
            Size pixelDistance = PropertyConverter.GetSizeFromString(GetParameterValue(parameters, "ImagePixelDistances", string.Empty), new Size(0, 0));
            Rect scaledRectangle = new Rect(
                ScalingCalculator.ConvertPixelsToDistance(actualScaledRectangle.X, magnification, pixelDistance.Width),
                ScalingCalculator.ConvertPixelsToDistance(actualScaledRectangle.Y, magnification, pixelDistance.Height),
                ScalingCalculator.ConvertPixelsToDistance(actualScaledRectangle.Width, magnification, pixelDistance.Width),
                ScalingCalculator.ConvertPixelsToDistance(actualScaledRectangle.Height, magnification, pixelDistance.Height));

            if (log.IsDebugEnabled)
            {
                log.DebugFormat(
                    "CalculateScaledImageRectangle([params]): {0:F2}, parameters.Id = {1}, ImageRectangle = {2}, ImagePixelDistances = {3}, TotalMagnification = {4}.",
                    scaledRectangle,
                    parameters.Id,
                    actualScaledRectangle,
                    pixelDistance,
                    magnification);
            }

            return scaledRectangle;
        }

        private void InitializeEmptyOverviewFrame()
        {
            // A 1x1, 96 dpi BlackWhite image with a one-byte stride, so bindings never see null
            // before the first overview. Freezing makes the bitmap read-only and usable from any
            // thread.
            overviewBitmapSource = System.Windows.Media.Imaging.BitmapSource.Create(1, 1, 96, 96, System.Windows.Media.PixelFormats.BlackWhite, null, new byte[1], 1);
            overviewBitmapSource.Freeze();

            OnPropertyChanged("OverviewBitmapSource");
        }

        /// <summary>
        /// Creates the acquisition function for a camera.
        /// </summary>
        /// <param name="imageDocument">The document where the image is stored into.</param>
        /// <param name="settings">The settings.</param>
        /// <returns>The <see cref="CameraFunction"/>.</returns>
        private CameraFunction CreateAcquisitionFunctionInternal(ImageDocument imageDocument, ParameterCollection settings)
        {
            // The master snap is index 0, with its own pixel type, image size and valid bits plus
            // the caller's setting overrides.
            CameraFunction function = new CameraFunction(
                "GetSnapImage",
                DeviceId,
                ComponentId,
                imageDocument,
                0,
                ImagePixelType,
                (int)ImageRectangle.Width,
                (int)ImageRectangle.Height,
                ValidBits,
                settings,
                false);

            // Unlike the exposure and white-balance builders, a slave snap is attached whenever a
            // slave exists, even when not synchronized. It is index 1, uses the slave's pixel type
            // and size but this camera's ValidBits, has no overrides, and stores into the same
            // document.
            if (this.SlaveCamera != null)
            {
                function.DependentFunction = new CameraFunction(
                    "GetSnapImage",
                    this.SlaveCamera.DeviceId,
                    this.SlaveCamera.ComponentId,
                    imageDocument,
                    1,
                    this.SlaveCamera.ImagePixelType,
                    (int)this.SlaveCamera.ImageRectangle.Width,
                    (int)this.SlaveCamera.ImageRectangle.Height,
                    this.ValidBits,
                    null,
                    true);
            }

            // Only the master function is tracked here. The dependent slave snap is not added to
            // activeCameraFunctions.
            lock (activeCameraFunctions)
            {
                activeCameraFunctions.Add(function);
            }

            function.Completed += CameraFunction_Completed;
            return function;
        }

        /// <summary>
        /// Updates the MultiCameraSetupSize in all camera parameter collections.
        /// </summary>
        private void UpdateMultiCameraSetupSize()
        {
            Camera master = this;

            while (master.MasterCamera != null && !master.MasterCamera.InstanceId.Equals(this.InstanceId))
            {
                master = master.MasterCamera;
            }

            // Collects the top master and every camera reached through SlaveCamera, then writes the
            // chain length to each and applies it. With A→B→C and the call made on A, all three
            // get 3.
            List<Camera> setup = new List<Camera> { master };

            while (setup.Last().SlaveCamera != null)
            {
                setup.Add(setup.Last().SlaveCamera);
            }

            var count = setup.Count();

            foreach (var cam in setup)
            {
                cam.MultiCameraSetupSize = count;
                cam.Apply();
            }
        }

        private string GetDetailedLoggingInformation()
        {
            return string.Format("{0} [{1}] - {2}", this.ComponentId, this.DeviceId, this.Name);
        }

        private UnsharpMask2d Usm2d
        {
            get
            {
                // Created on first use and reused afterwards. The unsharp-mask properties load and
                // save state through it on each access, so it holds no state of its own between
                // accesses.
                if (usm2d == null)
                {
                    usm2d = new UnsharpMask2d();
                }

                return usm2d;
            }
        }

        #endregion Public Methods
    }
}
