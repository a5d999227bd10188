/*
 * Turns the parameter commands for the MDS controller into low-level task lists, drawing on a
 * template file loaded once when the executer is built. When triggering is hardware-driven and a
 * command asks for triggering, CreateTasks records its parameters and reads the IsBlanked value.
 * It fills the template's keys from that value and parses the result into a task list. Every other
 * case goes to the base executer. BeginSetup, EndSetup, Start and Stop return early if the
 * executer is already in the target state. Start and Stop also force blanking on the controller
 * when running under hardware triggering.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// This class creates the low level protocol for MDS.
    /// </summary>
    [LowLevelProtocolExecuter(typeof(MtbMDSController))]
    public class MtbMDSControllerLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
    {
        #region Member

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbMDSControllerLowLevelProtocolExecuter));

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the low level protocol executer
        /// </summary>
        /// <param name="component">The component.</param>
        public MtbMDSControllerLowLevelProtocolExecuter(IHardwareComponent component)
            : base(component)
        {
            // The template is loaded once per executer; if it is null, hardware-triggered
            // CreateTasks calls record their parameters and then return null.
            this.ProtocolTemplate = GetTemplateFromFile("AOTF.xml", this.Component);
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
        /// Gets the MDS controller component
        /// </summary>
        private MtbMDSController MDSController
        {
            get
            {
                return this.Component as MtbMDSController;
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

            // A second BeginSetup while already in setup is ignored, so the base setup never runs
            // twice.
            if (CurrentState == ExecuterState.BeginSetup)
            {
                return;
            }

            base.BeginSetup(triggerMode);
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
                log.Error(this.ToString() + "CreateTasks(): Component must not be called if currentState == " + this.CurrentState.ToString());
                // Tasks can only be created while the base state allows it, and any later call
                // throws instead of quietly returning null.
                throw new NotSupportedException();
            }

            LowLevelProtocolTaskList taskList = null;

            // Ring-buffer pause and resume commands and interaction markers are handled entirely
            // by the base executer.
            if (command is HighLevelProtocolPauseRingbufferMode || command is HighLevelProtocolResumeRingbufferMode || command is HighLevelProtocolInteractionMarker)
            {
                return base.CreateTasks(command, data);
            }

            // *****
            // Only HighLevelProtocolApplyParameters are handled. Some states of HighLevelProtocolApplyParameters are 
            // handled by base class.
            // ****
            var applyParameters = command as HighLevelProtocolApplyParameters;
            // Any other command type that is not an apply-parameters command produces no tasks.
            if (applyParameters == null)
            {
                return null;
            }

            ParameterCollection hlCommandParams = applyParameters.Parameters;
            if (hlCommandParams == null)
            {
                return null;
            }

            if (command.ExperimentState == null)
            {
                return null;
            }

            // If UseTrigger is false, the corresponding component should be set in the Idle-Mode, 
            // therefore the TriggerMode is set to "SoftwareTrigger".
            ExperimentTriggerMode localTriggerMode = (applyParameters.UseTrigger) ? this.TriggerMode : ExperimentTriggerMode.Software;

            // With UseTrigger false the command always takes the default branch. For example, an
            // executer set up for HardwareTrigger that receives UseTrigger false is handled as
            // SoftwareTrigger by the base executer.
            switch (localTriggerMode)
            {
                case ExperimentTriggerMode.Hardware:
                    {
                        // The parameters are recorded before the template is checked, so the entry
                        // stays in the list even when no task list can be built.
                        this.Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(hlCommandParams), command.ExperimentState));

                        if (this.ProtocolTemplate == null)
                        {
                            return null;
                        }

                        bool isBlanked = true;
                        string portKey = string.Empty;

                        // Fails when the command carries no IsBlanked parameter; the break then
                        // leaves taskList null, which is logged as an error below.
                        if (!this.FindControllerParameters(hlCommandParams, out isBlanked, out portKey))
                        {
                            break;
                        }

                        // Now create Template LLP with data values.  

                        // Step 1: replace KEY-values
                        List<Tuple<string, string>> replaceKeyList = new List<Tuple<string, string>>();
                        replaceKeyList.Add(new Tuple<string, string>("ComponentId", this.Component.ComponentId));
                        // The blanked flag is inverted for the output: IsBlanked true gives
                        // DOutValue "False" and DOutName "low", and IsBlanked false gives "True"
                        // and "high".
                        replaceKeyList.Add(new Tuple<string, string>("DOutValue", (isBlanked) ? "False" : "True"));
                        replaceKeyList.Add(new Tuple<string, string>("DOutName", (isBlanked) ? "low" : "high"));
                        replaceKeyList.Add(new Tuple<string, string>("PortKey", portKey));

                        // Step 2: Get template as string.
                        string triggerName = this.TriggerMode.GetType().Name + "_AOTF." + this.TriggerMode.ToString();
                        string tmpTemplate;
                        // In this branch TriggerMode is HardwareTrigger, so the template name is
                        // "ExperimentTriggerMode_AOTF.HardwareTrigger". If GetTemplate fails,
                        // taskList stays null.
                        if (this.ProtocolTemplate.GetTemplate(triggerName, replaceKeyList, out tmpTemplate))
                        {
                            taskList = new LowLevelProtocolTaskList();
                            taskList.LoadFromXmlString(tmpTemplate);
                        }
                        break;
                    }

                default:
                    // Software triggering, other trigger modes and untriggered commands are all
                    // left to the base executer.
                    return base.CreateTasks(command, data);
            }

            // Only the hardware-trigger branch can reach this point, so an error is logged when it
            // produced no list, whether the parameter lookup, the template lookup or the parse
            // step failed.
            if (taskList == null)
            {
                log.Error(this.ToString() + "CreateTasks(): Unable to create task list!");
            }
            return taskList;
        }

        /// <summary>
        /// Ends the setup.
        /// </summary>
        /// <returns>True on success, false on error.</returns>
        public override bool EndSetup()
        {
            log.DebugFormat(this.ToString() + "EndSetup()");

            // Returns true at once if setup is already done, so a repeated EndSetup does not reach
            // the base executer.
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

            // A repeated Start returns true with an empty description and does not start the base
            // again.
            if (CurrentState == ExecuterState.Started)
            {
                return true;
            }

            // The base start must succeed before blanking is forced; if it fails, its description
            // is passed back unchanged.
            if (!base.Start(out description))
            {
                return false;
            }

            if (TriggerMode == ExperimentTriggerMode.Hardware)
            {
                // Needed after pause or resume mode.
                this.MDSController.ForceBlanking();
            }

            return true;
        }

        /// <summary>
        /// Executes the fast message.
        /// </summary>
        /// <param name="dataKey">Key for the data value in fastmessage list in LowlevelProtocolDescription.</param>
        /// <param name="data">Additional data needed to add the command.</param>
        /// <returns>True on success, false on error.</returns>
        public override bool ExecuteFastMessage(string dataKey, string data)
        {
            return base.ExecuteFastMessage(dataKey, data);
        }

        /// <summary>
        /// Stop the execution on the microscope hardware (reset components to idle state).
        /// </summary>
        /// <returns>True on success, false on error.</returns>
        public override bool Stop()
        {
            log.DebugFormat(this.ToString() + "Stop()");

            // Prevent protocol from being executed multiple times.
            if (CurrentState == ExecuterState.Stopped)
            {
                return true;
            }

            // Blanking is forced before the base executer stops, while TriggerMode still holds the
            // value from setup.
            if (TriggerMode == ExperimentTriggerMode.Hardware)
            {
                // Needed after pause or resume mode.
                this.MDSController.ForceBlanking();
            }

            return base.Stop();
        }

        #endregion ILowLevelProtocolExecuter Members

        #region methods

        /// <summary>
        /// Finds the MDS specific parameters that are used in the template as a replace.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="isBlanked">if set to <c>true</c> then the state is blanked otherwise false.</param>
        /// <param name="portKey">The port key.</param>
        /// <returns>True if the information is found.</returns>
        private bool FindControllerParameters(ParameterCollection parameters, out bool isBlanked, out string portKey)
        {
            // The out values are set first, so the caller gets false and an empty key when the
            // parameter is missing.
            isBlanked = false;
            portKey = string.Empty;

            Parameter isBlankedParam = parameters.Find("IsBlanked");

            if (isBlankedParam == null)
            {
                return false;
            }

            // The parameter's value is read as a boolean, with false passed as the fallback.
            isBlanked = isBlankedParam.ToBooleanValue(false);

            // The port key is the same fixed name whatever parameters are supplied.
            portKey = "Digital Out 13";

            return true;
        }
        #endregion methods
    } // MtbMDSControllerLowLevelProtocolExecuter

} // Zenlelio.Micro.LM.AcquisitionEngine
