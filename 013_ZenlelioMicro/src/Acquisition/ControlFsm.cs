/*
 * Top-level acquisition controller built on FsmAsynch, so its events are handled on a worker
 * thread. From Idle it moves to CreateScans, CreatePreviewScans or InteractiveTask on the matching
 * start event. Each of these states holds a child machine, and entry and exit handlers update the
 * ScanManager flags and the slide scanner working state. A stop during a scan passes through
 * Stopped, where each further stop event checks whether all children are idle before finishing
 * back to Idle. The constructor wires everything and then starts the machine itself.
 */
using System;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
namespace Zenlelio.Micro.Acquisition
{
    public class ControlFsm<T> : FsmAsynch<T> where T : FsmData
    {
        #region Log4net

        private static readonly ILog2 log = 
            Log4NetWrapper.GetLogger(typeof(ControlFsm<T>));

        #endregion

        #region Constructors/Destructor

        public ControlFsm(T data)
            : base(data)
        {
            // attach this state machin to the StateChanged event
            StateChanged += Fsm_StateChanged;
            // Set after the base constructor, which already created StartState while Name still
            // came from the data.
            Name = "ControlFsm";

            // The only transition out of StartState, keyed on NoEvent, leads to Idle.
            AddTransition(StartState, FsmEvent.NoEvent, null, StateIdle);

            AddTransition(StateIdle, eventInitialize, null, StateIdle);
            AddTransition(StateIdle, eventStartScan, null, StateCreateScans);
            AddTransition(StateIdle, eventStartPreviewScan, null, StateCreatePreviewScans);
            AddTransition(StateIdle, eventInteractiveTask, null, StateInteractiveTask);
            // A stop during a scan goes through Stopped rather than straight to Idle, so the
            // children can be waited for.
            AddTransition(StateCreateScans, eventStop, null, StateStopped);
            AddTransition(StateCreateScans, eventFinished, null, StateIdle);
            // CndIsScanningPaused is used for its side effect of flagging the running child to
            // pause; it returns false, which never matches the true expected here.
            AddTransition(StateCreateScans, eventPause, CndIsScanningPaused, true, StateCreateScans);
            AddTransition(StateCreatePreviewScans, eventStop, null, StateStopped);
            AddTransition(StateCreatePreviewScans, eventFinished, null, StateIdle);
            AddTransition(StateCreatePreviewScans, eventPause, CndIsScanningPaused, true, StateCreatePreviewScans);
            // Interactive tasks return to Idle on stop, error or finish without passing through
            // Stopped.
            AddTransition(StateInteractiveTask, eventStop, null, StateIdle);
            AddTransition(StateInteractiveTask, eventError, null, StateIdle);
            AddTransition(StateInteractiveTask, eventFinished, null, StateIdle);
            AddTransition(StateStopped, eventFinished, null, StateIdle);

            // Each stop received while Stopped runs CndCheckAllStopped again, which ends the stop
            // once every child is idle.
            AddTransition(StateStopped, eventStop, CndCheckAllStopped, StateStopped);

            // Handlers are attached through the indexer, which creates the state if it does not
            // exist yet.
            this[StateIdle].OnEntry = ActionHandlerStateIdleOnEntry;
            this[StateInteractiveTask].OnEntry = ActionHandlerStateInteractiveTaskOnEntry;
            this[StateInteractiveTask].OnExit = ActionHandlerStateInteractiveTaskOnExit;
            this[StateCreatePreviewScans].OnEntry = ActionHandlerStateCreatePreviewScansOnEntry;
            this[StateCreatePreviewScans].OnExit = ActionHandlerStateCreatePreviewScansOnExit;
            this[StateCreateScans].OnEntry = ActionHandlerStateCreateScansOnEntry;
            this[StateCreateScans].OnExit = ActionHandlerStateCreateScansOnExit;

            // create the inner FSMs as childs
            fsmInteractive = new InteractiveFsm<T>(data);
            // Each child machine is attached to the state whose work it does and is also kept in a
            // field, so conditions and properties can query it.
            this[StateInteractiveTask].AddChild(fsmInteractive);
            fsmPreviewScan = new PreviewScanFsm<T>(data);
            this[StateCreatePreviewScans].AddChild(fsmPreviewScan);
            fsmScan = new ScanFsm<T>(data);
            this[StateCreateScans].AddChild(fsmScan);

            // Start runs last, so the worker cannot handle the start event before every
            // transition, handler and child is in place.
            Start(data);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Name of the last work state entered; it survives the move to Stopped and is cleared on
        /// entry to Idle.
        /// </summary>
        private string lastState = String.Empty;
        /// <summary>
        /// False until the first entry into Idle.
        /// </summary>
        private bool started;
        private bool finishedWithWarning;
        
        // the events
        FsmEvent eventInitialize = Events.FsmEvents[Events.eventInitialize];
        /// <summary>
        /// Shared instances from Events.FsmEvents, the same objects the child machines look up.
        /// </summary>
        FsmEvent eventStartScan = Events.FsmEvents[Events.eventStartScan];
        FsmEvent eventStartPreviewScan = Events.FsmEvents[Events.eventStartPreviewScan];
        FsmEvent eventStop = Events.FsmEvents[Events.eventStop];
        FsmEvent eventFinished = Events.FsmEvents[Events.eventFinished];
        FsmEvent eventInteractiveTask = Events.FsmEvents[Events.eventInteractiveTask];
        FsmEvent eventError = Events.FsmEvents[Events.eventError];
        FsmEvent eventPause = Events.FsmEvents[Events.eventPause];
        // states of the machine
        readonly string StateIdle = "Idle";
        readonly string StateCreateScans = "CreateScans";
        readonly string StateCreatePreviewScans = "CreatePreviewScans";
        readonly string StateInteractiveTask = "InteractiveTask";
        readonly string StateStopped = "Stopped";

        // the child FSMs are held to be able to stop them
        private InteractiveFsm<T> fsmInteractive;
        private PreviewScanFsm<T> fsmPreviewScan;
        private ScanFsm<T> fsmScan;
        
        #endregion

        #region Properties
        public bool IsPreviewScanRunning 
        { 
            get
            {
                // Also true while stopping: after CreatePreviewScans goes to Stopped on eventStop,
                // lastState is still "CreatePreviewScans", so this stays true until eventFinished
                // leads to Idle and clears it.
                return CurrentState == StateCreatePreviewScans ||
                        (CurrentState == StateStopped && lastState.Equals(StateCreatePreviewScans));
            }
        }

        public bool IsScanRunning 
        { 
            get
            {
                // Same rule as IsPreviewScanRunning, applied to full scans.
                return CurrentState == StateCreateScans ||
                        (CurrentState == StateStopped && lastState.Equals(StateCreateScans));
            }
        }

        public bool IsIdle
        {
            get
            {
                return CurrentState == this.StateIdle;
            }
        }

        public bool IsPaused
        {
            get
            {
                // Reports the pause flag of the child in charge; outside the two scan states it is
                // false.
                if (CurrentState == StateCreatePreviewScans)
                {
                    return this.fsmPreviewScan.IsPauseRequested;
                }
                else if (CurrentState == StateCreateScans)
                {
                    return this.fsmScan.IsPauseRequested;
                }
                return false;
            }
        }

        public bool FinishedWithWarning
        {
            set
            {
                this.finishedWithWarning = value;
                // A warning switches the scanner to StopOnError at once, and the exit handlers
                // read the same flag when choosing the next working state.
                if (this.finishedWithWarning)
                {
                    ScanManager.Instance.SetSlideScannerWorkingState(SlideScannerWorkingStates.StopOnError);
                }
            }
        }
        #endregion

        #region CONDITION HANDLERS
        bool CndCheckDoorIsOpen(T data)
        {
            return !ScanManager.Instance.IsDoorClosed;
        }
        bool CndIsScanningPaused(T data)
        {
            // Used only in the debug message that names which child was flagged.
            string childfsm = "nobody";
            
            if (this.CurrentState == this.StateCreatePreviewScans)
            {
                childfsm = "PreviewScanFsm";
                this.fsmPreviewScan.IsPauseRequested = true;
            }
            else if (this.CurrentState == this.StateCreateScans)
            {
                childfsm = "ScanFsm";
                this.fsmScan.IsPauseRequested = true;
            }
            else
            {
                log.Error("ControlFsm: CndIsScanningPaused: receive a paused event in an unexpected state!");
                // Trigger only queues the error event, which the worker handles after the current
                // one.
                this.Trigger(this.eventError, data);
            }
            
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ControlFsm: CndIsScanningPaused: send eventPause to {0}", childfsm);
            }
            return false;
        }

