/*
 * Generates two IronPython scripts from the timeline phases of a hardware experiment. The setup
 * script imports the acquisition assembly and declares the shared state variables; the loop script
 * is meant to run on every pass while the experiment runs. The constructor first finds the largest
 * phase count of any timeline block, because the setup script and the block-change reset declare
 * that many sets of per-phase variables, then builds both scripts once. The loop script picks the
 * current experiment block by its 1-based index, then the current timeline block, and moves each
 * phase through state 0 (waiting), 1 (started) and 2 (stopped). Indentation comes from
 * spaceString, so each fragment builder takes the depth at which its lines must nest under the
 * caller's if line.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Holds the generated script text and the view model it reads from. All the building happens
    /// in the constructor, so the properties keep returning the text from that moment even if the
    /// experiment changes afterwards.
    /// </summary>
    public class PythonCommandString
    {
        #region Constants
        /// <summary>
        /// Names of variables in the generated Python. Many builders also write these names as
        /// literal text, for example "currentTimelineBlockIndex=0", so renaming a constant does not
        /// rename every use in the script.
        /// </summary>
        const string PythonVarNameResetParameterForNewExperimentBlock = "resetParameterForNewExperimentBlock";
        const string PythonVarNameCurrentTimelineBlockIndex = "currentTimelineBlockIndex";
        const string PythonVarNameCurrentTimelineBlockStartTime = "currentTimelineBlockStartTime";
        const string PythonVarNameCurrentTimeLineBlockCheckTime = "currentTimeLineBlockCheckTime";
        const string PythonVarNameCurrentTimeLineBlockRunning = "currentTimeLineBlockRunning";
        const string PythonVarNameSetCurrentTimeLineBlockStartTime = "setCurrentTimeLineBlockStartTime";
        const string PythonVarNameTemperature = "IncubationAirHeaterTemperature";
        const string PythonVarNameTimeDifferenceMs = "timeDifferenceMS";
        const string PythonVarNameTimeDifference = "timeDifference";
        /// <summary>
        /// Per-phase prefixes: the builders append the phase's position within its timeline block,
        /// giving names such as timelineBlockPhaseState2 or phaseStartIntensityValue0.
        /// </summary>
        const string PythonVarNamePhaseStartIntensityValuePrefix = "phaseStartIntensityValue";
        const string PythonVarNamePhaseStartRatioValuePrefix = "phaseStartRatioValue";
        const string PythonVarNameTimelineBlockPhaseStatePrefix = "timelineBlockPhaseState";
        const string PythonVarNameTimelineBlockPhaseStartActionDonePrefix = "timelineBlockPhaseStartActionDone";
        const string PythonVarNameTimelineBlockPhaseStopActionDonePrefix = "timelineBlockPhaseStopActionDone";
        const string PythonVarNameInitPhaseState = "initPhaseState";
        const string PythonVarNameJumptoNextExperimentBlock = "JumpToNextBlock";
        const string PythonVarNameSetInterval = "SetTimeSeriesInterval";
        const string PythonVarNamePauseExperiment = "PauseExperiment";
        const string PythonVarNameContinueExperiment = "ContinueExperiment";
        const string PythonVarNameStopExperiment = "StopExperiment";
        const string PythonVarNameSetMarker = "SetMarker";
        /// <summary>
        /// Path pieces for the ROI observables, joined as the analysis prefix, ROIS., the
        /// DetectionOfRegions value, then [id]. and Ratio or a measurement feature.
        /// </summary>
        const string ROIS = "ROIS.";
        const string Ratio = "Ratio";
        #endregion

        #region Private Fileds
        /// <summary>
        /// Setup script text, written once by BuildPerPythonScript.
        /// </summary>
        private string perPythonScript;
        /// <summary>
        /// Loop script text. It starts as null and is built with +=, which C# treats as appending
        /// to an empty string, so the text is complete only after exactly one BuildLoopPythonScript
        /// call.
        /// </summary>
        private string loopPythonScript;
        /// <summary>
        /// Source of the HardwareExperiment, of the cycle time used for CycleTimes units and
        /// as-fast-as-possible intervals, and of the observable names of output ports.
        /// </summary>
        private TimeSeriesViewModel myTimeSeriesViewModel;
        /// <summary>
        /// Line separator appended after every generated line.
        /// </summary>
        private string wrap = "\n";
        private Zenlelio.Micro.TimeUnitExtended myTimeLineUnitLevel = Zenlelio.Micro.TimeUnitExtended.ms;
        private ObservableCollection<TimelineBlock> blockLocations;
        private double myUnitSize;
        #endregion

        #region Intial
        /// <summary>
        /// Order matters here: MaxTimelineBlockPhaseCount must be set before either script is
        /// built, because ResetPhaseStateAndStartIntensityVariables loops up to it. Computing it
        /// also runs GetTLEBlocks on every experiment block, which stamps each phase with its
        /// experiment block, track and phase index.
        /// </summary>
        public PythonCommandString(TimeSeriesViewModel timeSeriesViewModel, double unitSize, Zenlelio.Micro.TimeUnitExtended timeLineUnitLevel)
        {
            blockLocations = new ObservableCollection<TimelineBlock>();
            myUnitSize = unitSize;
            myTimeLineUnitLevel = timeLineUnitLevel;
            this.myTimeSeriesViewModel = timeSeriesViewModel;
            MaxTimelineBlockPhaseCount = GetMaxTimelineBlockPhaseCountOfExperiment();
            BuildPerPythonScript();
            BuildLoopPythonScript();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Setup script. It must run before LoopPythonScript in the same Python scope, because the
        /// loop reads names such as resetParameterForNewExperimentBlock and
        /// currentTimelineBlockIndex before it ever assigns them.
        /// </summary>
        public string PerPythonScript
        {
            get
            {
                return this.perPythonScript;
            }
        }

        /// <summary>
        /// Loop script. Its only memory between runs is the variables declared by the setup script,
        /// so each run carries on from the state the previous run left behind.
        /// </summary>
        public string LoopPythonScript
        {
            get
            {
                return this.loopPythonScript;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Imports DateTime and TimeLinePhaseFeedback, then declares the shared state at indent 0.
        /// resetParameterForNewExperimentBlock starts as True, so the first loop pass while the
        /// experiment runs does a full reset before any block logic.
        /// </summary>
        private void BuildPerPythonScript()
        {
            perPythonScript = "import System" + wrap +
                "from System import DateTime" + wrap +
                "import clr" + wrap +
                "clr.AddReferenceByPartialName(\"Zenlelio.Micro\")" + wrap +
                "import Zenlelio.Micro.Acquisition" + wrap +
                "from Zenlelio.Micro.Acquisition import TimeLinePhaseFeedback" + wrap;
            perPythonScript += "#init variables" + wrap;
            perPythonScript += "currentTimelineBlockIndex=0" + wrap +
                "resetParameterForNewExperimentBlock=True" + wrap +
                "currentTimelineBlockStartTime=DateTime().Now" + wrap +
                "currentTimeLineBlockCheckTime=DateTime().Now" + wrap +
                "currentTimeLineBlockRunning=False" + wrap +
                "setCurrentTimeLineBlockStartTime=False" + wrap +
                "initPhaseState=False" + wrap +
                ResetPhaseStateAndStartIntensityVariables(0) + wrap;
        }

        /// <summary>
        /// Emits five assignments for every phase slot up to MaxTimelineBlockPhaseCount, not only
        /// for the current block's phases. A block change therefore also clears slots left over
        /// from a block with more phases. For spaceNum 8 and a maximum of 2 it writes ten lines,
        /// from timelineBlockPhaseState0 = 0 to phaseStartRatioValue1 = 0, each indented eight
        /// spaces.
        /// </summary>
        private string ResetPhaseStateAndStartIntensityVariables(int spaceNum)
        {
            string script = string.Empty;
            script += spaceString(spaceNum) + "#Reset the phase state and Start ROI Intensity variables." + wrap;
            for (int i = 0; i < MaxTimelineBlockPhaseCount; i++)
            {
                script += spaceString(spaceNum) + PythonVarNameTimelineBlockPhaseStatePrefix + i + " = 0" + wrap;
                script += spaceString(spaceNum) + PythonVarNameTimelineBlockPhaseStartActionDonePrefix + i + " = False" + wrap;
                script += spaceString(spaceNum) + PythonVarNameTimelineBlockPhaseStopActionDonePrefix + i + " = False" + wrap;
                script += spaceString(spaceNum) + PythonVarNamePhaseStartIntensityValuePrefix + i + " = 0" + wrap;
                script += spaceString(spaceNum) + PythonVarNamePhaseStartRatioValuePrefix + i + " = 0" + wrap;
            }
            return script;
        }

        /// <summary>
        /// Reset that runs at the start of each experiment block. It sets
        /// resetParameterForNewExperimentBlock back to False, so the reset runs once per block
        /// change, and it restarts the timeline block index at 0.
        /// </summary>
        private string InitLoopVarStr(int spaceNum)
        {
            string varScript = spaceString(spaceNum) + "currentTimelineBlockIndex = 0" + wrap +
                spaceString(spaceNum) + "currentTimeLineBlockRunning = False" + wrap +
                spaceString(spaceNum) + "setCurrentTimeLineBlockStartTime = False" + wrap +
                spaceString(spaceNum) + "resetParameterForNewExperimentBlock = False" + wrap +
                spaceString(spaceNum) + "initPhaseState = False" + wrap +
                ResetPhaseStateAndStartIntensityVariables(spaceNum) + wrap + wrap;
            return varScript;
        }

        /// <summary>
        /// Wraps everything in an if on IsExperimentRunning. Under it go the reset block at indent
        /// 8 and one if per experiment block at indent 4. The generated test compares
        /// CurrentBlockIndex with i + 1, so experiment block 0 in C# answers to index 1 in the
        /// script. Only the last block's script ends with StopExperiment; every other block ends
        /// with JumpToNextBlock.
        /// </summary>
        private void BuildLoopPythonScript()
        {
            loopPythonScript += "#Make sure the Compiler read the python as fast as possible" + wrap;
            // Writes a bare expression statement that reads the current time in milliseconds; the
            // value is not assigned to anything.
            loopPythonScript += ObservableMapping.ZenService + ObservableMapping.CurrentTimeMillisecond + wrap + wrap;
            loopPythonScript += "if " + ObservableMapping.ZenService + ObservableMapping.IsExperimentRunning + ":" + wrap;
            loopPythonScript += spaceString(4) + "#Init variables when experiment block changed." + wrap;
            loopPythonScript += spaceString(4) + "if resetParameterForNewExperimentBlock:" + wrap + InitLoopVarStr(8);
            // Each element is cast with as. A block that is not an AcquisitionBlock therefore
            // arrives as null, and GetExperimentBlockPythonScript returns only a pass line for it.
            HardwareExperiment hardwareExperiment = myTimeSeriesViewModel.HardwareExperiment;
            int experimentBlockCount = hardwareExperiment.ExperimentBlocks.Count;
            for (int i = 0; i < experimentBlockCount; i++)
            {
                int normalIntExperimentIndex = i + 1;
                string experimentBlockScript = spaceString(4) + "#Python Script for the experiment block " + normalIntExperimentIndex + wrap;
                experimentBlockScript += spaceString(4) + "if " + ObservableMapping.ZenService + ObservableMapping.CurrentBlockIndex + "==" + normalIntExperimentIndex + ":" + wrap+wrap;
                bool lastExperimentBlock = false;
                if (i == (experimentBlockCount - 1)) 
                {
                    lastExperimentBlock = true; 
                }
                experimentBlockScript += GetExperimentBlockPythonScript(i, hardwareExperiment.ExperimentBlocks[i] as AcquisitionBlock, 8, lastExperimentBlock);
                loopPythonScript += experimentBlockScript;
            }
        }

        /// <summary>
        /// Returns the largest phase count of any timeline block in any experiment block. For
        /// timeline blocks holding 2, 4 and 3 phases it returns 4, and with no experiment blocks it
        /// returns 0.
        /// </summary>
        private int GetMaxTimelineBlockPhaseCountOfExperiment()
        {
            int maxTimelineBlockPhaseCount = 0;
            HardwareExperiment hardwareExperiment = myTimeSeriesViewModel.HardwareExperiment;
            int experimentBlockCount = hardwareExperiment.ExperimentBlocks.Count;
            for (int i = 0; i < experimentBlockCount; i++)
            {
                int maxCount = GetMaxTimelineBlockPhaseCountOfExperimentBlock(i, hardwareExperiment.ExperimentBlocks[i] as AcquisitionBlock);
                if (maxCount > maxTimelineBlockPhaseCount)
                {
                    maxTimelineBlockPhaseCount = maxCount;
                }
            }
            return maxTimelineBlockPhaseCount;
        }

        /// <summary>
        /// Groups this experiment block's phases into timeline blocks with GetTLEBlocks and returns
        /// the size of the largest group. As a side effect, GetTLEBlocks writes the block, track
        /// and phase indexes onto every phase.
        /// </summary>
        private int GetMaxTimelineBlockPhaseCountOfExperimentBlock(int experimentBlockIndex, AcquisitionBlock experimentBlock)
        {
            int maxTimelineBlockPhaseCount = 0;
            if (experimentBlock == null) { return maxTimelineBlockPhaseCount; }
            TimeSeriesSetup timeSeriesSetup = experimentBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
            ObservableCollection<TimelineBlock> timelineBlocks = GetTLEBlocks(experimentBlockIndex, timeSeriesSetup);
            int timelineBlockCount = timelineBlocks.Count;
            for (int i = 0; i < timelineBlockCount; i++)
            {
                if (timelineBlocks[i].Phases.Count > maxTimelineBlockPhaseCount) 
                {
                    maxTimelineBlockPhaseCount = timelineBlocks[i].Phases.Count;
                }
            }
            return maxTimelineBlockPhaseCount;
        }

        /// <summary>
        /// Concatenates each timeline block's script at the same indent, then adds the exit check.
        /// The exit test is currentTimelineBlockIndex &gt;= count, because TLEBlockStopCommand
        /// moves the index past the last block. With three timeline blocks, the exit fires once the
        /// index reaches 3. With no timeline blocks, the test is 0 &gt;= 0, which is true on the
        /// first pass.
        /// </summary>
        private string GetExperimentBlockPythonScript(int experimentBlockIndex, AcquisitionBlock experimentBlock, int spaceNum, bool lastExperimentBlock)
        {
            string script = string.Empty;
            if (experimentBlock != null)
            {
                TimeSeriesSetup timeSeriesSetup = experimentBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
                ObservableCollection<TimelineBlock> timelineBlocks = GetTLEBlocks(experimentBlockIndex, timeSeriesSetup);
                int timelineBlockCount = timelineBlocks.Count;
                for (int i = 0; i < timelineBlockCount; i++)
                {
                    script += GetTLEBlockPythonScript(experimentBlock, timelineBlocks[i], i, spaceNum);
                }
                script += spaceString(spaceNum) + "#Go to the next Experiment block if all timeling phases are implemented." + wrap;
                if (lastExperimentBlock)
                {
                    // Before stopping or jumping, the state is cleared and
                    // resetParameterForNewExperimentBlock is set to True. On the next pass,
                    // InitLoopVarStr then clears all phase slots for the new experiment block.
                    script += spaceString(spaceNum) + "if currentTimelineBlockIndex >= " + timelineBlockCount + ":" + wrap +
                        spaceString(spaceNum + 4) + "#Reset local variables when experiment block change." + wrap +
                        ExperimentBlockChangeCommand(spaceNum + 4) + wrap +
                        spaceString(spaceNum + 4) + "resetParameterForNewExperimentBlock = True" + wrap +
                        spaceString(spaceNum + 4) + ObservableMapping.ZenService + FeedbackActionsList.ActionsString + "StopExperiment()" + wrap;
                }
                else
                {
                    script += spaceString(spaceNum) + "if currentTimelineBlockIndex >= " + timelineBlockCount + ":" + wrap +
                        spaceString(spaceNum + 4) + "#Reset local variables when experiment block change." + wrap +
                        ExperimentBlockChangeCommand(spaceNum + 4) + wrap +
                        spaceString(spaceNum + 4) + "resetParameterForNewExperimentBlock = True" + wrap +
                        spaceString(spaceNum + 4) + ObservableMapping.ZenService + FeedbackActionsList.ActionsString + "JumpToNextBlock()" + wrap;
                }
            }
            else
            {
                script += spaceString(spaceNum) + "pass" + wrap;
            }
            return script;
        }

        /// <summary>
        /// Builds the script for one timeline block, guarded by currentTimelineBlockIndex ==
        /// blockIndex; unlike the experiment block test, this index is 0-based. Inside the guard,
        /// the first pass clears this block's own phase variables once, using initPhaseState as a
        /// flag. While the block is not running, it waits for its start phase's condition. Once
        /// running, it stamps a start time, computes elapsed milliseconds and walks each phase
        /// through its steps. Phase variable names use the phase's position j within this block.
        /// </summary>
        private string GetTLEBlockPythonScript(AcquisitionBlock experimentBlock, TimelineBlock blockData, int blockIndex, int spaceNum)
        {
            string script = string.Empty;
            int timelineBlockPhaseCount = blockData.Phases.Count;
            int normalBlockIndex = blockIndex + 1;
            script += spaceString(spaceNum) + "#Python Script for the timeline block " + normalBlockIndex + wrap;
            script += spaceString(spaceNum) + "if currentTimelineBlockIndex == " + blockIndex + ":" + wrap +
                spaceString(spaceNum) + "#Init local variable for the timeline block " + wrap +
                spaceString(spaceNum + 4) + "if initPhaseState == False:" + wrap +
                spaceString(spaceNum + 8) + "initPhaseState = True" + wrap;
            #region Init phase state, and intensity Intensity variable.
            for (int j = 0; j < timelineBlockPhaseCount; j++)
            {
                script += spaceString(spaceNum + 8) + PythonVarNameTimelineBlockPhaseStatePrefix + j + " = 0" + wrap;
                script += spaceString(spaceNum + 8) + PythonVarNameTimelineBlockPhaseStartActionDonePrefix + j + " = False" + wrap;
                script += spaceString(spaceNum + 8) + PythonVarNameTimelineBlockPhaseStopActionDonePrefix + j + " = False" + wrap;
                script += spaceString(spaceNum + 8) + PythonVarNamePhaseStartIntensityValuePrefix + j + " = 0" + wrap;
                script += spaceString(spaceNum + 8) + PythonVarNamePhaseStartRatioValuePrefix + j + " = 0" + wrap;
            }
            #endregion
            script += wrap;
            #region TLE BLock Start
            // Only the first phase flagged IsStartTimelineBlockPhase is used. Without such a
            // phase, index 0 is used and the block starts running on the first pass.
            TimeSeriesPhase startTimelineBlockPhase = null;
            int startTimelineBlockPhaseIndex = 0;
            for (int j = 0; j < timelineBlockPhaseCount; j++)
            {
                if (blockData.Phases[j].IsStartTimelineBlockPhase == true)
                {
                    startTimelineBlockPhase = blockData.Phases[j];
                    startTimelineBlockPhaseIndex = j;
                    break;
                }
            }
            for (int j = 0; j < timelineBlockPhaseCount; j++)
            {
                if (blockData.Phases[j].IsStopTimelineBlockPhase == true)
                {
                    TimeSeriesPhase stopTimelineBlockPhase = blockData.Phases[j];
                    break;
                }
            }
            // A block that is not running is started by SetTLEBlockRunningAndPhaseState, which
            // also puts the start phase straight into state 1. That phase's own state-0 start test
            // further down therefore does not fire for this block.
            script += spaceString(spaceNum + 4) + "if currentTimeLineBlockRunning == False:" + wrap;
            if (startTimelineBlockPhase != null)
            {
                string phaseModeCondition = PhaseModeCommandStr(startTimelineBlockPhase.StartMode, startTimelineBlockPhase.StartROISetup, startTimelineBlockPhase.StartROIParameters, startTimelineBlockPhase.StartOffsetToBlockStartInMS, startTimelineBlockPhaseIndex, spaceNum + 8);
                string phaseModeScript = spaceString(spaceNum + 8) + "#This timeline block start when: " + wrap;
                if (phaseModeCondition.Contains(PythonVarNameTimeDifferenceMs))
                {
                    // Delay-style conditions count from the moment this timeline block became current.
                    phaseModeScript += TLEBlockElapsedTimeCommand(spaceNum + 8);
                }
                phaseModeScript += phaseModeCondition;
                // A mode that yields no condition, or a zero offset, starts the block at once
                // at indent +8. Any other offset emits the condition and places the start lines at
                // +12 beneath it. For an AfterDelay start with offset 3000, this gives if
                // timeDifferenceMS >= 3000: followed by the state-0 test.
                if (phaseModeCondition == string.Empty || startTimelineBlockPhase.StartOffsetToBlockStartInMS == 0)
                {
                    script += SetTLEBlockRunningAndPhaseState(spaceNum + 8, startTimelineBlockPhaseIndex);
                }
                else
                {
                    script += phaseModeScript;
                    script += SetTLEBlockRunningAndPhaseState(spaceNum + 12, startTimelineBlockPhaseIndex);
                }
                script += wrap;
            }
            else
            {
                script += SetTLEBlockRunningAndPhaseState(spaceNum + 8, startTimelineBlockPhaseIndex);
            }
            #endregion
            // On the first running pass the block start time is stamped, unless a delay-style
            // start condition already stamped it, and
            // setCurrentTimeLineBlockStartTime keeps it fixed until TLEBlockStopCommand clears the
            // flag. Elapsed time is then recomputed on every pass; after 2.5 seconds,
            // timeDifferenceMS is 2500.0. All delay-style conditions compare against this
            // block-relative value.
            script += spaceString(spaceNum + 4) + "if currentTimeLineBlockRunning == True:" + wrap;
            script += TLEBlockElapsedTimeCommand(spaceNum + 8);
            // Each phase's steps are emitted in the order start, start action, record intensity,
            // record ratio, stop, stop action. Within one pass, a phase can therefore start, run
            // its action and, if its stop condition already holds, stop and run its stop action
            // too.
            for (int j = 0; j < timelineBlockPhaseCount; j++)
            {
                TimeSeriesPhase timelinePhase = blockData.Phases[j];
                #region phase start action
                // The start condition sits at +12 under the state-0 test at +8. Its body at +16
                // sets state 1 and calls ContinueExperiment. A mode that yields no condition emits
                // nothing, which leaves the phase in state 0 unless it is the block's start phase.
                string phaseStartCommand = PhaseModeCommandStr(timelinePhase.StartMode, timelinePhase.StartROISetup, timelinePhase.StartROIParameters, timelinePhase.StartOffsetToBlockStartInMS, j, spaceNum + 12);
                if (phaseStartCommand != string.Empty)
                {
                    script += spaceString(spaceNum + 8) + "#The timeline phase start" + wrap;
                    script += spaceString(spaceNum + 8) + "if timelineBlockPhaseState" + j + " == 0:" + wrap;
                    script += phaseStartCommand;
                    script += spaceString(spaceNum + 16) + PythonVarNameTimelineBlockPhaseStatePrefix + j + " = 1" + wrap;
                    script += spaceString(spaceNum + 16) + ObservableMapping.ZenService + FeedbackActionsList.ActionsString + "ContinueExperiment()" + wrap;
                }
                #endregion
                #region Start Action Mode
                // The action body is built at +16 so that it sits under both guards. The
                // StartActionDone flag limits it to one run per phase, even though state 1 holds
                // for many passes.
                string phaseActionCommand = GetActionCommandStr(experimentBlock, timelinePhase.StartAction, spaceNum + 16);
                if (phaseActionCommand != string.Empty)
                {
                    script += spaceString(spaceNum + 8) + "#The timeline phase start action" + wrap;
                    script += spaceString(spaceNum + 8) + "if timelineBlockPhaseState" + j + " == 1:" + wrap;
                    script += spaceString(spaceNum + 12) + "if timelineBlockPhaseStartActionDone" + j + " == False:" + wrap;
                    script += phaseActionCommand;
                    script += spaceString(spaceNum + 16) + PythonVarNameTimelineBlockPhaseStartActionDonePrefix + j + " = True" + wrap;
                }
                #endregion
                #region Record phase start ROI Intensity
                // Emitted under the state-1 test while phaseStartIntensityValue is still 0, so
                // the current ROI average is recorded on the first pass in state 1. The stop
                // test below reads the value in that same pass.
                string phaseRecordROIIntensity = RecordStartRIOIntensityString(timelinePhase, j, spaceNum + 12);
                if (phaseRecordROIIntensity != string.Empty)
                {
                    script += spaceString(spaceNum + 8) + "#Record the ROI intensity" + wrap;
                    script += spaceString(spaceNum + 8) + "if timelineBlockPhaseState" + j + " == 1 and " + PythonVarNamePhaseStartIntensityValuePrefix + j + " == 0:" + wrap;
                    script += phaseRecordROIIntensity;
                }
                #endregion
                #region Record ROI Ratio
                // This rewrites phaseStartRatioValue on every pass
                // while the phase is in state 1.
                string phaseRecordROIRatio = RecordStartRIORatioString(timelinePhase, j, spaceNum + 12);
                if (phaseRecordROIRatio != string.Empty)
                {
                    script += spaceString(spaceNum + 8) + "#Record the ROI ratio" + wrap;
                    script += spaceString(spaceNum + 8) + "if timelineBlockPhaseState" + j + " == 1:" + wrap;
                    script += phaseRecordROIRatio;
                }
                #endregion
                #region Phase stop Mode
                // The stop condition is tested only in state 1, and its body moves the phase to
                // state 2. A phase with no stop condition stays in state 1, so the block stop test
                // below cannot pass.
                string phaseStopCommand = PhaseModeCommandStr(timelinePhase.StopMode, timelinePhase.StopROISetup, timelinePhase.StopROIParameters, timelinePhase.StopOffsetToBlockStartInMS, j, spaceNum + 12);
                if (phaseStopCommand != string.Empty)
                {
                    script += spaceString(spaceNum + 8) + "#The timeline phase stop" + wrap;
                    script += spaceString(spaceNum + 8) + "if timelineBlockPhaseState" + j + " == 1:" + wrap;
                    script += phaseStopCommand;
                    script += spaceString(spaceNum + 16) + PythonVarNameTimelineBlockPhaseStatePrefix + j + " = 2" + wrap;

                }
                #endregion
                #region Phase stop action
                // The StopActionDone flag runs the stop action once per phase, on the first pass
                // after the phase reaches state 2.
                string phaseStopActionCommand = GetActionCommandStr(experimentBlock, timelinePhase.StopAction, spaceNum + 16);
                if (phaseStopActionCommand != string.Empty)
                {
                    script += spaceString(spaceNum + 8) + "#The timeline phase stop action" + wrap;
                    script += spaceString(spaceNum + 8) + "if timelineBlockPhaseState" + j + " == 2:" + wrap;
                    script += spaceString(spaceNum + 12) + "if timelineBlockPhaseStopActionDone" + j + " == False:" + wrap;
                    script += phaseStopActionCommand;
                    script += spaceString(spaceNum + 16) + PythonVarNameTimelineBlockPhaseStopActionDonePrefix + j + " = True" + wrap;
                }
                #endregion
            }
            #region TLE BLock Stop
            // Joins one state test per phase with and, so the block ends only when every phase has
            // reached state 2. For three phases this gives if timelineBlockPhaseState0 == 2 and
            // timelineBlockPhaseState1 == 2 and timelineBlockPhaseState2 == 2: followed by the
            // stop lines at +8.
            script += spaceString(spaceNum + 4) + "#Check the timeline block stop." + wrap;
            string stopCommand = spaceString(spaceNum + 4) + "if ";
            for (int j = 0; j < timelineBlockPhaseCount; j++)
            {
                if ( j == (timelineBlockPhaseCount - 1))
                {
                    stopCommand += PythonVarNameTimelineBlockPhaseStatePrefix + j + " == 2: " + wrap;
                }
                else
                {
                    stopCommand += (PythonVarNameTimelineBlockPhaseStatePrefix + j) + " == 2 and ";
                }
            }
            if (timelineBlockPhaseCount == 0)
            {
                stopCommand += "True:" + wrap;
            }
            // The timeline block guards are separate ifs, not an elif chain. The incremented index
            // therefore lets the next block's guard, and the experiment block exit check, match
            // later in the same pass.
            stopCommand += TLEBlockStopCommand(spaceNum + 8);
            script += stopCommand;
            script += wrap;
            #endregion
            return script;
        }

        /// <summary>
        /// Writes Python that fills a TimeLinePhaseFeedback with the given indexes, name,
        /// description and state, and stamps ActionTime when the line runs. It then converts the
        /// object with ConvertTimeLinePhaseFeedbackToXml and passes the text to the SetMarker
        /// action. Each value is inserted in its C# string form, so it must already read as a
        /// Python expression.
        /// </summary>
        private string SetMarkerCommand(int spaceNum, TimeLinePhaseFeedback feedbackInfo)
        {
            string script = string.Empty;
            #region
            script += spaceString(spaceNum) + "feedback = TimeLinePhaseFeedback()" + wrap;
            script += spaceString(spaceNum) + "feedback.ExperimentBlockIndex = " + feedbackInfo.ExperimentBlockIndex + wrap;
            script += spaceString(spaceNum) + "feedback.PhaseTrackIndex = " + feedbackInfo.PhaseTrackIndex + wrap;
            script += spaceString(spaceNum) + "feedback.PhaseIndex = " + feedbackInfo.PhaseIndex + wrap;
            script += spaceString(spaceNum) + "feedback.Name = " + feedbackInfo.Name + wrap;
            script += spaceString(spaceNum) + "feedback.Description = " + feedbackInfo.Description + wrap;
            script += spaceString(spaceNum) + "feedback.ActionTime = DateTime().Now" + wrap;
            script += spaceString(spaceNum) + "feedback.ActionState = " + feedbackInfo.ActionState + wrap;
            script += spaceString(spaceNum) + "markerStr = TimeLinePhaseFeedback.ConvertTimeLinePhaseFeedbackToXml(feedback)" + wrap;
            script += spaceString(spaceNum) + ObservableMapping.ZenService + FeedbackActionsList.ActionsString + "SetMarker(markerStr)" + wrap;
            #endregion
            return script;
        }

        /// <summary>
        /// Stamps the timeline block start time once, until setCurrentTimeLineBlockStartTime is
        /// cleared, and recomputes timeDifferenceMS, the milliseconds since that start.
        /// </summary>
        private string TLEBlockElapsedTimeCommand(int spaceNum)
        {
            return spaceString(spaceNum) + "if setCurrentTimeLineBlockStartTime == False:" + wrap +
                spaceString(spaceNum + 4) + "currentTimelineBlockStartTime = DateTime().Now" + wrap +
                spaceString(spaceNum + 4) + "setCurrentTimeLineBlockStartTime = True" + wrap +
                spaceString(spaceNum) + "currentTimeLineBlockCheckTime = DateTime().Now" + wrap +
                spaceString(spaceNum) + "timeDifference = currentTimeLineBlockCheckTime - currentTimelineBlockStartTime" + wrap +
                spaceString(spaceNum) + "timeDifferenceMS = timeDifference.TotalSeconds*1000" + wrap;
        }

        /// <summary>
        /// Ends the current timeline block. Clearing initPhaseState and
        /// setCurrentTimeLineBlockStartTime lets the next block reset its own phase variables and
        /// take a fresh start time, and the index moves on by one.
        /// </summary>
        private string TLEBlockStopCommand(int spaceNum)
        {
            string script = string.Empty;
            script += spaceString(spaceNum) + "currentTimeLineBlockRunning = False" + wrap +
                spaceString(spaceNum) + "initPhaseState = False" + wrap +
                spaceString(spaceNum) + "setCurrentTimeLineBlockStartTime = False" + wrap +
                spaceString(spaceNum) + "currentTimelineBlockIndex = currentTimelineBlockIndex + 1" + wrap;
            return script;
        }

        /// <summary>
        /// Same resets as TLEBlockStopCommand, except that the timeline index returns to 0 for the
        /// next experiment block.
        /// </summary>
        private string ExperimentBlockChangeCommand(int spaceNum)
        {
            string script = string.Empty;
            script += spaceString(spaceNum) + "currentTimeLineBlockRunning = False" + wrap +
               spaceString(spaceNum) + "initPhaseState = False" + wrap +
               spaceString(spaceNum) + "setCurrentTimeLineBlockStartTime = False" + wrap +
               spaceString(spaceNum) + "currentTimelineBlockIndex = 0" + wrap;
            return script;
        }

        /// <summary>
        /// Returns one indented if line for the mode. It returns an empty string when the mode is
        /// unknown, when no ROI is selected, or when the measurement feature is unsupported;
        /// callers treat empty as no condition. The delay-style modes compare timeDifferenceMS with
        /// offsetToBlockStartInMs, so the emitted threshold is the phase's offset from the timeline
        /// block start. The comparison text of the threshold modes is whatever MoreThan turns into
        /// as a string.
        /// </summary>
        private string PhaseModeCommandStr(TimeLineEditorPhaseMode phaseMode, PhysiologyROISetup physiologyROISetup, TimelineEditorROIParameters timelineEditorROIParameters, double offsetToBlockStartInMs, int phaseIndex, int spaceNum)
        {
            string command = string.Empty;
            if (phaseMode is TimeLineEditorPhaseModeAfterDelay)
            {
                TimeLineEditorPhaseModeAfterDelay timeLineEditorPhaseModeAfterDelay = phaseMode as TimeLineEditorPhaseModeAfterDelay;
                command += spaceString(spaceNum) + "if " + PythonVarNameTimeDifferenceMs + " >= " + Convert.ToString(offsetToBlockStartInMs, CultureInfo.InvariantCulture) + ":" + wrap;
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnExperimentStart)
            {
                command = spaceString(spaceNum) + "if " + ObservableMapping.ZenService + ObservableMapping.IsExperimentRunning + spaceString(1) + "==" + spaceString(1) + "True:" + wrap;
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnRatio)
            {
                TimeLineEditorPhaseModeOnRatio timeLineEditorPhaseModeOnRatio = phaseMode as TimeLineEditorPhaseModeOnRatio;
                // ROI ids are the visible display ids of the setup's layer; an empty collection
                // means no condition is emitted.
                ObservableCollection<int> roiCollection = GetSelectedROIIndex(physiologyROISetup);
                int channelIndex = timelineEditorROIParameters.ChannelIndex;
                if (roiCollection.Count > 0)
                {
                    // Average compares the mean of the ROI ratios with the Ratio value. For ROIs 1
                    // and 4, it emits if ((p[1].Ratio + p[4].Ratio) / 2), then MoreThan, the Ratio
                    // value and a colon, where p stands for the observable path.
                    if (timelineEditorROIParameters.ROiThresholdSelection == TimelineEditorROIParameters.ThresholdSelection.Average)
                    {
                        command = spaceString(spaceNum) + "if ((";
                        int roiCollectionCount = roiCollection.Count;
                        for (int i = 0; i < roiCollectionCount; i++)
                        {
                            command += ObservableMapping.ZenService + ObservableMapping.Analysis + ROIS + GraphicLayerUsage.DetectionOfRegions + "["
                                + roiCollection[i] + "]." + Ratio;
                            if (i != (roiCollectionCount - 1))
                            {
                                command += " + ";
                            }
                        }
                        command += ") / " + roiCollectionCount + ")";
                        command += spaceString(1) + timeLineEditorPhaseModeOnRatio.MoreThan + spaceString(1) + Convert.ToString(timeLineEditorPhaseModeOnRatio.Ratio, CultureInfo.InvariantCulture) + ":" + wrap;

                    }
                    else if (timelineEditorROIParameters.ROiThresholdSelection == TimelineEditorROIParameters.ThresholdSelection.FirstPastThePost)
                    {
                        // This selection joins the per-ROI comparisons with or, so the condition
                        // holds as soon as any one ROI meets the threshold.
                        command = spaceString(spaceNum) + "if ";
                        int roiCollectionCount = roiCollection.Count;
                        for (int i = 0; i < roiCollectionCount; i++)
                        {
                            command += ObservableMapping.ZenService + ObservableMapping.Analysis + ROIS + GraphicLayerUsage.DetectionOfRegions + "["
                                + roiCollection[i] + "]." + Ratio + spaceString(1) + timeLineEditorPhaseModeOnRatio.MoreThan + spaceString(1) + Convert.ToString(timeLineEditorPhaseModeOnRatio.Ratio, CultureInfo.InvariantCulture);
                            if (i != (roiCollectionCount - 1))
                            {
                                command += " or ";
                            }
                        }
                        command = command + ":" + wrap;

                    }
                }
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnIntensity)
            {
                TimeLineEditorPhaseModeOnIntensity timeLineEditorPhaseModeOnIntensity = phaseMode as TimeLineEditorPhaseModeOnIntensity;
                ObservableCollection<int> roiCollection = GetSelectedROIIndex(physiologyROISetup);
                // Channel indexes are shifted by one for intensity observables, so channel 0 is
                // written as [1].
                int channelIndex = timelineEditorROIParameters.ChannelIndex + 1;
                if (roiCollection.Count > 0)
                {
                    if (timelineEditorROIParameters.ROiThresholdSelection == TimelineEditorROIParameters.ThresholdSelection.Average)
                    {
                        // An unsupported intensity selection returns at once with an empty
                        // command.
                        string roiMeasurementFeature = GetROIMeasurementFeatureString(timelineEditorROIParameters.ROiIntensitySelection);
                        if (roiMeasurementFeature == string.Empty) { return command; }
                        command = spaceString(spaceNum) + "if ((";
                        int roiCollectionCount = roiCollection.Count;
                        for (int i = 0; i < roiCollectionCount; i++)
                        {
                            command += GetROIObservableVar(roiCollection[i], channelIndex, roiMeasurementFeature);
                            if (i != (roiCollectionCount - 1))
                            {
                                command += " + ";
                            }
                        }
                        command = command + ") / " + roiCollectionCount + ")";
                        // The threshold is relative to the recorded start value. With
                        // phaseStartIntensityValue0 at 200 and Percentage 150, the right side
                        // evaluates to 200 * 150 / 100 = 300.
                        command = command + spaceString(1) + timeLineEditorPhaseModeOnIntensity.MoreThan + " (" + PythonVarNamePhaseStartIntensityValuePrefix + phaseIndex + " * " + Convert.ToString(timeLineEditorPhaseModeOnIntensity.Percentage, CultureInfo.InvariantCulture) + " / 100):" + wrap;

                    }
                    else if (timelineEditorROIParameters.ROiThresholdSelection == TimelineEditorROIParameters.ThresholdSelection.FirstPastThePost)
                    {
                        string roiMeasurementFeature = GetROIMeasurementFeatureString(timelineEditorROIParameters.ROiIntensitySelection);
                        if (roiMeasurementFeature == string.Empty) { return command; }
                        command = spaceString(spaceNum) + "if ";
                        int roiCollectionCount = roiCollection.Count;
                        for (int i = 0; i < roiCollectionCount; i++)
                        {
                            command += GetROIObservableVar(roiCollection[i], channelIndex, roiMeasurementFeature) + spaceString(1) + timeLineEditorPhaseModeOnIntensity.MoreThan
                                + " (" + PythonVarNamePhaseStartIntensityValuePrefix + phaseIndex + " * " + Convert.ToString(timeLineEditorPhaseModeOnIntensity.Percentage, CultureInfo.InvariantCulture) + " / 100)";
                            if (i != (roiCollectionCount - 1))
                            {
                                command += " or ";
                            }
                        }
                        command = command + ":" + wrap;
                    }
                }
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnTemperature)
            {
                TimeLineEditorPhaseModeOnTemperature timeLineEditorPhaseModeOnTemperature = phaseMode as TimeLineEditorPhaseModeOnTemperature;
                // Compares the incubation air heater temperature from the hardware observables
                // with the configured Temperature.
                command += spaceString(spaceNum) + "if " + ObservableMapping.ZenService + ObservableMapping.Hardware + PythonVarNameTemperature + spaceString(1) + timeLineEditorPhaseModeOnTemperature.MoreThan
                    + spaceString(1) + Convert.ToString(timeLineEditorPhaseModeOnTemperature.Temperature, CultureInfo.InvariantCulture) + ":" + wrap;
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnTrigger)
            {
                TimeLineEditorPhaseModeOnTrigger timeLineEditorPhaseModeOnTrigger = phaseMode as TimeLineEditorPhaseModeOnTrigger;
                // Appends DigitalIn to the hardware observable path and tests it for True.
                command += spaceString(spaceNum) + "if " + ObservableMapping.ZenService + ObservableMapping.Hardware + timeLineEditorPhaseModeOnTrigger.DigitalIn + " == True:" + wrap;
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnNextPhaseStart)
            {
                // Both neighbour-phase modes use the same block-relative elapsed-time test as
                // AfterDelay.
                command += spaceString(spaceNum) + "if " + PythonVarNameTimeDifferenceMs + " >= " + Convert.ToString(offsetToBlockStartInMs, CultureInfo.InvariantCulture) + ":" + wrap;
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnPreviousPhaseStop)
            {
                command += spaceString(spaceNum) + "if " + PythonVarNameTimeDifferenceMs + " >= " + Convert.ToString(offsetToBlockStartInMs, CultureInfo.InvariantCulture) + ":" + wrap;
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnExperimentStop)
            {
                // Tests that the experiment is no longer running.
                command = spaceString(spaceNum) + "if " + ObservableMapping.ZenService + ObservableMapping.IsExperimentRunning + spaceString(1) + "==" + spaceString(1) + "False:" + wrap;
            }
            return command;
        }

        /// <summary>
        /// Builds the line that stores a phase's reference intensity for the relative threshold
        /// test. It looks only at the stop mode, whose condition reads this value with the same
        /// phase index. For any other stop mode, for no ROIs, or for an unsupported feature, it
        /// returns an empty string. The value is the plain mean over the selected ROIs, for example
        /// phaseStartIntensityValue1 = (a + b + c) / 3. It uses the same channel shift and paths as
        /// PhaseModeCommandStr.
        /// </summary>
        private string RecordStartRIOIntensityString(TimeSeriesPhase TimeSeriesPhase, int phaseIndex, int spaceNum)
        {
            string command = string.Empty;
            TimeLineEditorPhaseMode stopPhaseMode = TimeSeriesPhase.StopMode;
            PhysiologyROISetup physiologyROISetup = TimeSeriesPhase.StopROISetup;
            TimelineEditorROIParameters timelineEditorROIParameters = TimeSeriesPhase.StopROIParameters;
            if (stopPhaseMode is TimeLineEditorPhaseModeOnIntensity)
            {
                ObservableCollection<int> roiCollection = GetSelectedROIIndex(physiologyROISetup);
                int channelIndex = timelineEditorROIParameters.ChannelIndex + 1;
                if (roiCollection.Count > 0)
                {
                    string roiMeasurementFeature = GetROIMeasurementFeatureString(timelineEditorROIParameters.ROiIntensitySelection);
                    if (roiMeasurementFeature == string.Empty) { return command; }
                    command += spaceString(spaceNum);
                    command += PythonVarNamePhaseStartIntensityValuePrefix + phaseIndex + " = (";
                    int roiCollectionCount = roiCollection.Count;
                    for (int i = 0; i < roiCollectionCount; i++)
                    {
                        command += GetROIObservableVar(roiCollection[i], channelIndex, roiMeasurementFeature);
                        if (i != (roiCollectionCount - 1))
                        {
                            command += " + ";
                        }
                    }
                    command = command + ") / " + roiCollectionCount.ToString() + wrap;
                }
            }
            return command;
        }

        /// <summary>
        /// Stores the mean ROI ratio for a phase whose stop mode is a ratio mode. The intensity
        /// selection is only checked for mapping to a feature; the stored expression reads the
        /// Ratio member of each ROI.
        /// </summary>
        private string RecordStartRIORatioString(TimeSeriesPhase TimeSeriesPhase, int phaseIndex, int spaceNum)
        {
            string command = string.Empty;
            TimeLineEditorPhaseMode stopPhaseMode = TimeSeriesPhase.StopMode;
            PhysiologyROISetup physiologyROISetup = TimeSeriesPhase.StopROISetup;
            TimelineEditorROIParameters timelineEditorROIParameters = TimeSeriesPhase.StopROIParameters;
            if (stopPhaseMode is TimeLineEditorPhaseModeOnRatio)
            {
                ObservableCollection<int> roiCollection = GetSelectedROIIndex(physiologyROISetup);
                if (roiCollection.Count > 0)
                {
                    string roiMeasurementFeature = GetROIMeasurementFeatureString(timelineEditorROIParameters.ROiIntensitySelection);
                    if (roiMeasurementFeature == string.Empty) { return command; }
                    command += spaceString(spaceNum);
                    command += PythonVarNamePhaseStartRatioValuePrefix + phaseIndex + " = (";
                    int roiCollectionCount = roiCollection.Count;
                    for (int i = 0; i < roiCollectionCount; i++)
                    {
                        command += ObservableMapping.ZenService + ObservableMapping.Analysis + ROIS + GraphicLayerUsage.DetectionOfRegions + "["
                            + roiCollection[i] + "]." + Ratio;
                        if (i != (roiCollectionCount - 1))
                        {
                            command += " + ";
                        }
                    }
                    command = command + ") / " + roiCollectionCount.ToString() + wrap;
                }
            }
            return command;
        }

        /// <summary>
        /// Builds the observable path for one ROI measurement. ROIIndexes holds a single display
        /// id: for id 3, channel 2 and MeanMeasurement, the path ends in [3].MeanMeasurement[2].
        /// </summary>
        private string GetROIObservableVar(int ROIIndexes, int channelIndex, string measurementFeatureMode)
        {
            string roiIndexString = string.Empty;
            roiIndexString = ObservableMapping.ZenService + ObservableMapping.Analysis + ROIS + GraphicLayerUsage.DetectionOfRegions + "[" + ROIIndexes +
                "]." + measurementFeatureMode + "[" + channelIndex + "]";
            return roiIndexString;
        }

        /// <summary>
        /// Maps Mean, SingleValueMin and SingleValueMax to the MeasurementFeatureMode member names.
        /// Any other selection gives an empty string, which every caller turns into an empty
        /// command.
        /// </summary>
        private string GetROIMeasurementFeatureString(TimelineEditorROIParameters.IntensitySelection intensitySelection)
        {
            string roiMeasurementFeature = string.Empty;
            if (intensitySelection == TimelineEditorROIParameters.IntensitySelection.MeanROI)
            {
                roiMeasurementFeature = MeasurementFeatureMode.MeanMeasurement.ToString();
            }
            else if (intensitySelection == TimelineEditorROIParameters.IntensitySelection.SingleValueMin)
            {
                roiMeasurementFeature = MeasurementFeatureMode.SingleValueMinMeasurement.ToString();
            }
            else if (intensitySelection == TimelineEditorROIParameters.IntensitySelection.Maximum)
            {
                roiMeasurementFeature = MeasurementFeatureMode.SingleValueMaxMeasurement.ToString();
            }
            return roiMeasurementFeature;
        }

        /// <summary>
        /// Emits the block start. Only while the start phase is still in state 0 does it set the
        /// block running and move that phase to state 1.
        /// </summary>
        private string SetTLEBlockRunningAndPhaseState(int spaceNum, int phaseIndex)
        {
            string script = string.Empty;
            script += spaceString(spaceNum) + "if timelineBlockPhaseState" + phaseIndex + " == 0:" + wrap;
            script += spaceString(spaceNum + 4) + "#This timeline block start" + wrap;
            script += spaceString(spaceNum + 4) + "currentTimeLineBlockRunning = True" + wrap;
            script += spaceString(spaceNum + 4) + PythonVarNameTimelineBlockPhaseStatePrefix + phaseIndex + " = 1" + wrap;
            return script;
        }

        /// <summary>
        /// Collects the DisplayId of each layer element whose display id is visible, in layer
        /// order. A null Elements list gives an empty collection, which makes every ROI-based
        /// builder emit nothing.
        /// </summary>
        private ObservableCollection<int> GetSelectedROIIndex(PhysiologyROISetup physiologyROISetup)
        {
            ObservableCollection<int> roiCollection = new ObservableCollection<int>();
            if (physiologyROISetup.PhysiologyROILayer.Elements != null)
            {
                foreach (GraphicElement roiElement in physiologyROISetup.PhysiologyROILayer.Elements)
                {
                    if (roiElement.IsDisplayIdVisible)
                    {
                        roiCollection.Add(roiElement.DisplayId);
                    }
                }
            }
            return roiCollection;
        }

        /// <summary>
        /// Turns a phase action into one indented Python line. None, an unknown action, or a
        /// trigger port without an observable name gives an empty string. SetInterval converts the
        /// configured interval to milliseconds, and AsFastAsPossible takes the block's cycle time;
        /// both call SetTimeSeriesInterval. A trigger sets the port observable to True, and Pause
        /// calls PauseExperiment.
        /// </summary>
        private string GetActionCommandStr(AcquisitionBlock experimentBlock, TimelineEditorAction timelineEditorAction, int spaceNum)
        {
            string command = string.Empty;
            if (!(timelineEditorAction is TimelineEditorActionNone))
            {
                if (timelineEditorAction is TimelineEditorActionSetInterval)
                {
                    TimelineEditorActionSetInterval timelineEditorActionSetInterval = timelineEditorAction as TimelineEditorActionSetInterval;
                    double intervalMS = GetIntervalInMS(experimentBlock, timelineEditorActionSetInterval);
                    // For example, an interval of 2 in Seconds is written as
                    // SetTimeSeriesInterval(2000).
                    command = spaceString(spaceNum) + ObservableMapping.ZenService + FeedbackActionsList.ActionsString + PythonVarNameSetInterval + "(" + Convert.ToString(intervalMS, CultureInfo.InvariantCulture) + ")" + wrap;
                }
                else if (timelineEditorAction is TimelineEditorActionAsFastAsPossible)
                {
                    double intervalMS = myTimeSeriesViewModel.GetCycleTimeMS(experimentBlock);
                    command = spaceString(spaceNum) + ObservableMapping.ZenService + FeedbackActionsList.ActionsString + PythonVarNameSetInterval + "(" + Convert.ToString(intervalMS, CultureInfo.InvariantCulture) + ")" + wrap;
                }
                else if (timelineEditorAction is TimelineEditorActionTrigger)
                {
                    TimelineEditorActionTrigger timelineEditorActionTrigger = timelineEditorAction as TimelineEditorActionTrigger;
                    string observableStr = myTimeSeriesViewModel.GetCorrectObservableOFIOPort(timelineEditorActionTrigger.DigitalOut);
                    if (observableStr != string.Empty)
                    {
                        command = spaceString(spaceNum) + ObservableMapping.ZenService + observableStr + " = True" + wrap;
                    }

                }
                else if (timelineEditorAction is TimelineEditorActionPause)
                {
                    command = spaceString(spaceNum) + ObservableMapping.ZenService + FeedbackActionsList.ActionsString + PythonVarNamePauseExperiment + "()" + wrap;
                }
            }
            return command;
        }

        /// <summary>
        /// Returns spaceNum spaces; zero or a negative count gives an empty string. Every generated
        /// line gets its Python nesting from this.
        /// </summary>
        private string spaceString(int spaceNum)
        {
            string spaces = string.Empty;
            for (int i = 0; i < spaceNum; i++)
            {
                spaces += " ";
            }
            return spaces;
        }

        #region Convert unit
        /// <summary>
        /// Converts an after-delay mode's Delay, given in its DelayUnitLevel, to milliseconds.
        /// </summary>
        private double GetDelayInMS(AcquisitionBlock experimentBlock, TimeLineEditorPhaseModeAfterDelay timeLineEditorPhaseModeAfterDelay)
        {
            return ConvertTimeUnitToMs(experimentBlock, timeLineEditorPhaseModeAfterDelay.DelayUnitLevel, timeLineEditorPhaseModeAfterDelay.Delay);
        }

        /// <summary>
        /// Converts a set-interval action's Interval, given in its Unit, to milliseconds.
        /// </summary>
        private double GetIntervalInMS(AcquisitionBlock experimentBlock, TimelineEditorActionSetInterval timelineEditorActionSetInterval)
        {
            return ConvertTimeUnitToMs(experimentBlock, timelineEditorActionSetInterval.Unit, timelineEditorActionSetInterval.Interval);
        }

        /// <summary>
        /// Scales by fixed factors: 1.5 Minutes gives 1.5 × 1000 × 60 = 90000 ms, and 2 Days gives
        /// 172800000 ms. CycleTimes multiplies by the block's cycle time, so 3 cycles of 250 ms
        /// give 750 ms. Any other unit returns 0.
        /// </summary>
        private double ConvertTimeUnitToMs(AcquisitionBlock experimentBlock, TimeUnitExtended timeUnitExtended, double timeUnitNum)
        {
            double realTime = 0;
            if (timeUnitExtended == TimeUnitExtended.ms)
            {
                realTime = timeUnitNum;
            }
            else if (timeUnitExtended == TimeUnitExtended.s)
            {
                realTime = (timeUnitNum * 1000);
            }
            else if (timeUnitExtended == TimeUnitExtended.min)
            {
                realTime = timeUnitNum * 1000 * 60;
            }
            else if (timeUnitExtended == TimeUnitExtended.h)
            {
                realTime = timeUnitNum * 1000 * 60 * 60;
            }
            else if (timeUnitExtended == TimeUnitExtended.days)
            {
                realTime = timeUnitNum * 1000 * 60 * 60 * 24;
            }
            else if (timeUnitExtended == TimeUnitExtended.Cycles)
            {
                realTime = timeUnitNum * myTimeSeriesViewModel.GetCycleTimeMS(experimentBlock);
            }
            return realTime;
        }
        #endregion

        /// <summary>
        /// Groups the phases of all tracks into timeline blocks by TimelineBlockIndex. The first
        /// pass stamps each phase with its experiment block, track and position, and finds the
        /// highest block index plus one. The second pass fills the blocks in track order, then
        /// phase order. For example, track 0 with phases for blocks 0 and 1 and track 1 with one
        /// for block 0 give two blocks; the first holds track 0's phase, then track 1's. Indexes
        /// must be 0 or more, and an index no phase uses still yields an empty block.
        /// </summary>
        private ObservableCollection<TimelineBlock> GetTLEBlocks(int experimentBlockIndex, TimeSeriesSetup timeSeriesSetup)
        {
            ObservableCollection<TimelineBlock> blocks = new ObservableCollection<TimelineBlock>();

            BindableObjectCollection<TimeSeriesPhaseTrack> phaseTracks = timeSeriesSetup.PhaseTracks;
            int maxBlockIndex = 0;
            int phaseTrackCount = phaseTracks.Count;

            for (int i = 0; i < phaseTrackCount; i++)
            {
                BindableObjectCollection<TimeSeriesPhase> phases = phaseTracks[i].Phases;
                int phaseCount = phases.Count;
                for (int j = 0; j < phaseCount; j++)
                {
                    phases[j].ExperimentBlockIndex = experimentBlockIndex;
                    phases[j].PhaseTrackIndex = i;
                    phases[j].PhaseIndex = j;
                    if (maxBlockIndex < (phases[j].TimelineBlockIndex + 1))
                        maxBlockIndex = phases[j].TimelineBlockIndex + 1;
                }
            }

            for (int i = 0; i < maxBlockIndex; i++)
            {
                TimelineBlock blockData = new TimelineBlock();
                blocks.Add(blockData);
            }

            for (int i = 0; i < phaseTrackCount; i++)
            {
                BindableObjectCollection<TimeSeriesPhase> phases = phaseTracks[i].Phases;
                int phaseCount = phases.Count;
                for (int j = 0; j < phaseCount; j++)
                {
                    blocks[phases[j].TimelineBlockIndex].Phases.Add(phases[j]);
                }
            }

            return blocks;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Largest phase count of any timeline block, set by the constructor before the scripts are
        /// built; changing it later does not rebuild them.
        /// </summary>
        public int MaxTimelineBlockPhaseCount { get; set; }

        #endregion
    }
}
