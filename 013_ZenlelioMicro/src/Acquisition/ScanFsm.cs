/*
 * Runs an automatic slide-scanning job as a state machine. For each slide it ensures a preview,
 * moves to the scan position, acquires coarse and fine focus maps, optionally records a shading
 * reference, scans, and may stitch offline before fetching the next slide. Each Run state's entry
 * handler starts asynchronous work, and callbacks from ExperimentManager, the camera or stitching
 * move the matching Wait state on. Preview, positioning and unloading are delegated to two child
 * machines that report back through the data's Parent. Job state lives in fields that GetJobData,
 * CndMoreSlidesToScan and the Finished handler set and reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// State machine whose Run states start work and whose Wait states are left only from event
    /// callbacks. Every internal trigger passes storedFsmData, so transitions and handlers see the
    /// cloned job data rather than whatever the caller passed.
    /// </summary>
    internal class ScanFsm<T> : FsmSynch<T> where T : FsmData
    {
        #region Private constants
        /// <summary>
        /// State names are plain strings, and CurrentState is compared against these fields
        /// throughout the event handlers. Renaming a value changes nothing else, but two fields
        /// with the same value would merge their states.
        /// </summary>
        private readonly string StateGetJobData = "GetJobData";
        private readonly string StateMoveToScanPosition = "MoveToScanPosition";
        private readonly string StateRunFocusMapExperiment = "RunFocusMapExperiment";
        private readonly string StateRunFocusMapFineExperiment = "RunFocusMapFineExperiment";
        private readonly string StateRunScanExperiment = "RunScanExperiment";
        private readonly string StateCheckPreview = "CheckPreview";
        private readonly string StateRunPreview = "RunPreview";
        private readonly string StateWait4Preview = "Wait4Preview";
        private readonly string StateWait4ScanExperiment = "Wait4ScanExperiment";
        private readonly string StateWait4FocusMapExperiment = "Wait4FocusMapExperiment";
        private readonly string StateWait4FocusMapFineExperiment = "Wait4FocusMapFineExperiment";
        private readonly string StateWait4OfflineStitching = "StateWait4OfflineStitching";
        private readonly string StateFinished = "Finished";
        private readonly string StateStopped = "Stopped";
        private readonly string StateIdle = "Idle";
        private readonly string StateError = "Error";
        private readonly string StateUnloadLastUsedTray = "UnloadLastUsedTray";
        private readonly string StateRunDefineShading = "RunDefineShading";
        #endregion Private constants

        #region Private Fields
        /// <summary>
        /// Clone of the job data taken on each entry to GetJobData and passed with every internal
        /// trigger. It is reset to default in Finished, so a null value marks "no job running" and
        /// lets the next GetJobData capture the parent machine again.
        /// </summary>
        private T storedFsmData = default(T);
        /// <summary>
        /// Tray and slide of the slide in work, written by GetNextSlide2Process in
        /// CndMoreSlidesToScan. A slide position of zero or less ends the job.
        /// </summary>
        private int trayPosCurrent;
        /// <summary>
        /// Tray of the slide processed before the current lookup. UnloadLastUsedTray unloads it,
        /// and Finished resets it to 0 so a new job does not unload a tray from an earlier one.
        /// </summary>
        private int lastUsedTrayPos;
        private int slidePosCurrent;
        /// <summary>
        /// Profile of the current slide, loaded lazily by CndHasPrescanPreview and cleared on every
        /// slide lookup. The Run handlers and CndIsDefineShadingNeeded treat null as "no profile
        /// available".
        /// </summary>
        private ScanProfile scanProfile;
        private SlideItem slItem;
        /// <summary>
        /// Machine that started this job, taken from the data's Parent on the first GetJobData of a
        /// job; Finished triggers eventFinished on it.
        /// </summary>
        private Fsm<T> parentFsm;
        private bool isPauseRequested = false;
        /// <summary>
        /// True while a child machine owns the stop handling for a step (positioning, preview error
        /// input). While it is set, entering Stopped neither stops the experiment nor fires
        /// eventStop. It is cleared on entry to every Run experiment state and in Finished.
        /// </summary>
        private bool stopHandledInClientFSM = false;
        private LoaderDoor loaderDoor;
        private TrayChanger trayChanger;
        /// <summary>
        /// Stage position that the shading-completion handler moves back to after the reference has
        /// been recorded.
        /// </summary>
        private double actualPositionX;
        private double actualPositionY;
        /// <summary>
        /// Output image of the running stitching function, kept in a field because it is saved and
        /// closed only in OnStitchingFunctionCompleted.
        /// </summary>
        private ImageDocument outputOfflineStitching;
        /// <summary>
        /// Experiment started last; DeviceManager_ExperimentStateChanged uses it to decide which
        /// image-file property of the slide receives the finished experiment's name.
        /// </summary>
        private ScanExperiments currentExperiment;
        private PreviewScanFsm<T> fsmPreviewScan;
        private InteractiveFsm<T> fsmInteractive;
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanFsm<T>));
        #endregion Private Fields

        #region Private events
        /// <summary>
        /// Events come from the shared Events.FsmEvents table, so these instances match the ones
        /// the child machines fire back. eventUnLoadingFinished is created here and reaches a child
        /// only as the expected reply trigger of the unload request.
        /// </summary>
        private FsmEvent eventLoadSlide = Events.FsmEvents["eventLoadSlide"];
        private FsmEvent eventStartScan = Events.FsmEvents["eventStartScan"];
        private FsmEvent eventPreviewStarted = Events.FsmEvents["eventPreviewStarted"];
        private FsmEvent eventFocusMapStarted = Events.FsmEvents["eventFocusMapStarted"];
        private FsmEvent eventSkipSlide = Events.FsmEvents["eventSkipSlide"];
        private FsmEvent eventExperimentStarted = Events.FsmEvents["eventExperimentStarted"];
        private FsmEvent eventNextSlide = Events.FsmEvents["eventNextSlide"];
        private FsmEvent eventInitialize = Events.FsmEvents["eventInitialize"];
        private FsmEvent eventStop = Events.FsmEvents["eventStop"];
        private FsmEvent eventFinished = Events.FsmEvents["eventFinished"];
        private FsmEvent eventError = Events.FsmEvents["eventError"];
        private FsmEvent eventUnLoadingFinished = new FsmEvent("eventUnLoadingFinished");
        private FsmEvent eventContinue = Events.FsmEvents["eventContinue"];
        #endregion Private events

        #region Constructors (1)
        /// <summary>
        /// Wires the transition table and entry handlers, then creates and starts the preview and
        /// interactive child machines with the same data. The children are started here, before any
        /// job, so they can accept triggers as soon as the first slide needs them.
        /// </summary>
        public ScanFsm(T data)
            : base(data)
        {
            this.StateChanged += new EventHandler<StateChangedEventArgs>(Fsm_StateChanged);
            this.Name = "ScanFsm";

            // transitions
            this.AddTransition(StartState, FsmEvent.NoEvent, null, this.StateIdle);
            // Idle and Finished both accept eventStartScan, so a finished machine can start the
            // next job without being restarted. Stopped only leads on to Finished.
            this.AddTransition(this.StateIdle, this.eventStartScan, null, this.StateGetJobData);
            this.AddTransition(this.StateIdle, this.eventStop, null, this.StateFinished);
            this.AddTransition(this.StateFinished, this.eventStartScan, null, this.StateGetJobData);
            this.AddTransition(this.StateFinished, this.eventStop, null, this.StateFinished);
            this.AddTransition(this.StateStopped, this.eventStop, null, this.StateFinished);
            this.AddTransition(this.StateStopped, this.eventFinished, null, this.StateFinished);

            // eventLoadSlide is fired by GetJobData. CndMoreSlidesToScan advances to the next
            // slide as a side effect: a slide leads to CheckPreview, no slide leads to unloading
            // the last tray.
            this.AddTransition(this.StateGetJobData, this.eventLoadSlide, this.CndMoreSlidesToScan, true, this.StateCheckPreview);
            this.AddTransition(this.StateGetJobData, this.eventLoadSlide, this.CndMoreSlidesToScan, false, this.StateUnloadLastUsedTray);
            this.AddTransition(this.StateGetJobData, this.eventFinished, null, this.StateFinished);
            this.AddTransition(this.StateGetJobData, this.eventStop, null, this.StateStopped);

            // The CheckPreview entry handler always fires eventFinished; if no preview exists for
            // this tray and slide, the preview is taken first. eventContinue re-enters the state
            // after a pause.
            this.AddTransition(this.StateCheckPreview, this.eventFinished, this.CndPreviewAvailable, true, this.StateMoveToScanPosition);
            this.AddTransition(this.StateCheckPreview, this.eventFinished, this.CndPreviewAvailable, false, this.StateRunPreview);
            this.AddTransition(this.StateCheckPreview, this.eventContinue, null, this.StateCheckPreview);

            // Without a prescan preview the coarse focus map runs first; with one, the coarse map
            // is skipped and the fine focus map starts directly. CndHasPrescanPreview also loads
            // scanProfile here, which later states depend on.
            this.AddTransition(this.StateMoveToScanPosition, this.eventFinished, this.CndHasPrescanPreview, false, this.StateRunFocusMapExperiment);
            this.AddTransition(this.StateMoveToScanPosition, this.eventFinished, this.CndHasPrescanPreview, true, this.StateRunFocusMapFineExperiment);
            this.AddTransition(this.StateMoveToScanPosition, this.eventStop, null, this.StateStopped);
            this.AddTransition(this.StateMoveToScanPosition, this.eventError, null, this.StateError);
            this.AddTransition(this.StateMoveToScanPosition, this.eventContinue, null, this.StateMoveToScanPosition);

            // Wait4Preview is left on eventFinished from the preview machine. A slide that still
            // needs user input is passed over by going back to GetJobData; otherwise scanning goes
            // on at the scan position.
            this.AddTransition(this.StateRunPreview, this.eventPreviewStarted, null, this.StateWait4Preview);
            this.AddTransition(this.StateRunPreview, this.eventStop, null, this.StateStopped);
            this.AddTransition(this.StateRunPreview, this.eventError, null, this.StateError);

            this.AddTransition(this.StateWait4Preview, this.eventFinished, this.CndIsInputRequired, true, this.StateGetJobData);
            this.AddTransition(this.StateWait4Preview, this.eventFinished, this.CndIsInputRequired, false, this.StateMoveToScanPosition);
            // Stop in Wait4Preview goes through CndIsWait4PreviewState, which forwards the stop to
            // the preview machine and always returns true.
            this.AddTransition(this.StateWait4Preview, this.eventStop, this.CndIsWait4PreviewState, true, this.StateStopped);
            this.AddTransition(this.StateWait4Preview, this.eventError, null, this.StateError);

            // Each Run state moves to its Wait state once the experiment has started, returns to
            // GetJobData on eventSkipSlide when a check fails, and re-enters itself on
            // eventContinue after a pause.
            this.AddTransition(this.StateRunFocusMapExperiment, this.eventFocusMapStarted, null, this.StateWait4FocusMapExperiment);
            this.AddTransition(this.StateRunFocusMapExperiment, this.eventSkipSlide, null, this.StateGetJobData);
            this.AddTransition(this.StateRunFocusMapExperiment, this.eventStop, null, this.StateStopped);
            this.AddTransition(this.StateRunFocusMapExperiment, this.eventContinue, null, this.StateRunFocusMapExperiment);

            // A finished coarse map always leads to the fine map; an invalid coarse map arrives as
            // eventSkipSlide from ExperimentManager_PropertyChanged.
            this.AddTransition(this.StateWait4FocusMapExperiment, this.eventFinished, null, this.StateRunFocusMapFineExperiment);
            this.AddTransition(this.StateWait4FocusMapExperiment, this.eventSkipSlide, null, this.StateGetJobData);
            this.AddTransition(this.StateWait4FocusMapExperiment, this.eventStop, null, this.StateStopped);
            this.AddTransition(this.StateWait4FocusMapExperiment, this.eventError, null, this.StateError);

            this.AddTransition(this.StateRunFocusMapFineExperiment, this.eventFocusMapStarted, null, this.StateWait4FocusMapFineExperiment);
            this.AddTransition(this.StateRunFocusMapFineExperiment, this.eventSkipSlide, null, this.StateGetJobData);
            // In this state eventStop leads straight to Finished, not through Stopped.
            this.AddTransition(this.StateRunFocusMapFineExperiment, this.eventStop, null, this.StateFinished);
            this.AddTransition(this.StateRunFocusMapFineExperiment, this.eventContinue, null, this.StateRunFocusMapFineExperiment);

            // After the fine map, the shading reference is recorded only when
            // CndIsDefineShadingNeeded holds. Both paths end in RunScanExperiment.
            this.AddTransition(this.StateWait4FocusMapFineExperiment, this.eventFinished, this.CndIsDefineShadingNeeded, false, this.StateRunScanExperiment);
            this.AddTransition(this.StateWait4FocusMapFineExperiment, this.eventFinished, this.CndIsDefineShadingNeeded, true, this.StateRunDefineShading);
            this.AddTransition(this.StateWait4FocusMapFineExperiment, this.eventStop, null, this.StateStopped);
            this.AddTransition(this.StateWait4FocusMapFineExperiment, this.eventError, null, this.StateError);

            // RunDefineShading is left only by eventFinished or eventSkipSlide; its handler fires
            // eventFinished even when no reference could be recorded.
            this.AddTransition(this.StateRunDefineShading, this.eventFinished, null, this.StateRunScanExperiment);
            this.AddTransition(this.StateRunDefineShading, this.eventSkipSlide, null, this.StateGetJobData);

            this.AddTransition(this.StateRunScanExperiment, this.eventExperimentStarted, null, this.StateWait4ScanExperiment);
            this.AddTransition(this.StateRunScanExperiment, this.eventSkipSlide, null, this.StateGetJobData);
            this.AddTransition(this.StateRunScanExperiment, this.eventStop, null, this.StateStopped);
            this.AddTransition(this.StateRunScanExperiment, this.eventContinue, null, this.StateRunScanExperiment);

            // With offline stitching the slide is finished only after the stitching callback;
            // without it the next slide is fetched at once.
            this.AddTransition(this.StateWait4ScanExperiment, this.eventFinished, this.CndWithOfflineStitching, false, this.StateGetJobData);
            this.AddTransition(this.StateWait4ScanExperiment, this.eventFinished, this.CndWithOfflineStitching, true, this.StateWait4OfflineStitching);
            this.AddTransition(this.StateWait4ScanExperiment, this.eventStop, null, this.StateStopped);
            this.AddTransition(this.StateWait4ScanExperiment, this.eventError, null, this.StateError);

            this.AddTransition(this.StateWait4OfflineStitching, this.eventFinished, null, this.StateGetJobData);
            this.AddTransition(this.StateWait4OfflineStitching, this.eventStop, null, this.StateStopped);
            this.AddTransition(this.StateWait4OfflineStitching, this.eventError, null, this.StateError);

            // The Error entry handler leaves on its own: eventSkipSlide goes on to the next slide,
            // and eventFinished ends the job when there is no slide item.
            this.AddTransition(this.StateError, this.eventStop, null, this.StateStopped);
            this.AddTransition(this.StateError, this.eventSkipSlide, null, this.StateGetJobData);
            this.AddTransition(this.StateError, this.eventFinished, null, this.StateFinished);

            // eventUnLoadingFinished arrives either directly or from the interactive machine as
            // its expected reply; both end in Finished.
            this.AddTransition(this.StateUnloadLastUsedTray, this.eventUnLoadingFinished, null, this.StateFinished);
            this.AddTransition(this.StateUnloadLastUsedTray, this.eventStop, null, this.StateStopped);
            this.AddTransition(this.StateUnloadLastUsedTray, this.eventError, null, this.StateError);

            // outs
            this[this.StateGetJobData].OnEntry = new ActionHandler<T>(ActionHandlerStateGetJobDataOnEntry);
            // Idle, Wait4Preview and the Wait4 experiment states have no entry handler; they are
            // left only through triggers from callbacks or child machines.
            this[this.StateStopped].OnEntry = new ActionHandler<T>(ActionHandlerStateStoppedOnEntry);
            this[this.StateFinished].OnEntry = new ActionHandler<T>(ActionHandlerStateFinishedOnEntry);
            this[this.StateMoveToScanPosition].OnEntry = new ActionHandler<T>(ActionHandlerStateMoveToScanPositionOnEntry);
            this[this.StateCheckPreview].OnEntry = new ActionHandler<T>(ActionHandlerStateStateCheckPreview);
            this[this.StateRunPreview].OnEntry = new ActionHandler<T>(ActionHandlerStateRunPreviewOnEntry);
            this[this.StateRunFocusMapExperiment].OnEntry = new ActionHandler<T>(ActionHandlerStateRunFocusMapExperimentOnEntry);
            this[this.StateRunFocusMapFineExperiment].OnEntry = new ActionHandler<T>(ActionHandlerStateRunFocusMapFineExperimentOnEntry);
            this[this.StateRunDefineShading].OnEntry = new ActionHandler<T>(this.ActionHandlerStateRunDefineShadingOnEntry);
            this[this.StateRunScanExperiment].OnEntry = new ActionHandler<T>(ActionHandlerStateRunScanExperimentOnEntry);
            this[this.StateWait4OfflineStitching].OnEntry = new ActionHandler<T>(ActionHandlerStateOfflineStitching);
            this[this.StateError].OnEntry = new ActionHandler<T>(ActionHandlerStateErrorOnEntry);
            this[this.StateUnloadLastUsedTray].OnEntry = new ActionHandler<T>(ActionHandlerStateUnloadLastUsedTrayOnEntry);


            // start child fsms 
            this.fsmPreviewScan = new PreviewScanFsm<T>(data);
            // Each child machine gets its own start here and is restarted with default data
            // whenever a job finishes.
            this.fsmPreviewScan.Start(data);
            this.fsmInteractive = new InteractiveFsm<T>(data);
            this.fsmInteractive.Start(data);
        } 
        #endregion

        #region Public members

        /// <summary>
        /// Setting true either pauses a running experiment in one of the three Wait4 experiment
        /// states and waits for the loader door, or hands the pause to the preview machine during a
        /// prescan preview. In any other state the flag only stays set, so the next Run handler
        /// opens the door instead of starting work. Setting the same value again does nothing.
        /// </summary>
        public bool IsPauseRequested
        {
            get
            {
                return this.isPauseRequested;
            }

            set
            {
                if (this.isPauseRequested != value)
                {
                    this.isPauseRequested = value;
                    if (this.isPauseRequested)
                    {
                        if (this.CurrentState == StateWait4FocusMapExperiment
                            || this.CurrentState == StateWait4FocusMapFineExperiment
                            || this.CurrentState == StateWait4ScanExperiment)
                        {
                            if (ExperimentManager.Instance.IsExperimentRunning)
                            {
                                ExperimentManager.Instance.PauseExperiment();

                                if (this.loaderDoor == null)
                                {
                                    this.loaderDoor = Microscope.Instance.GetDeviceByLocation("MTBLoaderDoor") as LoaderDoor;
                                }

                                // Removing before adding keeps exactly one door subscription even
                                // if a pause is requested several times.
                                this.loaderDoor.ActualPositionSettled -= this.LoaderDoorActualPositionSettled;
                                this.loaderDoor.ActualPositionSettled += this.LoaderDoorActualPositionSettled;
                            }
                        }
                        else if (this.CurrentState == StateWait4Preview
                                  && this.slItem != null && this.slItem.AdaptedProfile2Use != null
                                  && this.slItem.AdaptedProfile2Use.MakePrescanPreview)
                        {
                            // if interactive state will be entered only on wait4preview - not during the first interactive guess!
                            this.IsPauseRequested = false;
                            // The own flag has just been cleared by the recursive set (true to
                            // false takes no further branch), so only the preview machine treats
                            // the request as a pause.
                            this.fsmPreviewScan.IsPauseRequested = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// StartState counts as idle too, since the machine moves on to Idle only through the
        /// NoEvent transition.
        /// </summary>
        public bool IsIdle()
        {
            return this.CurrentState == StateIdle || this.CurrentState == StartState;
        }

        #endregion Public members

        #region Conditions

        /// <summary>
        /// Has side effects: it clears scanProfile, remembers the previous tray as lastUsedTrayPos,
        /// and fetches the next slide into slItem, trayPosCurrent and slidePosCurrent. For example,
        /// with tray 2 in work and no slides left, lastUsedTrayPos becomes 2 and a slide position
        /// of 0 returns false, which leads to unloading tray 2.
        /// </summary>
        private bool CndMoreSlidesToScan(T data)
        {
            // scanProfile is only valid during a running scanjob!
            this.scanProfile = null;

            // A tray position of zero or less means no tray was in work, so the last used tray is
            // kept unchanged.
            if (this.trayPosCurrent > 0)
            {
                this.lastUsedTrayPos = this.trayPosCurrent;
            }

            this.slItem = ScanManager.Instance.GetNextSlide2Process(false, 0, out this.trayPosCurrent, out this.slidePosCurrent);

            if (this.slItem != null)
            {
                // init local variables
                this.slItem.SlideProcessingStateValue = 0;
                this.slItem.TimeStartScan = DateTime.UtcNow;
            }

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm: CndMoreSlidesToScan - Next Tray / Slide {0}, {1}", this.trayPosCurrent, this.slidePosCurrent);
            }

            if (this.slidePosCurrent <= 0)
            {
                // Stop scan job
                return false;
            }

            return true;
        }

        private bool CndPreviewAvailable(T data)
        {
            return ScanManager.Instance.IsPreviewAvailable(this.trayPosCurrent, this.slidePosCurrent);
        }

        /// <summary>
        /// Read after the preview finished; a slide flagged for input is not scanned in this pass.
        /// </summary>
        private bool CndIsInputRequired(T data)
        {
            return this.slItem.SlideProcessingState == SlideState.Slide_InputRequired;
        }

        /// <summary>
        /// Loads the profile only if it is still null, so it is fetched once per slide; the Run
        /// handlers and CndIsDefineShadingNeeded reuse it. With no profile this returns false,
        /// which leads to the coarse focus map, whose handler then skips the slide.
        /// </summary>
        private bool CndHasPrescanPreview(T data)
        {
            if (this.scanProfile == null)
            {
                this.scanProfile = ScanManager.Instance.GetScanProfile(this.trayPosCurrent, this.slidePosCurrent);

                if (this.scanProfile == null)
                {
                    log.ErrorFormat("ScanFsm: CndHasPrescanPreview: No scan profile available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                    return false;
                }
            }

            return this.scanProfile.MakePrescanPreview;
        }

        /// <summary>
        /// Option read with true as its default, so without a setting the last tray is unloaded at
        /// the end of the job.
        /// </summary>
        private bool CndUnloadTray(T data)
        {
            return Zenlelio.Micro.Options.Instance.GetValue("UnloadLastTrayAfterScanIsFinished", true);
        }

        /*-----------------------------------------------------------------------* 
         * CndIsWait4PreviewState:                                    
         *-----------------------------------------------------------------------*/
        private bool CndIsWait4PreviewState(T data)
        {
            // call the PreviewScanFsm to do the inputs due to the error state - and after that re-fire the eventFinished to move on within
            // the current ScanFsm state to wait4preview  
            if (this.CurrentState == this.StateWait4Preview)
            {
                // store the "original" trigger to wait for the answer ("eventContinue")
                data.ParentExpectedFinishedTrigger = Events.FsmEvents["eventFinished"];
                // Sets this machine as the parent that the preview machine reports back to.
                data.Parent = this;

                // block further processing of the stop event in the parent fsm
                this.stopHandledInClientFSM = true;

                // trigger the client's interactive fsm to wait for the sub-sub-fsm to process the error 
                this.fsmPreviewScan.Trigger(data.CurrentEvent, data);
            }

            // Always true, so eventStop in Wait4Preview always leads to Stopped; there
            // stopHandledInClientFSM, set just above, keeps the stop handling out of this machine.
            return true;
        }

        /// <summary>
        /// Needs the profile loaded by CndHasPrescanPreview; it holds only for automatic
        /// brightfield shading, so a fluorescence profile never records a reference here.
        /// </summary>
        private bool CndIsDefineShadingNeeded(T data)
        {
            if (this.scanProfile == null)
            {
                return false;
            }

            return this.scanProfile.AutoDefineShadingBF && !this.scanProfile.IsFluorescense;
        }

        /// <summary>
        /// Reads the profile's common stitching mode; the experiment-finished handler reads the
        /// same setting from the slide's adapted profile instead.
        /// </summary>
        private bool CndWithOfflineStitching(T data)
        {
            return this.scanProfile.ScanProfileCommonData.StitchingMode == StitchingModes.Offline;
        }

        #endregion Conditions

        #region OutActions

        /*-----------------------------------------------------------------------
         * Do all available checks for the given job  
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateStateCheckPreview(T data)
        {
            // Always reports eventFinished; CndPreviewAvailable on the transition decides whether
            // a preview must still be taken.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm: ActionHandlerStateStateCheckPreview");
            }

            this.Trigger(this.eventFinished, this.storedFsmData);
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateGetJobDataOnEntry:                                  
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateGetJobDataOnEntry(T data)
        {
            // Clones the incoming data so later changes by the caller do not affect the running
            // job. The parent machine is captured only on the first entry of a job, because later
            // entries get storedFsmData, not the caller's data.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm: ActionHandlerStateGetJobDataOnEntry");
            }

            // A slide skipped after subscribing leaves both handlers attached while no experiment
            // of this machine runs, so they are detached before the next slide.
            ExperimentManager.Instance.PropertyChanged -= this.ExperimentManager_PropertyChanged;
            DeviceManager.Instance.ServiceResponseAvailable -= this.DeviceManager_ExperimentStateChanged;

            if (data != null)
            {
                if (this.storedFsmData == null)
                {
                    this.parentFsm = data.Parent as Fsm<T>;
                }

                this.storedFsmData = data.Clone() as T;
            }
            else
            {
                log.ErrorFormat("ScanFsm: ActionHandlerStateGetJobDataOnEntry - no data provided.");
                // Without data the job ends at once; Finished then notifies the parent only if it
                // was captured earlier.
                this.Trigger(this.eventFinished, default(T));
                return;
            }

            // Fires eventLoadSlide, which runs CndMoreSlidesToScan and so picks the next slide.
            this.Trigger(this.eventLoadSlide, this.storedFsmData);
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateStoppedOnEntry:                                     
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateStoppedOnEntry(T data)
        {
            // Does nothing to the experiment or the parent when a child machine owns the stop.
            // Otherwise a running experiment is stopped and ExperimentManager_PropertyChanged
            // finishes the stop once it ends; with no experiment running, the parent is told the
            // job finished and eventStop moves on to Finished.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm: ActionHandlerStateStoppedOnEntry");
            }

            if (this.stopHandledInClientFSM == false)
            {
                if (ExperimentManager.Instance.IsExperimentRunning)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("ScanFsm: ActionHandlerStateStoppedOnEntry calling ExperimentManager.Instance.StopExperiment()");
                    }

                    ExperimentManager.Instance.StopExperiment();
                }
                else
                {
                    // overwrite changes done in ActionHandlerStateGetJobDataOnEntry using storedData
                    if (this.storedFsmData != null && this.storedFsmData.Parent != null)
                    {
                        ((IFsm<T>)this.storedFsmData.Parent).Trigger(this.eventFinished, default(T));
                    }

                    this.Trigger(this.eventStop, this.storedFsmData);
                }
            }

            // The current slide is marked stopped in every case, with its progress value reset to
            // 0.
            if (this.slItem != null)
            {
                this.slItem.SlideProcessingState = SlideState.Slide_Stopped;
                this.slItem.SlideProcessingStateValue = 0;
            }
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateErrorOnEntry:                                  
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateErrorOnEntry(T data)
        {
            // Stops any running experiment, then either skips to the next slide or ends the job.
            // WizardRequest true skips the slide without marking it.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm: ActionHandlerStateErrorOnEntry");
            }

            // an error occurred ...
            if (ExperimentManager.Instance.IsExperimentRunning)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("ScanFsm: ActionHandlerStateErrorOnEntry calling ExperimentManager.Instance.StopExperiment()");
                }

                ExperimentManager.Instance.StopExperiment();
            }

            //remove check during UnloadTray
            if (data.WizardRequest == false)
            {
                // Any error outside a wizard request makes the whole control run end with a
                // warning.
                ScanManager.Instance.ControlFsm.FinishedWithWarning = true;

                // slItem is null after CndMoreSlidesToScan found no further slide, so an error
                // then can only come from unloading the last tray, and the job is ended instead of
                // fetching another slide.
                if (this.slItem != null)
                {
                    this.slItem.SlideProcessingState = SlideState.Slide_Error;
                    this.slItem.SlideProcessingStateValue = 0;
                }
                else
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("ScanFsm: ActionHandlerStateErrorOnEntry: Error during UnloadLastTray");
                    }

                    // trigger event directly to leave error state!
                    this.Trigger(this.eventFinished, this.storedFsmData);
                    return;
                }
            }

            // eventSkipSlide leads to GetJobData and so to the next slide.
            this.Trigger(this.eventSkipSlide, this.storedFsmData);
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateMoveToScanPositionOnEntry:                                     
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateMoveToScanPositionOnEntry(T data)
        {
            // When a pause is pending, the handler only opens the door and waits; the door and
            // tray-changer callbacks later fire eventContinue, which re-enters this state and runs
            // the handler again. Otherwise positioning is delegated to the interactive machine.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm:ActionHandlerStateMoveToScanPositionOnEntry");
            }

            if (this.IsPauseRequested)
            {
                ScanManager.Instance.PolluxOpenCloseDoor();

                if (this.loaderDoor == null)
                {
                    this.loaderDoor = Microscope.Instance.GetDeviceByLocation("MTBLoaderDoor") as LoaderDoor;
                }

                if (this.loaderDoor != null)
                {
                    this.loaderDoor.ActualPositionSettled += new EventHandler<EventArgs>(LoaderDoorActualPositionSettled);
                }
            }
            else
            {
                // create Data - positioning state only shown in general scan overview window!
                this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_Positioning;

                // The interactive task carries eventMoveToScan as its payload and names this
                // machine as the parent. The MoveToScanPosition transitions on eventFinished then
                // choose the focus-map path.
                FsmData fsmDataNew = new FsmData("InteractiveScan", this.trayPosCurrent, this.slidePosCurrent, "eventFinished");
                fsmDataNew.CurrentEvent = Events.FsmEvents["eventInteractiveTask"];
                fsmDataNew.Data = Events.FsmEvents["eventMoveToScan"];
                fsmDataNew.Parent = this;

                // store the "original" trigger to wait for the answer ("eventContinue")
                fsmDataNew.ParentExpectedFinishedTrigger = Events.FsmEvents["eventFinished"];

                // block the stop event in the parent fsm
                this.stopHandledInClientFSM = true;

                // The cast needs T to be exactly FsmData or a base of it, since a new FsmData is
                // built here.
                this.fsmInteractive.Trigger(fsmDataNew.CurrentEvent, (T)fsmDataNew);
            }
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateRunPreviewOnEntry:                                     
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateRunPreviewOnEntry(T data)
        {
            // Same pause handling as MoveToScanPosition; otherwise starts the preview machine for
            // the current tray and enters Wait4Preview at once, without waiting for the preview to
            // begin.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm:ActionHandlerStateRunPreviewOnEntry");

            }

            if (this.IsPauseRequested)
            {
                ScanManager.Instance.PolluxOpenCloseDoor();

                if (this.loaderDoor == null)
                {
                    this.loaderDoor = Microscope.Instance.GetDeviceByLocation("MTBLoaderDoor") as LoaderDoor;
                }

                if (this.loaderDoor != null)
                {
                    this.loaderDoor.ActualPositionSettled += new EventHandler<EventArgs>(LoaderDoorActualPositionSettled);
                }
            }
            else
            {
                FsmData fsmDataNew = new FsmData("PreviewScan");
                fsmDataNew.CurrentEvent = Events.FsmEvents["eventStartPreviewScan"];
                fsmDataNew.Parent = this;
                fsmDataNew.TrayPos = this.trayPosCurrent;

                this.fsmPreviewScan.Trigger(fsmDataNew.CurrentEvent, (T)fsmDataNew);
                this.Trigger(this.eventPreviewStarted, this.storedFsmData);
            }
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateRunFocusMapExperimentOnEntry:                                     
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateRunFocusMapExperimentOnEntry(T data)
        {
            // Clearing stopHandledInClientFSM hands stop handling back to this machine, since
            // positioning has finished. The later checks run in order, and each failure marks the
            // slide as an error, records LastError and skips to the next slide.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm: ActionHandlerStateRunFocusMapExperimentOnEntry");
            }

            this.stopHandledInClientFSM = false;

            if (this.IsPauseRequested)
            {
                ScanManager.Instance.PolluxOpenCloseDoor();

                if (this.loaderDoor == null)
                {
                    this.loaderDoor = Microscope.Instance.GetDeviceByLocation("MTBLoaderDoor") as LoaderDoor;
                }

                if (this.loaderDoor != null)
                {
                    this.loaderDoor.ActualPositionSettled += new EventHandler<EventArgs>(LoaderDoorActualPositionSettled);
                }
            }
            else
            {
                // The slide is marked in work before the checks, so a failing check overwrites
                // this with the error state.
                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Scan_InWork);

                if (this.scanProfile == null || this.slItem == null)
                {
                    if (this.slItem != null)
                    {
                        this.slItem.LastError = "ScanFsm: No scan profile available for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    }

                    log.ErrorFormat("ScanFsm: No scan profile available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                if (this.scanProfile.FocusMapExperiment == null)
                {
                    this.slItem.LastError = "ScanFsm: No focus map experiment available for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    log.ErrorFormat("ScanFsm: No focus map experiment available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                // InitializeFocusMap is given the coarse map id; when it returns false the slide
                // is marked as an error and skipped.
                if (this.slItem != null && this.slItem.InitializeFocusMap(ScanExperiments.FocusMap, false) == false)
                {
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    log.InfoFormat("ScanFsm: ActionHandlerStateRunFocusMapExperimentOnEntry: InitializeFocusMap returns false for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_CoarseFocusMap;

                // register for events..property changed will be raised by the ExperimentManager during the 
                // declared SlideState to inform the ExperimentMonitorViewModel an the slide scanner which experiment 
                // is currently active!
                ExperimentManager.Instance.PropertyChanged -= this.ExperimentManager_PropertyChanged;
                // Subscriptions are renewed per experiment; ExperimentManager_PropertyChanged
                // removes both when the experiment stops running. Removing first keeps a single
                // handler if this state is entered again.
                ExperimentManager.Instance.PropertyChanged += this.ExperimentManager_PropertyChanged;

                DeviceManager.Instance.ServiceResponseAvailable -= this.DeviceManager_ExperimentStateChanged;
                DeviceManager.Instance.ServiceResponseAvailable += this.DeviceManager_ExperimentStateChanged;

                // Set before the start so the Idle experiment-state response stores the result
                // name in CoarseFMImageFile.
                this.currentExperiment = ScanExperiments.FocusMap;

                this.scanProfile.FocusMapExperiment.ImageName = this.slItem.ImageFile(ScanImages.FocusMap);

                string errorString;
                if (!ScanManager.Instance.ValidateExperimentData(this.scanProfile, ScanExperiments.FocusMap, false, out errorString))
                {
                    this.slItem.LastError = "ScanFsm: Experiment validation (focus map) failed for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    log.ErrorFormat(ToString() + ": Experiment validation failed for tray:{0}, slide:{1}.\r\n{2}", this.trayPosCurrent, this.slidePosCurrent, scanProfile.FocusMapExperiment.GetXmlString("HardwareExperiment"));
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                // Validation runs after the image name is set, so the name is part of the checked
                // data.
                ScanManager.Instance.AddTimeStampLog("Start FocusMap");

                if (!ExperimentManager.Instance.StartExperiment(this.scanProfile.FocusMapExperiment))
                {
                    this.slItem.LastError = "ScanFsm: Focus map experiment not started for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    log.ErrorFormat("ScanFsm: Focus map experiment for tray:{0}, slide:{1} not started.\r\n{2}", this.trayPosCurrent, this.slidePosCurrent, scanProfile.FocusMapExperiment.GetXmlString("HardwareExperiment"));
                    // A start that failed is followed by StopExperiment, so ExperimentManager is
                    // left stopped before the slide is skipped.
                    ExperimentManager.Instance.StopExperiment();
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                // eventFocusMapStarted enters Wait4FocusMapExperiment; the result is handled when
                // IsExperimentRunning turns false.
                this.Trigger(this.eventFocusMapStarted, this.storedFsmData);
            }
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateRunFocusMapFineExperimentOnEntry:                                     
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateRunFocusMapFineExperimentOnEntry(T data)
        {
            // Same flow as the coarse map, with the fine experiment and its image name. It also
            // copies the objective chosen for the scan into the fine map's before-hardware
            // setting, so the fine map uses the scan objective.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm:ActionHandlerStateRunFocusMapFineExperimentOnEntry");
            }

            this.stopHandledInClientFSM = false;

            if (this.IsPauseRequested)
            {
                ScanManager.Instance.PolluxOpenCloseDoor();

                if (this.loaderDoor == null)
                {
                    this.loaderDoor = Microscope.Instance.GetDeviceByLocation("MTBLoaderDoor") as LoaderDoor;
                }

                if (this.loaderDoor != null)
                {
                    this.loaderDoor.ActualPositionSettled += new EventHandler<EventArgs>(LoaderDoorActualPositionSettled);
                }
            }
            else
            {
                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Scan_InWork);

                if (this.scanProfile == null || this.slItem == null)
                {
                    if (this.slItem != null)
                    {
                        this.slItem.LastError = "ScanFsm: No scan profile available for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    }

                    log.ErrorFormat("ScanFsm: No scan profile available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                if (this.scanProfile.FocusMapFineExperiment == null)
                {
                    this.slItem.LastError = "ScanFsm: No focus map fine experiment available for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    log.ErrorFormat("ScanFsm: No focus map fine experiment available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                // register for events..property changed will be raised by the ExperimentManager during the 
                // declared SlideState to inform the ExperimentMonitorViewModel an the slide scanner which experiment 
                // is currently active!
                ExperimentManager.Instance.PropertyChanged -= this.ExperimentManager_PropertyChanged;
                ExperimentManager.Instance.PropertyChanged += this.ExperimentManager_PropertyChanged;

                DeviceManager.Instance.ServiceResponseAvailable -= this.DeviceManager_ExperimentStateChanged;
                DeviceManager.Instance.ServiceResponseAvailable += this.DeviceManager_ExperimentStateChanged;

                this.currentExperiment = ScanExperiments.FocusMapFine;
                this.scanProfile.FocusMapFineExperiment.ImageName = this.slItem.ImageFile(ScanImages.FocusMapFine);

                // origin from scan protocol " Set obj for photo and fluorescence"
                string objectiveTag = this.scanProfile.GetSelectedObjective(ScanExperiments.ScanTL);
                // The before-setting is looked up by the name the experiment itself references;
                // its ObjectiveChanger "Position" parameter gets the scan objective tag.
                HardwareSetting hwbefore = this.scanProfile.FocusMapFineExperiment.HardwareSettingsPool.TryFindItemByName(this.scanProfile.FocusMapFineExperiment.BeforeHardwareSettingName);
                ParameterCollection pc = hwbefore.Find(ComponentIds.ObjectiveChanger);
                Parameter changerItem = pc.Find("Position");
                changerItem.Value = objectiveTag;

                this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_FineFocusMap;

                // InitializeFocusMap is given the fine map id; when it returns false the slide is
                // marked as an error and skipped.
                if (this.slItem != null && this.slItem.InitializeFocusMap(ScanExperiments.FocusMapFine, false) == false)
                {
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    log.InfoFormat("ScanFsm: ActionHandlerStateRunFocusMapFineExperimentOnEntry: InitializeFocusMap returns false for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                string errorString;
                if (!ScanManager.Instance.ValidateExperimentData(this.scanProfile, ScanExperiments.FocusMapFine, false, out errorString))
                {
                    this.slItem.LastError = "ScanFsm: Experiment validation (fine focus map) failed for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    log.ErrorFormat(ToString() + ": Experiment validation failed for tray:{0}, slide:{1}.\r\n{2}", this.trayPosCurrent, this.slidePosCurrent, scanProfile.FocusMapFineExperiment.GetXmlString("HardwareExperiment"));
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                ScanManager.Instance.AddTimeStampLog("Start FocusMapFine");

                if (!ExperimentManager.Instance.StartExperiment(this.scanProfile.FocusMapFineExperiment))
                {
                    this.slItem.LastError = "ScanFsm: Focus map fine experiment not started for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    log.ErrorFormat("ScanFsm: Focus map fine experiment for tray:{0}, slide:{1} not started.\r\n{2}", this.trayPosCurrent, this.slidePosCurrent, scanProfile.FocusMapFineExperiment.GetXmlString("HardwareExperiment"));
                    ExperimentManager.Instance.StopExperiment();
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                this.Trigger(this.eventFocusMapStarted, this.storedFsmData);
            }
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateRunScanExperimentOnEntry:                                     
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateRunScanExperimentOnEntry(T data)
        {
            // Same flow as the focus-map handlers, for the ScanTL experiment. A z-stack profile
            // needs its focus map initialized for the scan before validation.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm:ActionHandlerStateRunScanExperimentOnEntry");
            }

            this.stopHandledInClientFSM = false;

            if (this.IsPauseRequested)
            {
                ScanManager.Instance.PolluxOpenCloseDoor();

                if (this.loaderDoor == null)
                {
                    this.loaderDoor = Microscope.Instance.GetDeviceByLocation("MTBLoaderDoor") as LoaderDoor;
                }

                if (this.loaderDoor != null)
                {
                    this.loaderDoor.ActualPositionSettled += new EventHandler<EventArgs>(LoaderDoorActualPositionSettled);
                }
            }
            else
            {
                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Scan_InWork);

                // Unlike the focus-map handlers, this path reads slItem.LastError without checking
                // slItem for null.
                if (this.scanProfile == null)
                {
                    this.slItem.LastError = "ScanFsm: No scan profile available for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    log.ErrorFormat("ScanFsm: No scan profile available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                if (this.scanProfile.ScanExperiment == null)
                {
                    this.slItem.LastError = "ScanFsm: No scan experiment available for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    log.ErrorFormat("ScanFsm: No scan experiment available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_Scan;

                // register for events..property changed will be raised by the ExperimentManager during the 
                // declared SlideState to inform the ExperimentMonitorViewModel an the slide scanner which experiment 
                // is currently active!
                ExperimentManager.Instance.PropertyChanged -= this.ExperimentManager_PropertyChanged;
                ExperimentManager.Instance.PropertyChanged += this.ExperimentManager_PropertyChanged;

                DeviceManager.Instance.ServiceResponseAvailable -= this.DeviceManager_ExperimentStateChanged;
                DeviceManager.Instance.ServiceResponseAvailable += this.DeviceManager_ExperimentStateChanged;

                // ScanTL routes the Idle experiment-state response to ScanImageFile.
                this.currentExperiment = ScanExperiments.ScanTL;

                if (this.slItem != null)
                {
                    this.scanProfile.ScanExperiment.ImageName = this.slItem.ImageFile(ScanImages.Scan);
                }
                else
                {
                    // special case: "Scan in line" prescan only.
                    // dummy image should be prepared earlier
                    this.scanProfile.ScanExperiment.ImageName = this.scanProfile.PreScanExperiment.ImageName;
                }

                // Only z-stack scans initialize a focus map here; a false result skips the slide
                // without marking it as an error.
                if (this.slItem != null && this.scanProfile.MakeZStack && this.slItem.InitializeFocusMap(ScanExperiments.ScanTL, false) == false)
                {
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                string errorString;
                if (!ScanManager.Instance.ValidateExperimentData(this.scanProfile, ScanExperiments.ScanTL, false, out errorString))
                {
                    this.slItem.LastError = "ScanFsm: Experiment validation (scan) failed for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    log.ErrorFormat(ToString() + ": Experiment validation failed for tray:{0}, slide:{1}.\r\n{2}", this.trayPosCurrent, this.slidePosCurrent, scanProfile.ScanExperiment.GetXmlString("HardwareExperiment"));
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                ScanManager.Instance.AddTimeStampLog("Start Scan");

                if (!ExperimentManager.Instance.StartExperiment(this.scanProfile.ScanExperiment))
                {
                    this.slItem.LastError = "ScanFsm: Scan map experiment not started for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                    log.ErrorFormat("ScanFsm: Scan experiment for tray:{0}, slide:{1} not started.\r\n{2}", this.trayPosCurrent, this.slidePosCurrent, scanProfile.ScanExperiment.GetXmlString("HardwareExperiment"));
                    ExperimentManager.Instance.StopExperiment();
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                    this.Trigger(this.eventSkipSlide, this.storedFsmData);
                    return;
                }

                // eventExperimentStarted enters Wait4ScanExperiment; finishing the slide is then
                // up to ExperimentManager_PropertyChanged.
                this.Trigger(this.eventExperimentStarted, this.storedFsmData);
            }
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateRunDefineShadingOnEntry:                                     
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateRunDefineShadingOnEntry(T data)
        {
            // Records a brightfield shading reference for the scan settings. It applies the scan
            // before-setting, starts triggered light, moves to the tray type's shading field and
            // focus, then runs the camera's reference function asynchronously; its completion
            // restores light and stage and fires eventFinished.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm:ActionHandlerStateRunDefineShadingOnEntry");
            }

            this.stopHandledInClientFSM = false;

            string errorString;
            // Validates the ScanTL data even though the scan experiment itself starts only in the
            // next state.
            if (!ScanManager.Instance.ValidateExperimentData(this.scanProfile, ScanExperiments.ScanTL, false, out errorString))
            {
                this.slItem.LastError = "ScanFsm: Experiment validation (scan) failed for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
                log.ErrorFormat(ToString() + ": Experiment validation failed for tray:{0}, slide:{1}.\r\n{2}", this.trayPosCurrent, this.slidePosCurrent, scanProfile.ScanExperiment.GetXmlString("HardwareExperiment"));
                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                this.Trigger(this.eventSkipSlide, this.storedFsmData);
                return;
            }

            // Applied synchronously, so objective and light path are set before the stage is
            // moved.
            HardwareSetting beforeSetting = this.scanProfile.GetHardwareBeforeSetting(ScanExperiments.ScanTL);

            if (beforeSetting != null)
            {
                beforeSetting.ApplyToServiceSync(3000);
            }

            // Defaults used if the profile leaves them unchanged. With intensity 80 and time
            // 0.004, the trigger gets (int)(80 * 0.75) = 60 and (int)(0.004 * 1000) = 4; both
            // casts truncate.
            int lightIntensity = 0;
            double lightTime = 0.0;
            int pulsWidthPercentage = 10;
            this.scanProfile.GetLineScanLightSettings(ref lightIntensity, ref lightTime, ref pulsWidthPercentage);
            ScanManager.Instance.TriggerHelper.StartTriggeredContinuousMode((int)(lightIntensity * 0.75), 200, 150, (int)(lightTime * 1000), pulsWidthPercentage, ushort.MaxValue);

            // Only the 1x3, two-row and 2x3 tray types have a configured shading field; every
            // other type keeps (0, 0).
            Point shadingfield = new Point(0, 0);

            switch (this.slItem.SlideOnFrameType)
            {
                case SlideScannerTrayTypes.SlideTray_1x3:
                case SlideScannerTrayTypes.SlideTray_2Rows1Cols:
                    shadingfield = this.scanProfile.DefineShadingPosBF1x3;
                    break;
                case SlideScannerTrayTypes.SlideTray_2x3:
                    shadingfield = this.scanProfile.DefineShadingPosBF2x3;
                    break;
                case SlideScannerTrayTypes.SlideTray_1x1:
                    break;
                case SlideScannerTrayTypes.SlideTray_1NumberOfSlides:
                    break;
                case SlideScannerTrayTypes.SlideTray_Four:
                    break;
                case SlideScannerTrayTypes.SlideTray_Six:
                    break;
                case SlideScannerTrayTypes.NotSet:
                    break;
            }

            // raw value
            Device stageX = DeviceManager.Instance.FindDevice(ComponentIds.StageAxisX);
            Device stageY = DeviceManager.Instance.FindDevice(ComponentIds.StageAxisY);

            Parameter stageXParameter = stageX.FindParameter(ComponentIds.StageAxisX, "Position", true);
            Parameter stageYParameter = stageY.FindParameter(ComponentIds.StageAxisY, "Position", true);

            this.actualPositionX = stageXParameter.ToDoubleValue();
            this.actualPositionY = stageYParameter.ToDoubleValue();

            // Stage X and Y targets, plus focus when available, go into one hardware setting
            // applied in a single call.
            HardwareSetting hardwareSetting = new HardwareSetting();

            ParameterCollection stageXPositionSetting = new ParameterCollection(ComponentIds.StageAxisX)
            {
                IsEventRoutingEnabled = true
            };
            {
                Parameter p = new Parameter("Position", shadingfield.X) { IsActivated = true };
                stageXPositionSetting.Add(p);
                hardwareSetting.ParameterCollections.Add(stageXPositionSetting);
            }

            ParameterCollection stageYPositionSetting = new ParameterCollection(ComponentIds.StageAxisY)
            {
                IsEventRoutingEnabled = true
            };
            {
                Parameter p = new Parameter("Position", shadingfield.Y) { IsActivated = true };
                stageYPositionSetting.Add(p);
                hardwareSetting.ParameterCollections.Add(stageYPositionSetting);
            }

            double focusPosition = this.scanProfile.GetTileRegionZ(ScanExperiments.ScanTL);
            // GetTileRegionZ returns infinity when no focus position is available; focus is then
            // left where it is and only X and Y move.
            if (!double.IsInfinity(focusPosition))
            {
                ParameterCollection focusPositionSetting = new ParameterCollection(ComponentIds.Focus)
                {
                    IsEventRoutingEnabled = true
                };
                {
                    Parameter p = new Parameter("Position", focusPosition) { IsActivated = true };
                    focusPositionSetting.Add(p);
                    hardwareSetting.ParameterCollections.Add(focusPositionSetting);
                }
            }

            // synchronous call - otherwise its possible to run into threading issues
            hardwareSetting.ApplyToServiceSync(3000);

            log.InfoFormat("DefineShading at x:{0}, y:{1}, z:{2}", shadingfield.X, shadingfield.Y, focusPosition);

            // The camera is the one selected for ScanTL; without it, or if its parameters cannot
            // be applied, eventFinished is fired and the scan runs without a new reference.
            Camera camera = DeviceManager.Instance.FindDevice(this.scanProfile.GetSelectedCamera(ScanExperiments.ScanTL)) as Camera;

            if (camera != null)
            {
                if (this.scanProfile.ApplyExperimentCameraParameters(ScanExperiments.ScanTL))
                {
                    // Calibrations the camera produces are added to CalibrationManager through
                    // AddCalibrationData.
                    camera.AddCalibrationMethod = new Camera.AddCalibration(AddCalibrationData);
                    camera.ShadingWithReflector = false;

                    // sometimes there were problems, because the DefineShading function started too early...
                    System.Threading.Thread.Sleep(1500);

                    // non-blocking variant, because objective change could hang the entire software
                    // due to missing user interactions!
                    CameraFunction defineShadingReferenceFunction = camera.DefineShadingReferenceFunction();
                    defineShadingReferenceFunction.Completed -= this.OnDefineShadingReferenceCompleted;
                    defineShadingReferenceFunction.Completed += this.OnDefineShadingReferenceCompleted;
                    // ExecuteAsync returns at once; the state stays RunDefineShading until
                    // OnDefineShadingReferenceCompleted fires eventFinished.
                    defineShadingReferenceFunction.ExecuteAsync();
                }
                else
                {
                    log.Error("Error in apply camera parameter. No shadingfile created.");
                    this.Trigger(this.eventFinished, this.storedFsmData);
                }
            }
            else
            {
                log.Error("Camera not found. No shadingfile created.");
                this.Trigger(this.eventFinished, this.storedFsmData);
            }
        }

        /// <summary>
        /// Runs when the camera's reference function completes. It unsubscribes itself, turns the
        /// pulse generator off, resets camera trigger parameters for ScanTL, moves the stage back
        /// to the stored X and Y, and continues to the scan. Focus is not restored.
        /// </summary>
        private void OnDefineShadingReferenceCompleted(object sender, FunctionCompletedEventArgs e)
        {
            log.InfoFormat("DefineShading ready. Back to x:{0}, y:{1}", this.actualPositionX, this.actualPositionY);

            // Unsubscribing on the function that completed keeps a later shading function from
            // calling this handler twice.
            e.Function.Completed -= this.OnDefineShadingReferenceCompleted;

            // restore light settings
            ScanManager.Instance.TriggerHelper.PulsGeneratorOff.ApplyToService();
            this.scanProfile.ResetCameraTriggerParameters(ScanExperiments.ScanTL);

            // reset hardware settings
            HardwareSetting hardwareSetting = new HardwareSetting();

            ParameterCollection stageXPositionSetting = new ParameterCollection(ComponentIds.StageAxisX)
            {
                IsEventRoutingEnabled = true
            };
            {
                Parameter p = new Parameter("Position", this.actualPositionX) { IsActivated = true };
                stageXPositionSetting.Add(p);
                hardwareSetting.ParameterCollections.Add(stageXPositionSetting);
            }

            ParameterCollection stageYPositionSetting = new ParameterCollection(ComponentIds.StageAxisY)
            {
                IsEventRoutingEnabled = true
            };
            {
                Parameter p = new Parameter("Position", this.actualPositionY) { IsActivated = true };
                stageYPositionSetting.Add(p);
                hardwareSetting.ParameterCollections.Add(stageYPositionSetting);
                // Applied without waiting, unlike the synchronous move to the shading field, so
                // eventFinished is fired while the stage may still be moving.
                hardwareSetting.ApplyToService();

                this.Trigger(this.eventFinished, this.storedFsmData);
            }
        }

        /// <summary>
        /// Delegate handed to the camera; passes each calibration on to CalibrationManager with
        /// true as its second argument.
        /// </summary>
        private void AddCalibrationData(CalibrationBase calibration)
        {
            CalibrationManager.Instance.AddCalibration(calibration, true);
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateOfflineStitching:                                     
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateOfflineStitching(T data)
        {
            // Opens the slide's default image, sets up a registration (or registration with
            // fusing) stitching into a new output document, and runs it asynchronously.
            // OnStitchingFunctionCompleted saves the result and finishes the slide. If the input
            // cannot be opened, eventError leads to the Error state.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm:ActionHandlerStateOfflineStitching");
            }
            this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_OfflineStitching;

            // generate offline stitching file
            Stitching stitching = new Stitching();
            ImageDocument inputOfflineStitching = new ImageDocument();
            this.outputOfflineStitching = new ImageDocument();
            ImageOpeningOptions openoptions = new ImageOpeningOptions();
            // Load-on-demand opening lets stitching read tiles as needed instead of loading the
            // whole image first.
            openoptions.IsLoadOnDemand = true;
            string path;
            try
            {
                path = this.slItem.ImageFile(ScanImages.Default);
                inputOfflineStitching.Open(path, openoptions);
            }
            catch (Exception ex)
            {
                // The partly opened input is closed and the slide gets a readable LastError before
                // the error event.
                log.ErrorFormat("ActionHandlerStateOfflineStitching(): Exception: {0}", ex);
                inputOfflineStitching.Close();
                // error Handling
                this.slItem.LastError = "Cannot open input file for offline stitching!";
                this.Trigger(this.eventError, this.storedFsmData);
                return;
            }

            stitching.Input = inputOfflineStitching;
            stitching.Output = this.outputOfflineStitching;
            stitching.ShadingCorrectionIsAutomatic = true;
            // Fusing is chosen from the scan profile's common data, while the pyramid flag below
            // comes from the slide's adapted profile.
            stitching.StitchingMode = this.scanProfile.ScanProfileCommonData.FuseDuringStitching ? StitchingMode.RegisteredAndFused : StitchingMode.Registered;
            stitching.CanProcessInplace = false;
            // Fixed tuning values for the stitching search, confidence, padding and overlap, kept
            // as given because search depths are not set automatically.
            stitching.SearchDepthTile1 = 15;
            stitching.SearchDepthTile2 = 5;
            stitching.ConfidenceThreshold = 80;
            stitching.StitchingOptimizationMode = StitchingOptimizationMode.Fast;
            stitching.StitchingOverlaps = StitchingOverlapMode.Prior;
            stitching.DoSobel = false;
            stitching.SetSearchDepthsAutomatically = false;
            stitching.PaddingPercentage = 10;
            stitching.MinimalMovingOverlap = 5;
            stitching.StitchingComparer = StitchingComparer.RMS;
            stitching.SingleThreaded = false;
            stitching.BorderMode = CyriTix.Primitives.BorderMode.Repeat;
            stitching.ChannelProcessingMode = ChannelProcessingMode.ProcessChannel; 
                       
            // from acquisition profile
            int planeFromAcqProfile = 0;
            int channelFromAcqProfile = 0;
            // The profile supplies the plane and channel that registration is computed on; both
            // default to 0 if it leaves them unchanged.
            this.slItem.AdaptedProfile2Use.GetOfflineStitchingReferences(ref planeFromAcqProfile, ref channelFromAcqProfile);
            stitching.PrincipalStitchingPlane = new SubsetBounds(planeFromAcqProfile, channelFromAcqProfile);

            // The builder wraps the stitching so it is listed in the job manager and, when the
            // profile asks, also builds a pyramid.
            var builder = new GeneralizedFunctionBuilder(stitching);
            builder = builder.WithShowInJobManager();

            // pyramid generation
            if (this.slItem.AdaptedProfile2Use.ScanProfileCommonData.PostProcessPyramid)
            {
                builder.WithPyramid();
            }

            var functionObject = builder.GetFunction();
            // The handler is added to a freshly built function object, so it runs once for this
            // stitching.
            functionObject.Completed += this.OnStitchingFunctionCompleted;
            functionObject.ExecuteAsync();
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateUnloadLastUsedTrayOnEntry:                                     
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateUnloadLastUsedTrayOnEntry(T data)
        {
            // Unloads the tray used last when the option allows it and a tray was used in this
            // job; otherwise the job ends at once. A job that never reached a tray has
            // lastUsedTrayPos 0 and skips unloading.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm:ActionHandlerStateUnloadLastUsedTrayOnEntry");
            }

            if (this.CndUnloadTray(data) && this.lastUsedTrayPos > 0)
            {
                // The request carries eventLoadTray as its payload and the last tray as its tray,
                // with this machine as the parent.
                FsmData fsmDataNew = new FsmData("InteractiveUnload", this.lastUsedTrayPos, this.slidePosCurrent, "eventFinished");
                fsmDataNew.CurrentEvent = Events.FsmEvents["eventInteractiveTask"];
                fsmDataNew.Data = Events.FsmEvents["eventLoadTray"];
                fsmDataNew.Parent = this;
                // The interactive machine answers with eventUnLoadingFinished, the only event that
                // leads from this state to Finished.
                fsmDataNew.ParentExpectedFinishedTrigger = this.eventUnLoadingFinished;

                this.fsmInteractive.Trigger(fsmDataNew.CurrentEvent, (T)fsmDataNew);
            }
            else
            {
                this.Trigger(this.eventUnLoadingFinished, data);
            }
        }

        /*-----------------------------------------------------------------------*
         * ActionHandlerStateFinishedOnEntry:                                    
         *-----------------------------------------------------------------------*/
        private void ActionHandlerStateFinishedOnEntry(T data)
        {
            // Ends the job: stops any running experiment, clears job state, restarts both child
            // machines and notifies the parent captured in GetJobData. The machine stays in
            // Finished and can take the next eventStartScan.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm:ActionHandlerStateFinishedOnEntry");
            }

            if (ExperimentManager.Instance.IsExperimentRunning)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("ScanFsm: ActionHandlerStateFinishedOnEntry calling ExperimentManager.Instance.StopExperiment()");
                }

                ExperimentManager.Instance.StopExperiment();
            }

            // Clearing storedFsmData makes the next GetJobData capture the parent again; clearing
            // the profile forces a fresh lookup.
            this.storedFsmData = default(T);
            this.scanProfile = null;
            this.lastUsedTrayPos = 0; // restart fsm

            // cleanup...
            this.stopHandledInClientFSM = false;
            // Restarting with default data drops any task a child was still waiting on, such as a
            // pending move or unload.
            this.fsmInteractive.Start(default(T));
            this.fsmPreviewScan.Start(default(T));

            // parentFsm is kept after notifying, so it is still set when the next job starts.
            if (this.parentFsm != null)
            {
                ((IFsm<T>)this.parentFsm).Trigger(this.eventFinished, default(T));
            }
        }
        #endregion OutActions

        #region Event and Fsm controll handler

        /*-----------------------------------------------------------------------*
         * Fsm_StateChanged:
         *-----------------------------------------------------------------------*/
        private void Fsm_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("ScanFsm: StateChanged from {0} to {1}", e.OldState, e.NewState);
            }
        }

        /*-----------------------------------------------------------------------*
         * ExperimentManager_PropertyChanged:
         *-----------------------------------------------------------------------*/
        private void ExperimentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Drives the Wait4 experiment states. When IsExperimentRunning turns false it
            // evaluates the finished experiment for the current state and fires the next event;
            // IsExperimentPaused opens the loader door for a requested pause;
            // TriggerProgressCalculation refreshes the slide's progress.
            if (e.PropertyName.Equals("IsExperimentRunning", StringComparison.Ordinal))
            {
                // wait till the experiment is finished!
                if (!ExperimentManager.Instance.IsExperimentRunning)
                {
                    // deregister event
                    ExperimentManager.Instance.PropertyChanged -= this.ExperimentManager_PropertyChanged;
                    // Both subscriptions are dropped before any trigger, because the next Run
                    // handler subscribes again.
                    DeviceManager.Instance.ServiceResponseAvailable -= this.DeviceManager_ExperimentStateChanged;

                    // An empty LastErrorMessage means the experiment ended normally; otherwise it
                    // was stopped or failed.
                    if (string.IsNullOrEmpty(ExperimentManager.Instance.LastErrorMessage))
                    {
                        // The coarse map result is evaluated by the slide itself. An unusable map
                        // marks the slide as needing input rather than as an error, and counts it
                        // as completed.
                        if (this.CurrentState == this.StateWait4FocusMapExperiment)
                        {
                            if (this.slItem == null)
                            {
                                log.ErrorFormat("ScanFsm: No slide available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                                this.Trigger(this.eventError, this.storedFsmData);
                                return;
                            }

                            if (!this.slItem.ProcessFocusMapExperiment(ScanExperiments.FocusMap))
                            {
                                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_InputRequired);
                                log.InfoFormat("ScanFsm: Invalid coarse focus map! {0}: Focus map can not be estimated. Set slide state to Interactive mode", this.slItem.ImageFile(ScanImages.Scan, false));

                                // an invalid coarse focus map always skips the slide
                                this.Trigger(this.eventSkipSlide, this.storedFsmData);
                                ScanManager.Instance.CompletedSlideItemsCount++;
                                return;
                            }
                        }

                        // An unusable fine map is an error with a localized message, and the slide
                        // still counts as completed.
                        if (this.CurrentState == this.StateWait4FocusMapFineExperiment)
                        {
                            if (this.slItem == null)
                            {
                                log.ErrorFormat("ScanFsm: No slide available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                                this.Trigger(this.eventError, this.storedFsmData);
                                return;
                            }

                            if (!this.slItem.ProcessFocusMapExperiment(ScanExperiments.FocusMapFine))
                            {
                                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                                this.slItem.LastError = Localizer.Instance.GetString("SlideScannerGeneralMessages_InvalidFocusMapError", "Fine focus map can not be estimated.");
                                log.ErrorFormat("ScanFsm: Invalid fine focus map! {0}: Focus map can not be estimated.", this.slItem.ImageFile(ScanImages.Scan, false));
                                this.Trigger(this.eventError, this.storedFsmData);
                                ScanManager.Instance.CompletedSlideItemsCount++;
                                return;
                            }
                        }

                        // With online stitching the slide is finished here: state, timestamps,
                        // completed count, then the image container. With offline stitching all of
                        // this waits for the stitching callback.
                        if (this.CurrentState == this.StateWait4ScanExperiment)
                        {
                            if (this.slItem == null)
                            {
                                log.ErrorFormat("ScanFsm: No slide available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
                                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                                this.Trigger(this.eventError, this.storedFsmData);
                                return;
                            }

                            if (this.slItem.AdaptedProfile2Use.ScanProfileCommonData.StitchingMode != StitchingModes.Offline)
                            {
                                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Finished);
                                ScanManager.Instance.AddTimeStampLog("Finished");
                                ScanManager.Instance.TimeStampLog(this.slItem);
                                this.slItem.TimeScanFinished = DateTime.UtcNow;
                                ScanManager.Instance.CompletedSlideItemsCount++;
                                // A false result from BuildImageContainer is treated as a failure
                                // and leads to the Error state.
                                bool changed = this.slItem.BuildImageContainer(null, true);
                                if (!changed)
                                {
                                    this.Trigger(this.eventError, this.storedFsmData);
                                    return;
                                }
                            }
                        }

                        // Reached by every successful path above. It also runs when the state is
                        // none of the three Wait4 experiment states.
                        this.Trigger(this.eventFinished, this.storedFsmData);
                    }
                    else
                    {
                        // user stopped experiment...
                        if (this.CurrentState == this.StateStopped)
                        {
                            // In Stopped the end of the experiment completes the stop: the job's
                            // parent is told it finished and eventStop leads on to Finished.
                            ExperimentManager.Instance.PropertyChanged -= this.ExperimentManager_PropertyChanged;

                            // mark the parent fsm to be finished
                            if (this.storedFsmData != null && this.storedFsmData.Parent != null)
                            {
                                ((IFsm<T>)this.storedFsmData.Parent).Trigger(this.eventFinished, default(T));
                            }

                            this.Trigger(this.eventStop, this.storedFsmData);
                        }
                        else
                        {
                            // Outside Stopped, the error message is stored on the slide before the
                            // container is built, so it is kept with the image, and the slide
                            // counts as completed before the Error state.
                            ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                            this.slItem.LastError = ExperimentManager.Instance.LastErrorMessage;
                            // persist error state (SRD-3229)
                            this.slItem.BuildImageContainer(null, true);
                            ScanManager.Instance.CompletedSlideItemsCount++;
                            this.Trigger(this.eventError, this.storedFsmData);
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, "Scan: ExperimentManager signals error or stopp!", ExperimentManager.Instance.LastErrorMessage));

                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat("ScanFsm: ExperimentManager signals error or stopp during experiment: {0} : {1}", this.CurrentState, ExperimentManager.Instance.LastErrorMessage);
                            }
                        }
                    }
                }
            }
            else
            {
                if (e.PropertyName.Equals("IsExperimentPaused", StringComparison.Ordinal))
                {
                    // Opens the door only while the experiment is paused and ScanManager has a
                    // pending door request; TrayChangerProperty_Changed clears that request when
                    // it resumes.
                    if (ExperimentManager.Instance.IsExperimentPaused && ScanManager.Instance.OpenDoorDuringScanRequested)
                    {
                        ScanManager.Instance.PolluxOpenCloseDoor();

                        if (this.loaderDoor == null)
                        {
                            this.loaderDoor = Microscope.Instance.GetDeviceByLocation("MTBLoaderDoor") as LoaderDoor;
                        }

                        if (this.loaderDoor != null)
                        {
                            this.loaderDoor.ActualPositionSettled -= this.LoaderDoorActualPositionSettled;
                            this.loaderDoor.ActualPositionSettled += new EventHandler<EventArgs>(LoaderDoorActualPositionSettled);
                        }
                    }
                }
                else
                {
                    if (e.PropertyName.Equals("TriggerProgressCalculation", StringComparison.Ordinal))
                    {
                        // Progress is refreshed only while an experiment of this machine is
                        // running.
                        if (this.CurrentState == this.StateWait4FocusMapExperiment
                            || this.CurrentState == this.StateWait4FocusMapFineExperiment
                            || this.CurrentState == this.StateWait4ScanExperiment)
                        {
                            this.slItem.CalculateSubExperimentProgressInformation();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits for the door to settle in the closed state; an open door does nothing, so the
        /// handler stays subscribed. Once closed, it locks the door and watches the tray changer
        /// for the end position.
        /// </summary>
        private void LoaderDoorActualPositionSettled(object sender, EventArgs e)
        {
            // The door's current item is a shutter state; anything else is ignored.
            ShutterStateConfiguration value = loaderDoor.GetCurrentChangerItem() as ShutterStateConfiguration;
            if (value != null && !value.IsOpen)
            {
                this.loaderDoor.ActualPositionSettled -= this.LoaderDoorActualPositionSettled;
                ScanManager.Instance.LockUnlockLoaderDoor(true);
                if (this.trayChanger == null)
                {
                    this.trayChanger = Microscope.Instance.GetDeviceByLocation("MTBTrayChanger") as TrayChanger;
                }

                // Removing first keeps a single tray-changer handler across several pauses.
                this.trayChanger.PropertyChanged -= this.TrayChangerProperty_Changed;
                this.trayChanger.PropertyChanged += new PropertyChangedEventHandler(this.TrayChangerProperty_Changed);

                if (log.IsDebugEnabled)
                {
                    log.Debug("ScanFsm: LoaderDoorActualPositionSettled() wait for tray positioning");
                }
            }
        }

        /// <summary>
        /// Resumes after a pause once the tray changer reports its configured maximum position. A
        /// paused experiment continues and the door request is cleared; in any other state
        /// eventContinue re-enters the current state so its handler runs again without the pause
        /// flag.
        /// </summary>
        private void TrayChangerProperty_Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("ScanFsm: TrayChangerProperty_Changed(): position: {0}", this.trayChanger.ActualPosition.ToString());
                }

                if (this.trayChanger.ActualPosition == this.trayChanger.Configuration.MaxPosition)
                {
                    this.trayChanger.PropertyChanged -= this.TrayChangerProperty_Changed;
                    // The flag is cleared before resuming, so the re-entered Run handler starts
                    // work instead of opening the door again.
                    this.IsPauseRequested = false;

                    // stepwise opened in case of pausing between start of wait4FocusMap State and open door state
                    if (this.CurrentState == this.StateWait4FocusMapExperiment
                        || this.CurrentState == this.StateWait4FocusMapFineExperiment
                        || this.CurrentState == this.StateWait4ScanExperiment)
                    {
                        // If the pause came before the experiment could be paused, nothing is
                        // continued here.
                        if (ExperimentManager.Instance.IsExperimentPaused)
                        {
                            ExperimentManager.Instance.ContinueExperiment();
                            ScanManager.Instance.OpenDoorDuringScanRequested = false;
                        }
                    }
                    else
                    {
                        this.Trigger(this.eventContinue, this.storedFsmData);
                    }
                }
            }
        }

        /// <summary>
        /// Stitching function is completed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnStitchingFunctionCompleted(object sender, FunctionCompletedEventArgs e)
        {
            // Finishes an offline-stitched slide: stamps and counts it, closes the input images,
            // saves the stitched output over the slide's default image file unless stitching
            // failed, rebuilds the image container and marks the slide finished or failed.
            ScanManager.Instance.AddTimeStampLog("Finished");
            ScanManager.Instance.TimeStampLog(this.slItem);
            this.slItem.TimeScanFinished = DateTime.UtcNow;

            ScanManager.Instance.CompletedSlideItemsCount++;

            //cleanup
            IList<IImage> inputImages = e.Function.GetInputImages();
            // Input images are closed before saving, since the output is written to the same
            // default image path the input was opened from.
            foreach (IImage tmpImage in inputImages)
            {
                ImageDocument imgDoc = tmpImage as ImageDocument;
                if (imgDoc != null)
                {
                    imgDoc.Close();
                }
            }

            // save to new output file
            ImageSavingOptions imgSaveOptions = new ImageSavingOptions();
            // JPEG XR compression is used only when the slide's profile asks for it. Quality is
            // 100 for lossless, otherwise the lossy rate, e.g. 70, is used as it is.
            if (this.slItem.AdaptedProfile2Use.ScanProfileCommonData.PostProcessJpgXR)
            {
                imgSaveOptions.CompressionMode = SaveCompressionMode.ForceCompressed;
                imgSaveOptions.Quality = this.slItem.AdaptedProfile2Use.ScanProfileCommonData.PostProcessJpgXRLossLessCompression ? 100 : this.slItem.AdaptedProfile2Use.ScanProfileCommonData.PostProcessJpgXRLossyCompressionRate;
                imgSaveOptions.CompressionMethod = "JpgXr";
            }

            if (e.Function.LastError == null)
            {
                this.outputOfflineStitching.Save(this.slItem.ImageFile(ScanImages.Default), imgSaveOptions);
            }

            this.outputOfflineStitching.Close();

            // Both a stitching error and a false container result lead to the Error state.
            bool changed = this.slItem.BuildImageContainer(null, true);

            // offline stitching stop & error handling
            if (e.Function.LastError != null || changed == false)
            {
                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
                this.Trigger(this.eventError, this.storedFsmData);
            }
            else
            {
                ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Finished);
                this.Trigger(this.eventFinished, this.storedFsmData);
            }
        }

        /// <summary>
        /// DeviceManagerExperimentStateChanged.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void DeviceManager_ExperimentStateChanged(object sender, ServiceResponseAvailableEventArgs e)
        {
            // Only "ExperimentState" responses are handled; all other service responses are
            // ignored.
            if (e.Response.Id != "ExperimentState")
            {
                return;
            }

            ExperimentStateData experimentState = e.Response.GetPayload<ExperimentStateData>();

            ExperimentStateData.State status = experimentState.ExperimentState;

            // note: slide. setter  are thread safe!
            if (status == ExperimentStateData.State.Idle)
            {
                // On Idle the experiment's name is stored in the slide property matching the
                // experiment started last; any other experiment id is ignored.
                switch (this.currentExperiment)
                {
                    case ScanExperiments.FocusMap:
                        this.slItem.CoarseFMImageFile = experimentState.Name;
                        break;
                    case ScanExperiments.FocusMapFine:
                        this.slItem.FineFMImageFile = experimentState.Name;
                        break;
                    case ScanExperiments.ScanTL:
                        this.slItem.ScanImageFile = experimentState.Name;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion Event and Fsm controll handler

    }
}
