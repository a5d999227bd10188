/*
 * An experiment: the blocks it is made of (acquisition, delay, wait and execute blocks), the order
 * in which they run (BlockExecutionOrder holds 1-based block numbers, a block may run more than
 * once), the pool of hardware settings the blocks and setups refer to by name, the settings
 * applied before and after the run, where the image goes, the run mode, the auto save data and the
 * settings that features add. It is a document that is stored as XML (".czexp"). While modification
 * blockers are set (e.g. while it loads) changes don't mark it as modified.
 *
 * Stored layout: the root carries the Version; the elements hold the simple values, the blocks
 * under "ExperimentBlocks" (each under its block name), the order under "BlockExecutionOrder", the
 * pool under "HardwareSettingsPool" and the added settings under "AdditionalSettings".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Storage;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    public class HardwareExperiment : Zenlelio.Micro.Document.DocumentBase, IXPersistable, ICloneable, IHardwareSettingReferenceHolder
    {
        /// <summary>
        /// Version of the stored layout.
        /// </summary>
        public const double CurrentVersion = 1.1;

        /// <summary>
        /// File extension of stored experiments.
        /// </summary>
        public const string FileExtension = ".czexp";

        private readonly ObservableCollection<ExperimentBlockBase> experimentBlocks = new ObservableCollection<ExperimentBlockBase>();
        private readonly ObservableCollection<int> blockExecutionOrder = new ObservableCollection<int>();
        private readonly LoopDefinitionCollection loopDefinitions = new LoopDefinitionCollection();
        private readonly HardwareSettingCollection hardwareSettingsPool = new HardwareSettingCollection();
        private readonly List<IExperimentAdditionalSetting> additionalSettings = new List<IExperimentAdditionalSetting>();
        private readonly List<string> modificationBlockers = new List<string>();
        private readonly HardwareExperimentAutoSaveData autoSaveData = new HardwareExperimentAutoSaveData();

        private ExperimentBlockBase currentExperimentBlock;
        private ExperimentRunMode runMode = ExperimentRunMode.None;
        private string imageName = string.Empty;
        private string beforeHardwareSettingName = string.Empty;
        private string afterHardwareSettingName = string.Empty;
        private bool isSegmented;
        private bool isStandardMode = true;

        public HardwareExperiment()
            : base("HardwareExperiment")
        {
            this.experimentBlocks.CollectionChanged += this.ExperimentBlocks_CollectionChanged;
            this.blockExecutionOrder.CollectionChanged += this.BlockExecutionOrder_CollectionChanged;
            this.hardwareSettingsPool.CollectionChanged += this.HardwareSettingsPool_CollectionChanged;
            this.StartListening(this.autoSaveData);
        }

        public ObservableCollection<ExperimentBlockBase> ExperimentBlocks
        {
            get { return this.experimentBlocks; }
        }

        /// <summary>
        /// The 1-based numbers of the blocks in the order they run.
        /// </summary>
        public ObservableCollection<int> BlockExecutionOrder
        {
            get { return this.blockExecutionOrder; }
        }

        /// <summary>
        /// The loops over ranges of blocks that the experiment designer defines.
        /// </summary>
        public LoopDefinitionCollection LoopDefinitions
        {
            get { return this.loopDefinitions; }
        }

        public HardwareSettingCollection HardwareSettingsPool
        {
            get { return this.hardwareSettingsPool; }
        }

        public HardwareExperimentAutoSaveData AutoSaveData
        {
            get { return this.autoSaveData; }
        }

        /// <summary>
        /// The block being edited; the first block while none is chosen.
        /// </summary>
        public ExperimentBlockBase CurrentExperimentBlock
        {
            get
            {
                if ((this.currentExperimentBlock == null) || !this.experimentBlocks.Contains(this.currentExperimentBlock))
                {
                    return this.experimentBlocks.FirstOrDefault();
                }

                return this.currentExperimentBlock;
            }

            set
            {
                if (this.currentExperimentBlock != value)
                {
                    this.currentExperimentBlock = value;
                    this.RaisePropertyChanged("CurrentExperimentBlock");
                }
            }
        }

        /// <summary>
        /// The run mode an experiment had before a shortened copy of it forced another one; None
        /// when it was not changed.
        /// </summary>
        public ExperimentRunMode OriginalRunMode { get; set; }

        public ExperimentRunMode RunMode
        {
            get { return this.runMode; }
            set { this.Set(ref this.runMode, value, "RunMode"); }
        }

        /// <summary>
        /// Full name of the image file the experiment writes.
        /// </summary>
        public string ImageName
        {
            get { return this.imageName; }
            set { this.Set(ref this.imageName, value ?? string.Empty, "ImageName"); }
        }

        /// <summary>
        /// Name of the setting of the pool applied before the run.
        /// </summary>
        public string BeforeHardwareSettingName
        {
            get { return this.beforeHardwareSettingName; }
            set { this.Set(ref this.beforeHardwareSettingName, value ?? string.Empty, "BeforeHardwareSettingName"); }
        }

        /// <summary>
        /// Name of the setting of the pool applied after the run.
        /// </summary>
        public string AfterHardwareSettingName
        {
            get { return this.afterHardwareSettingName; }
            set { this.Set(ref this.afterHardwareSettingName, value ?? string.Empty, "AfterHardwareSettingName"); }
        }

        public bool IsSegmented
        {
            get { return this.isSegmented; }
            set { this.Set(ref this.isSegmented, value, "IsSegmented"); }
        }

        public bool IsStandardMode
        {
            get { return this.isStandardMode; }
            set { this.Set(ref this.isStandardMode, value, "IsStandardMode"); }
        }

        public IList<string> ModificationBlockers
        {
            get { return this.modificationBlockers; }
        }

        /// <summary>
        /// The version the storage's experiment was stored in (1.0 when it does not say).
        /// </summary>
        public static double GetVersionFromUserState(IXStorage st)
        {
            UserState state = st == null ? null : st.UserState as UserState;
            return state == null ? 1.0 : state.Version;
        }

        public void AddModificationBlocker(string blockerId)
        {
            this.modificationBlockers.Add(blockerId);
        }

        public void RemoveModificationBlocker(string blockerId)
        {
            this.modificationBlockers.Remove(blockerId);
        }

        public void ClearAllModificationBlockers()
        {
            this.modificationBlockers.Clear();
        }

        /// <summary>
        /// The added setting of the given kind; it is created and added when the experiment has
        /// none yet.
        /// </summary>
        public T GetOrCreateAdditionalSetting<T>() where T : IExperimentAdditionalSetting, new()
        {
            T setting = this.additionalSettings.OfType<T>().FirstOrDefault();
            if (setting == null)
            {
                setting = new T();
                this.additionalSettings.Add(setting);
                this.SetModified();
            }

            return setting;
        }

        /// <summary>
        /// The setting of the pool with the given name, or null.
        /// </summary>
        public HardwareSetting GetHardwareSetting(string name)
        {
            return this.hardwareSettingsPool.TryFindItemByName(name);
        }

        /// <summary>
        /// Checks the experiment and returns the problems found, one a line; empty when it can run.
        /// </summary>
        public virtual string Validate()
        {
            ValidationResult result = new ValidationResult();
            StringBuilder message = new StringBuilder();

            if (this.experimentBlocks.Count == 0)
            {
                message.AppendLine("The experiment contains no blocks.");
            }

            foreach (int blockNumber in this.blockExecutionOrder)
            {
                if ((blockNumber < 1) || (blockNumber > this.experimentBlocks.Count))
                {
                    message.AppendLine(string.Format(CultureInfo.InvariantCulture, "The execution order refers to block {0}, which does not exist.", blockNumber));
                }
            }

            if (!string.IsNullOrEmpty(this.beforeHardwareSettingName) && (this.hardwareSettingsPool.TryFindItemByName(this.beforeHardwareSettingName) == null))
            {
                message.AppendLine(string.Format(CultureInfo.InvariantCulture, "The setting '{0}' applied before the experiment is not in the settings pool.", this.beforeHardwareSettingName));
            }

            if (!string.IsNullOrEmpty(this.afterHardwareSettingName) && (this.hardwareSettingsPool.TryFindItemByName(this.afterHardwareSettingName) == null))
            {
                message.AppendLine(string.Format(CultureInfo.InvariantCulture, "The setting '{0}' applied after the experiment is not in the settings pool.", this.afterHardwareSettingName));
            }

            foreach (ExperimentBlockBase block in this.experimentBlocks.Where(b => b.IsActivated))
            {
                result.Merge(block.Validate(this));
                AcquisitionBlock acquisitionBlock = block as AcquisitionBlock;
                if (acquisitionBlock != null)
                {
                    foreach (SetupBase setup in acquisitionBlock.HelperSetups.Cast<SetupBase>().Concat(acquisitionBlock.SubDimensionSetups))
                    {
                        if (setup.IsActivated)
                        {
                            result.Merge(setup.Validate(this, acquisitionBlock));
                        }
                    }
                }
            }

            foreach (IExperimentAdditionalSetting setting in this.additionalSettings)
            {
                setting.Validate(this, message);
            }

            if (!result.IsValid)
            {
                message.AppendLine(result.ErrorMessage);
            }

            return message.ToString().Trim();
        }

        /// <summary>
        /// A copy of the experiment, made through its XML.
        /// </summary>
        public virtual object Clone()
        {
            HardwareExperiment clone = (HardwareExperiment)Activator.CreateInstance(this.GetType());
            XStorage st = new XStorage("HardwareExperiment", new UserState());
            this.SaveToXml(st);
            clone.LoadFromXml(st);
            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            this.AddModificationBlocker("HardwareExperiment.LoadFromXml");
            try
            {
                this.LoadFromXmlCore(st);
            }
            finally
            {
                this.RemoveModificationBlocker("HardwareExperiment.LoadFromXml");
            }
        }

        public void SaveToXml(IXStorage st)
        {
            this.SaveToXmlCore(st);
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            UserState state = st.UserState as UserState;
            if (state == null)
            {
                state = new UserState();
                st.UserState = state;
            }

            state.Version = st.GetAttributeValue("Version", CurrentVersion);
            bool forService = state.ContainsState("Service");

            this.Name = st.GetElementValue("Name", this.Name);
            this.ImageName = st.GetElementValue("ImageName", string.Empty);
            ExperimentRunMode mode;
            this.RunMode = Enum.TryParse(st.GetElementValue("RunMode", string.Empty), out mode) ? mode : ExperimentRunMode.None;
            this.IsSegmented = st.GetElementValue("IsSegmented", false);
            this.IsStandardMode = st.GetElementValue("IsStandardMode", true);
            this.BeforeHardwareSettingName = st.GetElementValue("BeforeHardwareSetting", string.Empty);
            this.AfterHardwareSettingName = st.GetElementValue("AfterHardwareSetting", string.Empty);

            this.hardwareSettingsPool.Clear();
            IXStorage pool = st.GetElement("HardwareSettingsPool");
            if (pool != null)
            {
                this.hardwareSettingsPool.LoadFromXml(pool);
            }

            this.experimentBlocks.Clear();
            foreach (IXStorage blockStorage in AcquisitionBlockHelper.GetChildren(st.GetElement("ExperimentBlocks")))
            {
                ExperimentBlockBase block = AcquisitionBlockHelper.CreateBlock(blockStorage.Name, forService);
                if (block != null)
                {
                    block.LoadFromXml(blockStorage);
                    this.experimentBlocks.Add(block);
                }
            }

            this.blockExecutionOrder.Clear();
            foreach (string number in st.GetElementValue("BlockExecutionOrder", string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int blockNumber;
                if (int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out blockNumber))
                {
                    this.blockExecutionOrder.Add(blockNumber);
                }
            }

            // Without a stored order every block runs once, in the order of the blocks.
            if (!st.HasElement("BlockExecutionOrder"))
            {
                for (int index = 1; index <= this.experimentBlocks.Count; index++)
                {
                    this.blockExecutionOrder.Add(index);
                }
            }

            this.loopDefinitions.Clear();
            IXStorage loops = st.GetElement("LoopDefinitions");
            if (loops != null)
            {
                foreach (IXStorage loopStorage in loops.GetElements("LoopDefinition"))
                {
                    LoopDefinition loop = new LoopDefinition();
                    loop.LoadFromXml(loopStorage);
                    this.loopDefinitions.Add(loop);
                }
            }

            IXStorage autoSave = st.GetElement("AutoSave");
            if (autoSave != null)
            {
                this.autoSaveData.LoadFromXml(autoSave);
            }

            this.additionalSettings.Clear();
            foreach (IXStorage settingStorage in AcquisitionBlockHelper.GetChildren(st.GetElement("AdditionalSettings")))
            {
                IExperimentAdditionalSetting setting = CreateAdditionalSetting(settingStorage.Name);
                if (setting != null)
                {
                    setting.LoadFromXml(settingStorage);
                    this.additionalSettings.Add(setting);
                }
            }
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
            st.SetAttributeValue("Version", CurrentVersion);

            // The blocks and setups read the layout version from the state, so it must say the
            // version this layout is written in.
            UserState state = st.UserState as UserState;
            if (state == null)
            {
                state = new UserState();
                st.UserState = state;
            }

            state.Version = CurrentVersion;
            st.SetElementValue("Name", this.Name);
            st.SetElementValue("ImageName", this.imageName);
            st.SetElementValue("RunMode", this.runMode.ToString());
            st.SetElementValue("IsSegmented", this.isSegmented);
            st.SetElementValue("IsStandardMode", this.isStandardMode);
            st.SetElementValue("BeforeHardwareSetting", this.beforeHardwareSettingName);
            st.SetElementValue("AfterHardwareSetting", this.afterHardwareSettingName);

            IXStorage blocks = st.AddElement("ExperimentBlocks");
            foreach (ExperimentBlockBase block in this.experimentBlocks)
            {
                blocks.SaveAddElementData(AcquisitionBlockHelper.GetNameFromBlock(block), block);
            }

            st.SetElementValue("BlockExecutionOrder", string.Join(",", this.blockExecutionOrder.Select(n => n.ToString(CultureInfo.InvariantCulture))));
            if (this.loopDefinitions.Count > 0)
            {
                IXStorage loops = st.AddElement("LoopDefinitions");
                foreach (LoopDefinition loop in this.loopDefinitions)
                {
                    loops.SaveAddElementData("LoopDefinition", loop);
                }
            }

            st.SaveElementData("HardwareSettingsPool", this.hardwareSettingsPool);
            st.SaveElementData("AutoSave", this.autoSaveData);

            IXStorage settings = st.AddElement("AdditionalSettings");
            foreach (IExperimentAdditionalSetting setting in this.additionalSettings)
            {
                settings.SaveAddElementData(GetAdditionalSettingName(setting), setting);
            }
        }

        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            this.LoadFromXmlFile(fileName);
        }

        protected override void SaveCore(string fileName, bool saveCopy)
        {
            this.SaveToXmlFile("HardwareExperiment", fileName);
        }

        protected override void SetModifiedCore()
        {
            if (this.modificationBlockers.Count == 0)
            {
                base.SetModifiedCore();
            }
        }

        private static IExperimentAdditionalSetting CreateAdditionalSetting(string name)
        {
            Type type = typeof(HardwareExperiment).Assembly.GetTypes().FirstOrDefault(t =>
                !t.IsAbstract && typeof(IExperimentAdditionalSetting).IsAssignableFrom(t) &&
                t.GetCustomAttributes(typeof(PlugInAttribute), false).Cast<PlugInAttribute>().Any(a => a.Key == name));
            return type == null ? null : Activator.CreateInstance(type) as IExperimentAdditionalSetting;
        }

        private static string GetAdditionalSettingName(IExperimentAdditionalSetting setting)
        {
            PlugInAttribute plugIn = setting.GetType().GetCustomAttributes(typeof(PlugInAttribute), false).Cast<PlugInAttribute>().FirstOrDefault(a => !string.IsNullOrEmpty(a.Key));
            return plugIn == null ? setting.GetType().Name : plugIn.Key;
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.OnRoutedPropertyChanged(propertyName, this);
        }

        private void ExperimentBlocks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            for (int index = 0; index < this.experimentBlocks.Count; index++)
            {
                this.experimentBlocks[index].BlockId = index;
            }

            if (e.OldItems != null)
            {
                foreach (ExperimentBlockBase block in e.OldItems)
                {
                    this.StopListening(block);
                }
            }

            if (e.NewItems != null)
            {
                foreach (ExperimentBlockBase block in e.NewItems)
                {
                    this.StartListening(block);
                }
            }

            this.OnRoutedPropertyChanged("ExperimentBlocks", this);
        }

        private void BlockExecutionOrder_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnRoutedPropertyChanged("BlockExecutionOrder", this);
        }

        private void HardwareSettingsPool_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnRoutedPropertyChanged("HardwareSettingsPool", this);
        }

        /// <summary>
        /// Passes on the changes of the blocks and the auto-save data it follows under their own names, keeping the object
        /// where each started and its state: the experiment's view
        /// models tell by that source what changed (the storage view model its auto-save data).
        /// </summary>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A block taken out by Clear (a reset names no old items) is still hooked: its changes
            // are no longer the experiment's.
            if (sender != this.autoSaveData && !this.experimentBlocks.Contains(sender as ExperimentBlockBase))
            {
                return;
            }

            RoutedPropertyChangedEventArgs routed = e as RoutedPropertyChangedEventArgs;
            this.OnRoutedPropertyChanged(e.PropertyName, routed != null ? routed.OriginalSource : sender, routed != null ? routed.UserState : null);
        }
    }
}