        bool CndCheckAllStopped(T data)
        {
            // The state check limits this to stop events received while Stopped, and all three
            // children must be idle.
            if (this.CurrentState == this.StateStopped && // this is because stop event happened
                (this.fsmInteractive.IsIdle()) && 
                (this.fsmPreviewScan.IsIdle()) &&
                (this.fsmScan.IsIdle()))
            {
                // While an experiment runs, StopExperiment is called and nothing is finished here.
                if (ExperimentManager.Instance.IsExperimentRunning)
                {
                    // in Experiment ueber Stop trigger
                    ExperimentManager.Instance.StopExperiment();
                }
                else
                {
                    // The own finish is queued first; the children then get eventFinished with
                    // null data.
                    this.Trigger(this.eventFinished, data);
                    this.fsmPreviewScan.Trigger(Events.FsmEvents[Events.eventFinished], null);
                    this.fsmScan.Trigger(Events.FsmEvents[Events.eventFinished], null);
                    log.DebugFormat("ControlFsm: Finished by CndCheckAllStopped");
                }
            }
            // Always false; the condition serves only to run the check above.
            return false;
        }
        #endregion

        #region ACTION HANDLERS
        void ActionHandlerStateIdleOnEntry(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ControlFsm:ActionHandlerStateIdleOnEntry");
            }
            // Cleared so that IsScanRunning and IsPreviewScanRunning are false in Idle.
            this.lastState = string.Empty;

