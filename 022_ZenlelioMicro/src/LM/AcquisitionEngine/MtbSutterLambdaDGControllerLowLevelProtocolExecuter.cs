/*
 * Drives the DG4 controller through a protocol run. Under hardware triggering, CreateTasks records
 * each apply-parameters command's parameters and builds a task list from the template only when
 * the experiment state changes. Start fills the controller's trigger ring buffer from those
 * entries and from the before-settings of the experiment, its acquisition block and its time
 * series, then starts ring-buffer mode. Pause reads the trigger count to remember the position in
 * the ring buffer and stops the buffer. Resume sets the buffer pointer back to that position and
 * starts it again. Stop ends ring-buffer mode before the base executer stops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;

using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// This class creates the low level protocol for SutterLampbdaDG.
    /// </summary>
    [LowLevelProtocolExecuter(typeof(MtbSutterLambdaDGController))]
    public class MtbSutterLambdaDGControllerLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
    {
        /// <summary>
        /// This name is put into the template's TriggerIn key.
        /// </summary>
        const string TriggerPortName = "DG4 Strobe Colibri Increment";

        #region Member

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbSutterLambdaDGControllerLowLevelProtocolExecuter));

        /// <summary>
        /// Fetched once in the constructor; CreateTasks reads its IsTurboBlankingEnabled flag to
        /// choose the WaitSwitching value.
        /// </summary>
        private MtbSutterLambdaDGControllerLowLevelProtocolValidator validator;

        /// <summary>
        /// The experiment state of the last hardware-triggered command that reached the template
        /// step; it is used to build at most one task list per run of equal states.
        /// </summary>
        private ExperimentStateData lowLevelLastExperimentStateData = null;

        /// <summary>
        /// The ring-buffer index saved by PauseRingbufferMode and restored by ResumeRingbufferMode.
        /// </summary>
        private int ringBufferPositionBeforePaused = 0;
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the low level protocol executer
        /// </summary>
        /// <param name="component">The component.</param>
        public MtbSutterLambdaDGControllerLowLevelProtocolExecuter(IHardwareComponent component)
            : base(component)
        {
            // Loaded once per executer; if it is null, hardware-triggered commands still record
            // their parameters but produce no task list.
            this.ProtocolTemplate = GetTemplateFromFile("SutterLambdaDGController.xml", this.Component);

            this.validator = LowLevelProtocolDispatcher.GetValidator(this.Component) as MtbSutterLambdaDGControllerLowLevelProtocolValidator;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the protocol template.
        /// </summary>
        /// <value>
        /// The protocol template.
        /// </value>
        protected TemplateProvider ProtocolTemplate
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Sutter Lambda DG controller component
        /// </summary>
        private MtbSutterLambdaDGController MtbSutterLambdaDGController
        {
            get
            {
                return this.Component as MtbSutterLambdaDGController;
            }
        }

        #endregion

        #region ILowLevelProtocolExecuter Members

        /// <summary>
        /// Begins the setup protocol with setting up global things.
        /// </summary>
        /// <param name="triggerMode">The status of the experiment.</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolTaskList.Deserialize(System.String)")]
        public override void BeginSetup(ExperimentTriggerMode triggerMode)
        {
            log.DebugFormat(this.ToString() + "BeginSetup( triggerMode:{0} )", triggerMode);

            // A repeated BeginSetup returns before the base setup and before the state reset
            // below.
            if (CurrentState == ExecuterState.BeginSetup)
            {
                return;
            }

            base.BeginSetup(triggerMode);

            // Cleared after the base setup, so the first hardware-triggered command of a new setup
            // always builds a task list.
            this.lowLevelLastExperimentStateData = null;
        }

        /// <summary>
        /// Create protocol tasks for the command.
        /// </summary>
        /// <param name="command">Command to add.</param>
        /// <param name="data">Additional data needed to add the command.</param>
        /// <returns>List of tasks to during acquisition made from command.</returns>        
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolTaskList.Deserialize(System.String)")]
        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            // Check if there is not call after Start().
            if (!this.IsStateOkForCreateTask)
            {
                log.Error(this.ToString() + "CreateTasks(): Component must not be called if currentState == " + this.CurrentState);
                throw new NotSupportedException();
            }

            LowLevelProtocolTaskList taskList = null;
            ParameterCollection hlCommandParams = null;

            // Ring-buffer pause and resume commands and interaction markers are left to the base
            // executer.
            if (command is HighLevelProtocolPauseRingbufferMode || command is HighLevelProtocolResumeRingbufferMode || command is HighLevelProtocolInteractionMarker)
            {
                return base.CreateTasks(command, data);
            }

            if (command is HighLevelProtocolApplyParameters)
            {
                hlCommandParams = (command as HighLevelProtocolApplyParameters).Parameters;
            }

            // Command types other than apply-parameters arrive here with null parameters and so
            // produce no tasks.
            if (hlCommandParams == null)
            {
                return null;
            }

            if (command.ExperimentState == null)
            {
                return null;
            }

            switch (this.TriggerMode)
            {
                case ExperimentTriggerMode.Hardware:
                {
                    // While the setup is in ring-buffer pause mode, the command goes to the base
                    // executer and its parameters are not added to the trigger buffer entries.
                    if (SetupIsInRingBufferPauseMode)
                    {
                        // We don't want new trigger images while the experiment is paused
                        return base.CreateTasks(command, data);
                    }

                    // Filter change action list for sync mode, keep the low level protocol in mind:
                    // keep only the ones where it makes sense according to trigger in chart
                    this.Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(hlCommandParams), command.ExperimentState));

                    // Every command's parameters are recorded, but a task list is built only when
                    // the state differs from the last one. For example, with states A, A, B the
                    // first and third commands get a task list and the second returns null.
                    if (this.lowLevelLastExperimentStateData == null || !this.lowLevelLastExperimentStateData.IsCurrentEqual(command.ExperimentState))
                    {
                        this.lowLevelLastExperimentStateData = command.ExperimentState;

                        if (this.ProtocolTemplate != null)
                        {
                            // Evaluate template file and create new LLP with actual data values.                    
                            string triggerName = this.TriggerMode.GetType().Name + "." + this.TriggerMode.ToString();

                            // Step 1: replace KEY-values
                            List<Tuple<string, string>> replaceKeyList = new List<Tuple<string, string>>();
                            string tmpTemplate = string.Empty;
                            replaceKeyList.Add(new Tuple<string, string>("ComponentId", this.Component.ComponentId));
                            // The WaitSwitching value is "2" when the validator reports turbo
                            // blanking and "3" otherwise; the template name here is
                            // "ExperimentTriggerMode.Hardware".
                            replaceKeyList.Add(new Tuple<string, string>("WaitSwitching", this.validator.IsTurboBlankingEnabled ? "2" : "3"));
                            replaceKeyList.Add(new Tuple<string, string>("TriggerIn", TriggerPortName));

                            // Step 2: Get template as string.
                            if (this.ProtocolTemplate.GetTemplate(triggerName, replaceKeyList, out tmpTemplate))
                            {
                                // The list is built only if the template lookup succeeded, so a
                                // failed lookup also returns null.
                                taskList = new LowLevelProtocolTaskList();
                                taskList.LoadFromXmlString(tmpTemplate);
                            }
                        }
                    }

                    break;
                }

                default:
                    {
                        return base.CreateTasks(command, data);
                    }
            }

            // A null result here is normal for repeated states and is not logged.
            return taskList;
        }
        
        /// <summary>
        /// Ends the setup.
        /// </summary>
        /// <returns>True on success, false on error.</returns>
        public override bool EndSetup()
        {
            log.DebugFormat(this.ToString() + "EndSetup()");

            if (CurrentState == ExecuterState.SetupDone)
            {
                return true;
            }

            return base.EndSetup();
        }

        /// <summary>
        /// Start the execution of the protocol on the microscope hardware.
        /// </summary>
        /// <param name="description">Out: If start is not possible, this contains the error reason.</param>
        /// <returns>True on success, false on error.</returns>
        public override bool Start(out string description)
        {
            log.DebugFormat(this.ToString() + "Start()");

            description = string.Empty;

            // Remind the position in the ring buffer: Setups may be paused multiple times.
            this.ringBufferPositionBeforePaused = 0;

            // The saved position is reset to 0 on every call, including a repeated one. A repeated
            // Start returns false if errors were already reported.
            if (CurrentState == ExecuterState.Started)
            {                
                if (Information.Level == UserInformationType.Error || Information.Level == UserInformationType.FatalError)
                {
                    return false;
                }
                return true;
            }

            // A base start failure is also written to Information as a fatal error before
            // returning.
            if (!base.Start(out description))
            {
                Information.AddInformation(UserInformationType.FatalError, description);
                return false;
            }

            if (TriggerMode == ExperimentTriggerMode.Hardware)
            {
                // The buffer must be filled before ring-buffer mode starts, and either failure
                // stops Start with a fatal error.
                if (!FillTriggerBuffer())
                {
                    description = "Problem with filling the ring buffer.";
                    Information.AddInformation(UserInformationType.FatalError, description);
                    return false;
                }

                if (!this.StartRingBufferMode())
                {
                    description = "Problem with starting the DG4 ring buffer.";
                    Information.AddInformation(UserInformationType.FatalError, description);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stop the execution on the microscope hardware (reset components to idle state).
        /// </summary>
        /// <returns>True on success, false on error.</returns>
        public override bool Stop()
        {
            log.DebugFormat(this.ToString() + "Stop()");
              
            if (CurrentState == ExecuterState.Stopped)
            {
                return true;
            }

            if (TriggerMode == ExperimentTriggerMode.Hardware)
            {                               
                // The ring buffer is stopped before the base executer stops.
                this.StopRingBufferMode();
            }

            return base.Stop();
        }

        public override bool PauseRingbufferMode(ExperimentStateData experimentState)
        {
            if (log.IsDebugEnabled) 
            { 
                log.Debug(this.ToString() + "::PauseRingbufferMode()"); 
            }

            // The base pause always runs first, whatever the trigger mode.
            base.PauseRingbufferMode(experimentState);

            bool ok = true;

            if (this.TriggerMode == ExperimentTriggerMode.Hardware)
            {
                // Remember position in the ring buffer.
                double value = 0.0;
                if (LowLevelProtocolManager.Instance.GetLowLevelProtocolVariableValue("DG4_TriggerCount", out value))
                {
                    // The trigger count is reduced modulo the buffer length to an index. For
                    // example, a count of 37 with a buffer of length 16 gives position 5.
                    this.ringBufferPositionBeforePaused = (int)value % this.MtbSutterLambdaDGController.GetTriggerBufferLength();
                    log.InfoFormat("{0}::PauseRingbufferMode(): triggerCount = {1}; ringbufferlength: {2}; ringBufferPositionBeforePaused = {3}.", this, value, this.MtbSutterLambdaDGController.GetTriggerBufferLength(), this.ringBufferPositionBeforePaused);
                }
                else
                {
                    log.Warn(this.ToString() + "::PauseRingbufferMode(): GetLowLevelProtocolVariableValue() failed!");
                    ok = false;
                }

                // Stop the ring buffer.
                this.StopRingBufferMode();
            }

            // The result is false only when the trigger count could not be read; the ring buffer
            // is stopped in either case.
            return ok;
        }

        public override bool ResumeRingbufferMode(ExperimentStateData experimentState)
        {
            bool ok = true;

            if (log.IsDebugEnabled) 
            { 
                log.Debug(this.ToString() + "ResumeRingbufferMode()"); 
            }

            if (this.TriggerMode == ExperimentTriggerMode.Hardware)
            {                
                // The saved index is cast to byte for the controller call. The pointer must be set
                // before the buffer restarts, and a failure at either step adds a fatal error and
                // returns false.
                if (this.MtbSutterLambdaDGController.SetTriggerBufferPointer((byte)this.ringBufferPositionBeforePaused))
                {
                    if (!this.StartRingBufferMode())
                    {
                        string description = "Problem with restarting the DG4 ring buffer.";
                        Information.AddInformation(UserInformationType.FatalError, description);
                        ok = false;
                    }
                }
                else
                {
                    string description = "Problem with setting trigger buffer pointer of the DG4 ring buffer to position '" + this.ringBufferPositionBeforePaused + "'.";
                    Information.AddInformation(UserInformationType.FatalError, description);
                    ok = false;                    
                }                
            }

            return ok;
        }

        #endregion ILowLevelProtocolExecuter Members

        #region Methods

        /// <summary>
        /// Reads the parameters of the shutter and the filter position 
        /// from the current acquirer block(s) of the configured 
        /// experiments and fills up the trigger buffer.
        /// </summary>
        private bool FillTriggerBuffer()
        {
            // Each value is resolved by precedence: the experiment's before-setting, then the
            // acquisition block's, then the time series' when it is activated. A later source
            // replaces a value only where it has one; for example, a shutter value missing in the
            // block but present in the experiment keeps the experiment's value.
            HardwareExperimentData experimentData = this.Context.Experiment;
            AcquisitionBlockData acquisitionBlock = this.Context.ExperimentBlock as AcquisitionBlockData;

            // Defaults from Experiment:
            Parameter shutterIsClosed = experimentData.BeforeSetting.Find(ComponentIds.SutterLambdaDGShutter, "IsClosed");
            Parameter transmissionFilterPosition = experimentData.BeforeSetting.Find(ComponentIds.SutterLambdaDGTransmissionFilter, "Position");
            Parameter excitationFilterPosition = experimentData.BeforeSetting.Find(ComponentIds.SutterLambdaDGExcitationFilter, "Position");

            // Settings of the acquisition block take precedence:
            shutterIsClosed = acquisitionBlock.BeforeSetting.Find(ComponentIds.SutterLambdaDGShutter, "IsClosed") ?? shutterIsClosed;
            transmissionFilterPosition = acquisitionBlock.BeforeSetting.Find(ComponentIds.SutterLambdaDGTransmissionFilter, "Position") ?? transmissionFilterPosition;
            excitationFilterPosition = acquisitionBlock.BeforeSetting.Find(ComponentIds.SutterLambdaDGExcitationFilter, "Position") ?? excitationFilterPosition;

            // The time-series settings are looked up only when the time series is activated.
            if (acquisitionBlock.TimeSeriesData().IsActivated)
            {
                shutterIsClosed = acquisitionBlock.TimeSeriesData().BeforeSetting.Find(ComponentIds.SutterLambdaDGShutter, "IsClosed") ?? shutterIsClosed;
                transmissionFilterPosition = acquisitionBlock.TimeSeriesData().BeforeSetting.Find(ComponentIds.SutterLambdaDGTransmissionFilter, "Position") ?? transmissionFilterPosition;
                excitationFilterPosition = acquisitionBlock.TimeSeriesData().BeforeSetting.Find(ComponentIds.SutterLambdaDGExcitationFilter, "Position") ?? excitationFilterPosition;
            }

            // The recorded parameter groups from CreateTasks, together with the three resolved
            // values, are passed to the controller, and its result becomes Start's success check.
            return MtbSutterLambdaDGController.FillTriggerBuffer(this.Parameters.GetParameterCollectionGroupList(), shutterIsClosed, transmissionFilterPosition, excitationFilterPosition);
        }

        /// <summary>
        /// Starts the ring buffer mode.
        /// </summary>
        /// <returns>Returns true if the mode could be started, otherwise false.</returns>
        private bool StartRingBufferMode()
        {
            // A failure is logged here, and Start or Resume then report it to the user.
            bool ok = MtbSutterLambdaDGController.StartTriggerBufferMode();

            if (!ok)
            {
                Log.Warn(this.ToString() + "::StartRingBufferMode(): failed to start ring buffer mode");
            }

            return ok;
        }

        /// <summary>
        /// Stops the ring buffer mode.
        /// </summary>
        /// <returns>Returns true if the mode could be stopped, otherwise false.</returns>
        private bool StopRingBufferMode()
        {
            return MtbSutterLambdaDGController.StopTriggerBufferMode(true);
        }

        #endregion ILowLevelProtocolExecuter Methods
    }

} // Zenlelio.Micro.LM.AcquisitionEngine
