/*
 * Drives a shutter through a digital output port during hardware-triggered runs. Each triggered
 * parameter set becomes a task list: the shutter's XML template is filled with the component id,
 * the output level and the port key, then deserialized. The port follows the light path the
 * shutter is mounted in, reflected when the reflected node has a predecessor and transmitted
 * otherwise. The constructor drives the port to the closed level, and Start and Stop close the
 * shutter through the device.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using System;
    using System.Collections.Generic;
    using Zenlelio.Micro.Components.Mtb;
    using Zenlelio.Micro.Components.RTServer;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Hardware;
    using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
    using Zenlelio.Micro.Reflection;

    [LowLevelProtocolExecuter(typeof(MtbShutter))]
    public class MtbShutterLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
    {
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(MtbShutterLowLevelProtocolExecuter));

        public const string PortKeyTL = "TL Shutter";
        public const string PortKeyRL = "RL Shutter";
        
        /// <summary>
        /// Output polarity: true means a high level opens the shutter, so the closed state is
        /// written as false. Every level calculation below goes through this flag.
        /// </summary>
        private bool openIfHigh = true;

        /// <summary>
        /// The template is loaded once here and reused by CreateTasks. When an IOCard component
        /// exists and the template knows this shutter, the matching port is driven to the closed
        /// level at once. A shutter on neither light path, or a port that is not found, is left
        /// untouched.
        /// </summary>
        public MtbShutterLowLevelProtocolExecuter(HardwareComponent component) : base(component)
        {
            ProtocolTemplate = GetTemplateFromFile("Shutter.xml", Component);

            if (HardwareManager.Instance.ContainsHardwareComponent("IOCard")             
                && this.Component is MtbShutter
                && ProtocolTemplate != null 
                && ProtocolTemplate.TemplateNames.Contains(MtbShutterLowLevelProtocolValidator.GetTemplateName(Shutter.Configuration.UniqueName)))
            {
                // Check predecessor of upper and lower light path nodes (will be set, when shutter is plugged)
                if (Shutter.Component.ReflectedLightPathNode.Predecessor != null || Shutter.Component.TransmittedLightPathNode.Predecessor != null)
                {
                    // Reflected wins when both nodes have a predecessor, the same rule CreateTasks
                    // uses, so the constructor and the tasks address the same port.
                    bool isReflected = Shutter.Component.ReflectedLightPathNode.Predecessor != null ? true : false;
                    string portKey = isReflected ? PortKeyRL : PortKeyTL;
                    IDigitalOutPort ioPort = IOPortManager.Instance.GetDigitalOutPort(portKey);
                    if (ioPort != null)
                    {
                        // Ensure shutter is closed
                        ioPort.Value = !openIfHigh;
                    }
                }
            }
        }

        protected TemplateProvider ProtocolTemplate { get; private set; }

        /// <summary>
        /// A typed proxy from Component.
        /// </summary>
        private MtbShutter Shutter
        {
            get { return this.Component as MtbShutter; }
        }

        public override void BeginSetup(ExperimentTriggerMode triggerMode)
        {
            Log.DebugFormat(ToString() + "BeginSetup( triggerMode:{0} )", triggerMode);

            if (CurrentState == ExecuterState.BeginSetup)
            {
                return;
            }

            base.BeginSetup(triggerMode);
        }

        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            if (!IsStateOkForCreateTask)
            {
                Log.Error(this.ToString() + "CreateTasks(): Component must not be called if currentState == " + CurrentState.ToString());
                throw new NotSupportedException();
            }

            LowLevelProtocolTaskList taskList = null;

            if ((command is HighLevelProtocolPauseRingbufferMode) || (command is HighLevelProtocolResumeRingbufferMode) || (command is HighLevelProtocolInteractionMarker))
            {
                return base.CreateTasks(command, data);
            }

            var cmd = command as HighLevelProtocolApplyParameters;
            if (cmd == null)
            {
                return null;
            }

            ParameterCollection pc = cmd.Parameters;

            if (pc == null)
            {
                return null;
            }

            if (command.ExperimentState == null)
            {
                return null;
            }

            // The branch depends only on the setup's trigger mode, not on the command's UseTrigger
            // flag. In low-level protocol mode the parameters are recorded before any check, so
            // they are kept even when no task list results.
            switch (TriggerMode)
            {
                case ExperimentTriggerMode.LowLevelProtocol:
                    this.Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(pc), command.ExperimentState));

                    if (ProtocolTemplate == null)
                    {
                        return null;
                    }

                    // A missing template or a missing IsClosed parameter yields no tasks; only the
                    // missing parameter is logged as a warning.
                    Parameter parameter = pc.Find("IsClosed");
                    if (parameter == null)
                    {
                        Log.WarnFormat(this.ToString() + "CreateTasks(): No 'IsClosed' parameter found");
                        return null;
                    }

                    // Check which port should be used
                    bool isReflected = Shutter.Component.ReflectedLightPathNode.Predecessor != null ? true : false;
                    bool closed = parameter.ToBooleanValue(true);
                    // close holds the output level, not the shutter state. With openIfHigh true, a
                    // closed request gives close false, so DOutValue is "False" and DOutName
                    // "low", the same level the constructor writes. An open request gives "True"
                    // and "high".
                    bool close = openIfHigh ? !closed : closed;

                    // Create substitutions
                    List<Tuple<string, string>> substitutions = new List<Tuple<string, string>>
                    {
                        new Tuple<string, string>("ComponentId", Component.ComponentId),
                        new Tuple<string, string>("DOutValue", close == true ? "True" : "False"),
                        new Tuple<string, string>("DOutName", close == true ? "high" : "low"),
                        new Tuple<string, string>("PortKey", isReflected == true ? PortKeyRL : PortKeyTL)
                    };

                    // Get template
                    string result;
                    // The template name comes from the validator's mapping, so executer and
                    // validator look up the same template. If no template text is produced, the
                    // task list stays null and the error below is logged.
                    if (ProtocolTemplate.GetTemplate(MtbShutterLowLevelProtocolValidator.GetTemplateName(Shutter.Configuration.UniqueName), substitutions, out result))
                    {
                        // Deserialize
                        taskList = new LowLevelProtocolTaskList();
                        taskList.LoadFromXmlString(result);
                    }
                    break;
                default:
                    return base.CreateTasks(command, data);
            }

            if (taskList == null)
            {
                Log.Error(this.ToString() + "CreateTasks(): Unable to create task list!");
            }

            return taskList;
        }

        public override bool EndSetup()
        {
            Log.DebugFormat(this.ToString() + "EndSetup()");
            if (CurrentState == ExecuterState.SetupDone)
            {
                return true;
            }

            return base.EndSetup();
        }

        /// <summary>
        /// The shutter is closed only after the base start succeeded; a failed base start returns
        /// false and leaves the shutter untouched.
        /// </summary>
        public override bool Start(out string description)
        {
            Log.DebugFormat(this.ToString() + "Start()");
            description = string.Empty;
            if (CurrentState == ExecuterState.Started)
            {
                return true;
            }
            if (!base.Start(out description))
            {
                return false;
            }

            this.Shutter.SetClosed(true);
            return true;
        }

        /// <summary>
        /// The shutter is closed before the base stop; a call in the already stopped state returns
        /// without closing again.
        /// </summary>
        public override bool Stop()
        {
            Log.DebugFormat(this.ToString() + "Stop()");
            if (CurrentState == ExecuterState.Stopped)
            {
                return true;
            }
            this.Shutter.SetClosed(true);
            return base.Stop();
        }
    }
}
