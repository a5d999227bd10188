/*
 * Lets the user build a list of image files, give each entry a processing function with stored
 * parameters, check the entries and run them on a background thread. One parameter view model,
 * `selectedFunctionDataContext.Data`, is shared by all items. Selecting another item first saves
 * the panel into the old item, then loads the new item's stored parameters into the panel. A run
 * checks every chosen item on the calling thread and then starts a worker thread. For each item
 * the worker creates a new function instance, loads the item's input and parameters, executes it
 * and saves the first modified image. Progress, cancel and pause reach the job manager through
 * `currentFunction`, `currentItemIdx`, `numberOfItems` and the two wait handles. Lists are saved
 * and loaded as XML storage, and parameters are copied and pasted through the clipboard as XML
 * text.
 */
using Zenlelio.Micro.App;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Zenlelio.Micro.Processing.BatchProcessing;
using System.Text;
using Microsoft.Win32;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Processing.Controls;
using System.Threading;
using System.Runtime.ExceptionServices;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Registers itself as the job in the application job manager during a run. Cancel, pause,
    /// progress and the pause/cancel handles are forwarded to `currentFunction`, which is the
    /// function of the item being processed at that moment.
    /// </summary>
    public sealed class BatchProcessingViewModel : ProcessingViewModelBase, IGetJobHandles, IGetProgressInfo, IJobControl, IParametersViewModel, ICopyPaste
    {
        #region Members
        /// <summary>
        /// These event wait handles signal to the job manager when the batch is running and when it has completed.
        /// </summary>
        private readonly ManualResetEvent isStartedHandle = new ManualResetEvent(false);

        /// <summary>
        /// Reset when a run starts and set in the `finally` block of the batch thread, so anything
        /// waiting on it is released even when items throw.
        /// </summary>
        private readonly ManualResetEvent isCompletedHandle = new ManualResetEvent(false);

        /// <summary>
        /// Fallback filter for the list dialogs when no localized filter exists: display text and
        /// pattern pairs separated by `|`.
        /// </summary>
        private const string XmlBatchListDlgFilter = "Batch Processing Lists (*.czbtch)|*.czbtch|All files (*)|*";

        private readonly Localizer localizer;

        private bool isParametersControlEnabled;

        /// <summary>
        /// The item whose parameters the panel currently shows. It can differ from the set of items
        /// whose `IsSelected` flag is on, which most list commands act on.
        /// </summary>
        private IBatchProcessingItem selectedBatchProcessingItem;

        private System.Windows.Visibility functionPropertiesVisibility;

        private FunctionTreeItem selectedFunctionTreeItem;

        private string selectedFunctionSource;

        /// <summary>
        /// Provider whose `Data` is the one parameter view model shared by all items.
        /// `LoadIntoViewModel` refills it for each item in turn.
        /// </summary>
        private DataSourceProvider selectedFunctionDataContext;

        /// <summary>
        /// Assigned for every item by `ApplyToOne` on the batch thread and set back to null when
        /// the run ends. The job-control and progress members read it from other threads, so each
        /// of them tests for null or a missing interface first.
        /// </summary>
        private FunctionBase currentFunction;

        /// <summary>
        /// Zero-based index of the item being run. It is advanced after each item and, together
        /// with `numberOfItems`, drives the overall percentage.
        /// </summary>
        private int currentItemIdx;

        private int numberOfItems;

        /// <summary>
        /// Local dictionary of key-value pairs used while executing a batch.
        /// </summary>
        private Dictionary<string, object> relaysetLocal;

        /// <summary>
        /// Shared by every check and every run for the lifetime of this view model. Unlike
        /// `relaysetLocal` it is never recreated.
        /// </summary>
        private readonly Dictionary<string, object> batchStoreGlobal = new Dictionary<string, object>();

        private bool useInputFolderAsOutputFolder = true;

        private bool isBatchControlEnabled = true;

        public ICommand RunSelectedItemCommand { get; private set; }
        #endregion Members

        #region IJobControl Members

        /// <summary>
        /// False while nothing is running, and false when the running function does not implement
        /// job control.
        /// </summary>
        bool IJobControl.CanCancel
        {
            get
            {
                IJobControl jobControl = currentFunction;
                return jobControl != null && jobControl.CanCancel;
            }
        }

        bool IJobControl.CanPause
        {
            get
            {
                IJobControl jobControl = currentFunction;
                return jobControl != null && jobControl.CanPause;
            }
        }

        void IJobControl.Cancel()
        {
            IJobControl jobControl = currentFunction;
            if (jobControl != null)
                jobControl.Cancel();
        }

        void IJobControl.Pause()
        {
            IJobControl jobControl = currentFunction;
            if (jobControl != null)
                jobControl.Pause();
        }

        void IJobControl.Resume()
        {
            IJobControl jobControl = currentFunction;
            if (jobControl != null)
                jobControl.Resume();
        }
        /// <summary>
        /// Reports true at all times, independent of the running function.
        /// </summary>
        public bool CanResume
        {
            get 
            { 
                return true; 
            }
        }
        #endregion IJobControl Members
        #region IGetProgressInfo Members

        ProgressInfo IGetProgressInfo.GetProgressInfo()
        {
            ProgressInfo info;
            IGetProgressInfo progressInfo = currentFunction;
            if (progressInfo != null)
            {
                ProgressInfo currentFunctionInfo = progressInfo.GetProgressInfo();
                // The item's own progress is scaled into its share of the batch. Example: 4 items,
                // `currentItemIdx` 1 and the function at 50 % give 100/4*1 + 50/4 = 25 + 12.5 =
                // 37.5 %. `LimitTo` keeps the result inside 0 to 100.
                double percentComplete = 100.0 / numberOfItems * currentItemIdx + currentFunctionInfo.PercentComplete / numberOfItems;
                percentComplete = percentComplete.LimitTo(0, 100);
                info = new ProgressInfo(percentComplete, currentFunctionInfo.Message);
            }
            else
                if (currentItemIdx != 0)
                {
                    info = new ProgressInfo(1, "Batch is initializing.");
                }
                else
                    info = ProgressInfo.Zero;
            return info;
        }
        #endregion IGetProgressInfo Members

        #region IGetJobHandles Members

        /// <summary>
        /// The batch thread sets this when it starts and resets it in its `finally` block.
        /// </summary>
        EventWaitHandle IGetJobHandles.GetIsStartedHandle()
        {
            return isStartedHandle;
        }

        EventWaitHandle IGetJobHandles.GetIsCompleteHandle()
        {
            return isCompletedHandle;
        }

        /// <summary>
        /// Forwards to the running function, and returns null when no item is being processed.
        /// </summary>
        EventWaitHandle IGetJobHandles.GetIsUnpausedHandle()
        {
            FunctionBase function = currentFunction;
            if (function != null)
                return ((IGetJobHandles)function).GetIsUnpausedHandle();
            else
                return null;
        }

        EventWaitHandle IGetJobHandles.GetCancelHandle()
        {
            FunctionBase function = currentFunction;
            if (function != null)
                return ((IGetJobHandles)function).GetCancelHandle();
            else
                return null;
        }
        #endregion IGetJobHandles Members

        #region Properties

        public ObservableCollection<IBatchProcessingItem> Items { get; private set; }

        /// <summary>
        /// The setter always rewrites the output path of every item, even when the value is
        /// unchanged. `LoadListExecuted` depends on this because it assigns the flag before it
        /// reads any items.
        /// </summary>
        public bool UseInputFolderAsOutputFolder
        {
            get { return useInputFolderAsOutputFolder; }
            set
            {
                useInputFolderAsOutputFolder = value;
                SetOutputFoldersSameAsInputFolder();
                OnPropertyChanged("UseInputFolderAsOutputFolder");
            }
        }
      
        public Visibility FunctionPropertiesVisibility
        {
            get { return functionPropertiesVisibility; }
            set
            {
                functionPropertiesVisibility = value;
                OnPropertyChanged("FunctionPropertiesVisibility");
            }
        }

        public string DefaultOutputFolder { get; set; }

        /// <summary>
        /// Null and an unchanged value are ignored. An unavailable tree item leaves the selection
        /// as it was but still raises `PropertyChanged`, so bindings read back the unchanged
        /// selection.
        /// </summary>
        public override FunctionTreeItem SelectedFunctionTreeItem
        {
            get
            {
                return selectedFunctionTreeItem;
            }

            set
            {
                if (value == null || selectedFunctionTreeItem == value)
                    return;
                if (value.IsAvailable)
                {
                    SelectFunctionTreeItem(value);
                }
                OnPropertyChanged("SelectedFunctionTreeItem");
            }
        }

        public IBatchProcessingItem SelectedBatchProcessingItem
        {
            get
            {
                return selectedBatchProcessingItem;
            }

            set
            {
                if (value == selectedBatchProcessingItem)
                    return;

                /* Store the active functions currently set for this item so that they are reloaded as set next time */
                StoreActiveFunctionToItem(selectedBatchProcessingItem);

                selectedBatchProcessingItem = value;
                if (value != null)
                {
                    // Finds the tree entry whose internal name matches the method stored on the
                    // item. The result can be null; the tree-selection setter then ignores it.
                    FunctionTreeItem iti = FunctionsTree.FirstOrDefault(fi => fi.InternalName == value.InfoSet.Method);
                    // With several checked items the panel is disabled and the tree selection is
                    // left alone. `LoadIntoViewModel` below still fills the panel with this item's
                    // values.
                    bool hasMultipleItemsSelected = SelectedBatchProcessingItems.Count() > 1;
                    if (hasMultipleItemsSelected)
                    {
                        IsParametersControlEnabled = false;
                    }
                    else
                    {
                        SelectedFunctionTreeItem = iti;
                        IsParametersControlEnabled = true;
                    }
                    LoadIntoViewModel(selectedBatchProcessingItem);
                }
                else
                {
                    IsParametersControlEnabled = false;
                }
                OnPropertyChanged("SelectedBatchProcessingItem");
            }
        }

        public string FunctionParametersControlSource
        {
            get { return activeFunctionSource; }
            set
            {
                if (activeFunctionSource != value)
                {
                    activeFunctionSource = value;
                    OnPropertyChanged("FunctionParametersControlSource");
                }
            }
        }

        public object FunctionParametersControlDataContext
        {
            get { return functionParametersControlDataContext; }

            set
            {
                if (functionParametersControlDataContext != value)
                {
                    functionParametersControlDataContext = value;
                    OnPropertyChanged("FunctionParametersControlDataContext");
                }
            }
        }

        /// <summary>
        /// Shows a localized prompt until a function has been chosen.
        /// </summary>
        public string SelectedFunctionName
        {
            get
            {
                if (SelectedFunction != null) return SelectedFunction.Name;
                return Localizer.Instance.GetString("Processing_SelectMethod", "Select method");
            }
        }

        public object RecentlyUsed { get; set; }

        public object FilterString { get; set; }

        public object FunctionList { get; set; }

        private string activeFunctionSource;

        private object functionParametersControlDataContext;

        /// <summary>
        /// This view model is its own parameter view model for the base class.
        /// </summary>
        public override IParametersViewModel ParameterViewModel { get { return this; } }

        public bool IsBatchControlEnabled
        {
            get { return isBatchControlEnabled; }
            set
            {
                if (isBatchControlEnabled != value)
                {
                    isBatchControlEnabled = value;
                    OnPropertyChanged("IsBatchControlEnabled");
                }
            }
        }

        public bool IsParametersControlEnabled
        {
            get { return isParametersControlEnabled; }
            set
            {
                if (isParametersControlEnabled != value)
                {
                    isParametersControlEnabled = value;
                    OnPropertyChanged("IsParametersControlEnabled");
                }
            }
        }

        /// <summary>
        /// Based on each item's `IsSelected` flag, not on `SelectedBatchProcessingItem`. The result
        /// is a snapshot array, so callers may add or remove items while looping over it.
        /// </summary>
        private IEnumerable<IBatchProcessingItem> SelectedBatchProcessingItems
        {
            get { return (Items.Where(it => it.IsSelected)).ToArray(); }
        }

        /// <summary>
        /// Reads `Data` from the current provider. When no provider has been assigned yet, this
        /// throws a `NullReferenceException`, which `LoadIntoViewModel` catches.
        /// </summary>
        private IBatchableFunctionViewModel SelectedBatchableFunctionViewModel { get { return (IBatchableFunctionViewModel)selectedFunctionDataContext.Data; } }

        #endregion Properties

        #region Commands
        public ICommand HideBatchViewCommand { get; private set; }

        public ICommand MoveBatchItemDownCommand { get; private set; }

        public ICommand MoveBatchItemUpCommand { get; private set; }

        public ICommand RemoveBatchItemCommand { get; private set; }

        public ICommand RemoveAllBatchItemsCommand { get; private set; }

        public ICommand CheckAllBatchItemsCommand { get; private set; }

        public ICommand CheckThisItemCommand { get; private set; }

        public ICommand ShowNamingOptionsCommand { get; private set; }

        public ICommand SaveListCommand { get; private set; }

        public ICommand LoadListCommand { get; private set; }

        #endregion Commands

        /// <summary>
        /// Acts on the shared accessor, so it switches the whole processing view into single-method
        /// mode.
        /// </summary>
        private static void HideBatchViewExecuted(object obj)
        {
            // switch to single method
            ProcessingViewModelsAccessor.GetCurrent().IsInSingleMode = true;
        }

        /// <summary>
        /// Opens the options for the `BatchResult` indexed name. `GetNamingRule` clones the same
        /// entry, so what is edited here is what the next run uses.
        /// </summary>
        private static void ShowNamingOptionsExecuted(object sender)
        {
            DoShowNamingOptions("BatchResult");
        }

        /// <summary>
        /// Items are moved only while a next slot exists. Example: with 3 items and index 2, the
        /// test 3 &gt; 3 fails and nothing moves.
        /// </summary>
        private void MoveBatchItemDownExecuted(object sender)
        {
            int selectedIndex = Items.IndexOf(SelectedBatchProcessingItem);
            if (selectedIndex >= 0 && Items.Count > selectedIndex + 1)
                Items.Move(selectedIndex, selectedIndex + 1);
        }

        /// <summary>
        /// The first item (index 0) stays where it is.
        /// </summary>
        private void MoveBatchItemUpExecuted(object sender)
        {
            if (SelectedBatchProcessingItem != null)
            {
                int selectedIndex = Items.IndexOf(SelectedBatchProcessingItem);
                if (selectedIndex > 0)
                    Items.Move(selectedIndex, selectedIndex - 1);
            }
        }

        /// <summary>
        /// Loops over a copy of the checked items and disposes only those that were actually
        /// removed. After each removal the first remaining item becomes current, or null once the
        /// list is empty.
        /// </summary>
        private void RemoveBatchItemExecuted(object sender)
        {
            foreach (var item in SelectedBatchProcessingItems.ToList())
            {
                if (Items.Remove(item))
                {
                    item.Dispose();
                    SelectedBatchProcessingItem = Items.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Every item is disposed before the collection is cleared. The null selection then
        /// disables the parameter panel.
        /// </summary>
        private void RemoveAllBatchItemsExecuted(object sender)
        {
            foreach (var item in Items.ToList())
            {
                item.Dispose();
            }
            Items.Clear();
            SelectedBatchProcessingItem = null;
        }

        private void CheckAllBatchItemsExecuted(object sender)
        {
            CheckAllItems();
        }

        /// <summary>
        /// The panel's values are stored into the current item first, so that item is checked with
        /// what is on screen. Each checked item is then loaded into the shared view model, checked,
        /// and the result is stored on both the view model and the item. Finally the original item
        /// is reloaded so the panel shows it again.
        /// </summary>
        private void CheckSelectedBatchItemExecuted(object sender)
        {
            IBatchProcessingItem item = SelectedBatchProcessingItem;
            StoreActiveFunctionToItem(item);
            foreach (var batchItem in SelectedBatchProcessingItems)
            {
                IBatchableFunctionViewModel viewModel = LoadIntoViewModel(batchItem);
                var consistencyInfo = viewModel.CheckConsistency();
                viewModel.ConsistencyInfo = consistencyInfo;
                batchItem.InfoSet.ConsistencyInfo = consistencyInfo;
            }
            LoadIntoViewModel(item);
        }

        /// <summary>
        /// The chosen folder becomes the default for items added later. It is also written into
        /// every checked item, but only while a current item exists, and the current function's
        /// batch context is then refreshed.
        /// </summary>
        private void BrowseForBatchProcessingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();

            dialog.Description = localizer.GetString("ImageProcessing_Browse", "Browse...");
            dialog.SelectedPath = DefaultOutputFolder;

            bool? result = dialog.ShowDialog(System.Windows.Application.Current.MainWindow);
            if (result == true)
            {
                DefaultOutputFolder = dialog.SelectedPath;
                if (SelectedBatchProcessingItem != null)
                {
                    foreach (var item in SelectedBatchProcessingItems.ToArray())
                        item.InfoSet.OutputStoragePath = dialog.SelectedPath;
                    UpdateSelectedItemBatchContextForActiveFcn();
                }
            }
        }

        private void AddItemToBatchProcessingListExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.MyDocuments);
            openFileDialog.Title = Localizer.Instance.GetString("ImageProcessing_DlgAddFilesTitle", "Add files to Batch");
            openFileDialog.Multiselect = true;

            CommonFileDialogFilterCollection dialogFilterCollection = new CommonFileDialogFilterCollection();

            // The filters are added in this order: grouped types, single types, the all-supported
            // entry (its index is returned), and a localized "All Files" entry last. The dialog
            // preselects the entry just after the returned index.
            FileTypeInfoPool.AddGroupedCommonFileFilters(dialogFilterCollection, FileTypeUsage.Load);
            FileTypeInfoPool.AddCommonFileFilters(dialogFilterCollection, FileTypeUsage.Load);
            int index = FileTypeInfoPool.AddAllSupportedCommonFileFilters(dialogFilterCollection, FileTypeUsage.Load);
            dialogFilterCollection.Add(new CommonFileDialogFilter(Localizer.Instance.GetString("ImageProcessing_DlgAddFilesFilterExpr", "All Files"), "*"));

            openFileDialog.Filter = dialogFilterCollection.ToString();
            openFileDialog.FilterIndex = index + 1;

            bool? result = openFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow, "ImagePath");
            if (result == true)
            {
                AddBatchProcessingItems(openFileDialog.FileNames);
            }
        }

        /// <summary>
        /// Adding files needs a selected function, because `AddBatchProcessingItem` ignores files
        /// while `SelectedFunction` is null.
        /// </summary>
        private void CanExecuteAddItemToBatchProcessingList(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsFunctionAvailable;
        }

        /// <summary>
        /// Loads the list of batch processing items from an XML file.
        /// </summary>
        private void LoadListExecuted(object sender)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog() { AddExtension = true, Filter = localizer.GetString("ImageProcessing_DlgFilterExpr", XmlBatchListDlgFilter), Title = localizer.GetString("ImageProcessing_LoadListDlgTitle", "Load list"), RestoreDirectory = true };

            bool? result = openFileDialog.ShowDialog();

            if (result == true)
            {
                try
                {
                    using (FileStream file = File.OpenRead(openFileDialog.FileName))
                    {
                        IXStorage xmlData = new Zenlelio.Micro.XStorage();
                        xmlData.Load(file);

                        foreach (var oldItem in Items.ToList())
                        {
                            oldItem.Dispose();
                        }
                        Items.Clear();
                        // The flag is read before the items so that the output-path choice below
                        // follows it. A missing element yields `false` through `FirstOrDefault`.
                        // Assigning the flag also runs `SetOutputFoldersSameAsInputFolder`, at
                        // this point over an empty list.
                        UseInputFolderAsOutputFolder = xmlData.GetElements("UseInputFolderAsOutputFolder")
                             .Select(element => element.GetValue(false)).FirstOrDefault();

                        IXStorage[] itemElems = xmlData.GetElements("Item");
                        foreach (IXStorage itemElem in itemElems)
                        {
                            string fullPath = itemElem.GetAttributeValue("FullPath", string.Empty);
                            // While the input folder is used, the item is created with an empty
                            // output path. `GenerateOutputName` then takes the folder of the input
                            // file.
                            string outputStoragePath = UseInputFolderAsOutputFolder ? string.Empty : itemElem.GetAttributeValue("OutputStoragePath", string.Empty);
                            string datacontextKey = itemElem.GetAttributeValue("DataContextId", string.Empty);
                            string method = itemElem.GetAttributeValue("Method", string.Empty);
                            IBatchProcessingItem item = new BatchProcessingItem(fullPath, outputStoragePath, datacontextKey);
                            // The saved layout nests the function storage one level inside the
                            // `FnParamStorage` element, as `SetElement` writes it on save. The
                            // first child holds the actual parameters and replaces the item's
                            // nodes.
                            IXStorage fnParamStorageOdd = itemElem.GetElement("FnParamStorage");
                            IXStorage fnParamStorageEven = fnParamStorageOdd.GetElements().FirstOrDefault();
                            item.FnParamStorage.ReplaceNodes(fnParamStorageEven);
                            item.InfoSet.Method = method;
                            Items.Add(item);
                        }
                        // Makes the first loaded item current, which loads its parameters into the
                        // panel.
                        SelectedBatchProcessingItem = Items.FirstOrDefault();
                    }
                    string message = string.Format(localizer.GetString("ImageProcessing_SuccessLoadingFile", "Loading of {0} ok."), openFileDialog.FileName);
                    LocalEventLog.Instance.Add(LocalEventType.Info, message);
                }
                catch (IOException exception)
                {
                    var message = string.Format(localizer.GetString("ImageProcessing_ErrorLoadingFile", "Failed loading {0}. {1}"), openFileDialog.FileName, exception.Message);
                    ExtendedMessageBox.Show(message, System.Windows.Application.Current.MainWindow.Title);
                }

            }
        }

        /// <summary>
        /// Saves the list of batch processing items to an XML file.
        /// </summary>
        private void SaveListExecuted(object sender)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog() { AddExtension = true, Filter = localizer.GetString("ImageProcessing_DlgFilterExpr", XmlBatchListDlgFilter), Title = localizer.GetString("ImageProcessing_SaveListDlgTitle", "Save list"), FileName = localizer.GetString("ImageProcessing_FileDlgDefaultName", "Beispiel.czbtch"), RestoreDirectory = true };

            bool? result = saveFileDialog.ShowDialog();

            if (result == true)
            {
                try
                {
                    using (FileStream file = File.OpenWrite(saveFileDialog.FileName))
                    {
                        // `File.OpenWrite` does not truncate an existing file, so its length is
                        // set to zero to avoid leftover bytes when the new list is shorter than
                        // the old one.
                        file.SetLength(0);
                        IXStorage xmlData = new XStorage("BatchProcessingItems");
                        // The flag is written before the items. `OutputStoragePath` is saved only
                        // when the flag is off, matching the load path, which ignores that
                        // attribute while the flag is on.
                        xmlData.AddElementValue("UseInputFolderAsOutputFolder", UseInputFolderAsOutputFolder);

                        foreach (var item in Items)
                        {
                            IXStorage xitem = xmlData.AddElement("Item");
                            xitem.SetAttributeValue("FullPath", item.InfoSet.FullPath);
                            if (!UseInputFolderAsOutputFolder)
                            {
                                xitem.SetAttributeValue("OutputStoragePath", item.InfoSet.OutputStoragePath);
                            }
                            xitem.SetAttributeValue("Method", item.InfoSet.Method);
                            // The data-context name is saved under `DataContextId`, and loading
                            // passes it back to the `BatchProcessingItem` constructor.
                            xitem.SetAttributeValue("DataContextId", item.DataContextName);
                            IXStorage xparamStorage = xitem.AddElement("FnParamStorage");
                            // Nests the item's function storage inside a `FnParamStorage` element.
                            // Loading unwraps it by taking the first child.
                            xparamStorage.SetElement(item.FnParamStorage);
                        }

                        xmlData.Save(file);
                    }

                    string message = string.Format(localizer.GetString("ImageProcessing_SuccessSavingFile", "Saving of {0} ok."), saveFileDialog.FileName);
                    LocalEventLog.Instance.Add(LocalEventType.Info, message);
                    // On success the message is also shown in a message box, which loading does
                    // not do.
                    ExtendedMessageBox.Show(message, System.Windows.Application.Current.MainWindow.Title);
                }
                catch (IOException exception)
                {
                    var message = string.Format(localizer.GetString("ImageProcessing_ErrorSavingFile", "Failed saving {0}. {1}"), saveFileDialog.FileName, exception.Message);
                    LocalEventLog.Instance.Add(LocalEventType.Error, message);
                    ExtendedMessageBox.Show(message, System.Windows.Application.Current.MainWindow.Title);
                }
            }
        }

        /// <summary>
        /// Browse and add are bound as application-wide routed commands, and the rest are relay
        /// commands on this instance. Remove and save are enabled only while the list is not empty.
        /// </summary>
        private void ConfigureCommands()
        {
            Zenlelio.Micro.Application.ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.BrowseForBatchProcessing, BrowseForBatchProcessingExecuted);
            Zenlelio.Micro.Application.ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.AddItemToBatchProcessingList, AddItemToBatchProcessingListExecuted, CanExecuteAddItemToBatchProcessingList);
            HideBatchViewCommand = new RelayCommand(HideBatchViewExecuted);
            MoveBatchItemUpCommand = new RelayCommand(MoveBatchItemUpExecuted);
            MoveBatchItemDownCommand = new RelayCommand(MoveBatchItemDownExecuted);
            RemoveBatchItemCommand = new RelayCommand(RemoveBatchItemExecuted, o => Items.Count > 0);
            RemoveAllBatchItemsCommand = new RelayCommand(RemoveAllBatchItemsExecuted);
            CheckAllBatchItemsCommand = new RelayCommand(CheckAllBatchItemsExecuted);
            CheckThisItemCommand = new RelayCommand(CheckSelectedBatchItemExecuted);
            ConfigureCopyPasteCommands();
            ConfigureBatchRunnerCommands();
            ShowNamingOptionsCommand = new RelayCommand(ShowNamingOptionsExecuted);
            SaveListCommand = new RelayCommand(SaveListExecuted, o => Items.Count > 0);
            LoadListCommand = new RelayCommand(LoadListExecuted);
        }

        #region Copy/Paste Support

        public ICommand CopyBatchItemParametersCommand { get; private set; }

        public ICommand PasteBatchItemParametersCommand { get; private set; }

        public bool CanCopy
        {
            get
            {
                return CopyPasteImpl.CanCopy(SelectedBatchProcessingItem,
                    SelectedBatchableFunctionViewModel);
            }
        }

        /// <summary>
        /// Reads and parses the clipboard every time the enabled state is queried.
        /// </summary>
        public bool CanPaste
        {
            get { return new CopyPasteImpl(this).CanPaste(); }
        }

        public void Copy()
        {
            CopyPasteImpl.CopyParameters(SelectedBatchProcessingItem, SelectedBatchableFunctionViewModel);
        }

        public void Paste()
        {
            new CopyPasteImpl(this).PasteParameters();
        }

        private void CopyParametersExecuted(object sender)
        {
            Copy();
        }

        private void PasteParametersExecuted(object sender)
        {
            Paste();
        }


        private void ConfigureCopyPasteCommands()
        {
            CopyBatchItemParametersCommand = new RelayCommand(CopyParametersExecuted);
            PasteBatchItemParametersCommand = new RelayCommand(PasteParametersExecuted);
        }
        #endregion Copy/Paste Support

        #region Batch Runner

        /// <summary>
        /// Loads the item's input and function parameters into `function`. The consistency check
        /// runs only while the item's state is still `Undefined`. Any state other than `Ok` marks the
        /// item `Failed` and returns false, so the caller skips it.
        /// </summary>
        private static bool PrepareForExecution(FunctionBase function, IBatchProcessingItem item)
        {
            SetFunctionFromItem(function, item);
            if (item.InfoSet.ConsistencyState == BatchProcessingParameterConsistencyState.Undefined)
            {
                item.InfoSet.ConsistencyInfo = ((IBatchableFunction)function).CheckConsistency();
            }
            if (item.InfoSet.ConsistencyState != BatchProcessingParameterConsistencyState.Ok)
            {
                item.InfoSet.State = BatchProcessingResult.Failed;
                return false;
            }
            return true;
        }

        private void ApplyToOne(IBatchProcessingItem item, IndexedName namingRule)
        {
            // A new function instance is created for every item, so settings from the previous
            // item are not reused.
            currentFunction = GetFunctionObjFromContextNameStr(item.DataContextName, true);
            IBatchableFunction batchableFunction = (IBatchableFunction)currentFunction;
            // The context combines the per-run local dictionary, the long-lived global store, the
            // item's output folder and the cloned naming rule.
            BatchInfoBlock batchContext = new BatchInfoBlock(relaysetLocal, batchStoreGlobal, item.InfoSet.OutputStoragePath, namingRule);
            batchableFunction.BatchContext = batchContext;
            // When the check fails, the method returns here with the item already marked `Failed`.
            if (!PrepareForExecution(currentFunction, item))
            {
                item.DisposeDoc();
                return;
            }

            item.InfoSet.State = BatchProcessingResult.Undefined;
            currentFunction.SetInputImages(new IImage[] { (IImage)item.Input });
            batchableFunction.LoadFromXml(item.FnParamStorage);
            // The context is assigned again after the parameters are loaded, so execution uses
            // this item's context whatever `LoadFromXml` may have set.
            batchableFunction.BatchContext = batchContext;
            // Every writable output or modified-image property gets a fresh document before
            // execution.
            SetAllOutputImagesToNewImageDocument(currentFunction);
            item.InfoSet.State = BatchProcessingResult.Runnig;
            // Binds this worker thread's synchronization context to the dispatcher that created
            // the input image, so work the function posts through the context runs on that
            // dispatcher.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(item.Input.CreatingDispatcher));
            // The function's own job entry is hidden and dirty handling is turned off. The batch's
            // `ProgressJob` is the job shown to the user.
            currentFunction.IsJobmanagerVisible = false;
            ImageProcessingFunction imageProcessingFunction = currentFunction as ImageProcessingFunction;
            if (imageProcessingFunction != null)
            {
                imageProcessingFunction.UseDirtyHandling = false;
            }
            // Wraps the function so that it runs with its documents locked and a license check
            // before `Execute`.
            GeneralizedFunction generalizedFunction = new GeneralizedFunctionBuilder(currentFunction).WithLockedDocuments().WithLicenseCheck().GetFunction();
            generalizedFunction.Execute();
            if (currentFunction.CompletionStatus == CompletionStatus.Normal)
            {
                // Only the first modified image is saved, because the loop ends with `break` after
                // one pass.
                foreach (ImageDocument resultImage in currentFunction.GetModifiedImages())
                {
                    string outputFileName = string.Empty;
                    // The result keeps its own file name unless it is the input document itself or
                    // has no file info. An empty name, or one already open, is replaced by a name
                    // from the naming rule.
                    if (!ReferenceEquals(resultImage, item.Input) && resultImage.FileInfo != null)
                    {
                        outputFileName = resultImage.FileInfo.FullName;
                    }
                    bool isAlreadyOpen = OpenDocumentsManager.Instance.TryFindItemByFileName(outputFileName) != null;
                    if (outputFileName == string.Empty || isAlreadyOpen)
                    {
                        outputFileName = GenerateOutputName(item, namingRule);
                    }
                    string extension = Path.GetExtension(outputFileName);
                    // Any extension other than `.czi` or `.zisraw` is replaced. Example:
                    // `cells_Proc.tif` becomes `cells_Proc.czi`.
                    if (string.Compare(extension, ".czi", StringComparison.OrdinalIgnoreCase) != 0 && string.Compare(extension, ".zisraw", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        outputFileName = Path.ChangeExtension(outputFileName, ".czi");
                    }
                    // When the name was already open, a copy is saved under the generated name and
                    // a warning is logged. Otherwise the document itself is saved to the new path.
                    if (isAlreadyOpen)
                    {
                        resultImage.SaveCopy(outputFileName);
                        string message = Localizer.Instance.GetStringFormat("ImageProcessing_MsgHadToUseDifferentFileNameAsFileAlreadyOpen", "Batch result for item {0} was saved under name {1}, because file is already open in ZEN.", item, outputFileName);
                        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, message));
                    }
                    else
                    {
                        resultImage.SaveAs(outputFileName);
                    }
                    item.InfoSet.OutputName = resultImage.FileName;
                    resultImage.Close();
                    break;
                }
                item.InfoSet.State = BatchProcessingResult.Success;
                string successMessage = Localizer.Instance.GetStringFormat("ImageProcessing_MsgProcessedItemSuccess", "processed {0} successfully.", item);
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Information, successMessage));
            }
            else if (currentFunction.CompletionStatus == CompletionStatus.ErrorOccurred)
            {
                item.InfoSet.State = BatchProcessingResult.Failed;
                HandleException(currentFunction.LastError);
            }
            item.DisposeDoc();
        }

        /// <summary>
        /// Logs a warning whose title is the exception's type name and whose text is the localized
        /// message.
        /// </summary>
        private static void HandleException(Exception exception)
        {
            string message = Localizer.Instance.GetStringFormat("ImageProcessing_MsgErrorWhileProcessingBatch", "An Error in Batch processing occurred:  {0}", exception.Message);
            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, exception.GetType().Name, message));
        }

        /// <summary>
        /// Runs on the calling thread. The panel is stored into the current item and every item is
        /// checked. If any item is not `Ok` the whole run is abandoned, leaving only the log
        /// entries from the checks. Otherwise a snapshot array is handed to a new thread.
        /// </summary>
        private void ApplyBatchToGiven([NotNull] IEnumerable<IBatchProcessingItem> selectedItems)
        {
            StoreActiveFunctionToItem(selectedBatchProcessingItem);
            IBatchProcessingItem[] items = selectedItems.ToArray();
            foreach (var item in items)
            {
                CheckItem(item);
            }
            bool allItemsConsistent = items.All(item => item.InfoSet.ConsistencyState == BatchProcessingParameterConsistencyState.Ok);
            if (!allItemsConsistent)
                return;

            Thread batchThread = new Thread(ApplyBatchToGivenInternal) { Name = "Batcher" };
            batchThread.Start(items);
        }

        /// <summary>
        /// Body of the `Batcher` thread. The completed handle is reset before the started handle is
        /// set, so waiters never see both signalled at once. The `finally` block restores the
        /// counters, `currentFunction` and the enabled flag, and removes the job even when setup
        /// throws.
        /// </summary>
        private void ApplyBatchToGivenInternal(object selectedItemsObj)
        {
            IEnumerable<IBatchProcessingItem> selectedItems = (IEnumerable<IBatchProcessingItem>)selectedItemsObj;
            IndexedName namingRule = GetNamingRule();
            currentItemIdx = 0;
            IBatchProcessingItem[] items = selectedItems.ToArray();
            numberOfItems = items.Length;
            relaysetLocal = new Dictionary<string, object>();
            isCompletedHandle.Reset();
            isStartedHandle.Set();
            ProgressJob job = null;
            try
            {
                job = ProgressJob.Create(this, this, this);
                // The job is created, updated and added only after the handles and counters are
                // set, so its first progress query already sees the item count.
                IsBatchControlEnabled = false;
                job.Update();
                ApplicationJobManager.Instance.Add(job);
                // Each item is cast to the concrete `BatchProcessingItem` type here.
                foreach (BatchProcessingItem item in items)
                {
                    try
                    {
                        // An exception from one item marks it `Failed` and the loop goes on with
                        // the next item.
                        ApplyToOne(item, namingRule);
                    }
                    catch (Exception exception)
                    {
                        item.InfoSet.State = BatchProcessingResult.Failed;
                        HandleException(exception);
                        item.DisposeDoc();
                    }
                    // Cancellation is noticed through the job's `LastError` after the item
                    // returns. The item is marked `Cancelled` and no further items run.
                    if (job.LastError is OperationCanceledException)
                    {
                        item.InfoSet.State = BatchProcessingResult.Cancelled;
                        break;
                    }
                    currentItemIdx++;
                }
            }
            finally
            {
                isStartedHandle.Reset();
                isCompletedHandle.Set();
                currentItemIdx = 0;
                numberOfItems = 0;
                currentFunction = null;
                IsBatchControlEnabled = true;
                if (job != null)
                {
                    ApplicationJobManager.Instance.Remove(job);
                }
            }
        }

        /// <summary>
        /// Runs only the checked items. The command is enabled only while a current item exists.
        /// </summary>
        private void RunSelectedExecuted(object sender)
        {
            IBatchProcessingItem[] items = SelectedBatchProcessingItems.ToArray();
            LocalEventLog.Instance.Add(LocalEventType.Info, string.Format("Going to run {0} list items", items.Length));
            ApplyBatchToGiven(items);
        }

        private void ConfigureBatchRunnerCommands()
        {
            RunSelectedItemCommand = new RelayCommand(RunSelectedExecuted, o => SelectedBatchProcessingItem != null);
        }

        /// <summary>
        /// Builds the output name from the input name, with dots replaced. Example: input
        /// `C:\d\a.b.tif` gives base name `a_b` and extension `.tif`; with the flag on, the folder
        /// is `C:\d`. If the naming rule returns nothing, the fallback is `&lt;guid&gt;_a_b.tif` in
        /// that folder.
        /// </summary>
        private string GenerateOutputName(IBatchProcessingItem item, IndexedName namingRule)
        {
            string inputPath = item.InfoSet.FullPath;
            // Prefixing an empty string turns a null file name into an empty string before
            // `Replace` is called.
            string baseName = (string.Empty + Path.GetFileNameWithoutExtension(inputPath)).Replace('.', '_');
            string outputFolder = item.InfoSet.OutputStoragePath;
            string extension = Path.GetExtension(inputPath);
            if (UseInputFolderAsOutputFolder)
            {
                outputFolder = Path.GetDirectoryName(inputPath);
            }
            string outputName = namingRule.CreateNewFileName(currentFunction.Name, baseName, outputFolder, extension, false);
            if (string.IsNullOrEmpty(outputName))
            {
                outputName = string.Concat(Guid.NewGuid(), "_", Path.ChangeExtension(baseName, extension));
                outputName = Path.Combine(outputFolder, outputName);
            }
            return outputName;
        }

        #endregion Batch Runner

        /// <summary>
        /// `Items` must exist before `AddConfiguredMethods` runs. Selecting the first tree entry
        /// reaches `SelectFunctionTreeItem`, which reads the checked items. The localizer is
        /// assigned only after that selection has happened.
        /// </summary>
        public BatchProcessingViewModel()
        {
            Items = new ObservableCollection<IBatchProcessingItem>();
            AddConfiguredMethods(FunctionsTree, ConfigurationManager.Instance.UIConfiguration.BatchProcessingMethods);
            ConfigureCommands();
            localizer = Localizer.Instance;
            DefaultOutputFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonDocuments);
        }

        #region Public Methods

        /// <summary>
        /// Returns a clone, so a run works on its own copy of the shared `BatchResult` rule.
        /// </summary>
        public static IndexedName GetNamingRule()
        {
            return ApplicationInfo.Instance.IndexedNames["BatchResult"].Clone();
        }

        /// <summary>
        /// After each file is added, the first item becomes current if none is current yet.
        /// </summary>
        public void AddBatchProcessingItems(IEnumerable<string> filenames)
        {
            foreach (string filename in filenames)
            {
                AddBatchProcessingItem(filename);
                if (SelectedBatchProcessingItem == null && Items.Count > 0)
                {
                    SelectedBatchProcessingItem = Items[0];
                }
            }
        }

        /// <summary>
        /// Force a check on all processing items, setting the items to either executable or error mode.
        /// </summary>
        public void CheckAllItems()
        {
            StoreActiveFunctionToItem(SelectedBatchProcessingItem);
            foreach (var item in Items.ToArray())
            {
                CheckItem(item);
            }
            string stat = Localizer.Instance.GetString("ImageProcessing_MsgFinishedCheckingItems", "finished Checking");
            LocalEventLog.Instance.Add(LocalEventType.Info, stat);
        }

        /// <summary>
        /// Feeds the file applies the given function and saves the result to outputpath
        /// </summary>
        public void ApplyBatchAsync()
        {
            ApplyBatchToGiven(Items);
        }

        /// <summary>
        /// Validate a BatchItemEntry. The ConsistencyInfo of it will be configured, which indicates succesfull or not.
        /// </summary>
        private void CheckItem(IBatchProcessingItem item)
        {
            Localizer loc = Localizer.Instance;
            var stat = loc.GetStringFormat("ImageProcessing_MsgCheckingItem", "Checking {0}", item);
            LocalEventLog.Instance.Add(LocalEventType.Info, stat);
            item.InfoSet.ConsistencyInfo = new ConsistencyInfoGeneral();
            // An unknown context name throws from `GetFunctionObjFromContextNameStr`. A null
            // result therefore means only that the function is not an `IBatchableFunction`.
            IBatchableFunction fnObj = GetFunctionObjFromContextNameStr(item.DataContextName, true) as IBatchableFunction;
            if (fnObj == null)
            {
                string message = loc.GetStringFormat("ImageProcessing_MsgErrorFunctionCanNotBeInstanciated", "Error occured. Function can not be instanciated: {0}", item.DataContextName);
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, message));
                return;
            }
            DocumentBase openDocument = OpenDocumentsManager.Instance.TryFindItemByFileName(item.InfoSet.FullPath);
            ImageProcessingAttribute attr = ((FunctionBase)fnObj).GetImageProcessingAttribute();
            if (openDocument != null && attr != null && attr.CanProcessInPlace && attr.MaxOutputImageCount == 0)
            {
                // The localized text holds a title and a description separated by `|`, and both
                // parts are used.
                string[] msg = loc.GetString("ImageProcessing_MsgErrorCanNotInplaceProcessOpenDocs", "File open|Can't handle open files with inplace-proc-fcn. Close file.").Split('|');
                item.InfoSet.ConsistencyInfo = new ConsistencyInfoGeneral(new[] { new Issue(msg[0], msg[1]) });
            }
            string[] msgg;
            if (!FunctionLicensing.IsLicensed(fnObj.GetType()))
            {
                msgg = loc.GetString("ImageProcessing_MsgErrorProcessingFcnNotLicensed", "Function not licensed|Can't continue with unlicensed functions. sorry.").Split('|');
                item.InfoSet.ConsistencyInfo = new ConsistencyInfoGeneral(new[] { new Issue(msgg[0], msgg[1]) });
            }
            if (item.InfoSet.ConsistencyState == BatchProcessingParameterConsistencyState.Inconsistent)
            {
                string mess = loc.GetStringFormat("ImageProcessing_IssuesEncountered", "Issues in {0}", item.Id);
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, mess, item.InfoSet.ConsistencyInfo.ToString()));
            }
            else
            {
                fnObj.BatchContext = new BatchInfoBlock(null, batchStoreGlobal, item.InfoSet.OutputStoragePath);
                SetFunctionFromItem((FunctionBase)fnObj, item);
                IConsistencyInfo consistency = fnObj.CheckConsistency();
                fnObj.ConsistencyInfo = consistency;
                item.InfoSet.ConsistencyInfo = consistency;
                if (!consistency.IsConsistent)
                {
                    string mess = loc.GetStringFormat("ImageProcessing_IssuesEncountered", "Issues in {0}", item.Id);
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, mess, consistency.ToString()));
                }
            }
        }
        /// <param name="ifun">the function to get the settings.</param>
        /// <param name="item">The source container of parameters.</param>
        private static void SetFunctionFromItem(FunctionBase ifun, IBatchProcessingItem item)
        {
            if (item != null && ifun != null)
            {
                 ifun.SetInputImages(new IImage[] { (IImage)item.Input });
                 ((IXPersistable)ifun).LoadFromXml(item.FnParamStorage);
            }
        }

        /// <summary>
        /// Looks up the registered object by its data-context name, and throws when it is missing
        /// or does not implement `IGetFunction`. With `getBrandNewFunctionInstance` false, it
        /// returns the registered view model's own function. Otherwise it returns a new instance:
        /// for `DeconvolutionViewModel`, a whole new view model's function; for any other type, a
        /// function built through its parameterless constructor.
        /// </summary>
        private static FunctionBase GetFunctionObjFromContextNameStr(string datacontextName, bool getBrandNewFunctionInstance)
        {
            object targetObject = ObjectNamespaceDictionary.Instance.GetObjectInstance(datacontextName);
            if (targetObject == null)
            {
                throw new ApplicationException(string.Format("DataContextEntry-Attribute with \"{0}\" is not declared on any type in any assembly.", datacontextName));
            }

            if (targetObject is IGetFunction)
            {
                var tempFunction = ((IGetFunction)targetObject).GetFunction();
                if (getBrandNewFunctionInstance)
                {
                    // Only the deconvolution function may not be instanciated again. 
                    // The reason for that is that this function does some stuff in its constructor
                    // ...and provides relaySet and so on..
                    if (targetObject.GetType().Name == "DeconvolutionViewModel")
                    {
                        IGetFunction viewModel = Activator.CreateInstance(targetObject.GetType()) as IGetFunction;
                        return viewModel.GetFunction();
                    }
                    else
                        return Activator.CreateInstance(tempFunction.GetType()) as FunctionBase;
                }
                else
                    return tempFunction;
            }
            else
                throw new ApplicationException("Can't get active function from view model provided. This must not ever happen.");
        }

        /// <summary>
        /// Fills the one shared parameter view model from the item. The change handler is detached
        /// while loading, so filling the panel does not clear the item's consistency info, and it
        /// is attached again at the end. A `NullReferenceException`, for example before any data
        /// context exists, gives null.
        /// </summary>
        private IBatchableFunctionViewModel LoadIntoViewModel([CanBeNull] IBatchProcessingItem item)
        {
            if (item == null)
                return null;
            try
            {
                var viewModel = SelectedBatchableFunctionViewModel;
                viewModel.PropertyChanged -= OnFcnViewModelPropertyChanged;
                viewModel.ResetFunctionParameters();
                viewModel.SetInput(item.Input as ImageDocument);
                viewModel.LoadFromXml(item.ParameterStorage);
                viewModel.BatchContext = new BatchInfoBlock(relaysetLocal, batchStoreGlobal, item.InfoSet.OutputStoragePath);
                viewModel.ConsistencyInfo = item.InfoSet.ConsistencyInfo;
                viewModel.PropertyChanged += OnFcnViewModelPropertyChanged;
                return viewModel;
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }

        /*
         * Executed indirectly by run option
         */
        public void StoreActiveFunctionToItem(IBatchProcessingItem item)
        {
            if (SelectedFunction != null && item != null)
            {
                object viewModel = selectedFunctionDataContext.Data;
                ((IXPersistable)viewModel).SaveToXml(item.ParameterStorage);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Skipped when there is no application context. While active, it makes sure the
        /// alternative center area is a `BatchProcessingCenterScreenControl`, creating one only
        /// when it is missing or of another type. Whether that area is shown always follows
        /// `IsActive`.
        /// </summary>
        protected override void OnIsActiveChanged()
        {
            if (ApplicationContext.Current != null)
            {
                if (IsActive)
                {
                    if (ConfigurationManager.Instance.UIConfiguration.AlternativeCenterScreenArea == null || ConfigurationManager.Instance.UIConfiguration.AlternativeCenterScreenArea.GetType() != typeof(BatchProcessingCenterScreenControl))
                    {
                        ConfigurationManager.Instance.UIConfiguration.AlternativeCenterScreenArea = new BatchProcessingCenterScreenControl();
                    }
                }
                ConfigurationManager.Instance.UIConfiguration.ShowAlternativeCenterScreenArea = IsActive;
            }
        }

        /// <summary>
        /// Ignored when no function is selected, or when an item's `Id` already equals the file
        /// name. The output path is the explicit argument, then the default folder, then empty.
        /// Files that fail `IsFileMostProbablyValid`, and null-reference or I/O failures, are
        /// skipped silently.
        /// </summary>
        private void AddBatchProcessingItem(string filename, string outputPathOpt = null)
        {
            if (SelectedFunction == null)
                return;
            if (Items.ToList().Find(x => x.Id == filename) != null)
                return;

            string outputPath = string.Empty;
            if (!string.IsNullOrEmpty(outputPathOpt))
            {
                outputPath = outputPathOpt;
            }
            else if (!string.IsNullOrEmpty(DefaultOutputFolder))
            {
                outputPath = DefaultOutputFolder;
            }
            try
            {
                if (IsFileMostProbablyValid(filename))
                {
                    // The new item takes the current function's data context and method key. With
                    // the flag on, the output folder becomes the input file's folder.
                    IBatchProcessingItem item = new BatchProcessingItem(filename, outputPath, SelectedFunctionTreeItem.DataContext);
                    item.InfoSet.Method = SelectedFunction.Key;
                    if (UseInputFolderAsOutputFolder)
                    {
                        item.InfoSet.OutputStoragePath = Path.GetDirectoryName(filename);
                    }
                    bool isFirstItem = !Items.Any();
                    Items.Add(item);
                    if (isFirstItem)
                    {
                        SelectedBatchProcessingItem = item;
                    }
                }
            }
            catch (NullReferenceException)
            {
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Detaches the change handler from the old view model before the provider is replaced. The
        /// tree item is stored even when it has no data context, but only one with a data context
        /// switches the provider and the control.
        /// </summary>
        private void SelectFunctionTreeItem(FunctionTreeItem value)
        {
            if (selectedFunctionDataContext != null)
            {
                INotifyPropertyChanged INotifyPropertyChanged = (INotifyPropertyChanged)selectedFunctionDataContext.Data;
                INotifyPropertyChanged.PropertyChanged -= OnFcnViewModelPropertyChanged;
            }
            selectedFunctionTreeItem = value;
            if (value != null  &&  !String.IsNullOrEmpty(value.DataContext))
            {
                selectedFunctionSource = value.Source;
                selectedFunctionDataContext = (DataSourceProvider)ObjectNamespaceDictionary.Instance[value.DataContext];

                InitializeControl();

                // Set the selected function-item/-batchItem to what the user wants. But only if it differ from what is set currently.
                foreach (var item in SelectedBatchProcessingItems.ToArray())
                {
                    try
                    {
                        // Checked items with another method or context are moved to the new
                        // function, and both of their parameter storages are cleared, so they
                        // start from the function's defaults. Failures for single items are
                        // swallowed.
                        if (item.InfoSet.Method != value.InternalName || item.DataContextName != value.DataContext)
                        {
                            item.InfoSet.Method = value.InternalName;
                            item.DataContextName = value.DataContext;
                            item.FnParamStorage.RemoveNodes();
                            item.ViewModelParamStorage.RemoveNodes();
                        }
                    }
                    catch (Exception)
                    {
                        // eat this
                    }
                }
                // Refills the panel from the current item under the new function.
                LoadIntoViewModel(SelectedBatchProcessingItem);
            }
        }

        private void OnFcnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IBatchProcessingItem selItem = SelectedBatchProcessingItem;
            if (selItem != null)
            {
                // `LoadIntoViewModel` attaches this handler only after loading, so only edits made
                // by the user reach this line.
                selItem.InfoSet.ConsistencyInfo = null; //Everytime the parameter-set changes we need to check consistence again. 
            }
        }

        private void InitializeControl()
        {
            // the datacontext key is actually already the full datacontent to initialize the parameter control.
            SelectedFunction = GetFunctionObjFromContextNameStr(selectedFunctionTreeItem.DataContext, false);
            // The data context is cleared first so that the setter's inequality test still sees a
            // change, and raises its notification, when the same provider is assigned again.
            FunctionParametersControlDataContext = null;
            FunctionParametersControlSource = selectedFunctionSource;
            FunctionParametersControlDataContext = selectedFunctionDataContext;
            if (SelectedFunction == null)
            {
                IsFunctionAvailable = false;
                return;
            }
            IsFunctionAvailable = true;
        }

        /*
         * This happens on UseInputFolderAsOutputFolder Changed.
         */
        private void SetOutputFoldersSameAsInputFolder()
        {
            //if the flag useInputFolderAsOutputFolder is true set all items output dirs to the folder of their input files.
            if (UseInputFolderAsOutputFolder)
            {
                foreach (var item in Items.ToArray())
                {
                    if (!String.IsNullOrEmpty(item.InfoSet.FullPath))
                        item.InfoSet.OutputStoragePath = Path.GetDirectoryName(item.InfoSet.FullPath);
                }
            }
            else //otherwise put back the default output dir that the user had defined for each file.
            {
                foreach (var item in Items.ToArray())
                {
                    // Each item gets back its memorized output path.
                    item.InfoSet.OutputStoragePath = item.InfoSet.MemorizedOutputStoragePath;
                }
            }
            // Only the current item's context is refreshed, because the shared function serves
            // just that item.
            UpdateSelectedItemBatchContextForActiveFcn();
        }

        private void UpdateSelectedItemBatchContextForActiveFcn()
        {
            IBatchProcessingItem selItem = SelectedBatchProcessingItem;
            if (selItem != null)
            {
                // Casts the selected function to `IBatchableFunction`, then gives it a context
                // that uses the current item's output folder.
                IBatchableFunction fcnModel = (IBatchableFunction)SelectedFunction;
                fcnModel.BatchContext = new BatchInfoBlock(relaysetLocal, batchStoreGlobal, selItem.InfoSet.OutputStoragePath);
            }
        }
        #endregion Private Methods

        /// <summary>
        /// Builds the method tree recursively. Entries with neither a source nor a function become
        /// groups, entries with a function become function leaves, and all others become leaves
        /// built from a data context and a source. Each level selects its first child at the end;
        /// the top-level call finishes last, so its first entry is the one that stays selected.
        /// </summary>
        private void AddConfiguredMethods([NotNull] FunctionTreeItem root, [NotNull] IEnumerable<Zenlelio.Micro.Application.Configuration.UIProcessingMethodsItem> collection)
        {
            foreach (var confItem in collection)
            {
                if (string.IsNullOrEmpty(confItem.Source) && string.IsNullOrEmpty(confItem.Function))
                {
                    FunctionTreeItem group = new FunctionTreeItem(null, confItem.Name, false, confItem.VisibilityBinding, confItem.IconSource, confItem.HelpID);
                    AddConfiguredMethods(group, confItem.Items);
                    root.Add(group);
                }
                else
                {
                    FunctionTreeItem leaf;
                    if (!string.IsNullOrEmpty(confItem.Function))
                    {
                        leaf = new FunctionTreeItem(confItem.Function, confItem.Name, true, confItem.VisibilityBinding, confItem.IconSource, confItem.HelpID);
                    }
                    else
                    {
                        leaf = new FunctionTreeItem(confItem.Name, confItem.DataContext, confItem.Source, confItem.VisibilityBinding, confItem.IconSource, confItem.HelpID);
                    }
                    root.Add(leaf);
                }
            }
            if (root.Count > 0)
                SelectedFunctionTreeItem = root.First();
        }

        /// <summary>
        /// Set all available writable Properties of type Image to a new ImageDocument-Object. 
        /// </summary>
        private static void SetAllOutputImagesToNewImageDocument(FunctionBase imageProcessingFunction)
        {
            IEnumerable<FunctionBaseExtensions.PropertyInfoFuncAttrPair> propertyAndAttributesPair = imageProcessingFunction.GetPropertiesAndAttributesOrderedMulti(FunctionPropertyCategories.OutputImage, FunctionPropertyCategories.PrimaryOutputImage);
            var candidatesToBeReplaced = propertyAndAttributesPair.Where(p => p.Prop.CanWrite);
            foreach (var imageProp in candidatesToBeReplaced)
            {
                imageProp.Prop.SetValue(imageProcessingFunction, new ImageDocument(), null);
            }
        }

        /// <summary>
        /// A relative name is resolved against the current directory first. The file must exist,
        /// have a registered file type with a codec, and be longer than zero bytes.
        /// </summary>
        private static bool IsFileMostProbablyValid(string testFileName)
        {
            if (string.IsNullOrEmpty(testFileName))
                return false;

            string testPath = (new FileInfo(testFileName)).FullName; // get absolute path to be safe.
            bool fileExists = File.Exists(testPath);
            if (fileExists)
            {
                var fti = FileTypeInfoPool.GetInfo(testPath);
                if (fti == null || fti.CodecType == null)
                    return false;

                if ((new FileInfo(testPath)).Length == 0)
                    return false;
                return true;
            }
            return false;
        }

        #region Inner classes
        
        /// <summary>
        /// Copying works through static helpers that need only the current item and view model.
        /// Pasting needs the owner to change the selection and the tree, so it uses an instance
        /// bound to the owner.
        /// </summary>
        private sealed class CopyPasteImpl
        {
            /// <summary>
            /// The BatchProcessingViewModel for copy and paste operations
            /// </summary>
            private readonly BatchProcessingViewModel owner;

            /// <summary>
            /// Construct a CopyPasteImpl with a given BatchProcessingViewModel
            /// </summary>
            /// <param name="owner">The BatchProcessingViewModel that should be used for operation.</param>
            public CopyPasteImpl(BatchProcessingViewModel owner)
            {
                this.owner = owner;
            }

            public static bool CanCopy(IBatchProcessingItem currentBatchProcessingItem,
                                       IBatchableFunctionViewModel currentViewModel)
            {
                return currentBatchProcessingItem != null && currentViewModel != null;
            }

            /// <summary>
            /// Writes the view model into the item's `ParameterStorage` and tags both storages with
            /// the function key. The tagged view-model storage goes to the clipboard as text.
            /// `CanPaste` later reads this `Function` attribute and matches it against the tree's
            /// internal names.
            /// </summary>
            public static void CopyParameters(IBatchProcessingItem currentBatchProcessingItem,
                                              IBatchableFunctionViewModel currentViewModel)
            {
                if (currentBatchProcessingItem == null || currentViewModel == null)
                    return;

                IXStorage batchItemStorage = currentBatchProcessingItem.ParameterStorage;
                IXStorage functionStorage = currentBatchProcessingItem.FnParamStorage;
                string funcKey = currentViewModel.GetFunction().Key;
                currentViewModel.SaveToXml(batchItemStorage);
                batchItemStorage.SetAttributeValue("Function", funcKey);
                functionStorage.SetAttributeValue("Function", funcKey);
                Clipboard.SetText(batchItemStorage.ToString());
            }

            /// <summary>
            /// Needs a current item, readable XML on the clipboard, and a `Function` attribute that
            /// matches an entry in the method tree.
            /// </summary>
            public bool CanPaste()
            {
                if (owner.SelectedBatchProcessingItem == null)
                    return false;

                XStorage xml = ClipboardHelper.GetXml();

                if (xml == null)
                    return false;

                string fcnName = xml.GetAttributeValue("Function", string.Empty);

                if (string.IsNullOrEmpty(fcnName))
                    return false;

                FunctionTreeItem item = owner.FunctionsTree.FirstOrDefault(fi => fi.InternalName == fcnName);
                return item != null;
            }

            public void PasteParameters()
            {
                if (!Clipboard.ContainsText(TextDataFormat.UnicodeText))
                    return;

                var xml = ClipboardHelper.GetXml();
                if (xml == null)
                    return;
                
                var activeItem = owner.SelectedBatchProcessingItem;
                // The panel's values are stored into the current item before the selection
                // changes.
                owner.StoreActiveFunctionToItem(activeItem);
                bool mergeSuccessful;

                try
                {
                    mergeSuccessful = true;

                    string fcnName = xml.GetAttributeValue("Function", string.Empty);

                    FunctionTreeItem fti = owner.FunctionsTree.FirstOrDefault(fi => fi.InternalName == fcnName);
                    // Selecting the pasted function resets checked items that used another method
                    // to its defaults, so the merge starts from clean parameters.
                    owner.SelectFunctionTreeItem(fti);

                    var itemsArray = owner.SelectedBatchProcessingItems.ToArray();
                    // Each checked item is loaded into the shared view model, merged with the
                    // clipboard XML and saved back, and its consistency is cleared. One failed
                    // merge leads to a single warning after the loop.
                    foreach (IBatchProcessingItem item in itemsArray)
                    {
                        item.InfoSet.ConsistencyInfo = null;
                        var viewModel = owner.LoadIntoViewModel(item);

                        var result = viewModel.MergeAndApplyParameters(xml);
                        mergeSuccessful = mergeSuccessful && result;
                        
                        viewModel.SaveToXml(item.ParameterStorage);
                    }

                    if (!mergeSuccessful)
                    {
                        string message = Localizer.Instance.GetString("ImageProcessing_PasteParamsMergePartlyFailed", "Merging of parameters was not completely successfully. At least one item failed while applying.");
                        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, message));
                    }
                }
                finally
                {
                    // Always reloads the item that was current before the paste, so the panel ends
                    // up showing it even if the paste threw.
                    owner.LoadIntoViewModel(activeItem);
                }
            }
        }
        #endregion Inner Classes
    }
}
