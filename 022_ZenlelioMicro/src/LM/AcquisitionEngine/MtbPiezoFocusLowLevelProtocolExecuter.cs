/*
 * Moves the piezo focus through hardware-triggered positions and returns it to where it was when
 * the run ends. Start saves the current position and parks the drive at NeutralPosition. Each
 * ApplyParameters command turns a relative Position into an absolute target, a drive voltage and a
 * travel time, and writes them into the template. lastPosition links successive commands, so each
 * travel time is measured from the previous target, and BeginSetup resets it. PauseRingbufferMode
 * parks the drive at neutral again, and Stop moves it back to the saved position before the base
 * stop runs.
 */
using System.Collections.Generic;



using Zenlelio.Micro.Components.Mtb;

using Zenlelio.Micro.Devices;

using Zenlelio.Micro.Diagnostics;

using Zenlelio.Micro.Hardware;

using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;

using Zenlelio.Micro.Reflection;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolExecuter(typeof(MtbPiezoFocus))]
    public class MtbPiezoFocusLowLevelProtocolExecuter :
        LowLevelProtocolExecuterBase
    {
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(MtbPiezoFocusLowLevelProtocolExecuter));

        /// <summary>
        /// PositiveInfinity means no target has been set yet in this setup;
        /// CreateApplyParametersTasks then assumes a worst-case start at the far end of the travel
        /// range.
        /// </summary>
        private double lastPosition = double.PositiveInfinity;

        public MtbPiezoFocusLowLevelProtocolExecuter(IHardwareComponent component)
            : base(component)
        {
            var templateFile = "PiezoFocus.xml";
            // When ProtocolTemplate is null, hardware-mode ApplyParameters commands produce no
            // task list.
            this.ProtocolTemplate = GetTemplateFromFile(templateFile, Component);            
        }

        /// <summary>
        /// Set only in Start under hardware triggering, and read back by Stop.
        /// </summary>
        protected double PositionBeforeExperiment { get; set; }
        protected TemplateProvider ProtocolTemplate { get; private set; }

        private MtbPiezoFocus MtbPiezoFocus
        {
            get { return Component as MtbPiezoFocus; }
        }

        public override void BeginSetup(ExperimentTriggerMode triggerMode)
        {
            Log.DebugFormat(ToString() + "BeginSetup( triggerMode:{0} )", triggerMode);

            if (CurrentState == ExecuterState.BeginSetup)
            {
                // Accept the same state
                return;
            }
            base.BeginSetup(triggerMode);
            // Reset after the base setup, so the first command of a new run never measures travel
            // from the last target of an earlier run.
            this.lastPosition = double.PositiveInfinity;
        }

        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            // A wrong state is reported to the user and returns null, whereas the AOTF executer
            // throws.
            if (!IsStateOkForCreateTask)
            {
                var msg = "Component must not be called if currentState == " + CurrentState;
                Log.Error(ToString() + "CreateTasks(): " + msg);
                this.Information.AddInformation(UserInformationType.Error, msg);
                return null;
            }

            // Only ApplyParameters is handled here; every other command goes to the base class.
            if (command is HighLevelProtocolApplyParameters)
            {
                return CreateApplyParametersTasks((HighLevelProtocolApplyParameters)command, data);
            }

            return base.CreateTasks(command, data);
        }

        /// <summary>
        ///  Ends setup phase. Called once on all components, if component were enabled in setup and all components were set up
        ///  successfully.
        /// </summary>
        public override bool EndSetup()
        {
            Log.DebugFormat(ToString() + "EndSetup()");

            if (CurrentState == ExecuterState.SetupDone)
            {
                // Accept the same state
                return true;
            }
            return base.EndSetup();
        }

        /// <summary>
        /// Starts execution of script. Called once on all components, when an experiment is started.
        /// </summary>
        public override bool Start(out string description)
        {
            Log.DebugFormat(ToString() + "Start()");

            var start = false;

            description = string.Empty;

            if (CurrentState == ExecuterState.Started)
            {
                // Accept the same state
                return true;
            }

            start = base.Start(out description);
            if (!start)
            {
                return false;
            }

            // Is hardware trigger used?
            if (TriggerMode == ExperimentTriggerMode.Hardware)
            {
                // Saved before the move, so Stop can return the drive here.
                this.PositionBeforeExperiment = MtbPiezoFocus.Position;

                // If the move to neutral fails, Start returns false.
                start = MtbPiezoFocus.SetPosition(MtbPiezoFocus.NeutralPosition);
                if (!start)
                {
                    var msg = "failed to move piezo focus to neutral position!";
                    this.Information.AddInformation(UserInformationType.Error, msg);
                    Log.Error("Start(): " + msg);
                }
            }
            else
            {
                var msg = "Only hardware trigger is supported!";
                this.Information.AddInformation(UserInformationType.Error, msg);
                Log.Error("Start(): " + msg);
            }

            return start;
        }

        public override bool ExecuteFastMessage(string dataKey, string data)
        {
           // Adds nothing of its own: every fast message goes to the base class.
           return base.ExecuteFastMessage(dataKey, data);
        }

        /// <summary>
        /// Only parks the drive at NeutralPosition and does not call the base implementation; it
        /// returns false if that move fails.
        /// </summary>
        public override bool PauseRingbufferMode(ExperimentStateData experimentState)
        {
            Log.DebugFormat(ToString() + "PauseRingbufferMode()");

            // Move to neutral position
            if (!MtbPiezoFocus.SetPosition(MtbPiezoFocus.NeutralPosition))
            {
                Log.ErrorFormat(ToString() + "PauseRingbufferMode(): Failed to move to neutral position!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops execution of script. Called once on all components, after an experiment is ended.
        /// </summary>
        public override bool Stop()
        {
            Log.DebugFormat(ToString() + "Stop()");

            if (CurrentState == ExecuterState.Stopped)
            {
                // Accept the same state
                return true;
            }

            // Failing to restore the position is only a warning; the base stop still runs and its
            // result is returned.
            if (TriggerMode == ExperimentTriggerMode.Hardware && !MtbPiezoFocus.SetPosition(this.PositionBeforeExperiment))
            {
                var msg = string.Format("Failed to move piezo focus back to position '{0:F2}'.", this.PositionBeforeExperiment);
                Log.Warn("Stop(): " + msg);
                this.Information.AddInformation(UserInformationType.Warning, msg);
            }

            return base.Stop();
        }

        /// <summary>
        /// Returns null with a user message when parameters or experiment state are missing, the
        /// trigger mode is not Hardware, the target is out of range, or the travel time cannot be
        /// computed. It returns null with no message when there is no Position parameter, or when
        /// the template is missing or fails.
        /// </summary>
        protected LowLevelProtocolTaskList CreateApplyParametersTasks(HighLevelProtocolApplyParameters command, params object[] data)
        {
            LowLevelProtocolTaskList protocol = null;

            // Parameters?
            if (command.Parameters == null)
            {
                var msg = "Parameters of HighLevelProtocolApplyParameters must not be null.";
                this.Information.AddInformation(UserInformationType.Warning, msg);
                return (null);
            }

            // Experiment state?
            if (command.ExperimentState == null)
            {
                var msg = "ExperimentState of HighLevelProtocolApplyParameters must not be null.";
                this.Information.AddInformation(UserInformationType.Warning, msg);
                return (null);
            }

            // Hardware trigger mode
            if (TriggerMode == ExperimentTriggerMode.Hardware)
            {
                // Extract information to create virtual device parameters
                Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(command.Parameters), command.ExperimentState));

                var positionParameter = command.Parameters.Find("Position");
                if (positionParameter != null)
                {
                    // Seed values passed by ref to the conversions below; whatever those leave in
                    // them is written into the template.
                    var recoveryTime = 70d;
                    var voltage = 5d;
                    var currentPosition = 0d;
                    // Position is an offset from NeutralPosition: with neutral 50 and Position -5,
                    // the target is 45.
                    var newPosition = MtbPiezoFocus.NeutralPosition + positionParameter.ToDoubleValue();

                    // First position?
                    if (double.IsInfinity(this.lastPosition))
                    {
                        // Set current position to the farthest border.
                        var gapToLowerBoarder = newPosition - MtbPiezoFocus.Configuration.MinPosition;
                        // Example: with MinPosition 0, MaxPosition 100 and target 30, the lower
                        // gap of 30 is not larger than the upper gap of 70, so the start is taken
                        // as 100 and the travel time covers the longer way.
                        var gapToUpperBoarder = MtbPiezoFocus.Configuration.MaxPosition - newPosition;
                        currentPosition = gapToLowerBoarder > gapToUpperBoarder ? MtbPiezoFocus.Configuration.MinPosition : MtbPiezoFocus.Configuration.MaxPosition;
                    }
                    else
                    {
                        currentPosition = this.lastPosition;
                    }

                    // A false result is reported as the position lying outside the piezo focus
                    // range, and no tasks are built.
                    if (MtbPiezoFocus.GetVoltageFromPosition(MtbPiezoFocus.NeutralPosition + positionParameter.ToDoubleValue(), ref voltage))
                    {
                        // The travel time runs from the previous target, or from the assumed far
                        // border on the first command, to the new target.
                        if (MtbPiezoFocus.GetTravelTime(currentPosition, newPosition, ref recoveryTime))
                        {
                            if (this.ProtocolTemplate != null)
                            {
                                // Example: "ExperimentTriggerMode.Hardware".
                                var templateName = this.TriggerMode.GetType().Name + "." + this.TriggerMode.ToString();
                                var templateParameters = new List<System.Tuple<string, string>>();
                                var templateString = string.Empty;

                                templateParameters.Add(new System.Tuple<string, string>("ComponentId", this.Component.ComponentId));
                                // Both numbers go into the XML as invariant-culture strings, so
                                // the decimal separator does not depend on the current culture.
                                templateParameters.Add(new System.Tuple<string, string>("RecoveryTime", PropertyConverter.GetInvariantStringFromDouble(recoveryTime)));
                                templateParameters.Add(new System.Tuple<string, string>("Voltage", PropertyConverter.GetInvariantStringFromDouble(voltage, 4)));

                                if (this.ProtocolTemplate.GetTemplate(templateName, templateParameters, out templateString))
                                {
                                    protocol = new LowLevelProtocolTaskList();
                                    protocol.LoadFromXmlString(templateString);
                                }

                                // Updated whenever a template provider exists, even if GetTemplate
                                // failed, so the next travel time starts from this target.
                                this.lastPosition = newPosition;
                            }
                        }
                        else
                        {
                            var msg = "Failed to calculate travel time for start position \"" + currentPosition.ToString("F3") + "\" and end position \"" + newPosition.ToString("F3") + "!";
                            Log.Error(ToString() + "CreateTasks(): " + msg);
                            this.Information.AddInformation(UserInformationType.Error, msg);                            
                        }
                    }
                    else
                    {
                        var msg = "Position " + positionParameter.ToDoubleValue() + " is out of piezo focus range!";
                        Log.Error(ToString() + "CreateTasks(): " + msg);
                        this.Information.AddInformation(UserInformationType.Error, msg);
                    }
                }
            }
            else
            {
                var msg = "Only hardware trigger mode is supported!";
                Log.Error(ToString() + "CreateTasks(): " + msg);
                this.Information.AddInformation(UserInformationType.Error, msg);
            }

            return (protocol);
        }
    }
}
