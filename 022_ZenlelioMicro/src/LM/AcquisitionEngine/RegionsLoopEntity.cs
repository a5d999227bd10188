/*
 * Drives the region loop of an acquisition run: once per marked sample region, it sets the focus
 * request state and runs the child entities. Each child's protocol is collected into one serial
 * protocol, between BeginRegions and EndRegions markers. InitializeCore must run first; it fetches
 * the helpers from Context, records the stage and focus wait position, builds the tile position
 * groups and locks the X and Y axes, which UninitializeCore unlocks. Perform pauses focus
 * stabilization around the moves before and after the loop, and restarts it only if it was running
 * before. PrepareProcessingGraphCore hands magnification, region and calibration details to the
 * processing filters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Components.Cameras;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// An experimental block that iterates over the regions that are found in the <see cref="RegionsData"/> instance.
    /// </summary>
    [LoopEntity("RegionsSetup")]
    public class RegionsLoopEntity : LoopEntity
    {
        #region Private fields

        // These two logger instances are time-critical; use Log4NetWrapper instead of LogManager to prevent too much reflection overhead.
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(RegionsLoopEntity));
        /// <summary>
        /// userLog receives the warnings that explain why CheckStage rejected the stage, while log
        /// carries debug tracing.
        /// </summary>
        private static readonly ILog2 userLog = ServiceLog4NetWrapper.GetLogger(typeof(RegionsLoopEntity));

        /// <summary>
        /// Obtained from Context in InitializeCore; tilesHelper and focusHelper are checked for
        /// null there, but scalingHelper is not.
        /// </summary>
        private TilesHelper tilesHelper;
        private FocusHelper focusHelper;
        private ScalingHelper scalingHelper;

        /// <summary>
        /// Wait position in stage and focus units, first read from the hardware in InitializeCore
        /// and possibly replaced in Perform by the focus helper's value; a missing component leaves
        /// its coordinate at 0.
        /// </summary>
        private double waitPositionX;
        private double waitPositionY;
        private double waitPositionZ;

        /// <summary>
        /// Looked up once by component id; any of these may be null, and every use below checks for
        /// null before touching the device.
        /// </summary>
        private MtbFocus focus;
        private MtbAxis xaxis;
        private MtbAxis yaxis;

        private bool hasFocusSurfaceLogged;       // Used for debugging only.

        /// <summary>
        /// Set at the end of MoveToWaitPosition, so the next Perform plans
        /// EnsureCurrentReferencePosition before the loop starts; it is never reset to false.
        /// </summary>
        private bool ensureReferencePositionNeeded;

        #endregion

        /// <summary>
        /// Instantiates a new instance of type <see cref="RegionsLoopEntity"/>.
        /// </summary>
        public RegionsLoopEntity()
        {
            // InitializeCore repeats this lookup and overwrites the field, so the value read here
            // only matters before initialization.
            focus = HardwareManager.Instance.HardwareComponentById("MTBFocus") as MtbFocus;
        }

        #region Overrides

        /// <summary>
        /// False when there is no acquisition block or it has no RegionsData; otherwise the
        /// RegionsData flag decides. When false, Perform skips all region handling and runs the
        /// children once.
        /// </summary>
        protected override bool IsActivated
        {
            get
            {
                if (AcquisitionBlock == null)
                {
                    return false;
                }

                RegionsData acquisitionBlockData = AcquisitionBlock.RegionsData();
                if (acquisitionBlockData == null)
                {
                    return false;
                }

                return acquisitionBlockData.IsActivated;
            }
        }

        /// <summary>
        /// Type cast of the current acquisition block type of type <see cref="AcquisitionBlockData"/> or null.
        /// </summary>
        protected AcquisitionBlockData AcquisitionBlock
        {
            get { return ExperimentBlock as AcquisitionBlockData; }
        }

        /// <summary>
        /// Always returns 0, whatever the number of regions.
        /// </summary>
        public static double GetEstimatedTime()
        {
            return 0;
        }

        /// <summary>
        /// Checks X before Y, and each axis must both exist and be motorized. The first check that
        /// fails logs a user warning and returns false, so at most one warning is written per call.
        /// </summary>
        public static bool CheckStage()
        {
            if (HardwareManager.Instance.HardwareComponentById("MTBStageAxisX") == null)
            {
                userLog.WarnFormat("No stage axis X component available.");
                return false;
            }

            if (HardwareManager.Instance.HardwareComponentById("MTBStageAxisX").Configuration.Motorization != DeviceConfiguration.MotorizationMode.Motorized)
            {
                userLog.WarnFormat("Stage axis X component is not motorized.");
                return false;
            }

            if (HardwareManager.Instance.HardwareComponentById("MTBStageAxisY") == null)
            {
                userLog.WarnFormat("No stage axis Y component available");
                return false;
            }

            if (HardwareManager.Instance.HardwareComponentById("MTBStageAxisY").Configuration.Motorization != DeviceConfiguration.MotorizationMode.Motorized)
            {
                userLog.WarnFormat("Stage axis Y component is not motorized.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Throws when the block, its RegionsData, tilesHelper or focusHelper is missing. The wait
        /// position, tile groups and axis locks are handled only when IsActivated is true.
        /// </summary>
        protected override bool InitializeCore()
        {
            log.Debug("InitializeCore()");

            tilesHelper = Context.Get<TilesHelper>();
            focusHelper = Context.Get<FocusHelper>();
            scalingHelper = Context.Get<ScalingHelper>();

            #region Preconditions

            if (AcquisitionBlock == null)
            {
                throw new ArgumentNullException("No acquisition block available!");
            }
            if (AcquisitionBlock.RegionsData() == null)
            {
                throw new ArgumentNullException("No tiles data available!");
            }
            if (tilesHelper == null)
            {
                throw new ArgumentNullException("RegionsLoopEntity needs TilesHelper for correct operation!");
            }
            if (focusHelper == null)
            {
                throw new ArgumentNullException("RegionsLoopEntity needs FocusHelper for correct operation!");
            }

            #endregion

            #region Preparation steps

            // Component lookups happen before the IsActivated check, so UninitializeCore can
            // unlock axes even for an inactive block.
            focus = HardwareManager.Instance.HardwareComponentById("MTBFocus") as MtbFocus;

            xaxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisX") as MtbAxis;
            yaxis = HardwareManager.Instance.HardwareComponentById("MTBStageAxisY") as MtbAxis;

            #endregion

            if (IsActivated)
            {
                // Remember current wait position; needed for getting down after finishing a full regions loop.
                waitPositionX = xaxis != null ? xaxis.GetPosition() : 0;
                // The position is read here, before any region move, so it is the place the stage
                // stood when the run started.
                waitPositionY = yaxis != null ? yaxis.GetPosition() : 0;
                waitPositionZ = focus != null ? focus.GetPosition() : 0;

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("InitializeCore(): Initial wait position set to {0:F3}, {1:F3}, {2:F3}", waitPositionX, waitPositionY, waitPositionZ);
                }

                #region Calculate tile positions

                ServiceManager.Instance.LogTiming("RegionsLoopEntity.InitializeCore() Before TilesHelper.CalculateTilePositionGroups()");
                // Unlike Perform, which only calls CalculateTilePositionGroups, initialization
                // resets the groups before building them.
                tilesHelper.ResetTilePositionGroups();
                tilesHelper.CalculateTilePositionGroups();
                ServiceManager.Instance.LogTiming("RegionsLoopEntity.InitializeCore() After TilesHelper.CalculateTilePositionGroups()");

                #endregion

                #region Lock stage axes

                // Locking happens only when IsReallyExecuted is true, and UninitializeCore unlocks
                // under the same condition, so the two stay paired.
                if (Experiment.IsReallyExecuted)
                {
                    if (xaxis != null)
                    {
                        xaxis.Lock();
                    }
                    if (yaxis != null)
                    {
                        yaxis.Lock();
                    }
                }

                #endregion

            }

            return true;
        }

        /// <summary>
        /// A single filter may implement both parameter interfaces and then receives both sets of
        /// values.
        /// </summary>
        protected override void PrepareProcessingGraphCore(IProcessingGraph graph)
        {
            foreach (IProcessingFilter filter in graph.Filters)
            {
                IParamTileRegionDefinition paramsTile = filter as IParamTileRegionDefinition;
                if (paramsTile != null)
                {
                    log.Debug("PrepareProcessingGraphCore(): Found filter: IParamTileRegionDefinition");

                    #region Total magnifications

                    // Both lists follow the order of AllDataGrabberScalingInformations, so entry i
                    // of each belongs to the same data grabber.
                    IList<double> totalMagnifications = new List<double>();
                    IList<System.Windows.Size> imagePixelDistances = new List<Size>();
                    foreach (DataGrabberScalingInformation scalingInformation in scalingHelper.AllDataGrabberScalingInformations)
                    {
                        totalMagnifications.Add(scalingInformation.DataGrabber.TotalMagnification);
                        imagePixelDistances.Add(scalingInformation.ImagePixelDistance);
                    }

                    paramsTile.TotalMagnifications = totalMagnifications;
                    paramsTile.ImagePixelDistances = imagePixelDistances;

                    #endregion

                    #region Tile region information, experiment info

                    paramsTile.TileRegionsForSIndex = GetTileRegionsForSIndex();
                    paramsTile.ExperimentInfo = GetExperimentInfo();

                    #endregion

                }

                IParamStitchingCalibration paramsStitchingCalibration = filter as IParamStitchingCalibration;
                if (paramsStitchingCalibration != null)
                {
                    log.Debug("PrepareProcessingGraphCore(): Found filter: IParamStitchingCalibration");

                    // Every calibration-parameter filter gets a fresh calibration with an empty
                    // position accuracy and a new AverageShiftInformation.
                    paramsStitchingCalibration.StitchingCalibration = new StitchingCalibrationInfo
                    {
                        PositionAcuracy = new System.Drawing.Size(),
                        ShiftInformation = new AverageShiftInformation()
                    };
                }
            }

            #region Set stitching calibration for MTPF

            {
                CompositeDispatchFilterStitching2 stitchingfilter = null;
                MultiTilePyramidFilter multiTilePyramidFilter = null;

                // Only the first filter of each type is kept, even if the graph holds several.
                foreach (IProcessingFilter filter in graph.Filters)
                {
                    if (stitchingfilter == null)
                        stitchingfilter = filter as CompositeDispatchFilterStitching2;
                    if (multiTilePyramidFilter == null)
                        multiTilePyramidFilter = filter as MultiTilePyramidFilter;
                }

                if (multiTilePyramidFilter != null)
                {
                    log.Debug("PrepareProcessingGraphCore(): Found filter: MultiTilePyramidFilter");
                }
                if (stitchingfilter != null)
                {
                    log.Debug("PrepareProcessingGraphCore(): Found filter: CompositeDispatchFilterStitching2");
                }

                // The stitching filter's calibration is passed on only when both filters are
                // present; otherwise the pyramid filter's value is left untouched.
                if ((multiTilePyramidFilter != null) && (stitchingfilter != null))
                {
                    multiTilePyramidFilter.StitchingCalibrationInfo = stitchingfilter.StitchingCalibration;
                }
            }

            #endregion

        }

        protected override bool UninitializeCore()
        {

            #region Unlock stage axes

            // Unlocks only under the same IsReallyExecuted condition used for locking in
            // InitializeCore.
            if (Experiment.IsReallyExecuted)
            {
                if (xaxis != null)
                {
                    xaxis.Unlock();
                }
                if (yaxis != null)
                {
                    yaxis.Unlock();
                }
            }

            #endregion

            return true;
        }

        protected override void UpdateCore(ExperimentBlockBase oldBlock, ExperimentBlockBase newBlock)
        {
            log.Debug("UpdateCore(): Recalculating the tile positions.");

            // The force flag makes the block change take effect, and ScenesCount is refreshed so
            // it matches the new number of position groups.
            tilesHelper.ForceTilesRecalculation = true;
            tilesHelper.CalculateTilePositionGroups();
            Context.ExperimentState.ScenesCount = tilesHelper.CurrentPositionGroups.PositionGroups.Count;
        }

        public override AcquisitionEntityResult Perform()
        {
            // Entries are added in order: child protocols, region markers, focus and move actions.
            HighLevelProtocolList protocol = new HighLevelProtocolSerial(Context);

            bool isStopRequested = false;
            bool isCancelRequested = false;
            bool isErrorOccurred = false;

            bool success = true;

            #region Early exits

            // Inactive blocks bypass the stage check as well, so the children still run on a
            // system without a motorized stage.
            if (!IsActivated)
            {
                // Skip everything, but perform the children
                AcquisitionEntityResult childResult = PerformChild();
                protocol.Entries.Add(childResult.Result as HighLevelProtocolList);

                return new AcquisitionEntityResult(childResult.Success, protocol);
            }

            // Fails with an empty protocol before any tile calculation or stabilization change.
            if (!CheckStage())
            {
                return new AcquisitionEntityResult(false, protocol);
            }

            #endregion

            ServiceManager.Instance.LogTiming("RegionsLoopEntity.Perform() Before TilesHelper.CalculateTilePositionGroups()");
            tilesHelper.CalculateTilePositionGroups();
            ServiceManager.Instance.LogTiming("RegionsLoopEntity.Perform() After TilesHelper.CalculateTilePositionGroups()");

            #region Focus surface calculation

            // The flag limits the detailed focus surface table to the first Perform call with
            // debug logging on.
            if (log.IsDebugEnabled && !hasFocusSurfaceLogged)
            {
                hasFocusSurfaceLogged = true;
                Zenlelio.Micro.Acquisition.TilesHelper.LogDetailedFocusSurfaceInfoAsTable(tilesHelper.CurrentPositionGroups, AcquisitionBlock.RegionsData().SampleHolder, log);
            }

            #endregion

            #region Initialization

            Context.ExperimentState.ScenesCount = tilesHelper.CurrentPositionGroups.PositionGroups.Count;
            Context.ExperimentState.ScenesCurrent = 0;

            // Calculate cumulated tiles count
            Context.ExperimentState.CumulatedTilesCount = 0;
            // Example: groups of 4, 9 and 1 tiles give ScenesCount 3 and CumulatedTilesCount 14.
            foreach (var tilePositions in tilesHelper.CurrentPositionGroups.PositionGroups)
            {
                Context.ExperimentState.CumulatedTilesCount += tilePositions.Count;
            }
            #endregion

            #region Pausing and restarting HPF

            // Temporarily disable periodic focus stabilization to allow moving to for example Tilescan with separate Z Level
            bool originalPeriodicStabilizationPaused = focusHelper.IsPeriodicStabilizationPaused;
            // The paused state is captured first, so that only a stabilization this entity paused
            // gets restarted in the matching call at the end of this region.
            EnsurePeriodicStabilizationPaused(originalPeriodicStabilizationPaused, protocol);

            // True only after an earlier Perform, or the reinitialization below, has moved to the
            // wait position.
            if (ensureReferencePositionNeeded)
            {
                focusHelper.EnsureCurrentReferencePosition(protocol, ActionManager.Mode.Delayed);
            }
            #endregion

            if (focusHelper.IsFocusSurfaceAdaptionRequired())
            {
                // A null result keeps the wait position recorded in InitializeCore.
                Tuple<double, double, double> newWaitPosition = this.focusHelper.GetWaitPositionForRegionsLoop();

                if (newWaitPosition != null)
                {
                    this.waitPositionX = newWaitPosition.Item1;
                    this.waitPositionY = newWaitPosition.Item2;
                    this.waitPositionZ = newWaitPosition.Item3;
                }

                // The wait move uses offset 0, so the focus goes exactly to waitPositionZ before
                // the focus surface device is initialized.
                if (this.focusHelper.NeedsWaitPositionReinitializationInRegionsLoop())
                {
                    // safety move to wait position, grounds for device initialisation
                    this.MoveToWaitPosition(protocol, 0);

                    // device initialisation
                    this.focusHelper.EnsureFocusSurfaceDeviceInitializedInRegionsLoop();
                }
            }

            // Uses the value captured before the pause: if stabilization was already paused, it
            // stays paused.
            EnsurePeriodicStabilizationRestarted(originalPeriodicStabilizationPaused, protocol);

            #region Regions loop

            protocol.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.BeginRegions));

            // The index lives on the shared TilesHelper rather than in a local variable, so its
            // value is visible through that helper while PerformChild runs.
            tilesHelper.CurrentRegionIndex = 0;
            while ((tilesHelper.CurrentRegionIndex < tilesHelper.CurrentPositionGroups.PositionGroups.Count)
              && !isErrorOccurred)
            {
                AcquisitionEntityResult result;

                // A stop or cancel request ends the loop before the region is started, and success
                // stays true in that case.
                if (IsStateChanged(Context.ExperimentState, out isStopRequested, out isCancelRequested))
                {
                    break;
                }

                if (tilesHelper.CurrentRegionIndex >= tilesHelper.CurrentPositionGroups.PositionGroups.Count)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Perform(): Breaking loop at region index = {0} due to out of bounds situation.", tilesHelper.CurrentRegionIndex);
                    }
                    break;
                }

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Perform(): Region index: {0}", tilesHelper.CurrentRegionIndex);
                }

                // The focus request state is set before ScenesCurrent is incremented and the child
                // runs, so the child works with the request for this region.
                focusHelper.SetRequestStateForRegionsLoop(protocol, tilesHelper.CurrentRegionIndex);

                // ScenesCurrent is 1-based: for region index 0 it goes from 0 to 1.
                Context.ExperimentState.ScenesCurrent += 1;
                result = PerformChild();
                protocol.Entries.Add(result.Result as HighLevelProtocolList);
                // A failing child stops the loop; the remaining regions are skipped, but the
                // EndRegions marker and the wait-position move below still happen.
                if (!result.Success)
                {
                    success = false;
                    break;
                }

                tilesHelper.CurrentRegionIndex += 1;
            }

            // Added on every exit path of the loop, so each BeginRegions marker gets a matching
            // EndRegions.
            protocol.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.EndRegions));

            #endregion

            #region Variable state on end

            // Temporarily disable periodic focus stabilization to allow final move to wait position
            originalPeriodicStabilizationPaused = focusHelper.IsPeriodicStabilizationPaused;
            // The pause state is read again here, because the loop may have changed it.
            EnsurePeriodicStabilizationPaused(originalPeriodicStabilizationPaused, protocol);

            if (this.focusHelper.IsMoveToWaitPositionInRegionsLoopRequired)
            {
                // Go to wait position
                double waitPositionOffsetZ = this.focusHelper.GetFocusSurfaceAdaptionOffset();
                MoveToWaitPosition(protocol, waitPositionOffsetZ);
            }

            EnsurePeriodicStabilizationRestarted(originalPeriodicStabilizationPaused, protocol);

            #endregion

            #region Return value

            return new AcquisitionEntityResult(success, protocol);

            #endregion
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sends the stage and focus to the stored wait position, with zOffset added to Z only.
        /// Afterwards ensureReferencePositionNeeded is set so the next Perform re-establishes the
        /// reference position.
        /// </summary>
        private void MoveToWaitPosition(HighLevelProtocolList protocol, double zOffset)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("MoveToWaitPosition(): zOffset = {0}", zOffset);
            }

            ParameterCollectionGroup pcg = new ParameterCollectionGroup();

            // In protocol mode, a sample holder that requires the load position cannot be handled;
            // an error entry is added and the method returns without moving and without setting
            // ensureReferencePositionNeeded.
            bool isProtocolMode = AcquisitionBlock.IsProtocolMode();
            if (AcquisitionBlock.RegionsData().SampleHolder.IsMoveToLoadPositionRequired)
            {
                if (isProtocolMode)
                {
                    protocol.Entries.Add(new HighLevelProtocolError(Context, "Moving to load position within a tiles experiment is not yet supported."));
                    return;
                }

                if (focus != null)
                {
                    // The focus goes to the load position first, then X and Y move together, and
                    // only after that does the focus go down to the wait Z.
                    focus.GotoLoadPosition();
                }

                if (xaxis != null)
                {
                    pcg.Add(ComponentIds.StageAxisX, new Parameter("Position", waitPositionX));
                }

                if (yaxis != null)
                {
                    pcg.Add(ComponentIds.StageAxisY, new Parameter("Position", waitPositionY));
                }

                protocol.Add(ActionManager.Instance.PerformExperimentAction(pcg, isProtocolMode, ActionManager.Mode.Delayed).Second);

                if (focus != null)
                {
                    // The group is cleared so the focus action does not resend the X and Y
                    // positions.
                    pcg.Clear();

                    pcg.Add(ComponentIds.Focus, new Parameter("Position", waitPositionZ + zOffset));

                    protocol.Add(ActionManager.Instance.PerformExperimentAction(pcg, isProtocolMode, ActionManager.Mode.Delayed).Second);
                }
            }
            else
            {
                #region No focal plane used, directly go to wait position.

                // With no load position required, X, Y and Z go into a single group.
                if (xaxis != null)
                {
                    pcg.Add(ComponentIds.StageAxisX, new Parameter("Position", waitPositionX));
                }

                if (yaxis != null)
                {
                    pcg.Add(ComponentIds.StageAxisY, new Parameter("Position", waitPositionY));
                }

                if (focus != null)
                {
                    pcg.Add(ComponentIds.Focus, new Parameter("Position", waitPositionZ + zOffset));
                }

                #endregion
            }

            // In the direct branch, this is the only call that issues the gathered positions, and
            // its result is not added to protocol; in the load branch the group still holds the
            // focus entry, if there is one.
            ActionManager.Instance.PerformExperimentAction(pcg, isProtocolMode, ActionManager.Mode.Delayed);

            ensureReferencePositionNeeded = true;
        }

        /// <summary>
        /// Method for pausing HPC.
        /// </summary>
        /// <param name="currentPeriodicStabilizationPaused"> EnsurePeriodicStabilizationPaused is only called if <paramref name="currentPeriodicStabilizationPaused"/> is false.</param>
        /// <param name="protocol"></param>
        private void EnsurePeriodicStabilizationPaused(bool currentPeriodicStabilizationPaused, HighLevelProtocolList protocol)
        {
            // The caller passes the state it read beforehand; when stabilization is already
            // paused, the focus helper is not called.
            if (!currentPeriodicStabilizationPaused)
            {
                this.focusHelper.EnsurePeriodicStabilizationPaused(protocol);
            }
        }

        /// <summary>
        /// Method for resuming the HPF.
        /// </summary>
        /// <remarks>While the call to EnsurePeriodicStabilizationRestarted is expected to be resuming the HPF it may not do so in some cases:
        /// <list type="bullet">
        ///     <item>A call to EnsurePeriodicStabilizationPaused built a jumps maps to return to the original value.</item>
        ///     <item>The HPF was never initialized during this preset excecution.</item>
        /// </list>
        /// </remarks>
        /// <param name="originalPeriodicStabilizationPaused">The HPF state before the matching call to EnsurePeriodicStabilizationPaused was called.</param>
        /// <param name="protocol"></param>
        private void EnsurePeriodicStabilizationRestarted(bool originalPeriodicStabilizationPaused, HighLevelProtocolList protocol)
        {
            // When stabilization was paused before the matching pause call, nothing is restarted
            // here, so a pause set elsewhere is kept.
            if (!originalPeriodicStabilizationPaused)
            {
                this.focusHelper.EnsurePeriodicStabilizationRestarted(protocol, false);
            }
        }

        /// <summary>
        /// Maps scan index to region info; regions with ScanIndex -1 are left out. Because
        /// Dictionary.Add is used, two regions sharing a scan index throw an ArgumentException.
        /// </summary>
        private Dictionary<int, ITileRegionInfo> GetTileRegionsForSIndex()
        {
            // Create a copy of the list and (!) Keep that copy alive, as the Dictionary references its elements!
            List<TileRegion> currTileRegions = new List<TileRegion>(AcquisitionBlock.RegionsData().SampleHolder.TileRegions);
            // Initialize output variable
            Dictionary<int, ITileRegionInfo> tileRegionsForSIndex = new Dictionary<int, ITileRegionInfo>(currTileRegions.Count);
            // Fill it
            foreach (TileRegion tileRegion in currTileRegions)
            {
                if (tileRegion.ScanIndex != -1)
                {
                    tileRegionsForSIndex.Add(tileRegion.ScanIndex, new TileRegionInfoOnTileRegion(tileRegion));
                }
            }
            return tileRegionsForSIndex;
        }

        private ExperimentInfo GetExperimentInfo()
        {
            // A ZStackCount of 0 counts as a single plane: 0 gives 1, while 5 stays 5.
            int zStackCount = Context.ExperimentState.ZStackCount == 0 ? 1 : Context.ExperimentState.ZStackCount;
            int channelsCount = Context.ExperimentState.ChannelsCount;

            int maxImageByteSize = 0;
            // Keeps the largest image byte size among all data grabbers: 4 MB and 8 MB give 8 MB.
            // If no grabber has the parameter, the result is 0.
            foreach (DataGrabberScalingInformation scalingInformation in scalingHelper.AllDataGrabberScalingInformations)
            {
                // The lookup runs on a clone of the parameter collection, so the grabber's own
                // parameters are not touched.
                Parameter bytespPBitParam = scalingInformation.DataGrabber.Parameters.Clone().Find("ImageByteSize");
                if (bytespPBitParam != null)
                {
                    const int defaultBytesPBit = 5 * 1024 * 1024;        // 5 MB
                    // 5 MB is passed to ToInt32Value as its default value.
                    int bytespPBit = bytespPBitParam.ToInt32Value(defaultBytesPBit);
                    if (bytespPBit > maxImageByteSize)
                        maxImageByteSize = bytespPBit;
                }
            }

            return new ExperimentInfo(channelsCount, zStackCount, maxImageByteSize);
        }

        #endregion
    }
}
