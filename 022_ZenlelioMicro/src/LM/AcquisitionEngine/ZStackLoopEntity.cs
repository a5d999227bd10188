/*
 * Moves a motorized focus drive through the slices of a z-stack and runs the child acquisition at
 * each slice; when the active track selects a single slice, it moves once and runs the child once.
 * InitializeCore looks up the focus drive and the context's FocusHelper and seeds the z-stack
 * counters. Perform computes a start position from the stack center, slice count and interval,
 * then steps so that the drive moves against gravity. In protocol mode positions relative to the
 * center are recorded as protocol commands; otherwise absolute positions are sent directly, and
 * the loop can be interrupted between slices.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
	using System;

	using Zenlelio.Micro.AcquisitionEngine;
	using Zenlelio.Micro.Acquisition;
	using Zenlelio.Micro.Components;
	using Zenlelio.Micro.Components.Compounds;
	using Zenlelio.Micro.Components.Mtb;
	using Zenlelio.Micro.Diagnostics;
	using Zenlelio.Micro.Devices;
	using Zenlelio.Micro.Hardware;
	using Zenlelio.Micro.Reflection;
		
	/// <summary>
	/// Represents an acquisition entity used for z-stack acquisitions. 
	/// </summary>
	[LoopEntity("ZStackSetup")]
	public class ZStackLoopEntity : LoopEntity
	{
        /// <summary>
        /// Resolved by id in InitializeCore and may stay null; Perform fails early without a
        /// motorized focus.
        /// </summary>
        private MtbFocus focus;
        /// <summary>
        /// Supplies the stack center, track offsets and calibration, and is told each slice
        /// position; InitializeCore throws without it.
        /// </summary>
        private FocusHelper focusHelper;

        /// <summary>
        /// Creates a <see cref="ZStackLoopEntity"/> object.
        /// </summary>
        public ZStackLoopEntity()
        {
        }

        /// <summary>
        /// Gets whether this acquisition entity is activated.
        /// </summary>
        protected override bool IsActivated
        {
            get
            {
                // A missing block or missing z-stack data counts as inactive, so Perform passes
                // straight to the child.
                if (this.AcquisitionBlock == null)
                {
                    return false;
                }

                ZStackData spec = this.AcquisitionBlock.ZStackData();
                if (spec == null)
                {
                    return false;
                }

                return spec.IsActivated;
            }
        }

        /// <summary>
        /// Gets the <see cref="AcquisitionBlockData"/> associated with this <see cref="LoopEntity"/>.
        /// </summary>
        protected AcquisitionBlockData AcquisitionBlock
        {
            get
            {
                // Null when the experiment block is of another type.
                return ExperimentBlock as AcquisitionBlockData;
            }
        }

        /// <summary>
        /// Gets the estimated time for a single z-stack loop.
        /// </summary>
        /// <returns>The time in the same unit as the estimated times for the child acquisition entities.</returns>
        public static double GetEstimatedTime()
        {
            // Returns zero whatever the slice count.
            return 0.0;
        }

        protected override bool InitializeCore()
        {
            log.Debug("InitializeCore()");

            // Get FocusHelper
            this.focusHelper = this.Context.Get<FocusHelper>();
            // Looked up before the checks below and not validated here; a missing focus only shows
            // up in Perform.
            this.focus = HardwareManager.Instance.HardwareComponentById("MTBFocus") as MtbFocus;

            if (this.AcquisitionBlock == null)
            {
                throw new ArgumentNullException("No acquisition block available!");
            }

            if (this.focusHelper == null)
            {
                throw new ArgumentNullException("ZStackLoopEntity needs FocusHelper for correct operation!");
            }

            // Counters are only seeded for an activated stack; otherwise they keep their earlier
            // values.
            ZStackData spec = this.AcquisitionBlock.ZStackData();
            if ((spec != null) && (spec.IsActivated))
            {
                // Set common context for z-stack
                Context.ExperimentState.ZStackCount = spec.SliceCount;
                Context.ExperimentState.ZStackCurrent = 0;
            }

            return true;
        }

        protected override void UpdateCore(ExperimentBlockBase oldBlock, ExperimentBlockBase newBlock)
        {
            log.Debug("UpdateCore(): Updating the current z-stack.");
            // Expects the updated block to still carry z-stack data; only the slice count is
            // refreshed, not ZStackCurrent.
            Context.ExperimentState.ZStackCount = this.AcquisitionBlock.ZStackData().SliceCount;
        }

        public override AcquisitionEntityResult Perform()
        {
            HighLevelProtocolList experimentProtocol = new HighLevelProtocolSerial(this.Context);

            bool isProtocolMode = AcquisitionBlock.IsProtocolMode();
            bool actionSucceeded = false;
            bool hasError = false;

            double startPosition = 0.0;
            double sliceStepSize = 0.0;

            double defaultOffset = 0.0;
            double focusPosition;

            ApplyParameterCollectionsAsyncRequest request = new ApplyParameterCollectionsAsyncRequest();
            request.ParameterGroup = new ParameterCollectionGroup();

            bool resultSuccess = true;

            TrackData trackData = null;
            // Channel counter at entry, restored before each slice so every child run starts from
            // the same value.
            int tempCharCount = Context.ExperimentState.ChannelsCurrent;

            bool focusPositionsValid = true;

            if (AcquisitionBlock == null)
            {
                throw new NullReferenceException("Error: acquisition block cannot be accessed.");
            }

            if (!this.IsActivated)
            {
                // An inactive stack runs the child once with no markers around its protocol.
                AcquisitionEntityResult inactiveChildResult = PerformChild();
                experimentProtocol.Entries.Add(inactiveChildResult.Result as HighLevelProtocolList);
                return new AcquisitionEntityResult(inactiveChildResult.Success, experimentProtocol);
            }

            // Both failures return an empty protocol with success false, before any focus move or
            // marker.
            if (focus == null)
            {
                userLog.WarnFormat("No focus component available.");
                return new AcquisitionEntityResult(false, experimentProtocol);
            }

            if (focus.Configuration.Motorization != DeviceConfiguration.MotorizationMode.Motorized)
            {
                userLog.WarnFormat("Focus component is not motorized.");
                return new AcquisitionEntityResult(false, experimentProtocol);
            }

            // Determine if the focus drive moves against gravity
            bool isUpDirection = focus.Configuration.IsPositiveDirectionAgainstGravity;

            // Focus calibration (only if component was replaced)
            this.focusHelper.ExecuteRequestForZStackLoopBeforeIteration(experimentProtocol, Experiment.ExecutionMode);

            // Get defaultOffset (giving the center of the track or the current focus position assuming default offset)
            defaultOffset = this.focusHelper.GetCenterPositionForZStackLoop(ActivePixelSourceEntity == null ? null : ActivePixelSourceEntity.Track as TrackData);


            // A track that doesn't take all slices gets a single child run; the slices it skips
            // are counted as acquired at once, e.g. a 7-slice stack adds 6.
            if (ActivePixelSourceEntity != null)
            {
                trackData = (ActivePixelSourceEntity.Track as TrackData);

                if (trackData.SelectedZStackMode != ZStackMode.Yes)
                {
                    focusPositionsValid = false;
                    Context.ExperimentState.ImagesAcquired += AcquisitionBlock.ZStackData().SliceCount - 1;
                }
            }

            if (AcquisitionBlock.ZStackData().IsCenterMode)
            {
                defaultOffset += AcquisitionBlock.ZStackData().Offset;
            }


            // Perform experimental procedures
            experimentProtocol.Entries.Add(new HighLevelProtocolMarker(this.Context, HighLevelProtocolMarker.MarkerType.BeginZStack));

            // The start lies half the stack span from the center, opposite to the stepping
            // direction: center 100, 5 slices, interval 2 and the up direction give 100 - 2 * 2 =
            // 96 and slices 96, 98, 100, 102, 104; the down direction starts at 104 and steps by
            // -2. An even count puts the center between two slices.
            startPosition = defaultOffset + (isUpDirection ? -1 : 1) * ((AcquisitionBlock.ZStackData().SliceCount - 1) / 2.0 * AcquisitionBlock.ZStackData().Interval);
            sliceStepSize = AcquisitionBlock.ZStackData().Interval;


            if (focusPositionsValid)
            {

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Perform(): Z-Stack center position: {0}", defaultOffset);
                }

                for (int n = 0; n < AcquisitionBlock.ZStackData().SliceCount; n++)
                {
                    this.Context.ExperimentState.ZStackCurrent = n + 1;

                    this.Context.ExperimentState.ExperimentState = ExperimentStateData.State.Progression;

                    if (isProtocolMode)
                    {
                        // Focus has to be set directly together with the commands
                        if (isUpDirection)
                        {
                            // Protocol positions are relative to the stack center, e.g. 3 slices
                            // of interval 1 give -1, 0, 1 upward and 1, 0, -1 downward; the
                            // center-mode offset is added in both directions because
                            // defaultOffset isn't part of this value.
                            focusPosition = (n - (AcquisitionBlock.ZStackData().SliceCount - 1) / 2.0) * sliceStepSize + (AcquisitionBlock.ZStackData().IsCenterMode ? AcquisitionBlock.ZStackData().Offset : 0.0);
                        }
                        else
                        {
                            focusPosition = ((this.AcquisitionBlock.ZStackData().SliceCount - 1) / 2.0 - n) * sliceStepSize + (AcquisitionBlock.ZStackData().IsCenterMode ? AcquisitionBlock.ZStackData().Offset : 0.0);
                        }

                        // Without a track, a position is only recorded when offset adaption is
                        // off; with a track, the track's offset from FocusHelper is added first.
                        if (trackData == null)
                        {
                            if (this.focusHelper.IsOffsetAdaptionEnabled == false)
                            {
                                experimentProtocol.Add(ActionManager.Instance.PerformExperimentAction(new ParameterCollection(ComponentIds.Focus, new Parameter("Position", (focusPosition))), true, this.Experiment.ExecutionMode).Second);
                            }
                        }
                        else
                        {
                            focusPosition += this.focusHelper.GetOffsetForTrack(trackData);
                            experimentProtocol.Add(ActionManager.Instance.PerformExperimentAction(new ParameterCollection(ComponentIds.Focus, new Parameter("Position", (focusPosition))), true, this.Experiment.ExecutionMode).Second);
                        }

                        this.focusHelper.SetCurrentRelativeZSlicePosition(focusPosition);
                    }
                    else
                    {
                        // Escape the loop if it was break requested.
                        if (IsStateChanged(this.Context.ExperimentState, out actionSucceeded, out hasError))
                        {
                            break;
                        }

                        // Same sequence as in the start position example: slice n lies n intervals
                        // from the start, against gravity.
                        focusPosition = startPosition + (isUpDirection ? 1 : -1) * (sliceStepSize * n);

                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("Perform(): Slice index: {0}, slice position: {1}", n, focusPosition);
                        }

                        // A fresh group per slice keeps earlier positions from being sent again.
                        request.ParameterGroup = new ParameterCollectionGroup();

                        request.ParameterGroup.Add(ComponentIds.Focus, new Parameter("Position", (focusPosition)));

                        ActionManager.Instance.PerformExperimentAction(request.ParameterGroup, false, this.Experiment.ExecutionMode);
                        this.focusHelper.SetCurrentAbsoluteZSlicePosition(focusPosition);
                    }

                    if (ActivePixelSourceEntity != null)
                    {
                        this.Context.ExperimentState.ChannelsCurrent = tempCharCount;
                    }

                    // A failing child stops the stack with success false; the end marker below is
                    // still added.
                    AcquisitionEntityResult result = PerformChild();
                    experimentProtocol.Entries.Add(result.Result as HighLevelProtocolList);

                    if (!result.Success)
                    {
                        resultSuccess = false;
                        break;
                    }
                }
            }
            else
            {
                // Only reached when a track was found above, so trackData isn't null here.
                double focusPos = defaultOffset;

                if(trackData.UseZStackCenter)
                {
                    // Middle slice, 1-based: 5 slices give 3 and 4 slices give 2; the focus stays
                    // at the stack center.
                    this.Context.ExperimentState.ZStackCurrent = (AcquisitionBlock.ZStackData().SliceCount % 2) == 0 ? AcquisitionBlock.ZStackData().SliceCount / 2 : (AcquisitionBlock.ZStackData().SliceCount + 1) / 2;
                }
                else
                {
                    // The track's slice index is clamped to 1..ZStackCount, e.g. 7 with 5 slices
                    // gives 5; the position equals that slice in the loop above, e.g. index 2 of
                    // the earlier example gives 98.
                    int newZStackIndex = Math.Max(1, Math.Min(trackData.ZStackSliceIndex, Context.ExperimentState.ZStackCount));
                    this.Context.ExperimentState.ZStackCurrent = newZStackIndex;

                    focusPos = startPosition + (isUpDirection ? 1 : -1) * ((newZStackIndex - 1) * sliceStepSize);
                }

                this.Context.ExperimentState.ExperimentState = ExperimentStateData.State.Progression;

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Perform(): Z-Stack center position: {0}", focusPos);
                }

                if (isProtocolMode)
                {
                    // Protocol mode only records an error here, but the child still runs below.
                    experimentProtocol.Entries.Add(new HighLevelProtocolError(Context, "Skipping z-stack for a channel is not supported."));
                }
                else
                {
                    ParameterCollectionGroup group = new ParameterCollectionGroup();
                    group.Add(ComponentIds.Focus, new Parameter("Position", (focusPos)));
                    ActionManager.Instance.PerformExperimentAction(group, false, this.Experiment.ExecutionMode);

                    focusHelper.SetCurrentAbsoluteZSlicePosition(focusPos);
                }

                // The child's protocol and success are kept from this run.
                AcquisitionEntityResult childResult = PerformChild();
                experimentProtocol.Entries.Add(childResult.Result as HighLevelProtocolList);
                resultSuccess = childResult.Success;
            }

            experimentProtocol.Entries.Add(new HighLevelProtocolMarker(this.Context, HighLevelProtocolMarker.MarkerType.EndZStack));

            return new AcquisitionEntityResult(resultSuccess, experimentProtocol);
        }

        protected override bool AllowLoopPausing()
        {
            // The z-stack loop can't be paused between slices.
            return false;
        }

		#region Logger
		/// <summary>
		/// log takes developer diagnostics; userLog takes user-facing warnings such as a missing or
		/// unmotorized focus.
		/// </summary>
		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ZStackLoopEntity));
		private static readonly ILog2 userLog = ServiceLog4NetWrapper.GetLogger(typeof(ZStackLoopEntity));
		#endregion
	}
}
