/*
 * Turns each laser-line parameter collection into a hardware-triggered task list, and switches the
 * AOTF lines on when a run starts. CreateTasks reads ApplyParameters commands and uses
 * FindLaserLineParameters to map a line to an output port. It then fills an XML template that the
 * constructor loads once. The matching validator must already have run, because its
 * OutputChannelIds, LineStates and LineIntensities feed both the port lookup and the line
 * selection in Start and after a ring-buffer resume. Lifecycle overrides accept a repeated call
 * for the state already reached, and fast messages run on a background thread and are acknowledged
 * over the fast connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Microsoft.Scripting;



using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Components.RTServer;

using Zenlelio.Micro.Devices;

using Zenlelio.Micro.Diagnostics;

using Zenlelio.Micro.Hardware;

using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolExecuter(typeof (MtbMultiChannelAOTF))]
    public class MtbMultiChannelAOTFLowLevelProtocolExecuter :
        LowLevelProtocolExecuterBase
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof (MtbMultiChannelAOTFLowLevelProtocolExecuter));

        public MtbMultiChannelAOTFLowLevelProtocolExecuter(IHardwareComponent component)
            : base(component)
        {
            // When ProtocolTemplate is null, every hardware-mode CreateTasks call returns null.
            ProtocolTemplate = GetTemplateFromFile("AOTF.xml", Component);
        }

        protected TemplateProvider ProtocolTemplate { get; private set; }

        private MtbMultiChannelAOTF AOTF
        {
            // This is an as-cast, so it yields null for any component that is not an
            // MtbMultiChannelAOTF.
            get { return Component as MtbMultiChannelAOTF; }
        }

        public override void BeginSetup(ExperimentTriggerMode triggerMode)
        {
            log.DebugFormat(ToString() + "BeginSetup( triggerMode:{0} )", triggerMode);

            // A repeated BeginSetup in the same phase skips the base call, so the base setup runs
            // once per phase; EndSetup, Start and Stop follow the same pattern.
            if (CurrentState == ExecuterState.BeginSetup)
            {
                // Accept the same state
                return;
            }
            base.BeginSetup(triggerMode);
        }

        /// <summary>
        /// Returns null, not an empty list, for anything it cannot serve: commands other than
        /// ApplyParameters and the three pass-through types, missing parameters or experiment
        /// state, collections that are not a recognisable laser line, and template failures.
        /// </summary>
        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            if (!IsStateOkForCreateTask)
            {
                log.Error(ToString() + "CreateTasks(): Component must not be called if currentState == " + CurrentState);
                // A wrong state throws here, whereas the piezo executer returns null and reports a
                // message.
                throw new NotSupportedException();
            }

            LowLevelProtocolTaskList protocol = null;

            // Becomes false only when the parameters are not a usable laser line; it decides only
            // whether a null result below is logged as an error, so such collections pass
            // silently.
            bool prepareOk = true;

            // Ring-buffer pause and resume and interaction markers need nothing AOTF-specific, so
            // the base class builds their tasks.
            if ((command is HighLevelProtocolPauseRingbufferMode) ||
                (command is HighLevelProtocolResumeRingbufferMode) ||
                (command is HighLevelProtocolInteractionMarker))
            {
                return base.CreateTasks(command, data);
            }


            HighLevelProtocolApplyParameters applyParameters = command as HighLevelProtocolApplyParameters;
            if (applyParameters == null)
            {
                return null;
            }

            ParameterCollection parameters = applyParameters.Parameters;
            if (parameters == null)
            {
                return null;
            }

            if (command.ExperimentState == null)
            {
                return null;
            }

            // Without UseTrigger the command is treated as Slave and goes to the base class,
            // whatever trigger mode the run uses.
            ExperimentTriggerMode triggerMode = applyParameters.UseTrigger ? TriggerMode : ExperimentTriggerMode.Slave;

            switch (triggerMode)
            {
            case ExperimentTriggerMode.Hardware:

                // Extract information to create virtual device parameters
                Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(parameters), command.ExperimentState));

                if (ProtocolTemplate == null)
                {
                    return null;
                }

                bool isEnabled;
                string portKey;
                if (FindLaserLineParameters(parameters, out isEnabled, out portKey))
                {
                    List<Tuple<string, string>> templateParameters = new List<Tuple<string, string>>();
                    templateParameters.Add(new Tuple<string, string>("ComponentId", this.Component.ComponentId));
                    // DOutValue and DOutName carry the same on/off state in two spellings,
                    // True/False and high/low.
                    templateParameters.Add(new Tuple<string, string>("DOutValue", isEnabled ? "True" : "False"));
                    templateParameters.Add(new Tuple<string, string>("DOutName", isEnabled ? "high" : "low"));
                    templateParameters.Add(new Tuple<string, string>("PortKey", portKey));

                    // This case is reached only when TriggerMode is Hardware, so the name comes
                    // out as "ExperimentTriggerMode_LaserLine.Hardware".
                    string templateName = this.TriggerMode.GetType().Name + "_LaserLine." + this.TriggerMode.ToString();
                    string templateString;
                    // If GetTemplate fails, protocol stays null and the error is logged below.
                    if (this.ProtocolTemplate.GetTemplate(templateName, templateParameters, out templateString))
                    {
                        protocol = new LowLevelProtocolTaskList();
                        protocol.LoadFromXmlString(templateString);
                    }
                }
                else
                {
                    prepareOk = false;
                }
                break;

            default:
                return base.CreateTasks(command, data);
            }

            // Logs only when a laser line was recognised but the template produced no task list.
            if (prepareOk && (protocol == null))
            {
                log.Error(ToString() + "CreateTasks(): Unable to create task list!");
            }

            return protocol;
        }

        /// <summary>
        ///  Ends setup phase. Called once on all components, if component were enabled in setup and all components were set up
        ///  successfully.
        /// </summary>
        public override bool EndSetup()
        {
            log.DebugFormat(ToString() + "EndSetup()");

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
            log.DebugFormat(ToString() + "Start()");

            // Assigned before any return, so the out parameter is set on every path, including the
            // early accept.
            description = string.Empty;

            if (CurrentState == ExecuterState.Started)
            {
                // Accept the same state
                return true;
            }
            if (!base.Start(out description))
            {
                return false;
            }
            // In hardware mode all lines are selected once, from the states and intensities the
            // validator merged across tracks; the returned output channels are not used.
            if (TriggerMode == ExperimentTriggerMode.Hardware)
            {
                MtbMultiChannelAOTFLowLevelProtocolValidator validator =
                    LowLevelProtocolDispatcher.GetValidator(Component) as MtbMultiChannelAOTFLowLevelProtocolValidator;
                if (validator == null)
                {
                    // Without the matching validator there are no line states to apply, so the
                    // start fails.
                    return false;
                }

                int[] outputChannels;
                AOTF.Component.SelectLines(validator.LineStates, validator.LineIntensities, "%", out outputChannels);
            }
            return true;
        }

        /// <summary>
        /// Returns true once a known command has been dispatched, not when it has finished. The
        /// work runs asynchronously, and its exceptions fall outside this try block; an exception
        /// there skips that command's acknowledgement.
        /// </summary>
        public override bool ExecuteFastMessage(string dataKey, string data)
        {
            // A null or empty key is rejected even before the state check.
            if (string.IsNullOrEmpty(dataKey))
            {
                return false;
            }
            if (!IsStateOfForFastMessage)
            {
                log.Error(ToString() + "ExecuteFastMessage(): Component must not be called if currentState == " + CurrentState);
                return false;
            }

            try
            {
                switch (dataKey)
                {
                case "ApplyParameters":
                    // The data holds a serialized ParameterCollection. It is applied synchronously
                    // on the worker thread, and then the same data is echoed back as the
                    // acknowledgement.
                    Action applyParametersAction = () =>
                    {
                        ParameterCollection parameters = new ParameterCollection();
                        parameters.LoadFromXmlString(data);

                        ActionManager.Instance.PerformExperimentAction(new ParameterCollectionGroup(parameters), false, ActionManager.Mode.Now);

                        // Acknowledge directly!
                        LowLevelProtocolClient.Instance.SendDataToFastConnection(Component.ComponentId, dataKey, data);
                    };
                    // BeginInvoke queues the lambda on a thread-pool thread and returns at once;
                    // EndInvoke is never called.
                    applyParametersAction.BeginInvoke(null, null);
                    break;

                case "ResumeRingbufferMode":
                    Action resumeRingbufferModeAction = () =>
                    {
                        ExperimentStateData experimentStateData = new ExperimentStateData();
                        experimentStateData.LoadFromXmlString(data);

                        // A failed resume is only logged: the lines are still reselected and the
                        // acknowledgement is still sent.
                        if (!ResumeRingbufferMode(experimentStateData))
                        {
                            log.Error(ToString() + "ExecuteFastMessage(): Problem while resuming from ring buffer pause!");
                        }

                        MtbMultiChannelAOTFLowLevelProtocolValidator validator =
                            LowLevelProtocolDispatcher.GetValidator(Component) as MtbMultiChannelAOTFLowLevelProtocolValidator;
                        if (validator != null)
                        {
                            // The control mode is set back to Normal before the validator's line
                            // states and intensities are applied again.
                            AOTF.Component.SetControlMode(ZENLELIO.MTB.Api.MTBAOTFControlMode.Normal);

                            int[] outputChannels;
                            AOTF.Component.SelectLines(validator.LineStates, validator.LineIntensities, "%", out outputChannels);
                        }
                    };
                    // The acknowledgement is sent after the action, also when it throws.
                    BeginRunAndReply(dataKey, resumeRingbufferModeAction);
                    break;

                // Not a specific fast command
                default:
                    // Any other key goes to the base class, and its result is returned directly.
                    return base.ExecuteFastMessage(dataKey, data);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat(ToString() + "ExecuteFastMessage(): Exception while processing command type '{0}': {1}.", dataKey, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops execution of script. Called once on all components, after an experiment is ended.
        /// </summary>
        public override bool Stop()
        {
            log.DebugFormat(ToString() + "Stop()");

            if (CurrentState == ExecuterState.Stopped)
            {
                // Accept the same state
                return true;
            }
            return base.Stop();
        }

        /// <summary>
        /// Succeeds only when the collection has IsEnabled, its Id matches the pattern, the
        /// validator exists, and the port map has entries for both the AOTF number and the line's
        /// output channel. On failure portKey stays empty, while isEnabled keeps the parameter's
        /// value once that parameter was found.
        /// </summary>
        private bool FindLaserLineParameters(ParameterCollection parameters, out bool isEnabled, out string portKey)
        {
            isEnabled = false;
            portKey = string.Empty;

            Parameter isEnabledParameter = parameters.Find("IsEnabled");
            if (isEnabledParameter == null)
            {
                return false;
            }
            isEnabled = isEnabledParameter.ToBooleanValue(false);

            string name = parameters.Id.Id;
            // Each group matches exactly one digit, so a name such as MTBAOTF1LaserLine12 does not
            // match and the collection is rejected.
            Regex regex = new Regex("^MTBAOTF(\\d)LaserLine(\\d)$");
            Match m = regex.Match(name);
            if (!m.Success)
            {
                return false;
            }
            // Example: MTBAOTF2LaserLine3 gives aotfId "2" and laserLineCount "3"; despite its
            // name, the second group is the 1-based line number.
            string aotfId = m.Result("$1");
            string laserLineCount = m.Result("$2");

            int iAotfId;
            if (!int.TryParse(aotfId, out iAotfId))
            {
                return false;
            }

            int iLaserLineCount;
            if (!int.TryParse(laserLineCount, out iLaserLineCount))
            {
                return false;
            }

            MtbMultiChannelAOTFLowLevelProtocolValidator validator
                = LowLevelProtocolDispatcher.GetValidator(Component) as MtbMultiChannelAOTFLowLevelProtocolValidator;
            if (validator == null)
            {
                return false;
            }
            int outputChannelId = validator.OutputChannelIds[iLaserLineCount - 1];

            // PortKeys maps an AOTF number to a map from output channel to port key; if either key
            // is missing, CreateTasks returns null without logging.
            if (!MtbMultiChannelAOTF.PortKeys.ContainsKey(iAotfId))
            {
                return false;
            }

            Dictionary<int, string> portKeyMap = MtbMultiChannelAOTF.PortKeys[iAotfId];

            if (!portKeyMap.ContainsKey(outputChannelId))
            {
                return false;
            }

            portKey = portKeyMap[outputChannelId];

            return true;
        }
    }
}
