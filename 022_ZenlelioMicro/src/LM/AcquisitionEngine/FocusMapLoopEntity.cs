/*
 * Builds a focus map: at each support point of the sample holder it sweeps the focus through a
 * z-range in hardware step-trigger mode, captures one camera frame per step and fits the frames'
 * sharpness to find the best z. Perform runs the stage, focus and camera on the calling thread.
 * The camera callback queues one SaveTilesHelper per frame under lockObject, and Perform then
 * accepts or rejects the queued frames of each point. CalculationAndStorageThread drains that
 * queue, computing sharpness in tasks, fitting the maximum and optionally passing frames to the
 * processing graph. InitializeCore must run first, because it resolves the axes, lamp, camera and
 * channel that Perform uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Tiles;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Components.Cameras;
using Zenlelio.Micro.Components.Compounds;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.RawImageDecoders;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Cameras;
using CyriTix.Codecs;
using Zenlelio.Micro.Metadata;
using ZENLELIO.MTB.Api;
using ThreadState = System.Threading.ThreadState;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Loop entity for acquiring tiles using MTB lib
    /// </summary>
    [LoopEntity("FocusMapSetup")]
    public class FocusMapLoopEntity : LoopEntity, ICameraComponentEventSink
    {
        #region Private members

        /// <summary>
        /// Slot indices of the four Gaussian fit parameters, in the order in which Gaussian fills
        /// its derivative vector and FindGaussianCenter seeds its start values.
        /// </summary>
        private const int IndexY0 = 0;
        private const int IndexA = 1;
        private const int IndexSigma = 2;
        private const int IndexMu = 3;

        /// <summary>
        /// Set by CameraReady. Perform waits on it after every start of continuous acquisition,
        /// including the restart after too few frames arrived.
        /// </summary>
        private AutoResetEvent acquisitionStarted = new AutoResetEvent(false);
        /// <summary>
        /// Set by Finished and by Error, so Perform's wait after stopping the camera also ends when
        /// the camera reports an error.
        /// </summary>
        private AutoResetEvent acquisitionFinished = new AutoResetEvent(false);
        /// <summary>
        /// Wakes CalculationAndStorageThread. It is set by ValidateSaveImages once a point's frames
        /// are judged, and by Perform when it asks the worker to finish.
        /// </summary>
        private AutoResetEvent deliverToFilterGraph = new AutoResetEvent(false);
        /// <summary>
        /// Set by the worker after each fit, successful or not. Perform resets it at the start of
        /// every point and waits on it before the at-focus shot or before moving on.
        /// </summary>
        private AutoResetEvent calculationFitFinished = new AutoResetEvent(false);
        /// <summary>
        /// Guards saveTilesHelper, which is appended to by the camera callback, flagged by
        /// ValidateSaveImages and emptied from the front by the worker thread.
        /// </summary>
        private object lockObject = new object();
        private DateTime seriesStart = new DateTime();
        private DateTime seriesEnd = new DateTime();
        private string autofocError = string.Empty;
        /// <summary>
        /// Millisecond timeout of the synchronous sweep move; Perform recomputes it for every point
        /// from the travel distance and the current focus speed.
        /// </summary>
        private int timeout4Z = 30000;

        private LiMiExperimentController controller;
        private TilesHelper tilesHelper;
        private ScalingHelper scalingHelper;
        private FocusHelper focusHelper;
        private ICameraComponent cameraComponent;
        private Camera activeCamera;

        private ChannelData channel;
        /// <summary>
        /// finishDeliverTask lets the worker end once no valid entries remain; abortDeliverTask
        /// makes it stop at its next check. Both are set back to false only where Perform restarts
        /// the worker after a camera restart.
        /// </summary>
        private bool finishDeliverTask = false;
        private bool abortDeliverTask = false;
        private Thread calculationAndStorageThread = null;
        /// <summary>
        /// Frame descriptors of the current point in trigger order, so entry i holds the z at which
        /// trigger i fires. SetupTriggerTilesHelper rebuilds the list for each point.
        /// </summary>
        private List<SaveTilesHelper> triggerlineHelper = new List<SaveTilesHelper>();
        /// <summary>
        /// Queue of descriptors for frames actually delivered, each cloned from triggerlineHelper
        /// by NotifyImageAvailable. The worker consumes it front first, and each entry pairs with
        /// one frame pulled from the image pool.
        /// </summary>
        private List<SaveTilesHelper> saveTilesHelper = new List<SaveTilesHelper>();
        private FocusMapData focusMapData;
        /// <summary>
        /// One TilePosition per finished fit, in the order the worker finishes them. A failed fit
        /// is stored with Z 0, which is why the readers of this list only trust Z values above 1.
        /// </summary>
        private List<TilePosition> resultList = new List<TilePosition>();
        /// <summary>
        /// Pool stream id from the latest camera callback; the worker pulls every frame it handles
        /// from this id.
        /// </summary>
        private int imageStreamToDeliverId = -1;
        private MtbAxis xaxis;
        private MtbAxis yaxis;
        private MtbFocus focusAxis;
        /// <summary>
        /// Focus continual speed saved by GetOriginSpeed before the speed changes per sweep, and
        /// written back by RestoreSpeed at the end.
        /// </summary>
        private double originalSpeed = 0;
        private MtbLamp scanTLLamp;
        private object errorObject;

        /// <summary>
        /// zLowerLimit and zUpperLimit hold the clamped limits of the point being scanned.
        /// zMinLimit and zMaxLimit hold the axis range, narrowed by software limits. zFit is the
        /// last fitted focus, or 0 after a failed fit.
        /// </summary>
        double zLowerLimit;
        double zUpperLimit;
        double zMinLimit;
        double zMaxLimit;
        double zStepSize;
        double zFit;

        /// <summary>
        /// curTrigger counts NotifyImageAvailable calls for the current point. curContCallbackCount
        /// counts camera callbacks, or is overwritten with the line-scan image count.
        /// numberofTrigger4Line is the number of frames expected per point.
        /// </summary>
        int curTrigger;
        int curContCallbackCount;
        int numberofTrigger4Line;
        /// <summary>
        /// Set by the first line-scan delegate call; after that, Perform no longer waits for each
        /// point's fit before moving on.
        /// </summary>
        bool lineScanAcquisitionUsed = false;

        #region Performance

        private Stopwatch sw;
        private StopwatchTracer stopwatchPerfTotal = new StopwatchTracer();
        private StopwatchTracer stopwatchPerfPoint = new StopwatchTracer();
        private double[] resultPerfTotal = new double[5]; // 0: init, 1: preprocessing, 2: camera start, 3: main, 4:postprocessing, 
        private double[] resultPerfPoint = new double[20]; // 0: preprocessing, 1: start position_Reached, 2: focus wait ready, 3: focus, 4:camera callback, 5: images, 6:postprocessing
        private List<ImageSubBlock> imageSubBlocks = new List<ImageSubBlock>();

        #endregion

        /// <summary>
        /// Describes one triggered frame: its stage position and z, its scene, scan, channel and
        /// z-stack indices, whether the worker uses it for sharpness (Calculate) and whether it is
        /// stored (StoreImage). Validated records that Perform has judged the point's frame count,
        /// and Valid that it accepted the frames. NumberOfZlayer tells the worker how many
        /// Calculate frames make up one stack before it fits. Clone copies the flags and list
        /// contents into fresh lists, so clearing triggerlineHelper for the next point leaves
        /// queued entries intact; the SupportPoint objects are still shared by reference.
        /// </summary>
        private class SaveTilesHelper
        {
            public SaveTilesHelper(int zLayer)
            {
                // New entries start unvalidated and rejected, so the worker holds them back until
                // ValidateSaveImages decides on their point.
                Valid = false;
                Validated = false;
                Calculate = true;
                StoreImage = false;
                NumberOfZlayer = zLayer;
                TileCoordinates = new List<SupportPoint>();
                TileSceneIndices = new List<int>();
                TileScanIndices = new List<int>();
                TileChannelIndices = new List<int>();
                TileZStackIndices = new List<int>();
            }

            public bool Valid { get; set; }
            public bool Validated { get; set; }
            public bool Calculate { get; set; }
            public bool StoreImage { get; set; }

            public int NumberOfZlayer { get; set; }

            public List<SupportPoint> TileCoordinates { get; set; }
            public List<int> TileSceneIndices { get; set; }
            public List<int> TileScanIndices { get; set; }
            public List<int> TileChannelIndices { get; set; }
            public List<int> TileZStackIndices { get; set; }

            public object Clone()
            {
                SaveTilesHelper ret = new SaveTilesHelper(this.NumberOfZlayer);
                ret.Valid = this.Valid;
                ret.Validated = this.Validated;
                ret.Calculate = this.Calculate;
                ret.StoreImage = this.StoreImage;
                ret.NumberOfZlayer = this.NumberOfZlayer;
                foreach (SupportPoint item in TileCoordinates)
                {
                    ret.TileCoordinates.Add(item);
                }
                foreach (int item in TileSceneIndices)
                {
                    ret.TileSceneIndices.Add(item);
                }
                foreach (int item in TileScanIndices)
                {
                    ret.TileScanIndices.Add(item);
                }
                foreach (int item in TileChannelIndices)
                {
                    ret.TileChannelIndices.Add(item);
                }
                foreach (int item in TileZStackIndices)
                {
                    ret.TileZStackIndices.Add(item);
                }
                return ret;
            }
        }

        /// <summary>
        /// Target size for the autofocus ROI search in FindRoi. It stays at zero, which disables
        /// the search, unless the block's software autofocus region is at least 10 by 10.
        /// </summary>
        protected Size AutofocusRoiSize { get; set; }

        #endregion
        #region Properties

        /// <summary>
        /// True only when the block has focus map data marked activated. Otherwise Perform skips
        /// the whole focus run and just performs the child entities.
        /// </summary>
        protected override bool IsActivated
        {
            get
            {
                if (this.AcquisitionBlock == null)
                    return false;
                FocusMapData focusMap = this.AcquisitionBlock.FocusMapData();
                if (focusMap == null)
                    return false;
                return focusMap.IsActivated;
            }
        }

        /// <summary>
        /// Acquisition block containing the setup
        /// </summary>
        protected AcquisitionBlockData AcquisitionBlock
        {
            get { return this.ExperimentBlock as AcquisitionBlockData; }
        }

        #endregion
        #region Constructor

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(FocusMapLoopEntity));
        private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(FocusMapLoopEntity));
        #endregion
        public FocusMapLoopEntity()
        {
        }

        public static double GetEstimatedTime()
        {
            return 0;
        }

        public void Reset(object userData)
        {
        }

        public void Progress(ITaskProgress progress, object userData)
        {
        }

        public void Progress(int progress, bool needsUpdate, object userData)
        {

        }

        public void Finished(object userData)
        {
            acquisitionFinished.Set();
        }

        public void Error(string errorId, string message, object userData)
        {
            // Keeps the camera's error message as an exception and releases any wait for the
            // camera to stop.
            this.errorObject = new Exception(message);
            acquisitionFinished.Set();
        }

        public void Update(ParameterCollection parameters, object userData)
        {
        }

        public void CameraReady(string message, object userData)
        {
            acquisitionStarted.Set();
        }

        /// <summary>
        /// Runs for each camera frame. It records the pool stream id and queues a copy of the
        /// descriptor at the current trigger index, so the n-th frame of a point gets the n-th z.
        /// Frames beyond the descriptor list are only logged, but they still raise curTrigger,
        /// which lets Perform detect too many frames and repeat the point.
        /// </summary>
        public bool NotifyImageAvailable(int imageId, object userData)
        {
            curContCallbackCount++;
            imageStreamToDeliverId = imageId;
            if (curTrigger < this.triggerlineHelper.Count)
            {
                lock (lockObject)
                {
                    this.saveTilesHelper.Add((SaveTilesHelper)this.triggerlineHelper[curTrigger].Clone());
                }
            }
            else
            {
                Log.Error("NotifyImageAvailable: Current trigger counter greater than expected.");
            }
            curTrigger++;
            return true;
        }

        public bool NotifyBlockAvailable(int imageId, object userData, object eventData, SubsetBounds bounds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// performs the loop entity
        /// </summary>
        /// <returns></returns>
        public override AcquisitionEntityResult Perform()
        {
            // Measures the time since InitializeCore restarted the total stopwatch; it is logged
            // as initialization time.
            resultPerfTotal[0] = stopwatchPerfTotal.GetElapsedMillisecondsAndRestart();

            HighLevelProtocolSerial highLevelProtocolList = new HighLevelProtocolSerial(this.Context);
            string strText = string.Empty;
			bool wasPausedNow = false;
            bool wasStopped = false;

            ////init some data used
            ApplyParameterCollectionsAsyncRequest nextAsync = new ApplyParameterCollectionsAsyncRequest();
            // Counts consecutive failed attempts at the same point. It is reset to 0 on a correct
            // frame count, and at 5 the loop gives up and Perform returns an error.
            int denyError = 0;
            focusMapData = this.AcquisitionBlock.FocusMapData();
            zLowerLimit = focusMapData.LowerLimit;
            zUpperLimit = focusMapData.UpperLimit;
            zStepSize = focusMapData.StepSize;

            // Scan limits are later clamped to this range: the configured axis range, narrowed to
            // the software limits where those are enabled. focusAxis must have been set by
            // InitializeCore.
            zMinLimit = focusAxis.Configuration.MinPosition;
            if (focusAxis.IsSwLimitEnabled(false))
                zMinLimit = focusAxis.GetSwLimit(false);
            zMaxLimit = focusAxis.Configuration.MaxPosition;
            if (focusAxis.IsSwLimitEnabled(true))
                zMaxLimit = focusAxis.GetSwLimit(true);

            // Clears any focus trigger left over from earlier use. The camera's Trigger parameter
            // is then forced on, because frames are taken only on hardware pulses; if it was off,
            // a warning is logged first.
            focusAxis.SetTriggerModeOff();
            if (channel.ValidatedCameraParameters.Contains("Trigger"))
            {
                if (!channel.ValidatedCameraParameters["Trigger"].ToBooleanValue(false))
                {
                    Log.WarnFormat("Camera trigger has to be used!");
                }
                channel.ValidatedCameraParameters["Trigger"].SetValue(true);
            }

            // With focus mapping inactive, only the child entities run and their result is kept.
            if (!IsActivated)
            {
                AcquisitionEntityResult childResult = this.PerformChild();
                highLevelProtocolList.Entries.Add(childResult.Result as HighLevelProtocolList);
                return new AcquisitionEntityResult(childResult.Success, highLevelProtocolList);
            }

            if (!RegionsLoopEntity.CheckStage())
            {
                base.Error = Zenlelio.Micro.Localizer.Instance.GetString("LoopEntity_StageNA", "Stage not available or not motorized.");
                return new AcquisitionEntityResult(false, highLevelProtocolList);
            }

            nextAsync.ParameterGroup = new ParameterCollectionGroup();
            // Takes over the autofocus region size only when both sides are at least 10; smaller
            // regions leave AutofocusRoiSize at zero.
            if (AcquisitionBlock.FocusData() != null)
            {
                Rect roi = AcquisitionBlock.FocusData().SoftwareAutofocusParameters.AutofocusRegion;
                if (roi.Size.Width >= 10d && roi.Size.Height >= 10d)
                    AutofocusRoiSize = roi.Size;
            }

            // The sorted support points set the visit order, and therefore the order of the
            // entries in resultList.
            IList<IPositionedRegion> focusMapScanPoints = this.AcquisitionBlock.RegionsData().SampleHolder.CalculateSortedSupportPoints(FocusSurfaceMode.FocusMap, false, true);

            if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
            { // stop
                return new AcquisitionEntityResult(true, highLevelProtocolList);
            }
            // Progress counts one tile per support point. When stacks are stored, the plane count
            // is rounded: limits 0 and 100 with step 10 give (int)(10 + 0.5) + 1 = 11.
            Context.ExperimentState.TilesCount = focusMapScanPoints.Count;
            Context.ExperimentState.CumulatedTilesCount = focusMapScanPoints.Count;
            Context.ExperimentState.TilesCurrent = 0;
            if (focusMapData.StoreImageZstack)
            {
                Context.ExperimentState.ZStackCount = (int)(((zUpperLimit - zLowerLimit) / zStepSize) + 0.5) + 1;
            }
            ServiceManager.Instance.TakeResponseAsync(new ResponseTask(this.Context.ExperimentRequest, "ExperimentState", Context.ExperimentState.Clone() as ExperimentStateData));
            highLevelProtocolList.Entries.Add(new HighLevelProtocolMarker(this.Context, HighLevelProtocolMarker.MarkerType.BeginTiles));

            sw = Stopwatch.StartNew();

            seriesStart = DateTime.UtcNow;
            seriesEnd = DateTime.UtcNow;

            SupportPoint focusMapStartPosition = null;
            SupportPoint focusMapNextPosition = null;
            // Saves the focus speed before any sweep changes it, so RestoreSpeed can put it back.
            GetOriginSpeed();
            double zStart = 0;
            // Starts the move to the first point asynchronously, after waiting up to 3 s per axis
            // for earlier moves, so the travel overlaps lamp and camera setup. GetZstartAndLimits
            // also replaces the limit fields with the first point's clamped limits.
            if (focusMapScanPoints.Count > 0)
            {
                SpinWait.SpinUntil(() => !xaxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3));
                SpinWait.SpinUntil(() => !yaxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3.0));
                SpinWait.SpinUntil(() => !focusAxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3.0));
                xaxis.SetPositionAsync(focusMapScanPoints[0].X);
                yaxis.SetPositionAsync(focusMapScanPoints[0].Y);
                focusMapStartPosition = focusMapScanPoints[0] as SupportPoint;
                zStart = GetZstartAndLimits(focusMapStartPosition, out zLowerLimit, out zUpperLimit);
                focusAxis.SetPositionAsync(zStart);
                Thread.Sleep(5);
            }

            // Frames per sweep, rounded to the nearest plane. For example, clamped limits 4950 and
            // 5050 with step 2 give (int)(50 + 0.5) + 1 = 51. This value becomes the camera's
            // SequenceCount.
            int imageZPlanes = (int)(((zUpperLimit - zLowerLimit) / zStepSize) + 0.5) + 1;
           
            // Each parameter is updated if present and added otherwise, so the camera gets the
            // same values on every start, including a restart after a frame-count mismatch.
            if(channel.ValidatedCameraParameters.Contains("ContinuousAcquisitionMode"))
            {
                channel.ValidatedCameraParameters["ContinuousAcquisitionMode"].SetValue(2);
            }
            else
            {
                channel.ValidatedCameraParameters.Add(new Parameter("ContinuousAcquisitionMode", 2));
            }
            if(channel.ValidatedCameraParameters.Contains("SequenceCount"))
            {
                channel.ValidatedCameraParameters["SequenceCount"].SetValue(imageZPlanes);
            }
            else
            {
                channel.ValidatedCameraParameters.Add(new Parameter("SequenceCount", imageZPlanes));
            }
            // The lamp gets a one-entry position list holding the flash intensity and is switched
            // to move-to-list-position trigger mode. If either call fails, the run ends before the
            // camera is started.
            double[] lampIntensities = new double[] { focusMapData.TlFlashIntensity };
            scanTLLamp.SetTriggerModeOff();
            if (!scanTLLamp.SetTriggerPositionList(lampIntensities))
            {
                Log.Error("Lamp SetTriggerPositionList failed!");
                base.Error = Zenlelio.Micro.Localizer.Instance.GetStringFormat("LoopEntity_ErrorSetupMTB", "MTB function failed. ({0})", "[TLLamp] SetTriggerPositionList");
                return new AcquisitionEntityResult(false, highLevelProtocolList);
            }
            if (!scanTLLamp.SetTriggerModeMoveToListPosition())
            {
                Log.Error("Lamp SetTriggerModeMoveToListPosition failed!");
                base.Error = Zenlelio.Micro.Localizer.Instance.GetStringFormat("LoopEntity_ErrorSetupMTB", "MTB function failed. ({0})", "[TLLamp] SetTriggerModeMoveToListPosition");
                return new AcquisitionEntityResult(false, highLevelProtocolList);
            }

            // The axis direction sets the sweep direction. If the axis is not inverted, triggers
            // start at the upper limit and step by -zStepSize; if it is inverted, they start at
            // the lower limit and step by +zStepSize. In absolute mode without at-focus storage
            // every point has the same limits, so the trigger is defined only once, here.
            var invertedAxis = focusAxis.Configuration.IsPositiveDirectionAgainstGravity;
            if (!focusMapData.StoreImageAtFocus && !focusMapData.IsRelativ)
            {
                numberofTrigger4Line = this.InitTrigger(invertedAxis ? zLowerLimit : zUpperLimit, invertedAxis ? zUpperLimit : zLowerLimit, invertedAxis ? zStepSize : (-zStepSize));
            }

            resultPerfTotal[1] = stopwatchPerfTotal.GetElapsedMillisecondsAndRestart();


            #region Prepare camera
            ParameterCollectionGroup parameterCollectionGroup = HardwareManager.Instance.GetFullParameterCollectionGroup((component) => component.ComponentId == ComponentIds.StageAxisX.Id || component.ComponentId == ComponentIds.StageAxisY.Id || component.ComponentId == ComponentIds.Focus.Id);
            ParameterCollectionGroup parameterCollectionGroup2 = null;
            this.cameraComponent.InteractionBehavior.GetImmediateAction(parameterCollectionGroup, out parameterCollectionGroup2);
            // Copies the camera's current shading reference into the channel parameters, so
            // continuous acquisition starts with the same reference.
            if (channel.ValidatedCameraParameters.Contains("ShadingReferenceId"))
            {
                channel.ValidatedCameraParameters["ShadingReferenceId"].SetValue(this.activeCamera.GetParameterValue("ShadingReferenceId"));
            }
            else
            {
                channel.ValidatedCameraParameters.Add(new Parameter("ShadingReferenceId", this.activeCamera.GetParameterValue("ShadingReferenceId")));
            }

            // Starts continuous acquisition with this object as the event sink and waits up to 20
            // s for CameraReady. The worker is then started with the deliver event cleared, so it
            // blocks until the first ValidateSaveImages.
            this.cameraComponent.StartContinuousAcquisition(channel.ValidatedCameraParameters, this, null, "FocusMapLoopEntity.ContinuousAcquisition");
            acquisitionStarted.WaitOne(20000);
            deliverToFilterGraph.Reset();
            calculationAndStorageThread = new Thread(CalculationAndStorageThread);
            calculationAndStorageThread.Start();
            sw.Restart();
            resultPerfTotal[2] = stopwatchPerfTotal.GetElapsedMillisecondsAndRestart();
            #endregion

            // One pass per support point. index is decremented further down to repeat a point
            // whose frame count was wrong.
            for (int index = 0; index < focusMapScanPoints.Count; index++)
            {
                stopwatchPerfPoint.Restart();
                SupportPoint item;
                Log.InfoFormat("####### Start focus scan at point {0} / {1}. ####### ", index + 1, focusMapScanPoints.Count);
                // Clears the fit signal, so a later wait returns only for this point's fit and not
                // for the previous one's.
                this.calculationFitFinished.Reset();
                item = (focusMapScanPoints[index] as SupportPoint).Clone(false);

                if (item != null)
                {
                    // Remembers the next point, so the stage can start moving there while this
                    // point's frames are still arriving.
                    if (index + 1 < focusMapScanPoints.Count)
                    {
                        focusMapNextPosition = focusMapScanPoints[index + 1] as SupportPoint;
                    }
                    else
                    {
                        focusMapNextPosition = null;
                    }
                    if (item == null || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
                    { // stop
                        break;
                    }

                    // Sets this point's clamped limits. The returned value is the start position,
                    // including the forerun on the side where the triggers begin.
                    double zStartCenter = GetZstartAndLimits(item, out zLowerLimit, out zUpperLimit);

                    // Relative limits differ per point, and the at-focus shot overwrites the step
                    // definition. In these modes the trigger is therefore defined again for every
                    // point.
                    if (focusMapData.StoreImageAtFocus || focusMapData.IsRelativ)
                    {
                        numberofTrigger4Line = this.InitTrigger(invertedAxis ? zLowerLimit : zUpperLimit, invertedAxis ? zUpperLimit : zLowerLimit, invertedAxis ? zStepSize : (-zStepSize));
                    }

                    strText = focusMapData.SkipSharpnessMeasure ? "Z-stack " : "Focus measurement ";
                    strText += focusMapData.IsRelativ ? "relativ." : "absolut.";
                    Log.InfoFormat(strText +
                            " Lower limit: {0:F3}; Upper limit: {1:F3}. # Steps: {2}", zLowerLimit, zUpperLimit, numberofTrigger4Line);
                    // Builds the frame descriptors from the same start, end and signed step as the
                    // trigger, so descriptor i carries the z at which trigger i fires.
                    this.SetupTriggerTilesHelper(numberofTrigger4Line, item, invertedAxis ? zLowerLimit : zUpperLimit, invertedAxis ? zUpperLimit : zLowerLimit, invertedAxis ? zStepSize : (-zStepSize));

                    resultPerfPoint[0] = stopwatchPerfPoint.GetElapsedMillisecondsAndRestart();

                    // Waits for the asynchronous moves, then corrects each axis synchronously, but
                    // only when it is more than 0.1 off target. The focus moves at maximum speed
                    // for this correction.
                    SpinWait.SpinUntil(() => !xaxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3));
                    SpinWait.SpinUntil(() => !yaxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3));
                    SpinWait.SpinUntil(() => !focusAxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3));

                    if (Math.Abs(item.X - xaxis.GetPosition()) > 0.1)
                    {
                        if (!xaxis.SetPosition(item.X))
                            Log.Error("x-axis: SetPosition failed!");
                    }
                    if (Math.Abs(item.Y - yaxis.GetPosition()) > 0.1)
                    {
                        if (!yaxis.SetPosition(item.Y))
                            Log.Error("y-axis: SetPosition failed!");
                    }
                    if (Math.Abs(zStartCenter - focusAxis.GetPosition()) > 0.1)
                    {
                        focusAxis.SetContinualSpeed(focusAxis.Configuration.MaxContinualSpeed);
                        if (!focusAxis.SetPosition(zStartCenter))
                            Log.Error("Focus: SetPosition failed!");
                    }
                    resultPerfPoint[1] = stopwatchPerfPoint.GetElapsedMillisecondsAndRestart();

                    if (this.IsStateChanged(this.Context.ExperimentState, out wasPausedNow, out wasStopped))
                    { // stop
                        break;
                    }
                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                    {
                        Log.DebugFormat("Start Position (X;Y;Z): {0:F3}; {1:F3}; {2:F3}.", xaxis.GetPosition(), yaxis.GetPosition(), focusAxis.GetPosition());
                    }

                    try
                    {
                        this.autofocError = string.Empty;
                        // The counters are reset right before the trigger is armed, so only this
                        // sweep's frames are counted.
                        curTrigger = 0;
                        curContCallbackCount = 0;
                        focusAxis.SetTriggerModeOnStep();

                        // The sweep target is the other end of the range plus the forerun. Example
                        // without inversion: limits 4950 to 5050 with forerun 20 give start 5070
                        // and target 4930. The axis is thus already moving before the first
                        // trigger position and passes the last one.
                        var zStartMove = invertedAxis ? zUpperLimit + focusMapData.PositioningForerun : zLowerLimit - focusMapData.PositioningForerun;
                        if (numberofTrigger4Line > 1)
                        {
                            // Sets the speed to one step per frame: step 2 at 25 frames per second
                            // gives 50 per second. With a single trigger the speed is left
                            // unchanged.
                            var v = (Math.Abs(zStepSize) * focusMapData.ScanFrameRate);
                            focusAxis.SetContinualSpeed(v);
                        }
                        // The timeout is the travel time at the current speed, in milliseconds,
                        // plus 120000. For example, 140 units at 50 per second give 2800 + 120000
                        // = 122800 ms.
                        timeout4Z = (int)(1000 * Math.Abs((zStartMove - zStartCenter) / ((IMTBContinualSpeed)focusAxis.Component).GetContinualSpeed(focusAxis.ContinualSpeedUnit))) + 120000;
                        if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                        {
                            Log.DebugFormat("Move to target position (synchron): {0}.", zStartMove);
                        }

                        resultPerfPoint[2] = stopwatchPerfPoint.GetElapsedMillisecondsAndRestart();

                        // This synchronous move is the sweep itself; while it runs, the focus
                        // drive emits a trigger at each step position of the step definition.
                        if (!focusAxis.SetPosition(zStartMove, timeout4Z))
                        {
                            Log.ErrorFormat("Focus: SetPosition failed! {0}", zStartMove);
                        }
                        // Retries until the axis is within 1.0 of the target, comparing
                        // magnitudes. It runs at most 100 rounds of 100 ms, issues the move again
                        // whenever the axis has stopped, and ends early when the experiment state
                        // changes.
                        int cntErr = 0;
                        while(Math.Abs(Math.Abs(focusAxis.GetPosition()) - Math.Abs(zStartMove)) > 1.0)
                        {
                            cntErr++;
                            if(this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow) || (cntErr > 100))
                                break;
                            Log.ErrorFormat("Focus: Position not reached! Try again. actual {0}, target {1}", focusAxis.GetPosition(), zStartMove);
                            if (focusAxis.IsContinualPositionMoving)
                            {
                                Thread.Sleep(100);
                            }
                            else
                            {
                                if (!focusAxis.SetPosition(zStartMove))
                                {
                                    Log.ErrorFormat("Focus: SetPosition failed! {0}", zStartMove);
                                }
                                Thread.Sleep(100);
                            }
                        }

                        SpinWait.SpinUntil(() => !focusAxis.IsContinualPositionMoving, TimeSpan.FromSeconds(3));
                        // The trigger is switched off only after the axis has stopped, so the
                        // following move back does not fire extra frames.
                        focusAxis.SetTriggerMode(MTBTriggerMode.Off);

                        resultPerfPoint[3] = stopwatchPerfPoint.GetElapsedMillisecondsAndRestart();

                        // Starts moving toward the next point while the remaining frames arrive.
                        // This is skipped when storing at focus, because the focus must first
                        // return to this point's fitted z.
                        if ((focusMapNextPosition != null) && (!focusMapData.StoreImageAtFocus))
                        {
                            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                            {
                                Log.DebugFormat("Move to next position (asynchron).");
                            }
                            xaxis.SetPositionAsync(focusMapNextPosition.X);
                            yaxis.SetPositionAsync(focusMapNextPosition.Y);

                            double zStartSNext = 0;
                            double zLowerLimitNext = 0;
                            double zUpperLimitNext = 0;
                            zStartSNext = GetZstartAndLimits(focusMapNextPosition, out zLowerLimitNext, out zUpperLimitNext);
                            focusAxis.SetContinualSpeed(focusAxis.Configuration.MaxContinualSpeed);
                            focusAxis.SetPositionAsync(zStartSNext);
                            Thread.Sleep(20);
                        }
                        // Waits for the camera callbacks in up to 30 rounds of 2 s. The wait ends
                        // at the expected count, on a state change, or after a round with no new
                        // callback, so a stall ends after about 2 s and the total wait is capped
                        // near 60 s.
                        int curContCallbackCountOld = 0;
                        for (int i = 0; i < 30; i++)
                        {
                            SpinWait.SpinUntil(() => (curContCallbackCount >= numberofTrigger4Line) || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow), TimeSpan.FromSeconds(2));
                            if ((curContCallbackCount >= numberofTrigger4Line) || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow) || 
                                (curContCallbackCountOld == curContCallbackCount))
                            {
                                break;
                            }
                            else
                            {
                                curContCallbackCountOld = curContCallbackCount;
                            }
                        }
                    }
                    catch
                    {
                        // On any exception the focus trigger is switched off; the frame-count
                        // checks below then decide whether the point is repeated.
                        focusAxis.SetTriggerMode(MTBTriggerMode.Off);
                    }
                    resultPerfPoint[4] = stopwatchPerfPoint.GetElapsedMillisecondsAndRestart();
                    #region Image checking

                    // Too few callbacks: the worker is asked to finish within 5 s and otherwise
                    // aborted. The camera is then stopped and restarted with the same parameters,
                    // waiting up to 120 s for each step, and a fresh worker is started with both
                    // flags cleared.
                    if (curContCallbackCount < numberofTrigger4Line)
                    {
                        finishDeliverTask = true;
                        deliverToFilterGraph.Set();

                        SpinWait.SpinUntil(() => (calculationAndStorageThread != null) && (calculationAndStorageThread.ThreadState == ThreadState.Stopped), TimeSpan.FromSeconds(5));
                        abortDeliverTask = true;
                        if (calculationAndStorageThread != null && calculationAndStorageThread.ThreadState != ThreadState.Stopped)
                        {
                            try
                            {
                                calculationAndStorageThread.Abort();
                            }
                            catch (Exception ex)
                            {
                                Log.ErrorFormat("StorageThread did not stop: {0}.", ex.Message);
                            }
                            calculationAndStorageThread = null;
                        }
                        if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
                        { // stop
                            break;
                        }
                        Log.ErrorFormat("Too less Tiles received: {0} instead of {1}.", curContCallbackCount, numberofTrigger4Line);
                        this.cameraComponent.Stop("FocusMapLoopEntity.ContinuousAcquisition");
                        if (!SpinWait.SpinUntil(() => acquisitionFinished.WaitOne() || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow), TimeSpan.FromSeconds(120)))
                        {
                            Log.Error("Camera could not be stopped within 120 seconds. Stop experiment due to system overload.");
                            break;
                        }
                        this.cameraComponent.StartContinuousAcquisition(channel.ValidatedCameraParameters, this, null, "FocusMapLoopEntity.ContinuousAcquisition");
                        if (!SpinWait.SpinUntil(() => acquisitionStarted.WaitOne() || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow), TimeSpan.FromSeconds(120)))
                        {
                            Log.Error("Camera could not be started within 120 seconds. Stop experiment due to system overload.");
                            break;
                        }
                        deliverToFilterGraph.Reset();

                        abortDeliverTask = false;
                        finishDeliverTask = false;
                        calculationAndStorageThread = new Thread(CalculationAndStorageThread);
                        calculationAndStorageThread.Start();
                    }
                    else
                    {
                        if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
                        { // stop
                            break;
                        }
                        // Enough callbacks: waits for NotifyImageAvailable to count every frame,
                        // in up to 30 rounds of 10 s, and stops early after a round without
                        // progress.
                        int curTriggerOld = 0;
                        for (int i = 0; i < 30; i++)
                        {
                            SpinWait.SpinUntil(() => (curTrigger >= numberofTrigger4Line) || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow), TimeSpan.FromSeconds(10));
                            if ((curTrigger >= numberofTrigger4Line) || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow) || (curTriggerOld == curTrigger))
                            {
                                break;
                            }
                            else
                            {
                                curTriggerOld = curTrigger;
                            }
                        }
                    }
                    resultPerfPoint[5] = stopwatchPerfPoint.GetElapsedMillisecondsAndRestart();
                    if (curTrigger < numberofTrigger4Line)
                    {
                        Log.ErrorFormat("Wrong number of Tiles received: {0} instead of {1}.", curTrigger, numberofTrigger4Line);
                    }
                    if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
                    { // stop
                        break;
                    }
                    // Exactly the expected count accepts every pending descriptor. Any other count
                    // rejects them, so the worker drops those frames, and index-- repeats the
                    // point. Five failures in a row end the loop.
                    if (curTrigger == numberofTrigger4Line)
                    {
                        denyError = 0;
                        this.ValidateSaveImages(true);
                    }
                    else
                    {
                        ValidateSaveImages(false);
                        if (curTrigger > numberofTrigger4Line)
                        {
                            Log.ErrorFormat("Too much Tiles received: {0} instead of {1}.", curTrigger, numberofTrigger4Line);
                            index--;
                            denyError++;
                        }
                        if (curTrigger < numberofTrigger4Line)
                        {
                            Log.ErrorFormat("Too less Tiles received: {0} instead of {1}.", curTrigger, numberofTrigger4Line);
                            index--;
                            denyError++;
                        }
                    }
                    if (denyError >= 5)
                    {
                        Log.ErrorFormat("{0} erroneous attempts to scan the focus point. Check scan frames or RAM.", denyError);
                        break;
                    }
                    if (denyError == 0)
                    {
                        // Records this point, with the current zFit, as the tiles helper's current
                        // position.
                        this.tilesHelper.CurrentTilePosition = new TilePosition(item.X, item.Y, zFit, index + 1, TilePositionModes.Default, new TileRegionInfo(item.ParentTileRegion.Id, item.ParentTileRegion.Name, item.ParentTileRegion.ScanIndex));
                        if (focusMapData.StoreImageAtFocus)
                        {
                            // At-focus shot: waits up to 100 s for the fit, then takes one more
                            // frame at the latest result's z. If that z is not above 1, as after a
                            // failed fit, it uses the middle of the range instead; limits 4950 and
                            // 5050 give 5000.
                            int firDir = invertedAxis ? -1 : 1;
                            this.calculationFitFinished.WaitOne(100000);

                            double lastFocus = zLowerLimit + (zUpperLimit - zLowerLimit) / 2;
                            if (this.resultList.Count > 0)
                            {
                                TilePosition tileResult = this.resultList[this.resultList.Count - 1];
                                if (tileResult.Z > 1)
                                    lastFocus = tileResult.Z;
                            }
                            double zStartS = lastFocus;
                            // Defines a one-slice trigger at zStartS stepping by firDir, and gives
                            // that z to the extra at-focus descriptor appended by
                            // SetupTriggerTilesHelper. Moving to zStartS + firDir makes the axis
                            // pass the trigger point once, so success means curTrigger grew by
                            // exactly one.
                            this.InitTrigger(zStartS, zStartS, firDir);
                            this.triggerlineHelper[this.triggerlineHelper.Count - 1].TileCoordinates[0].Z = zStartS;
                            int curTriggerOld = curTrigger;
                            curContCallbackCount = 0;
                            numberofTrigger4Line = 1;
                            focusAxis.SetTriggerModeOnStep();
                            focusAxis.SetPosition(zStartS + firDir);
                            SpinWait.SpinUntil(() => (curContCallbackCount >= numberofTrigger4Line) || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow), TimeSpan.FromSeconds(60));
                            if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
                            { // stop
                                break;
                            }
                            focusAxis.SetTriggerMode(MTBTriggerMode.Off);
                            SpinWait.SpinUntil(() => (curTrigger >= (numberofTrigger4Line + curTriggerOld)) || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow), TimeSpan.FromSeconds(60));
                            if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
                            { // stop
                                break;
                            }
                            if (curTrigger == (numberofTrigger4Line + curTriggerOld))
                            {
                                denyError = 0;
                                this.ValidateSaveImages(true);
                            }
                            else
                            {
                                ValidateSaveImages(false);
                            }
                        }
                        else
                        {
                            // Without line-scan delivery, waits up to 100 s for this point's fit
                            // before the next point starts.
                            if (!lineScanAcquisitionUsed)
                                this.calculationFitFinished.WaitOne(100000);
                        }
                    }

                    #endregion

                    resultPerfPoint[6] = stopwatchPerfPoint.GetElapsedMillisecondsAndRestart();

                    strText = string.Format("Performance info:");
                    strText += "\n\nFocus map details:";

                    strText += "\n" + string.Format("Time - Prepare data : \t\t{0:F3} msec", resultPerfPoint[0]);
                    strText += "\n" + string.Format("Time - Start position reached : \t{0:F3} msec", resultPerfPoint[1]);
                    strText += "\n" + string.Format("Time - Focus ready to start : \t{0:F3} msec", resultPerfPoint[2]);
                    strText += "\n" + string.Format("Time - Focus movement : \t\t{0:F3} msec", resultPerfPoint[3]);
                    strText += "\n" + string.Format("Time - Camera Events received : \t{0:F3} msec", resultPerfPoint[4]);
                    strText += "\n" + string.Format("Time - Camera Images received : \t{0:F3} msec", resultPerfPoint[5]);
                    strText += "\n" + string.Format("Time - Postprocessing : \t\t{0:F3} msec", resultPerfPoint[6]);

                    strText += "\n\nFocus map blocks:";
                    // Groups the per-point timings into preparation (slots 0 to 2), acquisition
                    // (slots 3 to 5) and postprocessing (slot 6).
                    double tiPrep = resultPerfPoint[0] + resultPerfPoint[1] + resultPerfPoint[2];
                    double tiAcqu = resultPerfPoint[3] + resultPerfPoint[4] + resultPerfPoint[5];
                    double tiPost = resultPerfPoint[6];
                    strText += "\n" + string.Format("Time - Preparation : \t{0:F3} msec", tiPrep);
                    strText += "\n" + string.Format("Time - Acquisition : \t{0:F3} msec", tiAcqu);
                    strText += "\n" + string.Format("Time - Postprocessing : \t{0:F3} msec", tiPost);

                    strText += "\n\nFocus map total:";
                    strText += "\n" + string.Format("Time - Total point : \t{0:F3} msec", tiPrep + tiAcqu + tiPost);
                    // Rates use the expected frame count: for example, 51 frames over 2040 ms of
                    // acquisition give 51000 / 2040 = 25 frames per second.
                    double framerate = (numberofTrigger4Line * 1000) / tiAcqu;
                    strText += "\n" + string.Format("Frame rate - Acquisition : \t{0:F1} fps", framerate);
                    framerate = (numberofTrigger4Line * 1000) / (tiPrep + tiAcqu + tiPost);
                    strText += "\n" + string.Format("Frame rate - Total : \t{0:F1} fps", framerate);

                    Log.Info(strText);

                    // When images are stored, the worker updates progress for each stored frame.
                    // Only without storage does progress advance here, once per point.
                    if (!focusMapData.StoreImageAtFocus && !focusMapData.StoreImageZstack)
                    {
                        Context.ExperimentState.TilesCurrent = index + 1;
                        Context.ExperimentState.TotalImagesAcquired = index + 1;

                        ServiceManager.Instance.TakeResponseAsync(new ResponseTask(this.Context.ExperimentRequest, "ExperimentState", Context.ExperimentState.Clone() as ExperimentStateData));
                    }

                    if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
                    { // stop
                        break;
                    }
                }
            }
            resultPerfTotal[3] = stopwatchPerfTotal.GetElapsedMillisecondsAndRestart();

            // Shutdown: the worker drains the remaining valid entries. Perform waits for it
            // without a time limit unless the state changes, then aborts it if still running,
            // stops the camera (waiting up to 1 s), switches both trigger modes off and restores
            // the focus speed.
            finishDeliverTask = true;
            deliverToFilterGraph.Set();

            SpinWait.SpinUntil(() => (((calculationAndStorageThread != null) && (calculationAndStorageThread.ThreadState == ThreadState.Stopped)) || this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow)));
            abortDeliverTask = true;
            if (calculationAndStorageThread != null && calculationAndStorageThread.ThreadState != ThreadState.Stopped)
            {
                try
                {
                    calculationAndStorageThread.Abort();
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("StorageThread did not stop: {0}.", ex.Message);
                }
                calculationAndStorageThread = null;
            }
            this.cameraComponent.Stop("FocusMapLoopEntity.ContinuousAcquisition");
            acquisitionFinished.WaitOne(1000);
            focusAxis.SetTriggerModeOff();
            scanTLLamp.SetTriggerModeOff();

            RestoreSpeed();
            seriesEnd = DateTime.UtcNow;
            TimeSpan ts = seriesEnd.Subtract(seriesStart);
            highLevelProtocolList.Entries.Add(new HighLevelProtocolMarker(this.Context, HighLevelProtocolMarker.MarkerType.EndTiles));
            resultPerfTotal[4] = stopwatchPerfTotal.GetElapsedMillisecondsAndRestart();

            strText = string.Format("Performance info:");
            strText += "\n" + string.Format("Total positions : \t\t{0}", focusMapScanPoints.Count) + "\n";
            strText += "\n" + string.Format("Initialization time : \t{0:F3} msec", resultPerfTotal[0]);
            strText += "\n" + string.Format("Preprocessing time : \t{0:F3} msec", resultPerfTotal[1]);
            strText += "\n" + string.Format("Start camera time : \t{0:F3} msec", resultPerfTotal[2]);
            strText += "\n" + string.Format("Focusmap time :      \t{0:F3} msec", resultPerfTotal[3]);
            strText += "\n" + string.Format("Postprocessing :     \t{0:F3} msec", resultPerfTotal[4]);
            if (!focusMapData.SkipSharpnessMeasure)
            {
                // Lists the fitted results in the order the worker finished them; failed fits
                // appear with Z 0.
                strText += "\n\nResults: (X;Y;Z):";
                int index = 0;
                foreach (TilePosition item in this.resultList)
                {
                    strText += "\n" + String.Format("\t{0:F3}; {1:F3}; {2:F3}  \t#{3}", item.X, item.Y, item.Z, ++index);
                }
            }

            // After five consecutive failed attempts the run ends with a localized error, even
            // though the axes and camera have already been shut down above.
            if (denyError >= 5)
            {
                strText = "### Perform finished with errors. ###\n" + strText;
                Log.Info(strText);
                base.Error = Zenlelio.Micro.Localizer.Instance.GetStringFormat("FocusMapLoopEntity_MaxAttempts", "{0} erroneous attempts to scan the focus point. Check camera trigger cabeling or RAM.", denyError);
                return new AcquisitionEntityResult(false, highLevelProtocolList);
            }

            //move stage to display result
            if (!focusMapData.SkipSharpnessMeasure)
            {
                // Parks the stage outside the first tile's region: at its top-left corner minus
                // one tile and another 100 in X and Y, or at the tile minus 100 if the region is
                // not found. The focus moves to the tile's Z only when that Z is above 1.
                IList<TilePositionCollection> positionGroups = this.tilesHelper.CurrentPositionGroups.PositionGroups;
                if (positionGroups.Count > 0)
                {
                    TilePositionCollection tpc = positionGroups[0];
                    if (tpc.Count > 0)
                    {
                        TilePosition tpOld = tpc[0];
                        if (tpOld != null)
                        { //calculate new with offset
                            TilePosition tp = new TilePosition(tpOld.X - 100, tpOld.Y - 100, tpOld.Z, 0);
                            if (tpOld.RegionInfo != null)
                            {
                                SampleHolder sampleHolder = this.AcquisitionBlock.RegionsData().SampleHolder;
                                TileDimension td = this.AcquisitionBlock.RegionsData().SampleHolder.TileDimension;
                                TileRegion tr = sampleHolder.FindTileRegionWithId(tpOld.RegionInfo.Id);
                                if (tr != null)
                                {
                                    Point pos = tr.GetTopLeftPosition();
                                    tp.X = pos.X - td.Width - 100;
                                    tp.Y = pos.Y - td.Height - 100;
                                }
                            }
                            xaxis.SetPositionAsync(tp.X);
                            yaxis.SetPositionAsync(tp.Y);
                            if (tp.Z > 1)
                                focusAxis.SetPositionAsync(tp.Z);
                        }
                    }
                }
            }

            // Prefixes the performance log with whether the run was stopped or finished normally.
            if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasPausedNow))
            {
                strText = "### Perform stopped. ###\n" + strText;
            }
            else
            {
                strText = "### Perform finished. ###\n" + strText;
            }
            Log.Info(strText);
            return new AcquisitionEntityResult(true, highLevelProtocolList);
        }

        protected override bool InitializeCore()
        {
            Log.Debug("InitializeCore()");
            // Restarts the total stopwatch; Perform's first reading measures the time from here.
            stopwatchPerfTotal.Restart();

            this.controller = this.Context.Controller as LiMiExperimentController;
            this.tilesHelper = this.Context.Get<TilesHelper>();
            this.focusHelper = this.Context.Get<FocusHelper>();
            this.scalingHelper = this.Context.Get<ScalingHelper>();

            
            // Raises the calling thread's priority for the rest of the run; nothing in this class
            // lowers it again.
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            if (tilesHelper == null)
                throw new ArgumentNullException("FocusMapLoopEntity needs TilesHelper for correct operation!");
            if (focusHelper == null)
                throw new ArgumentNullException("FocusMapLoopEntity needs FocusHelper for correct operation!");
            if (this.AcquisitionBlock.RegionsData() == null)
                throw new ArgumentNullException("FocusMapLoopEntity needs RegionsData for correct operation!");

            // Only the first channel of the first track sets the camera and the acquisition
            // parameters.
            channel = this.AcquisitionBlock.MultiTrackData().Tracks[0].Channels[0];
            cameraComponent = HardwareManager.Instance.HardwareComponentById(this.channel.ImagingDeviceName) as CameraComponent;
            if (cameraComponent == null)
            {
                UserLog.ErrorFormat("No camera specified!");
                return false;
            }

            this.activeCamera = null;
            Zenlelio.Micro.ComponentId component = Zenlelio.Micro.ComponentId.FromString(cameraComponent.ComponentId);
            this.activeCamera = cameraComponent.Camera as Camera;
            if (activeCamera == null)
            {
                UserLog.ErrorFormat("No active camera found!");
                base.Error = Zenlelio.Micro.Localizer.Instance.GetString("LoopEntity_NoActiveCamera", "No active camera found!");
                return false;
            }
            // Hooks the line-scan callback. Once the camera calls it, curContCallbackCount follows
            // the camera's own image count.
            this.activeCamera.LineScanImageAcquiredDelegate = LineScanImageDelegate;

            // Recomputes the tile position groups. SetupTriggerTilesHelper later matches each
            // support point against these groups to find its scan index.
            tilesHelper.ResetTilePositionGroups();

            tilesHelper.CalculateTilePositionGroups();
            
            // Counts activated tracks and channels for the experiment state; GetExperimentInfo
            // later reads ChannelsCount.
            Context.ExperimentState.TracksCount = 0;
            Context.ExperimentState.ChannelsCount = 0;
            
            var multiTrackData = this.AcquisitionBlock.MultiTrackData();
            if (multiTrackData != null)
            {
                foreach (var trackData in multiTrackData.Tracks.Where(track => track.IsActivated))
                {
                    foreach (var channelData in trackData.Channels.Where(chan => chan.IsActivated))
                    {
                        Context.ExperimentState.ChannelsCount++;
                    }
                    Context.ExperimentState.TracksCount++;
                }
            }
            Context.ExperimentState.TracksCurrent = 1;
            Context.ExperimentState.ChannelsCurrent = 1;
            Context.ExperimentState.TilesCurrent = 0;

            focusMapData = this.AcquisitionBlock.FocusMapData();
            if (focusMapData.StoreImageZstack)
            {
                Context.ExperimentState.ZStackCount = (int)(((focusMapData.UpperLimit - focusMapData.LowerLimit) / focusMapData.StepSize) + 0.5) + 1;
            }

            // Resolves hardware by fixed ids. Stage X, stage Y and focus must exist, the focus
            // must support StepDefinitionMode and the lamp MoveToListPosition; otherwise
            // initialization fails with a localized hardware message.
            xaxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisX") as MtbAxis;
            yaxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisY") as MtbAxis;
            focusAxis = HardwareManager.Instance.HardwareComponentById("MTBFocus") as MtbFocus;
            scanTLLamp = (MtbLamp)HardwareManager.Instance.HardwareComponentById("MTBTLHalogenLamp");
            if ((xaxis == null) || (yaxis == null) || (focusAxis == null))
            {
                UserLog.ErrorFormat("Stage or focus axis is not available.");
                base.Error = Zenlelio.Micro.Localizer.Instance.GetString("LoopEntity_HardwareMatch", "The Hardware is not suitable for this experiment.");
                return false;
            }
            if ((focusAxis == null) || (!focusAxis.HasTriggerMode(MTBTriggerMode.StepDefinitionMode)))
            {
                UserLog.ErrorFormat("Focus: TriggerMode for FocusMap is not available.");
                base.Error = Zenlelio.Micro.Localizer.Instance.GetString("LoopEntity_HardwareMatch", "The Hardware is not suitable for this experiment.");
                return false;
            }
            if ((scanTLLamp == null) || (!scanTLLamp.HasTriggerMode(MTBTriggerMode.MoveToListPosition)))
            {
                UserLog.ErrorFormat("Lamp: TriggerMode for FocusMap is not available.");
                base.Error = Zenlelio.Micro.Localizer.Instance.GetString("LoopEntity_HardwareMatch", "The Hardware is not suitable for this experiment.");
                return false;
            }
            // All axes start at maximum continual speed; Perform lowers the focus speed only for
            // the sweep itself.
            xaxis.SetContinualSpeed(xaxis.Configuration.MaxContinualSpeed);
            yaxis.SetContinualSpeed(yaxis.Configuration.MaxContinualSpeed);
            focusAxis.SetContinualSpeed(focusAxis.Configuration.MaxContinualSpeed);

            return true;
        }

        /// <summary>
        /// Gives every tile-region filter the magnification and pixel distance of each data
        /// grabber, the map from scan index to region, and the experiment info. Stitching
        /// calibration filters get zero position accuracy and an empty shift record. When both a
        /// pyramid filter and a stitching filter exist, the first pyramid filter takes the first
        /// stitching filter's calibration.
        /// </summary>
        protected override void PrepareProcessingGraphCore(Zenlelio.Micro.Acquisition.Processing.IProcessingGraph graph)
        {
            foreach (var filter in graph.Filters)
            {
                var f = filter as Zenlelio.Micro.Acquisition.Processing.IParamTileRegionDefinition;
                if (f != null)
                {
                    Log.Debug("PrepareProcessingGraphCore(): Found filter: IParamTileRegionDefinition");

                    IList<double> totalMagnifications = new List<double>();
                    IList<Size> imagePixelDistances = new List<Size>();
                    foreach (DataGrabberScalingInformation dataGrabberScalingInformation in scalingHelper.AllDataGrabberScalingInformations)
                    {
                        totalMagnifications.Add(dataGrabberScalingInformation.DataGrabber.TotalMagnification);
                        imagePixelDistances.Add(dataGrabberScalingInformation.ImagePixelDistance);
                    }
                    f.TotalMagnifications = totalMagnifications;
                    f.ImagePixelDistances = imagePixelDistances;
                    f.TileRegionsForSIndex = GetTileRegionsForSIndex();
                    f.ExperimentInfo = GetExperimentInfo();
                }

                var stitch = filter as Zenlelio.Micro.Acquisition.Processing.IParamStitchingCalibration;
                if (stitch != null)
                {
                    Log.Debug("PrepareProcessingGraphCore(): Found filter: IParamStitchingCalibration");
                    stitch.StitchingCalibration = new Zenlelio.Micro.Acquisition.Processing.StitchingCalibrationInfo
                    {
                        PositionAcuracy = new System.Drawing.Size(0, 0),
                        ShiftInformation = new Zenlelio.Micro.Acquisition.Processing.AverageShiftInformation()
                    };
                }
            }

            {
                Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterStitching2 stitching = null;
                Zenlelio.Micro.Acquisition.Processing.MultiTilePyramidFilter pyramide = null;
                foreach (var filter in graph.Filters)
                {
                    if (stitching == null) stitching = filter as Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterStitching2;
                    if (pyramide == null) pyramide = filter as Zenlelio.Micro.Acquisition.Processing.MultiTilePyramidFilter;
                }
                if(pyramide != null)
                    Log.Debug("PrepareProcessingGraphCore(): Found filter: MultiTilePyramidFilter");
                if(stitching != null)
                    Log.Debug("PrepareProcessingGraphCore(): Found filter: CompositeDispatchFilterStitching2");
                if ((pyramide != null) && (stitching != null))
                {
                    pyramide.StitchingCalibrationInfo = stitching.StitchingCalibration;
                }
            }

        }

        /// <summary>
        /// Evaluates y0 + A·exp(-(x-mu)²/(2·sigma²)) and fills the partial derivatives by y0, A,
        /// sigma and mu in that order, as NonlinearFit expects: dU/dsigma = U·v²/sigma³ and dU/dmu
        /// = U·v/sigma², with v = x - mu. At x = mu the exponential is 1, so it returns y0 + A and
        /// both of those derivatives are 0.
        /// </summary>
        static double Gaussian(double x, double y0, double A, double sigma, double mu, ref Vector derivatives)
        {
            double v = x - mu;
            double vpow = Math.Pow(v, 2);
            double sigmapow = Math.Pow(sigma, 2);
            double arg = -0.5 * vpow / sigmapow;
            double expVal = Math.Exp(arg);
            double U = A * expVal;
            double dUdA = expVal;
            double dUdsigma = U * vpow / sigmapow / sigma;
            double dUdmu = U * v / sigmapow;

            derivatives[0] = 1.0;
            derivatives[1] = dUdA;
            derivatives[2] = dUdsigma;
            derivatives[3] = dUdmu;

            double ret = y0 + A * expVal;

            return ret;
        }

        /// <summary>
        /// Returns the pair (z, sharpness). An image 1 pixel wide or less, or with no rows, throws
        /// before the try; any failure inside the try is logged and gives sharpness 0, so one bad
        /// frame becomes a zero sample instead of ending the stack.
        /// </summary>
        private static Tuple<Double, Double> CalculateSharpness(double z, CameraImageStream sharpnessImage, Int32Rect roi, AutofocusSharpnessMeasureSet autofocusSharpnessMeasureSet)
        {
            if (sharpnessImage.Width <= 1 || sharpnessImage.Height < 1)
                throw new AutofocusException("No camera image.");

            double sharpness = 0;

            try
            {
                ImageSubBlock image = new ImageSubBlock();

                CameraImageStream decodedImage = new CameraImageStream();
                // Every decoder id other than Uncompressed is decoded by an adapter found through
                // its reflection attribute key; an Uncompressed frame is used as it is.
                if (sharpnessImage.DecoderId != ZisRawCompression.Uncompressed)
                {
                    CameraRawImageDecoderBase camAdapter = AssemblyAttributeReflector.Instance.InstanceFromAttributeKey(typeof(RawImageDataDecoder), sharpnessImage.DecoderId.ToString()) as CameraRawImageDecoderBase;
                    if (camAdapter == null)
                        throw new AutofocusException("No decoder found.");
                    camAdapter.DecodeImage(decodedImage, sharpnessImage);
                }
                else
                {
                    decodedImage = sharpnessImage;
                }

                int width = decodedImage.Width;
                int height = decodedImage.Height;
                int stride = decodedImage.Stride;
                PixelType pixelType = decodedImage.PixelType;
                int validBits = decodedImage.ValidBits;
                // An empty ROI means the whole frame is scored.
                if (roi.IsEmpty)
                    roi = new Int32Rect(0, 0, width, height);

                image.Reinitialize(pixelType, new SubsetBounds(width, height), new SubsetBounds(width, height));
                image.ValidBitsPerPixel = PixelHelper.GetBitsPerPixel(pixelType, validBits);

                Mutex accessMutex = image.CreateAccessMutex();
                // The pixels are copied into the sub-block while it is held through its access
                // mutex, with a 15 s access timeout.
                image.BeginAccess(accessMutex, TimeSpan.FromMilliseconds(15000));

                using (CameraImageData di = decodedImage.DataHandle)
                {
                    int sizeImage = height * stride;
                    image.CopyPixelsFromBuffer(null, Int32Rect.Empty, di.ImageData, sizeImage, stride, pixelType, Int32Rect.Empty, Int32Rect.Empty, BoundsOrigin.Unspecified);
                }

                image.EndAccess(accessMutex, false);

                Image2d smallImage = new Image2d();
                smallImage.BeginAccess();
                try
                {
                    accessMutex = image.CreateAccessMutex();
                    image.BeginAccess(accessMutex, TimeSpan.FromMilliseconds(15000));
                    // The ROI is cut out as Gray16 before scoring, so the merit function always
                    // sees the same pixel type whatever the camera delivers.
                    smallImage.InitializeFrom(image, roi, Image2dBorder.Empty, true, PixelType.Gray16);
                    image.EndAccess(accessMutex, false);

                    // Now calculate the score
                    using (IMeritFunction meritFunction = AutofocusComponentRegistry.Instance.GetMeritFunction(autofocusSharpnessMeasureSet))
                    {
                        if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                        {
                            Log.DebugFormat("Using merit function {0} to calculate sharpness at z = {1:F3}...", meritFunction, z);
                        }
                        // The merit function comes from the registry for the configured measure
                        // set and is disposed after this one score.
                        sharpness = meritFunction.CalculateScore(smallImage);
                    }

                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                    {
                        Log.DebugFormat("Sharpness at {0:F3} \t {1:G}", z, sharpness);
                    }
                }
                finally
                {
                    // When no decoding took place, decodedImage is the caller's sharpnessImage, so
                    // disposing it here also releases that copy.
                    decodedImage.Dispose();
                    image.Dispose();
                    smallImage.EndAccess();
                    smallImage.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("CalculateSharpness(): Exception: {0}.", ex.Message);
                return Tuple.Create(z, 0.0);
            }
            return Tuple.Create(z, sharpness);
        }
        /// <summary>
        /// Finds the autofocus ROI of size AutofocusRoiSize on a Gray8 copy of the whole frame. It
        /// expects a decoded frame, which is why the caller decodes first, and uses a 500 ms access
        /// timeout.
        /// </summary>
        private Int32Rect FindRoi(CameraImageStream decodedImage)
        {
            ImageSubBlock image = new ImageSubBlock();

            int width = decodedImage.Width;
            int height = decodedImage.Height;
            int stride = decodedImage.Stride;
            PixelType pixelType = decodedImage.PixelType;
            int validBits = decodedImage.ValidBits;

            image.Reinitialize(pixelType, new SubsetBounds(width, height), new SubsetBounds(width, height));
            image.ValidBitsPerPixel = PixelHelper.GetBitsPerPixel(pixelType, validBits);

            Mutex accessMutex = image.CreateAccessMutex();
            image.BeginAccess(accessMutex, TimeSpan.FromMilliseconds(500));
            using (CameraImageData cid = decodedImage.DataHandle)
            {
                int sizeImage = height * stride;
                image.CopyPixelsFromBuffer(null, Int32Rect.Empty, cid.ImageData, sizeImage, stride, pixelType, Int32Rect.Empty, Int32Rect.Empty, BoundsOrigin.Unspecified);
            }
            image.EndAccess(accessMutex, false);

            Int32Rect roi;
            using (Image2d smallImage = new Image2d())
            {
                SubsetBounds bounds = image.Bounds;
                Int32Rect imageRect = bounds.ToRect();
                smallImage.InitializeFrom(image, imageRect, Image2dBorder.Empty, true, PixelType.Gray8);
                Int32Rect roi2 = AutofocusRoi2d.Find(smallImage, this.AutofocusRoiSize);
                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    Log.DebugFormat("Using Autofocus ROI {0}.", roi2);
                }
                roi = roi2;
            }
            return roi;
        }
        /// <summary>
        /// Counts the slices from the range and the step magnitude with ZStackCalculations, then
        /// programs the focus step definition with the start, the signed step and that count. If
        /// the axis rejects the definition, it returns 0, which becomes the expected frame count.
        /// </summary>
        private int InitTrigger(double start, double end, double step)
        {
            double range = ZStackCalculations.GetRange(start, end);
            int numberOfSlices = ZStackCalculations.GetSliceCount(range, Math.Abs(step));
            if (!focusAxis.SetTriggerStepDefinition(start, step, numberOfSlices))
						{
								return 0;
						}
            return numberOfSlices;
        }

        /// <summary>
        /// Reads the focus speed with 0 as the fallback argument; RestoreSpeed writes the speed
        /// back only when the saved value is positive.
        /// </summary>
        private void GetOriginSpeed()
        {
            Parameter speedPara = focusAxis.ContinualSpeedParameter;
            originalSpeed = speedPara.ToDoubleValue(0);
        }

        private void RestoreSpeed()
        {
            if (originalSpeed > 0)
            {
                focusAxis.SetContinualSpeed(originalSpeed);
            }
        }

        /// <summary>
        /// Fits one stack and appends the result, or Z 0 on failure, to resultList. It writes a
        /// focus action event with the current lower limit, the elapsed run time and any error
        /// text. It always sets calculationFitFinished, so Perform's wait also ends after a
        /// failure.
        /// </summary>
        private void FindSharpnessMaximum(Tuple<Double, Double>[] dataTable, SupportPoint position, int tileScanIndex)
        {
            bool retVal = this.FindSharpnessMaximum(dataTable);

            FocusActionEventMetadata.FocusActionResult fR = FocusActionEventMetadata.FocusActionResult.Failure;
            double? fZ = null;
            if (retVal)
            {
                fR = FocusActionEventMetadata.FocusActionResult.Success;
                fZ = this.zFit;
                this.resultList.Add(new TilePosition(position.X, position.Y, this.zFit, tileScanIndex + 1, TilePositionModes.Default, new TileRegionInfo(0, String.Empty, 0)));
            }
            else
            {
                this.resultList.Add(new TilePosition(position.X, position.Y, 0, tileScanIndex + 1, TilePositionModes.Default, new TileRegionInfo(0, String.Empty, 0)));
            }
            focusHelper.WriteFocusActionEvent(FocusActionEventMetadata.FocusActionType.AutofocusT2, fR, this.zLowerLimit, fZ, null, sw.Elapsed.TotalSeconds, DateTime.UtcNow, autofocError, true, null, position.X, position.Y);
            this.calculationFitFinished.Set();
        }

        /// <summary>
        /// Returns false with zFit 0 in skip mode, when FindMax throws, and when the maximum lies
        /// at or beyond the current limits. For example, with limits 4950 to 5050, a fit of exactly
        /// 5050 is rejected.
        /// </summary>
        private bool FindSharpnessMaximum(Tuple<Double, Double>[] dataTable)
        {
            if (focusMapData.SkipSharpnessMeasure)
            {
                autofocError = "Sharpness Measurement skipped.";
                zFit = 0;
                return false;
            }
            try
            {
                zFit = FocusMapHelper.FindMax(dataTable, 1d, 1d, 0, 0);
            }
            catch (Exception ex)
            {
                autofocError = ex.Message;
                zFit = 0;
                Log.Error(this.autofocError);
                return false;
            }

            if ((zFit <= zLowerLimit) || (zFit >= zUpperLimit))
            {
                autofocError = "Autofocus maximum is not inside the search limits: " + zFit.ToString(CultureInfo.InvariantCulture);
                zFit = 0;
                Log.Error(this.autofocError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fits a Gaussian starting from baseline = minimum sharpness, amplitude = max - min, width
        /// = one z step and center = the z of the sharpest sample. A negative fitted amplitude
        /// means a dip rather than a peak, and it throws just as a failed fit does.
        /// </summary>
        private double FindGaussianCenter(Tuple<Double, Double>[] dataTable)
        {
            NonlinearFit gaussianFit = new NonlinearFit();

            gaussianFit.Functional = new NonlinearFit.FunctionalDelegate(
                (x, fPar, dydfPar, par) =>
                {
                    return Gaussian(x, fPar[0], fPar[1], fPar[2], fPar[3], ref dydfPar);
                });

            double[] xValues = dataTable.Select(xy => xy.Item1).ToArray();
            double[] yValues = dataTable.Select(xy => xy.Item2).ToArray();

            Vector xData = new Vector(xValues);
            Vector yData = new Vector(yValues);
            Log.InfoFormat("Start GaussianFit with {0} values.", xValues.Count());
            double maxY = yValues.Max();
            double minY = yValues.Min();
            Vector parameter = new Vector(4);
            parameter[0] = minY;
            parameter[1] = maxY - minY;
            parameter[2] = zStepSize;
            parameter[3] = dataTable.First(xy => xy.Item2 == maxY).Item1;

            double zResult;
            string error;
            if (gaussianFit.FindFit(ref parameter, xData, yData, 0.2))
            {
                if (parameter[1] < 0)
                {
                    error = Zenlelio.Micro.Localizer.Instance.GetString("AutofocusExceptions_FoundAMinimumNotAMaximum", "Found a minimum not a maximum.");
                    throw new AutofocusException(error);
                }
                else
                {
                    zResult = parameter[3];
                }
            }
            else
            {
                error = Zenlelio.Micro.Localizer.Instance.GetString("AutofocusExceptions_GaussFitFailed", "Failed to fit the data with a Gaussian.");
                throw new AutofocusException(error);
            }
            return zResult;
        }

        /// <summary>
        /// Takes the camera's own image count and lets the camera deliver images only when that
        /// count equals the expected number of frames.
        /// </summary>
        private void LineScanImageDelegate(int imageCount, ref bool deliverImages)
        {
            this.curContCallbackCount = imageCount;
            deliverImages = (this.curContCallbackCount == this.numberofTrigger4Line);
            this.lineScanAcquisitionUsed = true;
        }

        /// <summary>
        /// Maps each region's scan index to its region info, skipping regions with scan index -1; a
        /// repeated scan index makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, Zenlelio.Micro.Acquisition.Processing.ITileRegionInfo> GetTileRegionsForSIndex()
        {
            List<TileRegion> tileRegions = new List<TileRegion>(this.AcquisitionBlock.RegionsData().SampleHolder.TileRegions);

            var result = new Dictionary<int, Zenlelio.Micro.Acquisition.Processing.ITileRegionInfo>(tileRegions.Count);

            foreach (TileRegion region in tileRegions)
            {
                if (region.ScanIndex != -1)
                    result.Add(region.ScanIndex, new Zenlelio.Micro.Acquisition.Processing.TileRegionInfoOnTileRegion(region));
            }
            return result;
        }

        /// <summary>
        /// Uses 1 slice when no z-stack count is set, and as image size the largest ImageByteSize
        /// over all data grabbers, each read with a 5 MiB (5·1024·1024) fallback argument.
        /// </summary>
        private Zenlelio.Micro.Acquisition.Processing.ExperimentInfo GetExperimentInfo()
        {
            int slices = Context.ExperimentState.ZStackCount == 0 ? 1 : Context.ExperimentState.ZStackCount;
            int channels = Context.ExperimentState.ChannelsCount;
            int imageSize = 0;

            foreach (var scaling in this.scalingHelper.AllDataGrabberScalingInformations)
            {
                Parameter parameter = scaling.DataGrabber.Parameters.Clone().Find("ImageByteSize");
                if ((parameter != null) && (parameter.ToInt32Value(5 * 1024 * 1024) > imageSize))
                {
                    imageSize = parameter.ToInt32Value(5 * 1024 * 1024);
                }
            }
            return new Zenlelio.Micro.Acquisition.Processing.ExperimentInfo(channels, slices, imageSize);
        }

        /// <summary>
        /// In relative mode the limits are offsets from the point's Z, otherwise fixed values; both
        /// are clamped to the axis range. The return value lies beyond the trigger start by the
        /// forerun. Example: point Z 5000, limits -50 and +50, forerun 20 give 4950 to 5050,
        /// returning 5070 on a non-inverted axis and 4930 on an inverted one.
        /// </summary>
        private double GetZstartAndLimits(SupportPoint focusMapPosition, out double zLowerLimit, out double zUpperLimit)
        {
            if(this.focusMapData.IsRelativ)
            {
                double orgZ = (focusMapPosition == null) ? 0 : focusMapPosition.Z;
                zLowerLimit = orgZ + this.focusMapData.LowerLimit;
                zUpperLimit = orgZ + this.focusMapData.UpperLimit;
            }
            else
            {
                zLowerLimit = this.focusMapData.LowerLimit;
                zUpperLimit = this.focusMapData.UpperLimit;
            }
            if (zLowerLimit < zMinLimit)
                zLowerLimit = zMinLimit;
            if (zUpperLimit > zMaxLimit)
                zUpperLimit = zMaxLimit;
            if(!this.focusAxis.Configuration.IsPositiveDirectionAgainstGravity)
                return zUpperLimit + focusMapData.PositioningForerun;
            return zLowerLimit - focusMapData.PositioningForerun;
        }

        /// <summary>
        /// The parameters shadow the fields: zLowerLimit here is the first trigger z and zStepSize
        /// is the signed step, as Perform passes them.
        /// </summary>
        private void SetupTriggerTilesHelper(int numberofTrigger4Line, SupportPoint focusMapPosition, double zLowerLimit, double zUpperLimit, double zStepSize)
        {
            this.triggerlineHelper.Clear();
            IList<TilePositionCollection> positionGroups = this.tilesHelper.CurrentPositionGroups.PositionGroups;
            SampleHolder sampleHolder = this.AcquisitionBlock.RegionsData().SampleHolder;
            TileDimension tileDimension = this.AcquisitionBlock.RegionsData().SampleHolder.TileDimension;
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                Log.DebugFormat("TileDimension: {0}, {1}", tileDimension.Width, tileDimension.Height);

            // Scene and scan index stay -2 when no images are stored or the lookup fails. The
            // scene index is the parent region's ScanIndex; the scan index comes from a tile of
            // the same region whose center lies within half a tile in X and Y, such as within 500
            // for tiles 1000 wide.
            int sceneIndex = -2;
            int scanIndex = -2;
            if (focusMapData.StoreImageZstack || focusMapData.StoreImageAtFocus)
            {
                TileRegion tileRegion = focusMapPosition.ParentTileRegion;
                if (tileRegion != null)
                {
                    sceneIndex = tileRegion.ScanIndex;
                    TileRegion foundTileRegion = sampleHolder.FindTileRegionWithId(tileRegion.Id);
                    if ((foundTileRegion != null) && (positionGroups != null))
                    {
                        foreach (TilePositionCollection tpc in positionGroups)
                        {
                            foreach (TilePosition t in tpc)
                            {
                                if (t.RegionInfo.Id == tileRegion.Id)
                                {
                                    if (Math.Abs(focusMapPosition.X - t.X) < tileDimension.Width / 2)
                                    {
                                        if (Math.Abs(focusMapPosition.Y - t.Y) < tileDimension.Height / 2)
                                        {
                                            scanIndex = t.ScanIndex;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (foundTileRegion == null)
                        {
                            Log.ErrorFormat("SetupTriggerTilesHelper: TileRegion with region Id '{0}' not found.", tileRegion.Id);
                        }
                        if (positionGroups == null)
                        {
                            Log.Error("SetupTriggerTilesHelper: State.TilesHelper.CurrentPositionGroups.PositionGroups is null.");
                        }
                    }
                }
                else
                {
                    Log.ErrorFormat("SetupTriggerTilesHelper: ParentTileRegion not found. FocusMapPosition: {0}", focusMapPosition);
                }
                if (sceneIndex < 0 || scanIndex < 0)
                {
                    Log.ErrorFormat("Wrong region index '{0}' or scan index '{1}' detected. FocusMapPosition: {2}", sceneIndex, scanIndex, focusMapPosition);
                }
            }
            // The z values follow the trigger order: start 5050 with step -2 gives 5050, 5048, and
            // so on. Each descriptor gets its own copy of X, Y and z, but the point's own Z ends
            // up overwritten with the last value.
            double z = zLowerLimit;
            {
                for (int i = 0; i < numberofTrigger4Line; i++)
                {
                    SaveTilesHelper sth = new SaveTilesHelper(numberofTrigger4Line);
                    sth.StoreImage = this.focusMapData.StoreImageZstack;
                    sth.TileZStackIndices.Add(i);
                    sth.TileScanIndices.Add(scanIndex);
                    sth.TileChannelIndices.Add(0);
                    sth.TileSceneIndices.Add(sceneIndex);
                    focusMapPosition.Z = z;
                    sth.TileCoordinates.Add(new SupportPoint(focusMapPosition.X, focusMapPosition.Y, focusMapPosition.Z));
                    this.triggerlineHelper.Add(sth);
                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                    {
                        Log.DebugFormat("TriggerInfo: Pos:{0}, {1}, {2}, Scene: {3}. Channel: {4}. Tile: {5}. Z: {6}.", focusMapPosition.X, focusMapPosition.Y, focusMapPosition.Z, (sceneIndex + 1), 1, (scanIndex + 1), (i + 1));
                    }
                    z = z + zStepSize;
                }
                // The extra at-focus descriptor gets z-stack index numberofTrigger4Line, is not
                // scored and shares focusMapPosition by reference, so Perform can set its z once
                // the fit is known.
                if (focusMapData.StoreImageAtFocus)
                {
                    SaveTilesHelper sth = new SaveTilesHelper(numberofTrigger4Line);
                    // another dummy Image for Autofocusmessung is needed
                    sth.Calculate = false;
                    sth.StoreImage = this.focusMapData.StoreImageAtFocus;
                    sth.TileZStackIndices.Add(numberofTrigger4Line);
                    sth.TileScanIndices.Add(scanIndex);
                    sth.TileChannelIndices.Add(0);
                    sth.TileSceneIndices.Add(sceneIndex);
                    sth.TileCoordinates.Add(focusMapPosition);
                    this.triggerlineHelper.Add(sth);
                }
            }
        }

        /// <summary>
        /// Flags every not-yet-judged entry as accepted or rejected under the lock, then wakes the
        /// worker. Entries that were already judged keep their earlier decision.
        /// </summary>
        private void ValidateSaveImages(bool deliver)
        {
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
            {
                Log.DebugFormat("ValidateSaveImages - deliver:{0}.", deliver);
            }
            lock (lockObject)
            {
                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    Log.DebugFormat("ValidateSaveImages: tiles: #{0}.", saveTilesHelper.Count(t => !t.Validated));
                }
                foreach (var t in this.saveTilesHelper.Where(t => !t.Validated))
                {
                    t.Valid = deliver;
                    t.Validated = true;
                }
            }
            deliverToFilterGraph.Set();
        }

        /// <summary>
        /// Worker loop: it waits for the deliver event, then handles queued frames from the front
        /// while the front entry is validated. It exits on abort, or when finishing with no valid
        /// entries left, and clears the queue on the way out.
        /// </summary>
        private void CalculationAndStorageThread()
        {
            bool wasStopped = false;
            Tuple<Double, Double>[] xyTable;
            int curScanIndex = 0;
            StopwatchTracer tracer = new StopwatchTracer();
            Int32Rect roi = Int32Rect.Empty;
            int deliverCounter = 0;
            while (true)
            {
                // Per-pass counters of stored and skipped frames, used only for the log line after
                // the inner loop.
                int image = 0;
                int skip = 0;
                // While finishing, the worker no longer blocks and keeps looping until the queue
                // holds no valid entries.
                if (!finishDeliverTask)
                {
                    deliverToFilterGraph.WaitOne(-1);
                    tracer.Restart();
                }
                if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasStopped))
                {
                    abortDeliverTask = true;
                }
                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                {
                    Log.DebugFormat("CalculationAndStorageThread - Loop. finishTask: {0}, abortTask: {1}", finishDeliverTask, abortDeliverTask);
                }
                if (abortDeliverTask)
                {
                    break;
                }
                bool hasValidImages = false;
                lock (lockObject)
                {
                    // Entries of a point that is still being acquired are not yet validated, so
                    // the worker leaves them alone until Perform judges the frame count.
                    hasValidImages = ((this.saveTilesHelper.Count > 0)) && (this.saveTilesHelper[0].Validated);
                }
                List<Task<Tuple<Double, Double>>> taskList = new List<Task<Tuple<Double, Double>>>();
                while (hasValidImages)
                {
                    try
                    {
                        //we have to work with CameraImageStreamPool!!!
                        CameraImageStream imageStream = null;
                        // Rejected entries, and entries with no z layers, still pull and release
                        // their frame, so queue entries and pooled frames stay paired one to one.
                        SaveTilesHelper st = this.saveTilesHelper[0];
                        if (!st.Valid || st.NumberOfZlayer <= 0)
                        {
                            imageStream = CameraImageStreamPool.Instance.BeginPull(imageStreamToDeliverId, false) as CameraImageStream;
                            CameraImageStreamPool.Instance.EndPull(imageStreamToDeliverId);
                            lock (lockObject)
                            {
                                this.saveTilesHelper.RemoveAt(0);
                                hasValidImages = ((this.saveTilesHelper.Count > 0)) && (this.saveTilesHelper[0].Validated);
                            }
                            skip++;
                            continue;
                        }

                        // A missing frame stops the worker, since the pairing between queue and
                        // pool can no longer be trusted.
                        imageStream = CameraImageStreamPool.Instance.BeginPull(imageStreamToDeliverId, false) as CameraImageStream;
                        if (imageStream == null)
                        {
                            if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasStopped))
                                abortDeliverTask = true;
                            Log.ErrorFormat("TaskSaveImage: imageStream is null. ImageId:{0}", imageStreamToDeliverId);
                            hasValidImages = false;
                            abortDeliverTask = true;
                            continue;
                        }

                        SupportPoint currentPosition = st.TileCoordinates[0];
                        curScanIndex = st.TileScanIndices[0];

                        if ((!focusMapData.SkipSharpnessMeasure) && st.Calculate)
                        {
                            // A frame that is also stored is copied with AssignFrom so the
                            // original remains for AddFrame; otherwise Swap moves its data out of
                            // the pooled stream into the copy.
                            CameraImageStream sharpnessImage = new CameraImageStream();
                            if (st.StoreImage)
                            {
                                sharpnessImage.AssignFrom((CameraImageStream)imageStream);
                            }
                            else
                            {
                                sharpnessImage.Swap((CameraImageStream)imageStream);
                            }

                            // The ROI is searched only on the first scored frame of a stack, after
                            // decoding if needed, and then reused for every layer of that stack.
                            if (taskList.Count == 0)
                            {
                                // calculate ROI once
                                if ((!this.AutofocusRoiSize.IsEmpty) && (!AutofocusRoiSize.Equals(new Size(0,0))))
                                {
                                    if (sharpnessImage.DecoderId != ZisRawCompression.Uncompressed)
                                    {
                                        CameraImageStream decodedImage = new CameraImageStream();
                                        DecoderFactory.DecodeImage(decodedImage, sharpnessImage);
                                        sharpnessImage.Swap(decodedImage);
                                        decodedImage.Dispose();
                                    }

                                    roi = this.FindRoi(sharpnessImage);
                                }
                            }

                            // Each layer is scored in its own task; a task exception yields
                            // sharpness 0 for that z.
                            taskList.Add(Task.Factory.StartNew<Tuple<Double, Double>>(() =>
                                {
                                    try
                                    {
                                        return CalculateSharpness(currentPosition.Z, sharpnessImage, roi, focusMapData.SharpnessMeasureSet);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.ErrorFormat("TaskSaveImage(): CalculateSharpness Exception: {0}.", ex.Message);
                                        return Tuple.Create(currentPosition.Z, 0.0);
                                    }
                                }, TaskCreationOptions.PreferFairness | TaskCreationOptions.AttachedToParent));

                            // Once NumberOfZlayer scores are queued, the worker waits for them all
                            // and sorts them by ascending z, because the sweep may run downward,
                            // and then fits the maximum.
                            if (taskList.Count == st.NumberOfZlayer)
                            {
                                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                                {
                                    Log.DebugFormat("Waiting for sharpness calculation at position {0}.", currentPosition);
                                }
                                xyTable =
                                    taskList.Select(task => task.Result)
                                        .OrderBy(pair => pair.Item1).ToArray();
                                taskList.DisposeAll();
                                taskList.Clear();
                                FindSharpnessMaximum(xyTable, currentPosition, curScanIndex);
                            }
                        }
                        if (st.StoreImage)
                        {
                            // Progress indices are stored one-based for the processing graph, for
                            // example scan index 0 becomes tile 1.
                            Context.ExperimentState.TilesCurrent = st.TileScanIndices[0] + 1;
                            Context.ExperimentState.ScenesCurrent = st.TileSceneIndices[0] + 1;
                            Context.ExperimentState.ChannelsCurrent = st.TileChannelIndices[0] + 1;
                            Context.ExperimentState.ZStackCurrent = st.TileZStackIndices[0] + 1;

                            if ((this.Context.ProcessingGraphHelper as LiMiProcessingGraphHelper).AddFrame(imageStreamToDeliverId, Context.ExperimentState.Clone() as ExperimentStateData,
                                Context.ExperimentState, currentPosition.X, currentPosition.Y, currentPosition.Z, null, cameraComponent))
                            {
                                if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                                {
                                    Log.DebugFormat("Image storage o.k. Tile position: {0}, {1}, {2}, Scene: {3}. Channel: {4}. Tile: {5}. Z: {6}.", currentPosition.X, currentPosition.Y, currentPosition.Z,
                                        Context.ExperimentState.ScenesCurrent, Context.ExperimentState.ChannelsCurrent, Context.ExperimentState.TilesCurrent, Context.ExperimentState.ZStackCurrent);
                                }
                                image++;
                            }
                            else
                            {
                                Log.WarnFormat("Image storage failed.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorFormat("CalculationAndStorageThread(): Exception: {0}.", ex.Message);
                    }
                    finally
                    {
                        // Always releases the pulled frame, and logs pool length, task count and
                        // queue length every 1000 frames.
                        CameraImageStreamPool.Instance.EndPull(imageStreamToDeliverId);
                        deliverCounter++;
                        if ((deliverCounter % 1000) == 0)
                        {
                            Log.InfoFormat("Counter: {1}, Fifo Len: {0}, ShTasks: {2}, HelperList: {3}", CameraImageStreamPool.Instance.GetLength(imageStreamToDeliverId), deliverCounter, taskList.Count, this.saveTilesHelper.Count);
                        }
                    }

                    lock (lockObject)
                    {
                        // The front entry is removed only after its frame has been handled, which
                        // keeps the queue aligned with the pool.
                        this.saveTilesHelper.RemoveAt(0);
                        hasValidImages = ((this.saveTilesHelper.Count > 0)) && (this.saveTilesHelper[0].Validated);
                    }

                    if (this.IsStateChangedAsync(this.Context.ExperimentState, out wasStopped))
                    {
                        abortDeliverTask = true;
                    }
                    if (abortDeliverTask)
                    {
                        break;
                    }
                    if (!finishDeliverTask)
                    {
                        // A short 10 ms wait between frames, skipped while finishing, so draining
                        // is not slowed down.
                        deliverToFilterGraph.WaitOne(10);
                    }
                }
                if (abortDeliverTask)
                {
                    break;
                }
                if (Log.IsDebugEnabled && (saveTilesHelper.Count > 0))
                    Log.InfoFormat("Delivered to storagehelper: {0} in {1} ms. Skipped: {2}. ListCounter: {3}.", image, tracer.GetElapsedMilliseconds(), skip, this.saveTilesHelper.Count);
                // Stops when finishing and no accepted entries remain; unjudged or rejected
                // leftovers are dropped by the Clear below.
                if ((finishDeliverTask) && (saveTilesHelper.Count(t => t.Valid) == 0))
                {
                    Log.Info("Delivering finished.");
                    break;
                }
            }
            // Empties the queue on exit, so a worker started after a camera restart begins with no
            // stale entries.
            this.saveTilesHelper.Clear();
        }
    }
}
