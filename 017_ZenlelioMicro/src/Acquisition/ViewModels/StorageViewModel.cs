/*
 * Binds the storage settings of an imaging experiment to a settings screen: nearly every property
 * reads and writes HardwareExperiment.AutoSaveData directly, so the view model keeps little state
 * beyond a cached FullName and an ordered dimension list. Changing the auto-save switch, folder,
 * base name or dated-subfolder flag clears the cached full name. It is rebuilt on the next read
 * with a date subfolder and a numeric suffix that avoids existing files. The per-dimension
 * subfolder choices live in the model as one string, parsed into selectable items at construction
 * and written back whole after every tick or move. Changes raised by the model are forwarded as
 * property notifications.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;

    using Microsoft.Win32;

    using Zenlelio.Micro.Win32;
    using Zenlelio.Micro.Acquisition.Processing;

    using CyriTix;

    /// <summary>
    /// Each setter writes straight into HardwareExperiment.AutoSaveData rather than a local copy,
    /// so the model is the single source of truth and reads after a change always see the new
    /// value.
    /// </summary>
    public class StorageViewModel : SetupViewModelBase
    {
        private RelayCommand moveDimensionUpCommand;
        private RelayCommand moveDimensionDownCommand;

        /// <summary>
        /// Maps each export file type to its display label; it is filled once in
        /// InitializeStorageViewModel2 and exposed through FileFormats.
        /// </summary>
        private Dictionary<SingleFileSinkParameters.FileType, string> fileFormats;

        /// <summary>
        /// Ordered list of all five dimensions with a selected flag each; the order here is the
        /// order written to the model, and it always holds every dimension once after
        /// InitializeSubDirSelectFromModel.
        /// </summary>
        private ObservableCollection<DimensionSubDirectorySelect> dimensionSubDirSelect;

        /// <summary>
        /// Position in DimensionSubDirectorySelectCollection that the move commands act on;
        /// CanMoveDimensionUp and CanMoveDimensionDown test it against the collection bounds.
        /// </summary>
        private int dimensionSubDirectorySelectedIndex;

        /// <summary>
        /// One row of the dimension list: a fixed dimension plus a selectable flag that raises
        /// PropertyChanged, which the owning view model listens to so every tick updates the model
        /// string.
        /// </summary>
        public class DimensionSubDirectorySelect : INotifyPropertyChanged
        {
            private readonly ImageDimension imgDim;
            private bool isSelected;

            /// <summary>
            /// Leaves the item unselected; the view model itself always uses the two-argument
            /// constructor.
            /// </summary>
            public DimensionSubDirectorySelect(ImageDimension dim)
            {
                imgDim = dim;
            }

            public DimensionSubDirectorySelect(ImageDimension dim, bool isSelected)
            {
                imgDim = dim;
                this.isSelected = isSelected;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public ImageDimension ImageDimension
            {
                get { return imgDim; }
            }

            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }

            /// <summary>
            /// Gives the row its label: channel, Z-stack and time labels come from the Localizer
            /// with an English fallback, scene and block are fixed English text, and any other
            /// value falls back to the enum name.
            /// </summary>
            public override string ToString()
            {
                switch (imgDim)
                {
                    case ImageDimension.C:
                        return Localizer.Instance.GetString("Processing.MovieExport_SeqOrderDimC", "Channels");
                    case ImageDimension.Z:
                        return Localizer.Instance.GetString("Processing.MovieExport_SeqOrderDimZ", "Z-Stack");
                    case ImageDimension.T:
                        return Localizer.Instance.GetString("Processing.MovieExport_SeqOrderDimT", "Timelapse");
                    case ImageDimension.S:
                        return "Scenes";
                    case ImageDimension.B:
                        return "Blocks";
                    default:
                        return imgDim.ToString();
                }
            }

            private void OnPropertyChanged(string propertyName)
            {
                // The delegate is copied to a local first, so an unsubscribe between the null
                // check and the call cannot make the call fail.
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// Must run before anything reads the commands, FileFormats or
        /// DimensionSubDirectorySelectCollection, since all three stay null until it has executed.
        /// </summary>
        private void InitializeStorageViewModel2()
        {
            // The can-execute delegates are re-evaluated against the current selected index each
            // time the command is queried, so no explicit state is kept for enabling the buttons.
            moveDimensionUpCommand = new RelayCommand(
                delegate { MoveDimensionUp(); },
                delegate { return CanMoveDimensionUp(); });

            moveDimensionDownCommand = new RelayCommand(
                delegate { MoveDimensionDown(); },
                delegate { return CanMoveDimensionDown(); });

            fileFormats = new Dictionary<SingleFileSinkParameters.FileType, string>
                              {
                                 { SingleFileSinkParameters.FileType.JPG,   "JPEG" },
                                 { SingleFileSinkParameters.FileType.BMP, "BMP" },
                                 { SingleFileSinkParameters.FileType.TIFF,   "TIFF" },
                                 { SingleFileSinkParameters.FileType.PNG,    "PNG" },
                                 { SingleFileSinkParameters.FileType.JPGXR, "JPEG-XR" }
                              };

            // Reads HardwareExperiment.AutoSaveData right away, so the experiment must already be
            // reachable when the constructor calls this.
            InitializeSubDirSelectFromModel();
        }

        public ICommand MoveDimensionUpCommand
        {
            get { return moveDimensionUpCommand; }
        }

        public ICommand MoveDimensionDownCommand
        {
            get { return moveDimensionDownCommand; }
        }

        public ObservableCollection<DimensionSubDirectorySelect> DimensionSubDirectorySelectCollection
        {
            get { return dimensionSubDirSelect; }
        }

        /// <summary>
        /// Setting this only stores the number; nothing is moved until a move command runs.
        /// </summary>
        public int DimensionSubDirectorySelectedIndex
        {
            get { return dimensionSubDirectorySelectedIndex; }
            set
            {
                dimensionSubDirectorySelectedIndex = value;
            }
        }

        public string DestinationFolderSingleFileSave
        {
            get
            {
                // The getter has a side effect: when the model folder is null it first writes the
                // default folder into the model, so the returned value is never null here and
                // later reads see the same default.
                EnsureDestinationFolderDefault();

                return HardwareExperiment.AutoSaveData.SingleFileSaveDestinationFolder ?? string.Empty;
            }
            set
            {
                HardwareExperiment.AutoSaveData.SingleFileSaveDestinationFolder = value;
                OnPropertyChanged("DestinationFolderSingleFileSave");
            }
        }

        public bool IsSingleFileSaveEnabled
        {
            get { return HardwareExperiment.AutoSaveData.EnableSingleFileSave; }
            set
            {
                HardwareExperiment.AutoSaveData.EnableSingleFileSave = value;
                OnPropertyChanged("IsSingleFileSaveEnabled");
            }
        }

        /// <summary>
        /// Exposed as the non-generic IDictionary; keys are the FileType values FileFormat accepts
        /// and values are the labels.
        /// </summary>
        public IDictionary FileFormats
        {
            get { return fileFormats; }
        }

        /// <summary>
        /// The model keeps the format as a string, so both directions go through
        /// SingleFileSinkParameters' conversions.
        /// </summary>
        public SingleFileSinkParameters.FileType FileFormat
        {
            get { return FileFormatFromString(HardwareExperiment.AutoSaveData.SingleFileSaveFormat); }
            set
            {
                HardwareExperiment.AutoSaveData.SingleFileSaveFormat = StringFromFileFormat(value);
                OnPropertyChanged("FileFormat");
            }
        }

        /// <summary>
        /// Rebuilds the list from the model string, keeping its stored order and flags, then
        /// appends any missing dimension unselected in the fixed order channel, time, Z-plane,
        /// block, scene. For example, a model string naming only time as selected gives time
        /// (selected), channel, Z-plane, block, scene. Building the list does not write the model;
        /// only later ticks or moves do.
        /// </summary>
        private void InitializeSubDirSelectFromModel()
        {
            dimensionSubDirSelect = new ObservableCollection<DimensionSubDirectorySelect>();

            string modelString = HardwareExperiment.AutoSaveData.DimensionsForSeparateFolders;
            if (!string.IsNullOrWhiteSpace(modelString))
            {
                var selectedDims = HardwareExperimentAutoSaveData.SeparateFoldersForDimensionsStringToEnumeration(modelString);
                foreach (var selectedDim in selectedDims)
                {
                    // Item1 of each parsed tuple is the selected flag and Item2 the dimension,
                    // matching the tuple built in UpdateSeparateFoldersForDimensionsInModel.
                    dimensionSubDirSelect.Add(CreateNewDimensionSubDirectorySelectItem(selectedDim.Item2, selectedDim.Item1));
                }
            }

            if (dimensionSubDirSelect.FirstOrDefault(e => e.ImageDimension == ImageDimension.C) == null)
            {
                dimensionSubDirSelect.Add(CreateNewDimensionSubDirectorySelectItem(ImageDimension.C));
            }

            if (dimensionSubDirSelect.FirstOrDefault(e => e.ImageDimension == ImageDimension.T) == null)
            {
                dimensionSubDirSelect.Add(CreateNewDimensionSubDirectorySelectItem(ImageDimension.T));
            }

            if (dimensionSubDirSelect.FirstOrDefault(e => e.ImageDimension == ImageDimension.Z) == null)
            {
                dimensionSubDirSelect.Add(CreateNewDimensionSubDirectorySelectItem(ImageDimension.Z));
            }

            if (dimensionSubDirSelect.FirstOrDefault(e => e.ImageDimension == ImageDimension.B) == null)
            {
                dimensionSubDirSelect.Add(CreateNewDimensionSubDirectorySelectItem(ImageDimension.B));
            }

            if (dimensionSubDirSelect.FirstOrDefault(e => e.ImageDimension == ImageDimension.S) == null)
            {
                dimensionSubDirSelect.Add(CreateNewDimensionSubDirectorySelectItem(ImageDimension.S));
            }
        }

        private DimensionSubDirectorySelect CreateNewDimensionSubDirectorySelectItem(ImageDimension dim)
        {
            return CreateNewDimensionSubDirectorySelectItem(dim, false);
        }

        /// <summary>
        /// Every item gets a handler here, so a change to IsSelected on any row rewrites the whole
        /// model string.
        /// </summary>
        private DimensionSubDirectorySelect CreateNewDimensionSubDirectorySelectItem(ImageDimension dim, bool isSelected)
        {
            var retVal = new DimensionSubDirectorySelect(dim, isSelected);
            retVal.PropertyChanged += (sender, args) => OnDimensionSelectionHasChanged();
            return retVal;
        }

        private void OnDimensionSelectionHasChanged()
        {
            UpdateSeparateFoldersForDimensionsInModel();
        }

        private bool CanMoveDimensionUp()
        {
            // True only from the second row on, so the first row never moves up.
            if (DimensionSubDirectorySelectedIndex > 0) return true;
            return false;
        }

        private bool CanMoveDimensionDown()
        {
            // With five rows, index 4 gives 4 + 1 >= 5 and the last row cannot move down; index 3
            // can.
            if (DimensionSubDirectorySelectedIndex < 0 || DimensionSubDirectorySelectedIndex + 1 >= DimensionSubDirectorySelectCollection.Count) return false;
            return true;
        }

        private void MoveDimensionUp()
        {
            if (!CanMoveDimensionUp()) return;

            // move one position up in the collection
            var originalIndex = DimensionSubDirectorySelectedIndex;
            // ObservableCollection.Move keeps the same item objects and notifies the list of the
            // new position; reordering raises no IsSelected change, so the model has to be written
            // explicitly on the next line.
            DimensionSubDirectorySelectCollection.Move(originalIndex, originalIndex - 1);
            UpdateSeparateFoldersForDimensionsInModel();
        }

        private void MoveDimensionDown()
        {
            if (!CanMoveDimensionDown()) return;

            // move one position down in the collection
            var originalIndex = DimensionSubDirectorySelectedIndex;
            DimensionSubDirectorySelectCollection.Move(originalIndex, originalIndex + 1);
            UpdateSeparateFoldersForDimensionsInModel();
        }

        /// <summary>
        /// Writes the current order and flags of all rows, selected or not, as one string into the
        /// model, so the stored order always matches the list order.
        /// </summary>
        private void UpdateSeparateFoldersForDimensionsInModel()
        {
            var newDimOrder =
                DimensionSubDirectorySelectCollection.Select(x => new Tuple<bool, ImageDimension>(x.IsSelected, x.ImageDimension));
            var newValue = HardwareExperimentAutoSaveData.EnumerationToSeparateFoldersForDimensionsString(newDimOrder);
            HardwareExperiment.AutoSaveData.DimensionsForSeparateFolders = newValue;
        }


        private static SingleFileSinkParameters.FileType FileFormatFromString(string str)
        {
            return SingleFileSinkParameters.FileFormatFromString(str);
        }

        private static string StringFromFileFormat(SingleFileSinkParameters.FileType fileType)
        {
            return SingleFileSinkParameters.StringFromFileFormat(fileType);
        }

        /// <summary>
        /// Only a null folder is replaced; an empty string is kept as it is.
        /// </summary>
        private void EnsureDestinationFolderDefault()
        {
            if (HardwareExperiment.AutoSaveData.SingleFileSaveDestinationFolder == null)
            {
                HardwareExperiment.AutoSaveData.SingleFileSaveDestinationFolder =
                    HardwareExperimentAutoSaveData.
                        GetDefaultDirectoryForSingleFileSaveDestinationFolder();
            }
        }

        #region Original

        #region Methods

        #region Initialization

        /// <summary>
        /// The browse command is created before InitializeStorageViewModel2, which builds the
        /// remaining commands and the dimension list from the model.
        /// </summary>
        public StorageViewModel(TransactedExperimentViewModel owner)
        {
            OwnerViewModel = owner;
            IsActivated = true;

            BrowseForFolderCommand = new RelayCommand(t => BrowseForFolder());

            InitializeStorageViewModel2();
        }

        #endregion

        #region Commands

        public RelayCommand BrowseForFolderCommand { get; set; }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether auto save is enabled.
        /// </summary>
        public bool IsAutoSaveEnabled
        {
            // Reads the model flag directly, so it follows changes made elsewhere as soon as they
            // are reported.
            get
            {
                return HardwareExperiment.AutoSaveData.IsActivated;
            }
            set
            {
                // The write and the FullName refresh only happen when the value really differs, so
                // rebinding the same value causes no extra notification.
                if (value != HardwareExperiment.AutoSaveData.IsActivated)
                {
                    HardwareExperiment.AutoSaveData.IsActivated = value;
                    UpdateFullName();
                }
            }
        }
        /// <summary>
        /// Gets or sets the destination folder.
        /// </summary>
        public string StorageFolder
        {
            get
            {
                return HardwareExperiment.AutoSaveData.StorageFolder;
            }
            set
            {
                // Changing the folder invalidates the cached full name, since the date subfolder
                // and the uniqueness check depend on it.
                if (value != HardwareExperiment.AutoSaveData.StorageFolder)
                {
                    HardwareExperiment.AutoSaveData.StorageFolder = value;
                    UpdateFullName();
                }
            }
        }

        /// <summary>
        /// Gets or sets the base name.
        /// </summary>
        public string Name
        {
            get
            {
                return HardwareExperiment.AutoSaveData.Name;
            }
            set
            {
                // A new base name also clears the cached full name, so the next read picks a new
                // unique file name.
                if (value != HardwareExperiment.AutoSaveData.Name)
                {
                    HardwareExperiment.AutoSaveData.Name = value;
                    UpdateFullName();
                }
            }
        }

        public bool IsAutoSubFolder
        {
            get
            {
                return HardwareExperiment.AutoSaveData.IsAutoSubFolder;
            }
            set
            {
                // Toggling the dated subfolder changes the target folder, so the full name is
                // rebuilt on the next read.
                if (value != HardwareExperiment.AutoSaveData.IsAutoSubFolder)
                {
                    HardwareExperiment.AutoSaveData.IsAutoSubFolder = value;
                    UpdateFullName();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether images should be closed when acquisition is completed.
        /// </summary>
        public bool IsClosedOnCompletion
        {
            get
            {
                return HardwareExperiment.AutoSaveData.IsClosedOnCompletion;
            }
            // Written without comparison or refresh, since this flag plays no part in FullName.
            set
            {
                HardwareExperiment.AutoSaveData.IsClosedOnCompletion = value;
            }
        }

        /// <summary>
        /// Gets the full name consisting of storage folder, current subfolder, and file name.
        /// </summary>
        public string FullName
        {
            // Built lazily; when StorageFolder is empty MakeFullName leaves the cache null, so
            // this returns null and every later read tries again.
            get
            {
                if (fullName == null)
                {
                    MakeFullName();
                }

                return fullName;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Static counterpart of the folder part of MakeFullName for callers holding only an
        /// experiment. With auto save off it ignores the stored folder and returns the default save
        /// path; with dated subfolders off it returns the stored folder unfiltered. The date part
        /// pads month and day to two digits, so month 3 is written 03.
        /// </summary>
        public static string GetCurrentDirectoryPath(HardwareExperiment experiment)
        {
            if (experiment.AutoSaveData.IsActivated)
            {
                if (experiment.AutoSaveData.IsAutoSubFolder)
                {
                    DateTime tNow = DateTime.Now;
                    string sDate = string.Format("{0}-{1:D2}-{2:D2}", tNow.Year, tNow.Month, tNow.Day);
                    return Path.Combine(MakeValidPath(experiment.AutoSaveData.StorageFolder), sDate);
                }
                else
                {
                    return experiment.AutoSaveData.StorageFolder;
                }
            }
            else
            {
                return GetDefaultSaveDirectoryPath();
            }
        }

        /// <summary>
        /// Gets a default directory for saving.
        /// </summary>
        public static string GetDefaultSaveDirectoryPath()
        {
            // One option picks which of two option keys holds the path; if the chosen path does
            // not exist, including when it is empty, the user's Documents folder is used instead.
            string path = null;

            if (Options.Instance.GetValue("IsSavePathStandardWindowsFolder", true))
            {
                path = Options.Instance.GetValue("ImagePath", string.Empty);
            }
            else
            {
                path = Options.Instance.GetValue("SavingPath", string.Empty);
            }

            if (!Directory.Exists(path))
            {
                path = Zenlelio.Micro.ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.MyDocuments);
            }

            return path;
        }

        /// <summary>
        /// Only clears the cache and notifies; the actual name is computed on the next FullName
        /// read, so the date and the file-existence check reflect that moment.
        /// </summary>
        internal void UpdateFullName()
        {
            fullName = null;
            OnPropertyChanged("FullName");
        }

        /// <summary>
        /// Raises notifications for every property backed by the new experiment's auto-save data,
        /// then fills in missing defaults.
        /// </summary>
        protected override void OnHardwareExperimentChanged()
        {
            if (HardwareExperiment != null)
            {
                OnPropertyChanged("IsAutoSaveEnabled");
                OnPropertyChanged("StorageFolder");
                OnPropertyChanged("Name");
                OnPropertyChanged("IsAutoSubFolder");
                OnPropertyChanged("IsClosedOnCompletion");
                OnPropertyChanged("AdditionalFilesFormat");

                EnsureDefaults();
            }
        }

        /// <summary>
        /// Only reacts to changes whose original source is the auto-save data. The model's
        /// IsActivated maps to the differently named IsAutoSaveEnabled, so turning auto save on can
        /// first fill in folder and name defaults. Every other name is forwarded unchanged.
        /// </summary>
        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var reArgs = e as RoutedPropertyChangedEventArgs;
            if (reArgs != null && reArgs.OriginalSource is HardwareExperimentAutoSaveData)
            {
                if (reArgs.PropertyName == "IsActivated")
                {
                    EnsureDefaults();

                    OnPropertyChanged("IsAutoSaveEnabled");
                }
                else
                {
                    OnPropertyChanged(reArgs.PropertyName);
                }
            }
        }

        private static string MakeValidPath(string path)
        {
            return Strip(path, System.IO.Path.GetInvalidPathChars());
        }

        private static string MakeValidFileName(string name)
        {
            return Strip(name, System.IO.Path.GetInvalidFileNameChars());
        }

        /// <summary>
        /// Removes every occurrence of each listed character; for example, with the invalid file
        /// name characters, "a:b" becomes "ab".
        /// </summary>
        private static string Strip(string name, char[] chars)
        {
            foreach (var c in chars)
            {
                if (name.IndexOf(c) >= 0)
                {
                    name = name.Replace(c.ToString(), string.Empty);
                }
            }

            return name;
        }

        private void EnsureDefaults()
        {
            // Defaults are only filled in while auto save is on, so a switched-off setup keeps
            // empty fields.
            if (HardwareExperiment == null || !IsAutoSaveEnabled)
            {
                return;
            }

            // The default writes go through the property setters and are bracketed by
            // DeactivateExperimentModification and ActivateExperimentModification with the same
            // key.
            DeactivateExperimentModification("StorageViewModel.EnsureStorageFolder");
            if (string.IsNullOrEmpty(StorageFolder))
            {
                StorageFolder = GetDefaultSaveDirectoryPath();
            }

            if (string.IsNullOrEmpty(Name))
            {
                Name = "New";
            }
            UpdateFullName();
            ActivateExperimentModification("StorageViewModel.EnsureStorageFolder");
        }

        /// <summary>
        /// StorageFolder is only replaced when the dialog returns true, and its setter then
        /// refreshes FullName.
        /// </summary>
        private void BrowseForFolder()
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.SelectedPath = StorageFolder;
            if (dlg.ShowDialog().Value)
            {
                StorageFolder = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Combines folder, optional date subfolder, cleaned base name and extension, then appends
        /// -02, -03 and so on until no file with that path exists. If "New" plus the extension
        /// exists, the next try is "New-02", then "New-03". The suffix is always built from the
        /// unsuffixed name, so it never grows to "New-02-03".
        /// </summary>
        private void MakeFullName()
        {
            if (string.IsNullOrEmpty(StorageFolder))
            {
                return;
            }

            string subFolder = string.Empty;
            if (IsAutoSubFolder)
            {
                DateTime tNow = DateTime.Now;
                subFolder = string.Format("{0}-{1:D2}-{2:D2}", tNow.Year, tNow.Month, tNow.Day);
            }
            else
            {
                subFolder = string.Empty;
            }

            string folder = Path.Combine(MakeValidPath(StorageFolder), subFolder);

            // A null name becomes "New", and a name made only of invalid characters ends up empty
            // and becomes "Untitled".
            string name = MakeValidFileName(Name ?? "New");
            if (string.IsNullOrEmpty(name))
            {
                name = "Untitled";
            }

            int counter = 2;
            var fileName = Path.Combine(folder, name) + extension;
            string temp = fileName;
            while (System.IO.File.Exists(temp))
            {
                string dir = Path.GetDirectoryName(fileName);
                string file = Path.GetFileNameWithoutExtension(fileName);
                file = string.Format("{0}-{1:00}", file, counter);
                temp = Path.Combine(dir, file) + extension;
                counter++;
            }

            // The folder part was only filtered with the invalid path characters, which do not
            // include '*', so it is removed here from the whole path.
            this.fullName = Strip(temp, new[] { '*' });
        }

        #endregion

        #region Fields

        /// <summary>
        /// Appended to every generated file name, including the numbered variants.
        /// </summary>
        private string extension = ".czi";

        private string fullName;
    #endregion

        #endregion
    }

    /// <summary>
    /// Forwards command can-execute and execute queries to its own CommandSink instance; the
    /// handled output reports whatever the sink returns.
    /// </summary>
    public class StorageViewModel2
    {
        /// <summary>
        /// Gets the command sink.
        /// </summary>
        protected Zenlelio.Micro.Processing.Controls.CommandSink CommandSink
        {
            get { return commandSink; }
        }

        public bool CanExecuteCommand(
            ICommand command,
            object parameter,
            out bool handled)
        {
            return commandSink.CanExecuteCommand(command, parameter, out handled);
        }

        public void ExecuteCommand(
            ICommand command,
            object parameter,
            out bool handled)
        {
            commandSink.ExecuteCommand(command, parameter, out handled);
        }

        /// <summary>
        /// Created together with the object and never replaced, so every call goes to the same
        /// sink.
        /// </summary>
        private readonly Zenlelio.Micro.Processing.Controls.CommandSink commandSink =
            new Zenlelio.Micro.Processing.Controls.CommandSink();
    }
}
