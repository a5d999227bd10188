/*
 * Runs the real-time laser module in hardware-triggered runs by giving it one precomputed realtime
 * setting string for each triggered step. BeginSetup takes the acquisition and bleaching setting
 * arrays that the matching validator published. It asks the device to turn them into one
 * initialization setting plus realtime strings, and stores both. CreateTasks walks those strings
 * in order, switching between the acquisition and bleaching sequences as bleaching markers arrive,
 * and EndSetup reports leftovers. Start enters realtime mode, fast messages leave and re-enter it
 * around a ring buffer pause, and Stop leaves it and switches every laser line off.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using Zenlelio.Micro.Components.Mtb;
    using Zenlelio.Micro.Components.MtbRt;
    using Zenlelio.Micro.Components.RTServer;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Hardware;
    using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
    using Zenlelio.Micro.Reflection;
    using System;
    using System.Collections;

    [LowLevelProtocolExecuter(typeof(MtbRtLaserModule))]
    public class MtbRtLaserModuleLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
    {
        /// <summary>
        /// Timeout for the blocking all-lines-off call in Stop; if the device does not confirm
        /// within it, Stop throws.
        /// </summary>
        private const int LaserModuleTimeout = 5000; // ms

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbRtLaserModuleLowLevelProtocolExecuter));

        /// <summary>
        /// The realtime settings used for initialization, which is common for acquisition and bleaching.
        /// </summary>
        private object initializationSetting = null;
        /// <summary>
        /// The array with the realtime laser module settings for acquisition.
        /// </summary>
        private string[] acquisitionRealtimeSettings = null;
        /// <summary>
        /// The array with the realtime laser module settings for bleaching.
        /// </summary>
        private string[] bleachingRealtimeSettings = null;
        /// <summary>
        /// The index in #acquisitionRealtimeSettings of the currently prepared setting.
        /// </summary>
        private int acquisitionRealtimeSettingIndex = 0;
        /// <summary>
        /// The index in #bleachingRealtimeSettings of the currently prepared setting.
        /// </summary>
        private int bleachingRealtimeSettingIndex = 0;
        /// <summary>
        /// The number of available acquisition settings.
        /// </summary>
        private int acquisitionRealtimeSettingCount = 0;
        /// <summary>
        /// The number of available bleaching settings.
        /// </summary>
        private int bleachingRealtimeSettingCount = 0;
        /// <summary>
        /// Has acquisition part.
        /// </summary>
        private bool isAcquisitionPerformed = false;
        /// <summary>
        /// Has bleaching part.
        /// </summary>
        private bool isBleachingPerformed = false;
        /// <summary>
        /// Is currently performing bleaching.
        /// </summary>
        private bool isBleaching = false;

        public MtbRtLaserModuleLowLevelProtocolExecuter(IHardwareComponent component) : base(component)
        {
        }

        protected TemplateProvider ProtocolTemplate { get; private set; }

        /// <summary>
        /// A typed proxy form Component
        /// </summary>
        private MtbRtLaserModule LaserModule
        {
            get { return this.Component as MtbRtLaserModule; }
        }

        private ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting[] LowLevelProtocolSnippets { get; set; }

        /// <summary>
        /// A repeated call while already in BeginSetup returns at once, so the per-run state below
        /// is not wiped a second time. After the reset, only low-level protocol mode goes on to
        /// fetch settings. In any other mode both realtime arrays stay null, and CreateTasks sends
        /// every command to the base class.
        /// </summary>
        public override void BeginSetup(ExperimentTriggerMode triggerMode)
        {
            log.DebugFormat(ToString() + "BeginSetup( triggerMode:{0} )", triggerMode);

            if (CurrentState == ExecuterState.BeginSetup)
            {
                return;
            }

            base.BeginSetup(triggerMode);

            this.initializationSetting = null;
            this.acquisitionRealtimeSettings = null;
            this.bleachingRealtimeSettings = null;
            this.acquisitionRealtimeSettingIndex = 0;
            this.bleachingRealtimeSettingIndex = 0;
            this.acquisitionRealtimeSettingCount = 0;
            this.bleachingRealtimeSettingCount = 0;
            this.isAcquisitionPerformed = false;
            this.isBleachingPerformed = false;
            this.isBleaching = false;

            if (this.TriggerMode != ExperimentTriggerMode.LowLevelProtocol)
            {
                return;
            }

            // The validator for this component must already have run Validate. Its setting arrays
            // are only filled when the device did not reject them, so a missing validator, or two
            // null arrays, ends setup with an exception.
            MtbRtLaserModuleLowLevelProtocolValidator validator = LowLevelProtocolDispatcher.GetValidator(this.Component) as MtbRtLaserModuleLowLevelProtocolValidator;

            if (validator == null)
            {
                throw new NotSupportedException("The RT laser module LLP executer requires that a corresponding LLP validator is available.");
            }
            ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting[] acquisitionSettings = validator.AcquisitionSettings;
            ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting[] bleachingSettings = validator.BleachingSettings;
            if (acquisitionSettings == null && bleachingSettings == null)
            {
                throw new NotSupportedException("The RT laser module LLP executer requires valid settings from the LLP validator.");
            }

            // The list holds at most two entries, always acquisition first and bleaching second.
            // An empty or null part is left out, so the bleaching array sits at position zero when
            // there is no acquisition part.
            IList settingsPerComponent = new System.Collections.ArrayList();

            // acquisition part
            if (acquisitionSettings != null && acquisitionSettings.Length > 0)
            {
                acquisitionRealtimeSettingCount = acquisitionSettings.Length;
                isAcquisitionPerformed = true;
                settingsPerComponent.Add(acquisitionSettings);
            }
            // bleaching part
            if (bleachingSettings != null && bleachingSettings.Length > 0)
            {
                bleachingRealtimeSettingCount = bleachingSettings.Length;
                isBleachingPerformed = true;
                settingsPerComponent.Add(bleachingSettings);
            }
            IList realtimeSettingsPerComponent = null;
            // The device writes one initialization setting into the field through ref; Start and
            // the resume message later pass it to StartRealtimeMode. It also returns a list of
            // string arrays in the same order as the input list. Any result other than Ok aborts
            // setup.
            ZENLELIO.MTB.Api.MTBRTValidationResult validationResult = this.LaserModule.Component.GetRealtimeSettings(settingsPerComponent, ref this.initializationSetting, ref realtimeSettingsPerComponent);

            if (validationResult != ZENLELIO.MTB.Api.MTBRTValidationResult.Ok)
            {
                string message = string.Format("The RT laser module LLP executer requires valid realtime settings (validation result: {0}).", validationResult);
                throw new NotSupportedException(message);
            }

            // The output list is read back with a running position that mirrors how the input was
            // built. With only bleaching settings, the single entry at 0 becomes the bleaching
            // array; with both parts, acquisition is at 0 and bleaching at 1. The Count checks
            // keep a shorter list from being indexed past its end.
            int index = 0;
            if (isAcquisitionPerformed && realtimeSettingsPerComponent.Count > index)
            {
                this.acquisitionRealtimeSettings = realtimeSettingsPerComponent[index] as string[];
                ++index;
            }
            if (isBleachingPerformed && realtimeSettingsPerComponent.Count > index)
            {
                this.bleachingRealtimeSettings = realtimeSettingsPerComponent[index] as string[];
                ++index;
            }
        }

        /// <summary>
        /// Bleaching markers choose which realtime sequence CreateTasks draws from next; other
        /// marker types keep the current choice.
        /// </summary>
        public override void AddMarker(HighLevelProtocolMarker marker)
        {
            if (marker.Marker == HighLevelProtocolMarker.MarkerType.BeginBleaching)
            {
                this.isBleaching = true;
            }
            else if (marker.Marker == HighLevelProtocolMarker.MarkerType.EndBleaching)
            {
                this.isBleaching = false;
            }
        }

        /// <summary>
        /// Only triggered apply-parameters commands consume realtime settings. Ring buffer pause
        /// and resume commands and interaction markers go to the base class. Any other command, or
        /// one missing parameters or experiment state, yields null.
        /// </summary>
        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            if (!this.IsStateOkForCreateTask)
            {
                log.Error(this.ToString() + "CreateTasks(): Component must not be called if currentState == " + this.CurrentState.ToString());
                throw new NotSupportedException();
            }

            LowLevelProtocolTaskList taskList = null;

            if ((command is HighLevelProtocolPauseRingbufferMode) || (command is HighLevelProtocolResumeRingbufferMode) || (command is HighLevelProtocolInteractionMarker))
            {
                return base.CreateTasks(command, data);
            }

            HighLevelProtocolApplyParameters cmd = command as HighLevelProtocolApplyParameters;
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

            // A command that does not ask for triggering is handled as untriggered even in a
            // low-level protocol run, so it goes to the base class and consumes no realtime
            // setting.
            ExperimentTriggerMode tm = cmd.UseTrigger ? this.TriggerMode : ExperimentTriggerMode.NoTrigger;

            switch (tm)
            {
                // The parameter set is recorded before a setting is chosen, so it is kept even
                // when conversion later fails.
                case ExperimentTriggerMode.LowLevelProtocol:

                    // store current set of parameters for this snippet
                    this.Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(pc), command.ExperimentState));

                    string realtimeSetting;
                    // Each sequence is used round robin: with three bleaching settings and the
                    // index at 2, the string at 2 is taken and the index wraps to 0. The two
                    // indices are independent, so switching between acquisition and bleaching
                    // resumes each sequence where it stopped.
                    if (this.isBleaching)
                    {
                        realtimeSetting = this.bleachingRealtimeSettings[this.bleachingRealtimeSettingIndex];
                        this.bleachingRealtimeSettingIndex = (this.bleachingRealtimeSettingIndex + 1) % this.bleachingRealtimeSettingCount;
                        log.DebugFormat("Creating task for bleaching realtime setting: {0}", realtimeSetting);
                    }
                    else
                    {
                        realtimeSetting = this.acquisitionRealtimeSettings[this.acquisitionRealtimeSettingIndex];
                        this.acquisitionRealtimeSettingIndex = (this.acquisitionRealtimeSettingIndex + 1) % this.acquisitionRealtimeSettingCount;
                        log.DebugFormat("Creating task for acquisition realtime setting: {0}", realtimeSetting);
                    }
                    // A conversion exception is logged and turned into a null task list instead of
                    // being propagated; the caller sees only the null result.
                    try
                    {
                        taskList = this.ConvertMtbRealtimeSettings(realtimeSetting);
                    }
                    catch (Exception ex)
                    {
                        string description = "Converting Dirac realtime setting to low level protocol caused uncaught exception: " + ex.Message;
                        log.Error(this + "::CreateTasks(): " + description);
                        taskList = null;
                    }
                    break;
                default:
                    return base.CreateTasks(command, data);
            }

            if (taskList == null)
            {
                log.Error(this.ToString() + "CreateTasks(): Unable to create task list!");
            }

            return taskList;
        }

        /// <summary>
        /// An index returns to zero only when the number of settings taken is a whole multiple of
        /// the count. For example, five acquisition tasks from three settings leave the index at 2
        /// and log "2/3 used". These are warnings only and do not stop EndSetup.
        /// </summary>
        public override bool EndSetup()
        {
            log.DebugFormat(this.ToString() + "EndSetup()");

            if (this.acquisitionRealtimeSettingIndex != 0)
            {
                log.WarnFormat(this.ToString() + "EndSetup(): There are unused acquisition LLP snippets remaining! ({0}/{1} used)", this.acquisitionRealtimeSettingIndex, this.acquisitionRealtimeSettingCount);
            }

            if (this.bleachingRealtimeSettingIndex != 0)
            {
                log.WarnFormat(this.ToString() + "EndSetup(): There are unused bleaching LLP snippets remaining! ({0}/{1} used)", this.bleachingRealtimeSettingIndex, this.bleachingRealtimeSettingCount);
            }

            this.LowLevelProtocolSnippets = null;

            if (this.CurrentState == ExecuterState.SetupDone)
            {
                return true;
            }

            return base.EndSetup();
        }

        /// <summary>
        /// Returns true at once when already started. Otherwise the base start must succeed first,
        /// and only then is realtime mode entered with the initialization setting from BeginSetup;
        /// untriggered runs never enter it.
        /// </summary>
        public override bool Start(out string description)
        {
            log.DebugFormat(this.ToString() + "Start()");

            description = string.Empty;
            if (this.CurrentState == ExecuterState.Started)
            {
                return true;
            }

            if (!base.Start(out description))
            {
                return false;
            }
            if (this.TriggerMode == ExperimentTriggerMode.LowLevelProtocol)
            {
                this.LaserModule.Component.StartRealtimeMode(this.LaserModule.Manager.ClientId, this.initializationSetting);
            }
            return true;
        }

        /// <summary>
        /// An empty key, or a state that does not allow fast messages, yields false. For the two
        /// ring buffer keys, true is returned as soon as the work is queued on the thread pool
        /// through BeginInvoke. The state change and the reply on the fast connection, which reuses
        /// the key with an empty payload, come later on that thread.
        /// </summary>
        public override bool ExecuteFastMessage(string dataKey, string data)
        {
            if (string.IsNullOrEmpty(dataKey))
            {
                return false;
            }

            if (!this.IsStateOfForFastMessage)
            {
                log.Error(this.ToString() + "ExecuteFastMessage(): Component must not be called if currentState == " + this.CurrentState.ToString());
                return false;
            }

            try
            {
                switch (dataKey)
                {
                    // Pause the ringbuffer mode.
                    case "PauseRingbufferMode":
                        // The executer is paused first, using the experiment state parsed from the
                        // XML payload, and only then does the device leave realtime mode. A failed
                        // pause is only logged, and the device is stopped regardless.
                        BeginRunAndReply(dataKey, () =>
                        {
                            if (!PauseRingbufferMode(new ExperimentStateData().LoadFromXmlString(data)))
                            {
                                log.Error(this.ToString() + "ExecuteFastMessage(): Problem while switching to ring buffer mode pause!");
                            }
                            this.LaserModule.Component.StopRealtimeMode(this.LaserModule.Manager.ClientId);
                        });
                        return true;

                    // Resume the ringbuffer mode.
                    case "ResumeRingbufferMode":
                        // Resume restores the executer state first, then re-enters realtime mode
                        // with the same initialization setting used by Start, and replies only
                        // after that device call.
                        BeginRunAndReply(dataKey, () =>
                        {
                            if (!ResumeRingbufferMode(new ExperimentStateData().LoadFromXmlString(data)))
                            {
                                log.Error(this.ToString() + "ExecuteFastMessage(): Problem while resuming from ring buffer pause!");
                            }
                            this.LaserModule.Component.StartRealtimeMode(this.LaserModule.Manager.ClientId, this.initializationSetting);
                        });
                        return true;

                    default:
                        return base.ExecuteFastMessage(dataKey, data);
                }
            }
            catch (Exception ex)
            {
                // This handler covers only the synchronous part, reading the key and queueing the
                // work; exceptions raised later inside the queued delegates do not reach it.
                log.ErrorFormat(this.ToString() + "ExecuteFastMessage(): Exception while processing command type '{0}': {1}.", dataKey, ex);
                return false;
            }
        }

        /// <summary>
        /// A call in the stopped state returns true without touching the device. Realtime mode is
        /// left before the lines are switched off. If the blocking switch-off fails within the
        /// timeout, a TimeoutException is thrown and base.Stop is not reached.
        /// </summary>
        public override bool Stop()
        {
            log.DebugFormat(this.ToString() + "Stop()");
            if (CurrentState == ExecuterState.Stopped)
            {
                return true;
            }
            if (this.TriggerMode == ExperimentTriggerMode.LowLevelProtocol)
            {
                this.LaserModule.Component.StopRealtimeMode(this.LaserModule.Manager.ClientId);
            }
            bool ret = this.LaserModule.Component.SwitchAllLinesOff(ZENLELIO.MTB.Api.MTBCmdSetModes.Blocking, LaserModuleTimeout);
            if (!ret)
            {
                throw new TimeoutException("The laser lines could not be switched off. Please ensure that the specimen is not illuminated.");
            }

            return base.Stop();
        }
    }
}
