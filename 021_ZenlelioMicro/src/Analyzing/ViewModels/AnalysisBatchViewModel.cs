/*
 * Wraps an Analyzer for batch processing and keeps its chosen analysis settings file in step with
 * the disk. The constructor installs a BatchAnalyzer on the supplied function view model. When the
 * object is created on a thread with a WPF dispatcher context, it also starts watchers over up to
 * three settings folders, and their events are marshalled back to that dispatcher. Created,
 * deleted and renamed files rebuild the lazily built settings collection and restore the selection
 * by name. Changed files reopen the active or selected setting whose path matches. Batch
 * persistence goes through BatchXmlHelper, and BatchAnalyzer writes the chosen file's full path
 * next to the function's own XML.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Threading;
    using System.Xml;
    using Zenlelio.Micro.Analyzing.Processing;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.ViewModels;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// View model for the batch settings of an image analyzing function.
    /// </summary>
    [DataContextEntry(nameof(AnalysisBatchViewModel))]
    public class AnalysisBatchViewModel : ExtendedViewModelBase, IDisposable, IBatchableFunctionViewModel
    {
        /// <summary>
        /// Shared with the caller; the constructor sets its Function, and the Function property
        /// reads it back on every access.
        /// </summary>
        private readonly FunctionViewModel functionViewModel;

        /// <summary>
        /// Null when the object was not created on a dispatcher thread; an entry is also null for a
        /// folder that was skipped because it does not exist.
        /// </summary>
        [CanBeNull]
        private readonly FileSystemWatcher[] fileWatchers;

        /// <summary>
        /// The analyzer created in the constructor; Function falls back to it when the function
        /// view model holds no Analyzer.
        /// </summary>
        [NotNull]
        private readonly Analyzer function;

        /// <summary>
        /// Built on the first read of ImageAnalysisSettingCollection; until then, file events that
        /// would rebuild the list are ignored.
        /// </summary>
        private ImageAnalysisSettingCollection imageAnalysisSettingCollection;

        /// <summary>
        /// Item picked in the list but not yet in use; ApplySelectedCommand copies it into
        /// ImageAnalysisSetting.
        /// </summary>
        private ImageAnalysisSetting selectedRegionClassHierachyItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisBatchViewModel"/> class.
        /// </summary>
        /// <param name="functionViewModel">The underlying function view model.</param>
        public AnalysisBatchViewModel(FunctionViewModel functionViewModel)
        {
            this.functionViewModel = functionViewModel;

            // Input starts null and is set later through SetInput; tiling is switched off for
            // batch runs.
            BatchAnalyzer f = new BatchAnalyzer() { Input = null, UseTiling = false };
            this.function = f;
            // Function returns the view model's existing Analyzer if it already holds one, so f is
            // installed only when it holds none; otherwise this line reassigns the same instance.
            functionViewModel.Function = this.Function;

            // Must run on the UI thread; elsewhere the result is null and no file tracking happens
            // for the lifetime of this object.
            var w = this.CreateAndStartFileSystemWatchers();
            this.fileWatchers = w;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisBatchViewModel"/> class using
        /// a view model that is preconfigured for use in a batch environment.
        /// </summary>
        public AnalysisBatchViewModel()
            : this(FunctionViewModel.CreateBatchFunctionViewModel())
        {
        }

        [NotNull]
        public Analyzer Function
        {
            get
            {
                // Reads the view model on every call, so a function replaced there is used here at
                // once.
                return this.functionViewModel.Function as Analyzer ?? this.function;
            }
        }

        [CanBeNull]
        public ImageAnalysisSetting ImageAnalysisSetting
        {
            get
            {
                return this.Function.ImageAnalysisSetting;
            }

            set
            {
                // Compares by reference, so assigning the same instance raises no notification.
                if (this.ImageAnalysisSetting !=  value)
                {
                    this.Function.ImageAnalysisSetting =  value;
                    this.OnPropertyChanged("ImageAnalysisSetting");
                }
            }
        }

        [NotNull]
        public ImageAnalysisSettingCollection ImageAnalysisSettingCollection
        {
            get
            {
                // The collection is filled once here; after that only file watcher events refresh
                // it.
                if (this.imageAnalysisSettingCollection ==  null)
                {
                    this.imageAnalysisSettingCollection =  new ImageAnalysisSettingCollection();
                    this.UpdateImageAnalysisSettingCollection();
                }

                return this.imageAnalysisSettingCollection;
            }
        }

        [CanBeNull]
        public ImageAnalysisSetting SelectedRegionClassHierachyItem
        {
            get
            {
                return this.selectedRegionClassHierachyItem;
            }

            set
            {
                if (this.selectedRegionClassHierachyItem != value)
                {
                    this.selectedRegionClassHierachyItem = value;
                    this.OnPropertyChanged("SelectedRegionClassHierachyItem");
                }
            }
        }

        public void ApplySelectedCommand()
        {
            // A null selection is ignored, so applying never clears the active setting;
            // ResetFunctionParameters does that.
            if (this.SelectedRegionClassHierachyItem != null)
            {
                this.ImageAnalysisSetting = this.SelectedRegionClassHierachyItem;
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called by the Dispose method to perform the actual disposal.
        /// </summary>
        /// <param name="disposing">Indicates whether objects should be disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the watchers are released; the disposing == false path has nothing to do.
            if (disposing && this.fileWatchers != null)
            {
                this.fileWatchers.DisposeAll();
            }
        }

        [CanBeNull]
        private static string GetPath([CanBeNull] Document.DocumentBase doc)
        {
            if (doc == null)
            {
                return null;
            }

            var fileInfo = doc.FileInfo;
            if (fileInfo == null)
            {
                return null;
            }

            string path = doc.FileInfo.FullName;
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Reloads a setting from disk and picks the path in this order: the explicit fileName, the
        /// setting's own file, or its Name under the application-specific settings subfolder. A
        /// missing file is skipped silently, and IO and XML errors are logged rather than thrown.
        /// </summary>
        private static void Update([CanBeNull] ImageAnalysisSetting analysisSetting, string fileName = null)
        {
            if (analysisSetting == null)
            {
                return;
            }

            string fn;
            if (fileName != null)
            {
                fn =  fileName;
            }
            else if (analysisSetting.FileInfo !=  null)
            {
                fn =  analysisSetting.FileInfo.FullName;
            }
            else
            {
                string folder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Application);
                string location = Path.Combine(folder, ImageAnalysisSettingCollection.SubFolder, analysisSetting.Name);
                // For example, a Name of "Cells.v1" becomes "Cells.czias", because ChangeExtension
                // replaces the last extension.
                fn =  Path.ChangeExtension(location, ".czias");
            }

            if (File.Exists(fn))
            {
                Exception fileException = null;

                // Only IOException and XmlException are caught; any other exception from Open
                // reaches the caller.
                try
                {
                    analysisSetting.Open(fn);
                }
                catch (IOException exception)
                {
                    fileException =  exception;
                }
                catch (XmlException exception)
                {
                    fileException = exception;
                }

                if (fileException != null)
                {
                    string text = Localizer.Instance.GetStringFormat(
                        "AnalysisBatchViewModel_ErrorLoadingFile",
                        "Image Analysis Program: Error loading file {0}:\n{1}",
                        fn,
                        fileException);
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, text));
                }
            }
        }

        private static void UpdateIfAffected(
            [CanBeNull] ImageAnalysisSetting imageAnalysisSetting,
            [NotNull] string canonicalPath)
        {
            // A null setting gives a null path, which never equals the non-null event path. The
            // comparison is case-sensitive, so two paths that differ only in case count as
            // different files.
            var imageAnalysisSettingPath = GetPath(imageAnalysisSetting);
            if (imageAnalysisSettingPath == canonicalPath)
            {
                Update(imageAnalysisSetting);
            }
        }

        /// <summary>
        /// Creates an event handler that calls the given handler on the GUI thread
        /// of a selected dispatcher.
        /// </summary>
        /// <param name="handler">The handler that is supposed to be called.</param>
        /// <param name="dispatcher">The Dispatcher used for updating.</param>
        /// <returns>An event handler object wrapping the given handler.</returns>
        [NotNull]
        private static FileSystemEventHandler CreateDispatcherHandler(
            [NotNull] FileSystemEventHandler handler,
            [NotNull] Dispatcher dispatcher)
        {
            // BeginInvoke queues the call and returns at once, so the watcher thread never waits
            // for the UI thread.
            return (s, e) => dispatcher.BeginInvoke(new Action(() => handler(s, e)), DispatcherPriority.Normal);
        }

        [NotNull]
        private static RenamedEventHandler CreateRenamedDispatcherHandler(
            [NotNull] RenamedEventHandler handler,
            [NotNull] Dispatcher dispatcher)
        {
            return (s, e) => dispatcher.BeginInvoke(new Action(() => handler(s, e)), DispatcherPriority.Normal);
        }

        [CanBeNull]
        private FileSystemWatcher[] CreateAndStartFileSystemWatchers()
        {
            // Only Application is created when it is missing; an absent User or
            // CommonApplicationData folder is skipped.
            SpecialFolder[] folders = new[]
            {
                SpecialFolder.Application,
                SpecialFolder.User,
                SpecialFolder.CommonApplicationData
            };

            var syncContext = SynchronizationContext.Current;
            // Without a WPF dispatcher context there is no UI thread to marshal events to, so no
            // watchers are created at all.
            if (!(syncContext is DispatcherSynchronizationContext))
            {
                return null;
            }

            // The dispatcher of the current thread, which the check above has tied to a WPF
            // context.
            var dispatcher = Dispatcher.CurrentDispatcher;
            // These three wrapped handlers are shared by every watcher, so events from all folders
            // reach the same methods.
            var h1 = CreateDispatcherHandler(this.OnFileCreatedOrDeleted, dispatcher);
            var h2 = CreateDispatcherHandler(this.OnFileChanged, dispatcher);
            var h3 = CreateRenamedDispatcherHandler(this.OnFileRenamed, dispatcher);

            FileSystemWatcher[] watchers = new FileSystemWatcher[folders.Length];

            for (int i = 0; i < folders.Length; i++)
            {
                var folder = folders[i];
                string basePath = ApplicationEnvironment.Instance.GetFolderPath(folder);
                string path = Path.Combine(basePath, ImageAnalysisSettingCollection.SubFolder);
                if (!Directory.Exists(path))
                {
                    if (folder == SpecialFolder.Application)
                    {
                        Directory.CreateDirectory(path);
                    }
                    else
                    {
                        continue;
                    }
                }

                // Only .czias files directly inside the folder raise events; subfolders are not
                // watched.
                watchers[i] = new FileSystemWatcher(path)
                                  {
                                      Filter = "*.czias", 
                                      IncludeSubdirectories = false, 
                                      EnableRaisingEvents = true
                                  };
                watchers[i].Created += h1;
                watchers[i].Deleted += h1;
                watchers[i].Changed += h2;
                watchers[i].Renamed += h3;
            }

            return watchers;
        }

        /// <summary>
        /// Reloads the active setting, and the selected one if it is a different object, when the
        /// changed file belongs to them. The identity check keeps a single object from being loaded
        /// twice.
        /// </summary>
        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            if (e.FullPath ==  null)
            {
                return;
            }

            string canonicalPath = Path.GetFullPath(e.FullPath);
            UpdateIfAffected(this.ImageAnalysisSetting, canonicalPath);

            if (this.SelectedRegionClassHierachyItem !=  this.ImageAnalysisSetting)
            {
                UpdateIfAffected(this.SelectedRegionClassHierachyItem, canonicalPath);
            }
        }

        private void OnFileCreatedOrDeleted(object sender, FileSystemEventArgs e)
        {
            // The list was never built, so nothing shows it and there is nothing to refresh.
            if (this.imageAnalysisSettingCollection ==  null)
            {
                return;
            }

            // The name is taken before the refresh so the selection can be restored afterwards by
            // matching Name rather than by reference; if no item with that name remains, the
            // selection becomes null.
            string selected = this.SelectedRegionClassHierachyItem == null ? null : this.SelectedRegionClassHierachyItem.Name;

            this.UpdateImageAnalysisSettingCollection();

            if (selected != null)
            {
                this.SelectedRegionClassHierachyItem = this.ImageAnalysisSettingCollection.FirstOrDefault(ias => ias.Name == selected);
            }
        }

        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            // Without both the old name and the new path there is nothing to match or reopen.
            if (e.OldName ==  null || e.FullPath ==  null)
            {
                return;
            }

            var fileInfo = this.ImageAnalysisSetting;
            // Reopens the active setting from its new path only while it is still in the
            // collection and its Name equals the old file name.
            if (fileInfo != null && this.ImageAnalysisSettingCollection.Contains(fileInfo) && e.OldName == fileInfo.Name)
            {
                Update(fileInfo, e.FullPath);
            }

            var analysisSetting = this.SelectedRegionClassHierachyItem;
            // The selected setting is reopened only when it is a different object, so one instance
            // is not opened twice.
            if (analysisSetting !=  fileInfo && analysisSetting !=  null && analysisSetting.Name ==  e.OldName)
            {
                Update(analysisSetting, e.FullPath);
            }

            // Then rebuilds the list and restores the selection by name, as for a create or
            // delete.
            this.OnFileCreatedOrDeleted(sender, e);
        }

        private void UpdateImageAnalysisSettingCollection()
        {
            if (this.imageAnalysisSettingCollection !=  null)
            {
                // A collection that is still null is left unbuilt, so the lazy getter remains the
                // only place that creates it.
                this.imageAnalysisSettingCollection.Refresh(FindFileModes.None);
            }
        }

        IBatchInfoBlock IBatchableFunction.BatchContext
        {
            get
            {
                return this.Function.BatchContext;
            }

            set
            {
                this.Function.BatchContext = value;
            }
        }

        /// <summary>
        /// Only the ConsistencyInfo setter raises a change notification; the BatchContext setter
        /// above raises none.
        /// </summary>
        IConsistencyInfo IBatchableFunction.ConsistencyInfo
        {
            get
            {
                return this.Function.ConsistencyInfo;
            }

            set
            {
                this.Function.ConsistencyInfo = value;
                this.OnPropertyChanged("ConsistencyInfo");
            }
        }

        /// <summary>
        /// Resets the function parameters.
        /// </summary>
        public void ResetFunctionParameters()
        {
            // Clears both the applied setting and the pending selection; the analyzer's other
            // parameters are left as they are.
            this.ImageAnalysisSetting = null;
            this.SelectedRegionClassHierachyItem = null;
        }

        IConsistencyInfo IBatchableFunction.CheckConsistency()
        {
            return this.Function.CheckConsistency();
        }

        FunctionBase IGetFunction.GetFunction()
        {
            return this.Function;
        }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Loads the stored function parameters first, so ImageAnalysisSetting reflects the
            // saved job before it is matched against the list.
            BatchXmlHelper.LoadFromXml(st, this.Function, this.RaiseAllPropertiesChanged);

            var file = GetPath(this.ImageAnalysisSetting);
            // Reading ImageAnalysisSettingCollection builds it if needed. The item with the same
            // normalized path is picked, and ias is null when the setting has no file or nothing
            // matches.
            var ias = file == null ? null : this.ImageAnalysisSettingCollection.FirstOrDefault(ias2 => file == GetPath(ias2));
            // Reloads the matched item from disk so it holds the current file contents.
            AnalysisBatchViewModel.Update(ias, null);
            this.SelectedRegionClassHierachyItem = ias;
            // On a match, the loaded setting is replaced by the collection item; with no match the
            // selection is null and the loaded setting stays.
            this.ApplySelectedCommand();
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            BatchXmlHelper.SaveToXml(st, this.Function);
        }

        bool IBatchableFunction.MergeAndApplyParameters(IXStorage parameters)
        {
            return BatchXmlHelper.MergeAndApplyParameters(parameters, this.Function, this.RaiseAllPropertiesChanged);
        }

        /// <summary>
        /// Sets the input image as selected in the view model.
        /// </summary>
        /// <param name="image">The image to select as input.</param>
        void IBatchableFunctionViewModel.SetInput(ImageDocument image)
        {
            this.Function.Input = image;
        }

        /// <summary>
        /// An Analyzer whose XML also holds the full path of the chosen settings file, so a batch
        /// job can open that file again.
        /// </summary>
        internal class BatchAnalyzer : Analyzer
        {
            private const string ImageAnalysisSettingFileXmlElementName = "ImageAnalysisSettingFile";

            public BatchAnalyzer()
            {
                this.Name = Localizer.Instance.GetString("ProcessingFunctionNames_Analyzer", "Analyzer");
            }

            protected override void LoadFromXmlCore(IXStorage st)
            {
                base.LoadFromXmlCore(st);
                // After the base load, the setting is reopened from the stored path. When no path
                // was stored, Update falls back to the setting's own file or its name in the
                // application folder.
                this.UpdateAnalysisSetting(LoadFileLink(st));
            }

            protected override void SaveToXmlCore(IXStorage st)
            {
                base.SaveToXmlCore(st);
                this.StoreFileLink(st);
            }

            [CanBeNull]
            private static string LoadFileLink([NotNull] IXStorage st)
            {
                // Returns null when the element is absent, for example in a job saved without a
                // file link.
                return st.GetElementValue(ImageAnalysisSettingFileXmlElementName, null);
            }

            private void StoreFileLink([NotNull] IXStorage st)
            {
                // Nothing is written when the setting has no file, so such a job loads without a
                // link.
                string path = GetPath(this.ImageAnalysisSetting);
                if (path !=  null)
                {
                    st.AddElementValue(ImageAnalysisSettingFileXmlElementName, path);
                }
            }

            private void UpdateAnalysisSetting([CanBeNull] string fileName)
            {
                Update(this.ImageAnalysisSetting, fileName);
            }
        }
    }
}