            // Skipped on the first entry, which comes from startup, so startup does not reset
            // scanner flags or call the door lock.
            if (this.started)
            {
                ScanManager.Instance.IsPreviewScanRunning = false;
                ScanManager.Instance.IsScanRunning = false;
                // data may be null, hence the check before WizardRequest is read.
                if (data != null && data.WizardRequest)
                {
                    ScanManager.Instance.EndWizardRequest();
                }
                ScanManager.Instance.ResetScanProgressJob();
                // Called with false each time a run returns to Idle.
                ScanManager.Instance.LockUnlockLoaderDoor(false);
            }
            else
            {
                this.started = true;
            }
        }

        void ActionHandlerStateInteractiveTaskOnEntry(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ControlFsm:ActionHandlerStateInteractiveTaskOnEntry");
            }
            ScanManager.Instance.SetSlideScannerWorkingState(SlideScannerWorkingStates.InteractiveMode);
            this.lastState = this.StateInteractiveTask;
            // Entry clears any warning from an earlier run, so only a warning reported during this
            // task makes the exit choose StopOnError.
            this.finishedWithWarning = false;
        }

        void ActionHandlerStateInteractiveTaskOnExit(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ControlFsm:ActionHandlerStateInteractiveTaskOnExit");
            }
            // A warning set through FinishedWithWarning during the task leaves StopOnError;
            // otherwise the scanner waits for the next start.
            ScanManager.Instance.SetSlideScannerWorkingState(this.finishedWithWarning ? SlideScannerWorkingStates.StopOnError : SlideScannerWorkingStates.WaitForStart);
        }

        void ActionHandlerStateCreatePreviewScansOnEntry(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ControlFsm:ActionHandlerStateCreatePreviewScansOnEntry");
            }
            // Fluorescence illumination is stopped before the preview scan begins.
            ScanManager.Instance.StopFluorescenseIllumination();
            ScanManager.Instance.IsPreviewScanRunning = true;
            ScanManager.Instance.SetSlideScannerWorkingState(SlideScannerWorkingStates.InteractiveMode);
            this.lastState = StateCreatePreviewScans;
            this.finishedWithWarning = false;
        }

        void ActionHandlerStateCreatePreviewScansOnExit(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ControlFsm:ActionHandlerStateCreatePreviewScansOnExit");
            }
            // ScanManager's flag is cleared on leaving, even into Stopped, while this machine's
            // IsPreviewScanRunning stays true there through lastState.
            ScanManager.Instance.IsPreviewScanRunning = false;
            ScanManager.Instance.SetSlideScannerWorkingState(this.finishedWithWarning ? SlideScannerWorkingStates.StopOnError : SlideScannerWorkingStates.WaitForStart);
        }

        void ActionHandlerStateCreateScansOnEntry(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ControlFsm:ActionHandlerStateCreateScansOnEntry");
            }
            // Same entry steps as for preview scans, but IsScanRunning is set instead.
            ScanManager.Instance.StopFluorescenseIllumination();
            ScanManager.Instance.IsScanRunning = true;
            ScanManager.Instance.SetSlideScannerWorkingState(SlideScannerWorkingStates.InteractiveMode);
            this.lastState = StateCreateScans;
            this.finishedWithWarning = false;
        }

        void ActionHandlerStateCreateScansOnExit(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ControlFsm:ActionHandlerStateCreateScansOnExit");
            }
            // Unlike the preview exit handler, this leaves IsScanRunning set; Idle's entry handler
            // clears it.
            ScanManager.Instance.SetSlideScannerWorkingState(this.finishedWithWarning ? SlideScannerWorkingStates.StopOnError : SlideScannerWorkingStates.WaitForStart);
        }

        void Fsm_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                // Logs each transition, at debug level only.
                log.DebugFormat("ControlFsm: StateChanged from {0} to {1}", e.OldState, e.NewState);
            }
        }
        #endregion
    }
}
