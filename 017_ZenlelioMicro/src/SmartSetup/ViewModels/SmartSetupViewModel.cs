/*
 * Backs the smart setup dialog. The user adds up to five dyes through a separate contrast base
 * window. Each change to the dye list, the selected camera or the dual camera switch reruns
 * SmartSetupEngine and rebuilds a proposal list of at most a fastest and a best signal entry.
 * Every calculation runs to completion inside the calling handler under a wait cursor, and
 * IsCalculationRunning disables all commands meanwhile. IsPassive starts true and suppresses
 * recalculation on camera and dual camera changes until Initialize clears it; Uninitialize sets it
 * again. OK applies the one selected proposal with the selected acquisition mode to the active
 * hardware experiment, and failures are written to the local event log.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;         
                                    
using Zenlelio.Micro;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Diagnostics;                  

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.Acquisition.ViewModels;

    public class SmartSetupViewModel : SetupViewModelBase
    {          
        #region Constructor

        /// <summary>
        /// Wires the engine, the commands and the device event handlers. UpdateCameras runs before
        /// the acquisition modes exist and may assign SelectedCamera, but isPassive is still true
        /// at that point, so no calculation starts during construction.
        /// </summary>
        public SmartSetupViewModel(TransactedExperimentViewModel owner)
        {
            OwnerViewModel = owner;
            // Captures the active experiment at construction. OkCommandExecuted looks the active
            // experiment up again when applying, so a later switch of experiment is picked up
            // there rather than from this property.
            HardwareExperiment = TransactedExperimentViewModel.ActiveExperiment as HardwareExperiment;

            DeviceManager deviceManager = DeviceManager.Instance;
            DyeManager dyeManager = DyeManager.Instance;

            // The engine is built once from the device and dye singletons and is reused for every
            // calculation this dialog runs.
            this.engine = new SmartSetupEngine(deviceManager, dyeManager);

            // Each command pairs an action with a CanExecute predicate, and every predicate
            // returns false while a calculation is running.
            this.AddCommand = new RelayCommand((Object c) => { this.AddCommandExecuted(); }, (Object c) => { return this.AddCommandCanExecute(); });
            this.RemoveCommand = new RelayCommand((Object c) => { this.RemoveCommandExecuted(); }, (Object c) => { return this.RemoveCommandCanExecute(); });

            this.OkCommand = new RelayCommand((Object c) => { this.OkCommandExecuted(); }, (Object c) => { return this.OkCommandCanExecute(); });
            this.CancelCommand = new RelayCommand((Object c) => { this.CancelCommandExecuted(); }, (Object c) => { return this.CancelCommandCanExecute(); });

            // All five mode commands share AnyModeCanExecute, so modes can be switched at any time
            // except during a calculation.
            this.AutomaticModeCommand = new RelayCommand((Object c) => { this.AutomaticModeExecuted(); }, (Object c) => { return this.AnyModeCanExecute(); });
            this.SpeedModeCommand = new RelayCommand((Object c) => { this.SpeedModeExecuted(); }, (Object c) => { return this.AnyModeCanExecute(); });
            this.SignalModeCommand = new RelayCommand((Object c) => { this.SignalModeExecuted(); }, (Object c) => { return this.AnyModeCanExecute(); });
            this.DefaultModeCommand = new RelayCommand((Object c) => { this.DefaultModeExecuted(); }, (Object c) => { return this.AnyModeCanExecute(); });
            this.CurrentModeCommand = new RelayCommand((Object c) => { this.CurrentModeExecuted(); }, (Object c) => { return this.AnyModeCanExecute(); });

            // Both columns start visible. The setters push later changes to every existing
            // proposal, and DisplayProposals copies the current values to new ones.
            this.isExcitationVisible = true;
            this.isEmissionVisible = true;

            // The contrast base view model comes from the owner's multi-track view and is reused
            // each time Add opens the contrast base window.
            this.contrastBaseViewModel = owner.MultiTrackViewModel.ContrastBaseViewModel;
            // The handler clears the dyes and proposals here whenever the engine reports the
            // NoSetup state.
            this.engine.EngineStateChanged += Engine_EngineStateChanged;

            // Read once here; nothing in this class refreshes it later, and IsDualCameraEnabled is
            // always forced to false when it is false.
            this.isDualCameraAvailable = MultiImagingDeviceHelper.Instance.IsDualCameraAvailable;

            // Without a microscope no device events are subscribed and the camera list stays
            // empty, so SelectedCamera stays null and DoSmartSetup passes an empty camera id to
            // the engine.
            if (Microscope.Instance != null)
            {
                // Adding or removing imaging devices rebuilds the whole camera list, while a
                // change of the active device only reselects within the current list.
                AcquisitionDeviceManager.Instance.ImagingDevices.CollectionChanged += Cameras_CollectionChanged;
                AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged += Microscope_ActiveCameraChanged;
                UpdateCameras();

                String dualCameraDeviceId = String.Empty;
                // Dual camera acquisition starts switched off; the user turns it on through
                // IsDualCameraAllowed.
                this.isDualCameraAllowed = false;
            }

            // Builds the five acquisition mode entries and preselects the automatic one.
            InitializeAcquisitionModes();
        }

        #endregion

        #region Properties

        public RelayCommand AddCommand { get; private set; }
        public RelayCommand RemoveCommand { get; private set; }

        public RelayCommand OkCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public RelayCommand AutomaticModeCommand { get; private set; }
        public RelayCommand SpeedModeCommand { get; private set; }
        public RelayCommand SignalModeCommand { get; private set; }
        public RelayCommand DefaultModeCommand { get; private set; }
        public RelayCommand CurrentModeCommand { get; private set; }

        public SmartSetupEngine Engine
        {
            get
            {
                return this.engine;
            }
        }

        /// <summary>
        /// Set to true around each engine run and reset in finally blocks, so an exception in the
        /// engine cannot leave the commands disabled. The CanExecute predicates read the backing
        /// field directly.
        /// </summary>
        public Boolean IsCalculationRunning
        {
            get
            {
                return this.isCalculationRunning;
            }
            private set
            {
                this.isCalculationRunning = value;

                this.OnPropertyChanged("IsCalculationRunning");                
            }
        }
          
        /// <summary>
        /// Changing the value is pushed to each current proposal before the notification is raised,
        /// so every proposal row shows or hides its excitation data together.
        /// </summary>
        public Boolean IsExcitationVisible
        {
            get
            {
                return this.isExcitationVisible;
            }
            set
            {
                this.isExcitationVisible = value;

                foreach(SmartProposalViewModel proposalViewModel in this.Proposals)
                {
                    proposalViewModel.IsExcitationVisible = value;
                }

                this.OnPropertyChanged("IsExcitationVisible");                
            }
        }

        /// <summary>
        /// Works like IsExcitationVisible, for the emission data of each proposal.
        /// </summary>
        public Boolean IsEmissionVisible
        {
            get
            {
                return this.isEmissionVisible;
            }
            set
            {
                this.isEmissionVisible = value;

                foreach (SmartProposalViewModel proposalViewModel in this.Proposals)
                {
                    proposalViewModel.IsEmissionVisible = value;
                }

                this.OnPropertyChanged("IsEmissionVisible");                
            }
        }

        /// <summary>
        /// Stored and notified only; none of the calculation paths in this class read the bar modes
        /// or stretch factors.
        /// </summary>
        public BarMode SignalBarMode
        {
            get
            {
                return this.signalBarMode;
            }
            set
            {
                if (this.signalBarMode != value)
                {
                    this.signalBarMode = value;

                    this.OnPropertyChanged("SignalBarMode");
                }
            }
        }

        public BarMode CrosstalkBarMode
        {
            get
            {
                return this.crosstalkBarMode;
            }
            set
            {
                if (this.crosstalkBarMode != value)
                {
                    this.crosstalkBarMode = value;

                    this.OnPropertyChanged("CrosstalkBarMode");
                }
            }
        }

        /// <summary>
        /// Starts at 2.5; CrosstalkStretch starts at 1.5.
        /// </summary>
        public double SignalStretch
        {
            get
            {
                return this.signalStretch;
            }
            set
            {
                if (this.signalStretch != value)
                {
                    this.signalStretch = value;

                    this.OnPropertyChanged("SignalStretch");
                }
            }
        }

        public double CrosstalkStretch
        {
            get
            {
                return this.crosstalkStretch;
            }
            set
            {
                if (this.crosstalkStretch != value)
                {
                    this.crosstalkStretch = value;

                    this.OnPropertyChanged("CrosstalkStretch");
                }
            }
        }

        /// <summary>
        /// While true, changes to SelectedCamera and IsDualCameraAllowed do not rerun the
        /// calculation. Only Initialize and Uninitialize change it.
        /// </summary>
        public Boolean IsPassive
        {
            get
            {
                return this.isPassive;
            }
            private set
            {
                if (this.isPassive != value)
                {
                    this.isPassive = value;

                    this.OnPropertyChanged("IsPassive");
                }
            }
        }

        /// <summary>
        /// Counts every imaging device reported by the manager, not the filtered Cameras list, so
        /// it can be true even when Cameras holds fewer than two entries. UpdateCameras raises its
        /// change notification.
        /// </summary>
        public Boolean IsCameraSelectionEnabled
        {
            get
            {
                if (Microscope.Instance == null)
                {
                    return false;
                }

                if (AcquisitionDeviceManager.Instance.ImagingDevices == null)
                {
                    return false;
                }

                return AcquisitionDeviceManager.Instance.ImagingDevices.Count > 1;
            }
        }

        public Boolean IsDualCameraAvailable
        {
            get
            {
                return this.isDualCameraAvailable;
            }
        }

        /// <summary>
        /// The getter combines the stored value with availability, and the setter stores false
        /// whenever dual cameras are unavailable. Example: with isDualCameraAvailable false,
        /// assigning true stores false.
        /// </summary>
        public Boolean IsDualCameraEnabled
        {
            get
            {
                return isDualCameraAvailable && this.isDualCameraEnabled;
            }
            private set
            {
                Boolean newValue = isDualCameraAvailable ? value : false;

                if (this.isDualCameraEnabled != newValue)
                {
                    this.isDualCameraEnabled = newValue;

                    this.OnPropertyChanged("IsDualCameraEnabled");
                }

            }
        }

        /// <summary>
        /// The user's dual camera switch. A new value is accepted only while the
        /// isDualCameraEnabled field is true; otherwise false is stored. Example: when the selected
        /// camera belongs to no dual device, assigning true leaves the value false and raises
        /// nothing. An accepted change reruns the calculation unless the view model is passive.
        /// </summary>
        public Boolean IsDualCameraAllowed
        {
            get
            {
                return this.isDualCameraAllowed;
            }
            set
            {   
                Boolean newValue = this.isDualCameraEnabled ? value : false;

                if (this.isDualCameraAllowed != newValue)
                {
                    this.isDualCameraAllowed = newValue;

                    this.OnPropertyChanged("IsDualCameraAllowed");

                    if (!this.isPassive)
                    {
                        this.ReInitialize();
                    }
                }
            }
        }
        
        /// <summary>
        /// Compared by reference. A new camera recomputes IsDualCameraEnabled from whether it
        /// belongs to any dual device and then reruns the calculation unless passive, so the
        /// proposals always match the chosen camera.
        /// </summary>
        public ImagingDevice SelectedCamera
        {
            get
            {
                return this.selectedCamera;
            }
            set
            {
                if (this.selectedCamera != value)
                {
                    this.selectedCamera = value;

                    this.OnPropertyChanged("SelectedCamera");

                    String dualCameraDeviceId = String.Empty;                    
                    this.IsDualCameraEnabled = MultiImagingDeviceHelper.IsCameraAtAnyDualDevice(this.selectedCamera, ref dualCameraDeviceId);

                    if (!this.isPassive)
                    {
                        this.ReInitialize();
                    }
                }
            }
        }

        public ImagingDeviceCollection Cameras
        {
            get
            {
                return this.cameras;
            }
        }

        /// <summary>
        /// Rebuilt by DisplayProposals with at most two entries, the speed proposal first and then
        /// the signal proposal.
        /// </summary>
        public ObservableCollection<SmartProposalViewModel> Proposals 
        {
            get
            {
                return this.proposals;
            }
        }
        /// <summary>
        /// Filled once in InitializeAcquisitionModes in the order automatic, speed, signal,
        /// default, current.
        /// </summary>
        public ObservableCollection<SmartAcquisitionModeViewModel> AcquisitionModes
        {
            get
            {
                return this.acquisitionModes;
            }
        }
        /// <summary>
        /// The five mode view models are assigned once in InitializeAcquisitionModes, and the
        /// matching mode commands make them the selected mode.
        /// </summary>
        public SmartAcquisitionModeViewModel AutomaticMode 
        { 
            get; 
            private set; 
        }
        public SmartAcquisitionModeViewModel SpeedMode 
        { 
            get; 
            private set; 
        }
        public SmartAcquisitionModeViewModel SignalMode
        { 
            get;
            private set; 
        }
        public SmartAcquisitionModeViewModel DefaultMode 
        { 
            get;
            private set; 
        }
        public SmartAcquisitionModeViewModel CurrentMode 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Read by OkCommandExecuted to pick the acquisition mode that goes with the applied
        /// proposal. Starts as the automatic mode, which is assigned to the field without
        /// notification.
        /// </summary>
        public SmartAcquisitionModeViewModel SelectedAcquisitionMode
        {
            get
            {
                return this.selectedAcquisitionMode;
            }
            set
            {
                if (this.selectedAcquisitionMode != value)
                {
                    this.selectedAcquisitionMode = value;

                    this.OnPropertyChanged("SelectedAcquisitionMode");
                }
            }
        }

        /// <summary>
        /// The dyes the user has chosen. AddCommandCanExecute caps the count at
        /// MaximumNumberOfDyes.
        /// </summary>
        public ObservableCollection<Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel> ContrastObjects
        {
            get
            {
                return this.contrastObjects;
            }
        }

        /// <summary>
        /// The five Is...Mode flags are kept mutually exclusive by the mode commands through
        /// DeselectAllModes. Only the automatic flag starts true, matching the initially selected
        /// mode.
        /// </summary>
        public Boolean IsAutomaticMode
        {
            get
            {
                return this.isAutomaticMode;
            }
            set
            {
                if (this.isAutomaticMode != value)
                {
                    this.isAutomaticMode = value;

                    this.OnPropertyChanged("IsAutomaticMode");
                }
            }        
        }

        public Boolean IsSpeedMode
        {
            get
            {
                return this.isSpeedMode;
            }
            set
            {
                if (this.isSpeedMode != value)
                {
                    this.isSpeedMode = value;

                    this.OnPropertyChanged("IsSpeedMode");
                }
            }
        }

        public Boolean IsSignalMode
        {
            get
            {
                return this.isSignalMode;
            }
            set
            {
                if (this.isSignalMode != value)
                {
                    this.isSignalMode = value;

                    this.OnPropertyChanged("IsSignalMode");
                }
            }
        }

        public Boolean IsDefaultMode
        {
            get
            {
                return this.isDefaultMode;
            }
            set
            {
                if (this.isDefaultMode != value)
                {
                    this.isDefaultMode = value;

                    this.OnPropertyChanged("IsDefaultMode");
                }
            }
        }

        public Boolean IsCurrentMode
        {
            get
            {
                return this.isCurrentMode;
            }
            set
            {
                if (this.isCurrentMode != value)
                {
                    this.isCurrentMode = value;

                    this.OnPropertyChanged("IsCurrentMode");
                }
            }
        }

        #endregion

        #region Methods     
                                            
        /// <summary>
        /// Clears the dyes and proposals without touching the engine; it runs when the engine
        /// reports NoSetup.
        /// </summary>
        public void Reset()
        {
            this.contrastObjects.Clear();
            this.proposals.Clear();
        }

        /// <summary>
        /// ReInitialize runs while IsPassive is still true, and only then is IsPassive cleared, so
        /// later camera and dual camera changes recalculate. With no dyes, ReInitialize returns at
        /// once and nothing is computed.
        /// </summary>
        public void Initialize()
        {
            this.ReInitialize();

            this.IsPassive = false;
        }

        /// <summary>
        /// Only makes the view model passive again; the dyes and proposals are kept for the next
        /// time the dialog is initialized.
        /// </summary>
        public void Uninitialize()
        {
            this.IsPassive = true;
        }

        /// <summary>
        /// Example: with five dyes, 5 &lt; 5 is false, so Add is disabled until one is removed.
        /// </summary>
        private Boolean AddCommandCanExecute()
        {
            if (this.isCalculationRunning)
            {
                return false;
            }

            if (this.ContrastObjects.Count < MaximumNumberOfDyes)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True as soon as any dye is selected; removal acts on every selected dye at once.
        /// </summary>
        private Boolean RemoveCommandCanExecute()
        {
            if (this.isCalculationRunning)
            {
                return false;
            }

            foreach (Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel contrastObject in this.ContrastObjects)
            {
                if (contrastObject.IsSelected)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enabled only when exactly one proposal is selected; zero or two disable OK.
        /// OkCommandExecuted repeats the same count before applying.
        /// </summary>
        private Boolean OkCommandCanExecute()
        {
            if (this.isCalculationRunning)
            {
                return false;
            }

            Int32 selectedCount = 0;
            foreach (SmartProposalViewModel proposalViewModel in this.Proposals)
            {
                if (proposalViewModel.IsSelected)
                {
                    selectedCount++;
                }
            }

            if (selectedCount == 1)
            {
                return true;
            }

            return false;
        }

        private Boolean CancelCommandCanExecute()
        {
            if (this.isCalculationRunning)
            {
                return false;
            }

            return true;
        }

        private Boolean AnyModeCanExecute()
        {
            if (this.isCalculationRunning)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the contrast base window without blocking. The chosen dye comes back later through
        /// the ContrastBaseAdded callback, not as a return value. Nothing happens if WindowManager
        /// has no window under that name.
        /// </summary>
        private void AddCommandExecuted()
        {
            if (this.isCalculationRunning)
            {
                return;
            }

            Window contrastBaseWindow = WindowManager.GetWindow(ContrastBaseWindowName);
            if (contrastBaseWindow == null)
            {
                return;
            }

            this.contrastBaseViewModel.LoadRecentlyAddedCollection();
            // Plain assignment replaces any earlier callback, so added dyes are delivered only to
            // this handler.
            this.contrastBaseViewModel.ContrastBaseAdded = this.ContrastBaseViewModel_ContrastBaseAdded;
            this.contrastBaseViewModel.RaiseAllPropertiesChanged();

            contrastBaseWindow.DataContext = this.contrastBaseViewModel;
            // Detaching before attaching keeps exactly one Closed handler even if Add is pressed
            // again while the window is already open.
            contrastBaseWindow.Closed -= this.ContrastBaseWindow_Closed;
            contrastBaseWindow.Closed += this.ContrastBaseWindow_Closed;
            contrastBaseWindow.Show();
        }

        /// <summary>
        /// Removes every selected dye, reruns the calculation on the remaining ones and then
        /// selects a neighbouring dye.
        /// </summary>
        private void RemoveCommandExecuted()
        {
            if (this.isCalculationRunning)
            {
                return;
            }

            List<Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel> removeContrastObjectViewModels = new List<Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel>();
            // The minimum starts at Int32.MaxValue so the first selected index always replaces it;
            // the minimum decides which dye is selected after removal.
            Int32 removeMinIndex = Int32.MaxValue;
            Int32 removeMaxIndex = Int32.MinValue;

            for (Int32 index = 0; index < this.ContrastObjects.Count; index++)
            {
                Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel contrastObject = this.ContrastObjects[index];
                if (contrastObject.IsSelected)
                {
                    removeContrastObjectViewModels.Add(contrastObject);

                    if (index < removeMinIndex)
                    {
                        removeMinIndex = index;
                    }
                    if (index > removeMaxIndex)
                    {
                        removeMaxIndex = index;
                    }
                }
            }

            if (removeContrastObjectViewModels.Count == 0)
            {
                return;
            }

            foreach (Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel contrastObject in removeContrastObjectViewModels)
            {
                this.ContrastObjects.Remove(contrastObject);
            }

            // The engine works on the model objects, so the collection is rebuilt from the dyes
            // that remain.
            ContrastObjectCollection contrastObjects = new ContrastObjectCollection();
            foreach (Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel contrastObjectViewModel in this.ContrastObjects)
            {
                contrastObjects.Add(contrastObjectViewModel.ContrastObject);
            }

            try
            {
                this.IsCalculationRunning = true;
                Mouse.OverrideCursor = Cursors.Wait;

                // The return value is not checked here, so removed dyes stay removed even when the
                // calculation fails and logs an error. With no dyes left, DoSmartSetup clears the
                // proposals and succeeds.
                this.DoSmartSetup(contrastObjects);

                // Example: with dyes A, B, C and D, removing C (index 2) gives 2 - 1 = 1 > 0, so B
                // is selected. Removing B (index 1) gives 0 > 0 false, so A at index 0 is
                // selected. Every dye before the first removed index remains, so the index stays
                // in range.
                if (this.ContrastObjects.Count > 0)
                {
                    if (removeMinIndex - 1 > 0)
                    {
                        this.ContrastObjects[removeMinIndex - 1].IsSelected = true;
                    }
                    else
                    {
                        this.ContrastObjects[0].IsSelected = true;
                    }
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
                this.IsCalculationRunning = false;
            }
        }

        /// <summary>
        /// Closes the contrast base window, then counts the selected proposals again and applies
        /// the single selected one with the selected acquisition mode.
        /// </summary>
        private void OkCommandExecuted()
        {
            if (this.isCalculationRunning)
            {
                return;
            }

            Window contrastBaseWindow = WindowManager.GetWindow(ContrastBaseWindowName);
            if (contrastBaseWindow != null)
            {
                contrastBaseWindow.Close();
            }

            List<SmartProposalViewModel> proposalViewModels = new List<SmartProposalViewModel>();
            foreach (SmartProposalViewModel candidateViewModel in this.Proposals)
            {
                if (candidateViewModel.IsSelected)
                {
                    proposalViewModels.Add(candidateViewModel);
                }
            }

            if (proposalViewModels.Count != 1)
            {
                return;
            }

            // The active experiment is looked up again at apply time rather than taken from
            // HardwareExperiment.
            HardwareExperiment hardwareExperiment = TransactedExperimentViewModel.ActiveExperiment as HardwareExperiment;
            // When the active experiment is not a hardware experiment, an error is written to the
            // local event log.
            if (hardwareExperiment == null)
            {
                String groupID = "SmartSetup";
                String localizerID = "ApplyToExperiment_Error_Title";

                String localized = Localizer.Instance.GetGroupedString(groupID, localizerID, "Apply to experiment failed");
                localizerID = "ApplyToExperiment_Error_NoActiveExperiment";

                String messageFormatString = Localizer.Instance.GetGroupedString(groupID, localizerID, "Smart Setup could not find an active experiment.");

                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, localized, messageFormatString));
                return;
            }

            SmartProposalViewModel proposalViewModel = proposalViewModels[0];
            // Remembered so the next DisplayProposals preselects a proposal of the same type.
            this.lastSelectedProposalType = proposalViewModel.Type;

            SmartAcquisitionMode acquisitionMode = this.SelectedAcquisitionMode.AcquisitionMode;

            proposalViewModel.ApplyToExperiment(hardwareExperiment, acquisitionMode);

            Window smartSetupWindow = WindowManager.GetWindow(SmartSetupWindowName);
            if (smartSetupWindow != null)
            {
                smartSetupWindow.Close();
            }
        }

        /// <summary>
        /// Closes both windows without applying anything; the dyes and proposals stay in the view
        /// model.
        /// </summary>
        private void CancelCommandExecuted()
        {
            if (this.isCalculationRunning)
            {
                return;
            }

            Window contrastBaseWindow = WindowManager.GetWindow(ContrastBaseWindowName);
            if (contrastBaseWindow != null)
            {
                contrastBaseWindow.Close();
            }

            Window smartSetupWindow = WindowManager.GetWindow(SmartSetupWindowName);
            if (smartSetupWindow != null)
            {
                smartSetupWindow.Close();
            }
        }

        /// <summary>
        /// Each mode command clears all five flags first and then sets its own, so exactly one flag
        /// is true afterwards.
        /// </summary>
        private void AutomaticModeExecuted()
        {
            this.DeselectAllModes();
            this.IsAutomaticMode = true;
            this.SelectedAcquisitionMode = this.AutomaticMode;
        }

        private void SpeedModeExecuted()
        {
            this.DeselectAllModes();
            this.IsSpeedMode = true;
            this.SelectedAcquisitionMode = this.SpeedMode;
        }

        private void SignalModeExecuted()
        {
            this.DeselectAllModes();
            this.IsSignalMode = true;
            this.SelectedAcquisitionMode = this.SignalMode;
        }

        private void DefaultModeExecuted()
        {
            this.DeselectAllModes();
            this.IsDefaultMode = true;
            this.SelectedAcquisitionMode = this.DefaultMode;
        }

        private void CurrentModeExecuted()
        {
            this.DeselectAllModes();
            this.IsCurrentMode = true;
            this.SelectedAcquisitionMode = this.CurrentMode;
        }

        private void DeselectAllModes()
        {
            this.IsAutomaticMode = false;
            this.IsSpeedMode = false;
            this.IsSignalMode = false;
            this.IsDefaultMode = false;
            this.IsCurrentMode = false;
        }

        /// <summary>
        /// Rebuilds the model collection from the current dyes and reruns the engine. With no dyes
        /// it returns at once and leaves the proposals untouched. Any failure, including an
        /// exception, clears both the dyes and the proposals in the finally block.
        /// </summary>
        private void ReInitialize()
        {
            ContrastObjectCollection contrastObjectCollection = new ContrastObjectCollection();
            foreach (Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel contrastObjectViewModel in this.ContrastObjects)
            {
                contrastObjectCollection.Add(contrastObjectViewModel.ContrastObject);
            }

            if (contrastObjectCollection.Items.Count == 0)
            {
                return;
            }

            Boolean success = false;

            try
            {
                this.IsCalculationRunning = true;
                Mouse.OverrideCursor = Cursors.Wait;

                success = this.DoSmartSetup(contrastObjectCollection);
            }
            finally
            {
                if (!success)
                {
                    this.ContrastObjects.Clear();
                    this.Proposals.Clear();
                }

                Mouse.OverrideCursor = null;
                this.IsCalculationRunning = false;
            }
        }

        /// <summary>
        /// Runs the pipeline: an empty collection clears the proposals and succeeds; otherwise the
        /// dyes are validated, the engine is initialized and asked for proposals, and the result is
        /// checked for content and displayed. Each failure logs an error and returns false, with
        /// the proposals left as they were. Exceptions other than SmartException reach the callers,
        /// whose finally blocks restore the cursor and the running flag.
        /// </summary>
        private Boolean DoSmartSetup(ContrastObjectCollection contrastObjects)
        {
            if (contrastObjects.IsEmpty)
            {
                this.Proposals.Clear();
                return true;
            }
                                                                                                
            String localizedText;
            String messageFormatString;

            // The engine supplies the validation message, which is logged as the body under a
            // localized title.
            if (!SmartSetupEngine.ValidateContrastObjects(contrastObjects, out messageFormatString))
            {
                String groupID = "SmartSetup";
                String localizerID = "Validation_Error_Title";

                localizedText = Localizer.Instance.GetGroupedString(groupID, localizerID, "Smart Setup validation failed");                
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, localizedText, messageFormatString));

                return false;
            }

            try
            {
                // The engine is initialized again before every calculation, not once per dialog.
                this.engine.Initialize();
            }
            catch(SmartException exception)
            {
                String groupID = "SmartSetup";
                String localizerID = "Initialization_Error_Title";

                localizedText = Localizer.Instance.GetGroupedString(groupID, localizerID, "Smart Setup initialization failed");                
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, localizedText, exception.Message));

                return false;                
            }

            // An empty id is passed when no camera is selected.
            String cameraId = String.Empty;
            if (this.selectedCamera != null)
            {
                cameraId = this.selectedCamera.ComponentId.Id;
            }

            SmartProposalCollection smartProposals;
            
            try
            {
                // Dual cameras are requested only when both flags are true. Example: the user
                // allowed dual cameras and then switched to a camera outside any dual device, so
                // isDualCameraEnabled became false and false is passed.
                smartProposals = this.engine.DoSmartSetup(contrastObjects, cameraId, this.isDualCameraEnabled && this.isDualCameraAllowed);
            }
            catch(SmartException exception)
            {
                String groupID = "SmartSetup";
                String localizerID = "Calculation_Error_Title";

                localizedText = Localizer.Instance.GetGroupedString(groupID, localizerID, "Smart Setup calculation failed");
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, localizedText, exception.Message));

                return false;
            }

            // A calculation can succeed and still return no proposals, which is reported as a
            // failure.
            if (!smartProposals.HasProposals)
            {
                String groupID = "SmartSetup";
                String localizerID = "Results_Error_Title";

                localizedText = Localizer.Instance.GetGroupedString(groupID, localizerID, "No proposals found");

                localizerID = "Results_Error_NoProposalsFound";
                messageFormatString = Localizer.Instance.GetGroupedString(groupID, localizerID, "Smart Setup could not find any proposals for the selected channels.");

                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, localizedText, messageFormatString));

                return false;
            }

            this.DisplayProposals(smartProposals);

            return true;
        }

        /// <summary>
        /// Rebuilds the list with the speed proposal before the signal proposal, then picks the
        /// selection: the type chosen at the last OK, else the best signal proposal, else the first
        /// entry. Example: only the speed proposal exists and the last applied type was BestSignal,
        /// so nothing matches, no BestSignal entry exists, and the speed proposal is selected.
        /// Before the first OK, lastSelectedProposalType holds the default value of its enum.
        /// </summary>
        private void DisplayProposals(SmartProposalCollection smartProposals)
        {
            this.Proposals.Clear();

            if (smartProposals.BestSpeedProposal != null)
            {
                SmartProposalViewModel speedProposalViewModel = new SmartProposalViewModel(this);

                speedProposalViewModel.SetData(smartProposals.BestSpeedProposal);
                speedProposalViewModel.Caption = Localizer.Instance.GetGroupedString("SmartSetup", "Proposal_Caption_BestSpeed", "Fastest");
                speedProposalViewModel.IsSelected = speedProposalViewModel.Type == this.lastSelectedProposalType;
                speedProposalViewModel.IsExcitationVisible = this.IsExcitationVisible;
                speedProposalViewModel.IsEmissionVisible = this.IsEmissionVisible;

                this.Proposals.Add(speedProposalViewModel);
            }

            if (smartProposals.BestSignalProposal != null)
            {
                SmartProposalViewModel signalProposalViewModel = new SmartProposalViewModel(this);

                signalProposalViewModel.SetData(smartProposals.BestSignalProposal);
                signalProposalViewModel.Caption = Localizer.Instance.GetGroupedString("SmartSetup", "Proposal_Caption_BestSignal", "Best Signal");
                signalProposalViewModel.IsSelected = signalProposalViewModel.Type == this.lastSelectedProposalType;
                signalProposalViewModel.IsExcitationVisible = this.IsExcitationVisible;
                signalProposalViewModel.IsEmissionVisible = this.IsEmissionVisible;

                this.Proposals.Add(signalProposalViewModel);
            }

            Boolean anySelected = false;
            foreach (SmartProposalViewModel proposalViewModel in this.Proposals)
            {
                if (proposalViewModel.IsSelected)
                {
                    anySelected = true;
                    break;
                }
            }

            // Falls back to the best signal proposal when the remembered type matched nothing.
            if (!anySelected)
            {
                foreach (SmartProposalViewModel proposalViewModel in this.Proposals)
                {
                    if (proposalViewModel.Type == SmartProposalType.BestSignal)
                    {
                        proposalViewModel.IsSelected = true;
                        anySelected = true;
                        break;
                    }
                }
            }

            // The last fallback guarantees one selection whenever the list is not empty, which
            // OkCommandCanExecute needs.
            if (!anySelected && this.Proposals.Count > 0)
            {
                this.Proposals[0].IsSelected = true;
            }
        }

        /// <summary>
        /// Wraps each engine mode in a view model, adds it to AcquisitionModes and keeps a
        /// reference for its mode command.
        /// </summary>
        private void InitializeAcquisitionModes()
        {
            SmartSetupModes modes = this.engine.Modes;

            SmartAcquisitionModeViewModel automaticModeViewModel = new SmartAcquisitionModeViewModel();
            automaticModeViewModel.AcquisitionMode = modes.AutomaticMode;
            this.acquisitionModes.Add(automaticModeViewModel);
            this.AutomaticMode = automaticModeViewModel;

            SmartAcquisitionModeViewModel speedModeViewModel = new SmartAcquisitionModeViewModel();
            speedModeViewModel.AcquisitionMode = modes.SpeedMode;
            this.acquisitionModes.Add(speedModeViewModel);
            this.SpeedMode = speedModeViewModel;

            SmartAcquisitionModeViewModel signalModeViewModel = new SmartAcquisitionModeViewModel();
            signalModeViewModel.AcquisitionMode = modes.SignalMode;
            this.acquisitionModes.Add(signalModeViewModel);
            this.SignalMode = signalModeViewModel;

            SmartAcquisitionModeViewModel defaultModeViewModel = new SmartAcquisitionModeViewModel();
            defaultModeViewModel.AcquisitionMode = modes.DefaultMode;
            this.acquisitionModes.Add(defaultModeViewModel);
            this.DefaultMode = defaultModeViewModel;

            SmartAcquisitionModeViewModel currentModeViewModel = new SmartAcquisitionModeViewModel();
            currentModeViewModel.AcquisitionMode = modes.CurrentMode;
            this.acquisitionModes.Add(currentModeViewModel);
            this.CurrentMode = currentModeViewModel;

            // Assigned to the field rather than the property, so no change notification is raised
            // during construction.
            this.selectedAcquisitionMode = automaticModeViewModel;
        }

        /// <summary>
        /// Keeps only imaging devices whose observation path has a predecessor, then reselects the
        /// active camera and notifies the camera selection flag.
        /// </summary>
        private void UpdateCameras()
        {
            this.cameras.Clear();

            ImagingDeviceCollection imagingDevices = AcquisitionDeviceManager.Instance.ImagingDevices;
            foreach (ImagingDevice imagingDevice in imagingDevices)
            {
                if (imagingDevice.ObservationPath.Predecessor != null)
                {
                    this.cameras.Add(imagingDevice);
                }
            }

            this.UpdateActiveCamera();

            this.OnPropertyChanged("IsCameraSelectionEnabled");
        }

        /// <summary>
        /// Prefers the manager's active device, then the first listed camera, then null. Each
        /// assignment goes through SelectedCamera, so an actual change reruns the calculation when
        /// not passive, while assigning the same reference does nothing.
        /// </summary>
        private void UpdateActiveCamera()
        {
            ImagingDevice imagingDevice = AcquisitionDeviceManager.Instance.ActiveImagingDevice;

            if (this.cameras.Contains(imagingDevice))
            {
                this.SelectedCamera = imagingDevice;
                return;
            }

            if (this.cameras.Count > 0)
            {
                this.SelectedCamera = this.cameras[0];
                return;
            }

            this.SelectedCamera = null;
        }                                 
        #endregion

        #region Events

        private void Engine_EngineStateChanged(object sender, SmartSetupEngine.EngineStateChangedEventArgs e)
        {
            // Reset ViewModel calculation results, when the engine results have been cleared
            if (e.State == SmartSetupEngineState.Uninitialized)
            {
                this.Reset();
            }
        }

        /// <summary>
        /// Any collection change rebuilds the whole list, whatever the change kind.
        /// </summary>
        private void Cameras_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateCameras();
        }

        private void Microscope_ActiveCameraChanged(object sender, EventArgs e)
        {
            this.UpdateActiveCamera();
        }

        /// <summary>
        /// Saves the recently added dyes and detaches this handler from the closed window, so the
        /// next Add attaches it afresh.
        /// </summary>
        private void ContrastBaseWindow_Closed(object sender, EventArgs e)
        {
            this.contrastBaseViewModel.SaveRecentlyAddedCollection();

            Window contrastBaseWindow = sender as Window;
            if (contrastBaseWindow != null)
            {
                contrastBaseWindow.Closed -= this.ContrastBaseWindow_Closed;
            }
        }

        /// <summary>
        /// Adds the dye picked in the contrast base window, reruns the calculation with it and
        /// selects it. On failure only the new dye is removed, so earlier dyes survive, unlike in
        /// ReInitialize.
        /// </summary>
        private void ContrastBaseViewModel_ContrastBaseAdded(ChannelContrastObject contrastObject)
        {
            this.contrastBaseViewModel.SaveRecentlyAddedCollection();

            Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel contrastObjectViewModel = new Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel();
            contrastObjectViewModel.SetData(contrastObject);

            this.ContrastObjects.Add(contrastObjectViewModel);

            ContrastObjectCollection contrastObjectCollection = new ContrastObjectCollection();
            foreach (Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel containedContrastObjectViewModel in this.ContrastObjects)
            {
                contrastObjectCollection.Add(containedContrastObjectViewModel.ContrastObject);
            }
            
            Boolean success = false;

            try
            {
                this.IsCalculationRunning = true;
                Mouse.OverrideCursor = Cursors.Wait;

                success = this.DoSmartSetup(contrastObjectCollection);

                // Select the just added dye
                foreach (Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel containedContrastObjectViewModel in this.ContrastObjects)
                {
                    // Reference comparison selects only the new dye and deselects all others. This
                    // also runs after a failed calculation, before the finally block removes the
                    // dye.
                    containedContrastObjectViewModel.IsSelected = containedContrastObjectViewModel.ContrastObject == contrastObject;
                }
            }
            finally
            {
                if (!success)
                {
                    this.ContrastObjects.Remove(contrastObjectViewModel);
                }

                Mouse.OverrideCursor = null;

                this.IsCalculationRunning = false;
            }
        }  
        #endregion   
                                   
        #region Fields

        #region Members of SmartSetupViewModel                             

        /// <summary>
        /// Enforced only by AddCommandCanExecute.
        /// </summary>
        private const Int32 MaximumNumberOfDyes = 5;
        /// <summary>
        /// The names under which WindowManager finds the contrast base window and the smart setup
        /// window.
        /// </summary>
        private const String ContrastBaseWindowName = "ContrastBaseWindow";
        private const String SmartSetupWindowName = "SmartSetup";

        private SmartSetupEngine engine;
        private Boolean isCalculationRunning;
        private Double signalStretch = 2.5;
        private Double crosstalkStretch = 1.5;
        private Boolean isExcitationVisible;
        private Boolean isEmissionVisible;
        private BarMode signalBarMode;
        private BarMode crosstalkBarMode;
        /// <summary>
        /// Starts passive, so nothing recalculates until Initialize is called.
        /// </summary>
        private Boolean isPassive = true;
        private ImagingDevice selectedCamera;
        private ImagingDeviceCollection cameras = new ImagingDeviceCollection();
        private Boolean isDualCameraAvailable;
        private Boolean isDualCameraEnabled;
        private Boolean isDualCameraAllowed;
        private ContrastBaseViewModel contrastBaseViewModel;
        private ObservableCollection<Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel> contrastObjects = new ObservableCollection<Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel>(); 
        private ObservableCollection<SmartProposalViewModel> proposals = new ObservableCollection<SmartProposalViewModel>();
        private ObservableCollection<SmartAcquisitionModeViewModel> acquisitionModes = new ObservableCollection<SmartAcquisitionModeViewModel>();
        private SmartAcquisitionModeViewModel selectedAcquisitionMode;
        /// <summary>
        /// Only the automatic flag starts true, matching the automatic mode preselected in
        /// InitializeAcquisitionModes.
        /// </summary>
        private Boolean isAutomaticMode = true;
        private Boolean isSpeedMode = false;
        private Boolean isSignalMode = false;
        private Boolean isDefaultMode = false;
        private Boolean isCurrentMode = false;
        /// <summary>
        /// Set in OkCommandExecuted and read in DisplayProposals to keep the user's proposal choice
        /// across recalculations.
        /// </summary>
        private SmartProposalType lastSelectedProposalType;
        #endregion
      
        #endregion
    }
}
