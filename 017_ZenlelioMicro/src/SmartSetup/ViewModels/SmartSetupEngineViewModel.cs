/*
 * Drives the smart setup screen by holding one SmartSetupEngine and a view model for each engine
 * result: rulebook, general, device, node, path, channel and track proposals, then experiment and
 * smart proposals. Each view model is filled from the engine when its command runs. The
 * initialization steps are gated by the engine's ordered state, so each runs once, and
 * InitializeEngineCommand chains them in order. Each later proposal level is built with the view
 * models of the level before it. The user then moves contrast objects from the full list into the
 * current list, which clears any earlier ratings; ratings unlock experiment proposals, and those
 * unlock smart proposals. Reset empties every view model and the engine, then refreshes all
 * bindings at once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Purl.Net.Exeml;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.LM;
using Device = Zenlelio.Micro.Devices.Device;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class SmartSetupEngineViewModel : ViewModelBase
    {
        /// <summary>
        /// Passed unchanged to engine.CreateExperimentProposals as its threshold argument; it is
        /// used nowhere else in this class.
        /// </summary>
        private const double SignalThreshold = 0.03;

        #region private fields

        /// <summary>
        /// Created once in the constructor and never replaced; its State decides every
        /// Initialize…CanExecute result and every …Initialized property.
        /// </summary>
        private SmartSetupEngine engine;

        private SpectralDatabaseViewModel spectralDatabase = new SpectralDatabaseViewModel();

        private RulebookViewModel rulebook = new RulebookViewModel();

        /// <summary>
        /// Full list of every contrasting method and dye the user can choose from; it is filled
        /// once in the constructor and not touched by reset.
        /// </summary>
        private ContrastObjectCollectionViewModel contrastObjects = new ContrastObjectCollectionViewModel();

        /// <summary>
        /// Contrast objects the user has chosen. It starts empty, and ratings, experiment proposals
        /// and smart proposals are all computed from it.
        /// </summary>
        private ContrastObjectCollectionViewModel currentContrastObjects = new ContrastObjectCollectionViewModel();

        private GeneralProposalViewModel generalProposal = new GeneralProposalViewModel();

        private DeviceProposalCollectionViewModel deviceProposals = new DeviceProposalCollectionViewModel();

        private NodeProposalCollectionViewModel nodeProposals = new NodeProposalCollectionViewModel();

        private PathProposalCollectionViewModel pathProposals = new PathProposalCollectionViewModel();

        private ChannelProposalCollectionViewModel channelProposals = new ChannelProposalCollectionViewModel();

        private TrackProposalCollectionViewModel trackProposals = new TrackProposalCollectionViewModel();

        private ExperimentProposalCollectionViewModel experimentProposals = new ExperimentProposalCollectionViewModel();

        private SmartProposalCollectionViewModel smartProposals = new SmartProposalCollectionViewModel();

        /// <summary>
        /// Selection in the full list; it is the source for AddContrastObjectCommand, which stays
        /// disabled while it is null.
        /// </summary>
        private ContrastObjectViewModel selectedContrastObject = null;

        /// <summary>
        /// Selection in the current list; it is the target for RemoveContrastObjectCommand, which
        /// stays disabled while it is null.
        /// </summary>
        private ContrastObjectViewModel selectedCurrentContrastObject = null;

        /// <summary>
        /// True while the current list holds at least one contrast object; it gates
        /// CalculateRatingsCommand.
        /// </summary>
        private bool contrastObjectsCreated = false;

        /// <summary>
        /// Set after the engine rates the current list. It is cleared whenever that list changes,
        /// so experiment proposals can only be built from ratings that match the current selection.
        /// </summary>
        private bool ratingsCalculated;

        private bool experimentProposalsCreated = false;

        private bool smartProposalsCreated = false;

        /// <summary>
        /// Engine result kept so that CreateSmartProposalsExecuted can hand it back to the engine.
        /// </summary>
        private ExperimentProposalCollection currentExperimentProposals;

        private SmartProposalCollection currentSmartProposals;

        /// <summary>
        /// Band and sampled display modes are switched together so that exactly one is on; sampled
        /// spectra are shown by default.
        /// </summary>
        private bool showBandSpectra = false;

        private bool showSampledSpectra = true;

        #endregion

        /// <summary>
        /// Builds the engine, wires every command to its Executed and CanExecute pair, loads the
        /// spectral database and the full contrast object list, and reads the dual-camera flag
        /// once.
        /// </summary>
        public SmartSetupEngineViewModel()
        {
            Zenlelio.Micro.Devices.DeviceManager devMgr = Zenlelio.Micro.Devices.DeviceManager.Instance;
            Zenlelio.Micro.LM.DyeManager dyeMgr = Zenlelio.Micro.LM.DyeManager.Instance;
            // The engine works on the shared device and dye manager singletons, the same ones the
            // contrast objects below are read from.
            engine = new SmartSetupEngine(devMgr, dyeMgr);

            // create commands
            InitializeRulebookCommand = new Zenlelio.Micro.RelayCommand(c => InitializeRulebookExecuted(),
                                                                     c => InitializeRulebookCanExecute());
            InitializeGeneralProposalsCommand = new Zenlelio.Micro.RelayCommand(c => InitializeGeneralProposalsExecuted(),
                                                                             c =>
                                                                             InitializeGeneralProposalsCanExecute());
            InitializeDeviceProposalsCommand = new Zenlelio.Micro.RelayCommand(c => InitializeDeviceProposalsExecuted(),
                                                                            c => InitializeDeviceProposalsCanExecute());
            InitializeNodeProposalsCommand = new Zenlelio.Micro.RelayCommand(c => InitializeNodeProposalsExecuted(),
                                                                          c => InitializeNodeProposalsCanExecute());
            InitializePathProposalsCommand = new Zenlelio.Micro.RelayCommand(c => InitializePathProposalsExecuted(),
                                                                          c => InitializePathProposalsCanExecute());
            InitializeChannelProposalsCommand = new Zenlelio.Micro.RelayCommand(c => InitializeChannelProposalsExecuted(), c
                                                                             =>
                                                                             InitializeChannelProposalsCanExecute());
            InitializeTrackProposalsCommand = new Zenlelio.Micro.RelayCommand(c => InitializeTrackProposalsExecuted(), c =>
                                                                           InitializeTrackProposalsCanExecute());
            CreateExperimentProposalsCommand = new Zenlelio.Micro.RelayCommand(c => CreateExperimentProposalsExecuted(), c
                                                                            =>
                                                                            CreateExperimentProposalsCanExecute());
            CreateSmartProposalsCommand = new Zenlelio.Micro.RelayCommand(c => CreateSmartProposalsExecuted(),
                                                                       c => CreateSmartProposalsCanExecute());

            AddContrastObjectCommand = new Zenlelio.Micro.RelayCommand(c => AddContrastObjectExecuted(),
                                                                    c => AddContrastObjectCanExecute());
            RemoveContrastObjectCommand = new Zenlelio.Micro.RelayCommand(c => RemoveContrastObjectExecuted(),
                                                                       c => RemoveContrastObjectCanExecute());

            ResetEngineCommand = new Zenlelio.Micro.RelayCommand(c => ResetEngineExecuted(), c => ResetEngineCanExecute());
            InitializeEngineCommand = new Zenlelio.Micro.RelayCommand(c => InitializeEngineExecuted(),
                                                                   c => InitializeEngineCanExecute());
            CalculateRatingsCommand = new Zenlelio.Micro.RelayCommand(c => CalculateRatingsExecuted(),
                                                                   c => CalculateRatingsCanExecute());
            CreateResultsCommand = new Zenlelio.Micro.RelayCommand(c => CreateResultsExecuted(), c => CreateResultsCanExecute());


            // set data sources
            spectralDatabase.SetData(Zenlelio.Micro.Devices.SpectrumManager.Instance.SpectralDatabase);

            // manage contrast objects from dyes and contrasting methods
            ContrastObjectCollection cos = new ContrastObjectCollection();
            ContrastObjectCollection ccos = new ContrastObjectCollection();
            // Contrasting methods come first, then one FluorescenceContrastObject wrapping each
            // dye. For example, 2 methods and 3 dyes give 5 entries in that order.
            foreach (Zenlelio.Micro.LM.ChannelContrastObject cm in Zenlelio.Micro.LM.DyeManager.Instance.ContrastingMethods)
            {
                cos.Add(cm);
            }
            foreach (ExemlDataSet dye in Zenlelio.Micro.LM.DyeManager.Instance.AllDyes)
            {
                cos.Add(new FluorescenceContrastObject(dye));
            }
            contrastObjects.SetData(cos);
            // The current list starts empty, so CalculateRatings stays disabled until something is
            // added.
            currentContrastObjects.SetData(ccos);

            // set dual-camera flags
            isDualCameraAvailable = MultiImagingDeviceHelper.Instance.IsDualCameraAvailable;
            // The second camera is allowed by default whenever it is available; only the setter
            // can restrict it later.
            isDualCameraAllowed = isDualCameraAvailable;
        }


        #region Public Properties

        public ICommand InitializeRulebookCommand { get; private set; }

        public ICommand InitializeGeneralProposalsCommand { get; private set; }

        public ICommand InitializeDeviceProposalsCommand { get; private set; }

        public ICommand InitializeNodeProposalsCommand { get; private set; }

        public ICommand InitializePathProposalsCommand { get; private set; }

        public ICommand InitializeChannelProposalsCommand { get; private set; }

        public ICommand InitializeTrackProposalsCommand { get; private set; }

        public ICommand CalculateNodeRatingsCommand { get; private set; }

        public ICommand CalculatePathRatingsCommand { get; private set; }

        public ICommand CalculateChannelRatingsCommand { get; private set; }

        public ICommand CalculateTrackRatingsCommand { get; private set; }

        public ICommand CreateExperimentProposalsCommand { get; private set; }

        public ICommand CreateSmartProposalsCommand { get; private set; }

        public ICommand ResetEngineCommand { get; private set; }

        public ICommand InitializeEngineCommand { get; private set; }

        public ICommand CalculateRatingsCommand { get; private set; }

        public ICommand CreateResultsCommand { get; private set; }

        public ICommand AddContrastObjectCommand { get; private set; }

        public ICommand RemoveContrastObjectCommand { get; private set; }

        public ICommand CreateContrastObjectsCommand { get; private set; }


        public SpectralDatabaseViewModel SpectralDatabase
        {
            get { return spectralDatabase; }
        }

        public RulebookViewModel Rulebook
        {
            get { return rulebook; }
        }

        public ContrastObjectCollectionViewModel ContrastObjects
        {
            get { return contrastObjects; }
        }

        public ContrastObjectCollectionViewModel CurrentContrastObjects
        {
            get { return currentContrastObjects; }
        }

        public ContrastObjectViewModel SelectedContrastObject
        {
            get { return selectedContrastObject; }
            set
            {
                selectedContrastObject = value;
                OnPropertyChanged("SelectedContrastObject");
            }
        }

        public ContrastObjectViewModel SelectedCurrentContrastObject
        {
            get { return selectedCurrentContrastObject; }
            set
            {
                selectedCurrentContrastObject = value;
                OnPropertyChanged("SelectedCurrentContrastObject");
            }
        }

        /// <summary>
        /// Returns null until the general proposal step has supplied a proposal, so bindings show
        /// nothing before initialization rather than an empty wrapper.
        /// </summary>
        public GeneralProposalViewModel GeneralProposal
        {
            get
            {
                if (generalProposal.Proposal == null) return null;
                return generalProposal;
            }
        }

        public DeviceProposalCollectionViewModel DeviceProposals
        {
            get { return deviceProposals; }
        }

        public NodeProposalCollectionViewModel NodeProposals
        {
            get { return nodeProposals; }
        }

        public PathProposalCollectionViewModel PathProposals
        {
            get { return pathProposals; }
        }

        public ChannelProposalCollectionViewModel ChannelProposals
        {
            get { return channelProposals; }
        }

        public TrackProposalCollectionViewModel TrackProposals
        {
            get { return trackProposals; }
        }

        public ExperimentProposalCollectionViewModel ExperimentProposals
        {
            get { return experimentProposals; }
        }

        public SmartProposalCollectionViewModel SmartProposals
        {
            get { return smartProposals; }
        }



        public bool ContrastObjectsCreated
        {
            get { return contrastObjectsCreated; }
            private set
            {
                contrastObjectsCreated = value;
                OnPropertyChanged("ContrastObjectsCreated");
            }
        }

        /// <summary>
        /// Each …Initialized flag compares against the ordered engine state, so it stays true once
        /// the engine has passed that step. For example, after AllProposalsInitialized every one of
        /// these flags is true, and after Reset every one is false.
        /// </summary>
        public bool RulebookInitialized
        {
            get { return engine.State >= SmartSetupEngineState.RulebookLoaded; }
        }

        public bool GeneralProposalsInitialized
        {
            get { return engine.State >= SmartSetupEngineState.GeneralProposalsMade; }
        }

        public bool DeviceProposalsInitialized
        {
            get { return engine.State >= SmartSetupEngineState.DeviceProposalsMade; }
        }

        public bool NodeProposalsInitialized
        {
            get { return engine.State >= SmartSetupEngineState.NodeProposalsMade; }
        }

        public bool PathProposalsInitialized
        {
            get { return engine.State >= SmartSetupEngineState.PathProposalsMade; }
        }

        public bool ChannelProposalsInitialized
        {
            get { return engine.State >= SmartSetupEngineState.ChannelProposalsMade; }
        }

        public bool TrackProposalsInitialized
        {
            get { return engine.State >= SmartSetupEngineState.TrackProposalsMade; }
        }

        public bool ExperimentProposalsCreated
        {
            get { return experimentProposalsCreated; }
            private set
            {
                experimentProposalsCreated = value;
                OnPropertyChanged("ExperimentProposalsCreated");
            }
        }

        public bool SmartProposalsCreated
        {
            get { return smartProposalsCreated; }
            private set
            {
                smartProposalsCreated = value;
                OnPropertyChanged("SmartProposalsCreated");
            }
        }

        public bool RatingsCalculated
        {
            get { return ratingsCalculated; }
            private set
            {
                ratingsCalculated = value;
                OnPropertyChanged("RatingsCalculated");
            }
        }


        public bool ShowBandSpectra
        {
            get { return showBandSpectra; }
            private set
            {
                showBandSpectra = value;
                OnPropertyChanged("ShowBandSpectra");
            }
        }

        public bool ShowSampledSpectra
        {
            get { return showSampledSpectra; }
            private set
            {
                showSampledSpectra = value;
                OnPropertyChanged("ShowSampledSpectra");
            }
        }

        private ImagingDevice selectedCamera;

        /// <summary>
        /// Raises a notification only on a real change, so setting the same camera again does not
        /// refresh bindings.
        /// </summary>
        public ImagingDevice SelectedCamera
        {
            get { return selectedCamera; }
            set
            {
                if (selectedCamera != value)
                {
                    selectedCamera = value;
                    OnPropertyChanged("SelectedCamera");
                }
            }
        }

        #region Properties for dual detector handling

        private bool isDualCameraAvailable;

        ///<summary>
        /// Invariant camera property (Not managed for sample changes which should not occur during smart setup).
        ///</summary>
        public bool IsDualCameraAvailable
        {
            get { return isDualCameraAvailable; }
            set
            {
                if (isDualCameraAvailable != value)
                {
                    isDualCameraAvailable = value;
                    OnPropertyChanged("IsDualCameraAvailable");
                }
            }
        }

        private bool isDualCameraAllowed;

        ///<summary>
        /// If current data permits access to the second camera this is true, otherwise it is false.
        ///</summary>
        public bool IsDualCameraAllowed
        {
            get { return isDualCameraAllowed; }
            set
            {
                if (isDualCameraAllowed != value)
                {
                    isDualCameraAllowed = value;
                    OnPropertyChanged("IsDualCameraAllowed");
                }
            }
        }

        /// <summary>
        /// Returns null while no Microscope instance exists; otherwise it returns the imaging
        /// devices of the acquisition device manager.
        /// </summary>
        public ImagingDeviceCollection Cameras
        {
            get
            {
                if (Microscope.Instance == null) return null;
                return AcquisitionDeviceManager.Instance.ImagingDevices;
            }
        }
        #endregion
        

        #endregion

        #region Private methods

        private bool InitializeRulebookCanExecute()
        {
            // Enabled only while the engine has not reached this step, so the step runs at most
            // once until reset; the other Initialize…CanExecute methods follow the same pattern
            // with their own state.
            return engine.State < SmartSetupEngineState.RulebookLoaded;
        }

        private void InitializeRulebookExecuted()
        {
            // Moves the engine to the rulebook state before reading engine.Rulebook, so the view
            // model receives the initialized rulebook; the notification then refreshes bindings to
            // RulebookInitialized.
            engine.InitializeEngine(SmartSetupEngineState.RulebookLoaded);
            rulebook.SetData(engine.Rulebook);
            OnPropertyChanged("RulebookInitialized");
        }

        private bool InitializeGeneralProposalsCanExecute()
        {
            return engine.State < SmartSetupEngineState.GeneralProposalsMade;
        }

        private void InitializeGeneralProposalsExecuted()
        {
            engine.InitializeEngine(SmartSetupEngineState.GeneralProposalsMade);
            // Only the first general proposal is shown, so this step relies on the engine having
            // produced at least one.
            generalProposal.SetData(engine.GeneralProposals.Items[0]);
            // GeneralProposal is raised as well, because its getter switches from null to the
            // filled view model once a proposal is set.
            OnPropertyChanged("GeneralProposal");
            OnPropertyChanged("GeneralProposalsInitialized");
        }

        private bool InitializeDeviceProposalsCanExecute()
        {
            return engine.State < SmartSetupEngineState.DeviceProposalsMade;
        }

        private void InitializeDeviceProposalsExecuted()
        {
            // From here on the engine itself is handed to each proposal view model through
            // Initialize before the engine's proposals for that level are set.
            deviceProposals.Initialize(engine);
            deviceProposals.SetData(engine.DeviceProposals);
            OnPropertyChanged("DeviceProposalsInitialized");
        }

        private bool InitializeNodeProposalsCanExecute()
        {
            return engine.State < SmartSetupEngineState.NodeProposalsMade;
        }

        private void InitializeNodeProposalsExecuted()
        {
            nodeProposals.Initialize(engine);
            nodeProposals.SetData(engine.NodeProposals);
            OnPropertyChanged("NodeProposalsInitialized");
        }

        private bool InitializePathProposalsCanExecute()
        {
            return engine.State < SmartSetupEngineState.PathProposalsMade;
        }

        private void InitializePathProposalsExecuted()
        {
            pathProposals.Initialize(engine);
            // Path view models are built together with the node view models, so nodes have to be
            // filled first. The channel and track steps below chain the same way with paths and
            // then channels.
            pathProposals.SetData(engine.PathProposals, nodeProposals);
            OnPropertyChanged("PathProposalsInitialized");
        }

        private bool InitializeChannelProposalsCanExecute()
        {
            return engine.State < SmartSetupEngineState.ChannelProposalsMade;
        }

        private void InitializeChannelProposalsExecuted()
        {
            channelProposals.Initialize(engine);
            channelProposals.SetData(engine.ChannelProposals, pathProposals);
            OnPropertyChanged("ChannelProposalsInitialized");
        }

        private bool InitializeTrackProposalsCanExecute()
        {
            return engine.State < SmartSetupEngineState.TrackProposalsMade;
        }

        private void InitializeTrackProposalsExecuted()
        {
            trackProposals.Initialize(engine);
            trackProposals.SetData(engine.TrackProposals, channelProposals);
            OnPropertyChanged("TrackProposalsInitialized");
        }

        private bool ResetEngineCanExecute()
        {
            // Reset is enabled as soon as any initialization step has moved the engine out of
            // NotInitialized.
            return engine.State > SmartSetupEngineState.Uninitialized;
        }

        private void ResetEngineExecuted()
        {
            // Backing fields are written directly, so no notification fires for each flag.
            // RaiseAllPropertiesChanged at the end refreshes every binding at once, including the
            // state-derived flags that change with engine.Reset.
            smartProposalsCreated = false;
            smartProposals.Clear();
            currentSmartProposals = null;

            experimentProposalsCreated = false;
            experimentProposals.Clear();
            currentExperimentProposals = null;

            ratingsCalculated = false;

            contrastObjectsCreated = false;
            // Only the current list is cleared; the full contrast object list built in the
            // constructor stays available for a new selection.
            currentContrastObjects.Clear();
            // Selections are cleared through their properties so the views drop their highlighted
            // items.
            SelectedContrastObject = null;
            SelectedCurrentContrastObject = null;

            // Proposal view models are cleared from the last level back to the rulebook, and the
            // engine itself is reset last.
            trackProposals.Clear();
            channelProposals.Clear();
            pathProposals.Clear();
            nodeProposals.Clear();
            deviceProposals.Clear();
            generalProposal = new GeneralProposalViewModel();
            rulebook.Clear();
            engine.Reset();

            RaiseAllPropertiesChanged();
        }

        private bool InitializeEngineCanExecute()
        {
            // Stays enabled until the engine reaches its final state, so a partly initialized
            // engine can be completed.
            return engine.State < SmartSetupEngineState.Initialized;
        }

        /// <summary>
        /// Runs each step whose CanExecute still holds, in engine order, so initialization resumes
        /// where it stopped. For example, after only the rulebook step has run, the chain starts at
        /// general proposals and continues through tracks.
        /// </summary>
        private void InitializeEngineExecuted()
        {
            // rulebook:
            if (InitializeRulebookCanExecute())
            {
                InitializeRulebookExecuted();
            }

            // general proposals:
            if (InitializeGeneralProposalsCanExecute())
            {
                InitializeGeneralProposalsExecuted();
            }

            // device proposals:
            if (InitializeDeviceProposalsCanExecute())
            {
                InitializeDeviceProposalsExecuted();
            }

            // node proposals:
            if (InitializeNodeProposalsCanExecute())
            {
                InitializeNodeProposalsExecuted();
            }

            // path proposals:
            if (InitializePathProposalsCanExecute())
            {
                InitializePathProposalsExecuted();
            }

            // channel proposals:
            if (InitializeChannelProposalsCanExecute())
            {
                InitializeChannelProposalsExecuted();
            }

            // track proposals:
            if (InitializeTrackProposalsCanExecute())
            {
                InitializeTrackProposalsExecuted();
                // The engine is moved to its final AllProposalsInitialized state right after the
                // track step.
                engine.InitializeEngine(SmartSetupEngineState.Initialized);
            }
        }

        private bool AddContrastObjectCanExecute()
        {
            return (selectedContrastObject != null);
        }

        private void AddContrastObjectExecuted()
        {
            // The Contains check keeps duplicates out of the current list. Adding an object that
            // is already there does nothing, and the existing ratings are kept.
            if (!currentContrastObjects.GetData().Items.Contains(selectedContrastObject.GetData()))
            {
                ContrastObjectCollection cos = currentContrastObjects.GetData();
                cos.Add(selectedContrastObject.GetData());
                // SetData is called again with the modified collection so the view model takes up
                // the added object.
                currentContrastObjects.SetData(cos);
                OnPropertyChanged("CurrentContrastObjects");
                // Any change to the current list resets RatingsCalculated, which also disables
                // experiment proposals and results until ratings are recalculated.
                RatingsCalculated = false;
                ExperimentProposalsCreated = false;
                ContrastObjectsCreated = true;
            }
        }

        private bool RemoveContrastObjectCanExecute()
        {
            return (selectedCurrentContrastObject != null);
        }

        private void RemoveContrastObjectExecuted()
        {
            ContrastObjectCollection cos = currentContrastObjects.GetData();
            // SetData is called again with the modified collection, the same way as on add, and
            // ratings are reset for the same reason.
            cos.Remove(selectedCurrentContrastObject.GetData());
            currentContrastObjects.SetData(cos);
            OnPropertyChanged("CurrentContrastObjects");
            RatingsCalculated = false;
            ExperimentProposalsCreated = false;
            // Stays true only while something remains; for example, removing the last object
            // disables CalculateRatings.
            ContrastObjectsCreated = currentContrastObjects.Items.Count > 0;
        }

        private bool CalculateRatingsCanExecute()
        {
            return contrastObjectsCreated;
        }

        private void CalculateRatingsExecuted()
        {
            // Ratings are computed for exactly the current contrast objects, which the proposal
            // steps later pass to the engine again.
            engine.CalculateRatings(currentContrastObjects.GetData());
            RatingsCalculated = true;
        }

        private bool CreateExperimentProposalsCanExecute()
        {
            return ratingsCalculated && selectedCamera != null;
        }

        private void CreateExperimentProposalsExecuted()
        {
            // The specimen is looked up at the MTBObject location; the as cast yields null when
            // the device there is not a Specimen.
            Specimen mtbSpecimen = Microscope.Instance.GetDeviceByLocation("MTBObject") as Specimen;
            string cameraId = selectedCamera.ComponentId.Id;
            // The list of camera ids is derived from the specimen together with the selected
            // camera's component id through SmartSetupEngine.FindValidCameraIds.
            List<string> cameraIDs = SmartSetupEngine.FindValidCameraIds(mtbSpecimen, cameraId);

            // The result is kept in currentExperimentProposals so that the smart proposal step can
            // build on it.
            currentExperimentProposals = engine.CreateExperimentProposals(currentContrastObjects.GetData(), cameraIDs, SignalThreshold);
            // Experiment proposal view models are linked with the track proposal view models
            // filled during initialization.
            experimentProposals.SetData(currentExperimentProposals, TrackProposals);
            ExperimentProposalsCreated = true;
        }

        private bool CreateSmartProposalsCanExecute()
        {
            return experimentProposalsCreated;
        }

        private void CreateSmartProposalsExecuted()
        {
            // Uses the experiment proposals stored by the last CreateExperimentProposalsExecuted,
            // together with the same current contrast objects.
            currentSmartProposals = engine.CreateSmartProposals(currentContrastObjects.GetData(), currentExperimentProposals);
            smartProposals.SetData(currentSmartProposals, ExperimentProposals);
            SmartProposalsCreated = true;
        }

        private bool CreateResultsCanExecute()
        {
            // Gated by ratings like experiment proposals, because the results command starts with
            // that step.
            return ratingsCalculated && selectedCamera != null;
        }

        private void CreateResultsExecuted()
        {
            // The order is required: smart proposals read the experiment proposals that the first
            // call stores.
            CreateExperimentProposalsExecuted();
            CreateSmartProposalsExecuted();
        }


        private bool CanShowBandSpectraCommand()
        {
            return true;
        }

        private void ShowBandSpectraCommand()
        {
            // The other mode is switched off first, so the two display flags are never both true.
            ShowSampledSpectra = false;
            ShowBandSpectra = true;
        }

        private bool CanShowSampledSpectraCommand()
        {
            return true;
        }

        private void ShowSampledSpectraCommand()
        {
            // This mirrors the band-spectra switch, restoring the default sampled display.
            ShowBandSpectra = false;
            ShowSampledSpectra = true;
        }

        #endregion
    }
}
