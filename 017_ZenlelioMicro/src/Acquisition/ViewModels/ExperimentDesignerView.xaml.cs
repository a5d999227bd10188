/*
 * Backs the experiment designer view, keeping the fields for new delay, execute and wait blocks in
 * step with the selected block and checking loop definitions against the block list. Edits to
 * these bindable properties are written through to the current block's view model. When the
 * experiment selects another block, the handler for its property changes copies that block's
 * values back into the fields. Loop validity is recomputed whenever loops are added, edited or the
 * block list changes, and a loop's result depends on the IsValid flags of the others. Importing
 * opens the other experiment files of the same mode, shows their blocks read-only, and clones the
 * chosen blocks into this experiment together with the hardware settings they reference.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Document;

    /// <summary>
    /// Connect the view (ExperimentSetupWindow) to the model.
    /// </summary>
    public class ExperimentDesignerViewModel : MultiExperimentBlockViewModel
    {
        #region Private variables
        /// <summary>
        /// Bindable member declaration delayBlockDuration with setter and notification (delayBlockDuration)
        /// </summary>
        private double delayBlockDuration;

        /// <summary>
        /// Bindable member declaration delayBlockUnit with setter and notification (delayBlockUnit)
        /// </summary>
        private TimeUnit delayBlockUnit;

        /// <summary>
        /// Bindable member declaration executeBlockHardwareSettingName with setter and notification (executeBlockHardwareSettingName)
        /// </summary>
        private string executeBlockHardwareSettingName;

        /// <summary>
        /// Bindable member declaration executeBlockIsAsynchronous with setter and notification (executeBlockIsAsynchronous)
        /// </summary>
        private bool executeBlockIsAsynchronous;

        /// <summary>
        /// Bindable member declaration waitBlockText with setter and notification (waitBlockText)
        /// </summary>
        private string waitBlockText;

        /// <summary>
        /// Its value carries no meaning by itself; it is flipped on every track or channel
        /// activation change so that bindings are told something changed.
        /// </summary>
        private bool trackChannelActivationStateChanged;

        /// <summary>
        /// List of experiments that can be imported
        /// </summary>
        private HardwareExperimentCollection importableExperiments;

        /// <summary>
        /// Selected experiment to import ExperimentBlocks from
        /// </summary>
        private HardwareExperiment selectedImportExperiment;

        /// <summary>
        /// ExperimentBlockViewModels of the selected import experiment
        /// </summary>
        private BindableObjectCollection<ExperimentBlockViewModel> importExperimentBlockViewModels;
        #endregion


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentDesignerViewModel"/> class.
        /// </summary>
        /// <param name="owner">Reference to the owning ViewModel object.</param>
        public ExperimentDesignerViewModel(TransactedExperimentViewModel owner) : base(owner)
        {
            // A null owner is accepted and leaves IsActivated at its default;
            // OnOwnerViewModelChanged sets it again when an owner is attached later.
            if (owner != null)
            {
                // The designer is active only while the owner shows its manual tools.
                this.IsActivated = owner.AreManualToolsShown;
            }
        }
        #endregion

        #region ViewModel Properties

        /// <summary>
        /// Gets a value indicating whether this license is available.
		/// An unavailable license will be disabled in the GUI.
        /// </summary>
        public override bool IsLicenseAvailable
        {
            // The GUI disables the designer when the licensor singleton reports the experiment
            // designer as not enabled.
            get { return ZENLicensor.Instance.IsEnabledExperimentDesigner; }
        }

        /// <summary>
        /// Gets the Unbindable property LoopDefinitions with getter only. (HardwareExperiment.LoopDefinitions)
        /// </summary>
        public LoopDefinitionCollection LoopDefinitions
        {
            // Reads through to the current experiment, so HardwareExperiment must be set;
            // OnHardwareExperimentChanged raises the change notice for this property when the
            // experiment is swapped.
            get { return this.HardwareExperiment.LoopDefinitions; }
        }

        /// <summary>
        /// Gets or sets the bindable property delayBlockDuration with getter and setter. (delayBlockDuration)
        /// </summary>
        public double DelayBlockDuration
        {
            get
            {
                return this.delayBlockDuration;
            }
            set
            {
                // The field is kept even when no delay block is selected, so AddNewDelayBlock uses
                // the last entered duration.
                this.delayBlockDuration = value;
                // Only a selected delay block is updated; with any other block selected, the value
                // just waits for the next new delay block.
                DelayBlockViewModel vm = this.CurrentExperimentBlockViewModel as DelayBlockViewModel;
                if (vm != null) vm.Duration = delayBlockDuration;

                this.OnPropertyChanged("DelayBlockDuration");
            }
        }

        /// <summary>
        /// Gets or sets the bindable property delayBlockUnit with getter and setter. (delayBlockUnit)
        /// </summary>
        public TimeUnit DelayBlockUnit
        {
            get
            {
                return this.delayBlockUnit;
            }
            set
            {
                // Stored for AddNewDelayBlock and, if a delay block is selected, pushed to it as
                // well.
                this.delayBlockUnit = value;
                DelayBlockViewModel vm = this.CurrentExperimentBlockViewModel as DelayBlockViewModel;
                if (vm != null) vm.Unit = delayBlockUnit;

                this.OnPropertyChanged("DelayBlockUnit");
            }
        }

        /// <summary>
        /// Gets or sets the bindable property waitBlockText with getter and setter. (waitBlockText)
        /// </summary>
        public string WaitBlockText
        {
            get
            {
                return this.waitBlockText;
            }
            set
            {
                // Kept for AddNewWaitBlock and copied into the selected block only when that block
                // is a wait block.
                this.waitBlockText = value;
                WaitBlockViewModel vm = this.CurrentExperimentBlockViewModel as WaitBlockViewModel;
                if (vm != null) vm.MessageText = waitBlockText;

                this.OnPropertyChanged("WaitBlockText");
            }
        }

        /// <summary>
        /// Gets or sets the bindable property executeBlockHardwareSettingName with getter and setter. (executeBlockHardwareSettingName)
        /// </summary>
        public string HardwareSettingName
        {
            get
            {
                return this.executeBlockHardwareSettingName;
            }
            set
            {
                // Backs both AddNewExecuteBlock and the selected execute block, if any.
                this.executeBlockHardwareSettingName = value;
                ExecuteBlockViewModel vm = this.CurrentExperimentBlockViewModel as ExecuteBlockViewModel;
                if (vm != null) vm.HardwareSettingName = executeBlockHardwareSettingName;

                this.OnPropertyChanged("HardwareSettingName");
            }
        }

        /// <summary>
        /// Gets or sets the bindable property executeBlockIsAsynchronous with getter and setter. (executeBlockIsAsynchronous)
        /// </summary>
        public bool IsAsynchronous
        {
            get
            {
                return this.executeBlockIsAsynchronous;
            }
            set
            {
                // Same pattern as HardwareSettingName: stored for new execute blocks and copied to
                // a selected execute block.
                this.executeBlockIsAsynchronous = value;
                ExecuteBlockViewModel vm = this.CurrentExperimentBlockViewModel as ExecuteBlockViewModel;
                if (vm != null) vm.IsAsynchronous = executeBlockIsAsynchronous;

                this.OnPropertyChanged("IsAsynchronous");
            }
        }

        /// <summary>
        /// Indicates whether the state of a track or track channel changed (activation state, in particular).
        /// </summary>
        public bool TrackChannelActivationStateChanged
        {
            get { return this.trackChannelActivationStateChanged; }
            set
            {
                // No equality check, so every assignment raises the notification.
                this.trackChannelActivationStateChanged = value;
                this.OnPropertyChanged("TrackChannelActivationStateChanged");
            }
        }

        /// <summary>
        /// Gets the importable experiments.
        /// </summary>
        /// <value>List of experiments that can be imported.</value>
        public HardwareExperimentCollection ImportableExperiments
        {
            // Stays null until OpenImportExperimentBlocksWindow first runs.
            get { return this.importableExperiments; }
        }

        /// <summary>
        /// Gets or sets the selected import experiment ViewModel.
        /// </summary>
        /// <value>Selected experiment to import ExperimentBlocks from.</value>
        public HardwareExperiment SelectedImportExperiment
        {
            get { return this.selectedImportExperiment; }
            set
            {
                // Setting the selection always rebuilds the import block list, even when the same
                // experiment is assigned again.
                this.selectedImportExperiment = value;
                this.OnPropertyChanged("SelectedImportExperiment");           
                this.FillImportExperimentBlockViewModels();
            }
        }

        /// <summary>
        /// Gets the import experiment block ViewModels.
        /// </summary>
        /// <value>ExperimentBlockViewModels of the selected import experiment.</value>
        public BindableObjectCollection<ExperimentBlockViewModel> ImportExperimentBlockViewModels
        {
            get
            {
                // Created lazily so that the view can bind to it before any import experiment is
                // chosen.
                if (this.importExperimentBlockViewModels == null)
                {
                    this.importExperimentBlockViewModels = new BindableObjectCollection<ExperimentBlockViewModel>();
                }

                return this.importExperimentBlockViewModels;
            }
        }

        #endregion

        #region ViewModel Methods

        /// <summary>
        /// Opens the import experiment blocks window and fills the lists with importable experiments and experiment blocks.
        /// </summary>
        public void OpenImportExperimentBlocksWindow()
        {
            // Assumes the document manager's experiment category is a
            // HardwareExperimentCollection; any other type makes this cast throw.
            HardwareExperimentCollection experiments = (HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments];
            IDocumentCollection docCollection = experiments;

            // find databases in the experiment pool
            DocumentInfoCollection dbInfos = docCollection.FindDataFiles(FindFileModes.None);

            // fill importableExperiments with importable experiments from AcquisitionFolder
            if (this.importableExperiments == null)
            {
                this.importableExperiments = new HardwareExperimentCollection();
            }
            else
            {
                // The collection is reused rather than replaced, so views bound to
                // ImportableExperiments see the refresh.
                this.importableExperiments.Clear();
            }

            // Each candidate file is opened in full as a new HardwareExperiment, so the work grows
            // with the number and size of experiment files.
            foreach (DocumentInfo dbInfo in dbInfos)
            {
                // do not allow to import blocks from the current experiment in editing
                if (dbInfo.FileInfo.FullName != this.HardwareExperiment.FileInfo.FullName)
                {
                    // create experiment from data base file
                    HardwareExperiment db = new HardwareExperiment();
                    // The opened experiments are new objects each time the window is opened, and
                    // the earlier ones are dropped by the Clear above.
                    db.Open(dbInfo.FileInfo.FullName);

                    // fill importableExperiments collection
                    if (db.IsStandardMode == this.HardwareExperiment.IsStandardMode)
                    {
                        // Only experiments whose IsStandardMode matches the edited one are
                        // offered.
                        this.importableExperiments.Add(db);
                    }
                }
            }

            // set selectedImportExperiment if necessary
            if (!this.importableExperiments.Contains(this.selectedImportExperiment))
            {
                // A previous selection missing from the refreshed list is replaced by the first
                // candidate, or cleared when there is none. The property setter is used so that
                // the block list is rebuilt.
                if (this.importableExperiments.Count > 0)
                {
                    this.SelectedImportExperiment = this.importableExperiments[0];
                }
                else
                {
                    this.SelectedImportExperiment = null;
                }
            }

            // call show window command
            WindowManager.ShowWindow("ImportExperimentBlocksWindow");
        }

        /// <summary>
        /// Transfers the selected blocks of the import list to the current experiment block list.
        /// </summary>
        /// <param name="commandParameter">Selected import experiment blocks.</param>
        public void ImportSelectedBlocks(object commandParameter)
        {
            // The view passes its multi-selection; any other parameter type, or an empty
            // selection, imports nothing but still closes the window.
            ObservableCollection<object> importBlockViewModels = commandParameter as ObservableCollection<object>;

            if (importBlockViewModels != null && importBlockViewModels.Count > 0)
            {
                foreach (object viewModelObject in importBlockViewModels)
                {
                    ExperimentBlockViewModel viewModel = viewModelObject as ExperimentBlockViewModel;
                    if (viewModel != null && viewModel.ExperimentBlock != null)
                    {
                        // The block is cloned so that the source experiment is never changed. The
                        // hardware settings are moved onto the clone before it is added, so any
                        // renamed references reach the target.
                        ExperimentBlockBase importBlock = (ExperimentBlockBase)viewModel.ExperimentBlock.Clone();
                        // Only acquisition blocks carry hardware setting references; the helper
                        // returns at once for delay, execute and wait blocks.
                        ExperimentDesignerViewModel.TransferUsedHardwareSettings(this.HardwareExperiment, this.SelectedImportExperiment, importBlock);
                        this.HardwareExperiment.ExperimentBlocks.Add(importBlock);
                    }
                }
            }

            // Close import experiments window
            this.CancelImportWindow();
        }

        /// <summary>
        /// Closes the import window by its registered name; it is used both after an import and
        /// when the user cancels.
        /// </summary>
        public void CancelImportWindow()
        {
            Window window = WindowManager.GetWindow("ImportExperimentBlocksWindow");
            // Expects the window to be registered and open; a null result from GetWindow would
            // make this line throw.
            window.Close();
        }

        /// <summary>
        /// Builds the block from the duration and unit last entered in the bindable properties and
        /// makes it the experiment's current block.
        /// </summary>
        public void AddNewDelayBlock()
        {
            this.HardwareExperiment.CurrentExperimentBlock = new DelayBlock { Duration = this.delayBlockDuration, Unit = this.delayBlockUnit };
        }

        /// <summary>
        /// Uses the setting name and the asynchronous flag last entered in the bindable properties.
        /// </summary>
        public void AddNewExecuteBlock()
        {
            this.HardwareExperiment.CurrentExperimentBlock = new ExecuteBlock { HardwareSettingName = this.executeBlockHardwareSettingName, IsAsynchronous = this.executeBlockIsAsynchronous };
        }

        /// <summary>
        /// Uses the message text last entered in WaitBlockText.
        /// </summary>
        public void AddNewWaitBlock()
        {
            this.HardwareExperiment.CurrentExperimentBlock = new WaitBlock { MessageText = this.waitBlockText };
        }

        /// <summary>
        /// The new definition is built from the flag true, the values 1 and 1 and the current block
        /// count; the CollectionChanged handler then sets its IsValid.
        /// </summary>
        public void AddNewLoopDefinition()
        {
            // Add new LoopDefinition
            this.LoopDefinitions.Add(new LoopDefinition(true, 1, 1, this.ExperimentBlockViewModels.Count));
        }
        #endregion

        /// <summary>
        /// Repeats the constructor's rule whenever the owner is replaced: IsActivated mirrors
        /// AreManualToolsShown.
        /// </summary>
        protected override void OnOwnerViewModelChanged()
        {
            base.OnOwnerViewModelChanged();

            TransactedExperimentViewModel exViewModel = this.OwnerViewModel as TransactedExperimentViewModel;
            if (exViewModel != null)
            {
                this.IsActivated = exViewModel.AreManualToolsShown;
            }
        }

        #region Protected methods

        /// <summary>
        /// Detaches from the outgoing experiment's loop collection, so an old experiment no longer
        /// calls into this view model after the switch.
        /// </summary>
        protected override void OnHardwareExperimentChanging()
        {
            base.OnHardwareExperimentChanging();

            if (this.HardwareExperiment != null && this.LoopDefinitions != null)
            {
                this.HardwareExperiment.LoopDefinitions.CollectionChanged -= new NotifyCollectionChangedEventHandler(LoopDefinitions_CollectionChanged);
                this.HardwareExperiment.LoopDefinitions.CollectionItemPropertyChanged -= new EventHandler<PropertyChangedEventArgs>(LoopDefinitions_CollectionItemPropertyChanged);
            }
        }

        protected override void OnHardwareExperimentChanged()
        {
            // The base call runs first so that the new experiment is in place before its loop
            // collection is read.
            base.OnHardwareExperimentChanged();

            if (this.HardwareExperiment != null)
            {
                this.OnPropertyChanged("LoopDefinitions");

                // Removing before adding ensures each handler is attached only once, even if this
                // runs twice for the same experiment.
                this.HardwareExperiment.LoopDefinitions.CollectionChanged -= new NotifyCollectionChangedEventHandler(LoopDefinitions_CollectionChanged);
                this.HardwareExperiment.LoopDefinitions.CollectionChanged += new NotifyCollectionChangedEventHandler(LoopDefinitions_CollectionChanged);

                this.HardwareExperiment.LoopDefinitions.CollectionItemPropertyChanged -= new EventHandler<PropertyChangedEventArgs>(LoopDefinitions_CollectionItemPropertyChanged);
                this.HardwareExperiment.LoopDefinitions.CollectionItemPropertyChanged += new EventHandler<PropertyChangedEventArgs>(LoopDefinitions_CollectionItemPropertyChanged);

                // A loaded experiment's flags may not match the current block list, so every loop
                // is checked again.
                foreach (LoopDefinition loop in this.LoopDefinitions)
                {
                    loop.IsValid = this.GetLoopDefinitionValidity(loop);
                }

                // GetLoopDefinitionValidity skips loops whose IsValid is false, so the first pass
                // can judge a loop against stale flags. This second pass judges each loop against
                // the flags recomputed in the first.
                foreach (LoopDefinition loop in this.LoopDefinitions)
                {
                    loop.IsValid = this.GetLoopDefinitionValidity(loop);
                }
            }
        }

        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Expects a non-null property name, because Equals is called on it.
            if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal))
            {
                // The current block view model is updated first, because the casts below read it.
                this.SetCurrentExperimentBlockViewModel();

                DelayBlockViewModel vm2 = this.CurrentExperimentBlockViewModel as DelayBlockViewModel;
                if (vm2 != null)
                {
                    // The fields are written directly rather than through the setters, because the
                    // setters would write the same values back into the block view model.
                    this.delayBlockDuration = vm2.Duration;
                    this.delayBlockUnit = vm2.Unit;
                    this.OnPropertyChanged("DelayBlockDuration");
                    this.OnPropertyChanged("DelayBlockUnit");
                }

                ExecuteBlockViewModel vm3 = this.CurrentExperimentBlockViewModel as ExecuteBlockViewModel;
                if (vm3 != null)
                {
                    this.executeBlockHardwareSettingName = vm3.HardwareSettingName;
                    this.executeBlockIsAsynchronous = vm3.IsAsynchronous;
                    this.OnPropertyChanged("HardwareSettingName");
                    this.OnPropertyChanged("IsAsynchronous");
                }

                WaitBlockViewModel vm4 = this.CurrentExperimentBlockViewModel as WaitBlockViewModel;
                if (vm4 != null)
                {
                    this.waitBlockText = vm4.MessageText;
                    this.OnPropertyChanged("WaitBlockText");
                }
            }
            else if (e.PropertyName.Equals("ExperimentBlocks", StringComparison.Ordinal))
            {
                // Rebuilding the block view models changes ExperimentBlockViewModels.Count, which
                // is the upper bound in GetLoopDefinitionValidity, so every loop is checked again
                // afterwards.
                this.FillExperimentBlockViewModels();

                // Update the IsValid flags of all LoopDefintions
                foreach (LoopDefinition ldef in this.LoopDefinitions)
                {
                    ldef.IsValid = this.GetLoopDefinitionValidity(ldef);
                }
            }
            else if (e.PropertyName.Equals("IsSegmented", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("IsSegmented");

                // if the experiment isn't segmented, an experiment block view
                // has to be displayed. Otherwise the ExperimentBlockView control
                // will throw an exception
                if (!this.IsSegmented && !(this.CurrentExperimentBlockViewModel is AcquisitionBlockViewModel))
                {
                    // The first acquisition block view model in list order is chosen; if there is
                    // none, the current view model stays unchanged.
                    foreach (ExperimentBlockViewModel vm in this.ExperimentBlockViewModels)
                    {
                        if (vm is AcquisitionBlockViewModel)
                        {
                            this.CurrentExperimentBlockViewModel = vm;
                            break;
                        }
                    }
                }
            }
            else if (e.PropertyName.Equals("Track_Channel_IsActivated", StringComparison.Ordinal) ||
                     e.PropertyName.Equals("Track_IsActivated", StringComparison.Ordinal))
            {
                // Flipping rather than setting true makes every activation change raise a
                // notification, even several in a row.
                this.TrackChannelActivationStateChanged = !this.TrackChannelActivationStateChanged;
            }
            else if (e.PropertyName.Equals("ExperimentRunMode", StringComparison.Ordinal))
            {
                // Run mode changes are passed on as a change of CreateMultipleFiles so that
                // bindings to it read it again.
                this.OnPropertyChanged("CreateMultipleFiles");
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Transfers hardware settings used in an experiment block to another experiment.
        /// </summary>
        /// <param name="targetExperiment">Experiment to copy hardware setting references to.</param>
        /// <param name="sourceExperiment">Experiment to copy hardware settings from.</param>
        /// <param name="block">Experiment block which uses the hardware settings.</param>
        private static void TransferUsedHardwareSettings(HardwareExperiment targetExperiment, HardwareExperiment sourceExperiment, ExperimentBlockBase block)
        {
            // Only acquisition blocks hold dimension setups with hardware setting references; for
            // any other block, or a missing experiment, nothing is transferred.
            if (block as AcquisitionBlock == null || sourceExperiment == null || targetExperiment == null)
            {
                return;
            }

            // Every track of a multi-track setup may reference a setting to apply before it and
            // one to apply after it, and both are transferred.
            MultiTrackSetup trackDimension = ((AcquisitionBlock)block).GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;

            if (trackDimension != null)
            {
                foreach (TrackSetup track in trackDimension.Tracks)
                {
                    // check if "Before" reference exists in the source experiment
                    TransferHardwareSettingHelper(targetExperiment, sourceExperiment, track, "Before");

                    // check if "After" reference exists in the source experiment
                    TransferHardwareSettingHelper(targetExperiment, sourceExperiment, track, "After");
                }
            }
            {
                // The time series setup is checked whether or not a multi-track setup exists, and
                // its Before and After references are transferred in the same way.
                TimeSeriesSetup tSeriesDimension = ((AcquisitionBlock)block).GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
                if (tSeriesDimension != null)
                {
                    // check if "Before" reference exists in the source experiment
                    TransferHardwareSettingHelper(targetExperiment, sourceExperiment, tSeriesDimension, "Before");

                    // check if "After" reference exists in the source experiment
                    TransferHardwareSettingHelper(targetExperiment, sourceExperiment, tSeriesDimension, "After");
                }
            }
        }

        /// <summary>
        /// The settingType string chooses whether the holder's Before or After reference is
        /// handled. Any other string finds no setting, so nothing happens.
        /// </summary>
        private static void TransferHardwareSettingHelper(
            HardwareExperiment targetExperiment,
            HardwareExperiment sourceExperiment,
            IHardwareSettingReferenceHolder hardwareSettingReferenceHolder,
            string settingType)
        {
            // check if the referenced setting exists in the source experiment
            Devices.HardwareSetting settingInSrc = null;
            if (settingType == "Before")
            {
                // The setting is looked up in the source experiment by the holder's name; if it is
                // missing there, nothing is copied and the reference is left as it is.
                settingInSrc = HardwareExperimentFactory.GetHardwareSetting(sourceExperiment, hardwareSettingReferenceHolder.BeforeHardwareSettingName);
            }
            else if (settingType == "After")
            {
                settingInSrc = HardwareExperimentFactory.GetHardwareSetting(sourceExperiment, hardwareSettingReferenceHolder.AfterHardwareSettingName);
            }

            if (settingInSrc != null)
            {
                // copy the hardware setting from the source experiment and add it to the target experiment
                Devices.HardwareSetting newHardwareSetting = (Devices.HardwareSetting)settingInSrc.Clone();

                // check whether a hardware setting with the referenced name exists in the target experiment
                // and adjust the name of the new hardware setting if so, because hardware setting names in
                // an experiment have to be unique
                Devices.HardwareSetting hwSetting = null;
                if (settingType == "Before")
                {
                    // The same name is looked up in the target to find a clash, since the names in
                    // one experiment's pool must be unique.
                    hwSetting = HardwareExperimentFactory.GetHardwareSetting(targetExperiment, hardwareSettingReferenceHolder.BeforeHardwareSettingName);
                }
                else if (settingType == "After")
                {
                    hwSetting = HardwareExperimentFactory.GetHardwareSetting(targetExperiment, hardwareSettingReferenceHolder.AfterHardwareSettingName);
                }

                if (hwSetting != null)
                {
                    // Example: the track's Before reference names a setting that also exists in
                    // the target. The clone gets a name from GetUniqueHardwareSettingName, and the
                    // track is pointed at that new name.
                    newHardwareSetting.Name = HardwareExperimentFactory.GetUniqueHardwareSettingName(targetExperiment, 1, newHardwareSetting.Name);

                    // set the reference to the new hardware setting
                    if (settingType == "Before")
                    {
                        hardwareSettingReferenceHolder.BeforeHardwareSettingName = newHardwareSetting.Name;
                    }
                    else if (settingType == "After")
                    {
                        hardwareSettingReferenceHolder.AfterHardwareSettingName = newHardwareSetting.Name;   
                    }
                }

                // The clone is added in both cases; it keeps its own name when the target has no
                // setting with the referenced name.
                targetExperiment.HardwareSettingsPool.Add(newHardwareSetting);
            }
        }

        private void FillImportExperimentBlockViewModels()
        {
            // Cleared first, so an empty list is shown when the selection is null or has no
            // blocks.
            this.ImportExperimentBlockViewModels.Clear();

            if (this.SelectedImportExperiment != null && SelectedImportExperiment.ExperimentBlocks.Count > 0)
            {
                // Never modify the selected experiment, the ImportExperimentBlockViewModels are just used for display.
                // The experiment blocks are cloned when imported into the target experiment (ImportSelectedBlocks method)
                SelectedImportExperiment.AddModificationBlocker("ExperimentDesignerViewModel.FillImportExperimentBlockViewModels");

                // Create viewmodel for each experiment block using the selected experiment
                foreach (ExperimentBlockBase block in SelectedImportExperiment.ExperimentBlocks)
                {
                    // Blocks of any type other than these four are left out of the import list.
                    if (block is AcquisitionBlock)
                    {
                        this.ImportExperimentBlockViewModels.Add(new AcquisitionBlockViewModel() { ExperimentBlock = (AcquisitionBlock)block });
                    }
                    else if (block is DelayBlock)
                    {
                        this.ImportExperimentBlockViewModels.Add(new DelayBlockViewModel() { ExperimentBlock = (DelayBlock)block });
                    }
                    else if (block is ExecuteBlock)
                    {
                        this.ImportExperimentBlockViewModels.Add(new ExecuteBlockViewModel() { ExperimentBlock = (ExecuteBlock)block });
                    }
                    else if (block is WaitBlock)
                    {
                        this.ImportExperimentBlockViewModels.Add(new WaitBlockViewModel() { ExperimentBlock = (WaitBlock)block });
                    }
                }

                // This is not in a finally block, so an exception while the view models are built
                // would leave the source experiment blocked.
                this.SelectedImportExperiment.RemoveModificationBlocker("ExperimentDesignerViewModel.FillImportExperimentBlockViewModels");
            }

            // Notify that the collection changed
            this.OnPropertyChanged("ImportExperimentBlockViewModels");
        }

        /// <summary>
        /// Called when a LoopDefinition item in the loop definitions collection changed its properties.
        /// </summary>
        /// <param name="sender">reference to the object firing the event</param>
        /// <param name="e">Change event argument</param>
        private void LoopDefinitions_CollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LoopDefinition ldef = sender as LoopDefinition;

            // Changes to IsValid itself are ignored, so the handler's own IsValid assignments are
            // not treated as edits.
            if (ldef != null && !e.PropertyName.Equals("IsValid", StringComparison.Ordinal))
            {
                // The edited loop is checked first, so the other loops are then judged against its
                // new flag.
                ldef.IsValid = this.GetLoopDefinitionValidity(ldef);

                // check the validity of the other loop items too
                foreach (LoopDefinition loop in this.LoopDefinitions)
                {
                    // Every other loop is checked again, because one edit can end or create an
                    // overlap with any of them.
                    if (!ldef.Equals(loop))
                    {
                        loop.IsValid = this.GetLoopDefinitionValidity(loop);
                    }
                }
            }
        }

        /// <summary>
        /// Called when one or more LoopDefinitions were changed. Updates the IsValid flag of the new LoopDefinition.
        /// </summary>
        /// <param name="sender">reference to the object firing the event</param>
        /// <param name="e">Change event argument</param>
        private void LoopDefinitions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added loops are checked here. Removals and other actions leave the remaining
            // flags as they are until the next edit or block list change.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in e.NewItems)
                {
                    LoopDefinition ldef = item as LoopDefinition;
                    if (ldef != null)
                    {
                        ldef.IsValid = this.GetLoopDefinitionValidity(ldef);
                    }
                }
            }
        }

        /// <summary>
        /// StartIndex and EndIndex are treated as 1-based block positions. Example: with 5 blocks,
        /// 2..5 passes this check, while 0..3, 4..2 and 3..6 fail.
        /// </summary>
        private bool GetLoopDefinitionValidity(LoopDefinition loop)
        {
            // basic index verification
            if (loop.StartIndex < 1 || loop.StartIndex > loop.EndIndex ||
                loop.StartIndex > this.ExperimentBlockViewModels.Count ||
                loop.EndIndex > this.ExperimentBlockViewModels.Count)
            {
                return false;
            }

            // check if the new loop definition overlaps with another loop definition
            foreach (LoopDefinition ldef in this.LoopDefinitions)
            {
                //Ignore if we are the loop, are not activated or are not valid
                if (ldef.Equals(loop) || !ldef.IsActivated || !ldef.IsValid)
                {
                    continue;
                }

                // verify the range of the new definition
                else if (ldef.StartIndex == loop.StartIndex ||
                         ldef.EndIndex == loop.EndIndex ||
                         (ldef.StartIndex <= loop.StartIndex && ldef.EndIndex >= loop.StartIndex && ldef.EndIndex <= loop.EndIndex) ||
                         (ldef.StartIndex >= loop.StartIndex && ldef.StartIndex <= loop.EndIndex && ldef.EndIndex >= loop.EndIndex))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
