/*
 * Builds a searchable tree and a flat list of processing functions from configuration entries,
 * keeps the last five applied functions in the initialization settings, and runs the selected
 * function. Construction first fills FunctionsTree and FunctionList. It then wraps the list in its
 * default collection view, sorted by SortKey and then Name, and reloads the recent list from
 * settings. After that, every change to the recent list writes it back. Selecting an item saves
 * the outgoing item's parameters, inputs and outputs on that item, creates the new function and
 * view model by reflection through one shared InstantiationHelper, and restores any values kept on
 * the new item. Applying a function runs it on the calling thread or queues it to a single
 * launcher thread, and then moves it to the front of the recent list.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
    using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
    using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Threading;

    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Application.Configuration;

    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Interfaces;

    /// <summary>This class represents a view model for processings.</summary>
    public class ProcessingViewModel : ProcessingViewModelBase
    {
        /// <summary>This is the initialization settings used to store the recently used functions.</summary>
        private readonly IInitializationSettingsService initializationSettings = InitializationSettings.Instance;

        /// <summary>This field holds the name of the recently used function memory.</summary>
        [NotNull]
        private readonly string recentlyUsedSettingsKey;

        /// <summary>This field holds a string used for filtering the processing methods.</summary>
        private string filterString;

        /// <summary>The field holds the collection view of the functions.</summary>
        private CollectionView functionCollectionView;

        /// <summary>The available functions of this pipeline.</summary>
        private ObservableCollection<FunctionTreeItem> functionList;

        /// <summary>This field holds the recently used function items.</summary>
        private ObservableCollection<FunctionTreeItem> recentlyUsed;

        /// <summary>The selected tree item.</summary>
        private FunctionTreeItem selectedFunctionTreeItem;

        /// <summary>The current value for the function parameters control.</summary>
        private object functionParametersControlDataContext;

        /// <summary>The source for the function parameters control.</summary>
        private string activeFunctionSource;

        /// <summary>The queue to run the function.</summary>
        private BlockingCollection<Action> starterQueue;

        /// <summary>The thread to run the function.</summary>
        private Thread starterThread;

        /// <summary>The singleton instantiate helper.</summary>
        [NotNull]
        private readonly static Lazy<InstantiationHelper> instantiator = new Lazy<InstantiationHelper>();

        /// <summary>
        /// Initializes a new instance of the ProcessingViewModel class.
        /// </summary>
        /// <param name="methods">The collection of methods.</param>
        public ProcessingViewModel([NotNull] IEnumerable<UIProcessingMethodsItem> methods)
            : this(methods, "RecentlyUsedImageProcessingFunctions")
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProcessingViewModel class.
        /// </summary>
        public ProcessingViewModel()
            : this(ConfigurationManager.Instance.UIConfiguration.ProcessingMethods)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProcessingViewModel class.
        /// </summary>
        /// <param name="methods">The configured methods.</param>
        /// <param name="recentlyUsedSettingsKey">The recently used settings key.</param>
        protected ProcessingViewModel(
            [NotNull] IEnumerable<UIProcessingMethodsItem> methods,
            [NotNull] string recentlyUsedSettingsKey)
        {
            // Both null checks run before any state is touched, so a failed construction neither
            // reads settings nor subscribes to document events.
            if (methods == null)
            {
                throw new ArgumentNullException("methods");
            }

            if (recentlyUsedSettingsKey == null)
            {
                throw new ArgumentNullException("recentlyUsedSettingsKey");
            }

            // This key names the settings section that LoadRecentlyUsedCollection reads and
            // SaveRecentlyUsedCollection rewrites; a derived class can pass its own key so that
            // its recent list is stored apart.
            this.recentlyUsedSettingsKey = recentlyUsedSettingsKey;

            // Create Viewmodels
            this.FunctionViewModel = new FunctionViewModel(true);

            // Add Methods to tree
            this.AddConfiguredMethods(this.FunctionsTree, methods);

            // The document-area subscription is made only when an application context exists, so
            // an instance built without one never clears inputs or outputs when documents close.
            if (ApplicationContext.Current != null)
            {
                DocumentContainerArea.Instance.CollectionChanged += this.OnOpenDocumentsCollectionChanged;
            }

            // Order matters here: the collection view needs FunctionList already filled by
            // AddConfiguredMethods, and the recent list is resolved by looking stored names up in
            // FunctionList, so both steps must follow the tree build.
            this.InitializeCollections();
            this.LoadRecentlyUsedCollection();

            // always be active
            this.IsActive = true;
        }

        /// <summary>Gets or sets the filter string.</summary>
        public string FilterString
        {
            get
            {
                return this.filterString;
            }

            set
            {
                // An unchanged value does nothing, so the view is not re-filtered for repeated
                // assignments of the same text.
                if (this.filterString != value)
                {
                    this.filterString = value;
                    this.OnPropertyChanged("FilterString");
                    this.FilterCollections();
                }
            }
        }

        /// <summary>Gets the all available functions as flat tree.</summary>
        [NotNull]
        public ObservableCollection<FunctionTreeItem> FunctionList
        {
            get
            {
                // Created on first use so that AddConfiguredMethods can fill it before
                // InitializeCollections runs; this same instance then backs the default collection
                // view, so it must not be replaced later.
                if (this.functionList == null)
                {
                    this.functionList = new ObservableCollection<FunctionTreeItem>();
                }

                return this.functionList;
            }
        }

        /// <summary>Gets the last known functions as flat tree.</summary>
        [NotNull]
        public ObservableCollection<FunctionTreeItem> RecentlyUsed
        {
            get
            {
                // The change handler is attached when the collection is created, so every change
                // made outside LoadRecentlyUsedCollection refreshes the recent view's current item
                // and rewrites the settings.
                if (this.recentlyUsed == null)
                {
                    this.recentlyUsed = new ObservableCollection<FunctionTreeItem>();
                    this.recentlyUsed.CollectionChanged += this.OnRecentlyUsedCollectionChanged;
                }

                return this.recentlyUsed;
            }
        }

        /// <summary>Gets the ParameterViewModel of the active function.</summary>
        /// <value>Returns null if the active function has no parameters or cant be represented in an IParameterViewModel.</value>
        public override IParametersViewModel ParameterViewModel
        {
            get
            {
                // The as cast yields null whenever FunctionViewModel.ParameterViewModel does not
                // implement IParametersViewModel.
                return this.FunctionViewModel.ParameterViewModel as IParametersViewModel;
            }
        }

        /// <summary>Gets or sets the selected function tree item.</summary>
        public override FunctionTreeItem SelectedFunctionTreeItem
        {
            get
            {
                return this.selectedFunctionTreeItem;
            }

            set
            {
                // All selection work, including storing and restoring parameters and instantiating
                // the function, is done in SetSelectedFunctionTreeItem.
                this.SetSelectedFunctionTreeItem(value);
            }
        }

        /// <summary>Gets or sets the current function parameters control source.</summary>
        public string FunctionParametersControlSource
        {
            get
            {
                return this.activeFunctionSource;
            }

            set
            {
                if (this.activeFunctionSource != value)
                {
                    this.activeFunctionSource = value;
                    this.OnPropertyChanged("FunctionParametersControlSource");
                }
            }
        }

        /// <summary>Gets or sets the current function parameters control data context.</summary>
        public object FunctionParametersControlDataContext
        {
            get
            {
                return this.functionParametersControlDataContext;
            }

            set
            {
                // Object operands compare by reference here, so a different instance that is equal
                // by value still raises the change notification.
                if (this.functionParametersControlDataContext != value)
                {
                    this.functionParametersControlDataContext = value;
                    this.OnPropertyChanged("FunctionParametersControlDataContext");
                }
            }
        }

        /// <summary>A queue of actions which are processed in background.</summary>
        private BlockingCollection<Action> StarterQueue
        {
            get
            {
                if (this.starterQueue == null)
                {
                    this.starterQueue = new BlockingCollection<Action>();
                    // The job variable is declared before it is assigned so that the last lambda
                    // can capture it and remove exactly this job from the manager.
                    ProgressJob job = null;
                    // The queue and its job are created together on first use and registered with
                    // the application job manager. The first delegate returns true once the queue
                    // field has been cleared. The third delegate completes adding, so the
                    // launcher's consuming loop ends after the remaining actions; it then clears
                    // both fields so the next access builds a fresh queue and thread, and removes
                    // the job.
                    job = ProgressJob.Create(
                        () => this.starterQueue == null,
                        () => null,
                        () =>
                        {
                            this.starterQueue.CompleteAdding();
                            this.starterQueue = null;
                            this.starterThread = null;
                            ApplicationJobManager.Instance.Remove(job);
                        });
                    job.IsService = true;
                    job.Name = "Processing launcher";
                    ApplicationJobManager.Instance.Add(job);
                }

                // Run Synchronous starter thread for async processings
                var dispatcher = Dispatcher.CurrentDispatcher;
                // Dispatcher.CurrentDispatcher is taken on the thread reading this property, and
                // the launcher thread posts back to it. Only one launcher thread exists at a time,
                // and a new one starts only after the field has been cleared.
                if (this.starterThread == null)
                {
                    this.starterThread = new Thread(() =>
                        {
                            // Installing a DispatcherSynchronizationContext makes code in a queued
                            // action that posts or awaits through SynchronizationContext.Current
                            // continue on the captured dispatcher's thread instead of the thread
                            // pool.
                            SynchronizationContext.SetSynchronizationContext(
                                new DispatcherSynchronizationContext(dispatcher));
                            // GetConsumingEnumerable blocks while the queue is empty and ends only
                            // after CompleteAdding, so queued actions run one at a time in the
                            // order they were added.
                            foreach (var action in this.starterQueue.GetConsumingEnumerable())
                            {
                                action();
                            }
                        })
                    {
                        Name = "Processing launcher"
                    };
                    this.starterThread.Start();
                }

                return this.starterQueue;
            }
        }

        /// <summary>Gets the singleton instantiate helper of this particular class.</summary>
        internal static InstantiationHelper Instantiator
        {
            get
            {
                // Lazy<T> built with its default constructor is thread-safe, so every instance
                // shares one InstantiationHelper created on first use, and its attribute-type
                // lookup runs only once.
                return instantiator.Value;
            }
        }

        /// <summary>The actual processing step.</summary>
        public virtual void ApplyProcessingFunction()
        {
            // A function goes to the background queue only when it has at least one output, all
            // outputs are still null, and it is an ImageProcessingFunction. For example, an
            // ImageProcessingFunction with two outputs that are both null is queued. If either
            // output already holds a value, or the function has no outputs, it runs synchronously
            // here.
            bool executeAsync =
                this.FunctionViewModel.Outputs.Any()
                && this.FunctionViewModel.Outputs.All(o => o.Value == null)
                && this.FunctionViewModel.Function is ImageProcessingFunction;

            if (executeAsync)
            {
                // Add returns at once and the function runs later on the launcher thread, so
                // AddRecentlyUsed below runs before the queued function has finished.
                this.StarterQueue.Add(this.FunctionViewModel.ExecuteFunction);
            }
            else
            {
                this.FunctionViewModel.ExecuteFunction();
            }

            this.AddRecentlyUsed();
        }

        /// <summary>Adds the selected function to list of recently used functions.</summary>
        public void AddRecentlyUsed()
        {
            // With no selection the recent list is left unchanged; otherwise the list ends with
            // the selected item first and holds at most five entries.
            var selectedItem = this.SelectedFunctionTreeItem;
            if (selectedItem == null)
            {
                return;
            }

            // remove all items which are of the same function
            for (int i = 0; i < this.RecentlyUsed.Count; i++)
            {
                // Matching is by display Name, so a different item with the same Name is replaced.
                // Only the first match is removed, and this method itself never inserts a second
                // entry with the same Name.
                if (this.RecentlyUsed[i].Name == selectedItem.Name)
                {
                    this.RecentlyUsed.RemoveAt(i);
                    break;
                }
            }

            // remove all too old items
            for (int i = this.RecentlyUsed.Count - 1; i >= 4; i--)
            {
                // Indexes 4 and up are dropped, so at most four items remain before the insert.
                // For example, five stored items with no match lose index 4, and the insert brings
                // the count back to five.
                this.RecentlyUsed.RemoveAt(i);
            }

            // Each RemoveAt and this Insert raise CollectionChanged separately, so the settings
            // are rewritten after every single step.
            this.RecentlyUsed.Insert(0, selectedItem);
        }

        /// <summary>
        /// Gets the function tree item with the specified function name.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <returns>Returns the tree item the specified function name or null, if the name is not available.</returns>
        [CanBeNull]
        public FunctionTreeItem FindFunctionTreeItem(string functionName)
        {
            // This is a linear scan that compares InternalName with case-sensitive Equals, not the
            // display Name used by the recent list and filter, and it returns the first hit.
            foreach (var functionTreeItem in this.FunctionList)
            {
                if (functionTreeItem.InternalName.Equals(functionName))
                {
                    return functionTreeItem;
                }
            }

            return null;
        }

        /// <summary>Adds the methods of the configuration file id.</summary>
        /// <param name="root">The root of the converted configured methods.</param>
        /// <param name="collection">The collection of methods of the configuration file id.</param>
        private void AddConfiguredMethods(FunctionTreeItem root, IEnumerable<UIProcessingMethodsItem> collection)
        {
            foreach (var methodItem in collection)
            {
                // An entry with no Source, Function or DataContext becomes a group node. It is
                // added under root, filled recursively from its own Items, and never enters
                // FunctionList, so groups are never matched by the filter or by
                // FindFunctionTreeItem.
                if (String.IsNullOrEmpty(methodItem.Source) && String.IsNullOrEmpty(methodItem.Function)
                    && String.IsNullOrEmpty(methodItem.DataContext))
                {
                    var parent = new FunctionTreeItem(
                        null, methodItem.Name, false, methodItem.VisibilityBinding, methodItem.IconSource, methodItem.HelpID);
                    parent.IsEnabled = methodItem.IsEnabled;
                    root.Add(parent);
                    this.AddConfiguredMethods(parent, methodItem.Items);
                }
                else
                {
                    // A leaf with a DataContext or Source uses the constructor that takes both
                    // strings and keeps the function string in Value for later instantiation. A
                    // leaf with only a Function uses the same constructor as groups, with true as
                    // the third argument.
                    var functionTreeItem = !String.IsNullOrEmpty(methodItem.DataContext) || !String.IsNullOrEmpty(methodItem.Source)
                        ? new FunctionTreeItem(
                              methodItem.Name,
                              methodItem.DataContext,
                              methodItem.Source,
                              methodItem.VisibilityBinding,
                              methodItem.IconSource,
                              methodItem.HelpID)
                          {
                              Value = methodItem.Function
                          }
                        : new FunctionTreeItem(
                              methodItem.Function, methodItem.Name, true, methodItem.VisibilityBinding, methodItem.IconSource, methodItem.HelpID);
                    functionTreeItem.IsEnabled = methodItem.IsEnabled;
                    root.Add(functionTreeItem);
                    // Only leaves go into the flat pool; this list is what the filterable view and
                    // the recent-list lookup search.
                    this.FunctionList.Add(functionTreeItem);
                }
            }
        }

        /// <summary>
        /// Adds the method to the tree root and to the pool of methods.
        /// </summary>
        /// <param name="functionTreeItem">The function tree item.</param>
        public void AddMethodAtRoot(FunctionTreeItem functionTreeItem)
        {
            if (functionTreeItem == null)
            {
                throw new ArgumentNullException("functionTreeItem");
            }

            // Add to pool
            foreach (var item in TreeHelper.DescendantsAndSelf(functionTreeItem).Where(node => node.IsAvailable))
            {
                // Only nodes whose IsAvailable is true enter the pool, while the whole subtree is
                // added to the tree, so unavailable nodes stay in the tree but are absent from
                // FunctionList.
                this.FunctionList.Add(item);
            }

            // Add to Tree
            this.FunctionsTree.Add(functionTreeItem);
        }

        /// <summary>
        /// Removes the method from the and from the pool of methods.
        /// </summary>
        /// <param name="functionTreeItem">The model to remove.</param>
        public void RemoveMethod(FunctionTreeItem functionTreeItem)
        {
            if (functionTreeItem == null)
            {
                throw new ArgumentNullException("functionTreeItem");
            }

            // Every node of the removed subtree leaves the pool and the recent list.
            // ObservableCollection.Remove ignores items that are not present, and each actual
            // removal from RecentlyUsed rewrites the settings.
            foreach (FunctionTreeItem item in TreeHelper.DescendantsAndSelf(functionTreeItem))
            {
                // Remove from pool
                this.FunctionList.Remove(item);

                // Remove from Recent
                this.RecentlyUsed.Remove(item);
            }

            // The whole tree is walked and each node is asked to drop the item. The first node
            // that reports a removal ends the walk, so only one parent link is cut.
            foreach (FunctionTreeItem item in TreeHelper.DescendantsAndSelf(this.FunctionsTree))
            {
                if (item.Remove(functionTreeItem))
                {
                    break;
                }
            }
        }

        /// <summary>Gets the recently used settings key.</summary>
        /// <remarks>This is used in the case of the control points.</remarks>
        [NotNull]
        protected string RecentlyUsedSettingsKey
        {
            get
            {
                return this.recentlyUsedSettingsKey;
            }
        }

        /// <summary>Filters the functions collection.</summary>
        private void FilterCollections()
        {
            // Assigning Filter makes the view refresh. Each item is re-tested by
            // FilterFunctionCollectionByString, which also rewrites its SortKey, and the
            // SortKey-then-Name sort then reorders the matches.
            this.functionCollectionView.Filter = this.FilterFunctionCollectionByString;
        }

        /// <summary>Filters the function collections by a string search.</summary>
        /// <remarks>The search is insensitive to upper and lower case.</remarks>
        /// <param name="item">The item to check the condition for.</param>
        /// <returns>Returns the result of the filtering.</returns>
        private bool FilterFunctionCollectionByString(object item)
        {
            var functionTreeItem = item as FunctionTreeItem;

            if (functionTreeItem == null)
            {
                return false;
            }

            // Items whose Visibility is not Visible are excluded whatever the search text is.
            if (functionTreeItem.Visibility != Visibility.Visible)
            {
                return false;
            }

            // With no search text every visible item passes with SortKey 0, so the view
            // effectively sorts by Name alone.
            if (string.IsNullOrEmpty(this.filterString))
            {
                functionTreeItem.SortKey = 0;
                return true;
            }

            var alternative = functionTreeItem.Name;

            // A display-Name match ranks by position. The start index fills the upper 16 bits and
            // the name length minus the search length fills the lower 16, so earlier matches come
            // first and, at equal start, shorter names come first. For example, "blur" in "Gauss
            // Blur" gives (6<<16)|6 = 393222, while "Blur" itself gives 0.
            var index = alternative.IndexOf(this.filterString, StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                // The checked casts throw OverflowException when the index or the length
                // difference exceeds 65535.
                var start = checked((ushort)index);
                var end = checked((ushort)(alternative.Length - this.filterString.Length));
                functionTreeItem.SortKey = (((uint)start) << 16) | (end);
                return true;
            }
            else if (functionTreeItem.InternalName.IndexOf(this.filterString, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // A match on InternalName alone gets the largest possible SortKey, so such items
                // sort after every display-Name match.
                functionTreeItem.SortKey = uint.MaxValue;
                return true;
            }
            
            return false;
        }

        /// <summary>Initializes the collections.</summary>
        private void InitializeCollections()
        {
            // CollectionViewSource.GetDefaultView returns the same view for every binding to
            // FunctionList, so the filter and sort set on it apply wherever the list is shown.
            this.functionCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(this.FunctionList);
            // SortKey is the primary key written by the filter, and Name breaks ties; for example,
            // all items tie at 0 while the filter text is empty.
            this.functionCollectionView.SortDescriptions.Add(new SortDescription("SortKey", ListSortDirection.Ascending));
            this.functionCollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        /// <summary>Loads the recently used collection from settings.</summary>
        private void LoadRecentlyUsedCollection()
        {
            // The handler is detached while loading because Clear and Add would otherwise call
            // SaveRecentlyUsedCollection. That call clears the stored entries, so the rest would
            // be lost mid-read.
            this.RecentlyUsed.CollectionChanged -= this.OnRecentlyUsedCollectionChanged;
            this.RecentlyUsed.Clear();
            // Keys Function0 through Function4 are read in order, with the index formatted
            // invariantly.
            for (int i = 0; i < 5; i++)
            {
                // read stored string
                var functionName = this.initializationSettings.GetValue(
                    this.RecentlyUsedSettingsKey, "Function" + PropertyConverter.GetInvariantStringFromInt32(i), string.Empty);

                if (String.IsNullOrEmpty(functionName))
                {
                    // an empty string means no further setting sources
                    break;
                }

                // search in the functions for the tree item
                foreach (var functionTreeItem in this.FunctionList)
                {
                    // The stored InternalName is matched against the pool. A name that no longer
                    // exists is skipped without leaving a gap, so later entries move up one place.
                    if (functionTreeItem.InternalName.Equals(functionName))
                    {
                        this.recentlyUsed.Add(functionTreeItem);
                        break;
                    }
                }
            }

            this.RecentlyUsed.CollectionChanged += this.OnRecentlyUsedCollectionChanged;
        }

        /// <summary>Saves the recently used collection.</summary>
        private void SaveRecentlyUsedCollection()
        {
            // The section is cleared from index 0 before writing, so a shorter list leaves no
            // higher keys from an earlier, longer list.
            this.initializationSettings.ClearAllValuesStartingFromIndex(this.RecentlyUsedSettingsKey, 0);
            // At most five entries are written as Function0 through Function4. Each holds
            // InternalName, which is the same value LoadRecentlyUsedCollection matches on.
            for (int i = 0; i < Math.Min(this.RecentlyUsed.Count, 5); i++)
            {
                FunctionTreeItem function = this.RecentlyUsed[i];
                string functionString = function.InternalName;
                this.initializationSettings.SetValue(
                    this.RecentlyUsedSettingsKey, "Function" + PropertyConverter.GetInvariantStringFromInt32(i), functionString);
            }
        }

        /// <summary>
        /// Raises the collection changed event of the recently used collection and notifies about changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The raised events args.</param>
        private void OnRecentlyUsedCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This runs on every single change. The recent view's current item is refreshed before
            // the list is persisted.
            this.UpdateRecentlyUsedSelection();
            this.SaveRecentlyUsedCollection();
        }

        /// <summary>Determines whether the recently used collections contains the specified function.</summary>
        /// <param name="functionTreeItem">The function to check.</param>
        /// <returns>Returns true if the collection contains the specified item; otherwise false.</returns>
        private bool RecentlyUsedContains(FunctionTreeItem functionTreeItem)
        {
            // Items are compared by display Name with case-sensitive Equals, the same criterion
            // AddRecentlyUsed uses to drop duplicates.
            var functionName = functionTreeItem.Name;
            foreach (var recentlyUsedTreeItem in this.RecentlyUsed)
            {
                if (recentlyUsedTreeItem.Name.Equals(functionName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Sets the selected function tree item.</summary>
        /// <param name="value">The function tree item to be selected.</param>
        private void SetSelectedFunctionTreeItem(FunctionTreeItem value)
        {
            // Reselecting the same instance is a no-op, so the preview and view model stay as they
            // are.
            if (ReferenceEquals(value, this.selectedFunctionTreeItem))
            {
                return;
            }

            // For any new value, the preview is turned off and change notifications are suspended,
            // even when the value turns out to be unavailable.
            this.Preview.DeactivatePreview();
            this.SuspendPropertyChanged = true;

            // For a null or unavailable item, the previous selection and view model stay, and only
            // the recent view's current item is refreshed.
            if (value != null && value.IsAvailable)
            {
                // The outgoing item's parameters, inputs and outputs are saved onto that item
                // before the field changes, so InitializeFunction can restore them when the item
                // is selected again.
                this.StoreFunctionProperties(this.selectedFunctionTreeItem);

                this.selectedFunctionTreeItem = value;

                // A DataContext key selects the path that builds a view model by reflection.
                // Without one, the plain FunctionViewModel is reused.
                if (!string.IsNullOrEmpty(value.DataContext))
                {
                    this.InitializeFunctionWithCustomViewModel(value);
                }
                else
                {
                    this.InitializeFunctionWithDefaultViewModel(value);
                }
            }

            this.UpdateRecentlyUsedSelection();
            this.SuspendPropertyChanged = false;
        }

        /// <summary>Updates the recently used selection.</summary>
        private void UpdateRecentlyUsedSelection()
        {
            // The default view of the recent list is used, so any list bound to it highlights the
            // selected item, or nothing when the selection is not in the list.
            var recentlyUsedCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(this.recentlyUsed);
            if (this.recentlyUsed.Contains(this.selectedFunctionTreeItem))
            {
                recentlyUsedCollectionView.MoveCurrentTo(this.selectedFunctionTreeItem);
            }
            else
            {
                recentlyUsedCollectionView.MoveCurrentTo(null);
            }
        }

        /// <summary>
        /// Initializes the function with the custom view model via reflection.
        /// </summary>
        /// <param name="value">The function to set.</param>
        private void InitializeFunctionWithCustomViewModel(FunctionTreeItem value)
        {
            // The current FunctionViewModel is passed by ref because the helper may substitute a
            // fresh plain FunctionViewModel when the reflected view model takes one in its
            // constructor. The possibly replaced instance is stored back at once.
            var vm = this.FunctionViewModel;
            var instantiation = Instantiator.InstantiateFunctionAndViewModel(value, ref vm);
            this.FunctionViewModel = vm;
            // Both the function and the view model must have been created. Otherwise the item is
            // removed from the tree, pool and recent list, and an InvalidOperationException goes
            // to the exception handler instead of being thrown.
            if (instantiation.Item1 != null && instantiation.Item2 != null)
            {
                this.InitializeFunction(value, instantiation.Item2, instantiation.Item1, value.Source);
            }
            else
            {
                // IsAvailable is cleared first, so later selections of this item skip
                // instantiation entirely.
                value.IsAvailable = false;
                this.RemoveMethod(value);
                ProcessingExceptionHandler.HandleException(
                    new InvalidOperationException("Function " + this.selectedFunctionTreeItem.Name + " could not be instantiated!"), null);
            }
        }

        /// <summary>Initializes the function with the default view via reflection.</summary>
        /// <remarks>If the function could not be instantiated the method is set to not available and a message is loggend.</remarks>
        /// <param name="value">The function to initialize.</param>
        private void InitializeFunctionWithDefaultViewModel(FunctionTreeItem value)
        {
            // The function string is read from the selected item's Value, and that item is already
            // this value because the field was just assigned.
            var function = ProcessingViewModel.InstantiationHelper.InstantiateFunction((string)this.selectedFunctionTreeItem.Value);
            if (function == null)
            {
                value.IsAvailable = false;
                this.RemoveMethod(value);
                ProcessingExceptionHandler.HandleException(
                    new InvalidOperationException("Function " + this.selectedFunctionTreeItem.Name + " could not be instantiated!"), null);
            }

            // After a failed instantiation this call still runs with a null function, which sets
            // IsFunctionAvailable to false.
            this.InitializeFunction(value, null, function, null);
        }

        /// <summary>Initializes the specified function.</summary>
        /// <param name="value">The underlying tree item.</param>
        /// <param name="viewModel">The function view model used for viewing.</param>
        /// <param name="function">The function.</param>
        /// <param name="controlString">The control string, if the viewmodel does not have its own function parameters control.</param>
        private void InitializeFunction(FunctionTreeItem value, object viewModel, FunctionBase function, string controlString)
        {
            // if the function is initialized while not active, return otherwise Reset() of FunctionViewModel 
            // will fire OnContextChanged event which uses swapControl which uses overlayControl from previously selected emthod
            if (!this.IsActive)
            {
                // Nothing is assigned while inactive, so SelectedFunction and FunctionViewModel
                // keep their earlier values even though selectedFunctionTreeItem already points at
                // the new item.
                return;
            }

            this.SelectedFunction = function;
            this.IsFunctionAvailable = function != null;

            FunctionViewModel vm;
            // There are three cases. A reflected FunctionViewModel subclass is used directly and
            // given the function. Any other view model object becomes the parameter view model of
            // the default FunctionViewModel. With no view model, only the default one is prepared.
            if (viewModel is FunctionViewModel)
            {
                vm = (FunctionViewModel)viewModel;
                vm.Function = function;
            }
            else
            {
                vm = this.GetDefaultViewModel(function);

                if (viewModel != null)
                {
                    var p = viewModel as IParametersViewModel;
                    if (p == null)
                    {
                        // A view model that is not already an IParametersViewModel is wrapped by
                        // ViewModelAdapter. The adapter uses the view model's own ICopyPaste if it
                        // has one, and otherwise a CopyPasteParameters bound to the default view
                        // model; the IXPersistable argument is the view model itself or null.
                        var copyPaste = viewModel as ICopyPaste ?? new CopyPasteParameters(vm);
                        p = ViewModelAdapter.Create(viewModel, copyPaste, viewModel as IXPersistable);
                    }

                    vm.ParameterViewModel = p;
                }
            }

            // The configured Source string reaches the parameter view model only when one exists
            // and the string is non-empty. The default path always passes null, so it never sets a
            // control source.
            var parameters = vm.ParameterViewModel as IParametersViewModel;
            if (parameters != null && !String.IsNullOrEmpty(controlString))
            {
                parameters.FunctionParametersControlSource = controlString;
            }

            // The view model is assigned only after it is fully prepared, so readers of
            // ParameterViewModel see the new parameters as soon as the property changes.
            this.FunctionViewModel = vm;

            // Stored parameters exist only on items that were selected before and then left; on a
            // first selection the function keeps its defaults.
            if (value.FunctionParameters != null)
            {
                this.RestoreFunctionProperties(value);
            }
        }

        /// <summary>Gets the default view model.</summary>
        /// <param name="function">The function to create the view model from.</param>
        /// <returns>The instance of the FunctionViewModel that represents the given function.</returns>
        private FunctionViewModel GetDefaultViewModel(FunctionBase function)
        {
            FunctionViewModel vm = this.FunctionViewModel;
            // A plain FunctionViewModel is reused and reset for the new function. A derived type
            // left over from a custom selection is replaced by a new plain one, so its state is
            // not carried into the default path.
            if (vm.GetType() != typeof(FunctionViewModel))
            {
               vm = new FunctionViewModel(function, true);
            }
            else
            {
                vm.Function = function;
                vm.Reset();
            }

            return vm;
        }

        /// <summary>Stores the function properties.</summary>
        /// <param name="treeItem">The tree item to store the properties in.</param>
        private void StoreFunctionProperties(FunctionTreeItem treeItem)
        {
            var vm = this.FunctionViewModel;
            // A null item, as on the very first selection, stores nothing.
            if (treeItem != null && vm != null)
            {
                IEnumerable<DocumentBase> inputsCollection, outputsCollection;
                // The call returns the parameters and passes back the current input and output
                // documents through out parameters. All three are kept on the tree item for
                // RestoreFunctionProperties.
                var functionParameters = vm.StoreFunctionProperties(null, out inputsCollection, out outputsCollection);
                treeItem.FunctionParameters = functionParameters;
                treeItem.SetInputs(inputsCollection);
                treeItem.SetOutputs(outputsCollection);
            }
        }

        /// <summary>Restores the function properties.</summary>
        /// <param name="treeItem">The tree item to restore the properties from.</param>
        private void RestoreFunctionProperties(FunctionTreeItem treeItem)
        {
            var vm = this.FunctionViewModel;
            if (treeItem != null && vm != null)
            {
                // Inputs, outputs and parameters go back into the view model in one call,
                // mirroring what StoreFunctionProperties saved.
                vm.RestoreFunctionProperties(treeItem.GetInputs(), treeItem.GetOutputs(), treeItem.FunctionParameters);
            }
        }

        /// <summary>
        /// Raise the CollectionChanqged event of the OpenDocumentsCollection and notifies about changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The raised events args.</param>
        private void OnOpenDocumentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Remove notifications are handled; the loop then goes over every container in
            // OldItems.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    var removed = item as DocumentContainer;
                    if (removed != null)
                    {
                        // Slots are matched by comparing their document's Name with the removed
                        // container's FinalizeInfo. Every matching input and output slot is set to
                        // null, so several slots bound to the same closed document are all
                        // cleared.
                        var inputs = this.Inputs
                                         .Where(input => input.Document != null)
                                         .Where(input => input.Document.Name == removed.FinalizeInfo);
                        foreach (var input in inputs)
                        {
                            input.Document = null;
                        }

                        var outputs = this.Outputs
                                          .Where(output => output.Document != null)
                                          .Where(output => output.Document.Name == removed.FinalizeInfo);
                        foreach (var output in outputs)
                        {
                            output.Document = null;
                        }
                    }
                }
            }
        }

        /// <summary>This class holds functions to convert strings to instantiated functions.</summary>
        internal class InstantiationHelper
        {
            /// <summary>This field holds the parameter types of the possible FunctionViewModel constructors.</summary>
            private static readonly Type[] functionViewModelTypes = 
               { 
                   typeof(FunctionViewModel)
               };

            /// <summary>This field holds the attribute types of the different classes of the function views.</summary>
            private readonly TypesCollection dataContextEntrys = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(DataContextEntryAttribute));

            /// <summary>Initializes a new instance of the InstantiationHelper class.</summary>
            public InstantiationHelper()
            {
            }

            /// <summary>Tries to get the function for the specified string.</summary>
            /// <param name="functionString">The settings source string.</param>
            /// <returns>Returns the function that can be constructed with the specified string; or null if no such function could be found.</returns>
            public static FunctionBase InstantiateFunction(string functionString)
            {
               // FunctionManager is asked first. Only when it returns null does
               // Helpers.ObjectFromSource get the string, and a result that is not a FunctionBase
               // becomes null through the as cast.
               return FunctionManager.Instance.CreateFunctionInstance(functionString) ?? Helpers.ObjectFromSource(functionString) as FunctionBase;
            }

            /// <summary>Instantiates the function and the associated function view model.</summary>
            /// <param name="value">The item to retrieve the data context and the function from.</param>
            /// <param name="functionViewModel">The function view model.</param>
            /// <returns>Returns a valid function or null.</returns>
            public Tuple<FunctionBase, object> InstantiateFunctionAndViewModel(FunctionTreeItem value, ref FunctionViewModel functionViewModel)
            {
                // The item's Value holds the function string and DataContext holds the attribute
                // key. A Value that is not a string becomes null, so the function is then taken
                // from the view model.
                var functionString = value.Value as string;
                var viewModelString = value.DataContext;
                return this.InstantiateFunctionAndViewModel(functionString, viewModelString, ref functionViewModel);
            }

            /// <summary>Gets the default function view model.</summary>
            /// <param name="functionViewModel">The assumed view model.</param>
            /// <returns>Return an instance of a function view model.</returns>
            private static FunctionViewModel GetDefaultFunctionViewModel(FunctionViewModel functionViewModel)
            {
                // A missing or derived FunctionViewModel is replaced by a fresh plain one, so a
                // reflected view model always receives a plain FunctionViewModel.
                if (functionViewModel == null || functionViewModel.GetType() != typeof(FunctionViewModel))
                {
                    functionViewModel = new FunctionViewModel(true);
                }

                return functionViewModel;
            }

            /// <summary>Instantiates the view model represented by the given type information or returns null.</summary>
            /// <param name="typeInformation">The type to instantiate.</param>
            /// <param name="functionViewModel">A function view model to store the given context in if possible, else an appropriate function view model is created.</param>
            /// <returns>A view model represented by the type information.</returns>
            private static object InstantiateViewModel(TypeInformation typeInformation, ref FunctionViewModel functionViewModel)
            {
                object viewModel = null;
                Type type = typeInformation.Type;
                try
                {
                    // TypeInformation may carry only names. In that case the assembly is loaded by
                    // name, and GetType with false returns null instead of throwing when the type
                    // is absent.
                    if (type == null)
                    {
                        var assembly = Assembly.Load(typeInformation.Assembly);
                        type = assembly == null ? null : assembly.GetType(typeInformation.TypeName, false);
                    }

                    if (type != null)
                    {
                        // Constructors are tried in order: one taking a FunctionViewModel first,
                        // then a parameterless one. A type with neither yields null.
                        var constructorInfo = type.GetConstructor(functionViewModelTypes);
                        if (constructorInfo != null)
                        {
                            // The ref argument changes only on this path, so the caller's
                            // FunctionViewModel is replaced only when the view model takes one in
                            // its constructor.
                            functionViewModel = GetDefaultFunctionViewModel(functionViewModel);
                            return constructorInfo.Invoke(new object[] { functionViewModel });
                        }

                        constructorInfo = type.GetConstructor(Type.EmptyTypes);
                        if (constructorInfo != null)
                        {
                            return constructorInfo.Invoke(new object[0]);
                        }
                    }
                }
                catch (Exception exeption)
                {
                    // Any failure in loading, lookup or construction is logged as a warning and
                    // results in a null view model, which callers treat as not instantiable.
                    ProcessingViewModelBase.Log.Warn(exeption);
                }

                return viewModel;
            }

            /// <summary>Instantiates the function and the associated function view model.</summary>
            /// <param name="functionString">The string representation of the function.</param>
            /// <param name="viewModelString">The string representation of the assocoated view model.</param>
            /// <param name="functionViewModel">The function view model could be intialized reusing the default one, is returned within this parameter.</param>
            /// <returns>The selected function and the correspondig view.</returns>
            private Tuple<FunctionBase, object> InstantiateFunctionAndViewModel(string functionString, string viewModelString, ref FunctionViewModel functionViewModel)
            {
                object viewModel = null;
                FunctionBase function = null;

                // Candidates are all types tagged with a DataContextEntryAttribute whose Key
                // equals viewModelString exactly, and several types may share one key.
                var possibleContexts =
                    this.dataContextEntrys.Values.Select(typeInformation => new { typeInformation, dataContextEntryAttribute = typeInformation.Attribute as DataContextEntryAttribute }).Where(a => a.dataContextEntryAttribute != null && a.dataContextEntryAttribute.Key == viewModelString).Select(a => a.typeInformation);
                foreach (var typeInformation in possibleContexts)
                {
                    viewModel = InstantiateViewModel(typeInformation, ref functionViewModel);

                    if (viewModel != null)
                    {
                        // The function comes from the function string when one is configured.
                        // Otherwise it comes from the view model through IGetFunction, and failing
                        // that from the Function of a view model that is itself a
                        // FunctionViewModel.
                        if (!string.IsNullOrEmpty(functionString))
                        {
                            function = InstantiateFunction(functionString);
                        }
                        else
                        {
                            var getFunction = viewModel as IGetFunction;
                            function = getFunction == null ? null : getFunction.GetFunction();
                        }

                        if (function == null)
                        {
                            var functionViewModelInstance = viewModel as FunctionViewModel;
                            function = functionViewModelInstance == null ? null : functionViewModelInstance.Function;
                        }
                    }

                    // The loop stops at the first candidate that yields a function. If none does,
                    // the last candidate's view model, which may be null, is returned with a null
                    // function, which the caller treats as failure. The ref view model may already
                    // have been replaced by an earlier candidate.
                    if (function != null)
                    {
                        break;
                    }
                }

                return Tuple.Create(function, viewModel);
            }
        }
    }
}
