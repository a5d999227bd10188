/*
 * Runs a brightfield line scan: tiles are grouped into rows by Y and into columns on one X grid of
 * pitch deltaX, and each row is scanned by a single continual move of the X axis. The stage fires
 * a trigger at every grid step of the row, the camera and flash lamp follow those triggers, and
 * the focus axis follows a focus map loaded per row. Camera callbacks queue one TriggerlineHelper
 * per received image into tileslineHelper under lockObject; after the move Perform validates the
 * queue and signals TaskSaveImages, which hands the frames with their X, Y, Z to the processing
 * graph helper. Rows that deliver a wrong image count are repeated, and five failures in a row end
 * the run. InitializeCore must succeed before PerformBrightfield, which expects the hardware
 * fields it fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Components.Cameras;
using Zenlelio.Micro.Components.Compounds;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using CyriTix;
using Zenlelio.Micro.LM.AcquisitionEngine;
using Zenlelio.Micro.Reflection;

using System.Threading;
using System.Windows;
using Zenlelio.Micro.Acquisition;
using ZENLELIO.MTB.Api;
using Zenlelio.Micro.Acquisition.Processing;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
	[LoopEntity("LineScanSetup")]
	public partial class LineScanLinesLoopEntity : LoopEntity, ICameraComponentEventSink
	{
        #region private variables

        /// <summary>
        /// Log takes the diagnostic and performance output; UserLog takes the hardware and setup
        /// errors reported from InitializeCore.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(LineScanLinesLoopEntity));
        private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(LineScanLinesLoopEntity));
        /// <summary>
        /// Guards tileslineHelper, which the camera callback appends to, ValidateSaveImages marks,
        /// and the storage task removes from, each on its own thread.
        /// </summary>
        private readonly object lockObject = new object();

        private LiMiExperimentController controller;
		private TilesHelper tilesHelper;
        private ScalingHelper scalingHelper;
        /// <summary>
        /// Number of NotifyImageAvailable calls for the current row; reset to 0 before each row's
        /// move and compared with numberofTrigger4Line to tell a good row from one with too many or
        /// too few images.
        /// </summary>
        private int curTrigger;
        /// <summary>
        /// Counted up by NotifyImageAvailable and overwritten with the camera's own count by
        /// LineScanImageDelegate; Perform's first wait loop after the move polls it.
        /// </summary>
        private int curContCallbackCount;
        /// <summary>
        /// Auto-reset events: CameraReady sets acquisitionStarted, Finished and Error both set
        /// acquisitionFinished, and deliverToFilterGraph wakes the storage task; each successful
        /// WaitOne consumes the signal.
        /// </summary>
        private readonly AutoResetEvent acquisitionStarted = new AutoResetEvent(false);
        private readonly AutoResetEvent acquisitionFinished = new AutoResetEvent(false);
        private readonly AutoResetEvent deliverToFilterGraph = new AutoResetEvent(false);

        private ICameraComponent cameraComponent;
        private Camera activeCamera;
        private ChannelData channel;
        /// <summary>
        /// Set together with deliverToFilterGraph: finishDeliverTask makes the storage task drain
        /// the validated entries and then exit, abortDeliverTask makes it exit at the next check
        /// without draining.
        /// </summary>
        private bool finishDeliverTask;
        private bool abortDeliverTask;
        private Task storageTask;

        /// <summary>
        /// Copies of the row arrays in lines, so a meander row can be reversed in place while lines
        /// keeps ascending X order for the next row's start position and the final focus map log.
        /// </summary>
        private TilePosition[] tilesCurrentLine;
        private TilePosition[] tilesNextLine;
        /// <summary>
        /// doReverse flips on every meander row and marks the next row to be scanned backwards: row
        /// 0 sets it true and runs forward, row 1 sees true, reverses and clears it. A repeated row
        /// therefore runs opposite to its failed attempt.
        /// </summary>
        private bool doMeander = true;
        /// <summary>
        /// Used only by SetupTriggerLineMc, which makes this many helpers per trigger step.
        /// </summary>
        private int numberofChannels = 1;
        private bool doReverse = false;

        private LineScanData scanData;
        private MtbAxis xaxis;
        private MtbAxis yaxis;
        private MtbFocus focusAxis;
        private IMTBFocusMapping mapping;
        private MtbLamp scanTLLamp;
        private MtbAxis scanAxis;
        private MtbAxis secondAxis;
        private ComponentId scanAxisStr, secondAxisStr;
        private MtbPulseGenerator mainPulse;

        /// <summary>
        /// Extremes of tile X over all rows; minTileColumnX is the origin of the trigger grid that
        /// every row and every trigger index is measured from.
        /// </summary>
        private double maxTileColumnX = double.NegativeInfinity;
        private double minTileColumnX = double.PositiveInfinity;
        private int numberofTiles;
        /// <summary>
        /// Per-row counts from SetupTriggerLine: the trigger count spans every grid step from the
        /// row's first to last tile, so a row with gaps has more triggers than tiles.
        /// </summary>
        private int numberofTiles4Line, numberofTrigger4Line;
        /// <summary>
        /// Trigger grid pitch, equal to the tile width less the overlap (td0.Width).
        /// </summary>
        private double deltaX;
        /// <summary>
        /// Stream id of the most recent camera image; the storage task pulls every image from this
        /// id, so it stays -1 until the first callback.
        /// </summary>
        private int imageStreamToDeliverId = -1;

        /// <summary>
        /// Maps each region Id to a 1-based number in order of first appearance; only its count is
        /// used, as ScenesCount.
        /// </summary>
        private Dictionary<long, int> regionIdDic = new Dictionary<long, int>();
        /// <summary>
        /// One entry per trigger step of the current row, in the order the triggers fire; entry
        /// curTrigger is queued when the matching image arrives.
        /// </summary>
        private List<TriggerlineHelper> triggerlineHelper = new List<TriggerlineHelper>();
        /// <summary>
        /// Queue of helpers for received images in arrival order; the storage task takes entries
        /// only from the front and only once ValidateSaveImages has marked them Validated.
        /// </summary>
        private volatile List<TriggerlineHelper> tileslineHelper = new List<TriggerlineHelper>();
        /// <summary>
        /// Focus positions read back from the focus axis trigger list after a row, one per trigger
        /// when complete.
        /// </summary>
        private double[] focusValues = new double[0];
        /// <summary>
        /// Loads the next row's focus map on a pool thread during the current row; Perform waits on
        /// it before reusing tilesNextLine.
        /// </summary>
        private Task setFocusMapTask;

        /// <summary>
        /// Timing: resultPerfTotal holds initialization, preprocessing, camera start and scan time;
        /// resultPerfLine holds nine cumulative checkpoints within one row, printed as differences
        /// in the row log.
        /// </summary>
        private StopwatchTracer stopwatchPerfTotal = new StopwatchTracer();
        private StopwatchTracer stopwatchPerfLine = new StopwatchTracer();
        private double[] resultPerfTotal = new double[4];
        private double[] resultPerfLine = new double[15];

        /// <summary>
        /// Tile rows, each holding the tiles with one Y, sorted by Y and within a row by X.
        /// </summary>
        private List<TilePositionCollection> lines = new List<TilePositionCollection>();

        /// <summary>
        /// Record for one trigger step. NumberOfScenes is the number of tiles on that step: 0 for a
        /// gap, more than 1 when tiles of several regions share the grid X. The four lists are
        /// parallel and indexed by scene.
        /// </summary>
        private class TriggerlineHelper
        {
                public TriggerlineHelper ()
                {
                    Valid = false;
                    Validated = false;
                    NumberOfScenes = 0;
                    TileCoordinates = new List<SupportPoint>();
                    TileSceneIndices = new List<int>();
                    TileScanIndices = new List<int>();
                    TileChannelIndices = new List<int>();
                }

                /// <summary>
                /// Validated is set once the row outcome is known; Valid then tells whether the
                /// entry's image is delivered or only discarded.
                /// </summary>
                public bool Valid { get; set; }
                public bool Validated { get; set; }
                public int NumberOfScenes { get; set; }
                public List<SupportPoint> TileCoordinates { get; private set; }
                public List<int> TileSceneIndices { get; private set; }
                public List<int> TileScanIndices { get; private set; }
                public List<int> TileChannelIndices { get; private set; }
        }

        #endregion

        #region properties

		/// <summary>
		/// False when there is no acquisition block or no line scan data; PerformBrightfield then
		/// only runs the child entity.
		/// </summary>
		protected override bool IsActivated
		{
			get
			{
				if (this.AcquisitionBlock == null)
					return false;

				LineScanData tsd = this.AcquisitionBlock.LineScanData();

				if (tsd == null)
					return false;

				return tsd.IsActivated;
			}
		}

		protected AcquisitionBlockData AcquisitionBlock
		{
			get { return this.ExperimentBlock as AcquisitionBlockData; }
		}
        #endregion

        #region public interface

		/// <returns>Duration time in seconds.</returns>
		public static double GetEstimatedTime()
		{
			// Always reports zero seconds.
			return 0.0;
		}
        #endregion

        #region ICameraComponentEventSink implementation

		/// <summary>
		/// Callback for signalling camera reset status.
		/// </summary>
		/// <param name="userData">Userdata given when subscribing for events.</param>
		public void Reset(object userData)
		{
		}

		/// <summary>
		/// Callback for acquisition progress.
		/// </summary>
		/// <param name="progress">Progress in percent (0 .. 100)</param>
		/// <param name="userData">Userdata given when subscribing for events.</param>
		public void Progress(int progress, bool needsUpdate, object userData)
		{
		}

		/// <summary>
		/// Callback for signalling that camera currently does not acquire images.
		/// </summary>
		/// <param name="userData">Userdata given when subscribing for events.</param>
		public void Finished(object userData)
		{
			// Perform polls this event with WaitOne(1) after each row and throws when it is set,
			// and it waits for it after stopping the camera.
			acquisitionFinished.Set();
		}

		/// <summary>
		/// Callback for signalling that error occurred in driver.
		/// </summary>
		/// <param name="errorId">Localized error id that is associated to watchdog message</param>
		/// <param name="message">WatchDog message</param>
		/// <param name="userData">Userdata given when subscribing for events.</param>
		public void Error(string errorId, string message, object userData)
		{
			// A driver error sets the same event as Finished, so Perform treats it as a stopped
			// acquisition.
			acquisitionFinished.Set();
		}

		/// <summary>
		/// Callback for error or watchdog messages.
		/// </summary>
		/// <param name="parameters">ID of the property that changed</param>
		/// <param name="userData">Userdata given when subscribing for events.</param>
		public void Update(ParameterCollection parameters, object userData)
		{
		}

		/// <summary>
		/// Callback for acquisition ready.
		/// </summary>
		/// <param name="message">Message that describes the reason of the event e.g. ready or restarted</param>
		/// <param name="userData">Userdata given when subscribing for events.</param>
		public void CameraReady(string message, object userData)
		{
			// Awaited after each StartContinuousAcquisition: up to 20 s at the start, within a 120
			// s spin on a restart.
			acquisitionStarted.Set();
		}

        /// <summary>
        /// Notify that a new image is available for readout.
        /// </summary>
        /// <param name="imageId">The camera image stream id holding the image.</param>
        /// <param name="userData">Optional user data.</param>
        /// <returns><c>true</c> if succeeded; <c>false</c> otherwise.</returns>
        public bool NotifyImageAvailable(int imageId, object userData)
        {
            // Runs on the camera's callback thread, concurrently with Perform's polling loops.
            curContCallbackCount++;
            // Only the latest id is kept; the storage task pulls from it for every queue entry.
            imageStreamToDeliverId = imageId;

            // Images beyond the expected trigger count switch the stage trigger off, are pulled
            // and released at once so they are dropped, and still raise curTrigger, which makes
            // Perform see curTrigger above the expected count and repeat the row.
            if (curTrigger >= numberofTrigger4Line)
            {
                scanAxis.SetTriggerMode(MTBTriggerMode.MTBNoneTrigger);
                Log.Warn("Too much trigger events.");
                curTrigger++;
                CameraImageStreamPool.Instance.BeginPull(imageId, true);
                CameraImageStreamPool.Instance.EndPull(imageId);
                return true;
            }
            // Queues the helper of this trigger step under the lock. In a reversed row
            // triggerlineHelper was reversed too, so index 0 matches the first image, taken at the
            // high-X end.
            if (curTrigger < triggerlineHelper.Count)
            {
                lock (lockObject)
                {
                    tileslineHelper.Add(triggerlineHelper[curTrigger]);
                }
            }
            else { Log.Error("NotifyImageAvailable: Current trigger counter greater than expected."); }
            // Counted even when no helper exists, so the overflow check above sees the true number
            // of images.
            curTrigger++;
            return true;
        }
        #endregion

        #region LoopEntity implementation

		/// <summary>
		/// Call this method from generated seqeunce to perform linescan protocol execution.
		/// </summary>
		/// <returns>Runtime boolean success indicator.</returns>
		public override AcquisitionEntityResult Perform()
		{
            // Only the brightfield path exists; any other line scan setting throws.
            Log.DebugFormat("Perform()");
            this.scanData = this.AcquisitionBlock.LineScanData();

            if (scanData.IsBrightfield) { return this.PerformBrightfield(); }

            throw new NotImplementedException("Fluorescence LineScan");
        }

		protected override bool InitializeCore()
		{
            Log.Info("InitializeCore()");
            stopwatchPerfTotal.Restart(); 
            
            // Gathers helpers and hardware, checks the trigger modes the scan needs, and counts
            // activated tracks and channels; each hardware problem returns false with a localized
            // base.Error.
            this.controller = Context.Controller as LiMiExperimentController;
			this.tilesHelper = Context.Get<TilesHelper>();
            this.scalingHelper = Context.Get<ScalingHelper>();
            // Raises the priority of the thread that runs InitializeCore only.
            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;

            if (this.tilesHelper == null)
                throw new ArgumentNullException("FocusMapLoopEntity needs TilesHelper for correct operation!");
            if (this.AcquisitionBlock.RegionsData() == null)
                throw new ArgumentNullException("FocusMapLoopEntity needs RegionsData for correct operation!");

            // The camera and all camera parameters come from the first channel of the first track,
            // whether or not it is activated.
            this.channel = this.AcquisitionBlock.MultiTrackData().Tracks[0].Channels[0];
            this.cameraComponent = HardwareManager.Instance.HardwareComponentById(channel.ImagingDeviceName) as ICameraComponent;
            if (this.cameraComponent == null)
            {
                UserLog.ErrorFormat("No camera specified!");
                base.Error = Localizer.Instance.GetString("LoopEntity_NoCamera", "No camera specified!");
                return false;
            }

            this.activeCamera = null;
            ComponentId.FromString(this.cameraComponent.ComponentId);
            this.activeCamera = this.cameraComponent.Camera as Camera;
            if (this.activeCamera == null)
            {
                UserLog.ErrorFormat("No active camera found!");
                base.Error = Localizer.Instance.GetString("LoopEntity_NoActiveCamera", "No active camera found!");
                return false;
            }
            // Lets the camera report its image count directly, which feeds curContCallbackCount.
            this.activeCamera.LineScanImageAcquiredDelegate = LineScanImageDelegate;

            // Trigger indices are computed as (X - minTileColumnX) / deltaX, which holds only when
            // all tiles sit on one global grid; the setting is switched for later runs but this
            // run fails.
            if (this.AcquisitionBlock.RegionsData().SampleHolder.TileRegionCoveringMode != TilesCoveringMode.AlignToGlobalGrid)
            {
                UserLog.WarnFormat("TilesCoveringMode 'AlignedToGlobalGrid' has to be used!");
                this.AcquisitionBlock.RegionsData().SampleHolder.TileRegionCoveringMode = TilesCoveringMode.AlignToGlobalGrid;
                return false;
            }


            //Prepare TilePosition Groups if necessary (because the user selected it)
			this.tilesHelper.ResetTilePositionGroups();
			// Resets and recomputes the position groups that PerformBrightfield reads tile rows
			// from.
			this.tilesHelper.CalculateTilePositionGroups();

            MultiTrackData mcd = this.AcquisitionBlock.MultiTrackData();
            if (mcd != null)
            {
                //Calculate Tracks and Channels
                foreach (var track in mcd.Tracks.Where(track => track.IsActivated))
                {
                    foreach (var channel in track.Channels.Where(channel => channel.IsActivated))
                    {
                        Context.ExperimentState.ChannelsCount += 1;
                    }
                    Context.ExperimentState.TracksCount += 1;
                }
            }
            Context.ExperimentState.ChannelsCurrent = 0;
            Context.ExperimentState.TracksCurrent = 0;

            // The axes are looked up by fixed component ids; a missing or differently typed
            // component yields null and fails the check below.
            this.xaxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisX") as MtbAxis;
            this.yaxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisY") as MtbAxis;
            this.focusAxis = HardwareManager.Instance.HardwareComponentById("MTBFocus") as MtbFocus;
            if ((this.xaxis == null) || (this.yaxis == null) || (this.focusAxis == null))
            {
                UserLog.ErrorFormat("Stage or focus axis is not available.");
                base.Error = Localizer.Instance.GetString("LoopEntity_HardwareMatch", "The Hardware is not suitable for this experiment.");
                return false;
            }
            this.mapping = focusAxis.Mapping;

            // Direct cast, so a component of another type throws instead of giving null.
            this.scanTLLamp = (MtbLamp)HardwareManager.Instance.HardwareComponentById("MTBTLHalogenLamp");
            // X is the scan axis moved continually along a row, Y the axis stepped between rows.
            scanAxis = xaxis;
            secondAxis = yaxis;
            scanAxisStr = ComponentIds.StageAxisX;
            secondAxisStr = ComponentIds.StageAxisY;

            // Brightfield needs X to fire continual triggers, the lamp to step through a position
            // list on each trigger, and the focus axis to support stage-only trigger mode.
            if (AcquisitionBlock.LineScanData().IsBrightfield)
            {
                if ((xaxis == null) || (!xaxis.HasTriggerMode(MTBTriggerMode.MTBAdditionalContinualTrigger))) 
                {
                    UserLog.ErrorFormat("Stage: TriggerMode for LineScan is not available.");
                    base.Error = Localizer.Instance.GetString("LoopEntity_HardwareMatch", "The Hardware is not suitable for this experiment.");
                    return false;
                }
                if ((scanTLLamp == null) || (!scanTLLamp.HasTriggerMode(MTBTriggerMode.MTBTriggerAndMoveToListPositions)))
                {
                    UserLog.ErrorFormat("Lamp: TriggerMode for LineScan is not available.");
                    base.Error = Localizer.Instance.GetString("LoopEntity_HardwareMatch", "The Hardware is not suitable for this experiment.");
                    return false;
                }
                if ((focusAxis == null) || (!focusAxis.HasTriggerMode(MTBTriggerMode.MTBFocusStageOnly)))
                {
                    UserLog.ErrorFormat("Focus: TriggerMode for LineScan is not available.");
                    base.Error = Localizer.Instance.GetString("LoopEntity_HardwareMatch", "The Hardware is not suitable for this experiment.");
                    return false;
                }
            }
            else
            {
                // The other path looks up the pulse generator and needs continual trigger mode on
                // the focus axis.
                mainPulse = HardwareManager.Instance.HardwareComponentById("MTBPulseGenerator") as MtbPulseGenerator;
                if (scanTLLamp == null)
                {
                    UserLog.ErrorFormat("MTB PulseGenerator is not available.");
                    base.Error = Localizer.Instance.GetString("LoopEntity_HardwareMatch", "The Hardware is not suitable for this experiment.");
                    return false;
                }
                if ((focusAxis == null) || (!focusAxis.HasTriggerMode(MTBTriggerMode.MTBAdditionalContinualTrigger)))
                {
                    UserLog.ErrorFormat("Focus: TriggerMode for LineScan is not available.");
                    base.Error = Localizer.Instance.GetString("LoopEntity_HardwareMatch", "The Hardware is not suitable for this experiment.");
                    return false;
                }
            }

            // Positioning moves run at maximum speed; the slower scan speed is set per row in
            // PerformBrightfield.
            xaxis.SetContinualSpeed(xaxis.Configuration.MaxContinualSpeed);
            yaxis.SetContinualSpeed(yaxis.Configuration.MaxContinualSpeed);
            focusAxis.SetContinualSpeed(focusAxis.Configuration.MaxContinualSpeed);

            return true;
        }

        /// <summary>
        /// Gives every filter that takes tile region data the magnification and pixel distance per
        /// data grabber, the scan-index region map and experiment info, gives stitching calibration
        /// filters a default calibration, then hands the stitching filter's calibration to the
        /// pyramid filter.
        /// </summary>
        protected override void PrepareProcessingGraphCore(Zenlelio.Micro.Acquisition.Processing.IProcessingGraph graph)
        {
            IParamTileRegionDefinition tilef;
            IList<double> mag;
            IList<System.Windows.Size> pd;

            foreach (var filter in graph.Filters)
            {
                tilef = filter as IParamTileRegionDefinition;
                if (tilef != null)
                {
                    Log.Debug("PrepareProcessingGraphCore(): Found filter: IParamTileRegionDefinition");
                    // The two lists are parallel: entry k belongs to the k-th data grabber scaling
                    // information.
                    mag = new List<double>();
                    pd = new List<System.Windows.Size>();
                    foreach (var item in this.scalingHelper.AllDataGrabberScalingInformations)
                    {
                        mag.Add(item.DataGrabber.TotalMagnification);
                        pd.Add(item.ImagePixelDistance);
                    }
                    tilef.TotalMagnifications = mag;
                    tilef.ImagePixelDistances = pd;

                    tilef.TileRegionsForSIndex = GetTileRegionsForSIndex();
                    tilef.ExperimentInfo = GetExperimentInfo();
                }

                Zenlelio.Micro.Acquisition.Processing.IParamStitchingCalibration stitchingCal = filter as Zenlelio.Micro.Acquisition.Processing.IParamStitchingCalibration;
                if (stitchingCal != null)
                {
                    Log.Debug("PrepareProcessingGraphCore(): Found filter: IParamStitchingCalibration");
                    // Position accuracy and shift information are default constructed.
                    stitchingCal.StitchingCalibration = new Zenlelio.Micro.Acquisition.Processing.StitchingCalibrationInfo()
                    {
                        PositionAcuracy = new System.Drawing.Size(),
                        ShiftInformation = new Zenlelio.Micro.Acquisition.Processing.AverageShiftInformation()
                    };
                }
            }
            {
                // Keeps the first filter of each type found in the graph.
                Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterStitching2 stitch = null;
                Zenlelio.Micro.Acquisition.Processing.MultiTilePyramidFilter pyrStitch = null;
                foreach (var filter in graph.Filters)
                {
                    if (stitch == null)
                    {
                        stitch = filter as Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterStitching2;
                    }
                    if (pyrStitch == null)
                    {
                        pyrStitch = filter as Zenlelio.Micro.Acquisition.Processing.MultiTilePyramidFilter;
                    }
                }
                if (pyrStitch != null)
                {
                    Log.Debug("PrepareProcessingGraphCore(): Found filter: MultiTilePyramidFilter");
                }
                if (stitch != null)
                {
                    Log.Debug("PrepareProcessingGraphCore(): Found filter: CompositeDispatchFilterStitching2");
                }
                // Only when both filters exist does the pyramid filter receive the stitching
                // filter's calibration.
                if ((pyrStitch != null) && (stitch != null))
                {
                    pyrStitch.StitchingCalibrationInfo = stitch.StitchingCalibration;
                }
            }
        }


        /// <summary>
        /// Scans all rows and returns the result list between BeginTiles and EndTiles markers; it
        /// fails when the stage is missing or after five failed attempts, and succeeds early when
        /// inactive or when the experiment state changes before the scan.
        /// </summary>
        private AcquisitionEntityResult PerformBrightfield()
        {
            // Time since InitializeCore restarted the stopwatch.
            resultPerfTotal[0] = this.stopwatchPerfTotal.GetElapsedMillisecondsAndRestart();
            string dbgStr = String.Empty;
            int i;
            ArrayList trackVMsize = new ArrayList();
            // Virtual memory samples taken at the start, at each row and at the end, printed in
            // the final log.
            long vMSBegin = Process.GetCurrentProcess().VirtualMemorySize64;
            trackVMsize.Add(vMSBegin);
            Log.InfoFormat("LineScan: PerformBrightfield(). Used Memory for Process [MB]: {0}", (Convert.ToDouble(vMSBegin) / (1024 * 1024)).ToString("0.##"));

            // Receives only the tile markers, or the child result when inactive.
            HighLevelProtocolList resultList = new HighLevelProtocolSerial(this.Context);
            bool wasPausedNow = false;
            bool pausedInMeander = false;
            int failCounter = 0;

            ApplyParameterCollectionsAsyncRequest req = new ApplyParameterCollectionsAsyncRequest();

            // Count from 0, set in InitializeCore, to 1 for the single track and channel scanned.
            this.Context.ExperimentState.ChannelsCurrent += 1;
            this.Context.ExperimentState.TracksCurrent += 1;

            //Prepare TilePosition Groups if necessary (because the user selected it)
            this.tilesHelper.CalculateTilePositionGroups();

            TileDimension td = this.AcquisitionBlock.RegionsData().SampleHolder.TileDimension;
            double tileovl = this.AcquisitionBlock.RegionsData().SampleHolder.Overlap;
            // Effective tile pitch: a 1000 µm wide tile with 0.1 overlap gives 900 µm, which
            // becomes deltaX and the frame width for the scan speed.
            TileDimension td0 = new TileDimension(td.Width * (1 - tileovl), td.Height * (1 - tileovl));

            scanData = this.AcquisitionBlock.LineScanData();
            doMeander = AcquisitionBlock.RegionsData().SampleHolder.ScanMode == TilesScanMode.Meander;

            //force trigger mode
            if (channel.ValidatedCameraParameters.Contains("Trigger"))
            {
                // Only an existing Trigger parameter is forced on; a warning is logged when it was
                // off.
                if (channel.ValidatedCameraParameters["Trigger"].ToBooleanValue(false) == false)
                { Log.WarnFormat("Camera trigger has to be used!"); }
                channel.ValidatedCameraParameters["Trigger"].SetValue(true);
            }

            // True while the scan axis still needs the scan speed set before the next row; it
            // starts true because InitializeCore left maximum speed, and it is set again when a
            // return move runs at maximum speed.
            bool setdirectlyMaxScanspeed = true;
            
            double sdlny = td0.Width;
            // Acceleration in the axis' configured unit, used with GetMoveDuration for move times.
            double scany_acc = ((IMTBContinualSpeed)scanAxis.Component).GetContinualAcceleration(scanAxis.Configuration.ContinualAccelerationUnit);
            // One tile width per frame: 10 frames per second with a 900 µm pitch gives 9000 per
            // second; the value is raised to at least 100 and to the axis minimum, then capped at
            // the axis maximum.
            double scany_speed = Math.Abs(scanData.ScanFrameRate * sdlny);                            //FrameRate * FrameWidth
            if (scany_speed < 100.0) { scany_speed = 100.0; } 
            if (scany_speed < scanAxis.Configuration.MinContinualSpeed) { scany_speed = scanAxis.Configuration.MinContinualSpeed; } 
            if (scany_speed > scanAxis.Configuration.MaxContinualSpeed) { scany_speed = scanAxis.Configuration.MaxContinualSpeed; }

            // Without line scan data the child entity runs and its result is kept.
            if (IsActivated == false)
            {
                AcquisitionEntityResult childResult = this.PerformChild();
                resultList.Entries.Add(childResult.Result as HighLevelProtocolList);
                return new AcquisitionEntityResult(childResult.Success, resultList);
            }

            // A missing or non-motorized stage ends the run with an error.
            if (!RegionsLoopEntity.CheckStage())
            {
                base.Error = Localizer.Instance.GetString("LoopEntity_StageNA", "Stage not available or not motorized.");
                return new AcquisitionEntityResult(false, resultList);
            }

            req.ParameterGroup = new ParameterCollectionGroup();

            // Reset Number of Tiles
            this.numberofTiles = 0;
            // Extremes start at opposite infinities so the first tile sets both.
            this.maxTileColumnX = Double.NegativeInfinity;
            this.minTileColumnX = Double.PositiveInfinity;
            this.deltaX = td0.Width;

            //Prepare Tiles for Movment
            i = 0;
            // Counts tiles, numbers each region once via the first tile of each group, and sorts
            // every tile into the row whose first tile has the same Y within 0.001: Y values 0,
            // 900 and 0.0005 make two rows.
            foreach (var l in tilesHelper.CurrentPositionGroups.PositionGroups)
            {
                numberofTiles += l.Count;
                if (l.Count > 0)
                {
                    
                    // Region numbers start at 1 because i is pre-incremented.
                    if (!regionIdDic.ContainsKey(l[0].RegionInfo.Id))
                    {
                        regionIdDic.Add(l[0].RegionInfo.Id, ++i);
                    }

                    foreach (var item in l)
                    {
                        if (item.X > maxTileColumnX) { maxTileColumnX = item.X; }
                        if (item.X < minTileColumnX) { minTileColumnX = item.X; }

                        bool insLine = false;

                        for (int j = 0; j < lines.Count; j++)
                        {
                            if (Math.Abs(lines[j][0].Y - item.Y) < 0.001)
                            {
                                insLine = true;
                                lines[j].Add(item);
                                break;
                            }
                        }
                        if (!insLine)
                        {
                            lines.Add(new TilePositionCollection());
                            lines[lines.Count - 1].Add(item);
                        }
                    }
                }
            }

            // order tile lines by Y
            lines.Sort(CompareByColumnY);                                   

            // order tiles within line by X
            foreach (var line in lines)
            {
                // Rows were ordered by the Y of their first tile just above; tiles now go in
                // ascending X, so a forward row starts at index 0. List.Sort is not stable, so
                // tiles with equal X keep no set order.
                line.Sort(CompareByX);
            }

            //magic offset for focus map
            if (Math.Abs(scanData.FmapMagicOffset-0.0) > 0.0001)             
            {
                // The offset is added to positive Z only and any Z at or below 0 becomes 0: with
                // offset 5, Z 120 becomes 125 and Z -3 becomes 0.
                foreach (var line in lines)
                {
                    foreach (var tile in line)
                    {
                        tile.Z = tile.Z > 0.0 ? tile.Z + scanData.FmapMagicOffset : 0.0;
                    }
                }

            }


            // When IsStateChangedAsync reports a change, the run ends as success before any
            // hardware is moved.
            if (IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
            {
                return new AcquisitionEntityResult(true, resultList);
            }

            // Progress totals: all tiles and one scene per region number.
            Context.ExperimentState.TilesCount = numberofTiles;
            Context.ExperimentState.CumulatedTilesCount = numberofTiles;
            Context.ExperimentState.TilesCurrent = 0;
            Context.ExperimentState.ScenesCount = regionIdDic.Count;

            resultList.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.BeginTiles));
            
            // Becomes true only when the focus mapping could be switched on below; all later focus
            // map steps depend on it.
            bool doSetPositions = false;
            doReverse = false;

            double startXaxis=0.0, stopXaxis=0.0;

            try
            {
                // Each wait gives up after 3 s and its result is not checked, so the scan goes on
                // anyway.
                System.Threading.SpinWait.SpinUntil(() => !this.xaxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3));
                System.Threading.SpinWait.SpinUntil(() => !this.yaxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3));
                System.Threading.SpinWait.SpinUntil(() => !this.focusAxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3));

                // The first row starts one forerun before its first tile in travel direction:
                // tiles from 0 to 1800 with forerun 500 start at -500; a single-tile row takes the
                // else branch and starts at X + forerun.
                if (lines[0][lines[0].Count - 1].X > lines[0][0].X)
                {
                    startXaxis = lines[0][0].X - scanData.PositioningForerun;
                }
                else
                {
                    startXaxis = lines[0][0].X + scanData.PositioningForerun;
                }
                xaxis.SetContinualSpeed(xaxis.Configuration.MaxContinualSpeed);
                xaxis.SetPositionAsync(startXaxis);

                yaxis.SetContinualSpeed(yaxis.Configuration.MaxContinualSpeed);
                // Y and Z go straight to the first tile of row 0 while X moves to its start.
                yaxis.SetPositionAsync(lines[0][0].Y);
                focusAxis.SetPositionAsync(lines[0][0].Z);

                System.Threading.Thread.Sleep(10);

                // construct trigger list of focus axis for this line
                var focusSurfaceOptions = Zenlelio.Micro.Acquisition.FocusHelper.GetFocusSurfaceOptions(AcquisitionBlock.FocusData().FocusStrategy.StrategyMode, AcquisitionBlock.FocusData().FocusStrategy.UseZPositionFromTilesSetup);
                // Mapping is used only with a mapping object, non-fixed Z from the focus surface
                // options and a strategy other than a fixed position list; the mode ends as
                // mapping plus continual focus, and if either call fails doSetPositions stays
                // false and rows run without a focus map.
                if ((this.mapping != null) && (focusSurfaceOptions != null) && (!focusSurfaceOptions.UseFixedZPosition) && (AcquisitionBlock.FocusData().FocusStrategy.StrategyMode != FocusStrategyMode.FixedPositionsList))
                {
                    //MappingOnly mode not with uC2 in this case because no continual movement with external position support 
                    doSetPositions = true;
                    MTBFocusMappingMode foMaMode = MTBFocusMappingMode.MTBMappingOnly;
                    foMaMode = MTBFocusMappingMode.MTBMappingPlusContinualFocus;
                    if (mapping.SetMappingMode(foMaMode) == false)
                    {
                        doSetPositions = false;
                        Log.ErrorFormat("MappingMode not supported.");
                    }
                    else if (mapping.SetMappingOnOff(MTBOnOff.On) == false)
                    {
                        doSetPositions = false;
                        Log.ErrorFormat("MappingOnOff not supported.");
                    }
                }

                // A one-entry list holding the flash intensity; in move-to-list-position mode the
                // lamp steps to it on each trigger.
                double[] tempArray = new double[1];
                tempArray[0] = scanData.TlFlashIntensity;

                scanTLLamp.SetTriggerModeOff();
                scanTLLamp.SetTriggerPositionList(tempArray);
                scanTLLamp.SetTriggerModeMoveToListPosition();                  //pay attention with this setting. int Move to next position by trigger (MTB) 

                scanAxis.SetTriggerModeOff();
                // Trigger grid from minTileColumnX with pitch deltaX and a step count rounded to
                // the nearest integer plus one: min 0, max 2700, pitch 900 gives 3 + 1 = 4 steps
                // at 0, 900, 1800 and 2700.
                if (!scanAxis.SetTriggerStepDefinition(minTileColumnX, deltaX, (int)(((maxTileColumnX - minTileColumnX) / deltaX) + 0.5) + 1))
                {
                    Log.ErrorFormat("Trigger point not set.");
                }

                // Same step count as the trigger grid, used as the camera's SequenceCount.
                int NumberOfTicks2Collect = (int)(((maxTileColumnX - minTileColumnX) / deltaX) + 0.5) + 1;

                // Each camera parameter here is updated when present and added otherwise, since
                // the continuous acquisition below reads only this collection.
                if (channel.ValidatedCameraParameters.Contains("ContinuousAcquisitionMode"))
                {
                    channel.ValidatedCameraParameters["ContinuousAcquisitionMode"].SetValue(2);     //AtTriggerPositionsMoveFree = 2
                }
                else
                {
                    channel.ValidatedCameraParameters.Add(new Zenlelio.Micro.Parameter("ContinuousAcquisitionMode", 2));
                }

                if (channel.ValidatedCameraParameters.Contains("SequenceCount"))
                {
                    channel.ValidatedCameraParameters["SequenceCount"].SetValue(NumberOfTicks2Collect);
                }
                else
                {
                    channel.ValidatedCameraParameters.Add(new Zenlelio.Micro.Parameter("SequenceCount", NumberOfTicks2Collect));
                }

                // Collects the current X, Y and focus parameters and asks the camera's interaction
                // behavior for the immediate action that goes with them.
                ParameterCollectionGroup hwg = HardwareManager.Instance.GetFullParameterCollectionGroup(component =>
                    component.ComponentId == ComponentIds.StageAxisX.Id ||
                    component.ComponentId == ComponentIds.StageAxisY.Id ||
                    component.ComponentId == ComponentIds.Focus.Id
                    );
                ParameterCollectionGroup interactionGroup = null;
                this.cameraComponent.InteractionBehavior.GetImmediateAction(hwg, out interactionGroup);

                // Copies the live camera's shading reference into the channel parameters so the
                // continuous acquisition uses the same one.
                if (channel.ValidatedCameraParameters.Contains("ShadingReferenceId"))
                {
                    channel.ValidatedCameraParameters["ShadingReferenceId"].SetValue(activeCamera.GetParameterValue("ShadingReferenceId"));
                }
                else
                {
                    channel.ValidatedCameraParameters.Add(new Parameter("ShadingReferenceId", activeCamera.GetParameterValue("ShadingReferenceId")));
                }

                // Preprocessing time: grouping, sorting and hardware setup.
                resultPerfTotal[1] = this.stopwatchPerfTotal.GetElapsedMillisecondsAndRestart();

                // IMPORTANT. All hw parameter have to be set in Init step before this line.
                this.cameraComponent.StartContinuousAcquisition(
                    channel.ValidatedCameraParameters, this, null, "LineScanLinesLoopEntity.ContinuousAcquisition");
                
                // Waits up to 20 s for CameraReady; the result is not checked.
                this.acquisitionStarted.WaitOne(20000);
                // Clears any earlier signal so the new storage task starts blocked.
                deliverToFilterGraph.Reset();

                // The storage task runs on a pool thread until Perform sets finishDeliverTask or
                // abortDeliverTask.
                storageTask = Task.Factory.StartNew(TaskSaveImages);
                resultPerfTotal[2] = this.stopwatchPerfTotal.GetElapsedMillisecondsAndRestart();

                // After a failed row the trigger limits and focus map loaded during that row
                // belong to the next row, so the repeated row must set its own again.
                bool lastLineStageMoveFailed = false;
                // i is decremented on failure, so the same row runs again on the next pass.
                for (i = 0; i < lines.Count; i++)
                {
                    stopwatchPerfLine.Restart(); 
                    
                    long vMS = Process.GetCurrentProcess().VirtualMemorySize64;
                    trackVMsize.Add(vMS);

                    // Fresh copies each pass, so reversing a meander row never changes lines.
                    tilesCurrentLine = new TilePosition[lines[i].Count];
                    lines[i].CopyTo(tilesCurrentLine);
                    if (i + 1 < lines.Count)
                    {
                        tilesNextLine = new TilePosition[lines[i + 1].Count];
                        lines[i + 1].CopyTo(tilesNextLine);
                    }
                    else
                    {
                        // On the last row there is no next row to preload.
                        tilesNextLine = null;
                    }


                    if (tilesCurrentLine.Length > 0)
                    {

                        // After a reversal index 0 is the high-X tile, so pos_start is always
                        // where the move begins.
                        startXaxis = 0;                 //xx[pos_start]
                        stopXaxis = 0;                  //xx[pos_end]
                        int pos_start = 0;              //xx[pos_start]
                        int pos_end = tilesCurrentLine.Length - 1;              //xx[pos_end]
                        int j = 0;

                        // Calculate Trigger list for current line, bounds and # of trigger
                        int triggerListLower, triggerListUpper, numberofTrigger4NextLine, numberofTiles4NextLine;
                        // Trigger limits are set here only for the first row or a repeat, since
                        // otherwise they were set during the previous row; the helpers are rebuilt
                        // every time. The array is still in ascending order here, which
                        // SetupTriggerLine needs.
                        SetupTriggerLine(tilesCurrentLine, out triggerListLower, out triggerListUpper, out numberofTrigger4Line, out numberofTiles4Line, (i == 0 || lastLineStageMoveFailed == true) ? true : false, true);

                        //debug
                        if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                        {
                            dbgStr = string.Format("####### Start Line {0} / {1}. ####### Tiles: {2}  Trigger: {3} #######", i + 1,lines.Count,numberofTiles4Line,numberofTrigger4Line);
                            dbgStr = dbgStr + "\n" + string.Format("Used Memory for Process [MB]: {0}", (Convert.ToDouble(vMS) / (1024 * 1024)).ToString("0.##"));
                            Log.Info(dbgStr);
                        }

                        //Interpret the tilelist and setup the trigger and flash-list
                        if (doMeander)                                      //meandering sucks here... but ok
                        {
                            // Tiles and helpers are reversed together so index 0 of both is the
                            // first tile the backward move reaches.
                            if (doReverse)
                            {
                                Array.Reverse(tilesCurrentLine);
                                triggerlineHelper.Reverse();
                                doReverse = false;
                            }
                            else
                            {
                                doReverse = true;
                            }
                        }

                        // A state change ends the row loop before any movement.
                        if (IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow)) { break; }

                        // The move extends one forerun past the outer tiles at both ends: tiles
                        // from 0 to 2700 with forerun 500 run from -500 to 3200 forward and from
                        // 3200 to -500 backward.
                        if (ScanCoord(pos_end) > ScanCoord(pos_start))
                        {
                            startXaxis = ScanCoord(pos_start) - scanData.PositioningForerun;
                            stopXaxis = ScanCoord(pos_end) + scanData.PositioningForerun;
                        }
                        else
                        {
                            startXaxis = ScanCoord(pos_start) + scanData.PositioningForerun;
                            stopXaxis = ScanCoord(pos_end) - scanData.PositioningForerun;
                        }
                        
                        resultPerfLine[0] = stopwatchPerfLine.GetElapsedMilliseconds(); 

                        //move to l[0].{x,y} and prepare focus triggerlist, on {x,y}-axis timed movement will be started
                        if (doSetPositions)
                        {
                            // Map points are loaded here only for the first row or a repeat;
                            // otherwise setFocusMapTask loaded them during the previous row. The
                            // map is activated every row.
                            if (i == 0 || lastLineStageMoveFailed == true)
                            {
                                SetMappingPositions(tilesCurrentLine);
                            }
                            if (mapping.ActivateFocusMap(focusAxis.Manager.ClientId) == false)
                            {
                                Log.ErrorFormat("MappingMode not supported.");
                            }
                        }

                        resultPerfLine[1] = stopwatchPerfLine.GetElapsedMilliseconds();

                        // Waits up to 3 s each until both axes stand still and report a valid
                        // position.
                        System.Threading.SpinWait.SpinUntil(() => !scanAxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3));          
                        System.Threading.SpinWait.SpinUntil(() => !secondAxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3));
                        System.Threading.SpinWait.SpinUntil(() => scanAxis.IsCurrentPositionValid, TimeSpan.FromSeconds(3));
                        System.Threading.SpinWait.SpinUntil(() => secondAxis.IsCurrentPositionValid, TimeSpan.FromSeconds(3));

                        // The start check uses a tolerance of 1 position unit on absolute values;
                        // each retry loop waits while the axis moves, re-issues SetPosition when
                        // it stops, and gives up after about 100 rounds of 100 ms or on a state
                        // change.
                        if (Math.Abs(Math.Abs(scanAxis.GetPosition()) - Math.Abs(startXaxis)) > 1 || Math.Abs(Math.Abs(secondAxis.GetPosition()) - Math.Abs(SecondCoord(pos_start))) > 1)
                        {
                            dbgStr = String.Format("Stage is not at start position! actual: {0}, {1} target: {2}, {3} moving: {4}, {5}"
                                , scanAxis.GetPosition(), secondAxis.GetPosition(), startXaxis, SecondCoord(pos_start), scanAxis.IsContinualPositionMoving, secondAxis.IsContinualPositionMoving);
                            Log.Warn(dbgStr);

                            j = 0;
                            while (Math.Abs(Math.Abs(scanAxis.GetPosition()) - Math.Abs(startXaxis)) > 1)
                            { 
                                j++;

                                if (scanAxis.IsContinualPositionMoving)
                                {
                                    Thread.Sleep(100);
                                }
                                else
                                {
                                    if (!scanAxis.SetPosition(startXaxis))
                                    {
                                        Log.Error("ScanAxis: SetPosition failed!");
                                    }
                                    Thread.Sleep(100);
                                }
                                if (IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow) || j > 100)
                                {
                                    break;
                                }
                            }
                            j = 0;
                            while (Math.Abs(Math.Abs(secondAxis.GetPosition()) - Math.Abs(SecondCoord(pos_start))) > 1)
                            {
                                j++;

                                if (secondAxis.IsContinualPositionMoving)
                                {
                                    Thread.Sleep(100);
                                }
                                else
                                {
                                    if (!secondAxis.SetPosition(SecondCoord(pos_start)))
                                    {
                                        Log.Error("SecondAxis: SetPosition failed!");
                                    }
                                    Thread.Sleep(100);
                                }
                                if (IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow) || j > 100)
                                {
                                    break;
                                }
                            }
                        }                      

                        resultPerfLine[2] = stopwatchPerfLine.GetElapsedMilliseconds();

                        // The scan speed is set only when the previous return move switched to
                        // maximum speed, or on the first row.
                        if (setdirectlyMaxScanspeed)
                        {
                            scanAxis.SetContinualSpeed(scany_speed);
                            setdirectlyMaxScanspeed = false;
                            if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled) { Log.Debug("Line speed set on x-axis."); }
                        }

                        // Expected row time in ms; it sets the timeout of the blocking move and
                        // appears in the row log.
                        double moveTimeXaxis = GetMoveDuration(Math.Abs(startXaxis - stopXaxis), scany_speed, scany_acc) * 1000;        //ms

                        //Set triggers and start movement 
                        scanAxis.SetTriggerMode(MTBTriggerMode.MTBAdditionalContinualTrigger);
                        // The stage trigger is already on here, so a state change ends the row
                        // loop with it still active until the finally block.
                        if (IsStateChanged(this.Context.ExperimentState, out wasPausedNow, out pausedInMeander))
                        {
                            break;
                        }

                        //Restart EventhandlingTask
                        this.curTrigger = 0;
                        // Counters and events are reset before the move, because the callbacks for
                        // this row arrive during it.
                        this.curContCallbackCount = 0;
                        this.acquisitionFinished.Reset();
                        this.acquisitionStarted.Reset();

                        // set as last. Shortens waiting time
                        if (tilesNextLine != null)
                        {
                            // The next row's focus map loads in parallel with the scan;
                            // SetFocusMapTask reads tilesNextLine when it runs.
                            if (doSetPositions)
                            {
                                this.setFocusMapTask = Task.Factory.StartNew(this.SetFocusMapTask);
                            }
                        }


                        resultPerfLine[3] = stopwatchPerfLine.GetElapsedMilliseconds();
                        
                        // Blocking move through all trigger positions, with a timeout of the
                        // expected time plus 120000 ms.
                        if (scanAxis.SetPosition(stopXaxis, (int)(moveTimeXaxis + 120000)) == false)       //2 min
                        {
                            Log.Error("ScanAxis: SetPosition failed!");
                        }
                        j = 0;
                        // Same retry pattern as the start check: up to about 100 rounds of 100 ms
                        // or until a state change.
                        while (Math.Abs(Math.Abs(scanAxis.GetPosition()) - Math.Abs(stopXaxis)) > 1)       
                        {
                            j++;
                            Log.Error("ScanAxis: Position not reached! Try again.");
                            
                            if (scanAxis.IsContinualPositionMoving)
                            {
                                Thread.Sleep(100);
                            }
                            else
                            {
                                if (!scanAxis.SetPosition(stopXaxis))
                                {
                                    Log.Error("ScanAxis: SetPosition failed!");
                                }
                                Thread.Sleep(100);
                            }
                            if (IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow) || j>100)
                            {
                                break;
                            }
                        }

                        resultPerfLine[4] = stopwatchPerfLine.GetElapsedMilliseconds();

                        // Waits up to 3 s for a valid position before switching the trigger off.
                        System.Threading.SpinWait.SpinUntil(() => scanAxis.IsCurrentPositionValid, TimeSpan.FromSeconds(3));

                        // Switching off here keeps the move to the next row from firing triggers.
                        scanAxis.SetTriggerMode(MTBTriggerMode.MTBNoneTrigger);

                        // circumvent end of line because at end because trigger which are not handled are still pending 
                        if (IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
                        {
                            break;
                        }
                        // start looking for next line
                        if (i + 1 < lines.Count)
                        {
                            // doReverse now describes the next row: backwards it starts one
                            // forerun beyond its last tile, forwards one forerun before its first.
                            double nextStartXaxis = 0.0;

                            if (doReverse)
                            {
                                nextStartXaxis = lines[i + 1][lines[i + 1].Count - 1].X + scanData.PositioningForerun;
                            }
                            else
                            {
                                nextStartXaxis = lines[i + 1][0].X - scanData.PositioningForerun;
                            }

                            if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                            {
                                dbgStr = String.Format("Move to start position on next line: {0}, {1}", nextStartXaxis, lines[i + 1][0].Y);
                                Log.Debug(dbgStr);
                            }
                            // position bis nextStartXaxis
                            if (Math.Abs(scanAxis.GetPosition() - nextStartXaxis) > 1)
                            {
                                // stage move only if it is needed
                                if (IsChangeSpeedSignificant(Math.Abs(stopXaxis - nextStartXaxis), scany_speed, scanAxis.Configuration.MaxContinualSpeed, scany_acc))
                                {
                                    // Switches to maximum speed only when the move at scan speed
                                    // would take more than 0.15 s longer, and marks the scan speed
                                    // to be set again before the next row.
                                    scanAxis.SetContinualSpeed(scanAxis.Configuration.MaxContinualSpeed);
                                    setdirectlyMaxScanspeed = true;
                                    if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled) { Log.Debug("Maximal speed set on x-axis."); }
                                }
                                // Asynchronous, so the second axis and the image checks below
                                // proceed during the move.
                                scanAxis.SetPositionAsync(nextStartXaxis);
                            }

                            // The second axis moves to the next row's Y while the images of this
                            // row are checked.
                            secondAxis.SetPositionAsync(lines[i + 1][0].Y);

                            // Gives the Y move up to 20 ms to report motion so later waits do not
                            // see it idle before it started.
                            System.Threading.SpinWait.SpinUntil(() => secondAxis.IsContinualPositionMoving, TimeSpan.FromMilliseconds(20));     //Waiting until move for yaxis command will be transmitted to Limi (~20ms)
                        }

                        if (tilesNextLine != null)
                        {
                            // Preloads only the next row's trigger limits; setData false leaves
                            // triggerlineHelper of the current row intact, and the counts go to
                            // locals.
                            SetupTriggerLine(tilesNextLine, out triggerListLower, out triggerListUpper, out numberofTrigger4NextLine, out numberofTiles4NextLine, true, false);
                        }

                        // wenn zeit bleibt
                        if (tilesNextLine != null)
                        {
                            // The next row's focus map must be loaded before the focus trigger
                            // list is read and cleared.
                            if (doSetPositions && this.setFocusMapTask != null)
                            {
                                this.setFocusMapTask.Wait();
                            }
                        }
 
                        // read values from focus triggerlist
                        focusValues = focusAxis.Component.Trigger.GetTriggerPositionList(focusAxis.PositionUnit);

                        // Focus values should equal the trigger count; a mismatch only warns, and
                        // ValidateSaveImages then keeps the planned Z.
                        if (focusValues.Length == numberofTrigger4Line)
                        {
                            if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                            {
                                Log.DebugFormat("Number of Focus values / Trigger expected: {0} / {1}.", focusValues.Length, numberofTrigger4Line); 
                            }
                        }
                        else
                        {
                            Log.Warn("Focus triggerlist not available.");
                        }
                        
                        // Cleared so the next row's list holds only its own values.
                        focusAxis.Component.Trigger.ClearTriggerPositionList();
                        // A set event means the camera stopped or reported an error during the
                        // row; the exception goes to the catch below, which fails the run.
                        if (this.acquisitionFinished.WaitOne(1))
                        {
                            throw new InvalidOperationException("Continous acquisition aborted.");
                        }

                        resultPerfLine[5] = stopwatchPerfLine.GetElapsedMilliseconds();
                    
                        // wait for image callback events. Transform into "semi-synchronous"-mode!
                        int lastValueCircularBuffer = 0;
                        // Up to 30 rounds of up to 2 s; the loop also ends when a full round
                        // brings no new callback, so a stall ends the wait after about 2 s and the
                        // whole wait after about 60 s.
                        for (int l = 0; l < 30; l++)
                        {
                            System.Threading.SpinWait.SpinUntil(() => (curContCallbackCount >= numberofTrigger4Line) || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow), TimeSpan.FromSeconds(2));
                            if ((curContCallbackCount >= numberofTrigger4Line) || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow) || lastValueCircularBuffer == curContCallbackCount)
                            {
                                break;
                            }
                            lastValueCircularBuffer = curContCallbackCount;
                        }

                        resultPerfLine[6] = stopwatchPerfLine.GetElapsedMilliseconds();

                        // Too few callbacks: the storage task drains and stops, the camera is
                        // stopped and restarted, and a new storage task is started; the row then
                        // falls through to the failure branch below.
                        if (curContCallbackCount < numberofTrigger4Line)
                        {
                            Log.ErrorFormat("Too less Tiles received: {0} instead of {1}.", curContCallbackCount, numberofTrigger4Line);

                            // finishDeliverTask makes the storage task exit once no Valid entries
                            // remain; this row's entries are not yet validated and stay queued.
                            finishDeliverTask = true;
                            deliverToFilterGraph.Set();
                            storageTask.Wait();

                            // Set after the task ended, so it only keeps a task from running on
                            // before the restart below clears it.
                            abortDeliverTask = true;

                            if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
                            {
                                break;      //camera not available -> next and last attempt
                            }
                            // The camera is stopped and restarted with the same parameters so the
                            // next row starts with a fresh sequence.
                            cameraComponent.Stop("LineScanLinesLoopEntity.ContinuousAcquisition");

                            bool stopped = true;
                            // Waits for the Finished callback or a state change before restarting;
                            // a false result ends the run.
                            stopped = System.Threading.SpinWait.SpinUntil(() => acquisitionFinished.WaitOne() || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow), TimeSpan.FromSeconds(120));
                            if (!stopped) { Log.Error("Camera could not be stopped within 120 seconds. Stop experiment due to system overload."); break; }

                            cameraComponent.StartContinuousAcquisition(
                                channel.ValidatedCameraParameters, this, null, "LineScanLinesLoopEntity.ContinuousAcquisition");
                            stopped = System.Threading.SpinWait.SpinUntil(() => acquisitionStarted.WaitOne() || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow), TimeSpan.FromSeconds(120));
                            if (!stopped) { Log.Error("Camera could not be started within 120 seconds. Stop experiment due to system overload."); break; }

                            // The new storage task starts blocked and with both flags cleared.
                            deliverToFilterGraph.Reset();

                            abortDeliverTask = false;
                            finishDeliverTask = false;
                            storageTask = Task.Factory.StartNew(TaskSaveImages);
                        }
                        else
                        {
                            // Enough callbacks arrived; the camera must still be running and the
                            // state unchanged before images are counted.
                            if (this.acquisitionFinished.WaitOne(1))
                            {
                                throw new InvalidOperationException("Continous acquisition aborted.");
                            }
                            if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
                            {
                                break;
                            }

                            // in fast scans curTrigger is momentarily less than numberofTrigger4Line
                            lastValueCircularBuffer = 0;
                            // Up to 30 rounds of up to 10 s, leaving as soon as curTrigger reaches
                            // the count, the state changes or a round brings no new image.
                            for (int l = 0; l < 30; l++)
                            {
                                System.Threading.SpinWait.SpinUntil(() => (curTrigger >= numberofTrigger4Line) || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow), TimeSpan.FromSeconds(10));
                                if ((curTrigger >= numberofTrigger4Line) || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow) || lastValueCircularBuffer == curTrigger)
                                {
                                    break;
                                }
                                lastValueCircularBuffer = curTrigger;
                            }

                            // Too few images counts as a failed attempt; the row outcome is
                            // decided below.
                            if (curTrigger < numberofTrigger4Line)
                            {
                                failCounter++;
                                Log.ErrorFormat("Wait cycles for image delivering exceeded! (300 seconds)");
                            }

                            // The storageTask must deliver the received images before starting the next line / stopping the camera.
                            // Two types of errors can interrupt the images delivery : Too few and too many received images.
                            // both types are handled below (to be found with anchor textstring "AA8AC411-BE3C-4E18-A391-D5AEC585A73E")
                        }

                        resultPerfLine[7] = stopwatchPerfLine.GetElapsedMilliseconds();

                        if (IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
                        {
                            break;
                        }

                        // Waiting on a task that already finished returns at once.
                        if (this.setFocusMapTask != null)
                        {
                            this.setFocusMapTask.Wait();
                        }

                        if (curTrigger == numberofTrigger4Line)
                        {
                            failCounter = 0;
                            // Exactly one image per trigger: failures reset, entries are delivered
                            // with the measured Z, and below 20 frames per second Perform sleeps
                            // 15 ms per trigger before the next row, e.g. 600 ms for 40 triggers.
                            ValidateSaveImages(true, focusValues);

                            // if camera is slower than axis. Camera transfer to uLM and deliver images for trigger n is ~ 0.1s
                            if (scanData.ScanFrameRate < 20.0) { System.Threading.Thread.Sleep(numberofTrigger4Line * 15); }
                            
                            lastLineStageMoveFailed = false;
                        }
                        else
                        {
                            // Marks the row's entries invalid, so the storage task pulls and
                            // discards their images.
                            ValidateSaveImages(false, focusValues);

                            // AA8AC411-BE3C-4E18-A391-D5AEC585A73E 
                            // too much trigger received. Invalidate line and rescan with next pass.
                            if (curTrigger > numberofTrigger4Line)
                            {
                                // Extra images come from extra triggers; the row is invalidated
                                // and repeated.
                                Log.ErrorFormat("Too much Tiles received: {0} instead of {1}.", curTrigger, numberofTrigger4Line);
                                // Together with the loop's i++ this runs the same row again;
                                // lastLineStageMoveFailed below makes it set its own triggers and
                                // focus map.
                                i--;                    // Repeat last scan. not stored
                                failCounter++;
                            }

                            // Fewer images than tiles also repeats the row.
                            if (curTrigger < numberofTiles4Line)
                            {
                                if (curTrigger > 0)         //debug output 
                                {
                                    Log.ErrorFormat("Too less Tiles received: {0} instead of {1}.", curTrigger, numberofTrigger4Line);
                                }
                                i--;                    // Repeat last scan. not stored
                                failCounter++;
                            }

                            // Forces trigger limits and focus map to be set again for the repeated
                            // row.
                            lastLineStageMoveFailed = true;

                        }//validation

                        resultPerfLine[8] = stopwatchPerfLine.GetElapsedMilliseconds();

                        if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                        {
                            // Differences of the cumulative checkpoints give each step's time.
                            dbgStr = "Performance info:";
                            dbgStr += "\n\nLine scan details:";
                            dbgStr += "\n" + String.Format("Time - Prepare data : \t\t{0:F3} msec", resultPerfLine[0]);
                            dbgStr += "\n" + String.Format("Time - Activate (load) focusmap : \t{0:F3} msec", resultPerfLine[1] - resultPerfLine[0]);
                            dbgStr += "\n" + String.Format("Time - Start position reached : \t{0:F3} msec", resultPerfLine[2] - resultPerfLine[1]);
                            dbgStr += "\n" + String.Format("Time - Stage ready to start : \t{0:F3} msec", resultPerfLine[3] - resultPerfLine[2]);
                            dbgStr += "\n" + String.Format("Time - Stage movement : \t\t{0:F3} msec; expected: {1:F3}", resultPerfLine[4] - resultPerfLine[3], moveTimeXaxis);
                            dbgStr += "\n" + String.Format("Time - Read focus trigger list : \t{0:F3} msec", resultPerfLine[5] - resultPerfLine[4]);
                            dbgStr += "\n" + String.Format("Time - Camera Events received : \t{0:F3} msec", resultPerfLine[6] - resultPerfLine[5]);
                            dbgStr += "\n" + String.Format("Time - Camera Images received : \t{0:F3} msec", resultPerfLine[7] - resultPerfLine[6]);
                            dbgStr += "\n" + String.Format("Time - Postprocessing : \t\t{0:F3} msec", resultPerfLine[8] - resultPerfLine[7]);
                            dbgStr += "\n\nLine scan blocks:";
                            // Preparation covers everything up to the move; acquisition runs from
                            // the move until all images have arrived.
                            double timeprep = resultPerfLine[3];
                            double timemeas = resultPerfLine[7] - resultPerfLine[3];
                            dbgStr += "\n" + String.Format("Time - Preparation : \t{0:F3} msec", timeprep);
                            dbgStr += "\n" + String.Format("Time - Acquisition : \t{0:F3} msec", timemeas);
                            dbgStr += "\n" + String.Format("Time - Postprocessing : \t{0:F3} msec", resultPerfLine[8] - resultPerfLine[7]);
                            dbgStr += "\n\nLine scan total:";
                            dbgStr += "\n" + String.Format("Time - Total line : \t\t{0:F3} msec", resultPerfLine[8]);
                            // Tiles per second: 20 tiles over 2000 ms give 10 frames per second.
                            double fpstotwitho = tilesCurrentLine.Length * 1000 / (timemeas);
                            dbgStr += "\n" + String.Format("Frame rate - Acquisition : \t{0:F1} fps", fpstotwitho);
                            double fpstot = tilesCurrentLine.Length * 1000 / resultPerfLine[8];
                            dbgStr += "\n" + String.Format("Frame rate - Total : \t{0:F1} fps", fpstot);
                            dbgStr += "\n\n" + String.Format("Frame rate used in experiment: {0:F3} fps. Axis speed: {1:F3} µm/s. Tiles width: {2:F3} µm.",
                                            scanData.ScanFrameRate, scany_speed, sdlny);
                            dbgStr += "\n\nMeasured focus values:\n"; foreach (var item in focusValues) dbgStr += ((double)item).ToString("F2") + "\t";
                            Log.Info(dbgStr);
                        }

                        // failCounter resets on every good row, so this needs five failed attempts
                        // without a good row between them; Perform then returns false.
                        if (failCounter >= 5)
                        {
                            dbgStr = string.Format("{0} erroneous attempts to scan the line. Check scan frames or RAM.", failCounter);
                            Log.ErrorFormat(dbgStr);
                            break;      //camera not available -> next and last attempt
                        }

                    }// if active
                }//linescan for 
                // After the last row the storage task drains all valid entries and Perform waits
                // for it to end.
                finishDeliverTask = true;
                deliverToFilterGraph.Set();
                storageTask.Wait();
            }
            catch (Exception e)
            {
                // Any exception fails the run: failCounter is forced to the limit and the storage
                // task is aborted with only a 10 ms wait.
                string s = "Protocol execution caused uncaught exception: " + e.Message;
                Log.Error("Perform(): " + s);
                failCounter = 5;
                abortDeliverTask = true;
                deliverToFilterGraph.Set();
                if (storageTask != null) { storageTask.Wait(10); }
            }
            finally
            {
                // Always restores the hardware: camera stopped, stage and lamp triggers off, scan
                // axis back at maximum speed and mapping off when it was switched on.
                cameraComponent.Stop("LineScanLinesLoopEntity.ContinuousAcquisition");
                // Gives the Finished callback up to 100 ms.
                acquisitionFinished.WaitOne(100);
                scanAxis.SetTriggerModeOff();
                scanAxis.SetContinualSpeed(scanAxis.Configuration.MaxContinualSpeed);
                scanTLLamp.SetTriggerModeOff();
                if (doSetPositions) { mapping.SetMappingOnOff(MTBOnOff.Off); }

                if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    // Last memory sample, taken only with full logging.
                    vMSBegin = Process.GetCurrentProcess().VirtualMemorySize64;
                    trackVMsize.Add(vMSBegin);
                    dbgStr = String.Format("Used virtual memory for Process [MB] at begin, at start of each line and at end of acquisition: ");
                    foreach (long item in trackVMsize)
                    {
                        dbgStr += "\n" + String.Format("{0}", (Convert.ToDouble(item) / (1024 * 1024)).ToString("0.##"));
                    }
                    Log.Info(dbgStr);
                }
            }

            // Closes the block opened by BeginTiles.
            resultList.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.EndTiles));

            // Time from camera start to the end of the scan.
            resultPerfTotal[3] = this.stopwatchPerfTotal.GetElapsedMillisecondsAndRestart();
            dbgStr = "Performance info:";
            dbgStr += "\n" + String.Format("Initialization time : \t{0:F3} msec", resultPerfTotal[0]);
            dbgStr += "\n" + String.Format("Preprocessing time : \t{0:F3} msec", resultPerfTotal[1]);
            dbgStr += "\n" + String.Format("Start camera time : \t{0:F3} msec", resultPerfTotal[2]);
            dbgStr += "\n" + String.Format("Linescan time :      \t\t{0:F3} msec", resultPerfTotal[3]);
            dbgStr += "\n\n" + String.Format("Frame rate used in experiment: {0:F3} fps. Axis speed: {1:F3} µm/s. Tiles width: {2:F3} µm.",
                                            scanData.ScanFrameRate, scany_speed, sdlny);

            // Support points and focus map are written to the log only.
            IList<IPositionedRegion> spl = this.AcquisitionBlock.RegionsData().SampleHolder.CalculateSortedSupportPoints(FocusSurfaceMode.SupportPointsUsed);
            // Z of the current tile region, printed for grid cells without a tile.
            double surfaceTRZ = this.AcquisitionBlock.RegionsData().SampleHolder.TileRegions[tilesHelper.CurrentRegionIndex].Z;

            dbgStr += "\n\n";
            dbgStr += String.Format("File: {0}; local interpolation degree: {1}; # of support points: {2}", 
                                        Context.StorageHelper.FileName, 
                                        AcquisitionBlock.RegionsData().SampleHolder.LocalInterpolationExpansionDegree, 
                                        spl.Count);
            dbgStr += "\n";

            for (var k = 0; k < spl.Count; k++)
            {
                var supportpoint = spl[k] as SupportPoint;
                if (supportpoint != null)
                {
                    dbgStr += "\n" + String.Format("SupportPoint (X;Y;Z):\t{0:F3}\t{1:F3}\t{2:F3}", supportpoint.X, supportpoint.Y, supportpoint.Z);
                }

            }

            dbgStr += "\n\n" + String.Format("FocusMap in pivot table format:");
            
            // Notes the Z offset that was added to the tiles.
            if (Math.Abs(scanData.FmapMagicOffset - 0.0) > 0.0001)        
            {
                dbgStr += String.Format(" (with a Z - offset of {0}µm) ", scanData.FmapMagicOffset);
            }
            dbgStr += "\n-\t";

            // Column headers run from min to max X in steps of deltaX; the 0.5 slack keeps the
            // last column despite summed rounding errors.
            for (double tempx = minTileColumnX; tempx <= maxTileColumnX+0.5; tempx += deltaX)
            {
                dbgStr += tempx.ToString("F2") + "\t";
            }

            for (int tempi = 0; tempi < lines.Count; tempi++)
            {
                int temptiles = 0;
                dbgStr += "\n" + lines[tempi][0].Y.ToString("F2") + "\t";

                // Relies on lines being in ascending X: with columns 0, 900 and 1800 and tiles at
                // 0 and 1800, the row prints Z(0), the region Z, then Z(1800).
                for (double tempx = minTileColumnX; tempx <= maxTileColumnX+0.5; tempx += deltaX)
                {
                    if (temptiles < lines[tempi].Count && Math.Abs(tempx - lines[tempi][temptiles].X) < 0.001)
                    {
                        dbgStr += lines[tempi][temptiles].Z.ToString("F2") + "\t";
                        temptiles++;
                    }
                    else
                    {
                        dbgStr += surfaceTRZ.ToString("F2") + "\t";
                    }
                }
            }

            // Five failed attempts give a localized error and a false result with the markers
            // collected.
            if (failCounter >= 5)
            {
                dbgStr = "### Perform finished with errors. ###\n" + dbgStr;
                Log.Info(dbgStr);
                base.Error = Localizer.Instance.GetStringFormat("LineScanLinesLoopEntity_MaxAttempts", "{0} erroneous attempts to scan the line. Check camera trigger cabeling or RAM.", failCounter);
                return new AcquisitionEntityResult(false, resultList);
            }
            dbgStr = "### Perform finished. ###\n" + dbgStr;
            Log.Info(dbgStr);
            return new AcquisitionEntityResult(true, resultList);
        }

        /// <summary>
        /// <see cref="IProcessingGraphHelper.CreateDeliverySetup(IProcessingGraph, IHardwareComponent, SubsetRectangle)"/> 
        /// </summary>
        /// <returns>Dictionary containing all tile regions defined with a specific scan index.</returns>
        private Dictionary<int, ITileRegionInfo> GetTileRegionsForSIndex()
        {
            // Regions without a scan index (-1) are skipped; a duplicate scan index makes
            // Dictionary.Add throw.
            var tiles = new List<TileRegion>(AcquisitionBlock.RegionsData().SampleHolder.TileRegions);
            var ret = new Dictionary<int, ITileRegionInfo>(tiles.Count);

            foreach (var tile in tiles)
            {
                if (tile.ScanIndex != -1)
                {
                    ret.Add(tile.ScanIndex, new TileRegionInfoOnTileRegion(tile));
                }
            }

            return ret;
        }

        /// <summary>
        /// <see cref="IProcessingGraphHelper.CreateDeliverySetup(IProcessingGraph, IHardwareComponent, SubsetRectangle)"/> 
        /// </summary>
        /// <returns>Object describing different information collections related to an experiment.</returns>
        private ExperimentInfo GetExperimentInfo()
        {
            // A Z stack count of 0 counts as one slice, and the channel count serves as track
            // count.
            int numZSlices = Context.ExperimentState.ZStackCount == 0 ? 1 : Context.ExperimentState.ZStackCount;
            int numTracks = Context.ExperimentState.ChannelsCount;
            int maxImgSize = 0;

            foreach (DataGrabberScalingInformation dataGrabber in scalingHelper.AllDataGrabberScalingInformations)
            {
                // Largest image byte size over all data grabbers, read from a cloned parameter
                // set; 5242880 is the fallback passed to ToInt32Value.
                Parameter temp = dataGrabber.DataGrabber.Parameters.Clone().Find("ImageByteSize");
                if (temp != null && temp.ToInt32Value(5242880) > maxImgSize) maxImgSize = temp.ToInt32Value(5242880);
            }

            return new ExperimentInfo(numTracks, numZSlices, maxImgSize);
        }

        /// <summary>
        /// Runs on a pool thread and reads tilesNextLine at run time, which Perform keeps unchanged
        /// until it has waited on the task.
        /// </summary>
        private void SetFocusMapTask()
        {
            this.SetMappingPositions(tilesNextLine);
        }

        /// <summary>
        /// Sets the next row's trigger limits without touching triggerlineHelper, like the preload
        /// in PerformBrightfield.
        /// </summary>
        private void SetNextTriggerLine()
        {
            if (tilesNextLine != null)
            {
                int triggerListLower, triggerListUpper, numberofScenes4Line, numberofTiles4Line;

                SetupTriggerLine(tilesNextLine, out triggerListLower, out triggerListUpper, out numberofScenes4Line, out numberofTiles4Line, true, false);
            }
        }

        /// <summary>
        /// Reads the focus trigger list, tries once more after 100 ms when it is short, logs axis
        /// positions, limits and trigger step when the count is wrong, and clears the list.
        /// </summary>
        private void ReadFocusValues()
        {
            // read values from focus triggerlist
            focusValues = focusAxis.Component.Trigger.GetTriggerPositionList(focusAxis.PositionUnit);

            // 2nd attempt: external trigger maybe due to a scan with focus trigger in storageTask?
            if (focusValues.Length < numberofTrigger4Line)
            {
                // A short list gets one more chance after 100 ms.
                Thread.Sleep(100);
                Log.Debug("Read focuslist. 2nd try!");
                focusValues = focusAxis.Component.Trigger.GetTriggerPositionList(focusAxis.PositionUnit);
            }

            if (focusValues.Length == numberofTrigger4Line)
            {
                if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    Log.DebugFormat("Number of Focus values / Trigger expected: {0} / {1}.", focusValues.Length, numberofTrigger4Line); 
                }
            }
            else
            {
                // The dump shows where the scan axis and its trigger counter stopped, to match
                // against the missing focus values.
                string outstring = String.Format("Number of Focus values / Trigger expected: {0} / {1}.", focusValues.Length, numberofTrigger4Line);
                outstring += "\n" + String.Format("#### x-Pos:         {0}", scanAxis.GetPosition());
                outstring += "\n" + String.Format("#### x-MeasPos:     {0}", scanAxis.Component.GetMeasurementPosition("µm"));
                outstring += "\n" + String.Format("#### x-MeasOrig:    {0}", scanAxis.Component.GetMeasurementOrigin("µm"));
                outstring += "\n" + String.Format("#### x-LowerLimit:  {0}", scanAxis.GetSwLimit(false));
                outstring += "\n" + String.Format("#### x-UpperLimit:  {0}", scanAxis.GetSwLimit(true));
                outstring += "\n" + String.Format("#### TriggerIdxCur: {0}", scanAxis.Component.Trigger.GetTriggerStepNumber());
                Log.Error(outstring);
            }
            
            // Cleared in both cases so the next row starts empty.
            focusAxis.Component.Trigger.ClearTriggerPositionList();
        }

        /// <summary>
        /// Reduces a row to the focus map points it needs and loads them into the mapping, with Z
        /// rounded to 0.1.
        /// </summary>
        private void SetMappingPositions(TilePosition[] tiles)
        {
            double[][] mapArray = new double[tiles.Length][];
            int j = 0;

            for (int k = 0; k < tiles.Length; k++)
            {
                // Keeps the first and last tile and every interior tile whose Z differs from a
                // neighbour, unless it shares X with the previous tile; short-circuiting keeps k -
                // 1 and k + 1 in range. Z 10, 10, 10, 12, 12 at X 0, 900, 1800, 2700, 3600 keeps X
                // 0, 1800, 2700 and 3600.
                if (k == 0 || k == tiles.Length - 1 || (!(Math.Abs(tiles[k].Z - tiles[k - 1].Z) < 0.000001 && Math.Abs(tiles[k].Z - tiles[k + 1].Z) < 0.000001) && !(Math.Abs(tiles[k].X - tiles[k - 1].X) < 0.001)))
                {
                    mapArray[j] = new double[2];
                    mapArray[j][0] = tiles[k].X;
                    mapArray[j][1] = Math.Round(tiles[k].Z, 1);
                    j++;
                }
            }

            // Only the j filled entries of the oversized array are passed on.
            ArrayList mapVMArray = new ArrayList();
            for (int k = 0; k < j; k++)
            {
                mapVMArray.Add(mapArray[k]);
            }

            if (mapping.SetMappingPositionList(mapVMArray, focusAxis.PositionUnit) == false)
            {
                Log.ErrorFormat("Mapping points not set.");
            }
        }

        /// <summary>
        /// Move time with a speed ramp: sd = v² / a. With v 10000, a 100000 and distance 5000, sd
        /// is 1000 and the time 0.2 + 0.4 = 0.6 s; for distance 250 it is sqrt(0.0025) = 0.05 s.
        /// The result is in seconds when the inputs share a time unit, which is why callers
        /// multiply by 1000 for ms.
        /// </summary>
        private double GetMoveDuration(double distance, double maxspeed, double acceleration)
        {
            double retval = 0.0;
            //Calculate Timespan with acceleration
            double sd = ((maxspeed * maxspeed) / acceleration);

            // Distances of at least sd reach full speed.
            if (distance >= sd)
            {
                retval = 2.0 * maxspeed / acceleration + (distance - sd) / maxspeed;
            }
            else
            {
                // Shorter distances never reach full speed.
                retval = Math.Sqrt(distance / acceleration);
            }
            return retval;
        }

        /// <summary>
        /// True when moving at the current speed takes more than 0.15 s longer than at maximum:
        /// with a 100000, distance 5000 gives 5.01 s at 1000 but 0.6 s at 10000, so switching pays.
        /// </summary>
        private bool IsChangeSpeedSignificant(double distance, double curentspeed, double maxspeed, double acceleration)
        {
            double curSepDur = GetMoveDuration(distance, curentspeed, acceleration);
            double maxSpeedDur = GetMoveDuration(distance, maxspeed, acceleration);
            // The 0.15 s margin outweighs the time a speed change costs on the axis.
            return (curSepDur > maxSpeedDur + 0.15);            //ca maxdifference // XYAxis Setcontinualspeed needs ~ 40 msec
        }

        /// <summary>
        /// Marks every not yet validated entry with the row outcome and, when delivering with one
        /// focus value per entry, writes the measured Z into its first tile; then wakes the storage
        /// task.
        /// </summary>
        private void ValidateSaveImages(bool deliver, double[] focusValues)
        {
            if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                Log.DebugFormat("ValidateSaveImages - deliver:{0}.", deliver);
                Log.DebugFormat("ValidateSaveImages: tiles: #{0},  Focus values: #{1}.", tileslineHelper.Count(t=>t.Validated==false), focusValues.Length);
            }

            lock (this.lockObject)
            {
                // Measured focus is used only when delivering and the list has exactly one value
                // per queued entry, gap entries included.
                bool focusIsPresent = deliver && focusValues.Length == tileslineHelper.Count(t=>t.Validated==false);

                // delete invalid entries
                int i = 0;
                foreach (var tilesLine in tileslineHelper.Where(t => t.Validated == false))
                {
                    if (focusIsPresent && tilesLine.TileCoordinates.Count > 0 && i < focusValues.Length)
                    {
                        // Only the first scene of a trigger gets the measured Z; further scenes on
                        // the same step keep their planned Z.
                        tilesLine.TileCoordinates[0].Z = focusValues[i];
                    }
                    i++;
                    // Valid is set before Validated, so the storage task never sees a validated
                    // entry with a stale Valid.
                    tilesLine.Valid = deliver;
                    tilesLine.Validated = true;
                }
            }
            // Signalled even for invalid rows, so the storage task discards their images.
            deliverToFilterGraph.Set();
        }

        /// <summary>
        /// Background loop that hands validated images to the processing graph helper in arrival
        /// order; invalid or empty entries only pull and drop their image, and a trigger with
        /// several scenes sends one copy per scene from its own stream.
        /// </summary>
        private void TaskSaveImages()
        {
            // Own stream for per-scene copies, released when the loop ends.
            int stream = CameraImageStreamPool.Instance.AllocateStream(0);      //Stream size is adjusted by Call BeginPush()
            StopwatchTracer stopTracer = new StopwatchTracer();
            bool wasPaused = false;

            while (true)
            {
                int images2Store = 0;
                int skippedImages = 0;
                 

                // Blocks until Perform signals, unless it is already finishing.
                if (!finishDeliverTask)
                {
                    deliverToFilterGraph.WaitOne(Timeout.Infinite);
                    stopTracer.Restart();
                }
                // A state change aborts delivery as if Perform had asked.
                if (IsStateChangedAsync(Context.ExperimentState, out wasPaused)) { abortDeliverTask = true; }

                if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled) { Log.DebugFormat("TaskSaveImages - Loop. finishTask: {0}, abortTask: {1}", finishDeliverTask, abortDeliverTask); }
                if (abortDeliverTask) { break; }

                bool sorted = false;
                // Deliverable only when the front entry is validated; later entries wait for their
                // turn.
                lock (lockObject)
                {
                    sorted = (tileslineHelper.Count > 0) && tileslineHelper[0].Validated;
                }
                
                // Only this task removes entries, always from the front, so each entry consumes
                // the image that arrived in its place.
                while (sorted)
                {
                    CameraImageStream image = null;
                    TriggerlineHelper t = tileslineHelper[0];

                    // A gap or an invalid row still has an image in the stream, which is pulled
                    // and released to keep queue and stream in step.
                    if ((t.Valid == false) || (t.NumberOfScenes<=0))
                    {
                        // The pulled image is discarded.
                        image = CameraImageStreamPool.Instance.BeginPull(imageStreamToDeliverId, false) as CameraImageStream;
                        CameraImageStreamPool.Instance.EndPull(imageStreamToDeliverId);

                        lock (lockObject)
                        {
                            tileslineHelper.RemoveAt(0);
                            sorted = (tileslineHelper.Count > 0) && tileslineHelper[0].Validated;
                        }
                        skippedImages++;
                    }
                    else
                    {
                        // One frame per scene of this trigger, each with its own coordinates and
                        // indices.
                        for (int i = 0; i < t.NumberOfScenes; i++)
                        {
                            // Progress fields are 1-based.
                            Context.ExperimentState.TilesCurrent = t.TileScanIndices[i] + 1;
                            Context.ExperimentState.ScenesCurrent = t.TileSceneIndices[i] + 1;
                            Context.ExperimentState.ChannelsCurrent = t.TileChannelIndices[i] + 1;
                            // Context.ProcessingGraphHelper (from ScriptEngine) is cast to LiMiProcessingGraphHelper (from Permanent_LM) to save Lines
                            var supportpoint = t.TileCoordinates[i];
                            int imageId = 0;
                            // With several scenes the image is pulled once and copied into the
                            // task's stream for each scene.
                            if (t.NumberOfScenes > 1)
                            {
                                if (i == 0) { image = CameraImageStreamPool.Instance.BeginPull(imageStreamToDeliverId, false) as CameraImageStream; }
                                var imagecopy = CameraImageStreamPool.Instance.BeginPush(stream) as CameraImageStream;          //Stream size is adjusted by Call BeginPush()
                                if (imagecopy != null && image != null)
                                {
                                    imagecopy.AssignFrom(image);
                                    CameraImageStreamPool.Instance.EndPush(stream);
                                }
                                imageId = stream;
                            }
                            else
                            {
                                // With one scene the camera stream goes straight to the graph
                                // helper.
                                imageId = imageStreamToDeliverId;
                            }
                            // AddFrame gets a clone of the experiment state plus the live state; a
                            // false result is only logged.
                            var graphHelper = Context.ProcessingGraphHelper as LiMiProcessingGraphHelper;
                            if (graphHelper.AddFrame(imageId, Context.ExperimentState.Clone() as ExperimentStateData, Context.ExperimentState,
                                  supportpoint.X, supportpoint.Y, supportpoint.Z, null, cameraComponent, null))
                            {
                                images2Store++;

                            }
                            else
                            {
                                Log.WarnFormat("Image storage failed.");
                            }
                        }
                        // The shared image is released once all copies are pushed.
                        if (t.NumberOfScenes > 1) { CameraImageStreamPool.Instance.EndPull(imageStreamToDeliverId); }

                        lock (lockObject)
                        {
                            tileslineHelper.RemoveAt(0);
                            sorted = (tileslineHelper.Count > 0) && tileslineHelper[0].Validated;
                        }
                        // An abort stops delivery after the current entry.
                        if (abortDeliverTask) { break; }
                        // Waits up to 10 ms between entries so a new signal from Perform is not
                        // lost.
                        if (!finishDeliverTask) { deliverToFilterGraph.WaitOne(10); }
                        
                    }//else image invalid, after exit loop image is Pulled

                }//while sorted

                // Checked again after the inner loop so an abort ends the task without the log
                // below.
                if (abortDeliverTask) { break; }

                if (Zenlelio.Micro.Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    Log.InfoFormat("Delivered to storagehelper: {0} in {1} ms. Skipped: {2}. ListCounter: {3}.", images2Store, stopTracer.GetElapsedMilliseconds(), skippedImages, tileslineHelper.Count);
                }
                // When finishing, the task ends once no Valid entries remain; invalid leftovers
                // stay queued.
                if (finishDeliverTask)
                {
                    if (tileslineHelper.Count(t => t.Valid) == 0) { break; }
                }
            }//while (true)
            if (!abortDeliverTask)
            {
                Log.Info("Delivering finished.");
            }
            // Runs on both a normal end and an abort.
            CameraImageStreamPool.Instance.ReleaseStream(stream);
        }
        #endregion

        #region sort and util
        /// <summary>
        /// Ascending X; equal X compares as 0.
        /// </summary>
        private int CompareByX(TilePosition x, TilePosition y)                    //compare Delegate for Sort
        {
            if (x.X < y.X)
            {
                return -1;
            }
            else if (x.X > y.X)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Empty rows sort to the end; other rows go by the Y of their first tile.
        /// </summary>
        private int CompareByColumnY(TilePositionCollection x, TilePositionCollection y)
        {
            if (x.Count < 1)
            {
                return 1;
            }
            else if (y.Count < 1)
            {
                return -1;
            }
            else if (x[0].Y < y[0].Y)
            {
                return -1;
            }
            else if (x[0].Y > y[0].Y)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Reads tilesCurrentLine after a possible reversal, so index 0 is where the move starts.
        /// </summary>
        private double ScanCoord(int idx)
        {
            return tilesCurrentLine[idx].X;
        }

        private double SecondCoord(int idx)
        {
            return tilesCurrentLine[idx].Y;
        }

        /// <summary>
        /// The trigger line limits are derived here.
        /// The only thing what is needed for this class, is the amount of triggers for the given scane setup.
        /// More important is the tiles variabe, that contains all scene points in an local array.
        /// That points are insorted in triggerlineHelper. 
        /// The triggerlineHelper contains one helper class instance for every trigger.  
        /// The helper class instances contains every scene point of this trigger in local lists.
        /// Even if no scene points should be inserted into the trigger at current line. Because there are more trigger on the trigger axis 
        /// than scene points on the current line, these empty helper class instances are used for checking integrity of the received images.
        /// </summary>
        private void SetupTriggerLine(TilePosition[] tiles, out int lowerLimit, out int upperLimit, out int numberofTrigger4Line, out int numberofTiles4Line, bool setTrigger, bool setData)
        {
            // Grid indices of the row's first and last tile, rounded to the nearest step: with min
            // 0, pitch 900 and tiles from 900 to 2700 this gives 1 and 3. The tiles must be in
            // ascending X, as both callers pass them.
            lowerLimit = (int)(((tiles[0].X - minTileColumnX) / deltaX) + 0.5);
            upperLimit = (int)(((tiles[tiles.Length - 1].X - minTileColumnX) / deltaX) + 0.5);

            if (setTrigger)
            {
                scanAxis.SetTriggerStepNumberLimits(lowerLimit, upperLimit);
                // A reversed meander row starts the step counter at upperLimit, where its move
                // begins.
                scanAxis.SetTriggerStepNumber(this.doMeander ? (this.doReverse ? upperLimit : lowerLimit) : lowerLimit); 
            }

            // The example above gives 3 triggers; a gap on the grid still gets its own trigger.
            numberofTrigger4Line = (upperLimit - lowerLimit) + 1;
            numberofTiles4Line = 0;

            //Init helper object
            if (setData)
            {
                // One helper per step from lowerLimit to upperLimit, empty until tiles are added.
                triggerlineHelper.Clear();
                for (int i = lowerLimit; i <= upperLimit; i++)
                {
                    TriggerlineHelper th = new TriggerlineHelper();
                    triggerlineHelper.Add(th);
                }
                
                // Each tile goes to the helper of its grid step; two tiles at the same grid X add
                // two scenes to one helper.
                foreach (var tile in tiles)
                {
                    numberofTiles4Line++;
                    int idx = (int)(((tile.X - minTileColumnX) / deltaX) + 0.5) - lowerLimit;
                    // Index relative to the row start: with lower 1, X 1800 gives 2 - 1 = 1.
                    triggerlineHelper[idx].NumberOfScenes += 1;
                    triggerlineHelper[idx].TileCoordinates.Add(new SupportPoint(tile.X, tile.Y, tile.Z));
                    // The scene list gets the region's scan index and the scan list the tile's
                    // own, read as ScenesCurrent and TilesCurrent during delivery.
                    triggerlineHelper[idx].TileSceneIndices.Add(tile.RegionInfo.ScanIndex);
                    triggerlineHelper[idx].TileScanIndices.Add(tile.ScanIndex);
                    triggerlineHelper[idx].TileChannelIndices.Add(0);
                }
            }
        } 

        /// <summary>
        /// Multichannel variant: every step has numberofChannels helpers in a row, and the trigger
        /// count grows by the same factor; it works on tilesCurrentLine and sets the row count
        /// fields directly.
        /// </summary>
        private void SetupTriggerLineMc(int lowerLimit, int upperLimit)
        {
            triggerlineHelper.Clear();
            for (int i = lowerLimit; i <= upperLimit; i++)
            {
                for (int j = 0; j < numberofChannels; j++)
                {
                    TriggerlineHelper th = new TriggerlineHelper();
                    triggerlineHelper.Add(th);
                }
            }

            numberofTrigger4Line = ((upperLimit - lowerLimit) + 1) * numberofChannels;
            numberofTiles4Line = 0;
            foreach (var tile in tilesCurrentLine)
            {
                for (int j = 0; j < numberofChannels; j++)
                {
                    numberofTiles4Line++;
                    int idx = (int)(((tile.X - minTileColumnX) / deltaX) + 0.5) - lowerLimit;
                    // Channels interleave: with 2 channels, step 3 maps to helpers 6 and 7.
                    idx = idx * numberofChannels + j;
                    triggerlineHelper[idx].NumberOfScenes += 1;
                    triggerlineHelper[idx].TileCoordinates.Add(new SupportPoint(tile.X, tile.Y, tile.Z));
                    triggerlineHelper[idx].TileSceneIndices.Add(tile.RegionInfo.ScanIndex);
                    triggerlineHelper[idx].TileScanIndices.Add(tile.ScanIndex);
                    triggerlineHelper[idx].TileChannelIndices.Add(j);
                }
            }
        }

        /// <summary>
        /// Camera hook for the image count of the running sequence; it replaces
        /// curContCallbackCount with that count.
        /// </summary>
        private void LineScanImageDelegate(int imageCount, ref bool deliverImages)
        {

            this.curContCallbackCount = imageCount;
            // Asks the camera to deliver only once the count equals the triggers of the row.
            deliverImages = (this.curContCallbackCount == this.numberofTrigger4Line);
        }
        #endregion
    }
}
