/*
 * Walks the tile positions of the current scan region, either driving stage and focus directly or
 * building protocol entries that move them. For each tile, the shared TilesHelper supplies the
 * region index and position groups and receives the tile being processed. FocusHelper decides per
 * tile whether the Z target comes from the tile, from a fixed value or from the focus itself. In
 * direct mode, parameters are applied through the action manager and the child entities run once
 * per tile. In protocol mode, every tile gets a move entry plus a reference to one shared "Tiles"
 * child sub-protocol. InitializeCore must run before Perform, because it fetches both helpers from
 * the context.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using Zenlelio.Micro.AcquisitionEngine;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// The loop entity that handles semi-automatic tile scans for experiment execution.
    /// This loop is repeated multiple times in case of a region-based experiment.
    /// Using this loop entity is the first part of the execution of
    /// semi-automatic scans.
    /// The second part of the execution of semi-automatic scans is
    /// handled by entities of the classes <c>SemiAutomaticAutoFocus</c>,
    /// <c>SemiAutomaticContrastFilter</c> and <c>SemiAutomaticSubsampling</c>.
    /// Look there for details.
    /// </summary>
    /// 
    [LoopEntity("TilesSetup")]
    public class TilesLoopEntity : LoopEntity
    {
        #region Private Member

        /// <summary>
        /// Logging
        /// </summary>
        /// 
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(TilesLoopEntity));

        /// <summary>
        /// Epsilon to use for coordinate comparisons in tiles loop.
        /// </summary>
        /// 
        private const double Epsilon = 0.001;

        #endregion Private Member

        #region Member variables

        /// <summary>
        /// Helper objekt to access semi automatic tiles data.
        /// </summary>
        /// 
        private TilesHelper tilesHelper;

        /// <summary>
        /// Helper objekt to access semi automatic focus data.
        /// </summary>
        /// 
        private FocusHelper focusHelper;

        /// <summary>
        /// The desired position of the focus, which shall be reached.
        /// </summary>
        /// 
        private double desiredZPosition;

        /// <summary>
        /// Pointer to the focus
        /// </summary>
        /// 
        private Zenlelio.Micro.Components.Mtb.MtbFocus focus;

        /// <summary>
        /// Pointer to the xaxis.
        /// </summary>
        /// 
        private Zenlelio.Micro.Components.Mtb.MtbAxis xaxis;

        /// <summary>
        /// Pointer to the yaxis.
        /// </summary>
        /// 
        private Zenlelio.Micro.Components.Mtb.MtbAxis yaxis;

        /// <summary>
        /// Indicates whether the stage is triggered (X and Y).
        /// </summary>
        /// 
        private bool isStageTriggered;
 
        /// <summary>
        /// Indicates whether the focus is triggered.
        /// </summary>
        /// 
        private bool isFocusTriggered;

        /// <summary>
        /// The current tile position group.
        /// </summary>
        /// 
        System.Collections.Generic.List<Zenlelio.Micro.Acquisition.TilePosition> currentPositionGroup;

        #endregion Member variables

        #region Construction and Initializing

        /// <summary>
        /// Initializes a new instance of the <see cref="TilesLoopEntity" /> class.
        /// </summary>
        /// 
        public TilesLoopEntity()
        {
            // The components are looked up once per instance by fixed ids. The as-casts leave a
            // field null when the id is unknown or of another type, which is why the default focus
            // branch and the light sheet branch test focus for null.
            focus = Zenlelio.Micro.Hardware.HardwareManager.Instance.HardwareComponentById("MTBFocus") as Zenlelio.Micro.Components.Mtb.MtbFocus;
            xaxis = Zenlelio.Micro.Hardware.HardwareManager.Instance.HardwareComponentById("MTBStageAxisX") as Zenlelio.Micro.Components.Mtb.MtbAxis;
            yaxis = Zenlelio.Micro.Hardware.HardwareManager.Instance.HardwareComponentById("MTBStageAxisY") as Zenlelio.Micro.Components.Mtb.MtbAxis;
        }

        #endregion Construction and Initializing

        #region Properties

        /// <summary>
        /// Indicates whether a loop entity is activated.
        /// Only activated loop entities are processed by the engine,
        /// other entities are skipped.
        /// </summary>
        /// 
        protected override bool IsActivated
        {
            get
            {
                if (AcquisitionBlock == null)
                {
                    // Without an acquisition block there is no regions data to consult, so the
                    // entity counts as inactive and Perform only descends into its children.
                    return false;
                }

                RegionsData data = AcquisitionBlock.RegionsData();
                if (data == null)
                {
                    return false;
                }

                // Activation follows the regions data alone, so a block whose regions are switched
                // off skips all tile handling.
                return data.IsActivated;
            }
        }

        /// <summary>
        /// Gets the acquisition block for this loop entity.
        /// </summary>
        /// 
        protected AcquisitionBlockData AcquisitionBlock
        {
            // This is null when the experiment block is of another type. InitializeCore throws in
            // that case, so Perform can use it without a null check.
            get { return ExperimentBlock as AcquisitionBlockData; }
        }

        #endregion Properties

        #region Static methods

        /// <summary>
        /// Retrieves the estimated time for the given entity.
        /// </summary>
        /// 
        /// <returns>The estimated time in seconds.</returns>
        /// 
        public static double GetEstimatedTime()
        {
            // The estimate is always zero seconds, independent of the number of tiles or regions.
            return 0;
        }

        #endregion Static methods

        #region Base class overrides

        /// <summary>
        /// Initializes the loop entity immediately before it is first used.
        /// This is usually the right time to acquire shared ressources.
        /// </summary>
        /// 
        /// <returns>Returns true if initialization was successfull; false otherwise.</returns>
        /// 
        protected override bool InitializeCore()
        {
            #region Logging

            if (log.IsDebugEnabled)
            {
                log.Debug("InitializeCore()");
            }

            #endregion Logging

            // Get the helper objekts from the context.
            tilesHelper = Context.Get<TilesHelper>();
            // Both helpers are shared objects taken from the context. Perform later writes the
            // current tile position into tilesHelper and asks focusHelper for per-tile focus
            // decisions.
            focusHelper = Context.Get<FocusHelper>();

            // Missing prerequisites throw instead of returning false, so initialization stops with
            // an exception before Perform can run.
            if (AcquisitionBlock == null)
            {
                throw new System.ArgumentNullException("No acquisition block available!");
            }

            if (tilesHelper == null)
            {
                throw new System.ArgumentNullException("TilesLoopEntity needs TilesHelper for correct operation!");
            }

            if (focusHelper == null)
            {
                throw new System.ArgumentNullException("TilesLoopEntity needs FocusHelper for correct operation!");
            }

            // Check, wether stage and focus are triggered. If so, we disable periodic focus stabilization.
            isStageTriggered = Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolDispatcher.GetExecuter(xaxis) != null && xaxis.HasTrigger &&
                                Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolDispatcher.GetExecuter(yaxis) != null && yaxis.HasTrigger;
            // A component counts as triggered only if the low-level protocol dispatcher returns an
            // executer for it and it reports HasTrigger. For the stage, both X and Y must meet
            // this.
            isFocusTriggered = Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolDispatcher.GetExecuter(focus) != null && focus.HasTrigger;

            #region Logging

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("InitializeCore() -> isStageTriggered: {0}", isStageTriggered);
                log.DebugFormat("InitializeCore() -> isFocusTriggered: {0}", isFocusTriggered);
            }

            #endregion Logging

            return true;
        }

        /// <summary>
        /// Adjust internal data members within existing loop entity.
        /// </summary>
        /// 
        /// <param name="oldBlock">Old experiment block.</param>
        /// <param name="newBlock">Refreshed experiment block.</param>
        /// 
        protected override void UpdateCore(Zenlelio.Micro.Acquisition.ExperimentBlockBase oldBlock, Zenlelio.Micro.Acquisition.ExperimentBlockBase newBlock)
        {
            #region Logging

            if (log.IsDebugEnabled)
            {
                log.Debug("UpdateCore(): Updating the current position group.");
            }

            #endregion Logging

            // After a refresh, the region index can lie past the new position groups. In that case
            // the previous group and TilesCount are kept unchanged.
            int regionIndex = tilesHelper.CurrentRegionIndex;

            // Get the new position group.
            if (regionIndex < tilesHelper.CurrentPositionGroups.PositionGroups.Count)
            {
                currentPositionGroup = tilesHelper.CurrentPositionGroups.PositionGroups[regionIndex];
                // TilesCount follows the refreshed group so that progress reports match the new
                // tile list.
                Context.ExperimentState.TilesCount = currentPositionGroup.Count;
            }
        }

        /// <summary>
        /// Performs the task of the loop entity.
        /// </summary>
        /// 
        /// <returns>Result container for the acquisition process.</returns>
        /// 
        public override AcquisitionEntityResult Perform()
        {
            // We do it the IAF way and use a high-level protocol for execution of experiments.
            HighLevelProtocolList protocol = new HighLevelProtocolSerial(Context);
            // In protocol mode, entries are only built for later execution. Otherwise hardware
            // moves immediately and the children run inside this loop.
            bool isProtocolMode = AcquisitionBlock.IsProtocolMode();

            // Additional state flags for IsStateChanged; thus far not used...
            bool wasPaused = false;
            bool wasUpdated = false;

            // Collects the actions for the current tile position.
            Zenlelio.Micro.Hardware.ApplyParameterCollectionsAsyncRequest tilePositionActions = new Zenlelio.Micro.Hardware.ApplyParameterCollectionsAsyncRequest();

            // Will be set to false, when an action manager call fails.
            bool successResult = true;

            if (!IsActivated)
            {
                // Just descend the loop instead of the actual activity to preserve the embedded activities.
                AcquisitionEntityResult childResult = PerformChild();
                protocol.Entries.Add((childResult.Result as HighLevelProtocolList));

                // End loop early.
                return new AcquisitionEntityResult(childResult.Success, protocol);
            }

            // Perhaps not the best place, but for performance reasons I think it is good
            if (!RegionsLoopEntity.CheckStage())
            {
                // A failed stage check returns a failed result with an empty protocol before any
                // tile counters or markers are touched.
                return new AcquisitionEntityResult(false, protocol);
            }

            // Reset the tile position action collection.
            tilePositionActions.ParameterGroup = new Zenlelio.Micro.ParameterCollectionGroup();

            int currentRegion = tilesHelper.CurrentRegionIndex;

            // Get the change information from the experiment.
            // This is done at least once per loop entity.
            if (IsStateChanged(Context.ExperimentState, out wasPaused, out wasUpdated))
            {
                // Simply return.
                return new AcquisitionEntityResult(true, protocol);
            }

            if (currentRegion >= tilesHelper.CurrentPositionGroups.PositionGroups.Count)
            {
                // Simply return.
                return new AcquisitionEntityResult(true, protocol);
            }

            // The region index held by the helper selects the tile list; for example, index 2
            // picks the third position group.
            currentPositionGroup = tilesHelper.CurrentPositionGroups.PositionGroups[currentRegion];

            // With 4 tiles, TilesCount is 4 and TilesCurrent runs 1, 2, 3, 4 because it is
            // advanced before each tile is handled.
            Context.ExperimentState.TilesCount = currentPositionGroup.Count;
            Context.ExperimentState.TilesCurrent = 0;

            // Once tiles are processed, the BeginTiles marker and the EndTiles marker after the
            // loop bracket all per-tile entries.
            protocol.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.BeginTiles));

            // The offset is added to calculated tile Z positions in direct mode only. In protocol
            // mode it stays zero and tile Z is used unchanged.
            double focusSurfaceAdaptionOffset = 0;

            if (!isProtocolMode)
            {
                focusSurfaceAdaptionOffset = focusHelper.GetFocusSurfaceAdaptionOffset();
            }

            // The bound is read from the field on every pass, so a group replaced by UpdateCore
            // takes effect from the next tile on.
            for (int tileIndex = 0; tileIndex < currentPositionGroup.Count; tileIndex++)
            {
                // A terminating state change ends the tile loop, but the EndTiles marker is still
                // appended after the loop.
                if (IsStateChanged(Context.ExperimentState, out wasPaused, out wasUpdated))
                {
                    // Terminate the experiment.
                    break;
                }
                else if (tileIndex >= currentPositionGroup.Count || tilesHelper.CurrentRegionIndex >= tilesHelper.CurrentPositionGroups.PositionGroups.Count)
                {
                    // This is rechecked on every tile because the region index and position groups
                    // live in the shared helper and can change between tiles.
                    log.DebugFormat("Perform(): Breaking loop at tileIndex = {0} due to out of bounds situation.", tileIndex);
                    break;
                }

                // Get the new tile position.
                Zenlelio.Micro.Acquisition.TilePosition tilePosition = currentPositionGroup[tileIndex];
                // The tile is published before focus handling, so code reading the helper sees the
                // tile being processed.
                tilesHelper.CurrentTilePosition = tilePosition;

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Perform(): Tile index: {0}, tile position: {1}", tileIndex, tilePosition);
                }

                // FocusHelper may add focus entries to the protocol for this tile. Its hint
                // chooses the Z source below; any other hint writes no Z in protocol mode and only
                // records the current focus position in direct mode.
                FocusExecuteHint focusExecuteHint = focusHelper.SetRequestStateForTilesLoop(protocol, tileIndex);

                Context.ExperimentState.TilesCurrent++;


                if (isProtocolMode)
                {
                    var moveXYZ = new HighLevelProtocolMoveXYZ(Context);
                    // currentPosition starts at float.MaxValue on every tile, so each X, Y and Z
                    // comparison below exceeds Epsilon and the value is written to moveXYZ; for
                    // example, |12.5 - MaxValue| > 0.001.
                    var currentPosition = new HighLevelProtocolMoveXYZ(Context)
                    {
                        X = float.MaxValue,
                        Y = float.MaxValue,
                        Z = float.MaxValue
                    };

                    bool create = false;

                    // Set execution state for the context, implicitly this delivers a link
                    // to the experiment and the engine... should be cloned !
                    moveXYZ.State = Context.ExperimentState.Clone() as Zenlelio.Micro.Devices.ExperimentStateData;

                    if (System.Math.Abs(tilePosition.X - currentPosition.X.GetValueOrDefault()) > Epsilon)
                    {
                        moveXYZ.X = (float)tilePosition.X;
                        currentPosition.X = (float)tilePosition.X;
                    }

                    if (System.Math.Abs(tilePosition.Y - currentPosition.Y.GetValueOrDefault()) > Epsilon)
                    {
                        moveXYZ.Y = (float)tilePosition.Y;
                        currentPosition.Y = (float)tilePosition.Y;
                    }

                    // When the tile asks for a precise XY approach, both axes of the move are
                    // marked precise together.
                    if (tilePosition.Modes.HasFlag(Zenlelio.Micro.Acquisition.TilePositionModes.UsePreciseXYApproach))
                    {
                        if ((currentPosition.IsXPrecise != true) || (currentPosition.IsXPrecise != true))
                        {
                            moveXYZ.IsXPrecise = true;
                            moveXYZ.IsYPrecise = true;
                        }
                    }

                    // doZ stays null for hints other than calculated or fixed Z, so no Z target is
                    // written and no reference-mode entry follows.
                    float? doZ = null;
                    switch (focusExecuteHint)
                    {
                        case FocusExecuteHint.UseCalculatedZPosition:
                            // In protocol mode the tile Z is used without the surface adaption
                            // offset, because that offset is only read in direct mode.
                            doZ = (float)tilePosition.Z;
                            break;
                        case FocusExecuteHint.UseFixedZPosition:
                            doZ = (float)focusHelper.GetFixedZPosition();
                            break;
                    }

                    if (doZ != null)
                    {
                        if (System.Math.Abs(doZ.Value - currentPosition.Z.Value) > Epsilon)
                        {
                            moveXYZ.Z = doZ.Value;
                            currentPosition.Z = doZ.Value;
                            // create records that a Z target was written and triggers the focus
                            // reference-mode entry after the move.
                            create = true;

                            // As the z value is now an absolute position, it would be also ok to set
                            // moveXYZ.IsRelative[2] = true also. This would be more consistent with
                            // the x and y axes
                            moveXYZ.IsZRelative = false;
                        }
                    }

                    // The move entry is added for every tile, even when it carries only X and Y.
                    protocol.Entries.Add(moveXYZ);

                    // After a Z move, an entry setting the focus parameter IsReferenceMode to true
                    // follows the move in the protocol.
                    if (create)
                    {
                        // We need to ref mode
                        protocol.Entries.Add(new HighLevelProtocolApplyParameters(Context,
                                             focus,
                                             new Zenlelio.Micro.ParameterCollection(
                                                 Zenlelio.Micro.ComponentId.FromString(
                                                 focus.ComponentId),
                                                                                 new Zenlelio.Micro.Parameter("IsReferenceMode", true)), false, true));
                    }

                    // We use a protocol for all tiles and do not create one for each tile.
                    // By convention, the tiles sub protocol is stored with the name "Tiles".
                    if (!AcquisitionBlock.ProtocolDescription().Protocols.ContainsKey("Tiles"))
                    {
                        // PerformChild runs only when the protocol description has no "Tiles"
                        // entry yet, normally on the first tile. Later tiles and later regions
                        // reuse the stored list, so all tiles share one child protocol.
                        AcquisitionBlock.ProtocolDescription().Protocols.Add("Tiles", (PerformChild().Result as HighLevelProtocolList));
                    }

                    var subProtocol = new HighLevelProtocolUseSubProtocol(Context);
                    subProtocol.SubProtocolName = "Tiles";
                    // Each tile adds a reference to the same named sub-protocol rather than
                    // building its own child entries.
                    subProtocol.SubProtocol = AcquisitionBlock.ProtocolDescription().Protocols["Tiles"];
                    protocol.Entries.Add(subProtocol);
                }
                else
                {
                    // Direct mode collects one parameter group per tile and applies it through the
                    // action manager before the children run.
                    Zenlelio.Micro.ParameterCollectionGroup grp = new Zenlelio.Micro.ParameterCollectionGroup();

                    // IsPrecise is used only for the stage, but always set.
                    grp.Add(Zenlelio.Micro.Devices.ComponentIds.StageAxisX, new Zenlelio.Micro.Parameter("Position", tilePosition.X));
                    grp.Add(Zenlelio.Micro.Devices.ComponentIds.StageAxisY, new Zenlelio.Micro.Parameter("Position", tilePosition.Y));
                    bool isPrecise = tilePosition.Modes.HasFlag(Zenlelio.Micro.Acquisition.TilePositionModes.UsePreciseXYApproach);
                    grp.Add(Zenlelio.Micro.Devices.ComponentIds.StageAxisX, new Zenlelio.Micro.Parameter("IsPrecise", isPrecise));
                    grp.Add(Zenlelio.Micro.Devices.ComponentIds.StageAxisY, new Zenlelio.Micro.Parameter("IsPrecise", isPrecise));

                    switch (focusExecuteHint)
                    {
                        case FocusExecuteHint.UseCalculatedZPosition:
                            // Add f_j, so that in multipositions we get a height for each position.
                            desiredZPosition = tilePosition.Z + focusSurfaceAdaptionOffset;

                            // In light sheet mode the stage moves in z direction.
                            if (!tilePosition.Modes.HasFlag(Zenlelio.Micro.Acquisition.TilePositionModes.AccquiredInLightSheetMode))
                            {
                                // In light sheet mode the focus target is left out here and
                                // applied separately after the other parameters.
                                grp.Add(Zenlelio.Micro.Devices.ComponentIds.Focus, new Zenlelio.Micro.Parameter("Position", desiredZPosition));
                            }
                            break;
                        case FocusExecuteHint.UseFixedZPosition:
                            // We use always the current position of the focus for the tiles loop.
                            // So the focus can drift with focus adaption.
                            desiredZPosition = focusHelper.GetFixedZPosition();

                            // In light sheet mode the stage moves in z direction.
                            if (!tilePosition.Modes.HasFlag(Zenlelio.Micro.Acquisition.TilePositionModes.AccquiredInLightSheetMode))
                            {
                                grp.Add(Zenlelio.Micro.Devices.ComponentIds.Focus, new Zenlelio.Micro.Parameter("Position", desiredZPosition));
                            }
                            break;
                        default:
                            // Calculate actual focus position (execute can be null)
                            if (focus != null)
                            {
                                // For other hints, no focus position is added. desiredZPosition
                                // only records the current focus position, which the light sheet
                                // branch reapplies afterwards.
                                desiredZPosition = focus.GetPosition();
                            }
                            break;
                    }

                    // The light sheet starts passive with the given magnification with
                    // a default position. This can lead to collisioins between objective and
                    // light sheet adapter. So swithing into light sheet mode is very risky.
                    // To reduce the risk we first set the focus to transport postion. Then we
                    // apply all parameters except the focus. The light sheet gets into active
                    // stan mode in this case. Afterwards we set the focus to the desired position.
                    // Because the focus is now in reference mode, no focus correction will be
                    // applied.
                    if (tilePosition.Modes.HasFlag(Zenlelio.Micro.Acquisition.TilePositionModes.AccquiredInLightSheetMode))
                    {
                        if (focus != null)
                        {
                            focus.GotoLoadPosition();
                        }

                        // This call uses Normal mode rather than the experiment's execution mode.
                        // In light sheet mode the group holds the stage parameters but never a
                        // focus position.
                        Zenlelio.Micro.Hardware.ActionManager.Instance.PerformExperimentAction(grp, false, Zenlelio.Micro.Hardware.ActionManager.Mode.Now);

                        if (focus != null)
                        {
                            // Set ref position...
                            grp.Clear();
                            // grp is reused after Clear, so this second call applies only the
                            // focus position.
                            grp.Add(Zenlelio.Micro.Devices.ComponentIds.Focus, new Zenlelio.Micro.Parameter("Position", desiredZPosition));

                            // Apply parameters
                            Zenlelio.Micro.Hardware.ActionManager.Instance.PerformExperimentAction(grp, false, base.Experiment.ExecutionMode);
                        }
                    }
                    else
                    {
                        // For tiles outside light sheet mode, stage and focus are applied together
                        // in one call with the experiment's execution mode.
                        Zenlelio.Micro.Hardware.ActionManager.Instance.PerformExperimentAction(grp, false, base.Experiment.ExecutionMode);
                    }

                    // successResult turns false once any tile's child fails; the loop goes
                    // on to the next tile after a failed child.
                    successResult = PerformChild().Success && successResult;
                }
            }

            protocol.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.EndTiles));

            // In protocol mode successResult is never changed, so the result reports success
            // together with the built protocol.
            return new AcquisitionEntityResult(successResult, protocol);
        }

        #endregion Base class overrides
    }
}
