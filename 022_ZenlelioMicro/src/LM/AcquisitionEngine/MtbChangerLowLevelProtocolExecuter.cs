/*
 * Turns apply-parameters commands for a changer into task lists loaded from a template file, and
 * drives the changer's trigger buffer during the run. In NoTrigger mode each command's parameters
 * are appended to Parameters, the target position is checked, and a named template with the
 * component id filled in is parsed into the task list. Start later hands the whole collected
 * parameter list to the changer's trigger buffer, and Stop ends it. Changers whose unique name
 * contains FastBeamPathSwitch take a separate path. Only positions 1 and 2 are accepted, the
 * template variant depends on whether the position is the observation position, and Start and Stop
 * just move the changer to the observation position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;

using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.AcquisitionEngine;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Executor for the MtbChanger MTB component.
    /// </summary>
    [LowLevelProtocolExecuter(typeof(MtbChanger))]
    public class MtbChangerLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbChangerLowLevelProtocolExecuter));

        ///<summary>
        /// Initializes a new instance of <see cref="T:Zenlelio.Micro.LM.AcquisitionEngine.MtbChangerLowLevelProtocolExecuter"/>.
        ///</summary><param name="component">The component the executer is responsible for.</param>
        public MtbChangerLowLevelProtocolExecuter(IHardwareComponent component)
            : base(component)
        {
            // Loaded once per executer. When it is null, CreateTasks in NoTrigger mode returns
            // null for every apply-parameters command.
            ProtocolTemplate = GetTemplateFromFile("Changer.xml", Component);
        }

        /// <summary>
        /// Gets the protocol template maintained in "MicroscopeConfiguration/ProtocolTemplates/Changer.xml".
        /// </summary>
        /// <returns>The protocol template.</returns>
        protected TemplateProvider ProtocolTemplate
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the changer.
        /// </summary>
        private MtbChanger Changer { get { return Component as MtbChanger; } }

        /// <summary>
        /// Prepares the component for the following action.
        /// </summary>
        public override void BeginSetup(ExperimentTriggerMode triggerMode)
        {
            log.DebugFormat("{0}BeginSetup( triggerMode:{1} )", ToString(), triggerMode);
            if (CurrentState == ExecuterState.BeginSetup)
                return;

            base.BeginSetup(triggerMode);
        }

        /// <summary>
        /// Returns a list of tasks for the given command
        /// </summary>
        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            if (IsStateOkForCreateTask == false)
            {
                log.Error(ToString() + "CreateTasks(): Component must not be called if currentState == " + this.CurrentState.ToString());
                // Unlike the I/O card executer, a call in the wrong state throws instead of
                // returning null.
                throw new NotSupportedException();
            }
            LowLevelProtocolTaskList taskList = null;

            if (command is HighLevelProtocolPauseRingbufferMode || command is HighLevelProtocolResumeRingbufferMode || command is HighLevelProtocolInteractionMarker)
                return base.CreateTasks(command, data);

            HighLevelProtocolApplyParameters applyCommand = command as HighLevelProtocolApplyParameters;
            // Other command types return null here, before the logging at the end is reached.
            if (applyCommand == null)
                return null;

            ParameterCollection paramCollection = applyCommand.Parameters;
            if (paramCollection == null)
                return null;

            if (command.ExperimentState == null)
                return null;

            switch (TriggerMode)
            {
                case ExperimentTriggerMode.NoTrigger:
                    {
                        bool success;

                        // Recorded before the template and position checks, so Start's trigger
                        // buffer includes this command even when no task list is built for it.
                        this.Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(paramCollection), command.ExperimentState));
                        if (ProtocolTemplate == null)
                            return null;
                        // success tells whether the parameters resolved to a position, and
                        // position is only trusted when it is true.
                        int position = this.Changer.GetPositionByParameter(new ParameterCollectionGroup(paramCollection), out success);

                        # region adapt noTrigger-template for special changers

                        string templateName;
                        if (this.Changer.Configuration.UniqueName.Contains("FastBeamPathSwitch"))
                        {
                            // Example: if the observation position is 2, position 2 selects the
                            // template FastBeamPathSwitch.Observation and position 1 selects
                            // FastBeamPathSwitch.Bleaching. Positions 0 and 3 are rejected.
                            if (!success || position < 1 || position > 2)
                            {
                                log.ErrorFormat("{0}CreateTasks(): No valid position {1}", ToString(), position);
                                return null;
                            }
                            templateName = MtbChangerLowLevelProtocolValidator.GetTemplateName(this.Changer.Configuration.UniqueName)+((position == Context.Get<BleachingHelper>().ObservationPosition)?".Observation":".Bleaching");
                        }
                        else
                        {
                            // Other changers accept any position from MinPosition to MaxPosition,
                            // both inclusive, and use their unique name as the template name.
                            if (!success || position < this.Changer.Configuration.MinPosition || position > this.Changer.Configuration.MaxPosition)
                            {
                                log.ErrorFormat("{0}CreateTasks(): No valid position {1}", ToString(), position);
                                return null;
                            }
                            templateName = MtbChangerLowLevelProtocolValidator.GetTemplateName(this.Changer.Configuration.UniqueName);
                        }
                        # endregion

                        // The component id, under the key ComponentId, is the only value supplied
                        // to the template.
                        List<Tuple<string, string>> components = new List<Tuple<string, string>>();
                        components.Add(new Tuple<string, string>("ComponentId", Component.ComponentId));
                        string list;
                        // If the template lookup fails, taskList stays null and the error below is
                        // logged.
                        if (ProtocolTemplate.GetTemplate(templateName, components, out list))
                        {
                            taskList = new LowLevelProtocolTaskList();
                            taskList.LoadFromXmlString(list);
                        }
                    }
                    break;

                default:
                    return base.CreateTasks(command, data);
            }

            if (taskList == null)
            {
                log.Error(ToString() + "CreateTasks(): Unable to create task list!");
            }

            return taskList;
        }

        /// <summary>
        /// Releases the component from preparation for following action.
        /// </summary>
        public override bool EndSetup()
        {
            log.DebugFormat("{0}EndSetup()", ToString());
            if (CurrentState == ExecuterState.SetupDone)
                return true;

            return base.EndSetup();
        }

        /// <summary>
        /// Starts the current execution.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns>True in case of success else false.</returns>
        public override bool Start(out string description)
        {
            log.DebugFormat("{0}Start()", ToString());
            description = string.Empty;
            bool returnValue = true;

            // Already started counts as success without calling the base again.
            if (CurrentState == ExecuterState.Started)
                return true;

            if (base.Start(out description) == false)
                return false;
            // Beam-path switches skip the trigger buffer in every trigger mode and are only moved
            // to the observation position.
            if (Changer.Configuration.UniqueName.Contains("FastBeamPathSwitch"))
            {
                Changer.SetPosition((short)Context.Get<BleachingHelper>().ObservationPosition);
                return true;
            }
            // In other trigger modes nothing is started here, and returnValue stays true.
            if (this.TriggerMode == ExperimentTriggerMode.NoTrigger)
            {
                returnValue = Changer.StartTriggerBufferMode(this.Parameters.GetParameterCollectionGroupList());
            }
            return returnValue;
        }

        /// <summary>
        /// Stops the current mode.
        /// </summary>
        /// <returns>true in case of success else false</returns>
        public override bool Stop()
        {
            log.DebugFormat("{0}Stop()", ToString());
            if (CurrentState == ExecuterState.Stopped)
                return true;

            // Stop mirrors Start. The switch returns to the observation position, other changers
            // leave trigger buffer mode only in NoTrigger mode, and the base stop runs in every
            // case.
            if (Changer.Configuration.UniqueName.Contains("FastBeamPathSwitch"))
            {
                Changer.SetPosition((short)Context.Get<BleachingHelper>().ObservationPosition);
            }
            else if (this.TriggerMode == ExperimentTriggerMode.NoTrigger)
            {
                Changer.StopTriggerBufferMode();
            }
            return base.Stop();
        }
    }
}
