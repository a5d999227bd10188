/*
 * Drives the automatic image-import selection screen: choosing a folder starts a background worker
 * that lists the supported image files. When the worker completes, the list is published,
 * dimensions are detected again, a filename prefix and end indexes are derived, and a watcher is
 * attached that reloads the list when files are renamed. The Dimensions collection from the base
 * class is the central state: commands reorder or remove its entries. Any change to that
 * collection, to one of its dimensions, or to Prefix, Suffix or the channel settings raises
 * Preview, which rebuilds the pattern string on every read. Routed commands are registered once in
 * the constructor and dispatched through the command sink. The preview only matches the folder
 * after the load has run its steps in order: detecting dimensions, then finding the prefix, then
 * determining end indexes.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Input;
    using CyriTix;
    using Zenlelio.Micro.Processing.Import;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Processing.Controls;

    /// <summary>
    ///  The Class provides logic for the AutomaticImageSelection UI
    /// </summary>
    [DataContextEntry("ImportAutomaticImageSelectionViewModel")]
    public class ImportAutomaticImageSelectionViewModel : ImportImageSelectionViewModelBase, IImportAutomaticImageSelectionViewModel, ICommandSink
    {
        /// <summary>
        /// Entries are lowercase and include the leading dot because the static GetFiles compares
        /// them with FileInfo.Extension lowercased, so a file ending in ".TIF" matches ".tif".
        /// </summary>
        static readonly List<string> ListOfSupportedExtensions =
            new List<string>(new[] { ".jpg", ".jpeg", ".tif", ".tiff", ".bmp", ".gif", ".png", ".wdp" });

        private ImageFileInfo selectedFile;
        private DirectoryInfo directory;
        private ObservableCollection<ImageFileInfo> files;
        private AutomaticImageDimension selectedDimension;
        private string prefix;
        private string suffix;
        /// <summary>
        /// Stays null until UpdatePreview supplies names; CreatePreview checks for null and for an
        /// empty list before using them.
        /// </summary>
        private IList<string> channelNames;
        private bool useMultiChannelDefinition;
        private string emptyListText;
        /// <summary>
        /// Holds the predicate and action pairs registered in RegisterCommands; CanExecuteCommand
        /// and ExecuteCommand forward to it.
        /// </summary>
        private readonly CommandSink commandSink;
        private string directoryName;
        private FileListBgWorker currentFileWorker;
        private System.Threading.SynchronizationContext watcherContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportAutomaticImageSelectionViewModel"/> class.
        /// </summary>
        public ImportAutomaticImageSelectionViewModel()
        {
            // The sink must exist before RegisterCommands fills it, and subscribing to Dimensions
            // makes every add, remove, clear or move raise Preview.
            commandSink = new CommandSink();
            RegisterCommands();
            UseMultiChannelDefinition = false;
            Dimensions.CollectionChanged += DimensionsCollectionChanged;
        }

        private void DimensionsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Preview");
        }

        /// <summary>
        /// Method raises PropertyChangedEvent
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">PropertyChangedEventArgs</param>
        protected override void OnDimensionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs the base handling first, then refreshes Preview, because a change to any
            // dimension's character, start index or Enabled flag alters the pattern string.
            base.OnDimensionPropertyChanged(sender, e);
            OnPropertyChanged("Preview");
        }
                     
        private void RegisterCommands()
        {
            // Each command pairs a can-execute check with its action; the command parameter is
            // ignored in both.
            commandSink.RegisterCommand(SelectedDimensionDownCommand, param => CanMoveDimension,
                                         param => MoveDimensionDown());

            commandSink.RegisterCommand(SelectedDimensionUpCommand, param => CanMoveDimension,
                                        param => MoveDimensionUp());

            commandSink.RegisterCommand(RemoveDimensionCommand, param => CanRemoveDimension,
                                        param => RemoveDimension());

            commandSink.RegisterCommand(CheckConsistencyCommand, param => CanCheckConsistency,
                                        param => CheckConsistency());

            commandSink.RegisterCommand(ExtractPrefixCommand, param => CanExtractPrefix,
                                        param => ExtractPrefix());

            commandSink.RegisterCommand(ResetDimensionSettings, param => CanResetDimensionSettings,
                                        param => ExecuteResetDimensionSettings());

            commandSink.RegisterCommand(ReloadFilesCommand, param => CanReloadFiles,
                                                    param => ReloadFiles());
        }

        #region Properties

        /// <summary>
        /// Gets and sets the prefix for all filenames
        /// </summary>
        public string Prefix
        {
            get
            {
                return prefix;
            }
            set
            {
                // Preview and EmptyListText are raised together with Prefix, since the preview
                // string starts with the prefix.
                if (value != prefix)
                {
                    prefix = value;
                    OnPropertyChanged("Prefix");
                    OnPropertyChanged("Preview");
                    OnPropertyChanged("EmptyListText");
                }
            }    
        }

        /// <summary>
        /// Gets and sets the suffix for all filenames.
        /// </summary>
        public string Suffix
        {
            get 
            {
                return suffix;      
            }
            set
            {
                if(value != suffix)
                {
                    suffix = value;
                    OnPropertyChanged("Suffix");
                    OnPropertyChanged("Preview");
                }
            }
        }

        /// <summary>
        /// Specifies if the multi-channel-definition or the simple-channel-definition should be used.
        /// </summary>
        public bool UseMultiChannelDefinition
        {
            get
            {
                return useMultiChannelDefinition;
            }
            set
            {
                // There is no equality check here, so assigning the same value still raises
                // Preview; UpdatePreview relies on this to refresh after it stores new channel
                // names.
                useMultiChannelDefinition = value;
                OnPropertyChanged("UseMultiChannelDefinition");
                OnPropertyChanged("Preview");
            }
        }

        /// <summary>
        /// Gets or sets the DirectoryInfo
        /// </summary>
        public DirectoryInfo Directory
        {
            get 
            { 
                return directory; 
            }
            set
            {
                // This is a reference comparison, so a new DirectoryInfo for the same path counts
                // as a change; ExecuteResetDimensionSettings uses this to force a reload.
                if (value == directory) return;
                
                directory = value;
                if (Files != null)
                {
                    Files.Clear();
                }
                

                // The list and suffix are reset and the loading text is shown before the worker
                // starts; Files is replaced, not filled, when FileWorkerRunWorkerCompleted runs.
                Suffix = string.Empty;
                EmptyListText = Localizer.Instance.GetString("AutomaticImageSelectionControl_EmptyListTextLoadingFiles", @"Loading files ...");
                var fileListBgWorker = new FileListBgWorker(Dimensions);
                currentFileWorker = fileListBgWorker;
                fileListBgWorker.RunWorkerCompleted += FileWorkerRunWorkerCompleted;
                fileListBgWorker.ProgressChanged += FileWorkerProgressChanged;
                // The worker receives the DirectoryInfo as its argument and enumerates the folder
                // off the calling thread; progress and completion come back through the two
                // handlers attached above.
                fileListBgWorker.RunWorkerAsync(directory);
            }
        }

        public string DirectoryName
        {
            get
            {
                return directoryName;
            }
            set
            { 
                // A path that does not exist is ignored, so the property keeps its previous value
                // and no reload starts.
                if (value != directoryName && System.IO.Directory.Exists(value))
                {
                    directoryName = value;
                    Directory = new DirectoryInfo(directoryName);
                }        
            }
        }

        /// <summary>
        /// Gets the text to be shown if no files are found in the selected folder.
        /// </summary>
        public string EmptyListText
        {
            get
            {
                return emptyListText;
            }
            set
            {
                if(value != emptyListText)
                {
                    emptyListText = value;
                    OnPropertyChanged("EmptyListText");
                }
            }
        }

        /// <summary>
        /// Tries to determine the dimensions
        /// </summary>
        private void TryDetermineDimensions()
        {
            // With no files, the previous dimensions are left untouched.
            if (Files == null || Files.Count == 0) return;

            foreach (AutomaticImageDimension dimension in Dimensions)
            {
                // Handlers are detached before Clear so the discarded dimensions no longer raise
                // Preview; each new dimension gets the handler as it is added.
                dimension.PropertyChanged -= OnDimensionPropertyChanged;
            }

            Dimensions.Clear();
            
            // Detection works on the names in Files, checked against the base class's
            // PossibleDimensions.
            IList<AutomaticImageDimension> dims =
                AutomaticImageImporterUtilities.TryDetermineDimensions(Files, PossibleDimensions);

            foreach (var dimension in dims)
            {
                dimension.PropertyChanged += OnDimensionPropertyChanged;
                Dimensions.Add(dimension);
            }
        }

        /// <summary>
        /// Gets or sets the ObservableCollection with FileInfos 
        /// </summary>
        public ObservableCollection<ImageFileInfo> Files
        {
            get 
            { 
                return files; 
            }
            set
            {
                if(value != files)
                {
                    files = value;
                    OnPropertyChanged("Files");    
                }
            }
        }

        /// <summary>
        /// Updates the preview.
        /// </summary>
        /// <param name="channelNames">The channel names.</param>
        /// <param name="useChannelNamesAsIdentifiers">if set to <c>true</c> [use channel names as identifiers].</param>
        public void UpdatePreview(IList<string> channelNames, bool useChannelNamesAsIdentifiers)
        {
            // The names are stored first so that the Preview raised by the
            // UseMultiChannelDefinition setter already sees them.
            this.channelNames = channelNames;
            UseMultiChannelDefinition = useChannelNamesAsIdentifiers;
        }

        /// <summary>
        /// Gets / sets the SelectedDimension
        /// </summary>
        public AutomaticImageDimension SelectedDimension
        {
            get { return selectedDimension; }
            set
            {
                if (value != selectedDimension)
                {
                    selectedDimension = value;
                    OnPropertyChanged("SelectedDimension");  
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected data file
        /// </summary>
        public ImageFileInfo SelectedFile
        {
            get 
            {            
                return selectedFile;
            }
            
            set
            {
                if (value != selectedFile)
                {
                    selectedFile = value;
                    OnPropertyChanged("SelectedFile");        
                    OnPropertyChanged("IsFileSelected");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is file selected].
        /// </summary>
        public bool IsFileSelected
        {
            get { return SelectedFile != null; }
        }

        /// <summary>
        /// Gets the files selection preview including identified dimension characters and indexes
        /// </summary>
        public string Preview
        {
            get 
            { 
                return CreatePreview(); 
            }
        }

        #endregion

        #region IImageSelectionControlModel Members

        /// <summary>
        /// Resets the settings to default.
        /// </summary>
        public override void ResetToDefaults()
        {
            // Fields are set directly rather than through DirectoryName and Directory, so no
            // existence check or background reload is triggered; the three notifications are then
            // raised by hand.
            directoryName = string.Empty;
            if (Files != null) {
            Files.Clear();
        }
            directory = null;
            SetDirectoryWatcher();
            Prefix = string.Empty;
            Suffix = string.Empty;
            EmptyListText = string.Empty;
            OnPropertyChanged("DirectoryName");
            OnPropertyChanged("Files");
            OnPropertyChanged("Directory");
        }

        #endregion

        /// <summary>
        /// Updates the channel definition.
        /// </summary>
        private void UpdateChannelDefinition()
        {
            var dimensionsForChannel =
                Dimensions.Where(dimension => dimension.Dimension == ImageDimension.C);

            // In multi-channel mode, channel dimensions are disabled, so CreatePreview writes the
            // channel names instead of their character and index, or skips them when no names are
            // set.
            foreach (var dim in dimensionsForChannel)
            {
                dim.Enabled = !(UseMultiChannelDefinition);
            }        
        }

        /// <summary>
        /// Method generates string preview for auto import
        /// </summary>
        /// <returns>string</returns>
        private string CreatePreview()
        {
            // Reading Preview therefore also updates the Enabled flag of channel dimensions before
            // the string is built.
            UpdateChannelDefinition();
                             
            var previewObject = new StringBuilder(Prefix);

            // position counts the dimensions handled so far, and a "*" follows a dimension only
            // while position is below Dimensions.Count, so none follows the last. Example: prefix
            // "img_", dimensions Z (start 1), channel and T (start 0), names DAPI and GFP,
            // multi-channel on: "img_" + "Z1*" + "DAPI|GFP*" + "T0" gives "img_Z1*DAPI|GFP*T0".
            int position = 1;
            int separatorEnd = -1;
            foreach (AutomaticImageDimension dimension in Dimensions)
            {
                // The channel dimension is replaced by all channel names joined with "|", with no
                // separator after the last name.
                if (dimension.Dimension == ImageDimension.C && channelNames != null && channelNames.Count > 0 && UseMultiChannelDefinition)
                {
                    int channelNamePosition = 1;
                    foreach (string channel in channelNames)
                    {
                        previewObject.Append(channel);
                        if (channelNamePosition < channelNames.Count)
                        {
                            previewObject.Append("|");
                            channelNamePosition++;
                        }
                    }
                    if (position < Dimensions.Count)
                    {
                        previewObject.Append("*");
                        separatorEnd = previewObject.Length;
                        position++;
                    }
                }
                else if (!dimension.Enabled)
                {
                    position++;
                }
                else
                {
                    previewObject.Append(dimension.DimensionChar);
                    previewObject.Append(dimension.StartIndex.ToString());
                    if (position < Dimensions.Count)
                    {
                        previewObject.Append("*");
                        separatorEnd = previewObject.Length;
                        position++;
                    }
                }
            }

            if (separatorEnd == previewObject.Length)
            {
                previewObject.Length--;
            }

            // When multi-channel names are set but no channel dimension was detected, the names
            // are appended after the other dimensions; for example, dimensions Z1 and T0 with
            // names A and B give "Z1*T0*A|B" after the prefix.
            if (!Dimensions.Any(dim => dim.Dimension == ImageDimension.C) && channelNames != null && channelNames.Count > 0 && UseMultiChannelDefinition)
            {

                if (Dimensions.Count > 0)
                {
                    previewObject.Append("*");
                }
                int channelNamePosition = 1;
                foreach (string channel in channelNames)
                {
                    previewObject.Append(channel);
                    if (channelNamePosition < channelNames.Count)
                    {
                        previewObject.Append("|");
                        channelNamePosition++;
                    }
                }
            }

            // Suffix closes the pattern; the Directory setter and ReloadFiles reset it to empty
            // before each load.
            previewObject.Append(Suffix);
            return previewObject.ToString();
        }        

        #region Commands
        /// <summary>
        /// RoutedCommand which changes the position of the selected dimension and the its successor downwards
        /// </summary>
        public static RoutedCommand SelectedDimensionDownCommand = new RoutedCommand();

        /// <summary>
        /// RoutedCommand which changes the position of the selected dimension and the its predecessor upwards
        /// </summary>
        public static RoutedCommand SelectedDimensionUpCommand = new RoutedCommand();

        /// <summary>
        /// RoutedCommand which removes the SelectedDimension from the list Dimensions
        /// </summary>
        public static RoutedCommand RemoveDimensionCommand = new RoutedCommand();

        /// <summary>
        /// RoutedCommand which checks the data consistency
        /// </summary>
        public static RoutedCommand CheckConsistencyCommand = new RoutedCommand();

        /// <summary>
        /// RoutedCommand for extracting the prefix automatically
        /// </summary>
        public static RoutedCommand ExtractPrefixCommand = new RoutedCommand();

        /// <summary>
        /// RoutedCommand for resetting the dimension settings to default
        /// </summary>
        public static RoutedCommand ResetDimensionSettings = new RoutedCommand();

        /// <summary>
        /// RoutedCommand for reloading the files of the selected directory
        /// </summary>
        public static RoutedCommand ReloadFilesCommand = new RoutedCommand();

        private void MoveDimensionUp()
        {
            // Index 0 is already at the top, so nothing moves; the Move itself raises
            // CollectionChanged, which also refreshes Preview.
            if(SelectedDimension == null)return;

            int index = Dimensions.IndexOf(SelectedDimension);

            if(index > 0)
            {
                Dimensions.Move(index, index - 1);
                OnPropertyChanged("Preview");
            }
        }

        private void MoveDimensionDown()
        {
            if(SelectedDimension == null) return;

            int index = Dimensions.IndexOf(SelectedDimension);

            // The last entry cannot move further down.
            if(index < Dimensions.Count - 1)
            {
                Dimensions.Move(index, index + 1);
                OnPropertyChanged("Preview");
            }
            
        }

        /// <summary>
        /// Requires at least two dimensions, since a single entry has nowhere to move.
        /// </summary>
        private bool CanMoveDimension
        {
            get { return SelectedDimension != null && Dimensions.Count > 1; }
        }

        private bool CanRemoveDimension
        {
            get { return SelectedDimension != null; }
        }

        /// <summary>
        /// Only reached when SelectedDimension is set, because CanRemoveDimension guards the
        /// command.
        /// </summary>
        private void RemoveDimension()
        {
            int index = Dimensions.IndexOf(SelectedDimension);
            // The handler is detached before removal so the removed dimension no longer raises
            // Preview.
            SelectedDimension.PropertyChanged -= OnDimensionPropertyChanged;
            Dimensions.Remove(SelectedDimension);

            // Selection moves to the entry that took the removed one's index, or to the new last
            // entry when the last one was removed: removing index 2 of three leaves two items, so
            // index equals Count and index 1 is selected.
            if (Dimensions.Count > 0)
            {
                index = (index == Dimensions.Count) ? index - 1 : index;
                SelectedDimension = Dimensions[index];
            }            

            OnPropertyChanged("Preview");
            OnDimensionsChanged();
        }

        private void CheckConsistency()
        {
            OnCheckConsistencyRequested();
        }

        private bool CanExtractPrefix
        {
            get { return SelectedFile != null; }
        }

        /// <summary>
        /// Extracts the prefix from the selected file.
        /// </summary>
        private void ExtractPrefix()
        {
            string result;
            // The extension is removed with Replace, which drops every occurrence of that text in
            // the name, so "cell_Z1.tif" becomes "cell_Z1"; Prefix takes the out value whether or
            // not TryGetPrefix reports success.
            AutomaticImageImporterUtilities.TryGetPrefix(SelectedFile.File.Name.Replace(SelectedFile.File.Extension, string.Empty),Dimensions, out result);

            Prefix = result;
        }

       
        /// <summary>
        /// Gets a value indicating whether this instance can check consistency.
        /// </summary>
        protected bool CanCheckConsistency
        {
            // Consistency checking needs at least one listed file.
            get { return Files != null && Files.Count > 0; }
        }

        private void ExecuteResetDimensionSettings()
        {
            // A new DirectoryInfo instance always passes the Directory setter's reference check,
            // so the folder is reloaded and dimensions are detected again from scratch.
            Directory = new DirectoryInfo(DirectoryName);
        }

        protected bool CanResetDimensionSettings
        {
            get { return !string.IsNullOrEmpty(DirectoryName) && System.IO.Directory.Exists(DirectoryName); }
        }

        /// <summary>
        /// Repeats the Directory setter's loading steps for the current directory field without
        /// changing it.
        /// </summary>
        private void ReloadFiles()
    {
        if (Files != null)
        {
            Files.Clear();
        }
        Suffix = string.Empty;
        EmptyListText = Localizer.Instance.GetString("AutomaticImageSelectionControl_EmptyListTextLoadingFiles", @"Loading files ...");
        var fileListBgWorker = new FileListBgWorker(Dimensions);
        currentFileWorker = fileListBgWorker;
        fileListBgWorker.RunWorkerCompleted += FileWorkerRunWorkerCompleted;
        fileListBgWorker.ProgressChanged += FileWorkerProgressChanged;
        fileListBgWorker.RunWorkerAsync(directory);
    }
        private bool CanReloadFiles
        {
            // Checks the directoryName field, so a Directory assigned without going through
            // DirectoryName cannot be reloaded by this command.
            get { return Directory != null && System.IO.Directory.Exists(directoryName); }
        }

        #endregion


        /// <summary>
        /// Synchronous listing used when a rename is seen. Prefix is cleared first and then set
        /// from the first file whose name yields a prefix, so it stays null if none does;
        /// dimensions and end indexes are not recomputed here.
        /// </summary>
        private ObservableCollection<ImageFileInfo> GetFiles(DirectoryInfo directoryInfo)
        {
            var filesResult = new ObservableCollection<ImageFileInfo>();
            bool firstTry = false;
            Prefix = null;
            string result;
            foreach (var file in GetFiles(directoryInfo, ListOfSupportedExtensions))
            {
                filesResult.Add(new ImageFileInfo(file));
                // firstTry becomes true after the first success, so later files are not examined
                // for a prefix.
                if (!firstTry && AutomaticImageImporterUtilities.TryGetPrefix(file.Name.Replace(file.Extension, string.Empty), Dimensions, out result))
                {
                    Prefix = result;
                    firstTry = true;
                }
            }
            return filesResult;
        }

        private static IEnumerable<FileInfo> GetFiles(DirectoryInfo info, IList<string> searchPattern)
        {
            // Lists only the top level of the folder, lazily, and compares the lowercased
            // extension against the list.
            return info.EnumerateFiles().Where(f => searchPattern.Contains(f.Extension.ToLowerInvariant()));
        }
       

        
        /// <summary>
        /// Watcher for the directory
        /// </summary>
        private FileSystemWatcher watcher;
        
        /// <summary>
        /// Sets the filewatcher so the file list can be updated automatically on changes.
        /// </summary>
        private void SetDirectoryWatcher()
        {
            // The previous watcher is unsubscribed and stopped before it is dropped, so renames in
            // an old folder no longer reload the list.
            if (watcher != null)
            {
                watcher.Renamed -= OnFileRenamed;
                watcher.EnableRaisingEvents = false;
                watcher = null;
            }

            if (Directory != null && Directory.Exists)
            {
                // Only file-name changes in the folder itself are watched, and only the Renamed
                // event is handled, so created or deleted files do not refresh the list.
                watcher = new FileSystemWatcher(Directory.FullName)
                {
                    NotifyFilter = NotifyFilters.FileName,
                    IncludeSubdirectories = false
                };
                watcherContext = System.Threading.SynchronizationContext.Current;
                watcher.Renamed += OnFileRenamed;
                watcher.EnableRaisingEvents = true;
            }
        }

        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            // Lists Directory again when the watcher reports a rename and replaces Files, which
            // raises the Files notification.
            var context = watcherContext;
            if (context == null)
            {
                ReloadAfterRename();
                return;
            }
            context.Post(state => ReloadAfterRename(), null);
        }

        private void ReloadAfterRename()
        {
            if (Directory == null) return;
            Files = GetFiles(Directory);
        }

        private void FileWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Shows text such as "Loading files ... 25%". BackgroundWorker raises ProgressChanged
            // on the thread that started it when that thread has a synchronization context, as the
            // WPF dispatcher thread does.
            string text = Localizer.Instance.GetString("AutomaticImageSelectionControl_EmptyListTextLoadingFiles", @"Loading files ...");
            EmptyListText = text + " " + e.ProgressPercentage + "%";
        }

        private void FileWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var bgWorker = sender as BackgroundWorker;
            if (bgWorker != null)
            {
                // Handlers are detached because every load creates a new worker and attaches them
                // again.
                bgWorker.RunWorkerCompleted -= FileWorkerRunWorkerCompleted;
                bgWorker.ProgressChanged -= FileWorkerProgressChanged;
            }
            if (sender != currentFileWorker) return;

            // A failed listing shows its error instead of reading e.Result, which would rethrow it.
            if (e.Error != null)
            {
                EmptyListText = e.Error.Message;
                return;
            }

            Files = (ObservableCollection<ImageFileInfo>) e.Result;
            // Order matters: dimensions are detected first, then the prefix is taken from the
            // first file using those dimensions, and DetermineEndIndexes needs both the files and
            // that prefix.
            TryDetermineDimensions();
            if (Files.Count > 0)
            {
                var info = Files[0].File;
                string result;
                if (AutomaticImageImporterUtilities.TryGetPrefix(info.Name.Replace(info.Extension, string.Empty), Dimensions, out result))
                {
                    Prefix = result;
                }
            }
            AutomaticImageImporterUtilities.DetermineEndIndexes(Files, Prefix, Dimensions);
            OnPropertyChanged("Preview");
            OnDimensionsChanged();
            // The watcher is attached only after a load completes, for the directory that is now
            // current.
            SetDirectoryWatcher();
            // When files are present, EmptyListText keeps the last progress text.
            if (Files != null && Files.Count == 0)
            {
                EmptyListText = Localizer.Instance.GetString("AutomaticImageSelectionControl_EmptyListTextNoFilesFound", @"No files found!"); 
            }
        }

       

        /// <summary>
        /// Builds the file list on a worker thread and hands it back as an ObservableCollection
        /// through e.Result.
        /// </summary>
        internal class FileListBgWorker : BackgroundWorker
        {
            private readonly ObservableCollection<AutomaticImageDimension> dimensions;

            internal FileListBgWorker(ObservableCollection<AutomaticImageDimension> dimensions)
            {
                WorkerReportsProgress = true;
                this.dimensions = dimensions;
            }

            protected override void OnDoWork(DoWorkEventArgs e)
            {
                // The argument is the DirectoryInfo passed to RunWorkerAsync.
                e.Result = GetFiles(e.Argument as DirectoryInfo);
            }

            private ObservableCollection<ImageFileInfo> GetFiles(DirectoryInfo directoryInfo)
            {
                var filesResult = new ObservableCollection<ImageFileInfo>();
                var files = ImportAutomaticImageSelectionViewModel.GetFiles(directoryInfo, ListOfSupportedExtensions);
                // step is each file's share of 100, and progress is reported before step is added,
                // so four files report 0, 25, 50 and 75. The clamp keeps rounding from exceeding
                // 100, and with no files the loop never uses the infinite step.
                double step = 100.0/files.Count();
                double progress = 0.0;
                foreach (var file in files)
                {
                    filesResult.Add(new ImageFileInfo(file));
                    ReportProgress(progress <= 100 ? (int)progress : 100);
                    progress += step;
                }
                return filesResult;
            }
        }

        #region ICommandSink Members
        /// <summary>
        /// Both members forward to the command sink, which sets handled.
        /// </summary>
        public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            return commandSink.CanExecuteCommand(command, parameter, out handled);
        }

        public void ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            commandSink.ExecuteCommand(command, parameter, out handled);
        }

        #endregion
    }
}
