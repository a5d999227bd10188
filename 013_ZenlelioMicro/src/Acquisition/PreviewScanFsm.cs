using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.Tiles;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Utilities;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Acquisition
{
	/// <summary>
	/// State machine that loads the slides and acquires their label, preview and prescan images.
	/// </summary>
	class PreviewScanFsm<T> : FsmSynch<T> where T:FsmData
	{
		/// <summary>
		/// The log.
		/// </summary>
		private static readonly Zenlelio.Micro.Diagnostics.ILog2 log = Log4NetWrapper.GetLogger(typeof(PreviewScanFsm<T>));

		/// <summary>
		/// Stem of the shading reference file name; CndMakeShadingDefImage appends the prescan
		/// magnification, the NA and the .czi extension.
		/// </summary>
		private static readonly string prescanShadingDefFileBase = "prescanShadingDefFile";

		/// <summary>
		/// Tray and slide position of the slide in work. GetNextSlide2Process in
		/// CndMoreSlidesToScan writes them as out values, and every profile lookup and slide state
		/// update uses them until the next slide is fetched; a slide position of 0 or below means
		/// no slide is left.
		/// </summary>
		private int trayPosCurrent = default(int);
		private int slidePosCurrent = default(int);

		/// <summary>
		/// Scan profile of the current slide. Whichever handler needs it first fetches it from
		/// ScanManager, and it is set back to null when a new slide or job starts, so a profile is
		/// never carried over to another slide.
		/// </summary>
		ScanProfile scanProfile = default(ScanProfile);

		/// <summary>
		/// Slide being processed; most handlers use it without a null check, so they depend on
		/// CndMoreSlidesToScan having returned a slide.
		/// </summary>
		SlideItem slItem = default(SlideItem);

        /// <summary>
        /// Backing field for ExperimentImageDocuments, created on first access.
        /// </summary>
        private ObservableCollection<ImageDocument> experimentImageDocuments = null;

		/// <summary>
		/// Job data kept from GetJobData until Finished. Besides the wizard flags it carries
		/// ParentExpectedFinishedTrigger, which selects the event that
		/// ExperimentManager_PropertyChanged fires when an experiment ends.
		/// </summary>
		private T storedFsmData = default(T);

		/// <summary>
		/// Unaltered clone of the profile's preview experiment, taken before a block is removed for
		/// the preview run and copied back before the prescan.
		/// </summary>
		HardwareExperiment storedPreviewExperiment;

		/// <summary>
		/// Backing field of IsPauseRequested; TrayChangerProperty_Changed clears it once the tray
		/// is back in place.
		/// </summary>
		private bool isPauseRequested = false;

        /// <summary>
        /// Loader door and tray changer devices, looked up by location on first use and then kept
        /// for the life of the instance.
        /// </summary>
        private Zenlelio.Micro.Devices.Mtb.LoaderDoor loaderDoor = default(Zenlelio.Micro.Devices.Mtb.LoaderDoor);
        private Zenlelio.Micro.Devices.Mtb.TrayChanger trayChanger = default(Zenlelio.Micro.Devices.Mtb.TrayChanger);

		/// <summary>
		/// Full path of the shading reference file for the current prescan magnification and NA.
		/// CndMakeShadingDefImage sets it, the shading experiment uses it as image name and preview
		/// processing reads it; it keeps its last value when no path could be built.
		/// </summary>
		private string prescanShadingDefFile = "";
        /// <summary>
        /// Result document of the running offline stitching, saved and closed in
        /// OnStitchingFunctionCompleted.
        /// </summary>
        private ImageDocument outputOfflineStitching = default(ImageDocument);

		/// <summary>
		/// Routes the file names reported by DeviceManager_ExperimentStateChanged: after each
		/// GetJobData the first stored image is the label and every later one the preview.
		/// </summary>
		private bool nextIsLabelImage = true;

		/// <summary>
		/// Child state machine that performs the tray, feeder and stage moves. It receives FsmData
		/// with this instance as parent and with an expected finished trigger, and those triggers
		/// are the events the matching states here wait for.
		/// </summary>
		private InteractiveFsm<T> fsmInteractive;

		/// <summary>
		/// FsmEvent: eventStartPreviewScan
		/// </summary>
		private FsmEvent eventStartPreviewScan = Events.FsmEvents["eventStartPreviewScan"];

		/// <summary>
		/// FsmEvent: eventLoadSlide
		/// </summary>
		private FsmEvent eventLoadSlide = Events.FsmEvents["eventLoadSlide"];
		/// <summary>
		/// FsmEvent: eventExperimentStarted
		/// </summary>
		private FsmEvent eventExperimentStarted = Events.FsmEvents["eventExperimentStarted"];
		/// <summary>
		/// FsmEvent: eventSkipSlide
		/// </summary>
		private FsmEvent eventSkipSlide = Events.FsmEvents["eventSkipSlide"];
		/// <summary>
		/// FsmEvent: eventProcessLabel
		/// </summary>
		private FsmEvent eventProcessLabel = Events.FsmEvents["eventProcessLabel"];
		/// <summary>
		/// FsmEvent: eventStoreAndInform
		/// </summary>
		private FsmEvent eventStoreAndInform = Events.FsmEvents["eventStoreAndInform"];
		/// <summary>
		/// FsmEvent: eventInitialize
		/// </summary>
		private FsmEvent eventInitialize = Events.FsmEvents["eventInitialize"];
		/// <summary>
		/// FsmEvent: eventStop
		/// </summary>
		private FsmEvent eventStop = Events.FsmEvents["eventStop"];
		/// <summary>
		/// FsmEvent: eventError
		/// </summary>
		private FsmEvent eventError = Events.FsmEvents["eventError"];
		/// <summary>
		/// FsmEvent: eventContinue
		/// </summary>
		private FsmEvent eventContinue = Events.FsmEvents["eventContinue"];
		/// <summary>
		/// FsmEvent: eventFinished
		/// </summary>
		private FsmEvent eventFinished = Events.FsmEvents["eventFinished"];
		/// <summary>
		/// FsmEvent: eventMakePrescanShading
		/// </summary>
		private FsmEvent eventMakePrescanShading = Events.FsmEvents["eventMakePrescanShading"];

        /// <summary>
        /// Events used only by this state machine, as expected finished triggers for the child
        /// moves and as the steps of the shading sequence; they are created here instead of being
        /// looked up in the shared Events table.
        /// </summary>
        private FsmEvent eventLoadingFinished = new FsmEvent("eventLoadingFinished");
        private FsmEvent eventPositioningFinished = new FsmEvent("eventPositioningFinished");
        private FsmEvent eventMoveStageToSafePosition = new FsmEvent("eventMoveStageToSafePosition");
		private FsmEvent eventStageInSafePosition = new FsmEvent("eventStageInSafePosition");
		private FsmEvent eventShadingImageavailable = new FsmEvent("eventShadingImageavailable");

		/// <summary>
		/// State: GetJobData
		/// </summary>
		private readonly string StateGetJobData = "GetJobData";
		/// <summary>
		/// State: LoadNextSlide
		/// </summary>
		private readonly string StateLoadNextSlide = "LoadNextSlide";
		/// <summary>
		/// State: MakePreviewShading
		/// </summary>
		private readonly string StateMakePreviewShading = "MakePreviewShading";
		/// <summary>
		/// State: RunPreviewExperiment
		/// </summary>
		private readonly string StateRunPreviewExperiment = "RunPreviewExperiment";
        /// <summary>
        /// State: Wait4PreviewExperiment
        /// </summary>
        private readonly string StateWait4PreviewExperiment = "Wait4PreviewExperiment";
		/// <summary>
		/// State: MoveSlideToScanPosition
		/// </summary>
		private readonly string StateMoveSlideToScanPosition = "MoveSlideToScanPosition";
		/// <summary>
		/// State: RunPrescanExperiment
		/// </summary>
		private readonly string StateRunPrescanExperiment = "RunPrescanExperiment";
		/// <summary>
		/// State: Wait4PrescanExperiment
		/// </summary>
		private readonly string StateWait4PrescanExperiment = "Wait4PrescanExperiment";
		/// <summary>
		/// State: StateWait4OfflineStitching
		/// </summary>
		private readonly string StateWait4OfflineStitching = "StateWait4OfflineStitching";
		/// <summary>
		/// State: ProcessLabelAndImage
		/// </summary>
		private readonly string StateProcessLabelAndImage = "ProcessLabelAndImage";
		/// <summary>
		/// State: Finished
		/// </summary>
		private readonly string StateFinished = "Finished";
		/// <summary>
		/// State: Stopped
		/// </summary>
		private readonly string StateStopped = "Stopped";
		/// <summary>
		/// State: Idle
		/// </summary>
		private readonly string StateIdle = "Idle";
		/// <summary>
		/// State: Error
		/// </summary>
		private readonly string StateError = "Error";


		/// <summary>
		/// Initializes a new instance of the <see cref="PreviewScanFsm&lt;T&gt;"/> class.
		/// </summary>
		public PreviewScanFsm(T data)
			: base(data)
        {
			// Only logs each state change at debug level.
			this.StateChanged += new EventHandler<StateChangedEventArgs>(this.Fsm_StateChanged);
			this.Name = "PreviewScanFsm";
			//transitions
			this.AddTransition(StartState, FsmEvent.NoEvent,			 null, StateIdle);
			// A stop from Idle, Stopped or Finished always ends in Finished, and a finished
			// machine can be restarted with eventStartPreviewScan, which re-enters GetJobData.
			this.AddTransition(StateIdle, eventStop,						 null, StateFinished);
			this.AddTransition(StateIdle, eventStartPreviewScan,			 null, StateGetJobData);
			this.AddTransition(StateStopped, eventFinished,					 null, StateFinished);
			this.AddTransition(StateStopped, eventStop,						 null, StateFinished);
			this.AddTransition(StateStopped, eventLoadingFinished,			 null, StateFinished);
			this.AddTransition(StateFinished, eventStop,					 null, StateFinished);
			this.AddTransition(StateFinished, eventStartPreviewScan,		 null, StateGetJobData);
			// eventLoadSlide is evaluated through CndMoreSlidesToScan, which also fetches the next
			// slide as a side effect; an empty queue goes straight to Finished.
			this.AddTransition(StateGetJobData, eventStop,					 null, StateStopped);
			this.AddTransition(StateGetJobData, eventLoadSlide, CndMoreSlidesToScan, true, StateLoadNextSlide);
			this.AddTransition(StateGetJobData, eventLoadSlide, CndMoreSlidesToScan, false, StateFinished);
			this.AddTransition(StateGetJobData, eventFinished,				null, StateFinished);
			this.AddTransition(StateLoadNextSlide, eventStop,				null, StateStopped);
			this.AddTransition(StateLoadNextSlide, eventError,				null, StateError);
            // eventContinue re-enters LoadNextSlide after a pause, so its on-entry action runs
            // again with the pause flag cleared.
            this.AddTransition(StateLoadNextSlide, eventLoadingFinished, null, StateMakePreviewShading);
			this.AddTransition(StateLoadNextSlide, eventContinue,			null, StateLoadNextSlide);

			this.AddTransition(StateMakePreviewShading, eventStop, null, StateStopped);
			this.AddTransition(StateMakePreviewShading, eventError, null, StateError);
			// CndMakeShadingDefImage tests eventMoveStageToSafePosition. If a shading file already
			// exists for the current magnification and NA, the shading sequence is skipped;
			// otherwise MakePreviewShading is re-entered to move the stage. The next two
			// self-transitions carry the sequence on, and eventFinished ends it.
			this.AddTransition(StateMakePreviewShading, eventMoveStageToSafePosition, CndMakeShadingDefImage, false, StateRunPreviewExperiment);
			this.AddTransition(StateMakePreviewShading, eventMoveStageToSafePosition, CndMakeShadingDefImage, true, StateMakePreviewShading);
			this.AddTransition(StateMakePreviewShading, eventStageInSafePosition, null, StateMakePreviewShading);
			this.AddTransition(StateMakePreviewShading, eventShadingImageavailable, null, StateMakePreviewShading);
			this.AddTransition(StateMakePreviewShading, eventFinished, null, StateRunPreviewExperiment);

            this.AddTransition(StateRunPreviewExperiment, eventStop, null, StateStopped);
            this.AddTransition(StateRunPreviewExperiment, eventExperimentStarted, null, StateWait4PreviewExperiment);
            this.AddTransition(StateRunPreviewExperiment, eventSkipSlide, null, StateGetJobData);

            this.AddTransition(StateWait4PreviewExperiment, eventStop, null, StateStopped);
            this.AddTransition(StateWait4PreviewExperiment, eventError, null, StateError);
            // A plain preview goes straight to processing; when the profile asks for a prescan
            // preview, the slide is first moved to scan position and the focus map experiment
            // runs.
            this.AddTransition(StateWait4PreviewExperiment, eventFinished, CndMakePreviewOnStativ, false, StateProcessLabelAndImage);
            this.AddTransition(StateWait4PreviewExperiment, eventFinished, CndMakePreviewOnStativ, true, StateMoveSlideToScanPosition);

			this.AddTransition(StateMoveSlideToScanPosition, eventStop, null, StateStopped);
			this.AddTransition(StateMoveSlideToScanPosition, eventError, null, StateError);
            this.AddTransition(StateMoveSlideToScanPosition, eventPositioningFinished, null, StateRunPrescanExperiment);
			this.AddTransition(StateRunPrescanExperiment, eventStop, null, StateStopped);
			this.AddTransition(StateRunPrescanExperiment, eventExperimentStarted, null, StateWait4PrescanExperiment);
			this.AddTransition(StateRunPrescanExperiment, eventSkipSlide, null, StateGetJobData);
			this.AddTransition(StateWait4PrescanExperiment, eventStop, null, StateStopped);
			this.AddTransition(StateWait4PrescanExperiment, eventError, null, StateError);
			// Offline stitching mode puts a stitching step between the prescan and processing.
			this.AddTransition(StateWait4PrescanExperiment, eventFinished, CndWithOfflineStitching, false, StateProcessLabelAndImage);
			this.AddTransition(StateWait4PrescanExperiment, eventFinished, CndWithOfflineStitching, true, StateWait4OfflineStitching);
			this.AddTransition(StateWait4OfflineStitching, eventFinished, null, StateProcessLabelAndImage);
			this.AddTransition(StateWait4OfflineStitching, eventStop, null, StateStopped);
			this.AddTransition(StateWait4OfflineStitching, eventError, null, StateError);
			this.AddTransition(StateProcessLabelAndImage, eventStop, null, StateStopped);
			this.AddTransition(StateProcessLabelAndImage, eventError, null, StateError);
			// After processing, GetJobData decides whether another slide is loaded.
			this.AddTransition(StateProcessLabelAndImage, eventFinished, null, StateGetJobData);
			// The Error state always ends by firing eventSkipSlide, which returns to GetJobData
			// for the next slide.
			this.AddTransition(StateError, eventStop, null, StateStopped);
			this.AddTransition(StateError, eventSkipSlide, null, StateGetJobData);

			//actions
			this[StateGetJobData].OnEntry = this.ActionHandlerStateGetJobDataOnEntry;
			// Each state does its work on entry; Idle and the wait states have no action and only
			// wait for events fired by handlers or by the child machine.
			this[StateStopped].OnEntry = this.ActionHandlerStateStoppedOnEntry;
			this[StateFinished].OnEntry = this.ActionHandlerStateFinishedOnEntry;
			this[StateLoadNextSlide].OnEntry = this.ActionHandlerStateLoadNextSlideOnEntry;
			this[StateMakePreviewShading].OnEntry = this.ActionHandlerStateMakePreviewShadingOnEntry;
			this[StateRunPreviewExperiment].OnEntry = this.ActionHandlerStateRunPreviewExperimentOnEntry;
			this[StateMoveSlideToScanPosition].OnEntry = this.ActionHandlerStateMoveSlideToScanPositionOnEntry;
			this[StateRunPrescanExperiment].OnEntry = this.ActionHandlerStateRunPrescanExperimentOnEntry;
			this[StateWait4OfflineStitching].OnEntry = ActionHandlerStateOfflineStitching;
			this[StateProcessLabelAndImage].OnEntry = this.ActionHandlerStateProcessLabelAndImageOnEntry;
			this[StateError].OnEntry = this.ActionHandlerStateErrorOnEntry;

			// The child machine is created and started here with the same data, and it is
			// restarted with default data whenever this machine finishes.
			this.fsmInteractive = new InteractiveFsm<T>(data);
			fsmInteractive.Start(data);
		}

		/// <summary>
		/// Cleared before each preview experiment and created lazily, so the collection is never
		/// null.
		/// </summary>
		internal ObservableCollection<ImageDocument> ExperimentImageDocuments
		{
			get
			{
				if (this.experimentImageDocuments == null)
				{
					this.experimentImageDocuments = new ObservableCollection<ImageDocument>();
				}

				return this.experimentImageDocuments;
			}
		}

		/// <summary>
		/// Setting the flag acts only on a change. Turning it on while the prescan experiment is
		/// running pauses the experiment and waits for the loader door; in any other state the flag
		/// is only stored and is read when the next slide is loaded.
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

                    if (this.isPauseRequested && this.CurrentState == this.StateWait4PrescanExperiment && ExperimentManager.Instance.IsExperimentRunning)
                    {
						ExperimentManager.Instance.PauseExperiment();
                        
                        if (this.loaderDoor == null)
                        {
                            this.loaderDoor = Microscope.Instance.GetDeviceByLocation("MTBLoaderDoor") as LoaderDoor;
                        }

                        // Removing the handler before adding it keeps it attached once even when
                        // pause is requested repeatedly.
                        this.loaderDoor.ActualPositionSettled -= LoaderDoorActualPositionSettled;
                        this.loaderDoor.ActualPositionSettled += LoaderDoorActualPositionSettled;
					}
				}
			}
		}

		/// <summary>
		/// True before the machine has left its start state and while it waits in Idle; Finished
		/// does not count as idle.
		/// </summary>
		public bool IsIdle()
		{
			return (this.CurrentState == this.StateIdle || this.CurrentState == StartState);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private bool CndMoreSlidesToScan(T data)
        {
			// The profile belongs to the previous slide, so it is dropped before the next slide is
			// fetched.
			scanProfile = null;
			// Returns the next slide to process and writes its tray and slide position into the
			// fields.
			slItem = ScanManager.Instance.GetNextSlide2Process(true, 0, out this.trayPosCurrent, out this.slidePosCurrent);

			if (slItem != null)
			{
                // Each fetched slide starts with a reset state value, a fresh preview start time
                // in UTC and the loading state.
                slItem.SlideProcessingStateValue = 0;
				slItem.TimeStartPreview = DateTime.UtcNow;
				slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_Loading;
			}

			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm: CndMoreSlidesToScan - Next Tray / Slide {0}, {1}", this.trayPosCurrent, this.slidePosCurrent);
			}

			// A slide position of 0 or below means no slide is left; for example, an out value of
			// 0 sends GetJobData to Finished.
			if (this.slidePosCurrent <= 0)
				return false;

            return true;
        }

		/// <summary>
		/// Conditions the make prescan shading.
		/// </summary>
		/// <param name="data">data of the fsm</param>
		/// <returns> true if prescan shading image has to be created.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
		private bool CndMakeShadingDefImage(T data)
		{
			// Also sets prescanShadingDefFile as a side effect, which the shading experiment and
			// preview processing read later.
			bool retVal = false;

            // A wizard label request needs no shading reference, so it never starts the shading
            // sequence.
            if (data.WizardRequest && data.RequestType.Equals("Label"))
            {
                return retVal;
            }

			double prescanMag = 0;
			double prescanNA = 0;

			if (scanProfile == null)
			{
				scanProfile = ScanManager.Instance.GetScanProfile(this.trayPosCurrent, this.slidePosCurrent);
			}

			if (scanProfile != null && scanProfile.PreScanExperiment != null)
			{
				// Magnification and NA are returned by reference; the third argument is 0 for
				// wizard requests and 1 otherwise.
				if (scanProfile.GetPrescanParameter(ref prescanMag, ref prescanNA, data.WizardRequest ? 0 : 1))
				{
					//Shading for preview and prescan differ because of different samplsing lateral in low energy
					//Caused by different NA that results from oversampling in scan/focus
					string folderName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonApplicationDataUser);
					// Reference files are kept in a shared subfolder of the common application
					// data folder, which is created on first use.
					string filePath = Path.Combine(folderName, "PrescanShadingDefinition");

					if (!Directory.Exists(filePath))
					{
						Directory.CreateDirectory(filePath);
					}

					// The name encodes magnification and NA, so each combination gets its own
					// file; magnification 5 and NA 0.25 give prescanShadingDefFile_5_0.25.czi. The
					// doubles are converted with the current culture.
					string shadingDefinitionFileName = PreviewScanFsm<T>.prescanShadingDefFileBase + "_" + prescanMag + "_" + prescanNA + ".czi";
					this.prescanShadingDefFile = Path.Combine(filePath, shadingDefinitionFileName);
					FileInfo shadingFileInfo = new FileInfo(this.prescanShadingDefFile);

					// A shading image is made only when no file for this combination exists yet;
					// an existing file is reused for every later slide.
					if (!shadingFileInfo.Exists)
					{
						retVal = true;
					}
				}
				else
				{
					// On failure retVal stays false, so the sequence is skipped and
					// prescanShadingDefFile keeps its previous value.
					log.Error("PreviewScanFsm: CndMakeShadingDefImage: error during GetPrescanParameter occoured!");
				}
			}
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm: CndMakeShadingDefImage returns: {0}", retVal ? "true" : "false");
			}

			return retVal;
		}

		/// <summary>
		/// Conditions the make preview.
		/// </summary>
		/// <param name="data">data passed between state changes</param>
		/// <returns>
		/// <c>true</c> if preview image should be computed, <c>ro</c> otherwise
		/// </returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
		private bool CndMakePreviewOnStativ(T data)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm: CndMakePreviewOnStativ");
			}

            // Wizard label requests always go straight to processing, where the label path is
            // taken.
            if (data != null && data.WizardRequest && data.RequestType.Equals("Label"))
			{
				//return allways false in order to avoid that ActionHandlerStateProcessLabelAndImageOnEntry
				//is in label processing path
				return false;
			}

			// scanProfile is set at this point, because RunPreviewExperiment skips the slide when
			// no profile is found.
			return this.scanProfile.MakePrescanPreview;
		}

		/// <summary>
		/// Decide between offline or online stitching.
		/// </summary>
		/// <param name="data">data object</param>
		/// <returns>
		/// <c>true</c> offline stitching required, <c>false</c> otherwise
		/// </returns>
		private bool CndWithOfflineStitching(T data)
		{
			// True only for offline prescan stitching; any other mode goes from the prescan
			// straight to processing.
			return (scanProfile.ScanProfileCommonData.StitchingModePrescan == StitchingModes.Offline);
		}

		/// <summary>
		/// Actions the handler state get job data on entry.
		/// </summary>
		/// <param name="data">data passed between state changes</param>
		private void ActionHandlerStateGetJobDataOnEntry(T data)
        {
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm: ActionHandlerStateGetJobDataOnEntry");
			}

			// A slide skipped after subscribing leaves both handlers attached while no experiment
			// of this machine runs, so they are detached before the next slide.
			ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);
			Zenlelio.Micro.Devices.DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ExperimentStateChanged;

			// Each slide starts by expecting the label as the first image the experiment stores.
			this.nextIsLabelImage = true;
			// storedFsmData is non-null only when a slide has just been handled; a wizard job
			// covers a single slide and finishes here.
			if (this.storedFsmData != null && data != null && data.WizardRequest)
			{
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("PreviewScanFsm: ActionHandlerStateGetJobDataOnEntry - Wizard request finished.");
				}
				//wizard tasks no next scan job
				this.Trigger(this.eventFinished, data);
				return;
			}
			else if (this.storedFsmData != null && !(storedFsmData.Parent is ControlFsm<FsmData>))
			{
				//inform parent about finished wizard task!
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("PreviewScanFsm: ActionHandlerStateGetJobDataOnEntry - inform parent.");
				}
				// Unless the job came from a ControlFsm<FsmData>, the machine also finishes after
				// one slide; only that parent gets the loop over the queue.
				this.Trigger(this.eventFinished, data);
				return;
			}

			//store data, it will be worked on in the next states!
			if (data != null)
			{
				// On the first entry of a job, or for the next slide of a ControlFsm job, the data
				// becomes the shared job data and the profile is cleared.
				this.storedFsmData = data;
				this.scanProfile = null;
			}
			else
			{
				log.ErrorFormat("PreviewScanFsm: ActionHandlerStateGetJobDataOnEntry - no data provided.");
				this.Trigger(this.eventFinished, data);
			}

			// The stored data travels with eventLoadSlide, whose condition either picks the next
			// slide or ends the job.
			this.Trigger(this.eventLoadSlide, this.storedFsmData);
		}

		/// <summary>
		/// Actions the handler state stopped on entry.
		/// </summary>
		/// <param name="data">data passed between state changes</param>
		private void ActionHandlerStateStoppedOnEntry(T data)
        {
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm: ActionHandlerStateStoppedOnEntry");
			}
			// Any experiment still running is stopped; if its end is reported while the machine is
			// in Stopped, ExperimentManager_PropertyChanged moves the machine on to Finished.
			if (ExperimentManager.Instance.IsExperimentRunning)
			{
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("PreviewScanFsm: ActionHandlerStateStoppedOnEntry calling ExperimentManager.Instance.StopExperiment()");
				}
				ExperimentManager.Instance.StopExperiment();
			}

			// Wizard jobs have no queued slide, so the slide status is updated only for queue
			// jobs.
			if (!data.WizardRequest)
			{
				this.slItem.SlideProcessingState = SlideState.Slide_Stopped;
                this.slItem.SlideProcessingStateValue = 0;

				if (this.slItem.Naming == NamingConvention.Automatic)
				{
					//=> forces generation of new automatic name for e.g., slide tray reload!
					this.slItem.Name = String.Empty;
				}
			}
		}

		/// <summary>
		/// Actions the handler state error on entry.
		/// </summary>
		/// <param name="data">data passed between state changes</param>
		private void ActionHandlerStateErrorOnEntry(T data)
        {
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm: ActionHandlerStateErrorOnEntry");
			}

			// A running experiment is stopped first, because the eventSkipSlide fired below leads
			// straight to GetJobData and the next slide.
			if (ExperimentManager.Instance.IsExperimentRunning)
			{
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("PreviewScanFsm: ActionHandlerStateErrorOnEntry calling ExperimentManager.Instance.StopExperiment()");
				}
				ExperimentManager.Instance.StopExperiment();
			}

			if (!data.WizardRequest)
			{
				this.slItem.SlideProcessingState = SlideState.Slide_Error;
                this.slItem.SlideProcessingStateValue = 0;
                // Marks the whole run as finished with a warning on the control state machine.
                ScanManager.Instance.ControlFsm.FinishedWithWarning = true;
			}

			// Skipping always uses the stored job data, not the data that came with the error
			// event.
			this.Trigger(this.eventSkipSlide, this.storedFsmData);
		}

		/// <summary>
		/// Actions the handler state finished on entry.
		/// </summary>
		/// <param name="data">data passed between state changes</param>
		private void ActionHandlerStateFinishedOnEntry(T data)
        {
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm: ActionHandlerStateFinishedOnEntry");
			}
			if (ExperimentManager.Instance.IsExperimentRunning)
			{
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("PreviewScanFsm: ActionHandlerStateFinishedOnEntry calling ExperimentManager.Instance.StopExperiment()");
				}
				ExperimentManager.Instance.StopExperiment();
			}

			// The parent and the final data are read before the stored data is cleared, and
			// clearing it is what lets the next GetJobData treat its data as a new job.
			Fsm<T> fsmParent = null;
			T finalData = storedFsmData;
			if (storedFsmData != null && storedFsmData.Parent != null)
			{
				fsmParent = storedFsmData.Parent as Fsm<T>;
			}
			storedFsmData = default(T);
			scanProfile = null;

			// Resets the child machine with default data for the next job.
			this.fsmInteractive.Start(default(T));

			// Only a job whose parent is an Fsm<T> gets eventFinished with the last job data;
			// without a parent the machine simply stays in Finished.
			if (fsmParent != null)
			{
				((IFsm<T>)fsmParent).Trigger(this.eventFinished, finalData);
			}
		}

		/// <summary>
		/// Actions the handler state load next slide on entry.
		/// </summary>
		/// <param name="data">data passed between state changes</param>
		private void ActionHandlerStateLoadNextSlideOnEntry(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("PreviewScanFsm: ActionHandlerStateLoadNextSlideOnEntry");
            }

            // Queue jobs load the slide through the child machine; wizard jobs have nothing to
            // load.
            if (!data.WizardRequest)
            {
                // With a pause pending the slide is not loaded yet. PolluxOpenCloseDoor is called
                // and the machine waits in this state until the door closes and the tray is back;
                // then TrayChangerProperty_Changed fires eventContinue and this action runs again.
                if (IsPauseRequested)
                {
                    //Open / Close loader door since after pause of pending tray push / pull IsPauseRequested is forced true
                    //only visible behavior: door open action in logging if pause requestedt prior to feeder movement / pick up!
                    ScanManager.Instance.PolluxOpenCloseDoor();

                    if (this.loaderDoor == null)
                    {
                        this.loaderDoor = Microscope.Instance.GetDeviceByLocation("MTBLoaderDoor") as LoaderDoor;
                    }
                    if (loaderDoor != null)
                    {
                        loaderDoor.ActualPositionSettled += LoaderDoorActualPositionSettled;
                    }
                }
                else
                {
                    // Marks the slide as in preview work before the move starts.
                    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Preview_InWork);

                    //move feeder tray in position
                    FsmData moveToPrescanData = new FsmData("InteractiveScan", this.trayPosCurrent, this.slidePosCurrent, "eventFinished");
                    moveToPrescanData.CurrentEvent = Events.FsmEvents["eventInteractiveTask"];
                    moveToPrescanData.Data = Events.FsmEvents["eventMoveToPrescan"];
                    moveToPrescanData.Parent = this;
                    // The child is told to report eventLoadingFinished, which moves this machine
                    // on to MakePreviewShading.
                    moveToPrescanData.ParentExpectedFinishedTrigger = this.eventLoadingFinished;

                    this.fsmInteractive.Trigger(moveToPrescanData.CurrentEvent, (T)moveToPrescanData);
                }
            }
            else
            {
                // Setting the expected trigger to eventLoadingFinished makes MakePreviewShading
                // start its sequence at the first case, just as after a real load.
                data.ParentExpectedFinishedTrigger = eventLoadingFinished;
                this.Trigger(this.eventLoadingFinished, data);
            }
		}

		/// <summary>
		/// Actions the handler state prescan experiment on entry.
		/// </summary>
		/// <param name="data">data passed between state changes</param>
		private void ActionHandlerStateRunPreviewExperimentOnEntry(T data)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm: ActionHandlerStateRunPreviewExperimentOnEntry");
			}

			// The shading steps may already have loaded the profile; otherwise it is fetched here.
			if (this.scanProfile == null)
			{
				this.scanProfile = ScanManager.Instance.GetScanProfile(this.trayPosCurrent, this.slidePosCurrent);
			}

			// A missing profile or preview experiment marks the slide as failed and skips it
			// without starting any hardware.
			if (this.scanProfile == null)
			{
				this.slItem.LastError = "PreviewScanFsm: No scan profile available for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
				log.ErrorFormat("PreviewScanFsm: No scan profile available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
				ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
				this.Trigger(this.eventSkipSlide, this.storedFsmData);
				return;
			}
			if (this.scanProfile.PreScanExperiment == null)
			{
				this.slItem.LastError = "PreviewScanFsm: No preview experiment available for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
				log.ErrorFormat("PreviewScanFsm: No prescan experiment available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
				ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
				this.Trigger(this.eventSkipSlide, this.storedFsmData);
				return; 
			}

			if (!data.WizardRequest)
			{
				// Queue jobs write to the slide's default image file; an empty name means the
				// slide cannot be stored, so it is skipped.
				this.scanProfile.PreScanExperiment.ImageName = this.slItem.ImageFile(ScanImages.Default, true);
				if (string.IsNullOrEmpty(this.scanProfile.PreScanExperiment.ImageName))
				{
					this.slItem.LastError = "PreviewScanFsm: No image name available for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
					ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
					this.Trigger(this.eventSkipSlide, this.storedFsmData);
					return;
				}

				// The full experiment is cloned before it is altered, because the block removal
				// below changes the profile's own experiment.
				this.storedPreviewExperiment = this.scanProfile.PreScanExperiment.Clone() as HardwareExperiment;

				// When a prescan preview follows, the block at index 1 is removed for this run,
				// and MoveSlideToScanPosition later restores the clone.
				if (this.scanProfile.MakePrescanPreview)
				{
					this.scanProfile.PreScanExperiment.ExperimentBlocks.RemoveAt(1);
				}
			}
			else
			{
				// Wizard jobs write to the result file given in the request.
				this.scanProfile.PreScanExperiment.ImageName = data.ResultFile4Wizard;
				if (string.IsNullOrEmpty(this.scanProfile.PreScanExperiment.ImageName))
				{
					this.Trigger(this.eventSkipSlide, this.storedFsmData);
					return;
				}

				this.storedPreviewExperiment = this.scanProfile.PreScanExperiment.Clone() as HardwareExperiment;
			}

			this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_LabelAcquisition;

            // Both handlers are removed before they are added, so a handler left from an earlier
            // run is not attached twice; they detach themselves once the experiment stops.
            ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);
			ExperimentManager.Instance.PropertyChanged += new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);

			Zenlelio.Micro.Devices.DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ExperimentStateChanged;
			Zenlelio.Micro.Devices.DeviceManager.Instance.ServiceResponseAvailable += DeviceManager_ExperimentStateChanged;

			this.ExperimentImageDocuments.Clear();

			ScanManager.Instance.AddTimeStampLog("Start Preview");

			// A failed start stops the experiment, marks queue slides as failed and skips the
			// slide.
			if (!ExperimentManager.Instance.StartExperiment(this.scanProfile.PreScanExperiment))
			{
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("PreviewScanFsm: ActionHandlerStateRunPreviewExperimentOnEntry calling ExperimentManager.Instance.StopExperiment()");
				}
				ExperimentManager.Instance.StopExperiment();
				if (!data.WizardRequest)
				{
					this.slItem.LastError = "PreviewScanFsm: Preview experiment not started for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
					ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
				}

				this.Trigger(this.eventSkipSlide, this.storedFsmData);
				return;
			}

			// When the experiment ends, ExperimentManager_PropertyChanged fires this trigger, so
			// eventFinished leaves Wait4PreviewExperiment; the prescan run later reuses the same
			// trigger.
			this.storedFsmData.ParentExpectedFinishedTrigger = this.eventFinished;

			this.Trigger(this.eventExperimentStarted, this.storedFsmData);
		}

		/// <summary>
		/// Actions the handler state move slide to scan position on entry.
		/// </summary>
		/// <param name="data">data passed between state changes</param>
		private void ActionHandlerStateMoveSlideToScanPositionOnEntry(T data)
        {
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm:ActionHandlerStateMoveSlideToScanPositionOnEntry");
			}

			// The profile gets back a clone of the full preview experiment, which undoes the block
			// removal made for the preview run and leaves the stored copy unchanged.
			this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_Positioning;
			// exchange experiment with preservd one
			this.scanProfile.PreScanExperiment = storedPreviewExperiment.Clone() as HardwareExperiment; 

			// The child machine moves the slide to scan position and is told to report
			// eventPositioningFinished, which starts the prescan.
			FsmData moveToPrescanData = new FsmData("InteractiveScan", this.trayPosCurrent, this.slidePosCurrent, "eventFinished");
			moveToPrescanData.CurrentEvent = Events.FsmEvents["eventInteractiveTask"];
			moveToPrescanData.Data = Events.FsmEvents["eventMoveToScan"];
			moveToPrescanData.Parent = this;
			moveToPrescanData.ParentExpectedFinishedTrigger = eventPositioningFinished;

			this.fsmInteractive.Trigger(moveToPrescanData.CurrentEvent, (T)moveToPrescanData);
		}

		/// <summary>
		/// Actions the handler state prescan experiment on entry.
		/// </summary>
		/// <param name="data">data passed between state changes</param>
		private void ActionHandlerStateRunPrescanExperimentOnEntry(T data)
        {
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm:ActionHandlerStateRunFocusMapExperimentOnEntry");
			}

			// Slides without a focus map experiment, or whose focus map cannot be initialized, are
			// marked as failed and skipped.
			if (this.scanProfile.FocusMapExperiment == null)
			{
				this.slItem.LastError = "PreviewScanFsm: No focus map experiment available for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
				log.ErrorFormat("No focus map experiment available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
				ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
				this.Trigger(this.eventSkipSlide, this.storedFsmData);
				return;
			}

			if (this.slItem != null && !this.slItem.InitializeFocusMap(ScanExperiments.FocusMap, true))
			{
				ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
				this.Trigger(this.eventSkipSlide, this.storedFsmData);
				return;
			}
            
            // The internal state shows either coarse RAC or plain prescan acquisition, depending
            // on the adapted profile.
            this.slItem.SlideInternalProcesingState = this.slItem.AdaptedProfile2Use.UseRACCoarse ? InternalSlideProcessingState.State_RAC : InternalSlideProcessingState.State_PrescanAcquisition;

			ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);
			ExperimentManager.Instance.PropertyChanged += new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);

			Zenlelio.Micro.Devices.DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ExperimentStateChanged;
			Zenlelio.Micro.Devices.DeviceManager.Instance.ServiceResponseAvailable += DeviceManager_ExperimentStateChanged;

			// The focus map run writes to the slide's prescan image file, which offline stitching
			// and preview processing read later.
			this.scanProfile.FocusMapExperiment.ImageName = this.slItem.ImageFile(ScanImages.Prescan);

			string message;
			// A validation failure logs the whole experiment as XML and skips the slide before any
			// acquisition.
			if (!ScanManager.Instance.ValidateExperimentData(this.scanProfile, ScanExperiments.FocusMap, false, out message))
			{
                this.slItem.LastError = "PreviewScanFsm: Experiment validation (focus map) failed for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
				log.ErrorFormat(this.ToString() + ": Experiment validation failed for tray:{0}, slide:{1}.\r\n{2}", this.trayPosCurrent, this.slidePosCurrent, this.scanProfile.FocusMapExperiment.GetXmlString("HardwareExperiment"));
				ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
				this.Trigger(this.eventSkipSlide, this.storedFsmData);
				return;
			}

			ScanManager.Instance.AddTimeStampLog("Start Prescan");

			if (!ExperimentManager.Instance.StartExperiment(this.scanProfile.FocusMapExperiment))
			{
                this.slItem.LastError = "PreviewScanFsm: Focus map experiment not started for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
				log.ErrorFormat("Focus map experiment for tray:{0}, slide:{1} not started.\r\n{2}", this.trayPosCurrent, this.slidePosCurrent, this.scanProfile.FocusMapExperiment.GetXmlString("HardwareExperiment"));
				ExperimentManager.Instance.StopExperiment();
				ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
				this.Trigger(this.eventSkipSlide, this.storedFsmData);
				return;
			}

			// No new expected trigger is set here, so the end of this run fires eventFinished, the
			// trigger set in RunPreviewExperiment.
			this.Trigger(this.eventExperimentStarted, this.storedFsmData);
		}

		private void ActionHandlerStateOfflineStitching(T data)
		{
			if (log.IsDebugEnabled)
			{
                log.DebugFormat("PrescanFsm:ActionHandlerStateOfflineStitching");
			}

			// Marks the slide as being stitched before the prescan file is opened.
			this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_OfflineStitching;

			Stitching stitching = new Stitching();

            // The input is opened load-on-demand from the prescan file; if opening fails, the
            // slide goes to Error.
            ImageDocument inputOfflineStitching = new ImageDocument();
            this.outputOfflineStitching = new ImageDocument();

			ImageOpeningOptions readOptions = new ImageOpeningOptions();
			readOptions.IsLoadOnDemand = true;

			string imageFile;

			try
			{
				imageFile = this.slItem.ImageFile(ScanImages.Prescan);

				inputOfflineStitching.Open(imageFile, readOptions);
			}
			catch (Exception ex)
			{
                log.ErrorFormat("PrescanFsm: ActionHandlerStateOfflineStitching(): Exception: {0}", ex);
				inputOfflineStitching.Close();
                this.slItem.LastError = "Cannot open input file for offline stitching!";
				this.Trigger(this.eventError, this.storedFsmData);
                return;
			}

			// Stitching writes to a separate output document, since in-place processing is
			// switched off.
			stitching.Input = inputOfflineStitching;
			stitching.Output = this.outputOfflineStitching;
			stitching.ShadingCorrectionIsAutomatic = true;
			stitching.StitchingMode = StitchingMode.Workflow;
			stitching.CanProcessInplace = false;
			// The search depths 15 and 5 apply as set, because automatic search depths are
			// switched off below.
			stitching.SearchDepthTile1 = 15;
			stitching.SearchDepthTile2 = 5;
			stitching.ConfidenceThreshold = 80;
			stitching.StitchingOptimizationMode = StitchingOptimizationMode.Auto;
			stitching.StitchingOverlaps = StitchingOverlapMode.Regular;
			stitching.DoSobel = false;
			stitching.SetSearchDepthsAutomatically = false;
			stitching.PaddingPercentage = 10;
			stitching.MinimalMovingOverlap = 5;
			stitching.StitchingComparer = StitchingComparer.Hierarchical;
			stitching.SingleThreaded = false;
			stitching.BorderMode = BorderMode.Zero;
			stitching.ChannelProcessingMode = ChannelProcessingMode.ProcessChannel;

            // The principal stitching plane is z 0, t 0.
            int dimensionz = 0;
            int dimensiont = 0;
            stitching.PrincipalStitchingPlane = new SubsetBounds(dimensionz, dimensiont);

			var builder = new GeneralizedFunctionBuilder(stitching).WithPyramid()
														.WithShowInJobManager()
														.WithApplicationMetadata()
														.WithAuditTrail()
														.WithWriteBackModifiedParametersWhenDone(stitching, null);

			GeneralizedFunction stichingGeneralizedFunction = builder.GetFunction();
			// The function runs asynchronously, and the machine stays in Wait4OfflineStitching
			// until OnStitchingFunctionCompleted fires eventFinished or eventError.
			stichingGeneralizedFunction.Completed += new EventHandler<FunctionCompletedEventArgs>(OnStitchingFunctionCompleted);
            
            stichingGeneralizedFunction.ExecuteAsync();
		}

		/// <summary>
		/// Actions the handler state process label and image on entry.
		/// </summary>
		/// <param name="data">data passed between state changes</param>
		private void ActionHandlerStateProcessLabelAndImageOnEntry(T data)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm: ActionHandlerStateProcessLabelAndImageOnEntry");
			}

			// retValue decides between eventFinished and eventError at the end; only a failed
			// container build or an exception outside tissue detection sets it to false.
			bool retValue = true;

			// Without a slide item only an error state is recorded; retValue stays true, so
			// eventFinished still goes out.
			if (this.slItem == null)
			{
				log.ErrorFormat("PreviewScanFsm: No slide available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
				ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
			}
			else
			{
				try
				{
					if (data.WizardRequest)
					{
						// Wizard-Call
						if (data.RequestType.Equals("Label"))
						{
							// A wizard label request processes the file named in the request.
							this.slItem.ProcessSlideLabelImage(data.ResultFile4Wizard);
						}
						else if (data.RequestType.Equals("Preview"))
						{
							// A wizard preview request runs tissue detection only if the result
							// file exists, and it uses the current shading reference.
							if (File.Exists(data.ResultFile4Wizard))
							{
								this.slItem.ProcessSlidePreviewImage(data.ResultFile4Wizard, prescanShadingDefFile);
							}
							else
							{
								log.Error("PreviewScanFsm: no result file for wizard request! Tissue detection aborted!");
							}						
						}
					}
					else
					{
						StopwatchTracer stopwatchTracer = new StopwatchTracer();
						// Label processing returns a tiling task sequence, which
						// BuildImageContainer needs later.
						ReadOnlyCollection<string> labelImageTilingTaskSequence = this.slItem.ProcessSlideLabelImage(this.slItem.ImageFile(ScanImages.Label));
						if (log.IsDebugEnabled)
						{
							log.DebugFormat("PreviewScanFsm: ActionHandlerStateProcessLabelAndImageOnEntry:  ProcessSlideLabelImage runs {0} ms!", stopwatchTracer.GetElapsedMillisecondsAndRestart());
						}
						try
						{
							// Tissue detection has its own catch, so a failure there is only
							// logged and the container is still built.
							this.slItem.ProcessSlidePreviewImage(slItem.ImageFile(ScanImages.Prescan), prescanShadingDefFile);
						}
						catch (System.Exception ex)
						{
                            log.ErrorFormat("PreviewScanFsm: ActionHandlerStateProcessLabelAndImageOnEntry Exception in tissue detection occoured: {0}", ex);
                        }

						if (log.IsDebugEnabled)
						{
							log.DebugFormat("PreviewScanFsm: ActionHandlerStateProcessLabelAndImageOnEntry:  ProcessSlidePreviewImage runs {0} ms!", stopwatchTracer.GetElapsedMillisecondsAndRestart());
						}
						// The container is built from the label tiling; false here sends the slide
						// to Error.
						retValue = this.slItem.BuildImageContainer(labelImageTilingTaskSequence, false);
						if (log.IsDebugEnabled)
						{
							log.DebugFormat("PreviewScanFsm: ActionHandlerStateProcessLabelAndImageOnEntry:  BuildImageContainer runs {0} ms!", stopwatchTracer.GetElapsedMillisecondsAndRestart());
						}

                        // Interactive tissue detection leaves the slide waiting for input; any
                        // other mode marks it as previewed.
                        if (this.slItem.AdaptedProfile2Use.TissueDetectionMode == TissueDetectionModes.Interactive)
                        {
							ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_InputRequired);
                        }
                        else
					    {
						    ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Previewed);
					    }

                        // The completed count is raised here only while no scan is running.
                        if (!ScanManager.Instance.IsScanRunning)
                        {
                            ScanManager.Instance.CompletedSlideItemsCount += 1;
                        }
					}
				}
				catch (Exception ex)
				{
					retValue = false;
					slItem.LastError = "Exception occoured, cannot continue!";
	                log.ErrorFormat("PreviewScanFsm: ActionHandlerStateProcessLabelAndImageOnEntry Exception occoured: {0}", ex);
				}
				finally
				{
					// The preview finish time is set in every case, even after an exception.
					this.slItem.TimePreviewFinished = DateTime.UtcNow;
				}
			}

			this.Trigger(retValue ? this.eventFinished : this.eventError, this.storedFsmData);
		}

		/// <summary>
		/// Actions the handler state make preview shading on entry.
		/// </summary>
		/// <param name="data">data passed between state changes</param>
		private void ActionHandlerStateMakePreviewShadingOnEntry(T data)
		{
			// The switch uses the expected trigger of the incoming data as a step counter: loading
			// finished, move to safe position, stage in safe position, then shading image
			// available. Each step sets the next trigger before it starts its asynchronous work,
			// and the next re-entry into this state performs the following step.
			if (data == null)
			{
			    data = this.storedFsmData;
			}
			if (log.IsDebugEnabled)
			{
				// Falls back on the stored data when the event came without data.
				log.DebugFormat("PreviewScanFsm: ActionHandlerStateMakePreviewShadingOnEntry: CurrentEvent: {0}", data.CurrentEvent.Name);
			}

			switch (data.ParentExpectedFinishedTrigger.Name)
			{
				// Step 1 sets the trigger to eventMoveStageToSafePosition and fires it; the
				// transition condition then decides whether the shading sequence runs at all.
				case "eventLoadingFinished":
					slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_Positioning;

					data.LastEvent = data.CurrentEvent;
					data.CurrentEvent = eventMoveStageToSafePosition;
					data.ParentExpectedFinishedTrigger = eventMoveStageToSafePosition;
					this.Trigger(this.eventMoveStageToSafePosition, data);

					break;

				// Step 2 has the child machine move the stage to its safe position. The data sent
				// back with eventStageInSafePosition is expected to carry that event as its
				// trigger, which selects step 3.
				case "eventMoveStageToSafePosition":
					slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_Positioning;

					data.LastEvent = data.CurrentEvent;
					data.CurrentEvent = eventStageInSafePosition;

					//move to safe position for shading image
					FsmData moveStageToSafeData = new FsmData("MoveStage2SafePosition", this.trayPosCurrent, this.slidePosCurrent, this.storedFsmData, "eventFinished");
					moveStageToSafeData.CurrentEvent = Events.FsmEvents["eventInteractiveTask"];
					moveStageToSafeData.Data = Events.FsmEvents["eventMoveToSafe"];
					moveStageToSafeData.Parent = this;
					moveStageToSafeData.ParentExpectedFinishedTrigger = eventStageInSafePosition;
					this.fsmInteractive.Trigger(moveStageToSafeData.CurrentEvent, (T)moveStageToSafeData);
					break;

				// Step 3 acquires the shading reference image into prescanShadingDefFile.
				case "eventStageInSafePosition":
					this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_PreviewShading;

					data.LastEvent = data.CurrentEvent;
					data.CurrentEvent = eventShadingImageavailable;
					data.ParentExpectedFinishedTrigger = eventShadingImageavailable;

					if (scanProfile == null)
					{
						scanProfile = ScanManager.Instance.GetScanProfile(this.trayPosCurrent, this.slidePosCurrent);
					}

					if (scanProfile == null)
					{
						this.slItem.LastError = "PreviewScanFsm: No scan profile available for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
						log.ErrorFormat("PreviewScanFsm: No scan profile available for tray:{0}, slide:{1}", this.trayPosCurrent, this.slidePosCurrent);
						ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
						this.Trigger(this.eventSkipSlide, this.storedFsmData);
						return;
					}

					// The shading run is a clone of the preview experiment with the temporary
					// preview settings flag cleared, so the profile's experiment is left
					// unchanged.
					HardwareExperiment shadingExperiment;
					//copy existing preview experiment
					shadingExperiment = this.scanProfile.PreScanExperiment.Clone() as HardwareExperiment;
					//remove preview selection --> aquire one coolix image according to chosen settings
					shadingExperiment.RunMode &= ~(ExperimentRunMode.ApplyTemporaryPreviewSettings);
	
					// With more than one block, block 0 is dropped and only the following blocks
					// remain; a single-block experiment is used as it is.
					if (shadingExperiment.ExperimentBlocks.Count > 1)
					{
						//remove preview acquisition block
						shadingExperiment.ExperimentBlocks.RemoveAt(0);
					}
					if (log.IsDebugEnabled)
					{
						log.DebugFormat("PreviewScanFsm: ActionHandlerStateMakePreviewShadingOnEntry: removed block 0 from preview acqu");
					}

					// In the first acquisition mode setup that has a frame parameter, the frame is
					// widened to the maximum frame rectangle of the selected device, and the loop
					// ends at that setup.
					AcquisitionBlock acquisitionBlock = shadingExperiment.ExperimentBlocks[0] as AcquisitionBlock;
					foreach (HelperSetup helper in acquisitionBlock.HelperSetups)
					{
						if (helper != null && helper is AcquisitionModeSetup)
						{
							AcquisitionModeSetup acquisitionSetup = helper as AcquisitionModeSetup;

							//default let to coolcube active imager set via ACData Profile()
							ParameterCollectionGroup detectorsSetting = acquisitionSetup.DetectorsParameterGroup;
							Parameter frameAoi = detectorsSetting.Find(acquisitionSetup.SelectedImagingDevice, "Frame");

							if (frameAoi != null)
							{
								var imagingDevices = AcquisitionDeviceManager.Instance.ImagingDevices;

								var imagingDeviceById = imagingDevices.GetImagingDeviceById(acquisitionSetup.SelectedImagingDevice.ToString());

								if (imagingDeviceById != null && imagingDeviceById.Count > 0)
								{
									frameAoi.SetValue(PropertyConverter.GetInvariantStringFromRect(imagingDeviceById[0].MaxFrameRect));
								}
								break;
							}
						}
					}

					// The reference is written to the path worked out in CndMakeShadingDefImage.
					shadingExperiment.ImageName = this.prescanShadingDefFile;

					// Only the PropertyChanged handler is attached for this run, not the handler
					// that records label and preview file names.
					ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(this.ExperimentManager_PropertyChanged);
					ExperimentManager.Instance.PropertyChanged += new PropertyChangedEventHandler(this.ExperimentManager_PropertyChanged);

					if (!ExperimentManager.Instance.StartExperiment(shadingExperiment))
					{
						if (log.IsDebugEnabled)
						{
							log.DebugFormat("PreviewScanFsm: ActionHandlerStateMakePreviewShadingOnEntry calling ExperimentManager.Instance.StopExperiment()");
						}
						ExperimentManager.Instance.StopExperiment();
						ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
						this.slItem.LastError = "PreviewScanFsm: Preview shading experiment not started for tray: " + this.trayPosCurrent + ", slide: " + this.slidePosCurrent;
						this.Trigger(this.eventSkipSlide, this.storedFsmData);
						return;
					}

					// When the shading run ends, ExperimentManager_PropertyChanged fires this
					// trigger, eventShadingImageavailable, which re-enters the state at step 4.
					this.storedFsmData.ParentExpectedFinishedTrigger = data.ParentExpectedFinishedTrigger;
					break;

				// Step 4 has the child machine move the slide back to the prescan position and
				// report eventFinished, which leaves for RunPreviewExperiment.
				case "eventShadingImageavailable":
					this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_Positioning;

					FsmData moveBackFromSafeData = new FsmData("MoveBackFromSafePosition", this.trayPosCurrent, this.slidePosCurrent, this.storedFsmData, "eventFinished");
					moveBackFromSafeData.CurrentEvent = Events.FsmEvents["eventInteractiveTask"];
					moveBackFromSafeData.Data = Events.FsmEvents["eventMoveToPrescan"];
					moveBackFromSafeData.Parent = this;
					moveBackFromSafeData.ParentExpectedFinishedTrigger = eventFinished;
					this.fsmInteractive.Trigger(moveBackFromSafeData.CurrentEvent, (T)moveBackFromSafeData);

					break;
			}
		}

		private void Fsm_StateChanged(object sender, StateChangedEventArgs e)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("PreviewScanFsm: StateChanged from {0} to {1}", e.OldState, e.NewState);
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the ExperimentManager control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void ExperimentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Reacts to four properties: the end of an experiment, a pause, a new image count and
			// progress requests. The end of an experiment is what moves the machine on after every
			// run.
			FsmData data = this.storedFsmData;

			if (e.PropertyName.Equals("IsExperimentRunning", StringComparison.Ordinal))
			{
				// When an experiment ends, both handlers detach, so each run must attach them
				// again before it starts.
				if (!ExperimentManager.Instance.IsExperimentRunning)
				{
					ExperimentManager.Instance.PropertyChanged -= ExperimentManager_PropertyChanged;
					Zenlelio.Micro.Devices.DeviceManager.Instance.ServiceResponseAvailable -= DeviceManager_ExperimentStateChanged;

					// An empty error message means the run ended normally.
					if (string.IsNullOrEmpty(ExperimentManager.Instance.LastErrorMessage))
					{
						if (data != null)
						{
							// For queue jobs, the end of the focus map run evaluates the coarse
							// focus map. The internal state moves to tissue detection after the
							// prescan, or after the preview when no prescan follows.
							if (!data.WizardRequest)
							{
								//to filter the focus map experiment
                                if (this.CurrentState.Equals(this.StateWait4PrescanExperiment) && scanProfile.MakePrescanPreview)
                                {
                                    // An unusable focus map sets the slide to input required,
                                    // fires the expected trigger so the machine still moves on,
                                    // counts the slide as completed and returns.
                                    if (!this.slItem.ProcessFocusMapExperiment(ScanExperiments.PreScan))
                                    {
										ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_InputRequired);
                                        log.InfoFormat("PreviewScanFsm: Invalid coarse focus map! {0}: Focus map can not be estimated. Set slide state to Interactive mode!", this.slItem.ImageFile(ScanImages.Scan));

										this.Trigger(this.storedFsmData.ParentExpectedFinishedTrigger, this.storedFsmData);

										ScanManager.Instance.CompletedSlideItemsCount += 1;

                                        return;
                                    }

                                    this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_TissueDetection;
                                }
                                else if (this.CurrentState.Equals(this.StateWait4PreviewExperiment) && !scanProfile.MakePrescanPreview)
                                {
                                    this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_TissueDetection;
                                }
							}

							// If a stop came in meanwhile, the parent gets its expected trigger
							// with default data and this machine moves from Stopped to Finished.
							if (this.CurrentState == this.StateStopped)
							{
								ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);

								if (this.storedFsmData != null && this.storedFsmData.Parent != null)
								{
									((IFsm<T>)this.storedFsmData.Parent).Trigger(this.storedFsmData.ParentExpectedFinishedTrigger, default(T));
								}

								this.Trigger(this.eventFinished, this.storedFsmData);
							}
							else
							{
								// Otherwise the stored expected trigger moves the machine on:
								// eventFinished after the preview and the prescan,
								// eventShadingImageavailable after the shading run.
								this.Trigger(this.storedFsmData.ParentExpectedFinishedTrigger, this.storedFsmData);
							}
						}
					}
					else
					{
						// An error message that arrives while the machine is in Stopped is handled
						// like a normal end after a stop.
						if (this.CurrentState == this.StateStopped)
						{
							ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);

							if (this.storedFsmData != null && this.storedFsmData.Parent != null)
							{
								((IFsm<T>)this.storedFsmData.Parent).Trigger(this.storedFsmData.ParentExpectedFinishedTrigger, default(T));
							}

							this.Trigger(this.eventFinished, this.storedFsmData);
						}
						else
						{
							// In any other state the error goes to the local event log and to the
							// slide item, queue slides are marked as failed, the machine goes to
							// Error and the slide is counted as completed.
							if (data != null)
							{
								if (!data.WizardRequest)
								{
									ScanManager.Instance.SetSlideProcessingState(this.trayPosCurrent, this.slidePosCurrent, SlideState.Slide_Error);
								}
							}
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, "PreviewScan: ExperimentManager signals error or stopp!", ExperimentManager.Instance.LastErrorMessage));
							this.slItem.LastError = ExperimentManager.Instance.LastErrorMessage;

							if (log.IsDebugEnabled)
							{
								log.DebugFormat("PreviewScanFsm: ExperimentManager signals error or stopp: {0}", ExperimentManager.Instance.LastErrorMessage);
							}

							this.Trigger(this.eventError, this.storedFsmData);
                            ScanManager.Instance.CompletedSlideItemsCount += 1;
                        }
					}

				}
			}
			else if (e.PropertyName.Equals("IsExperimentPaused", StringComparison.Ordinal))
			{
				// A pause together with an open-door request calls PolluxOpenCloseDoor; the run
				// resumes through the door and tray changer events.
				if (ExperimentManager.Instance.IsExperimentPaused && ScanManager.Instance.OpenDoorDuringScanRequested)
				{
					ScanManager.Instance.PolluxOpenCloseDoor();
					//paused by stop door button!
					//Experiment will be resumed automatically by tray changed events
					//, Preview / Focuspoint mode next slide

					if (this.loaderDoor == null)
					{
						this.loaderDoor = Microscope.Instance.GetDeviceByLocation("MTBLoaderDoor") as LoaderDoor;
					}
					if (loaderDoor != null)
					{
						loaderDoor.ActualPositionSettled -= LoaderDoorActualPositionSettled;
						loaderDoor.ActualPositionSettled += LoaderDoorActualPositionSettled;
					}

				}
			}
			else if (e.PropertyName.Equals("ImagesCount", StringComparison.Ordinal))
			{
                // A new image during the preview run marks the slide as being in preview
                // acquisition.
                if (this.CurrentState.Equals(this.StateWait4PreviewExperiment))
				{
					this.slItem.SlideInternalProcesingState = InternalSlideProcessingState.State_PreviewAcquisition;
				}
			}
			else if (e.PropertyName.Equals("TriggerProgressCalculation", StringComparison.Ordinal))
			{
				// Progress requests are passed to the slide only during the prescan run.
				if (this.CurrentState.Equals(this.StateWait4PrescanExperiment) && this.slItem != null)
				{
					this.slItem.CalculateSubExperimentProgressInformation();
				}
			}
		}

 #region Eventhandler
        /// <summary>
        /// Fires on every settled door position but acts only once the door is closed. It then
        /// detaches itself, calls LockUnlockLoaderDoor(true) and waits for the tray changer.
        /// </summary>
        private void LoaderDoorActualPositionSettled(object sender, EventArgs e)
        {
            ShutterStateConfiguration doorState = loaderDoor.GetCurrentChangerItem() as ShutterStateConfiguration;
            if (doorState != null)
            {
                if (!doorState.IsOpen)
                {
                    //Loader door is closed!
                    loaderDoor.ActualPositionSettled -= LoaderDoorActualPositionSettled;

                    ScanManager.Instance.LockUnlockLoaderDoor(true);

                    if (this.trayChanger == null)
                    {
                        this.trayChanger = Microscope.Instance.GetDeviceByLocation("MTBTrayChanger") as TrayChanger;
                    }

                    this.trayChanger.PropertyChanged -= TrayChangerProperty_Changed;
                    this.trayChanger.PropertyChanged += TrayChangerProperty_Changed;

                    if (log.IsDebugEnabled)
                    {
                        log.Debug("PreviewScanFsm: LoaderDoorActualPositionSettled() wait for tray positioning");
                    }
                }
            }
        }

        /// <summary>
        /// Waits for the tray changer to reach its configured maximum position and ignores every
        /// other position.
        /// </summary>
        private void TrayChangerProperty_Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("PreviewScanFsm: TrayChangerProperty_Changed(): position: {0}", this.trayChanger.ActualPosition.ToString());
                }

                if (this.trayChanger.ActualPosition == this.trayChanger.Configuration.MaxPosition)
                {
                    this.trayChanger.PropertyChanged -= TrayChangerProperty_Changed;
                    // Clearing the flag through the property only stores it, because only a change
                    // to true pauses anything.
                    IsPauseRequested = false;

                    // During the prescan run a paused experiment is resumed and the open-door
                    // request cleared. In any other state eventContinue is fired; only
                    // LoadNextSlide has a transition for it, which runs the slide load again.
                    if (this.CurrentState == this.StateWait4PrescanExperiment)
                    {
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
		/// Runs when the asynchronous stitching ends.
		/// </summary>
		private void OnStitchingFunctionCompleted(object sender, FunctionCompletedEventArgs e)
		{
			if (log.IsDebugEnabled)
			{
                log.Debug("PreviewScanFsm: OnStitchingFunctionCompleted");
			}
			if (e.Function.LastError == null)
			{
				// On success the input documents are closed first, and then the stitched output
				// overwrites the prescan image file.
				CloseInputDocuments(e.Function);

				// Zlib is the default compression; with JPEG XR post-processing the quality is 100
				// for lossless, and otherwise it is the profile's lossy compression rate.
				ImageSavingOptions saveOptions = new ImageSavingOptions();
				saveOptions.CompressionMode = SaveCompressionMode.Compressed;

				if (this.slItem.AdaptedProfile2Use.ScanProfileCommonData.PostProcessJpgXR)
				{
					saveOptions.CompressionMode = SaveCompressionMode.ForceCompressed;
					saveOptions.Quality = this.slItem.AdaptedProfile2Use.ScanProfileCommonData.PostProcessJpgXRLossLessCompression ? 100 : this.slItem.AdaptedProfile2Use.ScanProfileCommonData.PostProcessJpgXRLossyCompressionRate;
					saveOptions.CompressionMethod = "JpgXr";
				}

				this.outputOfflineStitching.Save(this.slItem.ImageFile(ScanImages.Prescan), saveOptions);
				this.outputOfflineStitching.Close();

				// eventFinished leads from Wait4OfflineStitching to ProcessLabelAndImage.
				this.Trigger(this.eventFinished, this.storedFsmData);
			}
			else
			{
                // On failure the stitching error message is kept on the slide and the machine goes
                // to Error.
                if (this.slItem != null)
                {
                    this.slItem.LastError = e.Function.LastError.Message;
                }
				log.ErrorFormat("PreviewScanFsm: OnStitchingFunctionCompleted(): error occured: {0}", e.Function.LastError.Message);
				CloseInputDocuments(e.Function);
				this.outputOfflineStitching.Close();
				this.Trigger(this.eventError, this.storedFsmData);
			}
        }

		/// <summary>
		/// Closes each input of the stitching function that is an image document; other inputs
		/// are left open.
		/// </summary>
		private static void CloseInputDocuments(FunctionBase function)
		{
			foreach (var input in function.GetInputImages())
			{
				var input2Close = input as ImageDocument;
				if (input2Close != null)
				{
					input2Close.Close();
				}
			}
		}

		/// <summary>
		/// Records the file name of each image an experiment stores, using only ExperimentState
		/// responses that are in StoreImageState.
		/// </summary>
		private void DeviceManager_ExperimentStateChanged(object sender, Zenlelio.Micro.Devices.ServiceResponseAvailableEventArgs e)
		{
			if (e.Response.Id != "ExperimentState")
			{
				return;
			}

			ExperimentStateData experimentState = e.Response.GetPayload<ExperimentStateData>();
			ExperimentStateData.State state = experimentState.ExperimentState;

			// has been MoveToNextTileState earlier but may occur that one block finished and controlfsm runs the next block immediately
			// therefore last state will be never evaluated! Last state has to be StoreImageState, which is the first state to be evaluated!
			if (state != ExperimentStateData.State.StoreImageState) return;

			if (this.storedFsmData != null)
			{
				// A wizard job keeps only the last stored name, both as its result file and as the
				// scan manager's result location.
				if (this.storedFsmData.WizardRequest)
				{
					this.storedFsmData.ResultFile4Wizard = experimentState.Name;
					ScanManager.Instance.ResultLocation = experimentState.Name;
					return;
				}
				else
				{
					// For queue jobs the first stored image of a slide is the label and later ones
					// are the preview, so a run that stores two images sets LabelImageFile to the
					// first name and PreviewImageFile to the second. The flag stays false until
					// the next GetJobData, so images stored by the focus map run also go into
					// PreviewImageFile.
					if (this.nextIsLabelImage)
					{
						slItem.LabelImageFile = experimentState.Name;
						nextIsLabelImage = false;
					}
					else
					{
						slItem.PreviewImageFile = experimentState.Name;
					}
				}
			}
		}

		#endregion
	}
}
