/*
 * Turns apply-parameter commands for a continuously moving axis into device task lists built from
 * an XML template, and runs the axis in trigger-buffer mode. In hardware trigger mode, CreateTasks
 * records each parameter group with its experiment state in Parameters. Start hands the whole
 * recorded list to StartTriggerBufferMode after base start succeeds, and Stop ends that mode
 * before base stop. Pause, resume and interaction-marker commands, and any command that does not
 * run hardware-triggered, go to the base executer. ShiftPositionsByFocusReferencePosition rewrites
 * the recorded focus positions in place, so it has to run before Start for the change to reach the
 * axis.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolExecuter(typeof(MtbContinual))]
    public class MtbContinualLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbContinualLowLevelProtocolExecuter));

        protected TemplateProvider ProtocolTemplate { get; private set; }

        private MtbContinual Continual { get { return Component as MtbContinual; } }

        public MtbContinualLowLevelProtocolExecuter(IHardwareComponent component)
            : base(component)
        {
            // The template provider may be null, and CreateTasks then returns null for
            // hardware-triggered commands instead of building tasks.
            ProtocolTemplate = GetTemplateFromFile("Continual.xml", Component);
        }

        public override void BeginSetup(ExperimentTriggerMode triggerMode)
        {
            log.DebugFormat(ToString() + "BeginSetup( triggerMode:{0} )", triggerMode);

            // A repeated call while already in BeginSetup returns without running base setup
            // again; EndSetup, Start and Stop use the same guard for their own states.
            if (CurrentState == ExecuterState.BeginSetup)
                return;

            base.BeginSetup(triggerMode);
        }

        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            // A call in the wrong state throws here, while the focus executer returns null in the
            // same case.
            if (!IsStateOkForCreateTask)
            {
                log.Error(ToString() + "CreateTasks(): Component must not be called if currentState == " + CurrentState.ToString());
                throw new NotSupportedException();
            }

            LowLevelProtocolTaskList tasks = null;

            if (command is HighLevelProtocolPauseRingbufferMode ||
                command is HighLevelProtocolResumeRingbufferMode ||
                command is HighLevelProtocolInteractionMarker)
            {
                return base.CreateTasks(command, data);
            }

            var cmd = command as HighLevelProtocolApplyParameters;

            // Any command other than apply-parameters yields no tasks, and so does a missing
            // parameter collection or experiment state.
            if (cmd == null)
                return null;

            ParameterCollection pc = cmd.Parameters;

            if (pc == null)
                return null;

            if (command.ExperimentState == null)
                return null;

            bool isLambdaValid;
            string templateName;
            string template;
            List<Tuple<string, string>> templateParameterValuePairs;
            // The executer's trigger mode applies only when the command asks for a trigger;
            // otherwise the command counts as free-running and goes to the base executer.
            ExperimentTriggerMode mode = cmd.UseTrigger ? TriggerMode : ExperimentTriggerMode.FreeRunning;

            switch (mode)
            {
                case ExperimentTriggerMode.Hardware:

                    // Initialpositionen zwischenspeichern. Innerhalb des MTB-Treibers muss dann zur Laufzeit relativ zur Initialposition gearbeitet werden.
                    Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(pc), command.ExperimentState));

                    // The entry is already stored at this point, so even without a template it is
                    // passed to StartTriggerBufferMode in Start.
                    if (ProtocolTemplate == null)
                    {
                        // Die aktuelle Konfiguration hat wohl nicht die Fähigkeit Hardwaretrigger zu sein.
                        // In diesem Fall keinen Quell-Task erzeugen.
                        return null;
                    }

                    var pos = Continual.GetPositionByParameter(new ParameterCollectionGroup(pc), out isLambdaValid);

                    // Both bounds are inclusive: with MinPosition 0 and MaxPosition 100, a
                    // position of 100 passes and 100.5 is rejected, and an invalid lambda rejects
                    // any position.
                    if (!isLambdaValid || pos < Continual.Configuration.MinPosition || pos > Continual.Configuration.MaxPosition)
                    {
                        log.ErrorFormat(ToString() + "CreateTasks(): No valid position {0}", pos);

                        return null;
                    }

                    templateName = Continual.Configuration.UniqueName;

                    templateParameterValuePairs = new List<Tuple<string, string>>();
                    // The template is chosen by the configuration's UniqueName, and its
                    // ComponentId placeholder is filled with this component's id.
                    templateParameterValuePairs.Add(new Tuple<string, string>("ComponentId", Component.ComponentId));

                    // When the lookup fails, tasks stays null, so the error below is logged and
                    // null is returned.
                    if (ProtocolTemplate.GetTemplate(templateName, templateParameterValuePairs, out template))
                    {
                        tasks = new LowLevelProtocolTaskList();
                        tasks.LoadFromXmlString(template);
                    }
                    break;
                default:
                    return base.CreateTasks(command, data);
            }

            if (tasks == null)
            {
                log.Error(ToString() + "CreateTasks(): Unable to create task list!");
            }

            return tasks;
        }

        public override bool EndSetup()
        {
            log.DebugFormat(ToString() + "EndSetup()");

            if (CurrentState == ExecuterState.SetupDone)
                return true;

            return base.EndSetup();
        }

        public override bool Start(out string description)
        {
            log.DebugFormat(ToString() + "Start()");
            description = string.Empty;

            bool result = false;
            if (CurrentState == ExecuterState.Started)
                return true;

            // Base start runs first, and if it fails the trigger-buffer mode is never started.
            result = base.Start(out description);

            if (!result)
                return false;

            switch (TriggerMode)
            {
                case ExperimentTriggerMode.Hardware:
                    result = Continual.StartTriggerBufferMode(Parameters.GetParameterCollectionGroupList());
                    break;
                default:
                    break;
            }

            return result;
        }

        public override bool Stop()
        {
            log.DebugFormat(ToString() + "Stop()");

            if (CurrentState == ExecuterState.Stopped)
                return true;

            // The trigger-buffer mode is stopped whatever the trigger mode, and always before base
            // stop.
            Continual.StopTriggerBufferMode();

            return base.Stop();
        }

        /// <summary>
        /// Each recorded entry's focus Position is replaced by its absolute Z value from
        /// FocusHelper, and entries without a Position are skipped. Because the values are
        /// overwritten in place, a second call would convert values that are already absolute.
        /// </summary>
        public void ShiftPositionsByFocusReferencePosition()
        {
            foreach (LowLevelProtocolParameterEntry entry in Parameters)
            {
                Parameter positionParameter = entry.ParameterGroup.Find(ComponentIds.Focus).Find("Position");
 				if (positionParameter != null)
                {
	                var p = positionParameter.ToDoubleValue(0);
	                positionParameter.SetValue(Context.Get<FocusHelper>().GetAbsoluteZPosition(p));
				}
            }
        }
    }
}
