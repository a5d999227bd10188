/*
 * Runs the focus drive's part of an acquisition along one of three routes, chosen by the
 * validator's Result. For piezo-triggered or untriggered runs it uses its own base executer. When
 * the validator chose the piezo, it also drives the piezo focus executer alongside and turns focus
 * positions into piezo positions relative to an offset. For a triggered axis, every setup, task,
 * start and stop call goes to an inner continual executer created on the same component.
 * BeginSetup creates the PiezoFocusInfo that later calls on the piezo routes rely on, so it must
 * run first.
 */
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolExecuter(typeof(MtbFocus))]
    public class MtbFocusLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbFocusLowLevelProtocolExecuter));

        /// <summary>
        /// Bundles the piezo focus component, the executer the dispatcher returns for it, and the
        /// focus validator. It reads the validator's flags on each access, so IsUsed and Offset
        /// follow the latest validation.
        /// </summary>
        private class PiezoFocusInfo
        {
            private IHardwareComponent component;
            private MtbFocusLowLevelProtocolValidator validator;
            private ILowLevelProtocolExecuter
            
            executer;

            public PiezoFocusInfo(IHardwareComponent piezoFocusComponent, 
                                  MtbFocusLowLevelProtocolValidator mtbFocusLLPValidator)
            {
                component = piezoFocusComponent;
                validator = mtbFocusLLPValidator;
                // The piezo executer is fetched once, when the info is built.
                executer = LowLevelProtocolDispatcher.GetExecuter(piezoFocusComponent);
            }

            public IHardwareComponent Component
            {
                get { return component; }
            }

            public bool IsUsed
            {
                get
                {
                    // Without a validator the piezo counts as unused and its offset as zero.
                    return validator != null ? validator.UsePiezoFocus : false;
                }
            }

            public double Offset
            {
                get
                {
                    return validator != null ? validator.PiezoFocusOffset : 0;
                }
            }

            public ILowLevelProtocolExecuter LowLevelProtocolExecuter
            {
                get
                {
                    return executer;
                }
            }
        }

        protected TemplateProvider ProtocolTemplate { get; private set; }

        private MtbFocus MtbFocus { get { return Component as MtbFocus; } }

        /// <summary>
        /// Set only in BeginSetup on the piezo and untriggered routes, and left unset on the
        /// triggered-axis route.
        /// </summary>
        private PiezoFocusInfo piezoFocusInfo;
        private PiezoFocusInfo PiezoFocus
        {
            get
            {
                return piezoFocusInfo;
            }
            set
            {
                piezoFocusInfo = value;
            }
        }

        /// <summary>
        /// Inner executer for the triggered-axis route; it wraps the same hardware component but
        /// keeps its own state and recorded parameters.
        /// </summary>
        private MtbContinualLowLevelProtocolExecuter continualExecuter;
        /// <summary>
        /// May be null when the dispatcher's validator for this component is not a focus validator;
        /// every method after BeginSetup reads it through ValidatorResult.
        /// </summary>
        private MtbFocusLowLevelProtocolValidator validator;

        /// <summary>
        /// The validator's result, or None when there is no validator.
        /// </summary>
        private MtbFocusLowLevelProtocolValidator.ValidationResult ValidatorResult
        {
            get { return validator != null ? validator.Result : MtbFocusLowLevelProtocolValidator.ValidationResult.None; }
        }


        public MtbFocusLowLevelProtocolExecuter(IHardwareComponent component)
            : base(component)
        {
            continualExecuter = new MtbContinualLowLevelProtocolExecuter(component);
            validator = LowLevelProtocolDispatcher.GetValidator(Component) as MtbFocusLowLevelProtocolValidator;
        }

        public override void BeginSetup(ExperimentTriggerMode triggerMode)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat(ToString() + "BeginSetup( triggerMode:{0} )", triggerMode);
            }

            // Without a validator nothing is set up and an error is added to Information.
            if (validator == null)
            {
                Information.AddInformation(UserInformationType.Error, "validator == null!");
                log.Error("BeginSetup(): failed to get validator of MTBFocus!");
                return;
            }

            switch (validator.Result)
            {
                case MtbFocusLowLevelProtocolValidator.ValidationResult.UseTriggeredPiezoFoucs:
                case MtbFocusLowLevelProtocolValidator.ValidationResult.NoTrigger:
                    if (CurrentState == ExecuterState.BeginSetup)
                        return;

                    // A fresh PiezoFocusInfo is built for each setup, and the piezo component is
                    // looked up by its hardware id.
                    PiezoFocus = new PiezoFocusInfo(HardwareManager.Instance.HardwareComponentById("MTBPiezoFocus"), validator);

                    // Base setup comes before the piezo's, and the piezo executer's messages are
                    // merged into this executer's Information.
                    base.BeginSetup(triggerMode);

                    if (PiezoFocus.IsUsed && PiezoFocus.LowLevelProtocolExecuter != null)
                    {
                        PiezoFocus.LowLevelProtocolExecuter.BeginSetup(triggerMode);
                        Information.AddInformation(PiezoFocus.LowLevelProtocolExecuter.Information);
                    }
                    break;
                case MtbFocusLowLevelProtocolValidator.ValidationResult.UseTriggeredAxis:
                    // On this route this executer's own base setup does not run, and all state
                    // lives in continualExecuter.
                    continualExecuter.BeginSetup(triggerMode);
                    break;
                case MtbFocusLowLevelProtocolValidator.ValidationResult.None:
                    // None means no validation has produced a result yet.
                    Information.AddInformation(UserInformationType.Error, "No validation result available!");
                    log.Error("BeginSetup(): No validation result available!");
                    break;
                default:
                    break;
            }
        }

        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            switch (ValidatorResult)
            {
                case MtbFocusLowLevelProtocolValidator.ValidationResult.UseTriggeredPiezoFoucs:
                case MtbFocusLowLevelProtocolValidator.ValidationResult.NoTrigger:

                    // A wrong state returns null and records an error, while the continual
                    // executer throws in the same case.
                    if (!IsStateOkForCreateTask)
                    {
                        string errorMessage = "Component must not be called if currentState == " + CurrentState.ToString();
                        log.Error(ToString() + "CreateTasks(): " + errorMessage);
                        Information.AddInformation(UserInformationType.Error, errorMessage);
                        return null;
                    }

                    if (command is Zenlelio.Micro.LM.AcquisitionEngine.HighLevelProtocolPauseRingbufferMode ||
                        command is Zenlelio.Micro.LM.AcquisitionEngine.HighLevelProtocolResumeRingbufferMode ||
                        command is Zenlelio.Micro.LM.AcquisitionEngine.HighLevelProtocolInteractionMarker)
                    {
                        return base.CreateTasks(command, data);
                    }

                    if (command is Zenlelio.Micro.LM.AcquisitionEngine.HighLevelProtocolApplyParameters)
                    {
                        // Apply-parameter commands may be sent on to the piezo, and any other
                        // command goes to the base executer.
                        return CreateTasksForApplyParametersCommand(command as HighLevelProtocolApplyParameters, data);
                    }

                    return base.CreateTasks(command, data);
                case MtbFocusLowLevelProtocolValidator.ValidationResult.UseTriggeredAxis:
                    // On the triggered-axis route every command, including pause and resume, is
                    // handled by the continual executer.
                    return continualExecuter.CreateTasks(command, data);
                default:
                    // Without a validation result no tasks are created.
                    return null;
            }
        }

        public override bool EndSetup()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(ToString() + "EndSetup()");
            }

            switch (ValidatorResult)
            {
                case MtbFocusLowLevelProtocolValidator.ValidationResult.UseTriggeredPiezoFoucs:
                case MtbFocusLowLevelProtocolValidator.ValidationResult.NoTrigger:
                    if (CurrentState == ExecuterState.SetupDone)
                        return true;

                    // The piezo's setup ends before the base setup ends, the reverse of the order
                    // in BeginSetup. The piezo's EndSetup result is not used; only the base result
                    // is returned.
                    if (PiezoFocus.IsUsed && PiezoFocus.LowLevelProtocolExecuter != null)
                    {
                        PiezoFocus.LowLevelProtocolExecuter.EndSetup();
                        Information.AddInformation(PiezoFocus.LowLevelProtocolExecuter.Information);
                    }
                    return base.EndSetup();
                case MtbFocusLowLevelProtocolValidator.ValidationResult.UseTriggeredAxis:
                    return continualExecuter.EndSetup();
                default:
                    return false;
            }
        }

        public override bool Start(out string description)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(ToString() + "Start()");
            }

            switch (ValidatorResult)
            {
                case MtbFocusLowLevelProtocolValidator.ValidationResult.UseTriggeredPiezoFoucs:
                case MtbFocusLowLevelProtocolValidator.ValidationResult.NoTrigger:
                    bool result = false;
                    description = string.Empty;

                    if (CurrentState == ExecuterState.Started)
                        return true;

                    result = base.Start(out description);

                    if (!result)
                        return false;

                    // The piezo starts only after base start succeeds. Its return value becomes
                    // the result, and its description replaces the one from base start.
                    if (PiezoFocus.IsUsed && PiezoFocus.LowLevelProtocolExecuter != null)
                    {
                        result = PiezoFocus.LowLevelProtocolExecuter.Start(out description);
                        Information.AddInformation(PiezoFocus.LowLevelProtocolExecuter.Information);
                    }

                    return result;
                case MtbFocusLowLevelProtocolValidator.ValidationResult.UseTriggeredAxis:
                    // Recorded focus positions become absolute Z positions before the continual
                    // executer passes them to the trigger-buffer mode.
                    continualExecuter.ShiftPositionsByFocusReferencePosition();
                    return continualExecuter.Start(out description);
                default:
                    description = "No validation result available!";
                    return false;
            }
        }

        public override bool ExecuteFastMessage(string dataKey, string data)
        {
            // Goes straight to the base executer on every route.
            return base.ExecuteFastMessage(dataKey, data);
        }

        public override bool PauseRingbufferMode(ExperimentStateData experimentState)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(ToString() + "PauseRingbufferMode()");
            }

            // On the triggered-axis route the continual executer is paused.
            if (ValidatorResult == MtbFocusLowLevelProtocolValidator.ValidationResult.UseTriggeredAxis)
                return continualExecuter.PauseRingbufferMode(experimentState);

            // Otherwise the base result is discarded and true is always returned; the piezo is
            // paused after the base.
            base.PauseRingbufferMode(experimentState);

            if (PiezoFocus != null && PiezoFocus.IsUsed && PiezoFocus.LowLevelProtocolExecuter != null)
            {
                PiezoFocus.LowLevelProtocolExecuter.PauseRingbufferMode(experimentState);
            }
            return true;
        }

        public override bool Stop()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(ToString() + "Stop()");
            }

            if (MtbFocus != null)
            {
                // Reference mode is cleared on every stop, before the route check and even when
                // the executer is already stopped.
                MtbFocus.IsReferenceMode = false;
            }

            switch (ValidatorResult)
            {
                case MtbFocusLowLevelProtocolValidator.ValidationResult.UseTriggeredPiezoFoucs:
                case MtbFocusLowLevelProtocolValidator.ValidationResult.NoTrigger:
                    if (CurrentState == ExecuterState.Stopped)
                        return true;

                    // The piezo is stopped before the base executer.
                    if (PiezoFocus.IsUsed && PiezoFocus.LowLevelProtocolExecuter != null)
                    {
                        PiezoFocus.LowLevelProtocolExecuter.Stop();
                        Information.AddInformation(PiezoFocus.LowLevelProtocolExecuter.Information);
                    }

                    return base.Stop();
                case MtbFocusLowLevelProtocolValidator.ValidationResult.UseTriggeredAxis:
                    return continualExecuter.Stop();
                default:
                    return false;
            }
        }

        private LowLevelProtocolTaskList CreateTasksForApplyParametersCommand(HighLevelProtocolApplyParameters command, params object[] data)
        {
            if (command == null) { Information.AddInformation(UserInformationType.Warning, "Invalid command type."); return null; }
            ParameterCollection pc = command.Parameters;

            if (pc == null) { Information.AddInformation(UserInformationType.Warning, "Parameters are null"); return null; }

            if (command.ExperimentState == null) { Information.AddInformation(UserInformationType.Warning, "ExperimentState is null"); return null; }

            LowLevelProtocolTaskList tasks = null;
            // The piezo path is taken only when the command asks for a trigger and the executer
            // runs in Hardware mode; everything else goes to the base executer.
            ExperimentTriggerMode mode = command.UseTrigger ? TriggerMode : ExperimentTriggerMode.FreeRunning;

            switch (mode)
            {
                case ExperimentTriggerMode.Hardware:
                    // Initialpositionen und Regionsindex zwischenspeichern. Innerhalb des MTB-Treibers muss dann zur Laufzeit relativ zur Initialposition gearbeitet werden.
                    if (pc != null && command != null && command.UseTrigger)
                        Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(pc), command.ExperimentState));

                    // Position is looked up directly in the command's collection; without it the
                    // method returns null with no message.
                    var positionParameter = pc.Find("Position");
                    
                    if (positionParameter != null)
                    {
                        // On this route a hardware trigger needs the piezo that the validator
                        // chose; otherwise an error is recorded and no tasks are created.
                        if (!PiezoFocus.IsUsed)
                        {
                            Information.AddInformation(UserInformationType.Error, "No hardware trigger available without using piezo focus or triggered stage!");
                            log.Error("CreateTasks(): No hardware trigger available without using piezo focus or triggered stage!");
                        }
                        else
                        {
                            if (PiezoFocus.Component == null)
                            {
                                string info = "Hardware trigger mode needs  a piezo focus drive, but there is no piezo focus drive initialized!";
                                log.Error("CreateTasks(): " + info);
                                Information.AddInformation(UserInformationType.Error, info);
                            }
                            else
                            {
                                // Focus positions become piezo positions relative to the
                                // validator's offset: with an offset of 1050, a focus position of
                                // 1040 gives -10 and 1100 gives 50.
                                var positionWithOffset = positionParameter.ToDoubleValue(0) - PiezoFocus.Offset;

                                var parameters = new ParameterCollection(ComponentId.FromString(PiezoFocus.Component.ComponentId),
                                    new Parameter("Position", positionWithOffset));

                                // A new apply-parameters command aimed at the piezo component
                                // carries only this shifted Position, and the piezo executer
                                // builds the tasks from it.
                                var highLevelProtocolApplyParameters = new HighLevelProtocolApplyParameters(Context,
                                                                                                            PiezoFocus.Component,
                                                                                                            parameters);

                                tasks = PiezoFocus.LowLevelProtocolExecuter.CreateTasks(highLevelProtocolApplyParameters, data);
                                Information.AddInformation(PiezoFocus.LowLevelProtocolExecuter.Information);
                            }
                        }
                    }
                    break;

                default:
                    return base.CreateTasks(command, data);
            }

            // Null unless the piezo executer returned tasks.
            return tasks;
        }
    }
}
