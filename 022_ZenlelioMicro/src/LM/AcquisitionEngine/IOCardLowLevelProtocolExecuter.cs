/*
 * Turns apply-parameters commands for the digital I/O card into tasks when running without
 * hardware triggers. Each generic port parameter becomes one analog-out task, all digital outputs
 * are switched together in one multi-output task, and one wait task covers the longest configured
 * delay. The lifecycle overrides (BeginSetup, EndSetup, Start, Stop) return early when the
 * executer is already in the target state and otherwise defer to the base class. Every
 * apply-parameters command handled in NoTrigger mode also appends its parameters to the shared
 * Parameters list. Any other trigger mode goes to the base implementation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static Zenlelio.Micro.Devices.MtbRt.IOCard;
using Zenlelio.Micro.Components.MtbRt;
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Executor for the IOCard component.
    /// </summary>
    [LowLevelProtocolExecuter(typeof(IOCard))]
    public class IOCardLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
    {
        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(IOCardLowLevelProtocolExecuter));

        ///<summary>
        /// Initializes a new instance of <see cref="T:Zenlelio.Micro.LM.AcquisitionEngine.IOCardLowLevelProtocolExecuter"/>.
        ///</summary><param name="component">The component the executer is responsible for.</param>
        public IOCardLowLevelProtocolExecuter(IHardwareComponent component)
            : base(component)
        {
        }

        /// <summary>
        /// Gets the protocol template.
        /// </summary>
        /// <returns>The protocol template.</returns>
        protected TemplateProvider ProtocolTemplate { get; private set; }

        /// <summary>
        /// Gets the IOCard.
        /// </summary>
        private IOCard IOCard
        {
            // Yields null when the component passed to the constructor is not an IOCard, and the
            // apply-parameters path uses it without a null check.
            get { return Component as IOCard; }
        }

        /// <summary>
        /// Prepares the component for the following action.
        /// </summary>
        public override void BeginSetup(ExperimentTriggerMode triggerMode)
        {
            log.DebugFormat("{0}BeginSetup( triggerMode:{1} )", ToString(), triggerMode);
            // A repeated BeginSetup is ignored, so the base setup is not rerun while already in
            // this state.
            if (CurrentState == ExecuterState.BeginSetup)
                return;

            base.BeginSetup(triggerMode);
        }

        /// <summary>
        /// Returns a list of tasks for the given command
        /// </summary>
        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            // In the wrong state this returns null instead of throwing, and the message also goes
            // to the user-facing information list.
            if (IsStateOkForCreateTask == false)
            {
                string errorMessage = "Component must not be called if currentState == " + CurrentState.ToString();
                log.Error(ToString() + "CreateTasks(): " + errorMessage);
                Information.AddInformation(UserInformationType.Error, errorMessage);
                return null;
            }

            // Ring-buffer pause/resume and interaction markers have no card-specific handling and
            // go straight to the base.
            if (command is HighLevelProtocolPauseRingbufferMode || command is HighLevelProtocolResumeRingbufferMode || command is HighLevelProtocolInteractionMarker)
                return base.CreateTasks(command, data);

            if (command is HighLevelProtocolApplyParameters)
                return CreateTasksForApplyParametersCommand(command as HighLevelProtocolApplyParameters, data);

            return base.CreateTasks(command, data);
        }

        /// <summary>
        /// Releases the component from preparation for following action.
        /// </summary>
        public override bool EndSetup()
        {
            log.DebugFormat("{0}EndSetup()", ToString());
            // Already set up counts as success without calling the base again.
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
            bool returnValue = false;
            description = string.Empty;

            // Already started counts as success, and description stays empty.
            if (CurrentState == ExecuterState.Started)
                return true;

            returnValue = base.Start(out description);
            if (returnValue == false)
                return false;

            return returnValue;
        }

        /// <summary>
        /// Executes the fast message.
        /// </summary>
        /// <param name="dataKey">The data key.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public override bool ExecuteFastMessage(string dataKey, string data)
        {
            return base.ExecuteFastMessage(dataKey, data);
        }

        /// <summary>
        /// Stops the current mode.
        /// </summary>
        /// <returns>true in case of success else false</returns>
        public override bool Stop()
        {
            log.DebugFormat("{0}Stop()", ToString());
            // Already stopped counts as success without calling the base again.
            if (CurrentState == ExecuterState.Stopped)
                return true;

            return base.Stop();
        }

        #region helpers

        /// <summary>
        /// Creates the task if the command is a ApplyParameters command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>The correct Tasklist</returns>
        private LowLevelProtocolTaskList CreateTasksForApplyParametersCommand(HighLevelProtocolApplyParameters command, params object[] data)
        {
            // Each guard below adds a warning and returns null, so the command produces no tasks.
            if (command == null)
            {
                Information.AddInformation(UserInformationType.Warning, "Invalid command type.");
                return null;
            }

            ParameterCollection parameterCollection = command.Parameters;
            if (parameterCollection == null)
            {
                Information.AddInformation(UserInformationType.Warning, "Parameters are null");
                return null;
            }

            if (command.ExperimentState == null)
            {
                Information.AddInformation(UserInformationType.Warning, "ExperimentState is null");
                return null;
            }

            // The list collects the analog-out tasks first, then at most one multi-output task and
            // one wait task, in that order.
            LowLevelProtocolTaskList taskList = new LowLevelProtocolTaskList("Set generic IO channels", Component.ComponentId);

            // find out whether the command should be realized with or without triggers
            ExperimentTriggerMode triggerMode = command.UseTrigger ? this.TriggerMode : ExperimentTriggerMode.NoTrigger;

            // A command with UseTrigger false resolves to NoTrigger and is built here. Triggered
            // commands are built here only while the executer's TriggerMode is NoTrigger.
            switch (triggerMode)
            {
                case ExperimentTriggerMode.NoTrigger:
                    {
                        // we use a hardware component via direct invocation
                        IOPortManager.Instance.AutoInitialize();

                        // Recorded before any port is examined, so the entry is kept even when the
                        // command produces no tasks.
                        this.Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(parameterCollection), command.ExperimentState));

                        // first we check all data to see if there are digital out commands with delays to we may need to insert a wait command 
                        Dictionary<string, DigitalOutTriggerData> digitalOutMap = new Dictionary<string,DigitalOutTriggerData>();
                        // A parameter name that maps to no port is skipped. One parameter can both
                        // add an analog-out task and register a digital output, because the two
                        // checks are independent.
                        foreach (Parameter param in parameterCollection)
                        {
                            IOCard.IOPortData ioData = IOCard.GetPortDataFromParameterName(param.Name);
                            if (ioData != null && ioData.Port != null)
                            {
                                if (ioData.Port.PortType == IOPortType.Generic)
                                {
                                    // Example: a generic port with key P and parameter value 2.5
                                    // yields a task named Set generic "P" to "2.5" that writes 2.5
                                    // to P.
                                    double value = param.ToDoubleValue();
                                    string taskName = string.Format("Set generic \"{0}\" to \"{1}\"", ioData.Port.PortKey, value);
                                    taskList.CreateNewTask(taskName, LowLevelProtocolTask.LowLevelProtocolTaskType.StartAction, 
                                        LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.High, 
                                        LowLevelProtocolTask.LowLevelProtocolTaskBinding.Strong,
                                        new LowLevelProtocolAOutCommand(this.Component.ComponentId, taskName, ioData.Port.PortKey, value));
                                }
                                IOCard.DigitalOutPortData doData = ioData as IOCard.DigitalOutPortData;
                                // Only the first parameter that maps to a given digital port key
                                // is used. Later ones for the same key are ignored, which also
                                // keeps Dictionary.Add from throwing on a duplicate key.
                                if (doData != null && doData.Port != null && !digitalOutMap.ContainsKey(doData.Port.PortKey))
                                {
                                    // Mode and delay are looked up by name in the same command, so
                                    // a digital port whose mode parameter is absent from this
                                    // command is not switched at all.
                                    Parameter modeParameter = parameterCollection.Find(doData.ModeParameter.Name);
                                    Parameter delayParameter = parameterCollection.Find(doData.DelayParameter.Name);
                                    if (modeParameter != null)
                                    {
                                        // An unreadable mode string falls back to Persistant.
                                        PortMode mode = modeParameter.Value.GetEnumFromString<PortMode>(PortMode.Persistant);
                                        switch (mode)
                                        {
                                            // Pulse ports are logged and never added to the map,
                                            // so they get no output and no wait.
                                            case PortMode.Pulse:
                                                log.Error("IOCard: pulses are currently not supported!");
                                                break;

                                            default:
                                                // A missing delay parameter counts as zero, which
                                                // adds no wait.
                                                double delay = delayParameter == null ? 0 : delayParameter.ToDoubleValue();
                                                digitalOutMap.Add(doData.Port.PortKey, new DigitalOutTriggerData(doData.Port.PortKey, mode, delay));
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        if (digitalOutMap.Count > 0)
                        {
                            // digitalOutMap already contains all necessary digital out channels, now we need to prepare the data to fire those channels in a command and a wait command
                            // with the maximum delay, if any
                            double maxDelay = 0;

                            // The two port lists are passed as the two lists of the multi-output
                            // command: Persistant ports go in the first, Inverted ports in the
                            // second.
                            List<string> digOut0Ports = new List<string>();
                            List<string> digOut1Ports = new List<string>();
                            List<DigitalOutTriggerData> pulsePorts = new List<DigitalOutTriggerData>();

                            foreach (KeyValuePair<string, DigitalOutTriggerData> item in digitalOutMap)
                            {
                                switch (item.Value.Mode)
                                {
                                    case PortMode.Persistant:
                                        digOut0Ports.Add(item.Value.PortKey);
                                        // Example: a Persistant port with delay 5 and an Inverted
                                        // port with delay 12 give maxDelay 12, so one wait of 12
                                        // follows the combined output task.
                                        if (item.Value.Delay > maxDelay)
                                            maxDelay = item.Value.Delay;
                                        break;

                                    case PortMode.Inverted:
                                        digOut1Ports.Add(item.Value.PortKey);
                                        if (item.Value.Delay > maxDelay)
                                            maxDelay = item.Value.Delay;
                                        break;

                                    case PortMode.Pulse:
                                        pulsePorts.Add(item.Value);
                                        digOut0Ports.Add(item.Value.PortKey);
                                        break;
                                }
                            }

                            // All collected ports are switched by a single task, so they change
                            // together rather than one by one.
                            if (digOut0Ports.Count > 0 || digOut1Ports.Count > 0)
                            {
                                taskList.CreateNewTask("Set generic digital out channels", LowLevelProtocolTask.LowLevelProtocolTaskType.StartAction, 
                                    LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.High,
                                    LowLevelProtocolTask.LowLevelProtocolTaskBinding.Strong,
                                    new LowLevelProtocolMultiDOutCommand(this.Component.ComponentId, string.Format("set generic digital channels"), digOut0Ports, digOut1Ports));
                            }

                            // A zero maxDelay adds no wait task. Otherwise the wait is named with
                            // two decimals, for example "wait 12.00 ms after generic digital
                            // channels".
                            if (maxDelay > 0)
                            {
                                taskList.CreateNewTask("Set generic digital out channels", LowLevelProtocolTask.LowLevelProtocolTaskType.WaitUntilActionHasFinished,
                                    LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.Normal,
                                    LowLevelProtocolTask.LowLevelProtocolTaskBinding.Strong,
                                    new LowLevelProtocolWaitCommand(this.Component.ComponentId, string.Format("wait {0:F2} ms after generic digital channels", maxDelay), true, maxDelay));
                            }
                        }
                    }
                    break;

                default:
                    return base.CreateTasks(command, data);
            }
            // An empty list becomes null, so a command that touched no ports yields no task list
            // rather than an empty one.
            if (taskList.Tasks.Count < 1)
                taskList = null;

            return taskList;
        }

        #endregion
    }

    /// <summary>
    /// A class to help sorting out the delay times for different digital outputs of the IOCard in NoTrigger trigger mode.
    /// </summary>
    public class DigitalOutTriggerData : IComparable<DigitalOutTriggerData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalOutTriggerData"/> class.
        /// </summary>
        /// <param name="portKey">The port key.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="delay">The delay.</param>
        public DigitalOutTriggerData(string portKey, PortMode mode, double delay)
        {
            // The values are fixed here, since the properties have private setters.
            this.PortKey = portKey;
            this.Mode = mode;
            this.Delay = delay;
        }

        /// <summary>
        /// Gets the port key.
        /// </summary>
        public string PortKey { get; private set; }

        /// <summary>
        /// Gets the delay.
        /// </summary>
        public double Delay { get; private set; }

        /// <summary>
        /// Gets the mode.
        /// </summary>
        public PortMode Mode { get; private set; }

        #region IComparable<DigitalOutTriggerData> Members

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes obj in the sort order. Zero This instance occurs in the same position in the sort order as obj. Greater than zero This instance follows obj in the sort order.
        /// </returns>
        public int CompareTo(DigitalOutTriggerData obj)
        {
            // Orders by delay only, ascending, so two ports with equal delays compare as equal
            // whatever their mode or key. A null argument throws NullReferenceException.
            return this.Delay.CompareTo(obj.Delay);
        }

        #endregion
    }
}
