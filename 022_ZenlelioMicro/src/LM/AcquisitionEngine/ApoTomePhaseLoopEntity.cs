/*
 * Implements a loop that repeats the acquisition of its child once for each phase position of the
 * ApoTome device. InitializeCore looks up the two hardware components and, when phase data is
 * active, writes the phase count into the shared experiment state and sets the current phase to 0.
 * Perform then builds a serial list in which each pass holds the move to that phase position
 * followed by the child's protocol. Before each pass it resets the channel counter, so every phase
 * counts the same channels. When the loop is inactive, or the track opts out, the child runs only
 * once.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Components.ApoTome;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.LM.AcquisitionEngine;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
	/// Implements a sectioning loop for the ApoTome.
	/// </summary>
    [LoopEntity("ApoTomePhaseSetup")]

    public class ApoTomePhaseLoopEntity : LoopEntity
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ApoTomePhaseLoopEntity));
        private ApoTomeHardwareDevice apoTome;
        private MtbApoTomePhase apoTomePhase;
        /// <summary>
        /// Holds the channel counter from before the loop, which is restored before every phase.
        /// For example, if ChannelsCurrent is 2 at the start and a pass raises it to 4, the next
        /// pass begins again at 2.
        /// </summary>
        private int channelIndexOffset;


		/// <summary>
		/// ctor
		/// </summary>
        public ApoTomePhaseLoopEntity()
		{
		}


        /// <summary>
        /// This is false when the block is not AcquisitionBlockData or has no phase data, and
        /// otherwise follows the flag in the phase data.
        /// </summary>
        protected override bool IsActivated
        {
            get
            {
                // must be first # defensive
                if (AcquisitionBlock == null) { return false; }

                var phaseData = AcquisitionBlock.ApoTomePhaseData();
                if (phaseData == null) { return false; }

                return phaseData.IsActivated;
            }
        }


        protected AcquisitionBlockData AcquisitionBlock
        {
            // This is null when ExperimentBlock is some other kind of block, which is why callers
            // check it first.
            get { return ExperimentBlock as AcquisitionBlockData; }
        }

        #region overrides

        /// <summary>
        /// Initializes the crawler - gets called automatically, before the actual data crawling starts.
        /// </summary>
        /// <returns></returns>
        protected override bool InitializeCore()
        {
            log.Debug(ToString() +  "[InitializeCore]");

            // determine the hardware components
            this.apoTome = HardwareManager.Instance.HardwareComponentById("ApoTome") as ApoTomeHardwareDevice;
            if (apoTome == null)
            {
                return false;
            }

            // The phase component comes from the sub-hardware manager, not the main one, and
            // initialization fails if it is missing.
            this.apoTomePhase = MtbSubHardwareManager.Instance.HardwareComponentById("MTBRLApoTomePhase") as MtbApoTomePhase;
            if (apoTomePhase == null)
            {
                return false;
            }

            if (AcquisitionBlock == null)
            {
                return false;
            }

            var phaseData = AcquisitionBlock.ApoTomePhaseData();
            // Inactive or missing phase data leaves PhaseCount in the experiment state unchanged,
            // and initialization still succeeds.
            if (phaseData != null && phaseData.IsActivated)
            {
                Context.ExperimentState.PhaseCount = phaseData.PhaseCount;
                // The current phase starts at 0 here, and Perform then sets it from 1 up to the
                // phase count.
                Context.ExperimentState.PhaseCurrent = 0;
            }

            log.Debug(ToString() +  "[InitializeCore] phase data is available");
            return true;
        }
        #endregion overrides


        /// <summary>
        /// Converts the structure defined by the node into a high-level protocol (to be optimized later)
        /// </summary>
        /// <returns></returns>
        public override AcquisitionEntityResult Perform()
        {
            HighLevelProtocolList list = new HighLevelProtocolSerial(Context);

            var isProtocolMode = AcquisitionBlock.IsProtocolMode();
            var stopping = false;
            var pausing = false;

            // This stays true unless the track of the active pixel source is marked as disabled
            // for the ApoTome.
            bool isPhaseActive = true;

            TrackData track;

            bool success = true;

            if (AcquisitionBlock == null)
            {
                throw new NullReferenceException("Error: acquisition block cannot be accessed.");
            }

            // disable phase during offline execution - detail settings from acquisition tab
            if (!IsActivated)
            {
                // When the loop is off, the child's list is added once and no phase moves are
                // recorded.
                var childResult = PerformChild();
                list.Entries.Add(childResult.Result as HighLevelProtocolList);
                return new AcquisitionEntityResult(childResult.Success, list);
            }

            // disable phase during hardware learning session (channels only)
            if (ActivePixelSourceEntity != null)
            {
                track = ActivePixelSourceEntity.Track as TrackData;

                if (track.IsDisabledForApoTome)
                {
                    isPhaseActive = false;
                }
            }
            else
            {
                throw new NullReferenceException("Error: acquisition entity cannot be accessed.");
            }

            if (isPhaseActive)
            {
                channelIndexOffset = Context.ExperimentState.ChannelsCurrent;
                ApoTomePhaseData data = AcquisitionBlock.ApoTomePhaseData();

                // The full phase value must be in the track's before setting, because the angles
                // and positions are computed from it; without it Perform throws.
                var p = track.BeforeSetting.Find(ComponentIds.ApoTome, "ApoTomeFullPhase");

                if (p == null)
                {
                    throw new Exception("ApoTome phase loop requires the 'full phase' parameter in the before track setting");
                }

                var fullPhase = p.ToDoubleValue(0);

                // This fills data.Angles and data.Positions. The loop runs once per position and
                // reads Angles at the same index, so Angles must have at least as many items.
                data.CalculateAnglesAndPositions(fullPhase);

                var count = data.Positions.Count;
                log.DebugFormat("{0}[Perform] looping over {1} phase angles / positions ({2} / {3})",
                    ToString(),
                    count,
                    string.Join(", ", data.Angles.ToArray()),
                    string.Join(", ", data.Positions.ToArray()));

                for (int i = 0; i < count; i++)
                {
                    // used by the track loop in order to determine the current file name
                    Context.ExperimentState.PhaseCurrent = i + 1;
                    Context.ExperimentState.ChannelsCurrent = channelIndexOffset;


                    // detect if an interruption occured, leave the phase loop
                    if (IsStateChanged(Context.ExperimentState, out stopping, out pausing))
                    {
                        break;
                    }

                    var angle = data.Angles[i];
                    var position = data.Positions[i];

                    log.DebugFormat("{0}[Perform] moving to index / angle / position: {1} / {2:F1}° / {3:F1}", ToString(), i, angle, position);

                    var parameterCollections = new ParameterCollectionGroup();
                    parameterCollections.Add(ComponentIds.ApoTomePhase, new Parameter("Position", position));

                    // The action manager turns the phase position into a protocol entry, and
                    // rc.Second is added before the child's list, so each pass is [move, child
                    // list].
                    var rc = ActionManager.Instance.PerformExperimentAction(parameterCollections, isProtocolMode, Experiment.ExecutionMode);

                    list.Add(rc.Second);


                    var result = PerformChild();
                    list.Entries.Add(result.Result as HighLevelProtocolList);

                    // A failing child ends the loop and marks the result as failed; the passes
                    // already finished stay in the list.
                    if (result.Success == false)
                    {
                        log.DebugFormat("{0}[Perform] acquisition via child failed: {1}", ToString(), Child == null ? "null" : Child.ToString());
                        success = false;
                        break;
                    }
                }
            }
            else
            {
                // work-around required because there are two loops in
                // the experiment hierarchy and both write to the experiment state
                Context.ExperimentState.PhaseCurrent = 1;
                // The child's protocol and success are kept.
                var childResult = PerformChild();
                list.Entries.Add(childResult.Result as HighLevelProtocolList);
                success = childResult.Success;
            }
            
            return new AcquisitionEntityResult(success, list);
        }
    }
}
