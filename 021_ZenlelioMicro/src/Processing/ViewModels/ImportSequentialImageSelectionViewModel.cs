/*
 * Lets the user pick the source of an image import: either a folder whose files are listed as a
 * sequence, or a single multipage image file, and choosing one clears the other. Setting
 * DirectoryName creates a DirectoryInfo. That clears any multipage selection, lists the folder's
 * files on a BackgroundWorker and installs a FileSystemWatcher that lists the folder again when a
 * file is renamed. Setting MultiPageImageFileName to an existing file instead empties the file
 * list and the directory name. Routed commands registered in a CommandSink reorder or remove the
 * dimensions kept by the base class, reload the listing and raise a consistency check request.
 * Prefix and Suffix form the Preview pattern.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;

namespace Zenlelio.Micro.Processing.ViewModels
{
    using Zenlelio.Micro.Reflection;

	using Zenlelio.Micro.Processing.Import;
	using Zenlelio.Micro.Processing.ViewModels;
	using Zenlelio.Micro.Processing.Controls;

    /// <summary>
    /// View model for the image selection for sequential images
    /// </summary>
    [DataContextEntry("ImportSequentialImageSelectionViewModel")]	
    public class ImportSequentialImageSelectionViewModel : ImportImageSelectionViewModelBase, ICommandSink, IImportSequentialImageSelectionViewModel
    {
        #region data and definitions

        #region private data

        /// <summary>
        /// List of files
        /// </summary>
        private ObservableCollection<ImageFileInfo> files;

        /// <summary>
        /// Resulting directory
        /// </summary>
        private DirectoryInfo directory;

        /// <summary>
        /// Current selected automatic image dimension
        /// </summary>
        private AutomaticImageDimension selectedDimension;

        /// <summary>
        /// File system watcher
        /// </summary>
        private FileSystemWatcher watcher;

        /// <summary>
        /// Worker of the latest folder listing
        /// </summary>
        private FileListBgWorker fileWorker;

        /// <summary>
        /// Prefix
        /// </summary>
        private string prefix;

        /// <summary>
        /// Suffix
        /// </summary>
        private string suffix;

        /// <summary>
        /// Current selected file of the file list
        /// </summary>
        private ImageFileInfo selectedFile;
        
        /// <summary>
        /// Checks whether the image selection contains a multipage image
        /// </summary>
        private bool isMultiPageImage;

        /// <summary>
        /// Multipage image file
        /// </summary>
        private ImageFileInfo multiPageImageFile;

        /// <summary>
        /// Name of the multipage image file
        /// </summary>
        private string multiPageImageFileName;

        /// <summary>
        /// Text which is shown if the listbox if empty
        /// </summary>
        private string emptyListText;

        /// <summary>
        /// Name of the directory
        /// </summary>
        private string directoryName;
        #endregion

        #region commands
        #region Commands and commands sink
        /// <summary>
        /// Command to move a dimension item down
        /// </summary>
        public static RoutedCommand SelectedDimensionDownCommand = new RoutedCommand();

        /// <summary>
        /// Command to move a dimension item up
        /// </summary>
        public static RoutedCommand SelectedDimensionUpCommand = new RoutedCommand();

        /// <summary>
        /// Command to remove a dimension item
        /// </summary>
        public static RoutedCommand RemoveDimensionCommand = new RoutedCommand();

        /// <summary>
        /// Command to check consistency
        /// </summary>
        public static RoutedCommand CheckConsistencyCommand = new RoutedCommand();

        /// <summary>
        /// Command to reload files
        /// </summary>
        public static RoutedCommand ReloadFilesCommand = new RoutedCommand();
        #endregion

        /// <summary>
        /// Command sink to handle all requested commands
        /// </summary>
        private readonly CommandSink commandSink;
        #endregion
        #endregion

        #region constructor

        /// <summary>
        /// constructor
        /// </summary>
        public ImportSequentialImageSelectionViewModel()
        {
            // No folder is read at construction; a listing starts only when DirectoryName or
            // Directory is set, or on reload.
            this.commandSink = new CommandSink();
            this.RegisterCommands();
        }

        #endregion

        #region handling of interface IImportSequentialImageSelectionViewModel

        #region properties

        /// <summary>
        /// Gets or sets whether the image selection is about a multipage image
        /// </summary>
        public bool IsMultiPageImage
        {
            get
            {
                return this.isMultiPageImage;
            }

            set
            {
                // An independent flag: choosing a multipage file does not change it, but it gates
                // CanCheckConsistency and CanReloadFiles.
                if (value != this.isMultiPageImage)
                {
                    this.isMultiPageImage = value;
                    this.OnPropertyChanged("IsMultiPageImage");
                }
            }
        }

        /// <summary>
        /// Gets or sets the multipage image file info
        /// </summary>
        public ImageFileInfo MultiPageImageFile
        {
            get
            {
                return this.multiPageImageFile;
            }

            set
            {
                // Stored without an equality check and without a notification of its own;
                // MultiPageImageFileName raises the notification that bindings see.
                this.multiPageImageFile = value;
                if (this.multiPageImageFile != null)
                {
                    // A chosen multipage file replaces folder mode. The list is cleared, and
                    // setting DirectoryName to empty makes Directory.Exists return false, which
                    // resets Directory to null.
                    this.Files.Clear();
                    this.OnPropertyChanged("Files");
                    // Clears the loading or no-files message left over from a folder listing.
                    this.EmptyListText = string.Empty;

                    this.DirectoryName = string.Empty;
                    // DirectoryName's setter raises no notification of its own, so it is raised
                    // here.
                    this.OnPropertyChanged("DirectoryName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the multipage image file
        /// </summary>
        public string MultiPageImageFileName
        {
            get
            {
                // The file's full path takes priority over the stored name, so the getter can
                // return a normalized path that differs from the text last set.
                if (this.multiPageImageFile != null)
                {
                    return this.multiPageImageFile.File.FullName;
                }

                return this.multiPageImageFileName;
            }

            set
            {
                if (value != this.multiPageImageFileName)
                {
                    this.multiPageImageFileName = value;
                    // A null, empty or missing path clears the multipage file but leaves the
                    // folder selection untouched, because the file setter only acts on a non-null
                    // file.
                    if (!string.IsNullOrEmpty(this.multiPageImageFileName) && File.Exists(this.multiPageImageFileName))
                    {
                        this.MultiPageImageFile = new ImageFileInfo(new FileInfo(this.multiPageImageFileName));
                    }
                    else
                    {
                        this.MultiPageImageFile = null;
                    }

                    // Raised after MultiPageImageFile has changed, so bindings reading the name
                    // see the file's full path.
                    this.OnPropertyChanged("MultiPageImageFileName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the List of files
        /// </summary>
        public ObservableCollection<ImageFileInfo> Files
        {
            get
            {
                return this.files ?? (this.files = new ObservableCollection<ImageFileInfo>());
            }

            set
            {
                if (value != this.files)
                {
                    this.files = value;
                    this.OnPropertyChanged("Files");
                }
            }
        }

        /// <summary>
        /// Gets or sets the directory
        /// </summary>
        public DirectoryInfo Directory
        {
            get
            {
                return this.directory;
            }

            set
            {
                // DirectoryInfo compares by reference, so every value created by DirectoryName
                // counts as new and always triggers a fresh listing.
                if (value != this.directory)
                {
                    this.directory = value;
                    // Only a non-null directory starts the listing and raises the notification; a
                    // null value drops any pending listing and stops the watcher.
                    if (this.directory != null)
                    {
                        // Clearing the multipage name first sets MultiPageImageFile to null. A
                        // null file touches neither the list nor the directory name, so the folder
                        // selection survives.
                        this.MultiPageImageFileName = null;
                        // Each listing uses a new worker whose completion handler detaches itself.
                        // If two listings overlap, only the latest one replaces Files.
                        FileListBgWorker worker = new FileListBgWorker();
                        this.fileWorker = worker;
                        worker.RunWorkerCompleted += this.FileWorkerRunWorkerCompleted;
                        this.EmptyListText = Zenlelio.Micro.Localizer.Instance.GetString("SequentialImageSelectionControl_EmptyListTextLoadingFiles", "Loading files ...");
                        // The directory goes in as the work argument and is enumerated off the UI
                        // thread; RunWorkerCompleted comes back on the thread that started the
                        // worker.
                        worker.RunWorkerAsync(this.directory);

                        this.OnPropertyChanged("Directory");
                        // Called after the field is set, because SetDirectoryWatcher reads
                        // Directory to choose the folder to watch.
                        this.SetDirectoryWatcher();
                    }
                    else
                    {
                        this.fileWorker = null;
                        this.SetDirectoryWatcher();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the prefix
        /// </summary>
        public string Prefix
        {
            get
            {
                return this.prefix;
            }

            set
            {
                if (value != this.prefix)
                {
                    this.prefix = value;
                    this.OnPropertyChanged("Prefix");
                    // Preview is computed from Prefix and Suffix, so each change also notifies it.
                    this.OnPropertyChanged("Preview");
                }
            }
        }

        /// <summary>
        /// Gets or sets the suffix
        /// </summary>
        public string Suffix
        {
            get
            {
                return this.suffix;
            }

            set
            {
                if (value != this.suffix)
                {
                    this.suffix = value;
                    this.OnPropertyChanged("Suffix");
                    // Same pairing as Prefix: a new suffix also refreshes Preview.
                    this.OnPropertyChanged("Preview");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current selected automatic image dimension
        /// </summary>
        public AutomaticImageDimension SelectedDimension
        {
            get
            {
                return this.selectedDimension;
            }
            
            set
            {
                if (value != this.selectedDimension)
                {
                    this.selectedDimension = value;
                    this.OnPropertyChanged("SelectedDimension");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current selected file of the file list
        /// </summary>
        public ImageFileInfo SelectedFile
        {
            get
            {
                return this.selectedFile;
            }

            set
            {
                if (value != this.selectedFile)
                {
                    this.selectedFile = value;
                    this.OnPropertyChanged("SelectedFile");
                    this.OnPropertyChanged("IsFileSelected");
                }
            }
        }

        /// <summary>
        /// Gets whether a file is selected
        /// </summary>
        public bool IsFileSelected
        {
            get
            {
                // Computed from SelectedFile on every read.
                return this.SelectedFile != null;
            }
        }
        
        /// <summary>
        /// Gets or sets the text which is shown if the listbox if empty
        /// </summary>
        public string EmptyListText
        {
            get
            {
                return this.emptyListText;
            }

            set
            {
                if (value != this.emptyListText)
                {
                    this.emptyListText = value;
                    this.OnPropertyChanged("EmptyListText");
                }
            }
        }
        #endregion

        #region handling of commands

        #region private methods

        /// <summary>
        /// Register all commands
        /// </summary>
        private void RegisterCommands()
        {
            // Both move commands share CanMoveDimension, and the move methods themselves stop at
            // the ends of the list.
            this.commandSink.RegisterCommand(SelectedDimensionDownCommand, p => this.CanMoveDimension, p => this.MoveDimensionDown());
            this.commandSink.RegisterCommand(SelectedDimensionUpCommand, p => this.CanMoveDimension, p => this.MoveDimensionUp());
            this.commandSink.RegisterCommand(RemoveDimensionCommand, p => this.CanRemoveDimension, p => this.RemoveDimension());
            // Consistency checking needs a listed file or a flagged multipage file; reloading
            // works only in folder mode with an existing directory.
            this.commandSink.RegisterCommand(CheckConsistencyCommand, p => this.CanCheckConsistency, p => this.CheckConsistency());
            this.commandSink.RegisterCommand(ReloadFilesCommand, p => this.CanReloadFiles, p => this.ReloadFiles());
        }

        /// <summary>
        /// Notifies that the background worker finished its work
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">arguments of the event</param>
        private void FileWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The handler is detached from the worker that raised it, so that worker no longer
            // references this view model.
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {
                worker.RunWorkerCompleted -= this.FileWorkerRunWorkerCompleted;
            }

            // Only the latest listing is applied.
            if (sender != this.fileWorker)
            {
                return;
            }

            if (e.Error != null)
            {
                this.Files.Clear();
                this.EmptyListText = e.Error.Message;
                return;
            }

            // e.Result is the collection built in FileListBgWorker.OnDoWork; assigning it replaces
            // the list as a whole instead of adding items one by one.
            this.Files = (ObservableCollection<ImageFileInfo>)e.Result;

            // When files are found, EmptyListText is left unchanged.
            if (this.Files != null && this.Files.Count == 0)
            {
                this.EmptyListText = Zenlelio.Micro.Localizer.Instance.GetString("SequentialImageSelectionControl_EmptyListTextNoFilesFound", "No files found!");
            }
        }

        /// <summary>
        /// Gets whether the current selected item can be moved
        /// </summary>
        private bool CanMoveDimension
        {
            get
            {
                // Needs at least two dimensions; the up and down methods then check the actual
                // index against the first or last entry.
                return (this.SelectedDimension != null) && (this.Dimensions.Count > 1);
            }
        }

        /// <summary>
        /// Move the current selected dimension up
        /// </summary>
        private void MoveDimensionUp()
        {
            if (this.SelectedDimension != null)
            {
                // With dimensions A, B and C and B selected, index 1 moves to 0, giving B, A, C.
                int currentDimensionPosition = this.Dimensions.IndexOf(this.SelectedDimension);
                if (currentDimensionPosition > 0)
                {
                    this.Dimensions.Move(currentDimensionPosition, currentDimensionPosition - 1);
                    // Notified so bindings read Preview again after the order changes.
                    this.OnPropertyChanged("Preview");
                }
            }
        }

        /// <summary>
        /// Move the current selected dimension down
        /// </summary>
        private void MoveDimensionDown()
        {
            if (this.SelectedDimension != null)
            {
                int currentDimensionPosition = this.Dimensions.IndexOf(this.SelectedDimension);
                // The last entry is left in place, since there is no slot below it.
                if (currentDimensionPosition < this.Dimensions.Count - 1)
                {
                    this.Dimensions.Move(currentDimensionPosition, currentDimensionPosition + 1);
                    this.OnPropertyChanged("Preview");
                }
            }
        }

        /// <summary>
        /// Gets whether the current selected item can be removed
        /// </summary>
        private bool CanRemoveDimension
        {
            get
            {
                return this.SelectedDimension != null;
            }
        }

        /// <summary>
        /// Remove the current selected dimension
        /// </summary>
        private void RemoveDimension()
        {
            // The index is saved before removal so the selection can move to the neighbor that
            // takes the freed slot.
            int currentDimensionPosition = this.Dimensions.IndexOf(this.SelectedDimension);

            // The removed dimension is unsubscribed first, so later edits to it no longer reach
            // OnDimensionPropertyChanged and its Preview notification.
            this.SelectedDimension.PropertyChanged -= this.OnDimensionPropertyChanged;

            this.Dimensions.Remove(this.SelectedDimension);

            if (this.Dimensions.Count > 0)
            {
                // With 3 dimensions and index 2 removed, Count is 2, so index 1 is selected;
                // removing index 0 selects the entry that moved into slot 0. When the last
                // dimension is removed, no reselection happens.
                currentDimensionPosition = currentDimensionPosition == this.Dimensions.Count ? currentDimensionPosition - 1 : currentDimensionPosition;
                this.SelectedDimension = this.Dimensions[currentDimensionPosition];
            }

            this.OnPropertyChanged("Preview");
            // Raised only after both the list and the selection are updated.
            this.OnDimensionsChanged();
        }

        /// <summary>
        /// Check the consistency of the resulting image
        /// </summary>
        private void CheckConsistency()
        {
            // Delegates to OnCheckConsistencyRequested; this view model does no checking of its
            // own.
            this.OnCheckConsistencyRequested();
        }

        /// <summary>
        /// Gets whether the method CheckConsistency is executable
        /// </summary>
        protected bool CanCheckConsistency
        {
            get
            {
                // True for a non-empty file list, or for a multipage file while IsMultiPageImage
                // is set; a multipage file without the flag does not enable it.
                return (this.Files != null && this.Files.Count > 0) || (this.MultiPageImageFile != null && this.IsMultiPageImage);
            }
        }

        /// <summary>
        /// Reload all files
        /// </summary>
        private void ReloadFiles()
        {
            if (this.Files != null)
            {
                // Empties the list at once, before the worker returns a new collection.
                this.Files.Clear();
            }

            // The suffix is reset on every reload, which also notifies Preview; the prefix is
            // kept.
            this.Suffix = string.Empty;

            // Same sequence as the Directory setter, except that the watcher is left as it is,
            // still set on this directory.
            this.MultiPageImageFileName = null;
            FileListBgWorker worker = new FileListBgWorker();
            this.fileWorker = worker;
            worker.RunWorkerCompleted += this.FileWorkerRunWorkerCompleted;
            this.EmptyListText = Zenlelio.Micro.Localizer.Instance.GetString("SequentialImageSelectionControl_EmptyListTextLoadingFiles", "Loading files ...");
            // Uses the directory field directly; through the command, CanReloadFiles has already
            // required Directory to be set.
            worker.RunWorkerAsync(this.directory);
        }

        /// <summary>
        /// Gets whether the files can be reloaded
        /// </summary>
        private bool CanReloadFiles
        {
            get
            {
                // Checks directoryName on disk rather than the Directory object, so a folder
                // removed after selection disables reload.
                return this.Directory != null && System.IO.Directory.Exists(this.directoryName) && !this.IsMultiPageImage;
            }
        }
        #endregion
        #endregion
        #endregion

        #region Implementation

        #region public methods

        /// <summary>
        /// Gets the preview file set
        /// </summary>
        public string Preview
        {
            get
            {
                // Built on every read, never cached.
                return this.CreatePreview();
            }
        }

        /// <summary>
        /// Gets or sets the name of the directory
        /// </summary>
        public string DirectoryName
        {
            get
            {
                return this.directoryName;
            }

            set
            {
                // The guard skips work when the same text is set again, and the setter raises no
                // DirectoryName notification of its own.
                if (value != this.directoryName)
                {
                    this.directoryName = value;
                    // Directory.Exists returns false for null, empty or missing paths, so any of
                    // these clears Directory.
                    if (System.IO.Directory.Exists(this.directoryName))
                    {
                        this.Directory = new DirectoryInfo(this.directoryName);
                    }
                    else
                    {
                        this.Directory = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reset to default values
        /// </summary>
        public override void ResetToDefaults()
        {
            // These fields are written directly to skip their setters, which would start a new
            // listing or change the multipage state; the matching notifications are raised below.
            this.directoryName = string.Empty;

            if (this.Files != null)
            {
                this.Files.Clear();
            }

            this.directory = null;
            this.SetDirectoryWatcher();
            // These go through setters, which notify only on a real change.
            this.IsMultiPageImage = false;
            this.Prefix = string.Empty;
            this.Suffix = string.Empty;
            this.EmptyListText = string.Empty;

            // These explicit notifications cover the fields written directly, and IsMultiPageImage
            // is notified again.
            this.OnPropertyChanged("DirectoryName");
            this.OnPropertyChanged("Files");
            this.OnPropertyChanged("Directory");
            this.OnPropertyChanged("IsMultiPageImage");
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Action if the property of a dimension has been changed
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">eventargs of the event</param>
        protected override void OnDimensionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler runs first, then Preview is refreshed for a change to any
            // dimension's property.
            base.OnDimensionPropertyChanged(sender, e);
            this.OnPropertyChanged("Preview");
        }
        #endregion

        #region private methods

        /// <summary>
        /// Worker thread for filling the file list
        /// </summary>
        internal class FileListBgWorker : BackgroundWorker
        {
            /// <summary>
            /// Runs on a thread-pool thread. The argument is the DirectoryInfo given to
            /// RunWorkerAsync, and whatever is stored in e.Result reaches the completion handler.
            /// </summary>
            protected override void OnDoWork(DoWorkEventArgs e)
            {
                e.Result = GetFiles(e.Argument as DirectoryInfo);
            }

            /// <summary>
            /// Lists only the folder's top-level files, in enumeration order, without filtering by
            /// name or extension.
            /// </summary>
            private static ObservableCollection<ImageFileInfo> GetFiles(DirectoryInfo directoryInfo)
            {
                ObservableCollection<ImageFileInfo> result = new ObservableCollection<ImageFileInfo>();
                foreach (FileInfo fileInfo in directoryInfo.EnumerateFiles())
                {
                    result.Add(new ImageFileInfo(fileInfo));
                }

                return result;
            }
        }

        /// <summary>
        /// Returns a new ObservableCollection of all files identified in the directory info
        /// </summary>
        /// <param name="directoryInfo">directory</param>
        /// <returns>all files within the directory</returns>
        private static ObservableCollection<ImageFileInfo> GetFiles(DirectoryInfo directoryInfo)
        {
            // Same listing as the worker's, but run synchronously by the rename handler.
            ObservableCollection<ImageFileInfo> result = new ObservableCollection<ImageFileInfo>();
            foreach (FileInfo fileInfo in directoryInfo.EnumerateFiles())
            {
                result.Add(new ImageFileInfo(fileInfo));
            }

            return result;
        }

        /// <summary>
        /// Create the preview file set
        /// </summary>
        /// <returns>Create the preview set</returns>
        private string CreatePreview()
        {
            // A prefix of "img_" and a suffix of ".tif" give "img_*.tif"; a null part adds nothing
            // to the concatenation.
            return this.Prefix + "*" + this.Suffix;
        }

        /// <summary>
        /// Set the file system watcher
        /// </summary>
        private void SetDirectoryWatcher()
        {
            // The old watcher is detached and stopped before the reference is dropped, so renames
            // in the previous folder no longer trigger a new listing.
            if (this.watcher != null)
            {
                this.watcher.Renamed -= this.OnFileRenamed;
                this.watcher.EnableRaisingEvents = false;
                this.watcher = null;
            }

            if (this.Directory != null && this.Directory.Exists)
            {
                // Only the chosen folder itself is watched, for file name changes.
                this.watcher = new FileSystemWatcher(this.Directory.FullName) { NotifyFilter = NotifyFilters.FileName, IncludeSubdirectories = false };
                // Only Renamed is handled, so files created or deleted later show up only after a
                // reload or a new directory selection.
                this.watcher.Renamed += this.OnFileRenamed;
                this.watcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Called if a file has been renamed
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">eventargs of the event</param>
        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            // Runs on the watcher's event thread and replaces Files with a fresh synchronous
            // listing of the current directory.
            this.Files = GetFiles(this.Directory);
        }

        #region handling of ICommandSink

        /// <summary>
        /// Execute a command
        /// </summary>
        /// <param name="command">command to execute</param>
        /// <param name="parameter">parameter passed to the command</param>
        /// <param name="handled">true if the command has been handled</param>
        /// <returns>true if the command can be executed at the moment</returns>
        public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            // Both ICommandSink members forward to the sink filled in RegisterCommands.
            return this.commandSink.CanExecuteCommand(command, parameter, out handled);
        }

        /// <summary>
        /// Execute a command
        /// </summary>
        /// <param name="command">command to execute</param>
        /// <param name="parameter">parameter passed to the command</param>
        /// <param name="handled">true if the command has been handled</param>
        public void ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            // Runs the action registered for the command; the handled flag comes from the sink.
            this.commandSink.ExecuteCommand(command, parameter, out handled);
        }
        #endregion

        #endregion

        #endregion
    }
}
