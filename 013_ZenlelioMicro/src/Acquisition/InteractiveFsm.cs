/*
 * Runs one interactive slide-scanner task at a time through a state machine. A task event arrives
 * in Idle, and InterpreteTask routes it either to a stage move or to a tray unload/load. The entry
 * handlers command the hardware and arm a one-shot timeout. The settled-event handlers then stop
 * that timer, trigger eventFinished here and pass the parent's expected trigger up, while the
 * timer handler reports failure instead. storedFsmData carries the task between an entry handler
 * and these callbacks, which arrive later from the hardware or a timer thread. The hardware
 * subscriptions are added on entry to the working states and removed when they fire and again on
 * Idle entry.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Extensions;
using System.Timers;

namespace Zenlelio.Micro.Acquisition
{
    
    /// <summary>
    /// All states, transitions and entry/exit handlers are registered in the constructor.
    /// CndIsTrayOnStage chooses between the paired transitions on eventMoveTrayWithStage.
    /// </summary>
    internal class InteractiveFsm<T> : FsmSynch<T>
        where T : FsmData
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(InteractiveFsm<T>));

        #region Constructor & Fields 
        private FsmEvent eventInitialize = Events.FsmEvents["eventInitialize"];
        private FsmEvent eventStop = Events.FsmEvents["eventStop"];
        private FsmEvent eventFinished = Events.FsmEvents["eventFinished"];
        private FsmEvent eventInteractiveTask = Events.FsmEvents["eventInteractiveTask"];
        private FsmEvent eventMoveTrayWithStage = Events.FsmEvents["eventMoveTrayWithStage"];
        private FsmEvent eventLoadTray = Events.FsmEvents["eventLoadTray"];
        private FsmEvent eventError = Events.FsmEvents["eventError"];
        
        /// <summary>
        /// Set by the MoveToPos and UnloadLoadTray entry handlers and read by the settled and
        /// timeout handlers, so those handlers depend on an entry handler having run first for the
        /// current task; reset when Idle is left.
        /// </summary>
        private T storedFsmData;

        /// <summary>
        /// One-shot timeout armed after each hardware command. Its Interval is also how
        /// WaitForSettledTimer_Elapsed tells which action timed out, so the three wait values below
        /// must stay distinct.
        /// </summary>
        private System.Timers.Timer waitForSettledTimer = new System.Timers.Timer();
        /// <summary>
        /// Timeouts in milliseconds, as System.Timers.Timer.Interval expects: 15 s for a stage
        /// move, 30 s for an unload, 45 s for a load.
        /// </summary>
        static int wait4StagePositioning = 15000;
        static int wait4UnloadTrayOnly = 30000;
        static int wait4UnloadLoadTray = 45000;

        /// <summary>
        /// -1 means no move is pending; set on MoveToPos entry and reset once that position
        /// settles.
        /// </summary>
        private int requestedPosition = -1;

        /// <summary>
        /// These names are both the keys passed to AddTransition and the values compared with
        /// CurrentState.
        /// </summary>
        private readonly string StateIdle = "Idle";
        private readonly string StateInterpreteTask = "InterpreteTask";
        private readonly string StateMoveToPos = "MoveToPos";
        private readonly string StateUnloadLoadTray = "UnloadLoadTray";

        /// <summary>
        /// Created only if debug logging is on at construction; times a task from leaving Idle
        /// until returning to it.
        /// </summary>
        private Zenlelio.Micro.Diagnostics.StopwatchTracer ms;

        public InteractiveFsm(T data)
            : base(data)
        {
            Name = "InteractiveFsm";

            // With AutoReset off, each Start gives at most one Elapsed callback.
            this.waitForSettledTimer.AutoReset = false;
            this.waitForSettledTimer.Elapsed += WaitForSettledTimer_Elapsed;

            if (log.IsDebugEnabled)
            {
                ms = new Zenlelio.Micro.Diagnostics.StopwatchTracer();
                ms.Reset();
            }
            
            StateChanged += Fsm_StateChanged;

            // Leaves the start state straight away, without waiting for an event.
            AddTransition(StartState, FsmEvent.NoEvent, null, StateIdle);

            AddTransition(StateIdle, eventInteractiveTask, null, StateInterpreteTask);

            // Both transitions use the same event, and CndIsTrayOnStage decides between them. If
            // the task's tray is already loaded the machine moves the stage; otherwise it changes
            // trays first.
            AddTransition(StateInterpreteTask, eventMoveTrayWithStage, CndIsTrayOnStage, true, StateMoveToPos);
            AddTransition(StateInterpreteTask, eventMoveTrayWithStage, CndIsTrayOnStage, false, StateUnloadLoadTray);
            AddTransition(StateInterpreteTask, eventLoadTray, null, StateUnloadLoadTray);
            AddTransition(StateInterpreteTask, eventFinished, null, StateIdle);
            AddTransition(StateInterpreteTask, eventStop, null, StateIdle);

            AddTransition(StateMoveToPos, eventFinished, null, StateIdle);
            AddTransition(StateMoveToPos, eventStop, null, StateIdle);
            AddTransition(StateMoveToPos, eventError, null, StateIdle);

            // After a tray change, a move request goes on to MoveToPos only if the requested tray
            // is now the loaded one; otherwise it returns to Idle.
            AddTransition(StateUnloadLoadTray, eventMoveTrayWithStage, CndIsTrayOnStage, true, StateMoveToPos); 
            AddTransition(StateUnloadLoadTray, eventMoveTrayWithStage, CndIsTrayOnStage, false, StateIdle);
            // Self-transition re-enters UnloadLoadTray so its entry handler runs again, which is
            // how a load follows an unload.
            AddTransition(StateUnloadLoadTray, eventLoadTray, null, StateUnloadLoadTray);
            AddTransition(StateUnloadLoadTray, eventFinished, null, StateIdle);
            AddTransition(StateUnloadLoadTray, eventStop, null, StateIdle);
            AddTransition(StateUnloadLoadTray, eventError, null, StateIdle);

            this[StateIdle].OnEntry = ActionHandlerStateIdleOnEntry;
            this[StateIdle].OnExit = ActionHandlerStateIdleOnExit;

            this[StateInterpreteTask].OnEntry = ActionHandlerStateInterpreteTaskOnEntry;

            this[StateMoveToPos].OnEntry = ActionHandlerStateMoveToPosOnEntry;
            this[StateMoveToPos].OnExit = ActionHandlerStateMoveToPosOnExit;

            this[StateUnloadLoadTray].OnEntry = ActionHandlerUnloadLoadTrayOnEntry;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Also true before the machine has left StartState.
        /// </summary>
        public bool IsIdle()
        {
            return (CurrentState == StateIdle || CurrentState == StartState);
        }
        #endregion 
        
        #region Condition Handler
        
        /// <summary>
        /// Besides giving its result, marks the slide as positioning or loading; if GetSlideItem
        /// returns null only the result is given. Example: TrayPos 2 while slot 2 is loaded gives
        /// true and State_Positioning.
        /// </summary>
        private bool CndIsTrayOnStage(T data)
        {
            SlideItem slideItem = ScanManager.Instance.GetSlideItem(data.TrayPos, data.SlidePos);
            if (ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray == data.TrayPos)
            {
                if (slideItem != null)
                    slideItem.SlideInternalProcesingState = InternalSlideProcessingState.State_Positioning;
                return true;
            }
            else
            {
                if (slideItem != null)
                    slideItem.SlideInternalProcesingState = InternalSlideProcessingState.State_Loading;
                return false;
            }
        }

        #endregion
        
        #region Action Handler
        
        private void ActionHandlerStateIdleOnEntry(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("InteractiveFsm:ActionHandlerStateIdleOnEntry");
                if(ms.IsRunning)
                {
                    log.DebugFormat("InteractiveFsm: task runs {0:F2} seconds!", ms.GetElapsedSeconds());
                    ms.Reset();
                }
            }
                
            // Drops both hardware subscriptions so that a settled event arriving after finish,
            // stop or error cannot act on the next task.
            ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTraySettled -= SlideScannerLoadedTray_Changed;
            ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
            this.waitForSettledTimer.Stop();
        }

        private void ActionHandlerStateIdleOnExit(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("InteractiveFsm:ActionHandlerStateIdleOnExit");
                ms.Start();
            }
            
            // Clears the previous task's data as a new task starts; the working-state entry
            // handlers set it again.
            this.storedFsmData = default(T);
        }

        private void ActionHandlerStateInterpreteTaskOnEntry(T data)
        {
            if (log.IsDebugEnabled)
            {
                FsmEvent evt = data != null ? data.Data as FsmEvent : null;
                if(evt != null)
                    log.DebugFormat("InteractiveFsm:ActionHandlerStateInterpreteTaskOnEntry {0}",evt.Name);
                else  
                    log.Debug("InteractiveFsm:ActionHandlerStateInterpreteTaskOnEntry");
            }

            if (data != null)
            {
                // The three move events all go to the tray check, eventLoadTray goes to the tray
                // change, and any other payload finishes at once. A null data also just finishes.
                if (data.Data.Equals(Events.FsmEvents["eventMoveToPrescan"]) || data.Data.Equals(Events.FsmEvents["eventMoveToScan"]) || data.Data.Equals(Events.FsmEvents["eventMoveToSafe"]))
                    Trigger(eventMoveTrayWithStage, data);
                else if(data.Data.Equals(eventLoadTray))
                {
                    // Recorded so that SlideScannerLoadedTray_Changed ends the task after loading,
                    // instead of going on to a stage move.
                    data.LastEvent = eventLoadTray;
                    Trigger(eventLoadTray, data);
                }
                else
                    Trigger(this.eventFinished, data);
            }
            else
                Trigger(this.eventFinished, data);

        }

        /// <summary>
        /// Turns the move event into a scanner position number, commands it, and waits for
        /// SlideScannerPositionSettled or the timeout.
        /// </summary>
        private void ActionHandlerStateMoveToPosOnEntry(T data)
        {
            this.requestedPosition = -1;
            storedFsmData = data;
            FsmEvent evt = data.Data as FsmEvent;
            switch (evt.Name)
            {
                case "eventMoveToPrescan":
                    // Prescan and scan add SlidePos - 1 to a base. For slide 3, prescan gives 16 +
                    // 2 = 18 and scan gives 32 + 2 = 34.
                    this.requestedPosition = 16;
                    this.requestedPosition += data.SlidePos - 1;
                    break;
                case "eventMoveToScan":
                    this.requestedPosition = 32;
                    this.requestedPosition += data.SlidePos - 1;
                    break;  
                case "eventMoveToSafe":
                    // Safe, and any unrecognised event, both request position 1.
                    this.requestedPosition = 1;
                    break;
                default:
                    this.requestedPosition = 1;
                    break;
            }
            if(log.IsDebugEnabled)
            {
                log.DebugFormat("InteractiveFsm:ActionHandlerStateMoveToPosOnEntry {0}", this.requestedPosition);
            }

            // Anything above 35 is rejected. For example, a scan of slide 5 gives 32 + 4 = 36 and
            // goes to error.
            if (this.requestedPosition <= 35)
            {
                if ((int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition != this.requestedPosition)
                {
                    // Removing before adding keeps a single subscription even if this state is
                    // entered again without passing through Idle.
                    ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
                    ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled += SlideScannerPositionSettled;
                    ScanManager.Instance.SlideScanner.SlideScannerPosition = (SlideScannerPositions)this.requestedPosition;
                    ScanManager.Instance.SlideScanner.Apply();
                    // SlideScannerPositionSettled stops this timer once the target is reached.
                    this.waitForSettledTimer.Interval = wait4StagePositioning;
                    this.waitForSettledTimer.Start();
                }
                else
                {
                    // Already at the target: no hardware command and no timer, so the task
                    // finishes immediately.
                    Trigger(this.eventFinished, data);
                    // Rücksprung auf das Parent Fsm
                    if (this.storedFsmData != null && this.storedFsmData.Parent != null)
                    {
                        ((IFsm<T>)this.storedFsmData.Parent).Trigger(this.storedFsmData.ParentExpectedFinishedTrigger, this.storedFsmData);
                    }                        
                    else
                        log.Error("InteractiveFsm: ActionHandlerStateMoveToPosOnEntry - no parent fsm data");
                }
            }
            else
            {
                // eventError takes MoveToPos back to Idle. The parent is then sent eventError
                // rather than its expected finished trigger.
                Trigger(this.eventError, data);
                // Rücksprung auf das Parent Fsm
                if (this.storedFsmData != null && this.storedFsmData.Parent != null)
                {
                    ((IFsm<T>)this.storedFsmData.Parent).Trigger(this.eventError, this.storedFsmData);
                }
                else
                    log.Error("InteractiveFsm: ActionHandlerStateMoveToPosOnEntry - no parent fsm data");

                log.Error("InteractiveFsm: ActionHandlerStateMoveToPosOnEntry - wrong positioning request!!");
            }
        }
        
        private void ActionHandlerStateMoveToPosOnExit(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("InteractiveFsm:ActionHandlerStateMoveToPosOnExit");
            }
        }

        /// <summary>
        /// Unloads the task's tray if it is the loaded one, and otherwise loads the requested tray.
        /// The outcome arrives in SlideScannerLoadedTray_Changed, or in the timeout handler if
        /// nothing settles in time.
        /// </summary>
        private void ActionHandlerUnloadLoadTrayOnEntry(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("InteractiveFsm:ActionHandlerUnloadLoadTrayOnEntry");
            }

            // Removed again when the handler fires, or on Idle entry.
            ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTraySettled += SlideScannerLoadedTray_Changed;

            storedFsmData = data;

            HardwareFunction loadTrayFunc = null;
            
            // An unload is chosen only when a tray is loaded and it is the task's tray. Setting
            // TrayPos to 0 is what later tells the handler that this was a pure unload and it
            // should finish instead of loading.
            if (ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray > 0 && ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray == data.TrayPos)
            {
                storedFsmData.TrayPos = 0;
                loadTrayFunc = ScanManager.Instance.SlideScanner.UnloadTray();
                this.waitForSettledTimer.Interval = wait4UnloadTrayOnly;
            }
            else
            {
                loadTrayFunc = ScanManager.Instance.SlideScanner.LoadTray(data.TrayPos);
                this.waitForSettledTimer.Interval = wait4UnloadLoadTray;
            }

            // ExecuteAsync starts the command without waiting for it. Completion is signalled by
            // the settled event, and a hang is caught by the timer started next.
            loadTrayFunc.ExecuteAsync();
            this.waitForSettledTimer.Start();
        }   
        #endregion

        #region Event Handler
        private void Fsm_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("InteractiveFsm: StateChanged from {0} to {1}", e.OldState, e.NewState);
            }
        }

        /// <summary>
        /// Decides the next step from the loaded slot. If a tray is loaded and the task was
        /// eventLoadTray, it finishes. If a tray is loaded for any other task, it triggers
        /// eventMoveTrayWithStage, which CndIsTrayOnStage routes to MoveToPos or Idle. If no tray
        /// is loaded and TrayPos is 0, it finishes as a pure unload. If no tray is loaded and
        /// TrayPos is set, it triggers eventLoadTray to re-enter UnloadLoadTray and load.
        /// </summary>
        private void SlideScannerLoadedTray_Changed(object sender, EventArgs e)
        {
            // Stopped first so the timeout cannot fire while the result is being handled.
            this.waitForSettledTimer.Stop();

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("InteractiveFsm:SlideScannerLoadedTray_Changed");
            }
            ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTraySettled -= SlideScannerLoadedTray_Changed;

            if (ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray > 0)
            {
                // FrameOfInterest follows the slot number of the tray now loaded.
                ScanManager.Instance.FrameOfInterest = ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray;

                if (storedFsmData.LastEvent.Equals(eventLoadTray))
                {
                    Trigger(this.eventFinished, storedFsmData);
                    // Rücksprung auf das Parent Fsm
                    if (this.storedFsmData != null && this.storedFsmData.Parent != null)
                    {
                        ((IFsm<T>)this.storedFsmData.Parent).Trigger(storedFsmData.ParentExpectedFinishedTrigger, this.storedFsmData);
                    }
                    else
                    {
                        log.ErrorFormat("InteractiveFsm: SlideScannerLoadedTray_Changed - no parent fsm data");
                    }      
                }
                else
                {
                    Thread.Sleep(25);
                    Trigger(this.eventMoveTrayWithStage, storedFsmData);
                }
            }
            else
            {
                if (storedFsmData.TrayPos == 0)
                {
                    Trigger(this.eventFinished, storedFsmData);
                    // Rücksprung auf das Parent Fsm
                    if (this.storedFsmData != null && this.storedFsmData.Parent != null)
                    {
                        ((IFsm<T>)this.storedFsmData.Parent).Trigger(storedFsmData.ParentExpectedFinishedTrigger, this.storedFsmData);
                    }
                    else
                    {
                        log.ErrorFormat("InteractiveFsm: SlideScannerLoadedTray_Changed - no parent fsm data");
                    }      
                }
                else
                {
                    Trigger(this.eventLoadTray, storedFsmData);
                }
            }
        }

        /// <summary>
        /// Called for every settled position. Positions other than requestedPosition are ignored,
        /// and the timer keeps running until the target or the timeout arrives.
        /// </summary>
        private void SlideScannerPositionSettled(object sender, EventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("InteractiveFsm: SlideScannerPositionSettled {0} / {1} ", ScanManager.Instance.SlideScanner.ActualSlideScannerPosition, (SlideScannerPositions)requestedPosition);
            }

            if ((int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition == this.requestedPosition)
            {
                this.waitForSettledTimer.Stop();
                // Reset here so that a later settled event at the same position cannot finish the
                // task a second time.
                this.requestedPosition = -1;
                ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
                ScanManager.Instance.FrameOfInterest = ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray;
                Trigger(this.eventFinished, storedFsmData);
                // Rücksprung auf das Parent Fsm
                if (this.storedFsmData != null && this.storedFsmData.Parent != null)
                {
                    ((IFsm<T>)this.storedFsmData.Parent).Trigger(this.storedFsmData.ParentExpectedFinishedTrigger, this.storedFsmData);
                }
                else
                {
                    log.ErrorFormat("InteractiveFsm: SlideScannerPositionSettled - no parent fsm data");
                }      
            }
        }
        #endregion

        #region Timer Events
        /// <summary>
        /// Runs on a timer thread, not the caller's. The action label is found by comparing
        /// Interval with the three waits; for example, 30000 gives "Unload tray".
        /// </summary>
        private void WaitForSettledTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            string action = string.Empty;
            if (this.waitForSettledTimer.Interval == wait4StagePositioning)
                action = "Stage positioning";
            else if (this.waitForSettledTimer.Interval == wait4UnloadTrayOnly)
                action = "Unload tray";
            else if (this.waitForSettledTimer.Interval == wait4UnloadLoadTray)
                action = "Unload-Load tray";
                
            // A stage-move timeout is only logged, with its target position. A tray timeout is
            // also shown to the user as a localized error, with the action appended to the second
            // text.
            if (CurrentState == StateMoveToPos)
            {
                log.ErrorFormat("InteractiveFsm: WaitForSettledTimer_Elapsed for action {0} in state {1}!! Target position: {2} ", action, CurrentState, (SlideScannerPositions)this.requestedPosition);
            }
            else
            {
                log.ErrorFormat("InteractiveFsm: WaitForSettledTimer_Elapsed for action {0} in state {1}!!", action, CurrentState);

                string msg1 = Localizer.Instance.GetString("SlideScannerGeneralMessages_LoadingError", "Loading error occoured!");
                string msg2 = Localizer.Instance.GetString("SlideScannerGeneralMessages_LoadingErrorMessage", "Timer elapsed during ");

                msg2 = msg2 + action + " !!!";

                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, msg1, msg2));
            }

            // For a tray timeout, requestedPosition holds whatever the last move left, which is -1
            // after a move that completed.
            SlideItem slideItem = ScanManager.Instance.GetSlideItem(storedFsmData.TrayPos,storedFsmData.SlidePos);
            if (slideItem != null)
                slideItem.LastError = "WaitForSettledTimer elapsed for action " + action + " for position " + (SlideScannerPositions)this.requestedPosition + " !";

            FsmEvent evt;
            // If the scanner reports Blocked, the task is stopped. Otherwise it counts as an error
            // and the control FSM is flagged to finish with a warning; both events lead the
            // working states back to Idle.
            if (ScanManager.Instance.SlideScanner.SlideScannerWorkingState == SlideScannerWorkingStates.Blocked)
            {
                evt = eventStop;
            }
            else
            {
                evt = eventError;
                ScanManager.Instance.ControlFsm.FinishedWithWarning = true;
            }
            
            // On success the parent gets its ParentExpectedFinishedTrigger, but on timeout it is
            // sent the same stop or error event used here.
            Trigger(evt, storedFsmData);
            // Rücksprung auf das Parent Fsm
            if (this.storedFsmData != null && this.storedFsmData.Parent != null)
            {
                ((IFsm<T>)this.storedFsmData.Parent).Trigger(evt, this.storedFsmData);
            }
            else
            {
                log.ErrorFormat("InteractiveFsm: WaitForSettledTimer_Elapsed - no parent fsm data");
            }   

        }

        #endregion
    }

}
