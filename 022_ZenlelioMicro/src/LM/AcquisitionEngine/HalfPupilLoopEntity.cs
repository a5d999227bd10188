/*
 * Wraps the child acquisition steps of one acquisition block in a half pupil loop. InitializeCore
 * sets the experiment phase count to two and records the angle changer's current position;
 * UninitializeCore later moves the half pupil changer out and restores that angle. When the half
 * pupil setup is active and an activated channel of the current track uses the Apotome contrast
 * method, Perform runs the children twice. The first pass uses the clipped start angle with the
 * changer moved in, the second the opposite angle, and the protocol entries of each move and child
 * run are collected. Otherwise the children run once.
 */
using System;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using static Zenlelio.Micro.Hardware.ActionManager;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Half pupil change loop entity, loops its children twice with changed half pupil changer position
    /// </summary>
    [LoopEntity("HalfPupilSetup")]
    public class HalfPupilLoopEntity : LoopEntity
    {
        /// <summary>
        /// A log2 instance to log events and exceptions for the current class out
        /// to a log2 data target (appender).
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(HalfPupilLoopEntity));

        /// <summary>
        /// The out position of the half pupil changer .
        /// </summary>
        private const int HalfPupilChangerOutPosition = 1;

        /// <summary>
        /// The in position of the half pupil changer .
        /// </summary>
        private const int HalfPupilChangerInPosition = 2;

        /// <summary>
        /// The initial angle changer position.
        /// </summary>
        private int originalAngleChangerPosition = 1;

        /// <summary>
        /// Initializes a new instance of the HalfPupilLoopEntity class.
        /// </summary>
        public HalfPupilLoopEntity()
        {            
        }

        /// <summary>
        /// Gets a value indicating whether the loop range is activated.
        /// </summary>
        protected override bool IsActivated
        {
            get
            {
                // A missing block or missing half pupil data counts as inactive rather than as an
                // error.
                var acquisitionBlock = this.AcquisitionBlock;
                if (acquisitionBlock == null)
                {
                    return false;
                }

                var halfPupilSetup = acquisitionBlock.HalfPupilData();
                if (halfPupilSetup == null)
                {
                    return false;
                }

                return halfPupilSetup.IsActivated;
            }
        }

        /// <summary> 
        /// Gets the accuisition block data of the entity 
        /// </summary> 
        protected AcquisitionBlockData AcquisitionBlock
        {
            get
            {
                return this.ExperimentBlock as AcquisitionBlockData;
            }
        }

        /// <summary>
        /// Gets the estimated time.
        /// </summary>
        /// <returns>Returns the estimated time in ms.</returns>
        public static double GetEstimatedTime()
        {
            // Always zero, so this loop adds no time to an estimate.
            return 0;
        }

        /// <summary>
        /// Performs the task. This method is called by the owner.
        /// </summary>
        /// <returns>Result object.</returns>
        public override AcquisitionEntityResult Perform()
        {
            Log.Debug("Perform()");

            // create protocol
            HighLevelProtocolList protocolList = new HighLevelProtocolSerial(this.Context);
            // a half pupil entity in the material changers has always to create protocol entries
            var isProtocolMode = this.AcquisitionBlock.IsProtocolMode();
            var success = true;

            if (!this.IsActivated)
            {
                // The children run once and their protocol list is wrapped in the new serial list;
                // the result reports the child's success.
                AcquisitionEntityResult singleChildResult = this.PerformChild();
                protocolList.Entries.Add(singleChildResult.Result as HighLevelProtocolList);
                return new AcquisitionEntityResult(singleChildResult.Success, protocolList);
            }

            // check if apotome or hardwareaf is used for half pupil
            // then two runs are needed because the first one is for the focusstabilization
            // to use the right basis for the stabilization. Otherwise the first image of
            // a stack is out of focus about the half pupil change strength.
            bool apotomeOrHardwareAfSelected = false;
            // Only activated channels whose contrast flags include Apotome select the two-pass
            // run, and the first match ends the search.
            var track = this.ActivePixelSourceEntity.Track as TrackData;
            foreach (var channel in track.Channels)
            {
                if (channel.IsActivated && channel.SelectedChannelContrastObject.ContrastMethods.HasFlag(ContrastManagerContrastMethods.Apotome))
                {
                    apotomeOrHardwareAfSelected = true;
                    break;
                }
            }

            if (apotomeOrHardwareAfSelected)
            {
                var halfPupilData = this.AcquisitionBlock.HalfPupilData();
                // Saves the channel counter so that both passes restart from the same value.
                int currentChannelStep = this.Context.ExperimentState.ChannelsCurrent;
                int halfPupilChangerAngle = HalfPupilSetup.GetClippedStartAngle(halfPupilData.StartAngle);
                // Gives the opposite angle within 0 to 359. For example, a clipped start of 270
                // gives 450, which wraps to 90, while a start of 90 gives 270 unchanged.
                int secondAngle = halfPupilChangerAngle + 180;
                if (secondAngle > 359)
                {
                    secondAngle = secondAngle - 360;
                }

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Perform(): Moving the half pupil changer for track '{0}' to angle {1} and {2}.", track.Name, halfPupilChangerAngle, secondAngle);
                }

                // Only the first pass sends the changer's in position; later passes send just an
                // angle, because the changer is already in.
                bool moveHalfPupilInOut = false;
                for (int i = 0; i < 2; i++)
                {
                    // The passes are numbered phases 1 and 2, matching the PhaseCount of 2 set in
                    // InitializeCore; phase 0 marks the single-run case.
                    this.Context.ExperimentState.PhaseCurrent = i + 1;
                    this.Context.ExperimentState.ChannelsCurrent = currentChannelStep;

                    int? changerPosition = null;
                    if (!moveHalfPupilInOut)
                    {
                        changerPosition = HalfPupilChangerInPosition;
                    }

                    // The angle changer position sent is the angle plus one, so angle 90 becomes
                    // position 91. Only the protocol entry of the move is kept; its boolean is not
                    // checked.
                    var halfPupilMove = this.MoveHalfPupilChanger(changerPosition, halfPupilChangerAngle + 1, isProtocolMode, this.Experiment.ExecutionMode);
                    protocolList.Add(halfPupilMove.Second);
                    moveHalfPupilInOut = true;

                    AcquisitionEntityResult childPerformResult = this.PerformChild();
                    protocolList.Entries.Add(childPerformResult.Result as HighLevelProtocolList);
                    // A failing child ends the loop before the second angle and makes the overall
                    // result a failure; its protocol has already been added.
                    if (!childPerformResult.Success)
                    {
                        success = false;
                        break;
                    }

                    // prepare next run
                    halfPupilChangerAngle = secondAngle;
                }
            }
            else
            {
                // Without Apotome channels no half pupil move is made here, and the children run
                // once at phase 0.
                this.Context.ExperimentState.PhaseCurrent = 0;
                AcquisitionEntityResult phaseZeroChildResult = this.PerformChild();
                protocolList.Entries.Add(phaseZeroChildResult.Result as HighLevelProtocolList);
                success = phaseZeroChildResult.Success;
            }

            return new AcquisitionEntityResult(success, protocolList);
        }

        /// <summary>
        /// Performs the Initialize operation of the current entity.
        /// </summary>
        /// <returns>true if the operation was successful; otherwise, false.</returns>
        protected override bool InitializeCore()
        {
            Log.Debug("InitializeCore()");
            var acquisitionBlock = this.AcquisitionBlock;

            if (acquisitionBlock == null)
            {
                throw new ArgumentNullException("There is no acquisition block available.");
            }

            var halfPupilData = acquisitionBlock.HalfPupilData();
            if (halfPupilData == null)
            {
                throw new ArgumentNullException("There is no half pupil data available.");
            }

            // set initial values
            this.Context.ExperimentState.PhaseCount = 2;
            this.Context.ExperimentState.PhaseCurrent = 0;
            // Looked up by id; if the component is absent or not an MtbChanger, the default
            // position is kept.
            MtbChanger angleChanger = HardwareManager.Instance.HardwareComponentById("MTBHalfPupilAngleChanger") as MtbChanger;
            if (angleChanger != null)
            {
                this.originalAngleChangerPosition = angleChanger.GetPosition();
            }

            return true;
        }

        /// <summary>
        /// Performs the Uninitialize operation of the current entity.
        /// </summary>
        /// <returns>true if the operation was successful; otherwise, false.</returns>
        protected override bool UninitializeCore()
        {
            // set changer back
            this.MoveHalfPupilChanger(HalfPupilChangerOutPosition, this.originalAngleChangerPosition, false, Mode.Now);
            // Moves the changer out and restores the recorded angle in normal mode without
            // protocol entries, and discards the move's result. This runs even when Perform made
            // no move.
            return base.UninitializeCore();
        }

        /// <summary>
        /// Moves the half pupil changer to the given positions.
        /// </summary>
        /// <param name="changerPosition">The changer position.</param>
        /// <param name="angleChangerPosition">The angle changer position.</param>
        /// <param name="isProtocolMode">If the protocol mode is active or not.</param>
        /// <param name="executionMode">The mode how the component is moved.</param>
        /// <returns>The protocol, if the action is executed is not show to the user or the protocol is null, for online adaption the protocol is null.</returns>
        private Pair<bool, ActionProtocolEntry> MoveHalfPupilChanger(int? changerPosition, int? angleChangerPosition, bool isProtocolMode, Mode executionMode)
        {
            // Only non-null positions are added, so one call can move the changer, the angle
            // changer or both, sent to the action manager as a single action.
            ParameterCollectionGroup cameraPositionList = new ParameterCollectionGroup();
            if (changerPosition != null)
            {
                cameraPositionList.Add(ComponentIds.HalfPupilChanger, new Parameter("Position", changerPosition.Value));
            }

            if (angleChangerPosition != null)
            {
                cameraPositionList.Add(ComponentIds.HalfPupilAngleChanger, new Parameter("Position", angleChangerPosition.Value));
            }

            return ActionManager.Instance.PerformExperimentAction(cameraPositionList, isProtocolMode, executionMode);
        }
    }
}
