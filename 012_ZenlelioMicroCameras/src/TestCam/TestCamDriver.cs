/*
 * Simulates a camera on top of BasicCamera. The constructor fixes a per-camera documents folder
 * and settings file. Initialize declares the parameter set and applies overrides from that XML
 * file. ValidateParameters reloads images whenever the image path or image mode changes, derives
 * sizes, bit depths and geometry, and then runs any requested diagnostic function. Snap, live,
 * scan, continuous and sequence acquisition all obtain pixels through GetCameraImage. That method
 * either cuts a preloaded or file-loaded image to the current camera frame, or synthesizes a ramp,
 * a moving-bar or a generator image. Bias, dark and shading files found beside the snap images
 * feed DefineBlackReference and DefineShadingReference. Diagnostic functions run inline or on
 * background threads against cameras found through the camera manager collection, and the stress
 * test shares its counters, writer and stream ids with OnCameraEvent, which counts delivered
 * stress images.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;
using CyriTix;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Devices;
using System.Threading;
using System.Windows.Controls;
using System.Collections;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.RawImageDecoders;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Threading.Tasks;
using Zenlelio.Micro.Interfaces;
using CyriTix.Codecs;

namespace Zenlelio.Micro.Cameras.TestCam {
    /// <summary>
    /// Test Camera Driver
    /// </summary>
    public partial class TestCamDriver : BasicCamera, ICameraEventListener {
        #region Private Types

        /// <summary>
        /// Source of simulated pixels, kept as an int in imageMode and in the ImageMode parameter.
        /// ValidateParameters accepts only values from PreLoadFiles through SolidRamp, so a new
        /// member placed outside that range is rejected. PreLoadFiles keeps decoded
        /// CameraImageStream objects in memory. LoadFiles keeps file paths and decodes a file on
        /// every frame. TestDisplay, TestImage and SolidRamp synthesize their images.
        /// </summary>
        private enum ImageMode {
            PreLoadFiles = 0,
            LoadFiles,
            TestDisplay,
            TestImage,
            SolidRamp,
        }

        /// <summary>
        /// Integer values offered in the PerformFunction combo and dispatched by PerformFunction.
        /// That method writes 0 (None) back into the parameter after every dispatch, so each
        /// selection runs once, during the validation that carries it.
        /// </summary>
        private enum CameraFunction {
            None = 0,
            ResetImagePointers,
            LoadProcessingGraph,
            SaveCameraNames,
            SaveCameraStates,
            CameraFrameTest,
            SaveDefaultParameters,
            PerformUnitTest,
            PauseCamera,
            TestCameraCallback,
            TestCameraWarning,
            ExtractReferenceImages,
            TimingImageProcessing,
            StartStressTest,
            StopStressTest,
        }

        #endregion

        #region Private Parameter Keys

        /// <summary>
        /// Names of this driver's own entries in the CameraParameterCollection. A CameraParameter
        /// element in TestCam.xml must use the same name in its Name attribute to override one of
        /// them during Initialize.
        /// </summary>
        private const string CameraBitDepthParameterKey = "CameraBitDepth";
        private const string ImagePathParameterKey = "ImagePath";
        private const string ImageModeParameterKey = "ImageMode";
        private const string TestImageModeParameterKey = "TestImageMode";
        private const string PerformFunctionParameterKey = "PerformFunction";
        private const string SimulateExposureParameterKey = "SimulateExposure";
        private const string CurrentImageParameterKey = "CurrentImage";
        private const string DisplayCurrentImageParameterKey = "DisplayCurrentImage";
        private const string UnitTestCameraParameterKey = "UnitTestCamera";
        private const string UnitTestIndexParameterKey = "UnitTestIndex";
        private const string LogCameraEventsParameterKey = "LogCameraEvents";
        private const string EventCounterParameterKey = "EventCounter";
        private const string DeliverReferenceDataParameterKey = "DeliverReferenceData";
        private const string UseDecoderParameterKey = "UseDecoder";

        #endregion

        #region Private Fields

        /// <summary>
        /// Shared by all instances. Many of the info messages below are written only when
        /// Log4NetWrapperBase.IsFullLoggingLevelEnabled is true.
        /// </summary>
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(TestCamDriver));

        /// <summary>
        /// Root folder scanned by OnLoadImages. ValidateParameters compares it with the ImagePath
        /// parameter and reloads all images when they differ. Initialize empties it after declaring
        /// the parameter, so the first validation always sees a changed path.
        /// </summary>
        private string imagePath = String.Empty;
        /// <summary>
        /// TestCam.xml inside the camera's documents folder. LoadInitializationSettingsFile reads
        /// it once during Initialize, and a missing file is skipped without error.
        /// </summary>
        private string initializationSettingsFile = null;
        /// <summary>
        /// Maps between camera (sensor) coordinates and image coordinates under the current
        /// orientation. SetDerivedParameters replaces it whenever the simulated sensor size
        /// changes, and ValidateGeometry refines it. Its CameraFrame is the region that
        /// ExtractSubimage cuts out of every source image.
        /// </summary>
        private CameraGeometry cameraGeometry = new CameraGeometry(0, 0);
        /// <summary>
        /// Indexed by the Resolution parameter value. In synthetic modes it holds seven fixed
        /// sizes. In file modes it holds one entry with the size of the first snap image.
        /// SetResolutionParameter rebuilds it.
        /// </summary>
        private Int32Rect[] validCameraFrames;
        /// <summary>
        /// Holds CameraImageStream objects in PreLoadFiles mode and file path strings in LoadFiles
        /// mode. Readers cast each element according to imageMode. snapFiles holds file names in
        /// step with it, and only in PreLoadFiles mode, where DisplayCurrentFile uses them.
        /// </summary>
        private ArrayList snapImages = new ArrayList();
        private List<string> snapFiles = new List<string>();
        /// <summary>
        /// Round-robin index into snapImages, wrapping to 0 after the last entry. OnLoadImages and
        /// the ResetImagePointers function set it back to 0.
        /// </summary>
        private int nextSnapImage = 0;
        /// <summary>
        /// In LoadFiles mode, becomes false once the first snap file has been decoded successfully.
        /// After that, later files are only checked with CanOpen and are not decoded during
        /// loading.
        /// </summary>
        private bool firstSnap = true;
        /// <summary>
        /// True only when a LiveImages subfolder exists and yields at least one live image. When
        /// false, LoadLiveImage serves live frames from the snap list and advances the snap
        /// pointer.
        /// </summary>
        private bool useLivePath = false;
        /// <summary>
        /// Live counterparts of snapImages, snapFiles, nextSnapImage and firstSnap, filled from the
        /// LiveImages subfolder.
        /// </summary>
        private ArrayList liveImages = new ArrayList();
        private List<string> liveFiles = new List<string>();
        private int nextLiveImage = 0;
        private bool firstLive = true;
        /// <summary>
        /// Each of these holds a CameraImageStream in PreLoadFiles mode, a file path in the other
        /// folder-based modes, or null when no matching file was found. GetCameraImage accepts
        /// either form as its source argument.
        /// </summary>
        private object biasImage = null;
        private object darkImage = null;
        private object gainImage = null;
        private object shadingImage = null;
        /// <summary>
        /// Current ImageMode as an int. Initialize sets it to -1 so that the first
        /// ValidateParameters treats any mode value as a change and loads images.
        /// </summary>
        private int imageMode;
        /// <summary>
        /// Resolution index remembered for the synthetic modes. It is 4 by default, which is
        /// 1024x1024 in the resolution table. Entering a file mode stores the current index, and
        /// entering a synthetic mode writes it back to the Resolution parameter.
        /// </summary>
        private int imageResolution = 4;
        /// <summary>
        /// Origin of the moving bars drawn by the TestDisplay generators. SetDerivedParameters sets
        /// both to 0 when the selected size differs from the current sensor size.
        /// </summary>
        private int positionY;
        private int positionX;
        /// <summary>
        /// Brightness offset added to one of the TestDisplay bars. It grows by one per frame and
        /// wraps to 0 after 50 for 8-bit images or after 500 for 16-bit images.
        /// </summary>
        private int currentGreyValue;
        private int rampValue;
        /// <summary>
        /// Largest pixel value at the live bit depth, computed as (1 &lt;&lt; LiveValidBits) - 1 in
        /// SetDerivedParameters. For example, 12 bits gives 4095. The TestDisplay generators scale
        /// and cap their bars with it.
        /// </summary>
        private int currentMaxValue = 255;
        /// <summary>
        /// Exposure ceiling in milliseconds. Initialize lowers it to the configured
        /// MaximumExposureTime when that setting is smaller. The display generators compute bar
        /// brightness as currentMaxValue * exposure / currentMaxExposure.
        /// </summary>
        private int currentMaxExposure = 2000;
        /// <summary>
        /// Created in SetDerivedParameters for TestImage mode. It is recreated only when none
        /// exists yet, the frame size changes, or the test image mode changes.
        /// </summary>
        private TestImageGenerator testImageGenerator = null;
        private int testImageMode = 0;
        /// <summary>
        /// Filled from CameraOption elements of the settings file. It is kept apart from the camera
        /// parameter collection.
        /// </summary>
        private CameraParameterCollection cameraOptions = new CameraParameterCollection();
        /// <summary>
        /// Copied from the CameraProfile parameter during Initialize.
        /// </summary>
        private string cameraProfile = string.Empty;

        /// <summary>
        /// Describes the first image found in the snap or live folder: its size, pixel type and
        /// significant bits. ResetFrame asks SetResolutionParameter and SetDerivedParameters to
        /// rebuild the resolution list and the geometry from this size; SetDerivedParameters then
        /// clears it for the snap info.
        /// </summary>
        private struct LoadInfo {
            public bool IsValid;
            public bool ResetFrame;
            public int Width;
            public int Height;
            public int Bits;
            public PixelType PixelType;
        }

        /// <summary>
        /// IsValid is false until OnLoadImages has read a usable first image. liveInfo is used by
        /// SetDerivedParameters only while it is valid.
        /// </summary>
        private LoadInfo snapInfo;
        private LoadInfo liveInfo;
        /// <summary>
        /// Mirrors the DisplayCurrentImage parameter. While it is true, each file-mode frame writes
        /// the name of its source into the read-only CurrentImage parameter.
        /// </summary>
        private bool displayCurrentImage = false;
        /// <summary>
        /// Mirrors LogCameraEvents and records whether this driver is registered as its own event
        /// listener. SetDerivedParameters adds or removes the listener only when this value
        /// changes, so registrations stay paired.
        /// </summary>
        private bool displayEvents = false;
        /// <summary>
        /// Mirrors DeliverReferenceData. When it is true, defining a black or shading reference
        /// also delivers the serialized reference as an ordinary image.
        /// </summary>
        private bool deliverReferenceData = false;
        /// <summary>
        /// Mean pixel values of the bias image, computed in OnLoadImages and reset to 0 on every
        /// reload. While they are 0, GetCameraBias falls back to the base implementation.
        /// </summary>
        private double grayBias = 0.0;
        private double redBias = 0.0;
        private double greenBias = 0.0;
        private double blueBias = 0.0;
        /// <summary>
        /// Counts events received by OnCameraEvent since event logging was last switched on.
        /// </summary>
        private int eventCounter = 0;

        /// <summary>
        /// Makes PerformScanAcquisition stop after one frame. Every caller in this class sets it to
        /// true before scanning.
        /// </summary>
        private bool singleImageScan;
        /// <summary>
        /// Format of the last scan frame announced with ScanModeFormatChanged. StartLiveCore resets
        /// it to an empty Rect, which makes the next block always raise the event.
        /// </summary>
        private PixelType blockPixelType = PixelType.Gray8;
        private Rect blockFrame = new Rect();
        /// <summary>
        /// Frames finished in the current scan. DeliverBlockImage sends the value as ScanFrameCount
        /// and then increments it, so the first frame reports 0.
        /// </summary>
        private int blockCount = 0;

        /// <summary>
        /// Stress-test state. stressStop ends the worker loop. stressCamera is the camera under
        /// test, and while it is non-null a second start request is ignored.
        /// </summary>
        private Thread stressThread;
        private ManualResetEvent stressStop = new ManualResetEvent(false);
        private Random rnd = new Random();
        private bool stressLive = false;
        private int liveTask;
        private uint stressFrames = 0;
        /// <summary>
        /// Gate counters for the stress operations. liveCount is shared by starting and stopping
        /// live, snapCount gates snaps, and frameCount decides when the full frame is restored.
        /// </summary>
        private uint snapCount = 0, liveCount = 0, frameCount = 0;
        private Rect stressMaxFrame;
        private Rect stressFrame;
        private double stressExposure = 20.0;
        private Camera stressCamera;
        private CameraParameterCollection stressParameters = new CameraParameterCollection();
        private StreamWriter stressWriter = null;
        private readonly object stressLock = new object();
        /// <summary>
        /// Pool stream ids allocated for one stress run. OnCameraEvent compares the ImageId of each
        /// ImageAvailable event with them to count stress images.
        /// </summary>
        private int stressStreamId;
        private int stressLiveId;

        #endregion

        #region Instance Creation

        /// <summary>
        /// supported constructor.
        /// </summary>
        /// <param name="index">0 based number of instance</param>
        /// <param name="api">api instance</param>
        public TestCamDriver(int index, TestCamManager api)
            : base(api, index) {
            // Instances are 0-based, so instance 0 is shown as "Test Camera" and instance 1 as
            // "Test Camera #2".
            DisplayName = "Test Camera";
            if (index > 0) {
                DisplayName += String.Format(" #{0}", index + 1);
            }
            // Built from the manager name and the raw index, for example "<manager name>_S1" for
            // the second instance. FindFirstCamera matches this name by prefix.
            UniqueName = String.Format("{0}_S{1}", api.Name, index);
            imageMode = (int)ImageMode.PreLoadFiles;
            // The folder searched for images by default is the same folder that holds TestCam.xml
            // and the diagnostic reports.
            imagePath = GetCameraSpecificDocumentsPath();
            initializationSettingsFile = String.Format(@"{0}\TestCam.xml", imagePath);
            // Nothing is loaded yet. Images are read in ValidateParameters once the image path and
            // image mode are known.
            snapInfo.IsValid = false;
            liveInfo.IsValid = false;
            StartUp();
        }

        #endregion

        #region Virtual Property Overrides

        /// <summary>
        /// Check if a black reference for the camera and binning mode shall be used
        /// </summary>
        /// <param name="binaryData">black reference data block or null</param>
        /// <returns>true if the camera shall be cleared</returns>
        public override bool UseBlackReference(BinaryData binaryData) {
            // Returns false for every block, including null.
            return false;
        }

        #endregion

        #region Virtual Method Overrides

        /// <summary>
        /// Gets the next camera image.
        /// </summary>
        /// <param name="cameraImageStream">The destination image.</param>
        /// <param name="parameters">The parameters.</param>
        public override void GetSnapImageCore(CameraImageStream cameraImageStream, CameraParameterCollection parameters) {
            // Every snap request goes through GetNextSnapImage, so the round-robin snap pointer
            // advances once per snap. Continuous, scan and sequence acquisition call this same
            // method.
            GetNextSnapImage(cameraImageStream, parameters);
        }

        #endregion

        #region ICameraEventListener

        /// <summary>
        /// called after any standard camera event was raised
        /// </summary>
        /// <param name="sender">camera raising the event</param>
        /// <param name="args">event and event data</param>
        public void OnCameraEvent(object sender, CameraEventArgs args) {
            // Every event counts, including unrecognized ones. The total is written back at the
            // end when the event carries an EventCounter parameter.
            ++eventCounter;
            Camera camera = sender as Camera;
            string eventName = args.EventName;
            CameraParameterCollection evParameters = args.EventParameters;
            object eventData = args.EventData;
            int taskId, operation, imageId;
            string type, message;

            // Events without a parameter collection are logged with -1 and "<null>". A collection
            // that lacks a key gives -1 or "<undefined>" instead, so the log shows which case
            // occurred.
            if (evParameters == null) {
                taskId = -1;
                operation = -1;
                imageId = -1;
                type = "<null>";
                message = "<null>";
            } else {
                // GetInt32FromString falls back to -1 when a value does not parse as an integer.
                taskId = evParameters.HasParameter("Id") ? PropertyConverter.GetInt32FromString(evParameters.Value("Id"), -1) : -1;
                operation = evParameters.HasParameter("Operation") ? PropertyConverter.GetInt32FromString(evParameters.Value("Operation"), -1) : -1;
                imageId = evParameters.HasParameter("ImageId") ? PropertyConverter.GetInt32FromString(evParameters.Value("ImageId"), -1) : -1;
                type = evParameters.HasParameter("Type")? evParameters.Value("Type") : "<undefined>";
                message = evParameters.HasParameter("Message") ? evParameters.Value("Message") : "<undefined>";
            }
            switch (eventName) {
            case "Error":
                log.InfoFormat("{0} {1} event taskId={2}, Operation={3}, ImageId={4}, Type={5}, Message={6}", UniqueName, eventName,
                    taskId, operation, imageId, type, message);
                break;
            case "Progress":
                log.InfoFormat("{0} {1} event taskId={2}, Operation={3}", UniqueName, eventName, taskId, operation);
                break;
            case "ImageAvailable":
                log.InfoFormat("{0} {1} event taskId={2}, Operation={3}, ImageId={4}", UniqueName, eventName, taskId, operation, imageId);
                #region StressTest
                // Images on the two stress streams are pulled and released at once, which only
                // consumes them. A frame is counted only while the stress report writer is open.
                if (imageId == stressStreamId) {
                    CameraImageStream cis = CameraImageStreamPool.Instance.BeginPull(imageId, true) as CameraImageStream;
                    CameraImageStreamPool.Instance.EndPull(imageId);
                    lock (stressLock) {
                        if (stressWriter != null) {
                            stressWriter.WriteLine("Got snap image {0}x{1} {2}", cis.Width, cis.Height, cis.PixelType.ToString());
                            ++stressFrames;
                        }
                    }
                } else if (imageId == stressLiveId) {
                    CameraImageStream cis = CameraImageStreamPool.Instance.BeginPull(imageId, true) as CameraImageStream;
                    CameraImageStreamPool.Instance.EndPull(imageId);
                    lock (stressLock) {
                        if (stressWriter != null) {
                            stressWriter.WriteLine("Got live image {0}x{1} {2}", cis.Width, cis.Height, cis.PixelType.ToString());
                            ++stressFrames;
                        }
                    }
                }
                #endregion
                break;
            case "ParameterChanged": {
                // A ParameterChanged event is expected to carry exactly one name and value pair.
                // Any other count is logged as unexpected, without values.
                List<string> names = evParameters.GetParameterNames();
                if (names.Count == 1) {
                    log.InfoFormat("{0} {1} event {2}={3}", UniqueName, eventName, names[0], evParameters.Value(names[0]));
                } else {
                    log.InfoFormat("{0} {1} event - unexpected parameter count {2}", UniqueName, eventName, names.Count);
                }
                break;
            }
            case "ParametersChanged": {
                log.InfoFormat("{0} {1} event", UniqueName, eventName);
                break;
            }
            case "CameraReady":
                log.InfoFormat("{0} {1} event taskId={2}, Operation={3}, ImageId={4}, Message={5}", UniqueName, eventName,
                    taskId, operation, imageId, message);
                break;
            case "TaskFinished":
                log.InfoFormat("{0} {1} event taskId={2}, Operation={3}, ImageId={4}", UniqueName, eventName, taskId, operation, imageId);
                break;
            case "TaskStarted":
                log.InfoFormat("{0} {1} event taskId={2}, Operation={3}, ImageId={4}", UniqueName, eventName, taskId, operation, imageId);
                break;
            case "LiveStarted":
                log.InfoFormat("{0} {1} event", UniqueName, eventName);
                break;
            case "LiveStopped":
                log.InfoFormat("{0} {1} event", UniqueName, eventName);
                break;
            case "ContinuousImageAcquired": {
                if (evParameters.HasParameter("ImageIndex")) {
                    int imageIndex = PropertyConverter.GetInt32FromString(evParameters.Value("ImageIndex"), -1);
                    log.InfoFormat("{0} {1} event", UniqueName, eventName);
                } else {
                    log.InfoFormat("{0} {1} event", UniqueName, eventName);
                }
                break;
            }
            case "ScanModeFormatChanged": {
                // Reads back the frame and pixel type that DeliverBlockImage placed in its format
                // event. Missing entries default to an empty Rect and Gray8.
                Rect scanFrame = evParameters.HasParameter("ScanFrame") ? PropertyConverter.GetRectFromString(evParameters.Value("ScanFrame"), new Rect()) : new Rect();
                PixelType pixelType = evParameters.HasParameter("ScanPixelType") ? PropertyConverter.GetEnumFromString(evParameters.Value("ScanPixelType"), PixelType.Gray8) : PixelType.Gray8;
                log.InfoFormat("{0} {1} event taskId={2}, Operation={3}, ImageId={4}, ScanFrame={5}, PixelType={6}", UniqueName, eventName,
                    taskId, operation, imageId, scanFrame.ToString(), pixelType.ToString());
                break;
            }
            case "ScanModeFrameFinished": {
                // ScanFrameCount is the 0-based frame number sent by DeliverBlockImage.
                int scanFrameCounter = evParameters.HasParameter("ScanFrameCount") ? PropertyConverter.GetInt32FromString(evParameters.Value("ScanFrameCount"), -1) : -1;
                log.InfoFormat("{0} {1} event taskId={2}, Operation={3}, ImageId={4}, FrameCount={5}", UniqueName, eventName,
                    taskId, operation, imageId, scanFrameCounter);
                break;
            }
            // DeliverBlockImage raises this event once per image row, and it is not logged, which
            // avoids one log entry per row.
            case "ScanModeDataAvailable":
                break;

            default: {
                // Events missing from the camera's registered EventNames are logged as errors, and
                // a summary line is written for every event that reaches this branch.
                List<string> eventNames = camera.EventNames as List<string>;
                if (!eventNames.Contains(eventName)) {
                    log.ErrorFormat("OnCameraEvent - camera raised unregistered event {0}", eventName);
                }
                int paramCount = evParameters == null ? 0 : evParameters.Count;
                // Builds grammatical text: one parameter gives "1 parameter", any other count
                // gives "n parameters".
                string plural = paramCount == 1 ? String.Empty : "s";
                string eventDataState = eventData == null ? String.Empty : "not ";
                log.InfoFormat("Camera {0} raised camera specific generic event {1}, {2} parameter{3} defined, event data object is {4}null",
                    camera.UniqueName, eventName, paramCount, plural, eventDataState);
                break;
            }
            }
            // Writes this listener's running count into the event's own parameter collection,
            // replacing the value the sender put there.
            if ((evParameters != null) && evParameters.HasParameter(TestCamDriver.EventCounterParameterKey)) {
                evParameters.SetValue(TestCamDriver.EventCounterParameterKey, PropertyConverter.GetInvariantStringFromInt32(eventCounter));
            }
        }

        #endregion

        #region Live Methods

        /// <summary>
        /// Starts the camera's live image acquisition.
        /// </summary>
        /// <param name="parameters">The current parameters.</param>
        protected override void StartLiveCore(CameraParameterCollection parameters) {
            // Exposure is logged with three decimals and only at full logging level.
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                log.DebugFormat("{0}.StartLiveCore - ExposureTime {1:F3}ms", UniqueName, parameters.ExposureTime);
            }
            // An empty frame and Gray8 never match a real scan frame, so the first block delivered
            // in this live session always raises ScanModeFormatChanged.
            blockFrame = new Rect();
            blockPixelType = PixelType.Gray8;
            base.StartLiveCore(parameters); 
        }

        /// <summary>
        /// Perform single frame block scan
        /// </summary>
        /// <param name="parameters">current camera parameters</param>
        protected override void GetScanImage(CameraParameterCollection parameters) {
            // A null image skips the scan entirely. If the scan throws, the prepared image is
            // disposed before the exception is rethrown.
            CameraImageStream image = PrepareImage();
            if (image != null) {
                try {
                    // Restarts the frame numbering and limits the scan to one frame. It uses snap
                    // images, because forLive is false.
                    blockCount = 0;
                    singleImageScan = true;
                    PerformScanAcquisition(parameters, false);
                } catch {
                    DisposeImage(image);
                    throw;
                }
                DisposeImage(image);
            }
        }

        /// <summary>
        /// Performs the main continuous image acquisition.
        /// </summary>
        /// <param name="parameters">The initial camera parameters.</param>
        protected override void PerformContinuousAcquisition(CameraParameterCollection parameters) {
            bool blockContinuousAcquisition = false;
            // Scan mode sets the block-delivery flag and jumps into the Continuous case with goto.
            // Sequence mode has its own routine. Any other mode throws NotImplementedException.
            switch (parameters.ContinuousAcquisitionMode) {
            case (int)ContinuousMode.BlockScan:
                blockContinuousAcquisition = true;
                blockCount = 0;
                goto case (int)ContinuousMode.Normal;
            case (int)ContinuousMode.Burst:
                PerformSequenceAcquisition(parameters);
                return;
            default:
                throw new NotImplementedException(String.Format("{0} does not support continuous mode {1}", UniqueName, parameters.ContinuousAcquisitionMode));
            case (int)ContinuousMode.Normal: {
                DisplayFreeMemory("PerformContinuousAcquisition", "before acquisition");
                // A missing or unparsable UseDecoder value counts as true. The decoder path wraps
                // raw frames with decoder metadata instead of post-processing them here.
                bool useRawDecoder = PropertyConverter.GetBooleanFromString(parameters.Value(UseDecoderParameterKey), true);
                bool continuousAcquisitionTriggered = parameters.HasContinuousAcquisitionTriggerEventName;
                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                    log.InfoFormat("{0}.PerformContinuousAcquisition - software trigger {1}active",
                        UniqueName, continuousAcquisitionTriggered ? String.Empty : "in");
                }
                ValidateParameters(parameters);
                // Works on a clone, so the exposure cycling below changes acqParameters and not
                // the caller's collection.
                CameraParameterCollection acqParameters = parameters.Clone();
                PrepareRawProcessingGraph(acqParameters, 1.0, false, true);
                double[] exposureTimes;
                // Example: ExposureTimes {10, 20} gives frames at 10, 20, 10, 20 ms and so on. An
                // empty list is logged as an error and replaced by the single ExposureTime.
                // Without an exposure parameter, 20 ms is used.
                if (acqParameters.HasExposureTime) {
                    exposureTimes = acqParameters.ExposureTimes;
                    if (exposureTimes.Length == 0) {
                        log.Error(UniqueName + ".PerformContinuousAcquisition - no exposure times");
                        exposureTimes = new double[] { acqParameters.ExposureTime };
                    }
                } else {
                    exposureTimes = new double[] { 20.0 };
                }
                int exposureCount = exposureTimes.Length;
                int exposureIndex = 0;
                // Starts at -1, so the first comparison always writes the first exposure. After
                // that, ExposureTime is written only when the next value differs by more than
                // 1e-6.
                double previousExposure = -1.0;
                if (useRawDecoder) {
                    InitializeDecoderArray(acqParameters);
                }
                acqParameters.ExposureTime = exposureTimes[0];
                int imageCount = 0;
                // The loop ends by break when the software trigger wait fails or the task becomes
                // inactive during a frame. It ends by CameraOperationAbortedException when the
                // task is already inactive at the top of an iteration.
                while (true) {
                    if (!IsTaskActive()) {
                        throw new CameraOperationAbortedException();
                    }
                    double exposure = exposureTimes[exposureIndex];
                    if (Math.Abs(previousExposure - exposure) > 0.000001) {
                        previousExposure = exposure;
                        if (acqParameters.HasExposureTime) {
                            acqParameters.ExposureTime = exposure;
                        }
                    }
                    // Index wraps modulo the list length, for example 0, 1, 0, 1 for two
                    // exposures.
                    exposureIndex = (exposureIndex + 1) % exposureCount;
                    CameraImageStream destImage;
                    // The decoder path sizes the destination from the decoder parameters. The
                    // other path takes a plain pooled image and initializes it from the
                    // acquisition parameters.
                    if (useRawDecoder) {
                        destImage = PrepareContinuousImage(GetDecoderParameters(), acqParameters, false);
                    } else {
                        destImage = PrepareImage();
                        InitializeCameraStream(destImage, acqParameters, false);
                    }
                    // A null destination means allocation failed. It is reported as
                    // ImageTransferAllocationException and ends the acquisition.
                    if (destImage == null) {
                        if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                            log.InfoFormat("{0}.PerformContinuousAcquisition - error allocating image #{1}", UniqueName, imageCount);
                        }
                        throw new ImageTransferAllocationException();
                    }
                    try {
                        // Readiness is signalled before each trigger wait, so a triggered
                        // acquisition reports ready once per frame.
                        IndicateCameraReadyCondition();
                        if (!WaitForSoftwareTrigger()) {
                            DisposeImage(destImage);
                            break;
                        }
                        // Fills the frame through the normal snap route, so mode, frame cut,
                        // exposure simulation and exposure delay all apply.
                        GetSnapImageCore(destImage, acqParameters);
                        if (!IsTaskActive()) {
                            DisposeImage(destImage);
                            break;
                        }
                        destImage.DataState = CameraImageState.Data;
                        ++imageCount;
                        // Decoder frames carry a Flex decoder id, its parameters and a binary
                        // context, and SwitchDecoder is then called once per frame. Non-decoder
                        // frames are post-processed here instead.
                        if (useRawDecoder) {
                            destImage.DecoderId = ZisRawCompression.Flex;
                            BasicRawImageDecoderParameters decoderParameters = GetDecoderParameters();
                            destImage.DecoderParameters = decoderParameters;
                            destImage.DecoderContext = GetDecoderBinaryData();
                            SwitchDecoder();
                        } else {
                            PerformImagePostProcessing(destImage, acqParameters, 1.0, false);
                        }
                        InitializeCameraImageMetadata(destImage, acqParameters, false);
                        // Scan mode splits each frame into per-row images. Continuous mode
                        // delivers the whole frame.
                        if (blockContinuousAcquisition) {
                            DeliverBlockImage(destImage);
                        } else {
                            DeliverImage(destImage);
                        }
                        // Cleared after delivery so the catch block, which disposes destImage,
                        // does not dispose an image already handed to the delivery call.
                        destImage = null;
                    } catch {
                        DisposeImage(destImage);
                        throw;
                    }
                }
                DisplayFreeMemory("PerformContinuousAcquisition", "after acquisition");
                break;
            }
            }
        }

        #endregion

        #region Camera Method Overrides

        /// <summary>
        /// Called to shutdown the camera.
        /// </summary>
        /// <param name="parameters">current camera parameters</param>
        protected override void Shutdown(CameraParameterCollection parameters) {
            // Disposes preloaded streams and empties all image lists before the base shutdown
            // runs.
            DeleteImages();
            base.Shutdown(parameters);
        }

        protected override void GetLiveSnapImageCore(CameraImageStream cameraImageStream, CameraParameterCollection parameters) {
            // Live frames use GetNextLiveImage, which handles BlockScan live mode and otherwise
            // serves the live folder or falls back to snap images.
            GetNextLiveImage(cameraImageStream, parameters);
        }

        /// <summary>
        /// Gets the camera's bias values.
        /// </summary>
        /// <param name="parameters">The current camera settings</param>
        /// <param name="gray">The gray level</param>
        protected override void GetCameraBias(CameraParameterCollection parameters, ref ushort gray) {
            // grayBias is the mean of a mono bias image. Adding 0.5 before the cast rounds it, for
            // example 99.6 becomes 100. With no bias image the base value is used.
            if (grayBias != 0) {
                gray = (ushort)(grayBias + 0.5);
			} else {
	            base.GetCameraBias(parameters, ref gray);
            }
        }

        /// <summary>
        /// Gets the camera RGB bias values
        /// </summary>
        /// <param name="parameters">The current camera settings</param>
        /// <param name="red">The red component.</param>
        /// <param name="green">The green component.</param>
        /// <param name="blue">The blue component.</param>
        protected override void GetCameraBias(CameraParameterCollection parameters, ref ushort red, ref ushort green, ref ushort blue) {
            // The RGB bias is used only when the three means sum to a non-zero value. Each
            // component is rounded the same way, for example 10.4 becomes 10.
            if (redBias + greenBias + blueBias != 0.0) {
                red = (ushort)(redBias + 0.5);
                green = (ushort)(greenBias + 0.5);
                blue = (ushort)(blueBias + 0.5);
            } else {
                base.GetCameraBias(parameters, ref red, ref green, ref blue);
            }
        }

        /// <summary>
        /// Sets the exposure time for the current live configuration.
        /// </summary>
        /// <param name="exposureTime">The new exposure time.</param>
        protected override void SetLiveExposureTime(double exposureTime) {
        }

        /// <summary>
        /// Defines the black reference.
        /// </summary>
        /// <param name="parameters">current camera parameters</param>
        protected override void DefineBlackReference(CameraParameterCollection parameters) {
            // Both flags are cleared first, so if any later step throws, the reference stays
            // marked as unavailable.
            parameters.BlackReference = false;
            parameters.IsBlackReferenceEnabled = false;
            InitializeBlackReference();
            // Only the horizontal binning is read, and it is used for both axes of the correction
            // frame.
            int binning = (int)parameters.Binning.Width;
            int bitDepth = parameters.ValidBits;
            bool useGain = parameters.HasLinearGain && parameters.IsLinearGainEnabled;
            CameraImageStream biasSrc = new CameraImageStream();
            // GetCameraImage processes the reference source through the current image mode. File
            // sources are cut to the camera frame and, when enabled, exposure-simulated. Synthetic
            // modes ignore the source and generate an image.
            GetCameraImage(biasSrc, biasImage, parameters);
            biasSrc.AcquisitionTime = DateTime.UtcNow;
            CameraImageStream darkSrc = new CameraImageStream();
            GetCameraImage(darkSrc, darkImage, parameters);
            darkSrc.AcquisitionTime = DateTime.UtcNow;
            CameraImageStream gainSrc = new CameraImageStream();
            // The gain reference is read and copied only when linear gain exists and is enabled,
            // and UseLinearGainReference records that choice.
            if (useGain) {
                GetCameraImage(gainSrc, gainImage, parameters);
                gainSrc.AcquisitionTime = DateTime.UtcNow;
            }
            BlackReference.UseLinearGainReference = useGain;
            if (parameters.HasColorMode) {
                int colorMode = parameters.ColorMode;
                int rgbMode = CameraParameterCollection.RGBColorMode;
            }
            // Reference buffers are sized from the bias image. The dark image, and the gain image
            // when used, are copied into buffers of that size. Any error code other than Ok
            // becomes an exception carrying its name.
            BlackReferenceError error = BlackReference.SetCameraSize(biasSrc.Width, biasSrc.Height, biasSrc.PixelType, bitDepth);
            if (error != BlackReferenceError.Success) {
                throw new Exception(error.ToString());
            }
            biasSrc.CopyToImage2d(BlackReference.BiasReference, Image2dBorder.Empty);
            darkSrc.CopyToImage2d(BlackReference.DarkReference, Image2dBorder.Empty);
            if (useGain) {
                gainSrc.CopyToImage2d(BlackReference.GainReference, Image2dBorder.Empty);
            }
            // The reference covers the whole source at 1x1. The correction frame is the same
            // region with the parameter binning, for example 2 for 2x2 binning.
            Int32Rect srcFrame = new Int32Rect(0, 0, biasSrc.Width, biasSrc.Height);
            error = BlackReference.SetReferenceFrame(srcFrame, 1, 1);
            if (error != BlackReferenceError.Success) {
                throw new Exception(error.ToString());
            }
            error = BlackReference.SetCorrectionFrame(srcFrame, binning, binning);
            if (error != BlackReferenceError.Success) {
                throw new Exception(error.ToString());
            }
            // Serializes the reference into a one-row Gray8 image whose width equals the byte
            // count, for example 5000 bytes become a 5000x1 image. It is then delivered like a
            // normal acquisition.
            if (deliverReferenceData) {
                CameraImageStream image = PrepareImage();
                if (image != null) {
                    image.AcquisitionTime = darkSrc.AcquisitionTime;
                    BinaryData binaryData = BlackReference.GetBinaryData();
                    Image2d bufferImage = new ExternalImage2d((int)binaryData.Length, 1, PixelType.Gray8);
                    bufferImage.BeginAccess();
                    try {
                        binaryData.CopyDataTo(bufferImage.GetDataBuffer(), binaryData.Length);
                        image.InitializeFrom(bufferImage, PixelType.Gray8, 16, true);
                    } finally {
                        bufferImage.EndAccess();
                    }
                    DeliverImage(image);
                }
            }
            // Reports completion and then publishes the reference state. Both flags become true
            // only when the reference reports IsValid.
            SetProgress(100.0, 100.0);
            parameters.BlackReference = BlackReference.IsValid;
            parameters.IsBlackReferenceEnabled = BlackReference.IsValid;
        }

        /// <summary>
        /// Defines the shading reference.
        /// </summary>
        /// <param name="parameters">current camera parameters</param>
        protected override void DefineShadingReference(CameraParameterCollection parameters) {
            // Both flags are cleared first, so an early return or an exception leaves shading
            // correction off.
            parameters.ShadingReference = false;
            parameters.IsShadingReferenceEnabled = false;
            //check in here because definition also takes place during restart
            if (shadingImage == null) {
                log.Error("DefineShadingReference - no shading image");
                return;
            }
            // Old shading data is cleared before the new reference is initialized and sized from
            // the shading image.
            ClearShadingReferences();
            int binning = (int)parameters.Binning.Width;
            bool isColor = parameters.HasColorMode && parameters.ColorMode == CameraParameterCollection.RGBColorMode;
            ShadingReferenceError error = ShadingReferenceError.Success;
            InitializeShadingReference();
            CameraImageStream shadingSrc = new CameraImageStream();
            GetCameraImage(shadingSrc, shadingImage, parameters);
            shadingSrc.AcquisitionTime = DateTime.UtcNow;
            // Maximum pixel value from the valid bits, for example 12 bits gives 4095.
            ShadingReference.MaxPixelValue = (ushort)((1 << parameters.ValidBits) - 1);
            error = ShadingReference.SetCameraSize(shadingSrc.Width, shadingSrc.Height, shadingSrc.PixelType);
            if (error != ShadingReferenceError.Success) {
                throw new Exception(error.ToString());
            }
            shadingSrc.CopyToImage2d(ShadingReference.ShadingReferenceImage, Image2dBorder.Empty);
            // Color references take per-channel bias and mono references take a single gray bias.
            // Both come from GetCameraBias, which uses the bias image means when available.
            if (isColor) {
                ushort red = 0, green = 0, blue = 0;
                GetCameraBias(parameters, ref red, ref green, ref blue);
                ShadingReference.SetBias(red, green, blue);
            } else {
                ushort gray = 0;
                GetCameraBias(parameters, ref gray);
                ShadingReference.SetBias(gray);
            }
            Int32Rect srcFrame = new Int32Rect(0, 0, shadingSrc.Width, shadingSrc.Height);
            // Both reference and correction frames use 1x1, unlike the black reference, which
            // applies the parameter binning to its correction frame.
            error = ShadingReference.SetReferenceFrame(srcFrame, 1, 1);
            if (error != ShadingReferenceError.Success) {
                throw new Exception(error.ToString());
            }
            error = ShadingReference.SetCorrectionFrame(srcFrame, 1, 1);
            if (error != ShadingReferenceError.Success) {
                throw new Exception(error.ToString());
            }
            // Serializes the shading reference into a one-row Gray8 image and delivers it the same
            // way as the black reference.
            if (deliverReferenceData) {
                CameraImageStream image = PrepareImage();
                if (image != null) {
                    image.AcquisitionTime = shadingSrc.AcquisitionTime;
                    BinaryData binaryData = ShadingReference.GetBinaryData();
                    Image2d bufferImage = new ExternalImage2d((int)binaryData.Length, 1, PixelType.Gray8);
                    bufferImage.BeginAccess();
                    try {
                        binaryData.CopyDataTo(bufferImage.GetDataBuffer(), binaryData.Length);
                        image.InitializeFrom(bufferImage, PixelType.Gray8, 16, true);
                    } finally {
                        bufferImage.EndAccess();
                    }
                    DeliverImage(image);
					ShadingReference.HasShadingFile = true;
				}
            }
            // Progress and validity are published last, so the flags reflect the finished
            // reference.
            ShadingReference.HasShadingFile = true;
            SetProgress(100.0, 100.0);
            parameters.ShadingReference = ShadingReference.IsValid;
            parameters.IsShadingReferenceEnabled = ShadingReference.IsValid;
        }

        #endregion

        #region Private methods

        #region Initialize

        /// <summary>
        /// Initialize the camera parameters.
        /// </summary>
        /// <param name="parameters">initial camera parameters</param>
        protected override void Initialize(CameraParameterCollection parameters) {
            string key = string.Empty;
            string displayName = string.Empty;
			ValidateParametersTimeout = 60 * 1000; //1 minute timeout

			// Saves the incoming parameters under the name "BeforeInitialize", before this method
			// changes anything.
			SaveCameraParameters(parameters, "BeforeInitialize");
            EnableLiveWYSIWYG(false);
            // The base steps run before this class declares its own parameters. The parameters
            // declared below therefore take precedence over what those steps set.
            PreInitialize(parameters);
            InitializeCore(parameters);

			// Declared only when absent, so an existing HDRBits definition keeps its values. The
			// range is 0 to 6 in steps of 2 with a default of 2. In HDR snap mode
			// SetDerivedParameters adds HDRBits to ValidBits, for example 12 + 2 = 14.
			if (!parameters.HasHDRBits) {
                //Parameters required for HDR mode defined by neutral interface
                parameters.HasHDRBits = true;
                displayName = Localizer.Instance.GetGroupedString("CameraControl", "HDRBits", "HDR Bits");
				parameters.SetLabelInSection("HDRBits", CameraParameterCollection.AcquireSectionKey(), displayName);
				parameters.HDRBits = 2;
                parameters.IsHDRBitsEnabled = true;
                parameters.MinHDRBits = 0;
                parameters.MaxHDRBits = 6;
                parameters.HDRBitsIncrement = 2;
                parameters.SetMode("HDRBits", ParameterMode.ReadWrite);
            }

            // Declared only when absent, with a range of 2 to 32 and a default of 3.
            if (!parameters.HasImageCount) {
                parameters.HasImageCount = true;
                displayName = Localizer.Instance.GetGroupedString("CameraControl", "ImageCount", "Image Count");
				parameters.SetLabelInSection("ImageCount", CameraParameterCollection.AcquireSectionKey(), displayName);
				parameters.ImageCount = 3;
                parameters.IsImageCountEnabled = true;
                parameters.SetMinimum("ImageCount", "2");
                parameters.SetMaximum("ImageCount", "32");
                parameters.SetIncrement("ImageCount", "1");
                parameters.SetDefaultValue("ImageCount", "3");
                parameters.SetMode("ImageCount", ParameterMode.ReadWrite);
            }

            //define LiveMode parameter
            parameters.HasLiveMode = true;
            // Each live mode item pairs the enum value as its id, the invariant enum name and a
            // localized label. Normal is selected.
            displayName = Localizer.Instance.GetGroupedString("CameraControl", "LiveMode", "Live Mode");
			parameters.SetLabelInSection("LiveMode", CameraParameterCollection.AcquireSectionKey(), displayName);
			CameraItemCollection liveModeItems = new CameraItemCollection();
            key = Localizer.Instance.GetGroupedString("CameraControl", "LiveModeNormal", "Normal");
            liveModeItems.Add(new CameraItem((int)LiveMode.Normal, PropertyConverter.GetInvariantStringFromEnum(LiveMode.Normal), key));
            key = Localizer.Instance.GetGroupedString("CameraControl", "LiveModeNoWYSIWYG", "NoWYSIWYG");
            liveModeItems.Add(new CameraItem((int)LiveMode.NoWYSIWYG, PropertyConverter.GetInvariantStringFromEnum(LiveMode.NoWYSIWYG), key));
            key = Localizer.Instance.GetGroupedString("CameraControl", "LiveModeAverage", "Average");
            liveModeItems.Add(new CameraItem((int)LiveMode.Average, PropertyConverter.GetInvariantStringFromEnum(LiveMode.Average), key));
            key = Localizer.Instance.GetGroupedString("CameraControl", "LiveModeExternalLive", "ExternalLive");
            liveModeItems.Add(new CameraItem((int)LiveMode.ExternalLive, PropertyConverter.GetInvariantStringFromEnum(LiveMode.ExternalLive), key));
            key = Localizer.Instance.GetGroupedString("CameraControl", "LiveModeExternalSnap", "ExternalSnap");
            liveModeItems.Add(new CameraItem((int)LiveMode.ExternalSnap, PropertyConverter.GetInvariantStringFromEnum(LiveMode.ExternalSnap), key));
            key = Localizer.Instance.GetGroupedString("CameraControl", "LiveModeBlockScan", "BlockScan");
            liveModeItems.Add(new CameraItem((int)LiveMode.BlockScan, PropertyConverter.GetInvariantStringFromEnum(LiveMode.BlockScan), key));
            parameters.LiveModeItems = liveModeItems;
            parameters.IsLiveModeEnabled = true;
            parameters.LiveMode = (int)LiveMode.Normal;
            parameters.SetGuiHint("LiveMode", GuiHintType.Combo);
            parameters.SetMode("LiveMode", ParameterMode.ReadWrite);
            parameters.SetDisplayOrder("LiveMode", 209);
            
            // Snap Mode
            parameters.HasSnapMode = true;
            // Snap mode items are built the same way as live mode items, and HDR among them
            // changes the image pixel type in SetDerivedParameters.
            displayName = Localizer.Instance.GetGroupedString("CameraControl", "SnapMode", "Snap Mode");
			parameters.SetLabelInSection("SnapMode", CameraParameterCollection.AcquireSectionKey(), displayName);
			CameraItemCollection snapModeItems = new CameraItemCollection();
            key = Localizer.Instance.GetGroupedString("CameraControl", "SnapModeNormal", "Normal");
            snapModeItems.Add(new CameraItem((int)SnapMode.Normal, PropertyConverter.GetInvariantStringFromEnum(SnapMode.Normal), key));
            key = Localizer.Instance.GetGroupedString("CameraControl", "SnapModeWYSIWYG", "WYSIWYG");
            snapModeItems.Add(new CameraItem((int)SnapMode.WYSIWYG, PropertyConverter.GetInvariantStringFromEnum(SnapMode.WYSIWYG), key));
            key = Localizer.Instance.GetGroupedString("CameraControl", "SnapModeAverage", "Average");
            snapModeItems.Add(new CameraItem((int)SnapMode.Average, PropertyConverter.GetInvariantStringFromEnum(SnapMode.Average), key));
            key = Localizer.Instance.GetGroupedString("CameraControl", "SnapModeHDR", "HDR");
            snapModeItems.Add(new CameraItem((int)SnapMode.HDR, PropertyConverter.GetInvariantStringFromEnum(SnapMode.HDR), key));
            key = Localizer.Instance.GetGroupedString("CameraControl", "SnapModeGraph", "Graph");
            snapModeItems.Add(new CameraItem((int)SnapMode.Graph, PropertyConverter.GetInvariantStringFromEnum(SnapMode.Graph), key));
            key = Localizer.Instance.GetGroupedString("CameraControl", "SnapModeBlockScan", "BlockScan");
            snapModeItems.Add(new CameraItem((int)SnapMode.BlockScan, PropertyConverter.GetInvariantStringFromEnum(SnapMode.BlockScan), key));
            parameters.SnapModeItems = snapModeItems;
            parameters.IsSnapModeEnabled = true;
            parameters.SnapMode = (int)LiveMode.Normal;
            parameters.SetGuiHint("SnapMode", GuiHintType.Combo);
            parameters.SetMode("SnapMode", ParameterMode.ReadWrite);
            parameters.SetDisplayOrder("SnapMode", 100);

			// Continuous acquisition offers modes that PerformContinuousAcquisition dispatches:
			// Continuous, Scan and Sequence.
			InitControlsForContinuousAcquisitionMode(parameters, true, true, true);
			key = "ContinuousAcquisitionMode";
            displayName = Localizer.Instance.GetGroupedString("CameraControl", key, "Continuous Acquisition Mode");
			parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), displayName);
			parameters.SetEnabled(key, true);
            parameters.SetGuiHint(key, GuiHintType.Combo);
            parameters.SetMode(key, ParameterMode.MultiStepAccess);
            parameters.SetDisplayOrder(key, ContGroupOrder);

            key = "SequenceCount";
            // Sequence count ranges from 1 to 10000. PerformSequenceAcquisition throws when the
            // count is missing or below 1.
            displayName = Localizer.Instance.GetGroupedString("CameraControl", key, "Sequence Count");
			parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), displayName);
			parameters.IsSequenceCountEnabled = true;
            parameters.SetMinimum(key, "1");
            parameters.SetMaximum(key, "10000");
            parameters.SetIncrement(key, "1");
            parameters.SetGuiHint(key, GuiHintType.TextBox);
            parameters.SetMode(key, ParameterMode.MultiStepAccess);

            parameters.HasCameraBias = true;
			// Camera bias ranges from 0 to 128 with a default of 32. SimulateExposureTime adds it
			// to every pixel value, and SetDerivedParameters enables it only when exposure
			// simulation is on in file modes.
			parameters.SetEnabled(CameraParameterCollection.CameraBiasParameterKey, true);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", CameraParameterCollection.CameraBiasParameterKey, "Camera Bias");
			parameters.SetLabelInSection(CameraParameterCollection.CameraBiasParameterKey, CameraParameterCollection.AcquireSectionKey(), displayName);
			parameters.SetReadonly(CameraParameterCollection.CameraBiasParameterKey, false);
            parameters.SetMinimum(CameraParameterCollection.CameraBiasParameterKey, PropertyConverter.GetInvariantStringFromInt32(0));
            parameters.SetMaximum(CameraParameterCollection.CameraBiasParameterKey, PropertyConverter.GetInvariantStringFromInt32(128));
            parameters.SetIncrement(CameraParameterCollection.CameraBiasParameterKey, PropertyConverter.GetInvariantStringFromInt32(1));
            parameters.SetGuiHint(CameraParameterCollection.CameraBiasParameterKey, GuiHintType.TextBox);
            parameters.CameraBias = 32;
			parameters.SetDisplayOrder(CameraParameterCollection.CameraBiasParameterKey, 402);

			// Profile settings belong to the post-processing section. The chosen profile name is
			// cached in cameraProfile.
			parameters.ApplyCameraProfile = false;
            parameters.SetEnabled(CameraParameterCollection.ApplyCameraProfileParameterKey, true);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", CameraParameterCollection.ApplyCameraProfileParameterKey, "Apply Camera Profile");
			parameters.SetLabelInSection(CameraParameterCollection.ApplyCameraProfileParameterKey, CameraParameterCollection.PostProcessingSectionKey(), displayName);
			parameters.SetGuiHint(CameraParameterCollection.ApplyCameraProfileParameterKey, GuiHintType.CheckBox);
            parameters.SetMode(CameraParameterCollection.ApplyCameraProfileParameterKey, ParameterMode.ReadWrite);
            parameters.SetDisplayOrder(CameraParameterCollection.ApplyCameraProfileParameterKey, 430);

			parameters.HasCameraProfile = true;
			parameters.IsCameraProfileEnabled = true;
			displayName = Localizer.Instance.GetGroupedString("CameraControl", CameraParameterCollection.CameraProfileParameterKey, "Camera Profile");
			parameters.SetLabelInSection(CameraParameterCollection.CameraProfileParameterKey, CameraParameterCollection.PostProcessingSectionKey(), displayName);
            parameters.SetMode(CameraParameterCollection.CameraProfileParameterKey, ParameterMode.ReadWrite);
            parameters.SetDisplayOrder(CameraParameterCollection.CameraProfileParameterKey, 431);
			cameraProfile = parameters.CameraProfile;

			// Read-only text that DisplayCurrentFile writes with the current source name, and
			// OnLoadImages clears on every reload.
			parameters.SetAvailable(CurrentImageParameterKey, true);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", CurrentImageParameterKey, "Current Image");
			parameters.SetLabelInSection(CurrentImageParameterKey, CameraParameterCollection.AcquireSectionKey(), displayName);
			parameters.SetEnabled(CurrentImageParameterKey, true);
            parameters.SetType(CurrentImageParameterKey, ParameterType.String);
            parameters.SetGuiHint(CurrentImageParameterKey, GuiHintType.GroupTextBox);
            parameters.SetReadonly(CurrentImageParameterKey, true);
            parameters.SetValue(CurrentImageParameterKey, string.Empty);
            parameters.SetDisplayOrder(CurrentImageParameterKey, 421);

            string reference = DeliverReferenceDataParameterKey; //Debugging parameter
            // Starts from the current field value. SetDerivedParameters reads the parameter back
            // into deliverReferenceData on every validation.
            parameters.SetAvailable(reference, true);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", reference, "Deliver Reference Data");
			parameters.SetLabelInSection(reference, CameraParameterCollection.PostProcessingSectionKey(), displayName);
			parameters.SetEnabled(reference, true);
            parameters.SetMode(reference, ParameterMode.ReadWrite);
            parameters.SetType(reference, ParameterType.Boolean);
            parameters.SetGuiHint(reference, GuiHintType.CheckBox);
            parameters.SetValue(reference, PropertyConverter.GetInvariantStringFromBoolean(deliverReferenceData));

            parameters.SetAvailable(DisplayCurrentImageParameterKey, true);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", DisplayCurrentImageParameterKey, "Display Current Image");
			parameters.SetLabelInSection(DisplayCurrentImageParameterKey, CameraParameterCollection.AcquireSectionKey(), displayName);
			parameters.SetEnabled(DisplayCurrentImageParameterKey, true);
            parameters.SetType(DisplayCurrentImageParameterKey, ParameterType.Boolean);
            parameters.SetGuiHint(DisplayCurrentImageParameterKey, GuiHintType.CheckBox);
            parameters.SetValue(DisplayCurrentImageParameterKey, PropertyConverter.GetInvariantStringFromBoolean(false));
            parameters.SetDisplayOrder(DisplayCurrentImageParameterKey, 420);

            reference = LogCameraEventsParameterKey; //Debugging parameter
            // Off by default. Switching it on registers this driver as its own event listener in
            // SetDerivedParameters.
            parameters.SetAvailable(reference, true);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", reference, "Log Camera Events");
			parameters.SetLabel(reference, displayName);
			parameters.SetEnabled(reference, true);
            parameters.SetType(reference, ParameterType.Boolean);
            parameters.SetGuiHint(reference, GuiHintType.CheckBox);
            parameters.SetMode(reference, ParameterMode.ReadWrite);
            parameters.SetValue(reference, PropertyConverter.GetInvariantStringFromBoolean(false));
            parameters.SetDisplayOrder(reference, 409);

			// set valid parameters 
			parameters.HasExposureTime = true;
            // Exposure starts disabled, and SetDerivedParameters enables it per image mode.
            parameters.IsExposureTimeEnabled = false;
            //may have to adjust max exposure time based on setting value
            double defaultMaxExposure = InitializationSettings.Instance.GetValue(Model, "MaximumExposureTime", 600000.0);
            currentMaxExposure = (int)Math.Min(defaultMaxExposure, currentMaxExposure);
			parameters.MaxExposureTime = currentMaxExposure;
            parameters.MinExposureTime = 0;
			parameters.ExposureTimeIncrement = 0.1;
			parameters.ExposureTime = 20.0; // real testcamera starts with 20 milliseconds.

			// The acquisition delay ranges from 0 to 1000 ms. GetNextSnapImage sleeps for this
			// many milliseconds on every snap.
			key = "ExposureDelay";
            parameters.HasExposureDelay = true;
			parameters.ExposureDelay = 0;
            parameters.IsExposureDelayEnabled = true;
            parameters.MinExposureDelay = 0;
            parameters.MaxExposureDelay = 1000;
            parameters.ExposureDelayIncrement = 1;
            parameters.IsExposureDelayEnabled = true;
            displayName = Localizer.Instance.GetGroupedString("CameraControl", "ExposureDelay", "Acquisition Delay");
			parameters.SetLabelInSection("ExposureDelay", CameraParameterCollection.AcquireSectionKey(), displayName);
            parameters.SetGuiHint("ExposureDelay", GuiHintType.TextBox);
            parameters.SetMode("ExposureDelay", ParameterMode.ReadWrite);
            parameters.SetDisplayOrder("ExposureDelay", -1);
            parameters.SetGuiHint(key, GuiHintType.TextBox);

            // Camera bit depth ranges from 8 to 16 with a default of 12. It stays disabled until
            // SetDerivedParameters enables it for modes where the depth can be chosen.
            key = TestCamDriver.CameraBitDepthParameterKey;
            parameters.SetAvailable(key, true);
			parameters.SetEnabled(key, false);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", key, "Camera Bit Depth");
			parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), displayName);
			parameters.SetReadonly(key, false);
            parameters.SetMinimum(key, PropertyConverter.GetInvariantStringFromDouble(8.0));
            parameters.SetMaximum(key, PropertyConverter.GetInvariantStringFromDouble(16.0));
            parameters.SetIncrement(key, PropertyConverter.GetInvariantStringFromDouble(1.0));
            parameters.SetGuiHint(key, GuiHintType.TextBox);
            parameters.SetValue(key, PropertyConverter.GetInvariantStringFromDouble(12.0));
            parameters.SetDisplayOrder(key, 401);

            //Properties required for color modes
            parameters.HasColorMode = true;
			// Starts black and white. SetDerivedParameters later sets ColorMode from the component
			// count of the image pixel type.
			parameters.ColorMode = CameraParameterCollection.BWColorMode;

			//Parameters defined by neutral interface - changeable
			parameters.SetAvailable(ImagePathParameterKey, true);
            // Seeded with the current imagePath, which is the camera documents folder. Changing it
            // triggers a reload in ValidateParameters.
            displayName = Localizer.Instance.GetGroupedString("CameraControl", ImagePathParameterKey, "Image Path");
			parameters.SetLabel(ImagePathParameterKey, displayName);
			parameters.SetEnabled(ImagePathParameterKey, true);
            parameters.SetType(ImagePathParameterKey, ParameterType.String);
            parameters.SetGuiHint(ImagePathParameterKey, GuiHintType.GroupTextBox);
            parameters.SetValue(ImagePathParameterKey, imagePath);
            parameters.SetDisplayOrder(ImagePathParameterKey, 401);

			// Image mode item ids are the ImageMode integers. The initial value is PreLoadFiles
			// from the constructor.
			parameters.SetAvailable(ImageModeParameterKey, true);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", ImageModeParameterKey, "Image Mode");
			parameters.SetLabel(ImageModeParameterKey, displayName);
			parameters.SetEnabled(ImageModeParameterKey, true);
            parameters.SetType(ImageModeParameterKey, ParameterType.Integer);
            parameters.SetGuiHint(ImageModeParameterKey, GuiHintType.Combo);
            CameraItemCollection modes = new CameraItemCollection();
            modes.Add(new CameraItem((int)ImageMode.PreLoadFiles, "PreLoadFiles"));
            modes.Add(new CameraItem((int)ImageMode.LoadFiles, "LoadFiles"));
            modes.Add(new CameraItem((int)ImageMode.TestDisplay, "TestDisplay"));
            modes.Add(new CameraItem((int)ImageMode.TestImage, "TestImage"));
            modes.Add(new CameraItem((int)ImageMode.SolidRamp, "SolidRamp"));
            parameters.SetListItems(ImageModeParameterKey, modes);
            parameters.SetValue(ImageModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(imageMode));
            parameters.SetDisplayOrder(ImageModeParameterKey, 402);

            // The function list is shown in a different order from the enum. Items are matched by
            // value, and ParameterMode.PerformFunction marks the entry as a command trigger.
            parameters.SetAvailable(PerformFunctionParameterKey, true);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", PerformFunctionParameterKey, "Perform Function");
			parameters.SetLabel(PerformFunctionParameterKey, displayName);
			parameters.SetEnabled(PerformFunctionParameterKey, true);
            parameters.SetType(PerformFunctionParameterKey, ParameterType.Integer);
            parameters.SetGuiHint(PerformFunctionParameterKey, GuiHintType.Combo);
            CameraItemCollection functions = new CameraItemCollection();
            functions.Add(new CameraItem((int)CameraFunction.None, "None"));
            functions.Add(new CameraItem((int)CameraFunction.ResetImagePointers, "Reset Image Pointers"));
            functions.Add(new CameraItem((int)CameraFunction.LoadProcessingGraph, "Load Processing Graph"));
            functions.Add(new CameraItem((int)CameraFunction.SaveCameraNames, "Save Camera Names"));
            functions.Add(new CameraItem((int)CameraFunction.SaveCameraStates, "Save Camera States"));
            functions.Add(new CameraItem((int)CameraFunction.CameraFrameTest, "Camera Frame Test"));
            functions.Add(new CameraItem((int)CameraFunction.SaveDefaultParameters, "Save Default Parameters"));
            functions.Add(new CameraItem((int)CameraFunction.PerformUnitTest, "Perform Camera Unit Test"));
            functions.Add(new CameraItem((int)CameraFunction.TimingImageProcessing, "Time Image Processing"));
            functions.Add(new CameraItem((int)CameraFunction.StartStressTest, "Start Camera Stress Test"));
            functions.Add(new CameraItem((int)CameraFunction.StopStressTest, "Stop Camera Stress Test"));
            functions.Add(new CameraItem((int)CameraFunction.PauseCamera, "Pause/Resume Camera"));
            functions.Add(new CameraItem((int)CameraFunction.TestCameraCallback, "Test Camera Callback"));
            functions.Add(new CameraItem((int)CameraFunction.TestCameraWarning, "Test Camera Warning"));
            functions.Add(new CameraItem((int)CameraFunction.ExtractReferenceImages, "Extract Reference Image(s)"));
            parameters.SetListItems(PerformFunctionParameterKey, functions);
            parameters.SetValue(PerformFunctionParameterKey, PropertyConverter.GetInvariantStringFromInt32((int)CameraFunction.None));
            parameters.SetDisplayOrder(PerformFunctionParameterKey, 410);
            parameters.SetMode(PerformFunctionParameterKey, ParameterMode.PerformFunction); 

            //camera specific parameters
            key = UnitTestCameraParameterKey;
            // Holds the name of the target camera for most diagnostic functions, and the device
            // filter for ExtractReferenceImages. An empty value makes those functions do nothing.
            CameraParameterCollection.CreateStandardParameter(parameters, key, string.Empty);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", key, "UnitTest Camera");
			parameters.SetLabel(key, displayName);
			parameters.SetEnabled(key, true);
            parameters.SetGuiHint(key, GuiHintType.GroupTextBox);
            parameters.SetDisplayOrder(key, 411);

            key = UnitTestIndexParameterKey;
            // Ranges from 0 to 100. It is the unit test index for PerformUnitTest and the pause
            // length in seconds for PauseCamera.
            CameraParameterCollection.CreateStandardParameter(parameters, key, 0, min: 0, max: 100, increment: 1);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", key, "UnitTest Index");
			parameters.SetLabel(key, displayName);
			parameters.SetEnabled(key, true);
            parameters.SetType(key, ParameterType.Integer);
            parameters.SetGuiHint(key, GuiHintType.TextBox);
            parameters.SetDisplayOrder(key, 412);
            parameters.SetAvailable(TestImageModeParameterKey, true);
            // Test image modes choose how TestImageGenerator varies its output. A change recreates
            // the generator in SetDerivedParameters.
            displayName = Localizer.Instance.GetGroupedString("CameraControl", TestImageModeParameterKey, "TestImage Mode");
			parameters.SetLabel(TestImageModeParameterKey, displayName);
			parameters.SetEnabled(TestImageModeParameterKey, true);
            parameters.SetType(TestImageModeParameterKey, ParameterType.Integer);
            parameters.SetGuiHint(TestImageModeParameterKey, GuiHintType.Combo);
            modes = new CameraItemCollection();
            modes.Add(new CameraItem((int)TestImageGenerator.CameraTestImageMode.Dynamic, "Dynamic"));
            modes.Add(new CameraItem((int)TestImageGenerator.CameraTestImageMode.SemiDynamic, "SemiDynamic"));
            modes.Add(new CameraItem((int)TestImageGenerator.CameraTestImageMode.Static, "Static"));
            parameters.SetListItems(TestImageModeParameterKey, modes);
            parameters.SetValue(TestImageModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(testImageMode));
            parameters.SetDisplayOrder(TestImageModeParameterKey, 403);

            // Resolution stays disabled here. SetResolutionParameter enables it only for the
            // synthetic modes.
            parameters.HasResolution = true;
            parameters.IsResolutionEnabled = false;
            CameraItemCollection resolutions = new CameraItemCollection();
            // The same seven sizes are rebuilt in SetResolutionParameter. The list order defines
            // the index stored in Resolution.
            validCameraFrames = new Int32Rect[7];
            resolutions.Add(new CameraItem(0, "256x256"));
            validCameraFrames[0] = new Int32Rect(0, 0, 256, 256);
            resolutions.Add(new CameraItem(1, "512x512"));
            validCameraFrames[1] = new Int32Rect(0, 0, 512, 512);
            resolutions.Add(new CameraItem(2, "800x600"));
            validCameraFrames[2] = new Int32Rect(0, 0, 800, 600);
            resolutions.Add(new CameraItem(3, "1024x768"));
            validCameraFrames[3] = new Int32Rect(0, 0, 1024, 768);
            resolutions.Add(new CameraItem(4, "1024x1024"));
            validCameraFrames[4] = new Int32Rect(0, 0, 1024, 1024);
            resolutions.Add(new CameraItem(5, "1600x1200"));
            validCameraFrames[5] = new Int32Rect(0, 0, 1600, 1200);
            resolutions.Add(new CameraItem(6, "2048x2048"));
            validCameraFrames[6] = new Int32Rect(0, 0, 2048, 2048);
            parameters.ResolutionItems = resolutions;

            parameters.Resolution = imageResolution;

            parameters.SetAvailable(SimulateExposureParameterKey, true);
            // Off by default. In file modes it enables exposure time and camera bias, which
            // GetCameraImage then applies through SimulateExposureTime.
            displayName = Localizer.Instance.GetGroupedString("CameraControl", SimulateExposureParameterKey, "Simulate Exposure");
			parameters.SetLabelInSection(SimulateExposureParameterKey, CameraParameterCollection.AcquireSectionKey(), displayName);
			parameters.SetEnabled(SimulateExposureParameterKey, true);
            parameters.SetType(SimulateExposureParameterKey, ParameterType.Boolean);
            parameters.SetGuiHint(SimulateExposureParameterKey, GuiHintType.CheckBox);
            parameters.SetValue(SimulateExposureParameterKey, PropertyConverter.GetInvariantStringFromBoolean(false));
            parameters.SetDisplayOrder(SimulateExposureParameterKey, TestCamDriver.MiscGroupOrder);

			// There is no binning list. Pixel distances are fixed at 10 in both directions and
			// copied to image and live pixel distances.
			parameters.HasBinningList = false;
			parameters.CameraPixelDistances = new Size(10, 10);

            key = UseDecoderParameterKey;
            // On by default. PerformContinuousAcquisition reads it to choose between decoder
            // frames and post-processed frames.
            parameters.SetAvailable(key, true);
            displayName = Localizer.Instance.GetGroupedString("CameraControl", key, "Use Decoder");
			parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), displayName);
			parameters.SetEnabled(key, true);
            parameters.SetType(key, ParameterType.Boolean);
            parameters.SetGuiHint(key, GuiHintType.CheckBox);
            parameters.SetMode(key, ParameterMode.ReadWrite);
            parameters.SetValue(key, PropertyConverter.GetInvariantStringFromBoolean(true));
            parameters.SetDisplayOrder(key, MiscGroupOrder);

            parameters.HasReferenceImageCount = false;
			// Applied after all defaults and before validation, so values from TestCam.xml
			// override the defaults above and are then validated.
			LoadInitializationSettingsFile(parameters);

			// Reads the test image mode after the settings file, so a configured mode is used from
			// the first generator onward.
			testImageMode = PropertyConverter.GetInt32FromString(parameters.Value(TestImageModeParameterKey), testImageMode);

			// An empty path and mode -1 never match the parameter values, so the validation below
			// always loads images.
			imagePath = string.Empty;
			imageMode = -1;
            ValidateParameters(parameters);
            PostInitialize(parameters);
        }

		#endregion
        #region Other lifecycle convenience methods

        /// <summary>
        /// Validates the current parameter collection.
        /// </summary>
        /// <param name="parameters">The current camera parameters.</param>
        protected override void ValidateParameters(CameraParameterCollection parameters) {
            // Base validation runs first, then range checks, then image reloading, derivation and
            // function dispatch, in that order.
            base.ValidateParameters(parameters);
            bool reload = false;

            #region Non-image based validations

            // Brings each named value back into its declared range.
            ValidateInt32Range(parameters, CameraBitDepthParameterKey);

            ValidateInt32Range(parameters, CameraParameterCollection.CameraBiasParameterKey);

            ValidateDoubleRange(parameters, CameraParameterCollection.ExposureTimeParameterKey);
            #endregion

            #region pay attention for image mode relevant stuff
            // Any difference in the image path text, including a case-only change, marks the
            // images for reload.
            string path = parameters.Value(ImagePathParameterKey);
            if (imagePath != path) {
                imagePath = path;
                reload = true;
            }
            // An unparsable mode reads as PreLoadFiles.
            int newImageMode = PropertyConverter.GetInt32FromString(parameters.Value(ImageModeParameterKey), (int)ImageMode.PreLoadFiles);
            if (imageMode != newImageMode) {
                // An out-of-range mode is rejected by writing the previous mode back, for example
                // 7 is replaced by the current mode.
                if ((newImageMode < (int)ImageMode.PreLoadFiles) || (newImageMode > (int)ImageMode.SolidRamp)) {
                    parameters.SetValue(ImageModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(imageMode));
                } else {
                    imageMode = newImageMode;
                    // File modes store the current Resolution index. Synthetic modes write the
                    // stored index back, so each group keeps its own choice.
                    switch ((ImageMode)imageMode) {
                    case ImageMode.PreLoadFiles:
                    case ImageMode.LoadFiles:
                        imageResolution = parameters.Resolution;
                        break;
                    default:
                        parameters.Resolution = imageResolution;
                        break;
                    }
                    reload = true;
                }
            }

            // Before reloading, both references are reset and their Has flags cleared, so
            // references built from the old images cannot survive a path or mode change.
            if (reload) {
                InitializeBlackReference();
                parameters.HasBlackReference = false;
                InitializeShadingReference();
                parameters.HasShadingReference = false;
				OnLoadImages(parameters);
            }

			// Reference availability is recomputed from the loaded images on every validation.
			// This overrides the values OnLoadImages set.
			parameters.HasBlackReference = (biasImage != null) && (darkImage != null);
			parameters.HasShadingReference = (shadingImage != null);
            // Derived values are set before PerformFunction, so diagnostic functions see the final
            // frame, bit depth and byte sizes.
            SetDerivedParameters(parameters);
            PerformFunction(parameters);
			#endregion
		}

		#endregion
        #region helper methods

        /// <summary>
        /// Deliver a scan frame to the camera image event stream
        /// </summary>
        /// <param name="image">the scan frame</param>
        private void DeliverBlockImage(CameraImageStream image) {
            // Each frame is sent as one ScanModeDataAvailable image per row. A format event comes
            // first when the size or pixel type changes, and ScanModeFrameFinished comes last.
            // Example: a 512x512 Gray16 frame gives 512 images of 512x1 pixels, 1024 bytes each.
            Rect scanFrame = new Rect(0, 0, image.Width, image.Height);
            PixelType pixelType = image.PixelType;
            // Compares size and pixel type with the last announced format. Only a change raises
            // ScanModeFormatChanged and updates the stored format.
            if (!scanFrame.Equals(blockFrame) || (pixelType != blockPixelType)) {
                CameraParameterCollection scanParameters = new CameraParameterCollection();
                scanParameters.AddParameter("ScanFrame", PropertyConverter.GetInvariantStringFromRect(scanFrame));
                scanParameters.AddParameter("ScanPixelType", PropertyConverter.GetInvariantStringFromEnum<PixelType>(pixelType));
                RaiseGenericCameraEvent("ScanModeFormatChanged", scanParameters, null);
                blockFrame = scanFrame;
                blockPixelType = pixelType;
            }
            // ScanDataFrame names the row being sent, {0, y, width, 1}. The same collection is
            // rewritten for every row.
            Rect dataFrame = new Rect(0, 0, image.Width, 1);
            CameraParameterCollection dataParameters = new CameraParameterCollection();
            dataParameters.AddParameter("ScanDataFrame", PropertyConverter.GetInvariantStringFromRect(dataFrame));
            image.Image2d.BeginAccess();
            try {
                // Rows are addressed through their line pointers, so padding in the source stride
                // is never copied.
                IntPtr[] sourceLines = image.Image2d.GetDataLinesArray();
                // Bytes per row, for example 512 pixels * 2 bytes = 1024 for Gray16.
                int lineBytes = image.Width * PixelHelper.GetBytesPerPixel( image.PixelType);
                for (int index = 0; index < scanFrame.Height; ++index) {
                    dataFrame.Y = index;
                    dataParameters.SetValue("ScanDataFrame", PropertyConverter.GetInvariantStringFromRect(dataFrame));
                    // Each row gets its own pooled image, initialized as a single line.
                    CameraImageStream dataStream = PrepareImage();
                    dataStream.Initialize(image.Width, 1, image.PixelType);
                    dataStream.Image2d.BeginAccess();
                    try {
                        try {
                            IntPtr[] destinationLines = dataStream.Image2d.GetDataLinesArray();
                            NativeMethods.memcpy(destinationLines[0], sourceLines[index], lineBytes);
                        } finally {
                            dataStream.Image2d.EndAccess();
                        }
                        dataStream.AcquisitionTime = DateTime.UtcNow;
                        DeliverImage(dataStream, "ScanModeDataAvailable", dataParameters);
                        // Cleared after delivery so the catch block cannot dispose an image
                        // already handed to DeliverImage.
                        dataStream = null;
                    } catch (Exception ex) {
                        log.DebugFormat("{0}.DeliverBlockImage - exception {1} caught copying scan data", UniqueName, ex.Message);
                        DisposeImage(dataStream);
                    }
                }
            } catch (Exception ex) {
                log.DebugFormat("{0}.DeliverBlockImage - exception {1} caught while sending image", UniqueName, ex.Message);
            } finally {
                image.Image2d.EndAccess();
            }
            CameraParameterCollection frameParameters = new CameraParameterCollection();
            // Post-increment: the first frame reports ScanFrameCount 0 and the next reports 1.
            frameParameters.AddParameter("ScanFrameCount", PropertyConverter.GetInvariantStringFromInt32(blockCount++));
            RaiseGenericCameraEvent("ScanModeFrameFinished", frameParameters, null);
        }

        /// <summary>
        /// Perform scan acquisition either live or for single snapshot
        /// </summary>
        /// <param name="parameters">camera parameters</param>
        private bool PerformScanAcquisition(CameraParameterCollection parameters, bool forLive) {
            // Validates first, so a scan started by snap or live uses the current mode, frame and
            // pixel type.
            ValidateParameters(parameters);
            bool logImages = PropertyConverter.GetBooleanFromString(parameters.Value(LogCameraEventsParameterKey), displayEvents);
            // Runs once when singleImageScan is true. An inactive task aborts the scan with
            // CameraOperationAbortedException.
            do {
                if (!IsTaskActive()) {
                    log.DebugFormat("{0}.PerformScanAcquisition - scan stopped", UniqueName);
                    throw new CameraOperationAbortedException();
                }
                CameraImageStream nextImage = new CameraImageStream();
                // Live scans read through LoadLiveImage, not GetNextLiveImage, so BlockScan live
                // mode does not start another scan from inside this loop.
                if (forLive) {
                    LoadLiveImage(nextImage, parameters);
                } else {
                    GetSnapImageCore(nextImage, parameters);
                }
                DeliverBlockImage(nextImage);
            } while (!singleImageScan);
            // Reports whether at least one frame has been finished in this scan.
            return blockCount > 0;
        }

        /// <summary>
        /// Locks the requested memory and passes it to the image
        /// acquisition layer
        /// </summary>
        private unsafe bool GetSequenceImage(IntPtr sequenceMemory, long byteCount, CameraParameterCollection parameters) {
            // One stream is reused for every frame, and its pixels are copied into the native
            // sequence buffer at consecutive offsets of ImageByteSize bytes. Example: a 1024x1024
            // Gray16 frame takes 2,097,152 bytes per slot.
            CameraImageStream image = new CameraImageStream();
            int count = parameters.SequenceCount;
            bool sequenceProgress = parameters.SequenceProgress;
			int index = 1;
			int sequenceOffset = parameters.ImageByteSize;
			double previousProgess = 0.0;
            byte* writePtr = (byte*)sequenceMemory;
            for (; index <= count; ++index) {
                // An inactive task stops the fill and returns false. The caller turns that into an
                // abort.
                if (!IsTaskActive()) {
                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                        log.InfoFormat("{0}.GetSequenceImage - user abort during sequence acquisition", UniqueName);
                    }
                    return false;
                }
				GetSnapImageCore(image, parameters);
				image.Image2d.BeginAccess();
                try {
                    // Copies from the start of the image buffer as one block of ImageByteSize
                    // bytes, the size SetDerivedParameters computed from frame and pixel type.
                    void* sourcePtr = (byte*)image.Image2d.GetDataBuffer();
					NativeMethods.memcpy(new IntPtr(writePtr), new IntPtr(sourcePtr), sequenceOffset);
				} catch (Exception e) {
					// A copy failure is rethrown as a new exception that names the camera and the
					// original message.
					throw new Exception(String.Format("{0}.GetSequenceImage Exception copying sequence data - {1}", UniqueName, e.Message));
				} finally {
					image.Image2d.EndAccess();
				}
				// With 20 frames or fewer every frame is reported. Above that, a report is sent
				// only after progress has advanced at least 5% since the last one, for example
				// about every 10 frames for a count of 200.
				if (sequenceProgress) {
					if (count <= 20) {
						this.SetSequenceProgress(index, count);
					} else {
                        double progress = (double)index / count;
						if (progress - previousProgess >= 0.05) {
							this.SetSequenceProgress(index, count);
							previousProgess = progress;
						}
					}
				}
				// Advances the write position to the next frame slot.
				writePtr += sequenceOffset;
			}
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                log.InfoFormat("{0}.GetSequenceImage - sequence acquisition complete", UniqueName);
            }
			return true;
		}

		private long GetFreeMemory() {
			// Returns the physical memory currently available, in bytes.
			return MemoryInfo.CurrentAvailablePhysicalMemory;
		}

        private void DisplayFreeMemory(string method, string state) {
            // Writes nothing unless full logging is enabled.
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                // Uses long division, so the megabyte value is truncated before it becomes a
                // double. Values above 1000 MB are shown in units of 1000 MB, for example 3072 MB
                // is written as 3.07 Gb.
                double freeMbytes = GetFreeMemory() / (1024L * 1024L);
                if (freeMbytes > 1000.0) {
                    freeMbytes /= 1000.0;
                    log.InfoFormat("{0}.{1} - {2:F2} Gb available {3}", UniqueName, method, freeMbytes, state);
                } else {
                    log.InfoFormat("{0}.{1} - {2:F2} Mb available {3}", UniqueName, method, freeMbytes, state);
                }
            }
        }

		/// <summary>
		/// Acquires all frames into one native buffer first. Then it delivers them one by one as
		/// decoder frames, with timestamps spread evenly over the measured fill time.
		/// </summary>
		private unsafe void PerformSequenceAcquisition(CameraParameterCollection parameters) {
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                log.InfoFormat("{0}.PerformSequenceAcquisition ENTRY", UniqueName);
            }
            int numSequences = 0;
            // A missing or non-positive sequence count throws before any memory is allocated.
            if (parameters.HasSequenceCount) {
                numSequences = parameters.SequenceCount;
            }
            if (numSequences < 1) {
                throw new Exception("Invalid Sequence Count");
            }
            bool continuousAcquisitionTriggered = parameters.HasContinuousAcquisitionTriggerEventName;
            log.InfoFormat("{0}.PerformSequenceAcquisition - software trigger {1}active", UniqueName,
                continuousAcquisitionTriggered ? String.Empty : "in");
            // Validation runs before the byte size is read, so ImageByteSize matches the current
            // frame and pixel type.
            ValidateParameters(parameters);
            // Only the first exposure in the list is applied, and it is used for the whole
            // sequence.
            double[] exposureTimes = parameters.ExposureTimes;
            int exposureCount = exposureTimes.Length;
            log.InfoFormat("{0}.PerformSequenceAcquisition - {1} exposures", UniqueName, exposureCount);
            InitializeDecoderArray(parameters);
            parameters.ExposureTime = exposureTimes[0];
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                log.InfoFormat("{0}.PerformSequenceAcquisition - initial exposure set to {1}", UniqueName, parameters.ExposureTime);
            }
            DisplayFreeMemory("PerformSequenceAcquisition", "before sequence allocation");
            // Multiplied as long because the product can exceed Int32. For example, 2 MB frames *
            // 10000 frames is about 20 GB.
            long sequenceSize = (long)parameters.ImageByteSize * numSequences;
            // Despite its name, this holds a frame count: half the number of frames that fit in
            // free memory. For example, 8 GB free with 2 MB frames gives 2048. A larger count only
            // logs a warning.
            long freeMbytes = GetFreeMemory() / parameters.ImageByteSize / 2;
            if (numSequences > freeMbytes) {
                log.WarnFormat("{0}.PerformSequenceAcquisition - sequence count {1} more than suggested limit {2}",
                    UniqueName, numSequences, freeMbytes);
            }
            CameraMemory sequenceMemory = new CameraMemory();
            IntPtr sequence = sequenceMemory.Alloc((IntPtr)sequenceSize, true);
            // A zero pointer from the allocation throws ImageAcquisitionAllocationException before
            // the try block, so nothing needs freeing in that case.
            if (sequence == IntPtr.Zero) {
                throw new ImageAcquisitionAllocationException();
            }
            // The finally block frees the sequence buffer on every exit, including aborts and copy
            // errors.
            try {
                DisplayFreeMemory("PerformSequenceAcquisition", "after acquisition memory allocation");

				string progress = PropertyConverter.GetInvariantStringFromEnum(ImageAcquisitionData.AcquisitionMode.AcquireImage);
				SetProgress(progress);
				IndicateCameraReadyCondition();
                // The trigger wait happens only when a trigger event name is configured. A failed
                // wait reports DeliverImage progress and then aborts.
                if (continuousAcquisitionTriggered) {
                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                        log.InfoFormat("{0}.PerformSequenceAcquisition - waiting for software trigger", UniqueName);
                    }
                    if (!WaitForSoftwareTrigger()) {
                        if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                            log.InfoFormat("{0}.PerformSequenceAcquisition - user abort waiting for software trigger", UniqueName);
                        }
						progress = ImageAcquisitionData.AcquisitionMode.DeliverImage.ToString();
						SetProgress(progress);
                        throw new CameraOperationAbortedException();
                    }
                }
                // t0 and acquisitionTime are taken just before the fill. The first delivered frame
                // carries acquisitionTime.
                DateTime t0 = DateTime.UtcNow;
                byte* liveMemory = (byte*)sequence;
				DateTime acquisitionTime = DateTime.UtcNow;
				progress = PropertyConverter.GetInvariantStringFromEnum(ImageAcquisitionData.AcquisitionMode.DeliverImage);
				// A false result means the task was stopped during the fill. Progress is updated
				// and the acquisition aborts.
				if (!GetSequenceImage(sequence, sequenceSize, parameters)) {
					SetProgress(progress);
					throw new CameraOperationAbortedException();
				}
				if (parameters.SequenceProgress) {
					this.SetSequenceProgress(numSequences, numSequences);
				}
				SetProgress(progress);
				DisplayFreeMemory("PerformSequenceAcquisition", "after acquisition");

                DateTime t1 = DateTime.UtcNow;
                TimeSpan acquisitionTime2 = t1 - t0;
                // Spacing between delivered timestamps. For example, 100 frames filled in 2 s
                // gives a 20 ms step.
                long imageDeliveryInterval = acquisitionTime2.Ticks / numSequences;
                int imageByteSize = parameters.ImageByteSize;
                byte* decoderMemory = liveMemory;
                for (int index = 0; index < numSequences; ++index) {
                    if (!IsTaskActive()) {
                        throw new CameraOperationAbortedException();
                    }
                    // Each frame gets a decoder-sized continuous image. A null image throws with
                    // the frame number.
                    CameraImageStream destImage = PrepareContinuousImage(GetDecoderParameters(), parameters, true);
                    if (destImage == null) {
                        throw new Exception(String.Format("{0}.PerformSequenceAcquisition - preparing transfer image #{1}", UniqueName, index));
                    }
                    destImage.AcquisitionTime = acquisitionTime;
                    acquisitionTime = acquisitionTime + TimeSpan.FromTicks(imageDeliveryInterval);
                    // Every delivered frame carries the Flex decoder id, the decoder parameters
                    // and the context. SwitchDecoder is called once per frame, as in continuous
                    // acquisition.
                    destImage.DecoderId = ZisRawCompression.Flex;
                    destImage.DecoderParameters = GetDecoderParameters();
                    destImage.DecoderContext = GetDecoderBinaryData();
                    SwitchDecoder();
                    if (destImage.Image2d == null) {
                        throw new Exception(String.Format("{0}.PerformSequenceAcquisition - transfer Image2d #{1}", UniqueName, index));
                    }
                    destImage.Image2d.BeginAccess();
                    try {
                        void* destPtr = (byte*)destImage.Image2d.GetDataBuffer();
                        // Copies the frame's ImageByteSize bytes from the sequence buffer into the
                        // transfer image.
                        NativeMethods.memcpy(new IntPtr(destPtr), new IntPtr(decoderMemory), imageByteSize);
                    } catch (Exception e) {
                        throw new Exception(String.Format("{0}.PerformSequenceAcquisition Exception copying sequence data - {1}", UniqueName, e.Message));
                    } finally {
                        destImage.Image2d.EndAccess();
                    }
                    decoderMemory += imageByteSize;
                    DeliverImage(destImage);
                    // Cleared after delivery. SetProgress uses numSequences - 1 as its total, so
                    // for 10 frames the last call is (9, 9).
                    destImage = null;
                    SetProgress(index, numSequences - 1);
                }
                DisplayFreeMemory("PerformSequenceAcquisition", "after delivery");
            } finally {
                sequenceMemory.Free(true);
            }
            DisplayFreeMemory("PerformSequenceAcquisition", "after freeing memory");
        }

        /// <summary>
        /// Writes a report of every camera manager and its cameras to CameraNames.txt, replacing
        /// any earlier report. PerformFunction calls it directly, so it runs on the validating
        /// thread.
        /// </summary>
        private void SaveCameraNames() {
            Thread.Sleep(1000);
            string path = GetCameraSpecificDocumentsPath() + @"\CameraNames.txt";
            if (File.Exists(path)) {
                File.Delete(path);
            }
            FileStream fileStream = File.Create(path);
            StreamWriter sw = new StreamWriter(fileStream);
            IEnumerable<CameraManager> managers = CameraManagerCollection.Instance.GetCameraManagers();
            // Each manager is initialized, listed and uninitialized in turn. An exception is
            // logged per manager, so the remaining managers are still reported.
            foreach (CameraManager manager in managers) {
                try {
                    sw.WriteLine();
                    sw.WriteLine("Manager\t\t\t: {0}", manager.Name);
                    if (manager.Initialize()) {
                        sw.WriteLine("  License\t\t: {0}", manager.License.ToString());
                        sw.WriteLine("  Description\t\t: {0}", manager.Description);
                        sw.WriteLine("  Vendor Version\t: {0}", manager.VendorVersion);
                        List<int> cameras = manager.CameraIds;
                        int cameraCount = cameras.Count;
                        sw.WriteLine("  Camera Count\t\t: {0}", cameraCount);
                        if (cameraCount > 0) {
                            for (int i = 0; i < cameraCount; i++) {
                                int cameraId = cameras[i];
                                Camera camera = manager.GetCamera(cameraId);
                                if (camera != null) {
                                    // Waits for the camera to finish initializing before reading
                                    // its properties. The camera is released once its lines are
                                    // written.
                                    camera.WaitForInitializationFinished();
                                    sw.WriteLine();
                                    sw.WriteLine("  Camera\t\t: {0}", camera.Name);
                                    sw.WriteLine("    CameraId\t\t: {0}", cameraId);
                                    sw.WriteLine("    ConfigurationName\t: {0}", manager.ConfigurationName(cameraId));
                                    sw.WriteLine("    Model\t\t: {0}", camera.Model);
                                    sw.WriteLine("    UniqueName\t\t: {0}", camera.UniqueName);
                                    sw.WriteLine("    Primary\t\t: {0}", camera.Location);
                                    manager.ReleaseCamera(cameraId);
                                } else {
                                    sw.WriteLine("  Couldn't get camera #{0}", cameraId);
                                }
                            }
                        }
                        manager.Uninitialize();
                    } else {
                        sw.WriteLine("  Could not be initialized");
                    }
                } catch (Exception ex) {
                    log.ErrorFormat("SaveCameraNames - caught and ignored exception {0}", ex.Message);
                }
            }
            // Closing the writer also flushes the report and closes the file stream.
            sw.Close();
        }

        /// <summary>
        /// Probes another camera's frame validation. It sets a test frame, cycles orientations 0 to
        /// 7, resets to orientation 0 with the max frame, tries seven malformed frames, and
        /// restores the original orientation and frame. Each step logs the value the camera reports
        /// back.
        /// </summary>
        private void TestFrame(Camera camera, StreamWriter sw) {
            if (camera != null) {
                camera.WaitForInitializationFinished();
                sw.WriteLine();
                sw.WriteLine("TestFrame - camera {0}", camera.UniqueName);
                CameraParameterCollection p = camera.GetParameters();
                // Cameras without Frame or ImageOrientation are reported and skipped.
                if (!p.HasFrame) {
                    sw.WriteLine("Camera does not support frame parameter");
                    return;
                }
                if (!p.HasImageOrientation) {
                    sw.WriteLine("Camera does not support image orientation parameter");
                    return;
                }
                Rect originalFrame = p.Frame;
                Rect originalMax = p.MaxFrame;
                int originalOrientation = (int)p.ImageOrientation;
                sw.WriteLine("Initial orientation {0}, frame {1}", p.ImageOrientation.ToString(), p.Frame.ToString());
                CameraParameterCollection t = new CameraParameterCollection();
                string testFrame = PropertyConverter.GetInvariantStringFromRect(new Rect(0, 10, 200, 100));
                t.AddParameter(CameraParameterCollection.FrameParameterKey, testFrame);
                camera.ExecuteCommand(CameraCommands.SetParametersCommandKey, t, null, -1);
                p = camera.GetParameters();
                sw.WriteLine("Set test frame to {0}, after validation {1}", testFrame, p.Frame.ToString());
                t = new CameraParameterCollection();
                // One collection is reused for the orientation loop, and only its value changes
                // between commands.
                t.AddParameter(CameraParameterCollection.ImageOrientationParameterKey, PropertyConverter.GetInvariantStringFromInt32(originalOrientation));
                for (int i = 0; i < 8; i++) {
                    t.SetValue(CameraParameterCollection.ImageOrientationParameterKey, PropertyConverter.GetInvariantStringFromInt32(i));
                    camera.ExecuteCommand(CameraCommands.SetParametersCommandKey, t, null, -1);
                    p = camera.GetParameters();
                    sw.WriteLine("Orientation {0}, MaxFrame {1}x{2}, Frame {3}", p.ImageOrientation.ToString(), p.MaxFrame.Width, p.MaxFrame.Height, p.Frame.ToString());
                    // The max frame reported at orientation 0 is the one restored in the next
                    // step.
                    if (i == 0) {
                        originalMax = p.MaxFrame;
                    }
                }
                t = new CameraParameterCollection();
                t.AddParameter(CameraParameterCollection.ImageOrientationParameterKey, PropertyConverter.GetInvariantStringFromInt32(0));
                t.AddParameter(CameraParameterCollection.FrameParameterKey, PropertyConverter.GetInvariantStringFromRect(originalMax));
                camera.ExecuteCommand(CameraCommands.SetParametersCommandKey, t, null, -1);
                p = camera.GetParameters();
                sw.WriteLine("Set both orientation to {0}==Original and frame to {1}=={2}", p.ImageOrientation.ToString(), p.Frame.ToString(), originalMax.ToString());
                t = new CameraParameterCollection();
                t.AddParameter(CameraParameterCollection.FrameParameterKey, string.Empty);
                // The malformed frames are: empty text, a single number, a negative size, a
                // fractional rectangle, a negative origin, a rectangle outside the sensor, and an
                // oversized rectangle.
                for (int i = 0; i < 7; i++) {
                    switch (i) {
                    case 0: testFrame = string.Empty; break;
                    case 1: testFrame = "0"; break;
                    case 2: testFrame = "0,0,-10,-10"; break;
                    case 3: testFrame = PropertyConverter.GetInvariantStringFromRect(new Rect(0.1, 0.1, 0.1, 0.1)); break;
                    case 4: testFrame = PropertyConverter.GetInvariantStringFromRect(new Rect(-1.5, -1.5, 10.5, 10.5)); break;
                    case 5: testFrame = PropertyConverter.GetInvariantStringFromRect(new Rect(10000, 10000, 1, 1)); break;
                    case 6: testFrame = PropertyConverter.GetInvariantStringFromRect(new Rect(0, 0, 10000, 10000)); break;
                    }
                    t.SetValue(CameraParameterCollection.FrameParameterKey, testFrame);
                    camera.ExecuteCommand(CameraCommands.SetParametersCommandKey, t, null, -1);
                    p = camera.GetParameters();
                    sw.WriteLine("Illegal Frame : \"{0}\", after validation {1}", testFrame, p.Frame.ToString());
                }
                // Restores the orientation and frame read at the start, and logs what the camera
                // accepted.
                t = new CameraParameterCollection();
                t.AddParameter(CameraParameterCollection.ImageOrientationParameterKey, PropertyConverter.GetInvariantStringFromInt32(originalOrientation));
                t.AddParameter(CameraParameterCollection.FrameParameterKey, PropertyConverter.GetInvariantStringFromRect(originalFrame));
                camera.ExecuteCommand(CameraCommands.SetParametersCommandKey, t, null, -1);
                p = camera.GetParameters();
                sw.WriteLine("Restored orientation to {0}, frame to {1}", p.ImageOrientation.ToString(), p.Frame.ToString());
            }
        }

        /// <summary>
        /// Runs on a background thread started by StartFrameTestThread and writes FrameTest.txt.
        /// For each manager, only its first single or combined camera is tested, because of the
        /// break after the first match.
        /// </summary>
        private void CameraFrameTest() {
            Thread.Sleep(1000);
            string path = GetCameraSpecificDocumentsPath() + @"\FrameTest.txt";
            if (File.Exists(path)) {
                File.Delete(path);
            }
            FileStream fileStream = File.Create(path);
            StreamWriter sw = new StreamWriter(fileStream);
            IEnumerable<CameraManager> managers = CameraManagerCollection.Instance.GetCameraManagers();
            foreach (CameraManager manager in managers) {
                if (manager.Initialize()) {
                    List<int> cameras = manager.CameraIds;
                    int cameraCount = cameras.Count;
                    if (cameraCount > 0) {
                        for (int i = 0; i < cameraCount; i++) {
                            int cameraId = cameras[i];
                            CameraType cameraType = manager.GetCameraType(cameraId);
                            if ((cameraType == CameraType.SingleCamera) || (cameraType == CameraType.Combined)) {
                                Camera camera = manager.GetCamera(cameraId);
                                TestFrame(camera, sw);
                                manager.ReleaseCamera(cameraId);
                                break;
                            }
                        }
                    }
                }
            }
            sw.Close();
        }

        /// <summary>
        /// Dumps a camera's parameters as sorted name=value lines, followed by its sorted command
        /// names.
        /// </summary>
        private void SaveState(Camera camera, StreamWriter sw) {
            Thread.Sleep(1000);
            if (camera != null) {
                camera.WaitForInitializationFinished();
                sw.WriteLine();
                sw.WriteLine("{0} - parameters", camera.UniqueName);
                CameraParameterCollection p = camera.GetParameters();
                List<string> keys = p.GetParameterNames();
                keys.Sort();
                foreach (string key in keys) {
                    sw.WriteLine("  {0}={1}", key, p.Value(key));
                }
                sw.WriteLine();
                sw.WriteLine("{0} - commands", camera.UniqueName);
                {
                    // CommandNames is a non-generic IEnumerable. Its items are copied into a list
                    // so they can be sorted before writing.
                    IEnumerable c = camera.CommandNames;
                    { List<string> commands = new List<string>();
                    foreach (string command in c) {
                        commands.Add(command);
                    }
                    commands.Sort();
                    foreach (string command in commands) {
                        sw.WriteLine("  {0}", command);
                    } }
                }
            }
        }

        /// <summary>
        /// Runs on a background thread and writes CameraStates.txt. Each manager contributes its
        /// first single or combined camera, and failures are logged per manager.
        /// </summary>
        private void SaveCameraState() {
            Thread.Sleep(1000);
            string path = GetCameraSpecificDocumentsPath() + @"\CameraStates.txt";
            if (File.Exists(path)) {
                File.Delete(path);
            }
            FileStream fileStream = File.Create(path);
            StreamWriter sw = new StreamWriter(fileStream);
            IEnumerable<CameraManager> managers = CameraManagerCollection.Instance.GetCameraManagers();
            foreach (CameraManager manager in managers) {
                try {
                    if (manager.Initialize()) {
                        List<int> cameras = manager.CameraIds;
                        int cameraCount = cameras.Count;
                        if (cameraCount > 0) {
                            for (int i = 0; i < cameraCount; i++) {
                                int cameraId = cameras[i];
                                CameraType cameraType = manager.GetCameraType(cameraId);
                                if ((cameraType == CameraType.SingleCamera) || (cameraType == CameraType.Combined)) {
                                    Camera camera = manager.GetCamera(cameraId);
                                    camera.WaitForInitializationFinished();
                                    SaveState(camera, sw);
                                    manager.ReleaseCamera(cameraId);
                                    break;
                                }
                            }
                        }
                    }
                } catch (Exception ex) {
                    log.ErrorFormat("SaveCameraState - caught and ignored exception {0}", ex.Message);
                }
            }
            sw.Close();
        }

        /// <summary>
        /// Returns the camera to the manager that supplied it. A null camera is ignored.
        /// </summary>
        private void ReleaseCamera(Camera camera) {
            if (camera != null) {
                CameraManager manager = camera.CameraManager;
                manager.ReleaseCamera(camera.CameraId);
            }
        }
        
        /// <summary>
        /// A match needs the manager name to be a prefix of cameraName and the camera's UniqueName
        /// to start with cameraName. For example, "&lt;manager name&gt;_S1" selects the second
        /// instance of that manager. The returned camera stays acquired until ReleaseCamera. A
        /// blank name returns null.
        /// </summary>
        private Camera FindFirstCamera(string cameraName) {
            if (string.IsNullOrWhiteSpace(cameraName)) {
                return null;
            }
            IEnumerable<CameraManager> managers = CameraManagerCollection.Instance.GetCameraManagers();
            foreach (CameraManager manager in managers) {
                if (cameraName.StartsWith(manager.Name)) {
                    try {
                        if (manager.Initialize()) {
                            List<int> cameras = manager.CameraIds;
                            int cameraCount = cameras.Count;
                            if (cameraCount > 0) {
                                for (int i = 0; i < cameraCount; i++) {
                                    int cameraId = cameras[i];
                                    CameraType cameraType = manager.GetCameraType(cameraId);
                                    if ((cameraType == CameraType.SingleCamera) || (cameraType == CameraType.Combined)) {
                                        Camera camera = manager.GetCamera(cameraId);
                                        camera.WaitForInitializationFinished();
                                        if (camera.UniqueName.StartsWith(cameraName)) {
                                            return camera;
                                        }
                                        manager.ReleaseCamera(cameraId);
                                    }
                                }
                            }
                        }
                    } catch (Exception ex) {
                        // An exception while searching one manager is logged, and the search
                        // continues with the next manager.
                        log.ErrorFormat("FindCamera - caught and ignored exception {0}", ex.Message);
                    }
                }
            }
            return null;
        }

        private void StressStartLive() {
            // liveCount is shared with StressStopLive, and only calls where the count before
            // incrementing is a multiple of 10 proceed. The stressLive flag prevents a second
            // start while live is running.
            if ((liveCount++ % 10) != 0) {
                return;
            }
            if (stressLive) {
                return;
            }
            stressParameters.Clear();
            // Live images are directed to the stream allocated for live, which OnCameraEvent
            // counts as live images.
            stressParameters.AddParameter("CameraImageStreamId", PropertyConverter.GetInvariantStringFromInt32(stressLiveId));
            liveTask = stressCamera.QueueCommand(CameraCommands.StartLiveCommandKey, stressParameters);
            stressCamera.StartTask(liveTask);
            WriteStressLine("Queueing Live command");
            stressLive = true;
        }

        private void StressStopLive() {
            // Uses the same gate as StressStartLive, so start and stop attempts together advance
            // one counter.
            if ((liveCount++ % 10) != 0) {
                return;
            }
            if (!stressLive) {
                return;
            }
            stressCamera.StopTask(liveTask);
            liveTask = -1;
            WriteStressLine("Stopping Live");
            stressLive = false;
        }

        private void StressSetExposure() {
            // A random exposure from 0 up to but not including 250 ms.
            stressExposure = rnd.NextDouble() * 250.0;
            stressParameters.Clear();
            stressParameters.AddParameter(CameraParameterCollection.ExposureTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(stressExposure));
            int taskId = stressCamera.QueueCommand(CameraCommands.SetParametersCommandKey, stressParameters);
            stressCamera.StartTask(taskId);
            WriteStressLine("Setting exposure time to {0:F2}ms", stressExposure);
        }

        private void StressSetFrame() {
            int width, height, x, y, taskId;
            // Every fifth call, when frameCount is 0, 5, 10 and so on, restores the full max
            // frame.
            if ((frameCount++ % 5) == 0) {
                stressFrame = stressMaxFrame;
            } else {
                // Random frames are at least 100 pixels in each direction and fit inside the max
                // frame. For a 1280x1024 max frame, width = 100 + Next(1180) and x = Next(1280 -
                // width). A max frame under 100 pixels gives Random.Next a negative bound, which
                // throws.
                width = 100 + rnd.Next((int)stressMaxFrame.Width - 100);
                height = 100 + rnd.Next((int)stressMaxFrame.Height - 100);
                x = rnd.Next((int)stressMaxFrame.Width - width);
                y = rnd.Next((int)stressMaxFrame.Height - height);
                // With a max width of exactly 1280, position and size are rounded down to
                // multiples of 8, for example x = 13 becomes 8.
                if ((int)stressMaxFrame.Width == 1280) {
                    x = (x / 8) * 8;
                    y = (y / 8) * 8;
                    width = (width / 8) * 8;
                    height = (height / 8) * 8;
                }
                stressFrame = new Rect(x, y, width, height);
            }
            stressParameters.Clear();
            stressParameters.AddParameter(CameraParameterCollection.FrameParameterKey, PropertyConverter.GetInvariantStringFromRect(stressFrame));
            taskId = stressCamera.QueueCommand(CameraCommands.SetParametersCommandKey, stressParameters);
            stressCamera.StartTask(taskId);
            WriteStressLine("Setting acquisition frame to {{{0},{1},{2},{3}}}", stressFrame.X, stressFrame.Y, stressFrame.Width, stressFrame.Height);
        }

        private void StressSnap() {
            int taskId;
            // Only calls where snapCount is 0, 5, 10 and so on queue a snap.
            if ((snapCount++ % 5) != 0) {
                return;
            }
            stressParameters.Clear();
            stressParameters.AddParameter("CameraImageStreamId", PropertyConverter.GetInvariantStringFromInt32(stressStreamId));
            taskId = stressCamera.QueueCommand(CameraCommands.GetSnapImageCommandKey, stressParameters);
            stressCamera.StartTask(taskId);
            WriteStressLine("Queueing Snap command");
        }

        /// <summary>
        /// Writes one line to the stress log under stressLock, which OnCameraEvent takes as well.
        /// </summary>
        private void WriteStressLine(string format, params object[] args) {
            lock (stressLock) {
                stressWriter.WriteLine(format, args);
            }
        }

        private void PerformStressFunction() {
            // Picks 0 to 5. Value 5 does nothing, so about one draw in six is an idle step.
            int caseNum = rnd.Next(6);
            switch (caseNum) {
            case 0:
                StressStartLive();
                break;
            case 1:
                StressStopLive();
                break;
            case 2:
                StressSetExposure();
                break;
            case 3:
                StressSetFrame();
                break;
            case 4:
                StressSnap();
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Thread body for the stress test. It returns at once when a test is already running or no
        /// camera matches the name.
        /// </summary>
        private void StressTestCamera(object name) {
            if (stressCamera != null) {
                return;
            }
            stressCamera = FindFirstCamera(name as string);
            if (stressCamera == null) {
                return;
            }
            // Registering as a listener lets OnCameraEvent count images arriving on the two
            // streams allocated below.
            stressCamera.AddEventListener(null, this);
            string path = GetCameraSpecificDocumentsPath() + @"\StressTest.txt";
            if (File.Exists(path)) {
                File.Delete(path);
            }
            FileStream fileStream = File.Create(path);
            stressWriter = new StreamWriter(fileStream);
            stressLive = false;
            liveTask = -1;
            StopwatchTracer timer = new StopwatchTracer();
            int numberOperations = 0;
            stressFrames = 0;
            liveCount = 0;
            frameCount = 0;
            snapCount = 0;
            // Random frames are drawn inside the max frame read here. An unparsable value gives an
            // empty Rect.
            string frameText = stressCamera.GetParameterValue("Frame.Max");
            stressMaxFrame = PropertyConverter.GetRectFromString(frameText, new Rect());
            stressStreamId = CameraImageStreamPool.Instance.AllocateStream(0);
            stressLiveId = CameraImageStreamPool.Instance.AllocateStream(0);
            // Each pass performs one random operation and then waits 10 to 259 ms in slices of at
            // most 10 ms, checking the stop event between slices. A stop request is noticed within
            // about 10 ms.
            while (true) {
                if (stressStop.WaitOne(0)) {
                    break;
                }
                PerformStressFunction();
                ++numberOperations;
                int delay = 10 + rnd.Next(250);
                while (delay > 0) {
                    int waitTime = Math.Min(delay, 10);
                    Thread.Sleep(waitTime);
                    if (stressStop.WaitOne(0)) {
                        break;
                    }
                    delay -= waitTime;
                }
            }
            liveCount = 0;
            StressStopLive();
            stressCamera.RemoveEventListener(null, this);
            int runtime = timer.Elapsed.Seconds; //to make sure I use seconds
            // The summary gives whole seconds, the operation count and the number of images
            // counted by OnCameraEvent.
            lock (stressLock) {
                stressWriter.WriteLine("Stress test ran for {0} seconds, performed {1} operations, and acquired {2} images", (int)timer.Elapsed.TotalSeconds,
                    numberOperations, stressFrames);
                // The writer is closed before the camera and both pool streams are released.
                // stressCamera is cleared so a later start can run again.
                stressWriter.Close();
                stressWriter = null;
            }
            ReleaseCamera(stressCamera);
            stressCamera = null;
            CameraImageStreamPool.Instance.ReleaseStream(stressStreamId);
            CameraImageStreamPool.Instance.ReleaseStream(stressLiveId);
        }

        private void StartStressTestThread(string cameraName) {
            // Resets the stop event first, so a stop signal left over from an earlier run does not
            // end the new run immediately.
            stressStop.Reset();
            stressThread = new Thread(new ParameterizedThreadStart(StressTestCamera));
            stressThread.Name = String.Format("{0}.PerformFunction Thread", UniqueName);
            // A background thread does not keep the process alive.
            stressThread.IsBackground = true;
            stressThread.Priority = ThreadPriority.Normal;
            stressThread.Start(cameraName);
        }

        private void StopStressTestThread() {
            // Signals the stop and then joins, so the caller blocks until the stress thread has
            // written its summary and released the camera. Without a thread, only the event is
            // set.
            stressStop.Set();
            if (stressThread != null) {
                stressThread.Join();
            }
        }

        private void StartFrameTestThread() {
            Thread t = new Thread(new ThreadStart(this.CameraFrameTest));
            t.Name = String.Format("{0}.PerformFunction Thread", UniqueName);
            t.IsBackground = true;
            t.Priority = ThreadPriority.Normal;
            t.Start();
        }

        private void StartCameraStateThread() {
            Thread t = new Thread(new ThreadStart(this.SaveCameraState));
            t.Name = String.Format("{0}.PerformFunction Thread", UniqueName);
            t.IsBackground = true;
            t.Priority = ThreadPriority.Normal;
            t.Start();
        }

        /// <summary>
        /// Runs synchronously and matches cameras by Name, not UniqueName. Each manager is
        /// initialized, and only its first single or combined camera is compared with cameraName.
        /// </summary>
        private void PerformCameraUnitTest(string cameraName, int testIndex) {
            bool foundCamera = false;
            IEnumerable<CameraManager> managers = CameraManagerCollection.Instance.GetCameraManagers();
            foreach (CameraManager manager in managers) {
                if (manager.Initialize()) {
                    List<int> cameras = manager.CameraIds;
                    int cameraCount = cameras.Count;
                    if (cameraCount > 0) {
                        for (int i = 0; i < cameraCount; i++) {
                            int cameraId = cameras[i];
                            CameraType cameraType = manager.GetCameraType(cameraId);
                            if ((cameraType == CameraType.SingleCamera) || (cameraType == CameraType.Combined)) {
                                Camera camera = manager.GetCamera(cameraId);
                                if (camera.Name != cameraName) {
                                    manager.ReleaseCamera(cameraId);
                                    break;
                                }
                                foundCamera = true;
                                camera.WaitForInitializationFinished();
                                camera.PerformUnitTest(testIndex);
                                manager.ReleaseCamera(cameraId);
                                break;
                            }
                        }
                    }
                }
            }
            if (!foundCamera) {
                log.WarnFormat("PerformCameraUnitTest - couldn't find camera {0}", cameraName);
            }
        }

        /// <summary>
        /// Packs the name and the seconds into a struct, which is passed to the thread as its start
        /// argument.
        /// </summary>
        private void StartPauseCameraThread(string camera, int seconds){
            PauseCameraParameterCollection pauseCameraCollection = new PauseCameraParameterCollection();
            pauseCameraCollection.Camera = camera;
            pauseCameraCollection.Seconds = seconds;
            Thread t = new Thread(new ParameterizedThreadStart(this.PauseCamera));
            t.Name = String.Format("{0}.PerformFunction Thread", UniqueName);
            t.IsBackground = true;
            t.Priority = ThreadPriority.Normal;
            t.Start(pauseCameraCollection);
        }

		private struct PauseCameraParameterCollection{
            public string Camera;
            public int Seconds;
        }

		/// <summary>
		/// Finds the camera by Name without initializing managers. It waits 10 s, pauses the camera
		/// thread for the requested seconds, then resumes it with an empty collection. For example,
		/// UnitTestIndex 5 gives a 5 s pause after the 10 s wait. Cameras that do not match are
		/// released immediately.
		/// </summary>
		private void PauseCamera(object start){
            PauseCameraParameterCollection cameraCollection = (PauseCameraParameterCollection)start;
            bool foundCamera = false;
            IEnumerable<CameraManager> managers = CameraManagerCollection.Instance.GetCameraManagers();
            foreach (CameraManager manager in managers) {
                if (manager != null) {
                    List<int> cameras = manager.CameraIds;
                    if (cameras.Count > 0) {
                        for (int i = 0; i < cameras.Count; i++) {
                            int cameraId = cameras[i];
                            CameraType cameraType = manager.GetCameraType(cameraId);
                            if ((cameraType == CameraType.SingleCamera) || (cameraType == CameraType.Combined)) {
                                Camera camera = manager.GetCamera(cameraId);
                                if ((camera != null) && (camera.Name == cameraCollection.Camera)) {
                                    foundCamera = true;
                                    System.Threading.Thread.Sleep(10000);
                                    camera.PauseCameraThread();
                                    System.Threading.Thread.Sleep(cameraCollection.Seconds * 1000);
                                    camera.ResumeCameraThread(new CameraParameterCollection());
                                    manager.ReleaseCamera(cameraId);
                                    return;
                                } else {
                                    manager.ReleaseCamera(cameraId);
                                }
                            }
                        }
                    }
                }
            }

            if (!foundCamera) {
                log.WarnFormat("PerformCameraUnitTest - couldn't find {0} camera", cameraCollection.Camera);
            }
        }

        /// <summary>
        /// Subscribes a handler and then queues the callback command with ExposureTime 12.3. The
        /// handler logs the value and unsubscribes itself.
        /// </summary>
        private void TestCameraCallback(string cameraName) {
            bool foundCamera = false;
            IEnumerable<CameraManager> managers = CameraManagerCollection.Instance.GetCameraManagers();
            foreach (CameraManager manager in managers) {
                if (manager != null) {
                    List<int> cameras = manager.CameraIds;
                    if (cameras.Count > 0) {
                        for (int i = 0; i < cameras.Count; i++) {
                            int cameraId = cameras[i];
                            CameraType cameraType = manager.GetCameraType(cameraId);
                            if ((cameraType == CameraType.SingleCamera) || (cameraType == CameraType.Combined)) {
                                Camera camera = manager.GetCamera(cameraId);
                                if ((camera != null) && (camera.Name == cameraName)) {
                                    foundCamera = true;
                                    camera.CallbackEvent += new Camera.CallbackEventHandler(Camera_CallbackEvent);
                                    CameraParameterCollection parameters = new CameraParameterCollection();
                                    parameters.AddParameter("ExposureTime", "12.3");
                                    int taskId = camera.QueueCommand(CameraCommands.ExecuteCallbackCommandKey, parameters);
                                    camera.StartTask(taskId);
                                    manager.ReleaseCamera(cameraId);
                                    return;
                                } else {
                                    manager.ReleaseCamera(cameraId);
                                }
                            }
                        }
                    }
                }
            }

            if (!foundCamera) {
                log.WarnFormat("PerformCameraUnitTest - couldn't find {0} camera", cameraName);
            }
        }

        /// <summary>
        /// Exports stored black and shading calibration documents as image files plus XML copies
        /// into "Reference Images" under the camera documents folder. Returns having logged the
        /// number of images written.
        /// </summary>
        private void ExtractReferenceImages(string cameraFilter) {
            int count = 0;
            // An empty filter becomes "*", which selects every device.
            if (string.IsNullOrEmpty(cameraFilter)) {
                cameraFilter = "*";
            }
            // One device family is refused outright when named in the filter. Documents of that
            // family are skipped with a warning when the filter selects all devices.
            if (cameraFilter.Contains("CydaVia")) {
                throw new CameraException("Black/Shading reference data can not be extracted");
            }
            bool unfiltered = cameraFilter == "*";
            string path = Path.Combine(GetCameraDocumentsPath(), "Reference Images");
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }
            #region extract BlackReference
            // Update refreshes the collection before it is enumerated.
            CalibrationDocumentCollection documents = CalibrationManager.Instance.GetDocumentCollection<BlackReferenceDocument>();
            documents.Update();
            int fileIndex = 0;
            // fileIndex is shared by all black reference documents and grows only when a name is
            // already taken. For example, an existing <device>_BlackReference_0.zvi makes the next
            // file _1.
            foreach (var info in documents.Calibrations) {
                var document = info.DocumentReference as BlackReferenceDocument;
                if (document != null) {
                    if(unfiltered || document.DeviceName.Contains(cameraFilter)) {
                        string deviceName = document.DeviceName;
                        if (deviceName.Contains("CydaVia")) {
                            log.WarnFormat("ExtractReferenceImages - can not extract calibration images for device {0}", deviceName);
                            continue;
                        }
                        // Documents without a data block are skipped with a warning.
                        if (document.DataBlock == null) {
                            log.WarnFormat("ExtractReferenceImages - no data to extract for device {0}", deviceName);
                            continue;
                        }
                        using (CameraBlackReference reference = new CameraBlackReference()) {
                            reference.LoadBinaryData(document.DataBlock);
                            // Writes the bias plane at Z 0, the dark plane next, and the gain
                            // plane only when the reference uses linear gain.
                            if (reference.IsValid) {
                                int width = reference.BiasReference.Width;
                                int height = reference.BiasReference.Height;
                                PixelType pixelType = reference.BiasReference.PixelType;
                                ImageDocument image = new ImageDocument(pixelType, width, height);
                                string name = deviceName + "_BlackReference_" + fileIndex;
                                string fileName = Path.Combine(path, name + ".zvi");
                                while (File.Exists(fileName)) {
                                    ++fileIndex;
                                    name = deviceName + "_BlackReference_" + fileIndex;
                                    fileName = Path.Combine(path, name + ".zvi");
                                }
                                ImageSubBlock subBlock = null;
                                try {
                                    Image2d sourceImage = reference.BiasReference;
                                    subBlock = new ImageSubBlock(pixelType, width, height);
                                    subBlock.Bounds.SetStart(ImageDimension.Z, 0);
                                    subBlock.Bounds.SetSize(ImageDimension.Z, 1);
                                    sourceImage.CopyPixelsToSubBlock(subBlock, Int32Rect.Empty);
                                    image.SubBlocks.Add(subBlock);
                                    
                                    sourceImage = reference.DarkReference;
                                    subBlock = new ImageSubBlock(pixelType, width, height);
                                    subBlock.Bounds.SetStart(ImageDimension.Z, 1);
                                    subBlock.Bounds.SetSize(ImageDimension.Z, 1);
                                    sourceImage.CopyPixelsToSubBlock(subBlock, Int32Rect.Empty);
                                    subBlock.DoMemoryOperation(new MemoryOperation(AccessReferenceMemory), pixelType, 0L, sourceImage.BufferSize, sourceImage.BufferSize, MemoryAccessFlags.Read);
                                    image.SubBlocks.Add(subBlock);

                                    if (reference.UseLinearGainReference) {
                                        sourceImage = reference.GainReference;
                                        subBlock = new ImageSubBlock(pixelType, width, height);
                                        subBlock.Bounds.SetStart(ImageDimension.Z, 2);
                                        subBlock.Bounds.SetSize(ImageDimension.Z, 1);
                                        sourceImage.CopyPixelsToSubBlock(subBlock, Int32Rect.Empty);
                                        image.SubBlocks.Add(subBlock);
                                    }
                                } catch (Exception) {
                                    document.Dispose();
                                    throw;
                                }
                                // The image is saved and closed first, then the calibration
                                // document is written as XML under the same base name and
                                // disposed.
                                image.SaveAs(fileName);
                                image.Close();
                                ++count;
                                string xmlName = Path.Combine(path, name  + ".xml");
                                document.SaveToXmlFile(document.DocumentType, xmlName);
                                document.Dispose();
                            }
                        }
                    }
                }
            }
            #endregion
            #region extract ShadingReference
            // Shading documents follow the same steps with a single plane and their own file
            // index.
            documents = CalibrationManager.Instance.GetDocumentCollection<ShadingReference>();
            documents.Update();
            fileIndex = 0;
            foreach (var info in documents.Calibrations) {
                var document = info.DocumentReference as ShadingReference;
                if (document != null) {
                    if (unfiltered || document.DeviceName.Contains(cameraFilter)) {
                        string deviceName = document.DeviceName;
                        if (deviceName.Contains("CydaVia")) {
                            log.WarnFormat("ExtractReferenceImages - can not extract calibration images for device {0}", deviceName);
                            continue;
                        }
                        if (document.DataBlock == null) {
                            log.WarnFormat("ExtractReferenceImages - no data to extract for device {0}", deviceName);
                            continue;
                        }
                        using (CameraShadingReference reference = new CameraShadingReference()) {
                            reference.LoadBinaryData(document.DataBlock);
                            if (reference.IsValid) {
                                int width = reference.ShadingReferenceImage.Width;
                                int height = reference.ShadingReferenceImage.Height;
                                PixelType pixelType = reference.ShadingReferenceImage.PixelType;
                                ImageDocument image = new ImageDocument(pixelType, width, height);
                                string name = deviceName + "_ShadingReference_" + fileIndex;
                                string fileName = Path.Combine(path, name + ".zvi");
                                while (File.Exists(fileName)) {
                                    ++fileIndex;
                                    name = deviceName + "_ShadingReference_" + fileIndex;
                                    fileName = Path.Combine(path, name + ".zvi");
                                }
                                ImageSubBlock subBlock = null;
                                try {
                                    Image2d sourceImage = reference.ShadingReferenceImage;
                                    subBlock = new ImageSubBlock(pixelType, width, height);
                                    subBlock.Bounds.SetStart(ImageDimension.Z, 0);
                                    subBlock.Bounds.SetSize(ImageDimension.Z, 1);
                                    sourceImage.CopyPixelsToSubBlock(subBlock, Int32Rect.Empty);
                                    image.SubBlocks.Add(subBlock);
                                } catch (Exception) {
                                    document.Dispose();
                                    throw;
                                }
                                image.SaveAs(fileName);
                                image.Close();
                                ++count;
                                string xmlName = Path.Combine(path, name + ".xml");
                                document.SaveToXmlFile(document.DocumentType, xmlName);
                                document.Dispose();
                            }
                        }
                    }
                }
            }
            #endregion
            // The count includes black and shading images together.
            log.InfoFormat("ExtractReferenceImages - extracted {0} image files", count);
        }

        /// <summary>
        /// Same camera search as TestCameraCallback, with a handler that throws. The camera's
        /// callback path therefore receives an exception whose message starts with "Warn:".
        /// </summary>
        private void TestCameraWarning(string cameraName) {
            bool foundCamera = false;
            IEnumerable<CameraManager> managers = CameraManagerCollection.Instance.GetCameraManagers();
            foreach (CameraManager manager in managers) {
                if (manager != null) {
                    List<int> cameras = manager.CameraIds;
                    if (cameras.Count > 0) {
                        for (int i = 0; i < cameras.Count; i++) {
                            int cameraId = cameras[i];
                            CameraType cameraType = manager.GetCameraType(cameraId);
                            if ((cameraType == CameraType.SingleCamera) || (cameraType == CameraType.Combined)) {
                                Camera camera = manager.GetCamera(cameraId);
                                if ((camera != null) && (camera.Name == cameraName)) {
                                    foundCamera = true;
                                    camera.CallbackEvent += new Camera.CallbackEventHandler(Camera_CallbackWarning);
                                    CameraParameterCollection parameters = new CameraParameterCollection();
                                    int taskId = camera.QueueCommand(CameraCommands.ExecuteCallbackCommandKey, parameters);
                                    camera.StartTask(taskId);
                                    manager.ReleaseCamera(cameraId);
                                    return;
                                } else {
                                    manager.ReleaseCamera(cameraId);
                                }
                            }
                        }
                    }
                }
            }

            if (!foundCamera) {
                log.WarnFormat("PerformCameraUnitTest - couldn't find {0} camera", cameraName);
            }
        }

        private void Camera_CallbackWarning(object sender, CameraParameterCollection parameters) {
            Camera camera = sender as Camera;
            // A new delegate for the same target and method compares equal, so this removes the
            // earlier subscription before throwing.
            camera.CallbackEvent -= new Camera.CallbackEventHandler(Camera_CallbackWarning);
            throw new Exception("Warn: TestCamera Test");
        }

        /// <summary>
        /// Logs the exposure time the callback received and unsubscribes, so each test call logs
        /// once.
        /// </summary>
        private void Camera_CallbackEvent(object sender, CameraParameterCollection parameters) {
            Camera camera = sender as Camera;
            if (parameters.HasExposureTime) {
                log.InfoFormat("camera_CallbackEvent - camera {0} exposure time is {1}", camera.UniqueName, parameters.Value("ExposureTime"));
            } else {
                log.WarnFormat("camera_CallbackEvent - camera {0} exposure time not defined", camera.UniqueName);
            }
            camera.CallbackEvent -= new Camera.CallbackEventHandler(Camera_CallbackEvent);
        }

        /// <summary>
        /// Benchmark on one snap image. It times copy variants, a look-up table, a color profile
        /// (color images only), six orientation changes, black and shading correction when valid,
        /// noise removal and unsharp masking. Results go to TimeImageProcessing.txt, and progress
        /// is reported in units of 36.
        /// </summary>
        private void TimeImageProcessing(CameraParameterCollection parameters) {
            const double scaleUp = 36.0;
            double runningTotal = 0;
            SetProgress(runningTotal, scaleUp);
            string path = GetCameraSpecificDocumentsPath() + @"\TimeImageProcessing.txt";
            if (File.Exists(path)) {
                File.Delete(path);
            }
            FileStream fileStream = File.Create(path);
            StreamWriter sw = new StreamWriter(fileStream);
            CameraImageStream cis = new CameraImageStream();
            // Uses the snap route, so the snap pointer advances and the exposure delay applies.
            GetNextSnapImage(cis, parameters);
            CameraImageStream processedImage = new CameraImageStream();
            processedImage.Image2d.Initialize(cis.Width, cis.Height, cis.PixelType);
            sw.WriteLine("Image {0}x{1} {2}", cis.Width, cis.Height, cis.PixelType.ToString());
            StopwatchTracer operationTimer = new StopwatchTracer();
            StopwatchTracer copyTimer = new StopwatchTracer();
            double elapsedTime;
            using (CameraImageData cameraImageData = cis.DataHandle) {
                int width = cis.Width;
                int height = cis.Height;
                int stride = cis.Stride;
                PixelType pixelType = cis.PixelType;
                ImageSubBlock image = new ImageSubBlock(pixelType, width, height);
                // Access to the sub-block is guarded by its mutex with a 500 ms wait, and the
                // mutex is released only when one was created.
                Mutex mutex = image.CreateAccessMutex();
                image.BeginAccess(mutex, TimeSpan.FromMilliseconds(500));
                int bufferSize = height * stride;
                for (int i = 0; i < 100; ++i) {
                    image.CopyPixelsFromBuffer(null, Int32Rect.Empty, cameraImageData.ImageData,
                        bufferSize, stride, pixelType, Int32Rect.Empty, Int32Rect.Empty, BoundsOrigin.Absolute);
                }
                if (mutex != null) {
                    image.EndAccess(mutex, true);
                }
                // Each result is the total milliseconds divided by the iteration count, giving the
                // time per operation.
                elapsedTime = copyTimer.ElapsedMilliseconds / 100.0;
                sw.WriteLine("Copy - ImageSubBlock.CopyPixelsFromBuffer performed in {0:F2}ms", elapsedTime);
            }
            using (ImageDataLock imageDataLock = new ImageDataLock(cis.Image2d, processedImage.Image2d)) {
                Copy2d copy2d = new Copy2d();
                copy2d.Input = cis.Image2d;
                copy2d.Output = processedImage.Image2d;
                copyTimer.Restart();
                for (int i = 0; i < 100; ++i) {
                    copy2d.Execute();
                }
                elapsedTime = copyTimer.ElapsedMilliseconds / 100.0;
                sw.WriteLine("Copy - full frame Copy2d.Execute performed in {0:F2}ms", elapsedTime);
            }
            using (ImageDataLock imageDataLock = new ImageDataLock(cis.Image2d, processedImage.Image2d)) {
                IntPtr sourceData = cis.Image2d.GetDataBuffer();
                IntPtr destinationData = processedImage.Image2d.GetDataBuffer();
                long imageBufferSize = cis.Image2d.BufferSize;
                // Runs 101 copies and restarts the timer after the first, so the division by 100
                // covers exactly the timed copies.
                for (int i = 0; i < 101; ++i) {
                    Zenlelio.Micro.Processing.Ipp.IppPrimitives.Copy(cis.PixelType, sourceData, cis.Stride,
                        destinationData, processedImage.Stride, cis.Width, cis.Height);
                    if (i == 0) { //discard first copy
                        copyTimer.Restart();
                    }
                }
                elapsedTime = copyTimer.ElapsedMilliseconds / 100.0;
                sw.WriteLine("Copy - full frame ippiCopy performed in {0:F2}ms", elapsedTime);
            }
            using (ImageDataLock imageDataLock = new ImageDataLock(cis.Image2d, processedImage.Image2d)) {
                IntPtr sourceData = cis.Image2d.GetDataBuffer();
                IntPtr destinationData = processedImage.Image2d.GetDataBuffer();
                int imageBufferSize = cis.Image2d.BufferSize;
                copyTimer.Restart();
                for (int i = 0; i < 100; ++i) {
                    NativeMethods.memcpy(destinationData, sourceData, imageBufferSize);
                }
                elapsedTime = copyTimer.ElapsedMilliseconds / 100.0;
                sw.WriteLine("Copy - full frame memcpy performed in {0:F2}ms", elapsedTime);
            }
            copyTimer.Restart();
            for (int i = 0; i < 100; ++i) {
                processedImage.InitializeFrom(cis.Image2d, cis.PixelType, parameters.ValidBits, false);
            }
            // Average cost of re-initializing processedImage. Later loops re-initialize on every
            // pass and subtract this value, for example 450 ms over 100 passes minus 1.5 ms gives
            // 3.0 ms.
            double zopyTime = copyTimer.ElapsedMilliseconds / 100.0;
            sw.WriteLine("Copy - CameraImageStream.InitializeFrom performed in {0:F2}ms", zopyTime);

            double copyProgress = 0.13;
            SetProgress(copyProgress, scaleUp);
            // A look-up table with gain 0.5 and offset 100 serves as a representative mapping.
            CameraLookUpTable cameraLut = new CameraLookUpTable();
            cameraLut.Gain = 0.5;
            cameraLut.Offset = 100;
            copyTimer.Restart();
            for (int i = 0; i < 100; ++i) {
                processedImage.InitializeFrom(cis.Image2d, cis.PixelType, parameters.ValidBits, false);
                processedImage.ApplyMappingTable(cameraLut.Table);
            }
            double lutTime = copyTimer.ElapsedMilliseconds / 100.0 - zopyTime;
            sw.WriteLine("LUT - CameraImageStream.ApplyMappingTable performed in {0:F2}ms", lutTime);
            runningTotal += copyProgress + 0.63;
            SetProgress(runningTotal, scaleUp);
            // Color profile timing runs only for three-component pixel types, converting sRGB to
            // sRGB.
            bool colorModeOn = PixelHelper.GetComponentCount(cis.PixelType) == 3;
            if (colorModeOn) {
                ColorManagement colorManagement = new ColorManagement();
                copyTimer.Restart();
                for (int i = 0; i < 100; ++i) {
                    processedImage.InitializeFrom(cis.Image2d, cis.PixelType, parameters.ValidBits, false);
                    colorManagement.ConvertToProfile(processedImage.Image2d, "*srgb", "*srgb");
                }
                lutTime = copyTimer.ElapsedMilliseconds / 100.0 - zopyTime;
                sw.WriteLine("ColorProfile - ColorManagement.ConvertToProfile performed in {0:F2}ms", lutTime);
            }
            runningTotal += copyProgress + 1.3;
            SetProgress(runningTotal, scaleUp);

            // processedImage is initialized once here. Each orientation call writes into it from
            // the unchanged source.
            ChangeOrientation2d changeOrientation = new ChangeOrientation2d();
            processedImage.InitializeFrom(cis.Image2d, cis.PixelType, parameters.ValidBits, false);
            copyTimer.Restart();
            for (int i = 0; i < 100; ++i) {
                changeOrientation.CurrentOrientation = ImageOrientation.Original;
                changeOrientation.NewOrientation = ImageOrientation.Flip;
                changeOrientation.Execute(cis.Image2d, processedImage.Image2d);
            }
            lutTime = copyTimer.ElapsedMilliseconds / 100.0;
            sw.WriteLine("Orientation - CameraImageStream.RealizeOrientation(FLIP) performed in {0:F2}ms", lutTime);
            copyTimer.Restart();
            for (int i = 0; i < 100; ++i) {
                changeOrientation.CurrentOrientation = ImageOrientation.Original;
                changeOrientation.NewOrientation = ImageOrientation.Reverse;
                changeOrientation.Execute(cis.Image2d, processedImage.Image2d);
            }
            lutTime = copyTimer.ElapsedMilliseconds / 100.0;
            sw.WriteLine("Orientation - CameraImageStream.RealizeOrientation(REVERSE) performed in {0:F2}ms", lutTime);
            copyTimer.Restart();
            for (int i = 0; i < 100; ++i) {
                changeOrientation.CurrentOrientation = ImageOrientation.Original;
                changeOrientation.NewOrientation = ImageOrientation.FlipReverse;
                changeOrientation.Execute(cis.Image2d, processedImage.Image2d);
            }
            lutTime = copyTimer.ElapsedMilliseconds / 100.0;
            sw.WriteLine("Orientation - CameraImageStream.RealizeOrientation(FLIPREVERSE) performed in {0:F2}ms", lutTime);
            copyTimer.Restart();
            for (int i = 0; i < 100; ++i) {
                changeOrientation.CurrentOrientation = ImageOrientation.Original;
                changeOrientation.NewOrientation = ImageOrientation.Rotate;
                changeOrientation.Execute(cis.Image2d, processedImage.Image2d);
            }
            lutTime = copyTimer.ElapsedMilliseconds / 100.0;
            sw.WriteLine("Orientation - CameraImageStream.RealizeOrientation(ROTATE) performed in {0:F2}ms", lutTime);
            copyTimer.Restart();
            for (int i = 0; i < 100; ++i) {
                changeOrientation.CurrentOrientation = ImageOrientation.Original;
                changeOrientation.NewOrientation = ImageOrientation.FlipReverseRotate;
                changeOrientation.Execute(cis.Image2d, processedImage.Image2d);
            }
            lutTime = copyTimer.ElapsedMilliseconds / 100.0;
            sw.WriteLine("Orientation - CameraImageStream.RealizeOrientation(FLIPREVERSEROTATE) performed in {0:F2}ms", lutTime);
            copyTimer.Restart();
            for (int i = 0; i < 100; ++i) {
                changeOrientation.CurrentOrientation = ImageOrientation.Original;
                changeOrientation.NewOrientation = ImageOrientation.ReverseRotate;
                changeOrientation.Execute(cis.Image2d, processedImage.Image2d);
            }
            lutTime = copyTimer.ElapsedMilliseconds / 100.0;
            sw.WriteLine("Orientation - CameraImageStream.RealizeOrientation(REVERSEROTATE) performed in {0:F2}ms", lutTime);
            runningTotal += 4.03;
            SetProgress(runningTotal, scaleUp);

            // The correction frame and binning come from a geometry built from the current max
            // frame and orientations. Corrections apply to the geometry's camera frame.
            CameraGeometry cameraGeometry = new CameraGeometry((int)parameters.MaxFrame.Width, (int)parameters.MaxFrame.Height, parameters.ImageOrientation);
            cameraGeometry.CameraOrientation = parameters.CameraOrientation;
            cameraGeometry.ImageOrientation = parameters.ImageOrientation;
            var frame = NativeMethods.RECT.FromRect(cameraGeometry.CameraFrame);
            int width1 = (int)cameraGeometry.CameraBinning.Width;
            int height1 = (int)cameraGeometry.CameraBinning.Height;

            if (BlackReference.IsValid) {
                BlackReferenceError blackReferenceError = BlackReference.SetCorrectionFrame(frame.Int32Rect(), width1, height1);
                if (blackReferenceError != BlackReferenceError.Success) {
                    sw.WriteLine("BlackReference - SetCorrectionFrame returned error {0}", blackReferenceError.ToString());
                } else {
                    sw.WriteLine("BlackReference - detected {0} bad pixels", BlackReference.BadPixelCount);
                    // Runs 101 corrections. A failure logs its error code and stops the loop.
                    for (int i = 0; i < 101; ++i) {
                        processedImage.InitializeFrom(cis.Image2d, cis.PixelType, parameters.ValidBits, false);
                        // The linear gain value is passed only when gain exists and is enabled.
                        if(parameters.HasLinearGain && parameters.IsLinearGainEnabled) {
                            blackReferenceError = BlackReference.CorrectImage(processedImage, parameters.ExposureTime, parameters.LinearGain);
                        } else {
                            blackReferenceError = BlackReference.CorrectImage(processedImage, parameters.ExposureTime);
                        }
                        if (blackReferenceError != BlackReferenceError.Success) {
                            sw.WriteLine("BlackReference - CorrectImage returned error {0}", blackReferenceError.ToString());
                            break;
                        } else if(i == 0) { //dump first time through
                            copyTimer.Restart();
                        }
                    }
                    lutTime = copyTimer.ElapsedMilliseconds / 100.0 - zopyTime;
                    sw.WriteLine("BlackReference - bad pixel and reference correction performed in {0:F2}ms", lutTime);
                }
            }
            runningTotal += copyProgress + 1.31;
            SetProgress(runningTotal, scaleUp);
            if (ShadingReference.IsValid) {
                ShadingReferenceError shadingReferenceError = ShadingReference.SetCorrectionFrame(frame.Int32Rect(), width1, height1);
                if (shadingReferenceError != ShadingReferenceError.Success) {
                    sw.WriteLine("ShadingReference - SetCorrectionFrame returned error {0}", shadingReferenceError.ToString());
                } else {
                    for (int i = 0; i < 101; ++i) {
                        processedImage.InitializeFrom(cis.Image2d, cis.PixelType, parameters.ValidBits, false);
                        shadingReferenceError = ShadingReference.CorrectImage(processedImage);
                        if (shadingReferenceError != ShadingReferenceError.Success) {
                            sw.WriteLine("ShadingReference - CorrectImage returned error {0}", shadingReferenceError.ToString());
                            break;
                        } else if (i == 0) { //dump first time through
                            copyTimer.Restart();
                        }
                    }
                    lutTime = copyTimer.ElapsedMilliseconds / 100.0 - zopyTime;
                    sw.WriteLine("ShadingReference - reference correction performed in {0:F2}ms", lutTime);
                }
            }
            runningTotal += copyProgress + 2.79;
            SetProgress(runningTotal, scaleUp);

            // Noise removal and unsharp masking run 10 times each and divide by 10 instead of 100.
            RemoveNoise2d removeNoise2d = new RemoveNoise2d();
            copyTimer.Restart();
            for (int i = 0; i < 10; ++i) {
                processedImage.InitializeFrom(cis.Image2d, cis.PixelType, parameters.ValidBits, false);
                removeNoise2d.Input = processedImage.Image2d;
                removeNoise2d.Execute();
            }
            lutTime = copyTimer.ElapsedMilliseconds / 10.0 - zopyTime;
            sw.WriteLine("RemoveNoise - noise removal performed in {0:F2}ms", lutTime);
            runningTotal += copyProgress + 14.5;
            SetProgress(runningTotal, scaleUp);

            UnsharpMask2d unsharpImage = new UnsharpMask2d();
            unsharpImage.ValidBits = parameters.ValidBits;
            // Sharpening works in place, with input and output both set to processedImage.
            unsharpImage.PerformInPlace = true;
            copyTimer.Restart();
            for (int i = 0; i < 10; ++i) {
                processedImage.InitializeFrom(cis.Image2d, cis.PixelType, parameters.ValidBits, false);
                unsharpImage.Input = processedImage.Image2d;
                unsharpImage.Output = processedImage.Image2d;
                unsharpImage.Execute();
            }
            lutTime = copyTimer.ElapsedMilliseconds / 10.0 - zopyTime;
            sw.WriteLine("UnsharpMask - sharpen performed in {0:F2}ms", lutTime);
            SetProgress(scaleUp, scaleUp);
            sw.WriteLine("Done - timing test performed in {0}s", (int)operationTimer.Elapsed.TotalSeconds);
            sw.Close();
        }

        #region Perform functions
        /// <summary>
        /// Runs the function selected in PerformFunction during validation. Long-running functions
        /// start background threads, and the others run on the validating thread.
        /// </summary>
        private void PerformFunction(CameraParameterCollection parameters) {
            string cameraName = String.Empty;
            int functionValue = PropertyConverter.GetInt32FromString(parameters.Value(PerformFunctionParameterKey), (int)CameraFunction.None);
            try {
                switch ((CameraFunction)functionValue) {
                // Returning here still passes through the finally block, which writes "0".
                case CameraFunction.None: return;
                case CameraFunction.ResetImagePointers:
                    // Both pointers restart, so the next snap and live frames come from the first
                    // list entries.
                    nextSnapImage = 0;
                    nextLiveImage = 0;
                    break;
                case CameraFunction.LoadProcessingGraph: {
                    // Loads UserRawProcessingGraph.xml from the camera documents folder.
                    string path = GetCameraSpecificDocumentsPath() + @"\UserRawProcessingGraph.xml";
                    LoadProcessingGraph(path);
                    break;
                }
                case CameraFunction.SaveCameraNames:
                    SaveCameraNames();
                    break;
                case CameraFunction.SaveCameraStates:
                    StartCameraStateThread();
                    break;
                case CameraFunction.StartStressTest: 
                    // Ignored when UnitTestCamera is empty. FindFirstCamera matches the name by
                    // prefix.
                    cameraName = parameters.Value(UnitTestCameraParameterKey);
                    if(cameraName != String.Empty){
                        StartStressTestThread(cameraName);
                    }
                    break;
                case CameraFunction.StopStressTest:
                    StopStressTestThread();
                    break;
                case CameraFunction.CameraFrameTest:
                    StartFrameTestThread();
                    break;
                case CameraFunction.SaveDefaultParameters: {
                    // Saves a collection created from the standard parameter definitions alone,
                    // under the name "DefaultParameters".
                    CameraParameterCollection initialParameters = new CameraParameterCollection();
                    CameraParameterCollection.CreateStandardParameters(initialParameters);
                    SaveCameraParameters(initialParameters, "DefaultParameters");
                    break;
                }
                case CameraFunction.TimingImageProcessing:
                    TimeImageProcessing(parameters);
                    break;
                case CameraFunction.PerformUnitTest: 
                    cameraName = parameters.Value(UnitTestCameraParameterKey);
                    if (cameraName != String.Empty) {
                        int testIndex = PropertyConverter.GetInt32FromString(parameters.Value(UnitTestIndexParameterKey), 0);
                        PerformCameraUnitTest(cameraName, testIndex);
                    }
                    break;
                case CameraFunction.PauseCamera:
                    cameraName = parameters.Value(UnitTestCameraParameterKey);
                    if (cameraName != String.Empty) {
                        // UnitTestIndex is reused as the pause length in seconds.
                        int time = PropertyConverter.GetInt32FromString(parameters.Value(UnitTestIndexParameterKey), 0);
                        StartPauseCameraThread(cameraName, time);
                    }
                    break;
                case CameraFunction.TestCameraCallback:
                    cameraName = parameters.Value(UnitTestCameraParameterKey);
                    if (cameraName != String.Empty) {
                        TestCameraCallback(cameraName); 
                    }
                    break;
                case CameraFunction.TestCameraWarning:
                    cameraName = parameters.Value(UnitTestCameraParameterKey);
                    if (cameraName != String.Empty) {
                        TestCameraWarning(cameraName);
                    }
                    break;
                case CameraFunction.ExtractReferenceImages:
                    cameraName = parameters.Value(UnitTestCameraParameterKey);
                    // The UnitTestCamera text is used here as the device filter, for example "*"
                    // for all devices.
                    if (cameraName != String.Empty) {
                        ExtractReferenceImages(cameraName);
                    }
                    break;
                }
            } finally {
                // Resets the selection even when the function throws. The exception then
                // propagates to the validation caller.
                parameters.SetValue(PerformFunctionParameterKey, "0");
            }
        }
        #endregion

        /// <summary>
        /// Loads the camera parameters from the initialization settings file
        /// </summary>
        /// <param name="parameters">current parameters</param>
        private void LoadInitializationSettingsFile(CameraParameterCollection parameters) {
            // The settings file holds CameraParameter or CameraOption elements, each with Name and
            // Value attributes, for example <CameraParameter Name="ImageMode" Value="2"/> to
            // select TestDisplay. Other elements, and elements without attributes, are ignored.
            if (File.Exists(initializationSettingsFile)) {
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are rejected and no resolver is set, so the reader never loads external
                // entities or DTDs.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                XDocument document;
                using (XmlReader reader = XmlReader.Create(initializationSettingsFile, settings)) {
                    document = XDocument.Load(reader);
                }
                XStorage root = new XStorage(document.Root);
                foreach (IXStorage storage in root.GetElements(/*prefix name*/null)) {
                    if (storage.HasAttributes) {
                        if (storage.Name == "CameraParameter") {
                            string name = storage.GetAttributeValue("Name", string.Empty);
                            string value = storage.GetAttributeValue("Value", string.Empty);
                            // Unknown names are made available before their value is set, so the
                            // file can add parameters as well as override them.
                            if (!parameters.HasParameter(name)) {
                                parameters.SetAvailable(name, true);
                            }
                            parameters.SetValue(name, value);
                        } else if (storage.Name == "CameraOption") {
                            // Camera options go into their own collection and never reach the
                            // camera parameters.
                            string name = storage.GetAttributeValue("Name", string.Empty);
                            string value = storage.GetAttributeValue("Value", string.Empty);
                            if (!cameraOptions.HasParameter(name)) {
                                cameraOptions.SetAvailable(name, true);
                            }
                            cameraOptions.SetValue(name, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// validate geometry
        /// </summary>
        /// <param name="parameters">initial camera parameters</param>
        private void ValidateGeometry(CameraParameterCollection parameters) {
            // An invalid orientation is logged and replaced by Original.
            if (!ImageOrientationHelper.IsImageOrientationValid(parameters.ImageOrientation)) {
                log.ErrorFormat("{0}.ValidateGeometry - invalid image orientation {1}, set to Original", UniqueName, (uint)cameraGeometry.ImageOrientation);
                parameters.ImageOrientation = ImageOrientation.Original;
            }
			// The orientation is applied to the geometry only when both the frame and the
			// orientation values are new.
			bool adjustGeometry = IsParameterValueNew(parameters, CameraParameterCollection.FrameParameterKey) && IsParameterValueNew(parameters, CameraParameterCollection.ImageOrientationParameterKey);
            if (adjustGeometry) {
                cameraGeometry.ImageOrientation = parameters.ImageOrientation;
            }
            Rect maxFrame = cameraGeometry.ImageMaxFrame;
			// validate the current frame
			if (parameters.Frame == Rect.Empty) {
				// An empty frame takes the geometry's current image frame.
				parameters.Frame = cameraGeometry.ImageFrame;
			}

			Rect frame = parameters.Frame;
			// Rounds to whole pixels with (int)(v + 0.5), for example 10.4 becomes 10 and 10.5
			// becomes 11. Negative values move toward zero, for example -1.5 becomes -1.
			frame.X = (int)(frame.X + 0.5);
			frame.Y = (int)(frame.Y + 0.5);
			frame.Width = (int)(frame.Width + 0.5);
			frame.Height = (int)(frame.Height + 0.5);
			// Frames are clipped to the max frame. An empty or zero-sized result becomes the max
			// frame. For example, {10000,10000,1,1} on a 1024x1024 sensor becomes 1024x1024, and
			// {0,0,10000,10000} is clipped to the same size.
			if (frame != Rect.Empty) {
				frame.Intersect(maxFrame);
				if (frame.IsEmpty || (frame.Width == 0.0) || (frame.Height == 0.0)) {
					frame = maxFrame;
                    log.DebugFormat("{0}.ValidateGeometry - invalid frame replaced with {1}", UniqueName, frame.ToString());
                }
			}
            // A copy of the geometry converts the image frame into a camera frame. The live
            // geometry then takes that camera frame, so Frame reflects what the geometry accepted.
            CameraGeometry testGeometry = new CameraGeometry(cameraGeometry);
            testGeometry.ImageFrame = frame;
            Rect validatedFrame = testGeometry.CameraFrame;
            cameraGeometry.CameraFrame = validatedFrame;
            cameraGeometry.CameraOrientation = parameters.CameraOrientation;
            cameraGeometry.ImageOrientation = parameters.ImageOrientation;
            parameters.Frame = cameraGeometry.ImageFrame;
            // Max frame, max image frame and max live frame are all set to the same rectangle.
            parameters.MaxFrame = cameraGeometry.ImageMaxFrame;
            parameters.MaxImageFrame = parameters.MaxFrame;
            parameters.MaxLiveImageFrame = parameters.MaxImageFrame;
            // A non-empty auto-exposure frame is passed through the geometry's sub-frame and
            // written back. Its default becomes the max frame.
            if (parameters.AutoExposureFrame != Rect.Empty) {
				cameraGeometry.ImageSubFrame = parameters.AutoExposureFrame;
                parameters.AutoExposureFrame = cameraGeometry.ImageSubFrame;
                parameters.SetDefaultValue(CameraParameterCollection.AutoExposureFrameParameterKey, PropertyConverter.GetInvariantStringFromRect(cameraGeometry.ImageMaxFrame));
            }
            // Caches the final Frame and ImageOrientation values.
            CacheParameter(CameraParameterCollection.FrameParameterKey, PropertyConverter.GetInvariantStringFromRect(parameters.Frame));
            CacheParameter(CameraParameterCollection.ImageOrientationParameterKey, PropertyConverter.GetInvariantStringFromInt32((int)parameters.ImageOrientation));
        }

        private void SetResolutionParameter(CameraParameterCollection parameters) {
            // Synthetic modes get the seven fixed sizes and an enabled Resolution. File modes get
            // one entry with the first snap image size, rebuilt only while snapInfo.ResetFrame is
            // set. SetDerivedParameters calls this method before it clears that flag.
            CameraItemCollection resolutions = new CameraItemCollection();
            switch ((ImageMode)imageMode) {
            case ImageMode.TestDisplay:
            case ImageMode.TestImage:
            case ImageMode.SolidRamp:
                validCameraFrames = new Int32Rect[7];
                resolutions.Add(new CameraItem(0, "256x256"));
                validCameraFrames[0] = new Int32Rect(0, 0, 256, 256);
                resolutions.Add(new CameraItem(1, "512x512"));
                validCameraFrames[1] = new Int32Rect(0, 0, 512, 512);
                resolutions.Add(new CameraItem(2, "800x600"));
                validCameraFrames[2] = new Int32Rect(0, 0, 800, 600);
                resolutions.Add(new CameraItem(3, "1024x768"));
                validCameraFrames[3] = new Int32Rect(0, 0, 1024, 768);
                resolutions.Add(new CameraItem(4, "1024x1024"));
                validCameraFrames[4] = new Int32Rect(0, 0, 1024, 1024);
                resolutions.Add(new CameraItem(5, "1600x1200"));
                validCameraFrames[5] = new Int32Rect(0, 0, 1600, 1200);
                resolutions.Add(new CameraItem(6, "2048x2048"));
                validCameraFrames[6] = new Int32Rect(0, 0, 2048, 2048);
                parameters.ResolutionItems = resolutions;
                parameters.IsResolutionEnabled = true;
                break;
            default:
                // Without ResetFrame the list from the last reload stays in place.
                if (snapInfo.ResetFrame) {
                    validCameraFrames = new Int32Rect[1];
                    int width = snapInfo.Width;
                    int height = snapInfo.Height;
                    string size = string.Format("{0}x{1}", width, height);
                    resolutions.Add(new CameraItem(0, size));
                    validCameraFrames[0] = new Int32Rect(0, 0, width, height);
                    parameters.ResolutionItems = resolutions;
                }
                parameters.IsResolutionEnabled = false;
                break;
            }
            ValidateListParameter(parameters, CameraParameterCollection.ResolutionParameterKey);
        }

        /// <summary>
        /// Derives every value that depends on image mode, loaded images and user choices: debug
        /// flags, resolution, bit depth, pixel types, geometry, pixel range and byte sizes.
        /// ValidateParameters calls it on every validation.
        /// </summary>
        private void SetDerivedParameters(CameraParameterCollection parameters) {
            bool isColor = false;
            bool newSize = false;
            bool liveValid = false;
            Int32Rect frame = Int32Rect.Empty;

            deliverReferenceData = PropertyConverter.GetBooleanFromString(parameters.Value(DeliverReferenceDataParameterKey), false);
            bool displayEventsOn = PropertyConverter.GetBooleanFromString(parameters.Value(LogCameraEventsParameterKey), false);
            // Registration changes only when the flag changes, and the counter restarts when
            // logging is switched on.
            if (displayEventsOn != displayEvents) {
                if (displayEventsOn) {
                    eventCounter = 0;
                    AddEventListener(null, this);
                } else {
                    RemoveEventListener(null, this);
                }
                displayEvents = displayEventsOn;
            }
            bool displayCurrentOn = PropertyConverter.GetBooleanFromString(parameters.Value(DisplayCurrentImageParameterKey), false);
            // Switching the display off clears CurrentImage.
            if (displayCurrentOn != displayCurrentImage) {
                displayCurrentImage = displayCurrentOn;
                if (!displayCurrentOn) {
                    parameters.SetValue(CurrentImageParameterKey, String.Empty);
                }
            }
            // The current sensor size is compared below with the selected resolution to detect a
            // size change. SetResolutionParameter runs before that comparison.
            Int32Rect maxFrame = cameraGeometry.CameraMaxFrame.FromRect();
            bool useExposureTime = PropertyConverter.GetBooleanFromString(parameters.Value(TestCamDriver.SimulateExposureParameterKey), false);
            //Parameters relevant for all cases
            //Set Resolution parameter
            SetResolutionParameter(parameters);
            //Parameters relevant for specific image modes
            switch ((ImageMode)imageMode) {
            // SolidRamp and TestDisplay read bit depth from the parameter, defaulting to 8, and
            // use Gray16 above 8 bits, for example 12 bits gives Gray16. A size change resets the
            // bar position and rebuilds the geometry.
            case ImageMode.SolidRamp:
                parameters.IsColorModeEnabled = false;
                parameters.SetReadonly(CameraParameterCollection.ColorModeParameterKey, true);
                parameters.SetEnabled(CameraBitDepthParameterKey, true);
                parameters.ValidBits = PropertyConverter.GetInt32FromString(parameters.Value(CameraBitDepthParameterKey), 8);
                parameters.CameraPixelType = (parameters.ValidBits > 8) ? PixelType.Gray16 : PixelType.Gray8;
                // Resolution indexes validCameraFrames, so it must lie between 0 and the last
                // entry of the rebuilt list.
                frame = validCameraFrames[parameters.Resolution];
                if (maxFrame != frame) {
                    positionX = positionY = 0;
                    newSize = true;
                }
                parameters.IsExposureTimeEnabled = false;
                parameters.SetEnabled(SimulateExposureParameterKey, false);
                parameters.SetEnabled(CameraParameterCollection.CameraBiasParameterKey, false);
                parameters.SetEnabled(TestImageModeParameterKey, false);
                break;
            case ImageMode.TestDisplay:
                parameters.IsColorModeEnabled = false;
                parameters.SetReadonly(CameraParameterCollection.ColorModeParameterKey, true);
                parameters.SetEnabled(CameraBitDepthParameterKey, true);
                parameters.ValidBits = PropertyConverter.GetInt32FromString(parameters.Value(CameraBitDepthParameterKey), 8);
                parameters.CameraPixelType = (parameters.ValidBits > 8) ? PixelType.Gray16 : PixelType.Gray8;
                frame = validCameraFrames[parameters.Resolution];
                if (maxFrame != frame) {
                    positionX = positionY = 0;
                    newSize = true;
                }
                // Only TestDisplay enables exposure among the synthetic modes, because its bar
                // brightness scales with exposure.
                parameters.IsExposureTimeEnabled = true;
                parameters.SetEnabled(SimulateExposureParameterKey, false);
                parameters.SetEnabled(CameraParameterCollection.CameraBiasParameterKey, false);
                parameters.SetEnabled(TestImageModeParameterKey, false);
                break;
            case ImageMode.TestImage:
                parameters.IsColorModeEnabled = true;
                parameters.SetReadonly(CameraParameterCollection.ColorModeParameterKey, false);
                // TestImage uses RGB only when RGB color is selected. The default is 16 bits, and
                // the pixel type is Color48 or Gray16.
                isColor = (parameters.ColorMode == CameraParameterCollection.RGBColorMode);
                parameters.SetEnabled(CameraBitDepthParameterKey, true);
                parameters.ValidBits = PropertyConverter.GetInt32FromString(parameters.Value(CameraBitDepthParameterKey), 16);
                parameters.CameraPixelType = isColor ? PixelType.Bgr48 : PixelType.Gray16;
                frame = validCameraFrames[parameters.Resolution];
                int testMode = PropertyConverter.GetInt32FromString(parameters.Value(TestImageModeParameterKey), (int)TestImageGenerator.CameraTestImageMode.Dynamic);
                if ((testImageGenerator == null) || (frame != maxFrame) || (testMode != testImageMode)) {
                    testImageGenerator = new TestImageGenerator(frame.Width, frame.Height, testMode);
                    testImageMode = testMode;
                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                        log.DebugFormat("SetDerivedParameters - new TestImageGenerator {0}x{1} mode {2}", frame.Width, frame.Height, testMode);
                    }
                    newSize = true;
                }
                // The generator receives 1 << ValidBits as its maximum, for example 4096 for 12
                // bits.
                testImageGenerator.MaxValue = 1 << parameters.ValidBits;
                parameters.IsExposureTimeEnabled = true;
                parameters.SetEnabled(SimulateExposureParameterKey, false);
                parameters.SetEnabled(CameraParameterCollection.CameraBiasParameterKey, false);
                parameters.SetEnabled(TestImageModeParameterKey, true);
                break;
            default:
                parameters.IsColorModeEnabled = false;
                parameters.SetReadonly(CameraParameterCollection.ColorModeParameterKey, true);
                // File modes take color, pixel type and bits from the first snap image. Above 8
                // bits the chosen depth may change but never drops below 10, for example a choice
                // of 8 on a 12-bit file gives 10.
                isColor = PixelHelper.GetComponentCount(snapInfo.PixelType) == 3;
                parameters.ValidBits = snapInfo.Bits;
                if (snapInfo.Bits > 8) {
                    int bits = PropertyConverter.GetInt32FromString(parameters.Value(TestCamDriver.CameraBitDepthParameterKey), snapInfo.Bits);
                    parameters.ValidBits = Math.Max(10, bits);
                    parameters.SetEnabled(TestCamDriver.CameraBitDepthParameterKey, true);
                } else {
                    parameters.SetEnabled(TestCamDriver.CameraBitDepthParameterKey, false);
                }
                parameters.CameraPixelType = snapInfo.PixelType;
                // ResetFrame is consumed here, so only the first validation after a reload resizes
                // the geometry to the image size.
                if (snapInfo.ResetFrame) {
                    frame = new Int32Rect(0, 0, snapInfo.Width, snapInfo.Height);
                    newSize = true;
                    snapInfo.ResetFrame = false;
                }
                // Exposure and camera bias are enabled only while exposure simulation is on.
                parameters.IsExposureTimeEnabled = useExposureTime;
                liveValid = liveInfo.IsValid;
                parameters.SetEnabled(SimulateExposureParameterKey, true);
                parameters.SetEnabled(CameraParameterCollection.CameraBiasParameterKey, useExposureTime);
                parameters.SetEnabled(TestImageModeParameterKey, false);
                break;
            }
            // A new geometry takes the new size and the current image orientation.
            if (newSize) {
                cameraGeometry = new CameraGeometry(frame.Width, frame.Height);
                cameraGeometry.ImageOrientation = parameters.ImageOrientation;
                parameters.IsFrameEnabled = true;
            }
            //may need to adjust frames;
            ValidateGeometry(parameters);
            // ValidateGeometry has just run. Live values are taken from the camera values before
            // any HDR adjustment below.
            parameters.LiveImagePixelType = parameters.CameraPixelType;
            parameters.LiveValidBits = parameters.ValidBits;
            
            //Parameters always written
            if ((parameters.HasSnapMode) && ((SnapMode)(parameters.SnapMode) == SnapMode.HDR)) {
                // HDR snap mode delivers 32-bit gray, or 64-bit for color, and raises ValidBits by
                // HDRBits, for example 12 + 2 = 14. LiveValidBits stays at 12.
                parameters.ImagePixelType = isColor ? PixelType.Gray64 : PixelType.Gray32;
                parameters.ValidBits += parameters.HDRBits;
            } else {
                parameters.ImagePixelType = parameters.CameraPixelType;
            }
            // The bit depth parameter receives the live bits, so the HDR increase is not written
            // back into it.
            parameters.SetValue(CameraBitDepthParameterKey, PropertyConverter.GetInvariantStringFromInt32(parameters.LiveValidBits));
            parameters.IsAutoExposureEnabled = parameters.IsExposureTimeEnabled;
            parameters.IsAdjustEnabled = parameters.IsExposureTimeEnabled;
            // ColorMode follows the image pixel type: one component gives BW, anything else gives
            // RGB.
            parameters.ColorMode = PixelHelper.GetComponentCount(parameters.ImagePixelType) == 1? CameraParameterCollection.BWColorMode : CameraParameterCollection.RGBColorMode;
            parameters.SetAvailable(CameraParameterCollection.CameraPixelAccuracyParameterKey, true);
            // Accuracy is 1 / 2^bits and the maximum is 2^bits - 1, for example 1/4096 and 4095
            // for 12 bits.
            parameters.CameraPixelAccuracy = parameters.ImagePixelAccuracy = 1.0 / (1 << parameters.ValidBits);
            parameters.SetAvailable(CameraParameterCollection.CameraPixelMaximumParameterKey, true);
            parameters.CameraPixelMaximum = (1 << parameters.ValidBits) - 1;
            parameters.SetAvailable(CameraParameterCollection.CameraPixelMinimumParameterKey, true);
            parameters.CameraPixelMinimum = 0;
            currentMaxValue = (1 << parameters.LiveValidBits) - 1;
            parameters.ImageFrame = parameters.Frame;
            // ImageByteSize is frame width * height * bytes per pixel, for example 1024 * 1024 * 2
            // = 2,097,152 for Gray16. Sequence buffers are sized from it.
            parameters.ImageByteSize = (int)(parameters.Frame.Width * parameters.Frame.Height * PixelHelper.GetBytesPerPixel(parameters.ImagePixelType));
            parameters.ImagePixelDistances = parameters.CameraPixelDistances;
            // A valid live folder supplies its own frame, bits, pixel type and byte size.
            // Otherwise live values mirror the snap frame.
            if (liveValid) {
                parameters.LiveImageFrame = new Rect(0, 0, liveInfo.Width, liveInfo.Height);
                parameters.LiveValidBits = liveInfo.Bits;
                parameters.LiveImagePixelType = liveInfo.PixelType;
                parameters.LiveImageByteSize = liveInfo.Width * liveInfo.Height * PixelHelper.GetBytesPerPixel(liveInfo.PixelType);
                parameters.LiveImagePixelDistances = parameters.ImagePixelDistances;
                parameters.LiveImagePixelAccuracy = 1.0 / (1 << liveInfo.Bits);
            } else {
                parameters.LiveImageFrame = parameters.Frame;
                parameters.LiveImageByteSize = (int)(parameters.Frame.Width * parameters.Frame.Height * PixelHelper.GetBytesPerPixel(parameters.LiveImagePixelType));
                parameters.LiveImagePixelDistances = parameters.ImagePixelDistances;
                parameters.LiveImagePixelAccuracy = parameters.ImagePixelAccuracy;
            }
        }

        private void OnLoadImages(CameraParameterCollection parameters) {
            // Clears CurrentImage and the bias means before loading, so nothing from the previous
            // folder survives.
            parameters.SetValue(CurrentImageParameterKey, string.Empty);
            grayBias = redBias = greenBias = blueBias = 0.0;
            switch ((ImageMode)imageMode) {
            // TestDisplay resets exposure to 20 ms and then scans the folder exactly as the file
            // modes do.
            case ImageMode.TestDisplay:
                parameters.ExposureTime = 20;
                goto case ImageMode.LoadFiles;
            case ImageMode.PreLoadFiles:
            case ImageMode.LoadFiles: {
                    // Disposes earlier images and resets the loading flags before scanning.
                    DeleteImages();
                    firstSnap = true;
                    firstLive = true;
                    snapInfo.IsValid = false;
                    liveInfo.IsValid = false;
                    // Snap files come from a SnapImages subfolder when it exists, and from the
                    // image path itself otherwise. A LiveImages subfolder enables separate live
                    // images.
                    string snapPath = imagePath + @"\SnapImages";
                    bool hasSnapFolder = Directory.Exists(snapPath);
                    string livePath = imagePath + @"\LiveImages";
                    useLivePath = Directory.Exists(livePath);
                    string filePath = hasSnapFolder ? snapPath : imagePath;
                    // A missing folder switches the mode to TestImage and writes that back to the
                    // parameter.
                    if (!Directory.Exists(filePath)) {
                        log.ErrorFormat("OnLoadImages - snap image path {0} does not exist, image mode reset to TestImage", filePath);
                        imageMode = (int)ImageMode.TestImage;
                        parameters.SetValue(ImageModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(imageMode));
                        return;
                    }
                    ImageDocument document = new ImageDocument();
                    IEnumerable<string> files = Directory.EnumerateFiles(filePath);
                    foreach (string file in files) {
                        if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                            log.InfoFormat("OnLoadImages - processing file {0}", file);
                        }
                        // Classification checks the full path returned by EnumerateFiles for
                        // "Bias", "Dark" or "Shading". Only the first decodable file of each kind
                        // is kept, because of the null checks.
                        if (file.Contains("Bias") && (biasImage == null)) {
                            CameraImageStream bias = new CameraImageStream();
                            if (LoadCameraImageStream(bias, file)) {
                                if (imageMode == (int)ImageMode.PreLoadFiles) {
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - loaded bias image ({0}x{1}) from file {2}",
                                            bias.Width, bias.Height, file);
                                    }
                                    // PreLoadFiles keeps the decoded stream. The other modes keep
                                    // only the path after checking that the file decodes.
                                    biasImage = bias;
                                } else {
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - bias image ({0}x{1}) read from file {2}",
                                            bias.Width, bias.Height, file);
                                    }
                                    biasImage = file;
                                }
                            }
                        } else if (file.Contains("Dark") && (darkImage == null)) {
                            CameraImageStream dark = new CameraImageStream();
                            if (LoadCameraImageStream(dark, file)) {
                                if (imageMode == (int)ImageMode.PreLoadFiles) {
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - loaded dark image ({0}x{1}) from file {2}",
                                            dark.Width, dark.Height, file);
                                    }
                                    darkImage = dark;
                                } else {
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - dark image ({0}x{1}) read from file {2}",
                                            dark.Width, dark.Height, file);
                                    }
                                    darkImage = file;
                                }
                            }
                        } else if (file.Contains("Shading") && (shadingImage == null)) {
                            CameraImageStream shading = new CameraImageStream();
                            if (LoadCameraImageStream(shading, file)) {
                                if (imageMode == (int)ImageMode.PreLoadFiles) {
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - loaded shading image ({0}x{1}) from file {2}",
                                            shading.Width, shading.Height, file);
                                    }
                                    shadingImage = shading;
                                } else {
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - shading image ({0}x{1}) read from file {2}",
                                            shading.Width, shading.Height, file);
                                    }
                                    shadingImage = file;
                                }
                            }
                        } else {
                            // Every other file becomes a snap image. PreLoadFiles keeps each
                            // decoded stream with its file name. The other modes keep each path
                            // that ImageDocument can open and decode only the first to verify it.
                            CameraImageStream nextImage = new CameraImageStream();
                            if (imageMode == (int)ImageMode.PreLoadFiles) {
                                if (LoadCameraImageStream(nextImage, file)) {
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - loaded snap image ({0}x{1}) from file {2}",
                                            nextImage.Width, nextImage.Height, file);
                                    }
                                    snapImages.Add(nextImage);
                                    snapFiles.Add(Path.GetFileName(file));
                                }
                            } else if (document.CanOpen(file)) {
                                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                    log.InfoFormat("OnLoadImages - snap image[{0}] expected in file {1}", snapImages.Count, file);
                                }
                                snapImages.Add(file);
                                if (firstSnap && LoadCameraImageStream(nextImage, file)) {
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - loaded first snap image ({0}x{1}) from file {2}",
                                            nextImage.Width, nextImage.Height, file);
                                    }
                                    firstSnap = false;
                                }
                            } else {
                                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                    log.InfoFormat("OnLoadImages - ignoring non-image snap file {0}", file);
                                }
                            }
                        }
                    }
                    // A folder with no usable snap image switches the mode to TestImage.
                    if (snapImages.Count < 1) {
                        log.Error("OnLoadImages - no snap files loaded, image mode reset to TestImage");
                        imageMode = (int)ImageMode.TestImage;
						parameters.SetValue(ImageModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(imageMode));
						return;
                    }

                    //Load snap image to get metadata
                    if (imageMode == (int)ImageMode.PreLoadFiles) {
                        CameraImageStream firstImage = snapImages[0] as CameraImageStream;
                        // For deeper files, significant bits are guessed from the maximum pixel
                        // value: up to 1023 gives 10, up to 4095 gives 12, up to 16383 gives 14,
                        // and anything larger keeps the file's bits. For example, a 16-bit file
                        // peaking at 3000 gives 12.
                        int bits = firstImage.ValidBits;
                        if (bits > 8) {
                            int minValue = 0, maxValue = 0;
                            firstImage.GetMinMax(ref minValue, ref maxValue, false);
                            if (maxValue <= 1023) {
                                bits = 10;
                            } else if (maxValue <= 4095) {
                                bits = 12;
                            } else if (maxValue <= 16383) {
                                bits = 14;
                            }
                        }
                        snapInfo.Bits = bits;
                        snapInfo.PixelType = firstImage.PixelType;
                        snapInfo.Width = firstImage.Width;
                        snapInfo.Height = firstImage.Height;
                    } else {
                        // Outside PreLoadFiles the first snap file is decoded into a temporary
                        // stream only for these values, and disposed afterwards.
                        using (CameraImageStream firstImage = new CameraImageStream()) {
                            LoadCameraImageStream(firstImage, (string)snapImages[0]);
                            int bits = firstImage.ValidBits;
                            if (bits > 8) {
                                int minValue = 0, maxValue = 0;
                                firstImage.GetMinMax(ref minValue, ref maxValue, false);
                                if (maxValue <= 1023) {
                                    bits = 10;
                                } else if (maxValue <= 4095) {
                                    bits = 12;
                                } else if (maxValue <= 16383) {
                                    bits = 14;
                                }
                            }
                            snapInfo.Bits = bits;
                            snapInfo.PixelType = firstImage.PixelType;
                            snapInfo.Width = firstImage.Width;
                            snapInfo.Height = firstImage.Height;
                        }
                    }
                    // The bias means come from the bias image. Color images give per-channel means
                    // and mono images a single gray mean. GetCameraBias returns them rounded.
                    if (biasImage != null) {
                        if (imageMode == (int)ImageMode.PreLoadFiles) {
                            CameraImageStream bias = biasImage as CameraImageStream;
                            if (PixelHelper.GetComponentCount(bias.PixelType) > 1) {
                                bias.GetPixelAverageRGB(ref redBias, ref greenBias, ref blueBias);
                                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                    log.InfoFormat("OnLoadImages - RGB bias set to {0}/{1}/{2}", redBias, greenBias, blueBias);
                                }
                            } else {
                                bias.GetPixelAverageMono(ref grayBias);
                                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                    log.InfoFormat("OnLoadImages - gray bias set to {0}", grayBias);
                                }
                            }
                        } else {
                            using (CameraImageStream bias = new CameraImageStream()) {
                                LoadCameraImageStream(bias, (string)biasImage);
                                if (PixelHelper.GetComponentCount(bias.PixelType) > 1) {
                                    bias.GetPixelAverageRGB(ref redBias, ref greenBias, ref blueBias);
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - RGB bias set to {0}/{1}/{2}", redBias, greenBias, blueBias);
                                    }
                                } else {
                                    bias.GetPixelAverageMono(ref grayBias);
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - gray bias set to {0}", grayBias);
                                    }
                                }
                            }
                        }
                    }
                    // A black reference is offered only when both bias and dark images exist. It
                    // starts switched off.
                    if ((biasImage != null) && (darkImage != null)) {
                        parameters.HasBlackReference = true;
                        parameters.IsBlackReferenceEnabled = false;
                        parameters.BlackReference = false;
                    } else {
                        parameters.HasBlackReference = false;
                    }
                    if (shadingImage != null) {
                        parameters.HasShadingReference = true;
                        parameters.IsShadingReferenceEnabled = false;
                        parameters.ShadingReference = false;
                        parameters.ShadingReferenceId = String.Empty;
                    } else {
                        parameters.HasShadingReference = true;
                    }
                    // ResetFrame makes the next SetDerivedParameters rebuild the resolution list
                    // and the geometry from the snap image size.
                    snapInfo.ResetFrame = true;
                    snapInfo.IsValid = true;
                    parameters.SetValue(CameraBitDepthParameterKey, PropertyConverter.GetInvariantStringFromInt32(snapInfo.Bits));
                    if (useLivePath) {
                        files = Directory.EnumerateFiles(livePath);
                        foreach (string file in files) {
                            CameraImageStream nextImage = new CameraImageStream();
                            // PreLoadFiles decodes every live file and keeps the stream with its
                            // file name.
                            if (imageMode == (int)ImageMode.PreLoadFiles) {
                                if (LoadCameraImageStream(nextImage, file)) {
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - loaded live image ({0}x{1}) from file {2}",
                                            nextImage.Width, nextImage.Height, file);
                                    }
                                    liveImages.Add(nextImage);
                                    liveFiles.Add(Path.GetFileName(file));
                                }
                            } else if (firstLive) {
                                if ((LoadCameraImageStream(nextImage, file))) {
                                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                        log.InfoFormat("OnLoadImages - first live image ({0}x{1}) read from file {2}",
                                            nextImage.Width, nextImage.Height, file);
                                    }
                                    liveImages.Add(file);
                                    firstLive = false;
                                }
                            } else if (document.CanOpen(file)) {
                                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                    log.InfoFormat("OnLoadImages - live image[{0}] expected in file {1}", liveImages.Count, file);
                                }
                                liveImages.Add(file);
                            } else if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                log.InfoFormat("OnLoadImages - ignoring non-image live file {0}", file);
                            }
                        }
                        // Without usable live images, live frames fall back to the snap list.
                        if (liveImages.Count < 1) {
                            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                                log.WarnFormat("OnLoadImages - no live images loaded, using snap images to simulate live");
                            }
                            useLivePath = false;
                        } else {
                            // Live metadata comes from the first live image. Its bits are taken
                            // from the file as they are, without the snap detection by maximum
                            // value.
                            if (imageMode == (int)ImageMode.PreLoadFiles) {
                                CameraImageStream firstLive = liveImages[0] as CameraImageStream;
                                liveInfo.Bits = firstLive.ValidBits;
                                liveInfo.PixelType = firstLive.PixelType;
                                liveInfo.Width = firstLive.Width;
                                liveInfo.Height = firstLive.Height;
                            } else {
                                using(CameraImageStream firstLive = new CameraImageStream()){
                                    LoadCameraImageStream(firstLive, (string)liveImages[0]);
                                    liveInfo.Bits = firstLive.ValidBits;
                                    liveInfo.PixelType = firstLive.PixelType;
                                    liveInfo.Width = firstLive.Width;
                                    liveInfo.Height = firstLive.Height;
                                }
                            }
                            liveInfo.ResetFrame = true;
                            liveInfo.IsValid = true;
                        }
                    }
                    // Both round-robin pointers restart at the first image.
                    nextSnapImage = nextLiveImage = 0;
                    break;
                }
            }
        }

        private void ExtractSubimage(CameraImageStream srcImage) {
            // Cuts the image in place to the current camera frame, after a generator has filled
            // the whole sensor.
            Int32Rect frame = cameraGeometry.CameraFrame.FromRect();
            srcImage.ExtractSubimage(frame);
        }

        private void ExtractSubimage(CameraImageStream dstImage, CameraImageStream srcImage) {
            // Copies the camera-frame region of the source into the destination, leaving the
            // source, for example a preloaded image, unchanged.
            Int32Rect frame = cameraGeometry.CameraFrame.FromRect();
            CameraImageStream.ExtractSubimage(dstImage, srcImage, frame);
        }

        private unsafe void SimulateExposureTime(CameraImageStream image, CameraParameterCollection parameters) {
            // Frames at exactly 20 ms are left untouched, without bias. Any other exposure scales
            // each component by exposure / 20 and adds the camera bias, clamped to the range of
            // the pixel type.
            const double baselineExposure = 20.0;
            if (Math.Abs(parameters.ExposureTime - baselineExposure) < 0.000001) {
                return;
            }
            int cameraBias = parameters.CameraBias;
            double exposureFactor = parameters.ExposureTime / baselineExposure;
            // Upper clamp for 16-bit data, from the valid bits, for example 4095 for 12 bits.
            // 8-bit data is clamped at 255 instead.
            int maxPixel = (1 << parameters.ValidBits) - 1;
            Image2d image2d = image.Image2d;
            image2d.BeginAccess();
            try {
                int width = image2d.Width;
                int height = image2d.Height;
                byte** imageLines = (byte**)image2d.GetDataLines();

                Action<int> processLine = null;
                switch (image2d.PixelType) {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                    // For Color24 each row holds three bytes per pixel, so the loop covers width *
                    // 3 components.
                    if (image2d.PixelType ==  PixelType.Bgr24) {
                        width *= 3;
                    }
                    if (processLine == null) {
                        processLine = (line) => {
                            int i;
                            byte* p = imageLines[line];
                            for (i = 0; i < width; ++i) {
                                double pixelValue = p[i];
                                // Example: 40 ms gives factor 2. With bias 32, a pixel of 100
                                // becomes 232, and 8-bit 200 would give 432, which is clamped to
                                // 255.
                                double newValue = pixelValue * exposureFactor + cameraBias;
                                p[i] = (byte)((newValue > 255.0) ? 255 : (newValue < 0.0 ? 0 : newValue));
                            }
                        };
                    }
                    Action<int> byteLines = processLine;
                    // Rows are independent, so they are processed in parallel, one row per
                    // iteration.
                    Parallel.For(0, height, byteLines);
                    break;
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    // Color48 rows likewise hold three 16-bit components per pixel.
                    if (image2d.PixelType == PixelType.Bgr48) {
                        width *= 3;
                    }
                    if (processLine == null) {
                        processLine = (line) => {
                            int i;
                            ushort* p = (ushort*)imageLines[line];
                            for (i = 0; i < width; ++i) {
                                double pixelValue = p[i];
                                double newValue = pixelValue * exposureFactor + cameraBias;
                                // Clamps to maxPixel rather than 65535, for example a 12-bit
                                // result of 5000 becomes 4095.
                                p[i] = (ushort)((newValue > maxPixel) ? maxPixel : (newValue < 0.0 ? 0 : newValue));
                            }
                        };
                    }
                    Action<int> ushortLines = processLine;
                    Parallel.For(0, height, ushortLines);
                    break;
                }
            } finally {
                // Access ends in the finally block, so it is released even when a row action
                // throws. Pixel types other than the four listed are left unchanged.
                image2d.EndAccess();
            }
        }

        /// <summary>
        /// Fills one frame according to imageMode. File modes cut the given source, a path or a
        /// stream, to the camera frame and may simulate exposure. Synthetic modes ignore the
        /// source, fill the whole sensor and cut in place. Returns false only when a file fails to
        /// decode.
        /// </summary>
        private bool GetCameraImage(CameraImageStream image, object source, CameraParameterCollection parameters) {
            if (image == null) {
                throw new ArgumentException("image");
            }
            // LoadFiles decodes the file on every call and disposes the temporary full-size image
            // once the frame is copied.
            if (imageMode == (int)ImageMode.LoadFiles) {
                CameraImageStream cameraImage = new CameraImageStream();
                if (!LoadCameraImageStream(cameraImage, (string)source)) {
                    return false;
                }
                ExtractSubimage(image, cameraImage);
                cameraImage.Dispose();
                // Exposure is simulated only when exposure is present and enabled, which in file
                // modes follows SimulateExposure.
                if (parameters.HasExposureTime && parameters.IsExposureTimeEnabled) {
                    SimulateExposureTime(image, parameters);
                }
            } else if (imageMode == (int)ImageMode.PreLoadFiles) {
                // PreLoadFiles copies from the cached stream, so the cached image itself is never
                // altered.
                CameraImageStream cameraImage = source as CameraImageStream;
                ExtractSubimage(image, cameraImage);
                if (parameters.HasExposureTime && parameters.IsExposureTimeEnabled) {
                    SimulateExposureTime(image, parameters);
                }
            } else if (imageMode == (int)ImageMode.SolidRamp) {
                // SolidRamp fills the full sensor size in the camera pixel type.
                image.Initialize((int)cameraGeometry.CameraMaxFrame.Width, (int)cameraGeometry.CameraMaxFrame.Height, parameters.CameraPixelType);
                GetSolidRampImage(image, parameters);
                ExtractSubimage(image);
            } else if (imageMode == (int)ImageMode.TestDisplay) {
                // The display generator is chosen by pixel type, and the exposure is truncated to
                // whole milliseconds, for example 20.7 becomes 20.
                image.Initialize((int)cameraGeometry.CameraMaxFrame.Width, (int)cameraGeometry.CameraMaxFrame.Height, parameters.CameraPixelType);
                if (image.Image2d.PixelType != PixelType.Gray8) {
                    GetDisplayImage16Bits(image, (int)parameters.ExposureTime);
                } else {
                    GetDisplayImage8Bits(image, (int)parameters.ExposureTime);
                }
                ExtractSubimage(image);
            } else if (imageMode == (int)ImageMode.TestImage) {
                image.Initialize((int)cameraGeometry.CameraMaxFrame.Width, (int)cameraGeometry.CameraMaxFrame.Height, parameters.CameraPixelType);
                // The generator takes color mode and exposure from the parameters and writes
                // straight into the image buffer, given its size in bytes.
                testImageGenerator.ColorMode = parameters.ColorMode == CameraParameterCollection.RGBColorMode;
                testImageGenerator.Exposure = parameters.ExposureTime;
                image.Image2d.BeginAccess();
                try {
                    IntPtr buffer = image.Image2d.GetDataBuffer();
                    int size = image.Image2d.BufferSize;
                    testImageGenerator.CreateImage(buffer, size);
                } finally {
                    image.Image2d.EndAccess();
                }
                ExtractSubimage(image);
            } else {
                throw new ArgumentException(ImageModeParameterKey);
            }
            return true;
        }

        /// <summary>
        /// Draws a 5-pixel vertical bar and a 5-row horizontal bar on a cleared 8-bit frame, moving
        /// both 5 pixels further on each call. Positions wrap to 0 near the right or bottom edge.
        /// </summary>
        private unsafe void GetDisplayImage8Bits(CameraImageStream cameraImageStream, int exposureTime) {
            int bufferSize = cameraImageStream.Stride * cameraImageStream.Height;
            int width = cameraImageStream.Width; ;
            int height = cameraImageStream.Height;
            using (CameraImageData cameraImageData = cameraImageStream.DataHandle) {
                NativeMethods.memset(cameraImageData.ImageData, 0, bufferSize);
                if (positionX >= width - 5) {
                    positionX = 0;
                }
                if (positionY >= height - 5) {
                    positionY = 0;
                }
                if (positionX < 0) {
                    positionX = width - 6;
                }
                if (positionY < 0) {
                    positionY = height - 6;
                }
                byte* p = (byte*)cameraImageData.ImageData;
                // The operands are integers, so the division truncates. For example, 255 * 20 /
                // 2000 = 5100 / 2000 = 2.
                double scale = (currentMaxValue * exposureTime) / currentMaxExposure;
                // The horizontal bar is brighter by the cycling grey value, capped at
                // currentMaxValue.
                int d2 = (int)scale + currentGreyValue;
                if (d2 > currentMaxValue) {
                    d2 = currentMaxValue;
                }
                currentGreyValue++;
                if (currentGreyValue > 50) {
                    currentGreyValue = 0;
                }
                for (int i = 0; i < height - 1; i++) {
                    for (int j = positionX; j < 5 + positionX; j++) {
                        p[i * width + j] = (byte)scale;
                    }
                }

                for (int i = positionY; i < positionY + 5; i++) {
                    for (int j = 0; j < width - 1; j++) {
                        p[i * width + j] = (byte)d2;
                    }
                }
                positionX += 5;
                positionY += 5;
            }
        }

        /// <summary>
        /// 16-bit variant. The bars swap brightness, with the vertical bar using d2 and the
        /// horizontal bar using scale, and both move 5 pixels back on each call. A negative
        /// position wraps to size - 6.
        /// </summary>
        /// <summary>
        /// Fills the image with a ramp: each row runs from 0 at the left to the largest value of the valid bits at
        /// the right.
        /// </summary>
        private void GetSolidRampImage(CameraImageStream image, CameraParameterCollection parameters) {
            int width = image.Width;
            int height = image.Height;
            int components = PixelHelper.GetComponentCount(image.PixelType);
            int bits = parameters.ValidBits > 0 ? parameters.ValidBits : PixelHelper.GetComponentBitCount(image.PixelType);
            double top = Math.Pow(2.0, Math.Min(bits, 31)) - 1.0;
            short[] wideLine = new short[width * components];
            byte[] narrowLine = new byte[width * components];
            for (int x = 0; x < width; ++x) {
                double value = width > 1 ? top * x / (width - 1) : 0.0;
                for (int c = 0; c < components; ++c) {
                    wideLine[x * components + c] = unchecked((short)(ushort)Math.Min(ushort.MaxValue, value));
                    narrowLine[x * components + c] = (byte)Math.Min(byte.MaxValue, value);
                }
            }
            bool wide = PixelHelper.GetComponentBitCount(image.PixelType) == 16;
            image.Image2d.BeginAccess();
            try {
                IntPtr[] lines = image.Image2d.GetDataLinesArray();
                for (int y = 0; y < height; ++y) {
                    if (wide) {
                        System.Runtime.InteropServices.Marshal.Copy(wideLine, 0, lines[y], wideLine.Length);
                    } else {
                        System.Runtime.InteropServices.Marshal.Copy(narrowLine, 0, lines[y], narrowLine.Length);
                    }
                }
            } finally {
                image.Image2d.EndAccess();
            }
        }

        /// <summary>
        /// Reads a reference plane's memory through (a check that it is readable), logging its byte sum.
        /// </summary>
        private static void AccessReferenceMemory(object parameter, IntPtr buffer, int bufferSize) {
            long sum = 0;
            for (int i = 0; i < bufferSize; ++i) {
                sum += System.Runtime.InteropServices.Marshal.ReadByte(buffer, i);
            }
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled) {
                log.DebugFormat("AccessReferenceMemory - {0} bytes of {1}, byte sum {2}", bufferSize, parameter, sum);
            }
        }

        private unsafe void GetDisplayImage16Bits(CameraImageStream cameraImageStream, int exposureTime) {
            int bufferSize = cameraImageStream.Stride * cameraImageStream.Height;
            int width = cameraImageStream.Width; ;
            int height = cameraImageStream.Height;
            using (CameraImageData cameraImageData = cameraImageStream.DataHandle) {
                NativeMethods.memset(cameraImageData.ImageData, 0, bufferSize);
                if (positionX >= width - 5) {
                    positionX = 0;
                }
                if (positionY >= height - 5) {
                    positionY = 0;
                }
                if (positionX < 0) {
                    positionX = width - 6;
                }
                if (positionY < 0) {
                    positionY = height - 6;
                }
                ushort* p = (ushort*)cameraImageData.ImageData;
                // Truncating integer division, for example 4095 * 20 / 2000 = 81900 / 2000 = 40.
                double scale = (currentMaxValue * exposureTime) / currentMaxExposure;
                int d2 = (int)scale + currentGreyValue;
                if (d2 > currentMaxValue) {
                    d2 = currentMaxValue;
                }
                currentGreyValue++;
                if (currentGreyValue > 500) {
                    currentGreyValue = 0;
                }
                for (int i = 0; i < height - 1; i++) {
                    for (int j = positionX; j < 5 + positionX; j++) {
                        p[i * width + j] = (ushort)d2;
                    }
                }

                for (int i = positionY; i < positionY + 5; i++) {
                    for (int j = 0; j < width - 1; j++) {
                        p[i * width + j] = (ushort)scale;
                    }
                }
                positionX -= 5;
                positionY -= 5;
            }
        }
        
        /// <summary>
        /// Decodes the first 2D plane of an image file into the stream, using the stride of the
        /// file's first sub-block. Returns false when the file cannot be opened or any step throws,
        /// after logging a warning.
        /// </summary>
        private bool LoadCameraImageStream(CameraImageStream image, string file) {
            bool imageAccessed = false;
            ImageDocument openedDocument = null;
            try {
                ImageDocument document = new ImageDocument();
                if (!document.CanOpen(file)) {
                    return false;
                }
                document.Open(file);
                openedDocument = document;
                // Split2d()[0] selects the first 2D plane of the document.
                ImageAccessor accessor = document.CreateAccessor().Split2d()[0];
                if (accessor == null) {
                    return false;
                }
                image.Initialize(accessor.Bounds.SizeX, accessor.Bounds.SizeY, accessor.PixelType);
                int stride = accessor.GetSubBlocks()[0].Stride;
                image.Image2d.BeginAccess();
                imageAccessed = true;
                accessor.CopyPixelsToBuffer(accessor.Bounds, Int32Rect.Empty, image.Image2d.GetDataBuffer(),
                    image.Image2d.BufferSize, stride, accessor.PixelType, Int32Rect.Empty, Int32Rect.Empty, null, BoundsOrigin.Absolute);
            } catch (Exception ex) {
                log.WarnFormat("LoadCameraImageStream - exception {0} loading file {1}", ex.Message, file);
                return false;
            } finally {
                // EndAccess runs only when BeginAccess was reached, so failures before that point
                // leave the image's access state untouched.
                if (imageAccessed) {
                    image.Image2d.EndAccess();
                }
                if (openedDocument != null) {
                    openedDocument.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the current index before the caller advances it, so the name shown belongs to the
        /// frame just loaded. LoadFiles shows the stored path and PreLoadFiles the stored file
        /// name.
        /// </summary>
        private void DisplayCurrentFile(bool forLive, CameraParameterCollection parameters) {
            if (!displayCurrentImage) {
                return;
            }
            switch ((ImageMode)imageMode) {
            case ImageMode.LoadFiles: {
                    object file = forLive ? liveImages[nextLiveImage] : snapImages[nextSnapImage];
                    parameters.SetValue(CurrentImageParameterKey, file as string);
                    break;
                }
            case ImageMode.PreLoadFiles: {
                    string file = forLive ? liveFiles[nextLiveImage] : snapFiles[nextSnapImage];
                    parameters.SetValue(CurrentImageParameterKey, file);
                    break;
                }
            }
        }

        /// <summary>
        /// Without a live folder, live frames come from the snap list, advancing the snap pointer
        /// and applying the exposure delay.
        /// </summary>
        private void LoadLiveImage(CameraImageStream image, CameraParameterCollection parameters) {
            if (!useLivePath) {
                GetNextSnapImage(image, parameters);
                return;
            }
            switch ((ImageMode)imageMode) {
            case ImageMode.PreLoadFiles:
            case ImageMode.LoadFiles:
                // A file that fails to load is logged and removed from the list. Removing the last
                // one throws.
                while (!GetCameraImage(image, liveImages[nextLiveImage], parameters)) {
                    log.WarnFormat("GetNextLiveImage - couldn't load file {0}, removed from list", (string)liveImages[nextLiveImage]);
                    liveImages.RemoveAt(nextLiveImage);
                    if (liveImages.Count == 0) {
                        throw new Exception("no live images");
                    }
                    if (nextLiveImage >= liveImages.Count) {
                        nextLiveImage = 0;
                    }
                }
                DisplayCurrentFile(true, parameters);
                // The live pointer wraps round-robin, for example 0, 1, 2, 0 for three live
                // images.
                ++nextLiveImage;
                if (nextLiveImage >= liveImages.Count) {
                    nextLiveImage = 0;
                }
                break;
            default:
                GetCameraImage(image, null, parameters);
                break;
            }
            // Timestamped after loading, without the exposure delay used for snaps.
            image.AcquisitionTime = DateTime.UtcNow;
        }

        private void GetNextLiveImage(CameraImageStream image, CameraParameterCollection parameters) {
            // BlockScan live mode runs a one-frame scan that delivers rows itself, and the passed
            // image is not filled. Other modes load a live frame.
            int liveMode = parameters.HasLiveMode ? parameters.LiveMode : (int)LiveMode.Normal;
            if (liveMode == (int)LiveMode.BlockScan) {
                blockCount = 0;
                singleImageScan = true;
                PerformScanAcquisition(parameters, true);
                return;
            }
            LoadLiveImage(image, parameters);
        }

        private void GetNextSnapImage(CameraImageStream image, CameraParameterCollection parameters) {
            // Snap images rotate round-robin, for example 0, 1, 2, 0 for three files. An empty
            // list leaves the image unfilled, and synthetic modes generate a new frame.
            switch ((ImageMode)imageMode) {
            case ImageMode.LoadFiles:
            case ImageMode.PreLoadFiles: {
                    if (snapImages.Count > 0) {
                        // A file that fails to load is logged and removed. Removing the last one
                        // throws.
                        while (!GetCameraImage(image, snapImages[nextSnapImage], parameters)) {
                            log.WarnFormat("GetNextSnapImage - couldn't load file {0}, removed from list", (string)snapImages[nextSnapImage]);
                            snapImages.RemoveAt(nextSnapImage);
                            if (snapImages.Count == 0) {
                                throw new Exception("no snap images");
                            }
                            if (nextSnapImage >= snapImages.Count) {
                                nextSnapImage = 0;
                            }
                        }
                        DisplayCurrentFile(false, parameters);
                        ++nextSnapImage;
                        if (nextSnapImage >= snapImages.Count) {
                            nextSnapImage = 0;
                        }
                    }
                    break;
                }
            default:
                GetCameraImage(image, null, parameters);
                break;
            }
            // The acquisition delay is truncated to whole milliseconds before sleeping, for
            // example 2.9 ms becomes a 2 ms sleep.
            if (parameters.ExposureDelay > 0.0) {
                Thread.Sleep((int)parameters.ExposureDelay);
            }
			// The timestamp is taken after the delay, so it marks the end of the simulated
			// exposure.
			DateTime acquisitionTime = DateTime.UtcNow;
            image.AcquisitionTime = acquisitionTime;
        }

        /// <summary>
        /// Disposes only entries that are streams. Paths and nulls are simply dropped. Every slot
        /// and list ends empty, ready for the next load.
        /// </summary>
        private void DeleteImages() {
            CameraImageStream image = biasImage as CameraImageStream;
            if (image != null) {
                image.Dispose();
                image = null;
            }
            biasImage = null;
            image = darkImage as CameraImageStream;
            if (image != null) {
                image.Dispose();
                image = null;
            }
            darkImage = null;
            image = gainImage as CameraImageStream;
            if (image != null) {
                image.Dispose();
                image = null;
            }
            gainImage = null;
            image = shadingImage as CameraImageStream;
            if (image != null) {
                image.Dispose();
                image = null;
            }
            shadingImage = null;
            for (int i = 0; i < snapImages.Count; ++i) {
                image = snapImages[i] as CameraImageStream;
                if (image != null) {
                    image.Dispose();
                    image = null;
                }
            }
            snapImages.Clear();
            snapFiles.Clear();
            for (int i = 0; i < liveImages.Count; ++i) {
                image = liveImages[i] as CameraImageStream;
                if (image != null) {
                    image.Dispose();
                    image = null;
                }
            }
            liveImages.Clear();
            liveFiles.Clear();
        }
        #endregion
        #endregion
    }
}
