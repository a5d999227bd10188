/*
 * Backs a WPF dye-library editor. It holds one ExemlCollection of dye datasets, the selected
 * dataset, a name and class filter on the collection's default view, and a capped list of recently
 * selected datasets. Commands such as New, Open, Save, Delete, Copy, Cut and Paste take a string
 * argument and dispatch to private helpers: IoHelpers runs the dialogs, loading and saving,
 * ClipboardHelpers parses clipboard XML, and PastePartWorker copies one property path into a clone
 * of the selection. Weak listeners on the collection keep the class list, the never-empty rule and
 * the modified flag current. After construction, every collection swap goes through the DataSets
 * setter, which resets filters, selection and history before rewiring the listeners.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Purl.Net.Exeml;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.LM;
using System.Windows.Data;
using System.Xml;
using System.Windows.Threading;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Provides members that are used to interact with Exeml.
    /// </summary>
    public class DyeEditorViewModel : DyeEditorViewModelBase, IDisposable
    {
        /// <summary>
        /// Caps RecentlyEdited at ten entries, so the oldest entry drops out when an eleventh
        /// distinct dataset is selected.
        /// </summary>
        private const int RecentlyEditedMaxCount = 10;
        /// <summary>
        /// Weak listeners, so the collection's events do not keep this view model alive.
        /// SetDyesCore attaches and detaches both of them together.
        /// </summary>
        private readonly IWeakEventListener collectionListener;
        private readonly IWeakEventListener changedListener;
        /// <summary>
        /// Keyed by dataset Id and ordered most recent first; CurrentDataSet inserts into it and
        /// DeleteCore removes from it.
        /// </summary>
        private readonly RecentlyEditedCollection recentlyEdited = new RecentlyEditedCollection(RecentlyEditedMaxCount);
        /// <summary>
        /// Distinct emitter classes of all datasets. After a full rebuild it starts with an empty
        /// entry that means no class filter. The view binds to it as the filter choices.
        /// </summary>
        private readonly ObservableCollection<string> emitterClasses = new ObservableCollection<string>();

        /// <summary>
        /// True only around the remove-then-add in PasteDataSet. There the collection may be empty
        /// for a moment, and no default dataset must be queued.
        /// </summary>
        private bool allowZeroDataSets;
        /// <summary>
        /// Null means nothing is selected, which disables Delete, Copy, Cut, Paste and the New
        /// commands that act on one dye.
        /// </summary>
        private ExemlDataSet currentDataSet;
        /// <summary>
        /// Never empty after SetDyesCore, and OnDataSetsCollectionChanged keeps it non-empty
        /// afterwards.
        /// </summary>
        private ExemlCollection dyes;
        /// <summary>
        /// Default view of dyes. Filtering is applied to this view, so the collection itself always
        /// keeps every dataset.
        /// </summary>
        private CollectionView dyesCollectionView;

        /// <summary>
        /// Null or empty both mean no name filter in ExemlCollectionFilter.ByName.
        /// </summary>
        private string nameSearch = string.Empty;
        /// <summary>
        /// Starts as "all". Null, empty and "all" all mean no class filter in
        /// ExemlCollectionFilter.ByEmitterClass.
        /// </summary>
        private string emitterClass = "all";

        private bool isModified;
        /// <summary>
        /// Target of Save. CanSave is only possible while this is a file-scheme URI.
        /// </summary>
        private Uri backingStore;
        /// <summary>
        /// Created on first read of CurrentDataSetViewModel and reused afterwards.
        /// </summary>
        private ExemlDataSetViewModel currentDataSetViewModel;

        public DyeEditorViewModel()
            : this(new ExemlCollection())
        {
        }

        /// <summary>
        /// IoHelpers.Load may show prompts or messages, and it returns null when the user cancels a
        /// choice. The main constructor turns null into a collection holding one default dataset.
        /// </summary>
        public DyeEditorViewModel(Uri exemlResource)
            : this(IoHelpers.Load(exemlResource))
        {
        }

        public DyeEditorViewModel(ExemlCollection data)
        {
            // The listeners are created before SetDyesCore, because SetDyesCore attaches them to
            // the collection at once.
            this.collectionListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(this.OnObservedCollectionChanged);
            this.changedListener = new WeakEventListener<EventArgs>(this.OnObservedDataSetsChanged);

            this.SetDyesCore(data);
            // Selects the first dataset by writing the field directly. No notifications,
            // RecentlyEdited entry or Emitter subscription happen here. SetDyesCore guarantees
            // that index 0 exists.
            this.currentDataSet = this.dyes[0];
        }

        public ExemlCollection DataSets
        {
            get
            {
                return this.dyes;
            }

            private set
            {
                if (value != this.dyes)
                {
                    // A frozen collection is rejected before any state is touched, so a failed
                    // assignment leaves the editor unchanged.
                    if (value != null && value.IsFrozen)
                    {
                        throw new ArgumentException("You cannot edit frozen dye data (with IsFrozen == true).");
                    }

                    // Filters are cleared against the old collection before the swap. Null search
                    // and null class both mean no filter, so the new view starts unfiltered.
                    this.NameSearch = null;
                    this.CurrentEmitterClass = null;
                    var oldValue = this.DataSets;
                    this.CurrentDataSet = null;
                    // Cleared here; SetDyesCore refills it only when the new collection has a
                    // SourceUri. Callers such as OpenFile set it again after the setter returns.
                    this.BackingStore = null;
                    this.recentlyEdited.Clear();

                    // Null becomes an empty collection, and SetDyesCore then seeds it with one
                    // default dataset.
                    var newValue = value ?? new ExemlCollection();
                    this.SetDyesCore(newValue);
                    // The class list is rebuilt from the new datasets, because collection events
                    // only report changes made after the listener was attached.
                    this.RebuildEmitterClasses();
                    this.CurrentDataSet = null;
                    this.recentlyEdited.Clear();
                    // Derived hooks run before the DataSets notification, so handlers of that
                    // notification see any state the hooks set.
                    this.OnDataSetsChanged(oldValue, newValue);
                    this.OnPropertyChanged("DataSets");
                    // Reset last, so that neither the swap nor the seeded default dataset leaves
                    // the editor marked as having unsaved edits.
                    this.IsModified = false;
                }
            }
        }

        public IList<ExemlDataSet> RecentlyEdited
        {
            get
            {
                // Exposes the live collection. Reselecting a dataset moves it to index 0 rather
                // than duplicating it, because entries are keyed by Id.
                return this.recentlyEdited;
            }
        }

        public ExemlDataSet CurrentDataSet
        {
            get
            {
                return this.currentDataSet;
            }

            set
            {
                if (value != this.currentDataSet)
                {
                    var oldValue = this.CurrentDataSet;
                    var newValue = value;

                    // Only the selected dataset's Emitter is observed, so that an edit of its
                    // Class rebuilds the filter choices. The handler moves from the old emitter to
                    // the new one here.
                    if (oldValue != null && oldValue.Emitter != null)
                    {
                        oldValue.Emitter.PropertyChanged -= this.OnObservedPropertyChanged;
                    }

                    if (newValue != null && newValue.Emitter != null)
                    {
                        newValue.Emitter.PropertyChanged += this.OnObservedPropertyChanged;
                    }

                    this.currentDataSet = newValue;
                    // The cached view model is updated before any notification, so listeners that
                    // read CurrentDataSetViewModel see the new dataset.
                    this.UpdateCurrentDataSetViewModel();
                    if (newValue != null)
                    {
                        // Every non-null selection is pushed to the front. Example: selecting A,
                        // then B, then A gives A, B.
                        this.recentlyEdited.Insert(0, newValue);
                    }

                    this.OnCurrentDataSetChanged(oldValue, newValue);
                    this.OnPropertyChanged("CurrentDataSet");
                    // CanDelete, CanCopy and CanCut depend only on whether a dataset is selected.
                    // They are raised only when the selection flips between null and non-null:
                    // going from A to B raises nothing, going from A to null raises all three.
                    if ((oldValue == null) ^ (newValue == null))
                    {
                        this.OnPropertyChanged("CanDelete");
                        this.OnPropertyChanged("CanCopy");
                        this.OnPropertyChanged("CanCut");
                    }
                }
            }
        }

        public ExemlDataSetViewModel CurrentDataSetViewModel
        {
            get
            {
                // Built for the selection current at first read. Later changes are pushed into
                // this same instance by UpdateCurrentDataSetViewModel.
                if (this.currentDataSetViewModel == null)
                {
                    this.currentDataSetViewModel = new ExemlDataSetViewModel(this.CurrentDataSet);
                }

                return this.currentDataSetViewModel;
            }
        }

        public ObservableCollection<string> EmitterClasses
        {
            get { return this.emitterClasses; }
        }

        public string NameSearch
        {
            get
            {
                return this.nameSearch;
            }

            set
            {
                // Plain string comparison, so a change from null to empty also counts and
                // refilters.
                if (value != this.NameSearch)
                {
                    this.nameSearch = value;
                    // FilterCollections also clears the selection, so every search edit deselects
                    // the current dye.
                    this.FilterCollections();
                    this.OnPropertyChanged("NameSearch");
                }
            }
        }

        public string CurrentEmitterClass
        {
            get
            {
                return this.emitterClass;
            }

            set
            {
                if (value != this.emitterClass)
                {
                    this.emitterClass = value;

                    // do not show the user why the displayed list of resutls changed... 
                    this.NameSearch = string.Empty;

                    // Setting NameSearch has already refiltered if it held text. This call covers
                    // the case where it was already empty and its setter did nothing.
                    this.FilterCollections();
                    this.OnPropertyChanged("CurrentEmitterClass");
                }
            }
        }

        public Uri BackingStore
        {
            get
            {
                return this.backingStore;
            }

            set
            {
                if (this.backingStore != value)
                {
                    // CanSave depends on BackingStore, so the old result is captured first.
                    // CanSave is raised only when the result actually flips.
                    var oldValue = this.CanSave;
                    this.backingStore = value;
                    if (oldValue ^ this.CanSave)
                    {
                        this.OnPropertyChanged("CanSave");
                    }

                    this.OnPropertyChanged("BackingStore");
                }
            }
        }

        public bool IsModified
        {
            get
            {
                return this.isModified;
            }

            protected set
            {
                // Raises IsModified only on a real change. CanSave is recomputed from this flag on
                // each read.
                var oldValue = this.IsModified;
                var newValue = value;
                if (oldValue != newValue)
                {
                    this.isModified = newValue;
                    this.OnPropertyChanged("IsModified");
                }
            }
        }

        public virtual bool CanSave
        {
            get
            {
                // Needs unsaved edits and a file-scheme URI, which may point to a file or to a
                // folder. Otherwise Save falls back to the Save As file dialog.
                return this.IsModified && this.BackingStore != null && this.BackingStore.IsFile;
            }
        }

        public virtual bool CanDelete
        {
            get
            {
                // The same rule as CanCopy and CanCut: any selection allows the command.
                return this.CurrentDataSet != null;
            }
        }

        public virtual bool CanCopy
        {
            get
            {
                return this.CurrentDataSet != null;
            }
        }

        public virtual bool CanCut
        {
            get
            {
                return this.CurrentDataSet != null;
            }
        }

        public virtual bool CanPaste
        {
            get
            {
                // Parses the clipboard on every read. Only an exception from reading or parsing
                // disables paste, and the parsed dataset itself is discarded.
                bool canPaste = this.CurrentDataSet != null;
                if (canPaste)
                {
                    try
                    {
                        ClipboardHelpers.GetClipboardAsExeml();
                    }
                    catch (Exception)
                    {
                        canPaste = false;
                    }
                }

                return canPaste;
            }
        }

        /// <summary>
        /// Closes the exeml collection 'database'. 
        /// </summary>
        /// <param name="e">The cancel event args, may be null.</param>
        public void Close(System.ComponentModel.CancelEventArgs e)
        {
            // The editor resets to a fresh collection only after the user has saved or agreed to
            // discard; otherwise the close is cancelled through e.
            if (this.OkToDiscardDyes())
            {
                this.DataSets = new ExemlCollection();
                return;
            }

            if (e != null)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Creates of new dye data entry in the exeml 'database'. 
        /// </summary>
        /// <param name="type">
        /// The type of thing to create. Supported strings are
        /// <list type="string">
        /// <item><term>ExemlCollection</term><description>A new exeml file.</description></item>
        /// <item><term>ExemlDataSet</term><description>A new dye (dataset).</description></item>
        /// <item><term>Emission</term><description>An emission spectrum for the current dye.</description></item>
        /// <item><term>Extinction</term><description>An extinction spectrum for the current dye.</description></item>
        /// <item><term>Excitation</term><description>An excitation spectrum for the current dye.</description></item>
        /// <item><term>Name</term><description>Add a new emitter name to the current dye.</description></item>
        /// <item><term>Provider</term><description>Add a new provider to the current dye.</description></item>
        /// <item><term>EmitterProperty</term><description>Add a new emitter property to the current dye.</description></item>
        /// <item><term>ShortNames</term><description>Generate short names.</description></item>
        /// <item><term>MaxWavelengthProperties</term><description>Add emitter properties with the maximum emission and excitation
        /// wavelengths at the peak data point.</description></item>
        /// </list>
        /// </param>
        public virtual void New(string type)
        {
            if (type == null)
            {
                // Null selects the whole-collection case.
                type = typeof(ExemlCollection).Name;
            }

            switch (type)
            {
                case "ExemlCollection":
                    // Asks about unsaved edits first. Cancel or a failed save keeps the current
                    // collection.
                    if (this.OkToDiscardDyes())
                    {
                        this.DataSets = new ExemlCollection();
                    }

                    break;

                case "ExemlDataSet":
                    this.AddNewDataSet();
                    break;

                case "Emission":
                    // This case and the next two replace any existing spectrum of that kind on the
                    // selected dye with an empty one. They do nothing when no dye is selected.
                    if (this.CurrentDataSet != null)
                    {
                        this.CurrentDataSet.Spectra.Emission = new Emission();
                    }
                    break;

                case "Extinction":
                    if (this.CurrentDataSet != null)
                    {
                        this.CurrentDataSet.Spectra.Extinction = new Extinction();
                    }
                    break;

                case "Excitation":
                    if (this.CurrentDataSet != null)
                    {
                        this.CurrentDataSet.Spectra.Excitation = new Excitation();
                    }
                    break;

                case "Name":
                    if (this.CurrentDataSet != null)
                    {
                        // Numbering starts after the current count, so a dye with two names first
                        // tries "name3".
                        var index = this.CurrentDataSet.Emitter.Names.Count;
                        string newName;
                        do
                        {
                            ++index;
                            newName = "name" + index;
                        }
                        while (HasName(this.CurrentDataSet, newName));

                        this.CurrentDataSet.Emitter.AddName(newName);
                    }

                    break;

                case "Provider":
                    if (this.CurrentDataSet != null)
                    {
                        // Candidates continue from the count and skip names already taken. With
                        // "provider1" and "provider3" present, the count 2 gives provider3, which
                        // is taken, so provider4 is added.
                        var index = this.CurrentDataSet.Emitter.Providers.Count;
                        string newProvider;
                        do
                        {
                            ++index;
                            newProvider = "provider" + index;
                        }
                        while (this.CurrentDataSet.Emitter.Providers.Contains(newProvider));

                        this.CurrentDataSet.Emitter.Providers.Add(newProvider);
                    }

                    break;

                case "EmitterProperty":
                    if (this.CurrentDataSet != null)
                    {
                        // The same numbering as for providers: a placeholder property with the
                        // next free numbered name gets the text "value".
                        var index = this.CurrentDataSet.Emitter.Properties.Count;
                        string newPropertyName;
                        do
                        {
                            ++index;
                            newPropertyName = "property" + index;
                        }
                        while (this.CurrentDataSet.Emitter.Properties.Contains(newPropertyName));

                        this.CurrentDataSet.Emitter.Properties.Add(new ExemlProperty(newPropertyName, "value"));
                    }

                    break;

                case "ShortNames":
                    // Any override cursor, such as a wait cursor, is cleared while the prompt is
                    // shown and restored afterwards. The other dialog calls in this class follow
                    // the same pattern.
                    var oldCursor = Mouse.OverrideCursor;
                    Mouse.OverrideCursor = null;
                    int length = 0;
                    string result;
                    do
                    {
                        result = Dialogs.ShowStringPrompt(
                            this.GetCurrentWindow(),
                            "Generate short names",
                            "Enter the desired length in the range 3 .. 10");
                    }
                    // Re-prompts until the text parses as an invariant-culture integer from 3 to
                    // 10 inclusive. Cancelling returns null and ends the loop. Example: "2" or
                    // "abc" ask again, while "5" passes with length 5.
                    while (result != null
                        && (!int.TryParse(result, NumberStyles.Integer, CultureInfo.InvariantCulture, out length)
                            || length < 3
                            || length > RecentlyEditedMaxCount));

                    Mouse.OverrideCursor = oldCursor;
                    // Short names are generated only after a valid entry; a cancel changes
                    // nothing.
                    if (result != null)
                    {
                        ExemlCollectionUtilities.GenerateShortNames(this.DataSets, length);
                    }

                    break;

                case "MaxWavelengthProperties":
                    // Acts on every dataset in the collection and needs no selection.
                    ExemlCollectionUtilities.SetMaxWavelengthEmitterPropertiesFromSpectra(this.DataSets);
                    break;

                default:
                    // Unknown type strings throw instead of being ignored.
                    throw new ArgumentException("Don't know how to create a new " + type + ".", "type");
            }
        }

        /// <summary>
        /// Adds a new dataset to the exeml collection.
        /// </summary>
        public void AddNewDataSet()
        {
            var oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
            var result =
                Dialogs.ShowStringPrompt(
                    this.GetCurrentWindow(),
                    "Create new dataset.",
                    "Please enter an ID for the new dataset.\nThe ID must start with a letter and must not contain blanks or special characters.");
            Mouse.OverrideCursor = oldCursor;

            // Cancel (null) or an empty entry aborts with no change.
            if (string.IsNullOrEmpty(result))
            {
                return;
            }

            // EncodeName turns the entry into a valid XML name, so "my dye" becomes
            // "my_x0020_dye". The loop then asks again until that encoded Id is not already in the
            // collection.
            result = XmlConvert.EncodeName(result);
            while (this.dyes.Contains(result))
            {
                result = Dialogs.ShowStringPrompt(
                    this.GetCurrentWindow(),
                    "Create new dataset.",
                    "The id " + result + " already exists.\nPlease try another one.");
                if (string.IsNullOrEmpty(result))
                {
                    return;
                }

                result = XmlConvert.EncodeName(result);
            }

            var ds = new ExemlDataSet(result);
            this.dyes.Add(ds);
            // The filters are cleared before selecting, because each filter change runs
            // FilterCollections, which sets CurrentDataSet to null. Clearing them also keeps the
            // new dataset visible in the filtered view.
            this.NameSearch = string.Empty;
            this.CurrentEmitterClass = null;
            this.CurrentDataSet = ds;
        }

        /// <summary>
        /// Determines whether it's ok to open a particular datasource.
        /// </summary>
        /// <param name="source">The source to examine.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="source"/> can be successfully opened;
        /// otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanOpen(object source)
        {
            bool result = false;
            var asDataObject = source as IDataObject;
            if (asDataObject != null)
            {
                // A data object is accepted only for exactly one dropped existing .exeml file or
                // directory.
                result = IoHelpers.CanOpen(asDataObject);
            }
            else if (source == null)
            {
                // Null stands for the default file open and is always allowed.
                result = true;
            }
            else
            {
                switch (source as string)
                {
                    case "File":
                    case "File|Import":
                    case "Folder":
                        result = true;
                        break;
                }
            }

            // Any other value, including unknown strings, gives false.
            return result;
        }

        /// <summary>
        /// Opens an exeml resource and loads the dye data.
        /// </summary>
        /// <param name="source">The source which may be null or're one of the following strings
        /// <list type="string">
        /// <item><term>File</term><description>Let the user open a multi-dataset exeml file.</description></item>
        /// <item><term>File|Import</term><description>Let the user import a multi-dataset exeml file.</description></item>
        /// <item><term>Folder</term><description>Let the user open a folder with multiple datasets, each are one exeml file.</description></item>
        /// <item><term>IDataObject</term><description>Ask the exeml database to load the data from a clipboardish object.</description></item>
        /// </list></param>
        public virtual void Open(object source)
        {
            var sourceAsString = source as string;
            // Import merges into the current collection, so only the other sources ask about
            // unsaved edits first.
            if (sourceAsString != "File|Import" && !this.OkToDiscardDyes())
            {
                return;
            }

            if (source == null)
            {
                this.OpenFile();
            }
            else
            {
                var asDataObject = source as IDataObject;
                if (asDataObject != null)
                {
                    this.OpenObject(asDataObject);
                }
                else
                {
                    switch (sourceAsString)
                    {
                        case "File":
                            this.OpenFile();
                            break;
                        case "File|Import":
                            this.ImportFile();
                            break;
                        case "Folder":
                            this.OpenFolder();
                            break;
                        default:
                            // Unknown strings throw, but only after the discard prompt has already
                            // run.
                            throw new ArgumentException("Don't know how to open a " + source, "source");
                    }
                }
            }
        }

        /// <summary>
        /// Opens an exeml collection.
        /// </summary>
        public void OpenFile()
        {
            var newData = this.OpenFileCore();
            // A null result (dialog cancelled, load error or no collection chosen) leaves the
            // editor unchanged.
            if (newData != null)
            {
                this.DataSets = newData;
                // Set after DataSets, because the DataSets setter clears BackingStore.
                this.BackingStore = newData.SourceUri;
            }
        }

        /// <summary>
        /// Imports one other file's dye data entries.
        /// </summary>
        public void ImportFile()
        {
            var newData = this.OpenFileCore();
            if (newData != null)
            {
                // Each loaded dataset is added through a DeepEqualsConflictResolver that wraps a
                // CollectingConflictResolver. HandleDuplicates then reads the collector's entries
                // stored under this collection's Identifier and writes them to a temp folder.
                // BackingStore, the filters and the selection stay as they were.
                var duplicateHandling = new CollectingConflictResolver();
                IConflictResolver resolver = new DeepEqualsConflictResolver(duplicateHandling);
                foreach (var ds in newData)
                {
                    this.DataSets.Add(ds, resolver);
                }

                IoHelpers.HandleDuplicates(duplicateHandling, this.DataSets.Metadata.Identifier);
            }
        }

        /// <summary>
        /// Opens a folder containing exeml dye data.
        /// </summary>
        public void OpenFolder()
        {
            var newData = this.OpenFolderCore();
            if (newData != null)
            {
                this.DataSets = newData;
                this.BackingStore = newData.SourceUri;
            }
        }

        /// <summary>
        /// Saves the dye data entries.
        /// </summary>
        /// <returns><c>true</c> if saved successfully; otherwise <c>false</c>.</returns>
        public bool Save()
        {
            bool result = true;
            try
            {
                // When CanSave is false (no edits, or no file URI), the Save As file dialog runs
                // instead. Save on an unmodified collection therefore still asks for a
                // destination.
                if (this.CanSave)
                {
                    this.SaveTo(this.BackingStore);
                }
                else
                {
                    result = this.SaveAsFile();
                }
            }
            catch (Exception e)
            {
                // Reports exceptions from SaveTo and turns them into false. SaveAsFile shows its
                // own errors and returns false for them.
                this.ShowMessageBox(
                    e.Message,
                    "Error saving exeml to " + this.backingStore + ".",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Saves the dye data entries to an appropriate destination.
        /// </summary>
        /// <param name="destination">
        /// The destination to save to where <c>null</c>, <c>"File"</c>, and <c>"Folder"</c> are valid.
        /// </param>
        public void SaveAs(string destination)
        {
            if (destination == null)
            {
                // Null means a single file. The result of either save is not returned.
                destination = "File";
            }

            switch (destination)
            {
                case "File":
                    this.SaveAsFile();
                    break;
                case "Folder":
                    this.SaveAsFolder();
                    break;
                default:
                    throw new ArgumentException("Don't know how to save to a " + destination, "destination");
            }
        }

        /// <summary>
        /// Saves the dye data entries to a user specified <b>.exeml</b> file.
        /// </summary>
        /// <returns><c>true</c> if saved successfully; otherwise <c>false</c>.</returns>
        public bool SaveAsFile()
        {
            // IoHelpers.SaveAsFile returns true only when the dialog was confirmed and writing
            // succeeded. BackingStore is then taken from the collection's SourceUri, which SaveTo
            // updates for .exeml targets. An HTML export leaves both, and the modified flag, as
            // they are.
            var result = IoHelpers.SaveAsFile(this.GetCurrentWindow(), this.DataSets, out bool exported);
            if (result && !exported)
            {
                this.BackingStore = this.DataSets.SourceUri;
                this.IsModified = false;
            }

            return result;
        }

        /// <summary>
        /// Saves the dye data entries to user specified folder.
        /// </summary>
        /// <returns><c>true</c> if saved successfully; otherwise <c>false</c>.</returns>
        public virtual bool SaveAsFolder()
        {
            // The folder variant. The user must confirm a non-empty folder, and on success the
            // folder URI becomes the backing store.
            var result = IoHelpers.SaveAsFolder(this.GetCurrentWindow(), this.DataSets);
            if (result)
            {
                this.BackingStore = this.DataSets.SourceUri;
                this.IsModified = false;
            }

            return result;
        }

        /// <summary>
        /// Saves the dye data entries to the location specified.
        /// </summary>
        /// <param name="destination">The destination.</param>
        public virtual void SaveTo(Uri destination)
        {
            // IoHelpers.SaveTo throws for a null or non-file URI and on write errors. In that case
            // the flags below are left unchanged.
            IoHelpers.SaveTo(destination, this.DataSets);
            this.BackingStore = this.DataSets.SourceUri;
            this.IsModified = false;
        }

        /// <summary>
        /// Deletes the current dataset.
        /// </summary>
        /// <param name="type">The type of the element to delete... we only know how to do DataSets right now.</param>
        public virtual void Delete(string type)
        {
            // Only null or "ExemlDataSet" is accepted, and without a selection nothing happens.
            if (type != null && type != "ExemlDataSet")
            {
                throw new ArgumentException("Don't know how to delete a " + type, "type");
            }

            if (this.CanDelete)
            {
                this.DeleteCore();
            }
        }

        /// <summary>
        /// Copies the current dataset to the clipboard.
        /// </summary>
        /// <param name="type">The type of thing to copy - we know only dataset copies right now.</param>
        /// <returns>
        /// <c>true</c> if successful; otherwise <c>false</c>.
        /// </returns>
        public virtual bool Copy(string type)
        {
            // Validated before touching the clipboard, so an unknown type leaves the clipboard as
            // it was.
            if (type != null && type != "ExemlDataSet")
            {
                throw new ArgumentException("Don't know how to copy a " + type, "type");
            }

            bool result = false;
            if (this.CanCopy)
            {
                // The clipboard is emptied first, so after a failed SetDataObject it no longer
                // holds older content.
                Clipboard.Clear();
                result = ClipboardHelper.SetDataObject(new ExemlDataObject(this.CurrentDataSet), true);
                if (!result)
                {
                    this.ShowMessageBox(
                        "Cannot access the clipboard.",
                        "Copy failed",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }

            return result;
        }

        /// <summary>
        /// Cuts the current dataset.
        /// </summary>
        /// <param name="type">The type of object.</param>
        public virtual void Cut(string type)
        {
            if (type == null)
            {
                type = "ExemlDataSet";
            }

            // The delete runs only after a successful copy, so a clipboard failure keeps the
            // dataset. Copy throws for any type other than "ExemlDataSet".
            if (this.CanCopy && this.CanDelete && this.Copy(type))
            {
                this.Delete(type);
            }
        }

        /// <summary>
        /// Pastes the contents from a variety of clipboardish sources. 
        /// </summary>
        /// <param name="obj">
        /// The type of object to paste. This is one of the following strings.
        /// <list type="string">
        /// <item><term>ExemlDataSet</term><description>A full dataset resides on the clipboard.</description></item>
        /// <item><term>Emission</term><description>An emission spectrum for the current dye.</description></item>
        /// <item><term>Extinction</term><description>An extinction spectrum for the current dye.</description></item>
        /// <item><term>Excitation</term><description>An excitation spectrum for the current dye.</description></item>
        /// <item><term>Highlights</term><description>A filterset's highlights collection.</description></item>
        /// </list>
        /// </param>
        public virtual void Paste(string obj)
        {
            if (obj == null)
            {
                obj = "ExemlDataSet";
            }

            // Anything other than "ExemlDataSet" is treated as a dot-separated property path into
            // the selected dataset, for example "Spectra.Emission".
            switch (obj)
            {
                case "ExemlDataSet":
                    this.PasteDataSet();
                    break;
                default:
                    this.PastePart(obj);
                    break;
            }
        }

        /// <summary>
        /// Pastes from the clipboard as exeml.
        /// </summary>
        public void PasteDataSet()
        {
            ExemlDataSet data = ClipboardHelpers.GetClipboardAsExemlOrWarn(this.GetCurrentWindow());
            // Null means the clipboard held no dataset, or it could not be read and a warning has
            // been shown.
            if (data == null)
            {
                return;
            }

            var newId = XmlConvert.EncodeName(data.Id);
            // The Id is XML-name encoded first. The loop runs while the Id is empty or already in
            // use.
            while (newId.Length == 0 || this.DataSets.Contains(newId))
            {
                var oldCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = null;
                // The prompt is prefilled with the clashing Id, so pressing OK unchanged keeps it.
                newId = Dialogs.ShowStringPrompt(
                        this.GetCurrentWindow(),
                        "Dataset already exists.",
                        "A dataset with that Id already exists.\nPlease enter a new Id, press OK to overwrite, or press Cancel to abort.",
                        newId);
                Mouse.OverrideCursor = oldCursor;
                // Cancel aborts the paste without any change.
                if (newId == null)
                {
                    return;
                }

                // An empty entry loops again. Entering the clipboard Id itself leaves the loop
                // with the clash kept, which means overwrite; any other text is encoded and
                // checked again. Example: with "FITC" present, OK on "FITC" replaces it, while
                // "FITC 2" becomes "FITC_x0020_2" and is checked for uniqueness.
                if (newId.Length != 0)
                {
                    if (newId == data.Id)
                    {
                        break;
                    }

                    newId = XmlConvert.EncodeName(newId);
                }
            }

            if (data.Id != newId)
            {
                // A renamed paste is added as a deep copy that carries the new Id.
                data = data.CreateDeepCopyWithId(newId);
            }

            if (this.DataSets.Contains(data.Id))
            {
                // The overwrite path. The flag stops OnDataSetsCollectionChanged from queuing a
                // default dataset when this was the only entry, since the replacement is added
                // right after.
                this.allowZeroDataSets = true;
                this.DataSets.Remove(data.Id);
                this.allowZeroDataSets = false;
            }

            this.DataSets.Add(data);
            // The same order as in AddNewDataSet: the filters are reset first so that the final
            // selection sticks and the pasted dye is visible.
            this.NameSearch = string.Empty;
            this.CurrentEmitterClass = null;
            this.CurrentDataSet = data;
        }

        /// <summary>
        /// Pastes a portion of the exeml clipboard.
        /// </summary>
        /// <param name="path">The part of the exeml to paste. Omit the 'current dataset' portion of the path.</param>
        public void PastePart(string path)
        {
            // Needs a selection and a readable clipboard (CanPaste). The worker edits a clone, so
            // the selected dataset is untouched unless the clone replaces it.
            if (this.CanPaste && path != null)
            {
                var worker = new PastePartWorker(path) { DialogOwner = this.GetCurrentWindow() };
                worker.PastePart(this.CurrentDataSet);
                var newData = worker.Result;
                if (newData != null)
                {
                    // The clone takes the old dataset's index. The selection is cleared first, so
                    // the old dataset's Emitter handler is detached before the swap and attached
                    // to the clone afterwards.
                    var i = this.dyes.IndexOf(this.CurrentDataSet);
                    this.CurrentDataSet = null;
                    this.dyes[i] = newData;
                    this.CurrentDataSet = newData;
                }
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Allows derived classes to close and/or reset the underlying dye data.
        /// </summary>
        protected virtual ExemlCollection OpenFileCore()
        {
            // Returns null on cancel or on a load error. Overriding it changes the source of data
            // for both OpenFile and ImportFile.
            return IoHelpers.OpenFileCore(this.GetCurrentWindow());
        }

        /// <summary>
        /// Allows derived classes to close and/or reset the underlying dye data
        /// before opening new data.
        /// </summary>
        protected virtual ExemlCollection OpenFolderCore()
        {
            // Returns null on cancel or on error; OpenFolder is its only caller.
            return IoHelpers.OpenFolderCore(this.GetCurrentWindow());
        }

        /// <summary>
        /// Opens dye data from a data object clipboardish object.
        /// </summary>
        /// <param name="obj">The object from which to draw data.</param>
        protected virtual ExemlCollection OpenObjectCore(IDataObject obj)
        {
            // Used by Open for drag-and-drop data objects, through OpenObject; null means nothing
            // loadable.
            return IoHelpers.OpenObjectCore(this.GetCurrentWindow(), obj);
        }

        /// <summary>
        /// Called when the dataset collection has changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnDataSetsChanged(ExemlCollection oldValue, ExemlCollection newValue)
        {
        }

        /// <summary>
        /// Called when the current dataset has changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnCurrentDataSetChanged(ExemlDataSet oldValue, ExemlDataSet newValue)
        {
        }

        /// <summary>
        /// Called when the exeml collection has changed.
        /// </summary>
        /// <param name="args"><see cref="NotifyCollectionChangedEventArgs"/> object containing event data.</param>
        protected virtual void OnDataSetsCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                // Added datasets update the class list incrementally, appending new classes
                // unsorted after the existing entries. Removals, replacements and resets rebuild
                // the sorted list, and moves are ignored because membership does not change.
                case NotifyCollectionChangedAction.Add:
                    if (args.NewItems != null)
                    {
                        foreach (ExemlDataSet ds in args.NewItems)
                        {
                            var emitterClass = ds.Emitter.Class;
                            if (!this.EmitterClasses.Contains(emitterClass))
                            {
                                this.EmitterClasses.Add(emitterClass);
                            }
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    this.RebuildEmitterClasses();
                    break;
            }

            // Keeps the collection non-empty. The default dataset is posted at DataBind priority
            // rather than added inside this notification, so the collection is not modified while
            // it is still raising the event.
            if (!this.allowZeroDataSets && this.dyes.Count == 0)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    DispatcherPriority.DataBind,
                    (Action)(() =>
                    {
                        this.dyes.Add(GetDefaultDataSet());
                    }));
            }
        }

        private static ExemlDataSet GetDefaultDataSet()
        {
            // A placeholder dye with one name and empty emission, excitation and extinction
            // spectra. It is used wherever the collection would otherwise be empty.
            var data = new ExemlDataSet();
            data.Emitter.AddName("New Dye");
            data.Spectra.Emission = new Emission();
            data.Spectra.Excitation = new Excitation();
            data.Spectra.Extinction = new Extinction();
            return data;
        }

        private static bool HasName(ExemlDataSet dataSet, string value)
        {
            foreach (var name in dataSet.Emitter.Names)
            {
                if (name.Value == value)
                {
                    return true;
                }
            }

            return false;
        }

        [PublicAPI]
        private MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage img)
        {
            // Instance shortcut that owns the box by the current window.
            return ShowMessageBox(this.GetCurrentWindow(), message, caption, button, img);
        }

        private static MessageBoxResult ShowMessageBox(Window owner, string message, string caption, MessageBoxButton button, MessageBoxImage img)
        {
            // The override cursor is cleared while the box is shown and restored afterwards, so a
            // caller's wait cursor does not cover the message.
            var oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
            var result = ExtendedMessageBox.Show(
                owner,
                message,
                caption,
                button,
                img);

            Mouse.OverrideCursor = oldCursor;
            return result;
        }

        private bool OkToDiscardDyes()
        {
            // Returns true without asking when nothing is modified. Otherwise Yes saves and
            // returns whether saving worked, No discards and returns true, and Cancel, which is
            // the box's default result, returns false.
            var result = true;
            var modifiedResults = MessageBoxResult.No;
            if (this.IsModified)
            {
                modifiedResults = ExtendedMessageBox.Show(
                    this.GetCurrentWindow(),
                    "Do you want to save the edits that you have made?",
                    "Save modified data?",
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question,
                    MessageBoxResult.Cancel);
            }

            if (modifiedResults == MessageBoxResult.Cancel)
            {
                result = false;
            }
            else if (modifiedResults == MessageBoxResult.Yes)
            {
                result = this.Save();
            }

            return result;
        }

        private void OpenObject(IDataObject obj)
        {
            // Same pattern as OpenFile: a null result leaves the editor unchanged, and
            // BackingStore is set after the DataSets setter has cleared it.
            var newData = this.OpenObjectCore(obj);
            if (newData != null)
            {
                this.DataSets = newData;
                this.BackingStore = newData.SourceUri;
            }
        }

        private void DeleteCore()
        {
            // The selection is cleared first so the Emitter handler is detached and the command
            // states update. Removing the last dataset makes OnDataSetsCollectionChanged queue a
            // default one.
            var toRemove = this.CurrentDataSet;
            this.CurrentDataSet = null;
            this.DataSets.Remove(toRemove);
            this.RecentlyEdited.Remove(toRemove);
        }

        private void OnObservedCollectionChanged(object source, NotifyCollectionChangedEventArgs args)
        {
            // Only events from the collection currently held are forwarded to the overridable
            // handler.
            if (this.DataSets == source)
            {
                this.OnDataSetsCollectionChanged(args);
            }
        }

        private void OnObservedPropertyChanged(object source, PropertyChangedEventArgs args)
        {
            // Attached only to the selected dataset's Emitter, so a Class edit on the selected dye
            // updates the filter choices.
            if (args.PropertyName == "Class")
            {
                this.RebuildEmitterClasses();
            }
        }

        private void OnObservedDataSetsChanged(object sender, EventArgs e)
        {
            // Any Changed event from the collection stamps the metadata date in UTC and marks the
            // data as modified.
            this.DataSets.Metadata.Date = DateTime.UtcNow;
            this.IsModified = true;
        }

        private void RebuildEmitterClasses()
        {
            // A HashSet removes repeated classes, and the sorted result follows an empty entry
            // that ByEmitterClass treats as no filter. Example: "Protein", "Alexa", "Protein" give
            // "", "Alexa", "Protein".
            var all = new HashSet<string>();
            foreach (var ds in this.DataSets)
            {
                all.Add(ds.Emitter.Class);
            }

            var classes = new string[all.Count];
            all.CopyTo(classes, 0);
            Array.Sort(classes);
            var oldSelection = this.CurrentEmitterClass;
            this.EmitterClasses.Clear();
            this.EmitterClasses.Add(string.Empty);
            foreach (var entry in classes)
            {
                this.EmitterClasses.Add(entry);
            }

            // If the selection changed while the list was cleared, it is set back when the class
            // still exists. When nothing changed, the setter ignores the call.
            if (this.EmitterClasses.Contains(oldSelection))
            {
                this.CurrentEmitterClass = oldSelection;
            }
        }

        private void FilterCollections()
        {
            // Clears the selection, then reassigns the view's Filter. Assigning the predicate
            // makes the view test every item again against the current NameSearch and
            // CurrentEmitterClass. When the default view cannot filter, nothing is hidden.
            this.CurrentDataSet = null;
            if (this.dyesCollectionView != null && this.dyesCollectionView.CanFilter)
            {
                this.dyesCollectionView.Filter = this.FilterExemlCollection;
            }
        }

        private bool FilterExemlCollection(object item)
        {
            // An item must pass both tests, the class test first and then the name test.
            if (!ExemlCollectionFilter.ByEmitterClass(item, this.CurrentEmitterClass))
            {
                return false;
            }

            if (!ExemlCollectionFilter.ByName(item, this.NameSearch))
            {
                return false;
            }

            return true;
        }

        private void UpdateCurrentDataSetViewModel()
        {
            // Does nothing until CurrentDataSetViewModel has been read once, because only an
            // existing instance is kept in step.
            if (this.currentDataSetViewModel != null)
            {
                this.currentDataSetViewModel.DataSet = this.currentDataSet;
            }
        }

        private void SetDyesCore(ExemlCollection value)
        {
            // Detaches from the previous collection first, so it no longer reaches this instance.
            if (this.dyes != null)
            {
                CollectionChangedEventManager.RemoveListener(this.dyes, this.collectionListener);
                ChangedEventManager.RemoveListener(this.dyes, this.changedListener);
            }

            this.dyes = value ?? new ExemlCollection();
            // Seeds an empty collection before the listeners are attached. This add therefore
            // neither sets IsModified nor reaches OnDataSetsCollectionChanged.
            if (this.dyes.Count == 0)
            {
                this.dyes.Add(GetDefaultDataSet());
            }

            CollectionChangedEventManager.AddListener(this.dyes, this.collectionListener);
            ChangedEventManager.AddListener(this.dyes, this.changedListener);
            // The default view is the one that WPF controls bound directly to the collection
            // share. Filtering it filters what those controls show.
            var asCv = CollectionViewSource.GetDefaultView(this.dyes) as CollectionView;
            if (asCv != null && this.dyesCollectionView != asCv)
            {
                this.dyesCollectionView = asCv;
            }

            // Only a non-null SourceUri overwrites BackingStore; otherwise the caller's value
            // stays.
            if (this.dyes.SourceUri != null)
            {
                this.BackingStore = this.dyes.SourceUri;
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DataSets = null;
            }
        }

        /// <summary>
        /// Stateless predicates used by FilterExemlCollection. Each returns true for an empty term,
        /// so the two tests combine as a plain AND.
        /// </summary>
        private static class ExemlCollectionFilter
        {
            internal static bool ByName(object item, string searchTerm)
            {
                // Matches when any of the dye's names contains the term, ignoring case, so "fit"
                // matches "FITC". Once a term is set, items that are not datasets are rejected.
                if (string.IsNullOrEmpty(searchTerm))
                {
                    return true;
                }

                var dataSet = item as ExemlDataSet;
                if (dataSet == null)
                {
                    return false;
                }

                var result = false;
                foreach (var name in dataSet.Emitter.Names)
                {
                    if (name.Value.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        result = true;
                        break;
                    }
                }

                return result;
            }

            internal static bool ByEmitterClass(object item, string searchTerm)
            {
                // Needs an exact class match that ignores case: "protein" matches "Protein", but
                // "prot" does not.
                if (string.IsNullOrEmpty(searchTerm) || searchTerm == "all")
                {
                    return true;
                }

                var dataSet = item as ExemlDataSet;
                if (dataSet == null)
                {
                    return false;
                }

                return searchTerm.Equals(dataSet.Emitter.Class, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Copies the value found at a dotted property path in the clipboard dataset into a clone
        /// of a target dataset, using reflection. For "Spectra.Emission", the source is
        /// clipboard.Spectra.Emission, the parent on the clone is clone.Spectra, and its Emission
        /// is set. Result holds the edited clone, or null when nothing was pasted.
        /// </summary>
        private sealed class PastePartWorker
        {
            private readonly string[] pathTokens;

            public PastePartWorker(string path)
            {
                // All tokens are walked on the clipboard dataset. On the target, all but the last
                // are walked, and the last one names the property that is set.
                this.pathTokens = path.Split('.');
            }

            public Window DialogOwner { get; set; }

            public ExemlDataSet Result { get; private set; }

            public void PastePart(ExemlDataSet target)
            {
                // Cleared first, so any exit without a paste leaves Result null.
                this.Result = null;
                var sourceElement = this.GetSourceElement();
                if (sourceElement != null)
                {
                    // Works on a clone, so the selected dataset stays as it is until the caller
                    // swaps it in.
                    this.Result = (ExemlDataSet)target.Clone();
                    var targetElement = this.GetTargetElement(this.Result);
                    this.SetProperty(targetElement, this.pathTokens[this.pathTokens.Length - 1], sourceElement);
                }
            }

            private object GetTargetElement(object target)
            {
                var parentElement = target;
                // Any null intermediate object is created with its type's public parameterless
                // constructor and assigned, so "Spectra.Emission" still works when the clone has
                // no Spectra object.
                for (var i = 0; i < this.pathTokens.Length - 1; ++i)
                {
                    var propName = this.pathTokens[i];
                    var runtimeType = parentElement.GetType();
                    var theProperty = runtimeType.GetProperty(propName);
                    var propValue = theProperty.GetValue(parentElement, null);
                    if (propValue == null)
                    {
                        propValue = Activator.CreateInstance(theProperty.PropertyType);
                        theProperty.SetValue(parentElement, propValue, null);
                    }

                    parentElement = propValue;
                }

                return parentElement;
            }

            private object GetSourceElement()
            {
                object result = ClipboardHelpers.GetClipboardAsExemlOrWarn(this.DialogOwner);
                if (result != null)
                {
                    // An unknown property name throws ArgumentException. A null value on the way
                    // shows a message and returns null, as a clipboard without a dataset does.
                    foreach (var propName in this.pathTokens)
                    {
                        var runtimeType = result.GetType();
                        var theProperty = runtimeType.GetProperty(propName);
                        if (theProperty == null)
                        {
                            throw new ArgumentException(runtimeType + " has no property named " + propName);
                        }

                        result = theProperty.GetValue(result, null);
                        if (result == null)
                        {
                            DyeEditorViewModel.ShowMessageBox(
                                this.DialogOwner,
                                "The clipboard does not contain this type of information.",
                                "Cannot paste.",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
                            return null;
                        }
                    }
                }

                return result;
            }

            private void SetProperty(object parentElement, string propName, object sourceElement)
            {
                var property = parentElement.GetType().GetProperty(propName);
                var current = property.GetValue(parentElement, null);
                // Writable properties are simply assigned the clipboard value.
                if (property.CanWrite)
                {
                    property.SetValue(parentElement, sourceElement, null);
                    return;
                }

                // A read-only property can only be filled when the source is a collection;
                // otherwise Result is cleared and the paste throws.
                var enumerable = sourceElement as System.Collections.IEnumerable;
                if (enumerable == null)
                {
                    this.Result = null;
                    throw new ArgumentException("The property " + parentElement.GetType() + "." + propName + " is readonly.");
                }

                // The first non-null element serves as a sample to choose the Add overload. An
                // empty or all-null source abandons the paste with a message and a null Result.
                object srcElement = null;
                foreach (var obj in enumerable)
                {
                    if (obj != null)
                    {
                        srcElement = obj;
                        break;
                    }
                }

                if (srcElement == null)
                {
                    this.Result = null;
                    DyeEditorViewModel.ShowMessageBox(
                        this.DialogOwner,
                        "The clipboard does not contain this type of information.",
                        "Cannot paste.",
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                    return;
                }

                var runtimeType = current.GetType();
                MethodInfo addMethod = null;
                // The first public method named "Add" with one parameter that accepts the sample
                // element is chosen.
                foreach (var method in runtimeType.GetMethods())
                {
                    if (method.Name == "Add" && method.IsPublic)
                    {
                        var args = method.GetParameters();
                        if (args.Length == 1 && args[0].ParameterType.IsInstanceOfType(srcElement))
                        {
                            addMethod = method;
                            break;
                        }
                    }
                }

                var clearMethod = runtimeType.GetMethod("Clear");
                if (clearMethod == null || addMethod == null)
                {
                    this.Result = null;
                    throw new ArgumentException("The property " + parentElement.GetType() + "." + propName + " is readonly.");
                }

                // Clearing first makes the paste replace the collection's content instead of
                // appending to it. Example: the target's names become exactly the clipboard's
                // names, in order.
                clearMethod.Invoke(current, null);
                foreach (var obj in enumerable)
                {
                    addMethod.Invoke(current, new[] { obj });
                }
            }
        }

        private static class ClipboardHelpers
        {
            internal static ExemlDataSet GetClipboardAsExeml()
            {
                // Parses clipboard XML into a new dataset. The fresh dataset's Id is recorded
                // first; if ReadXml leaves it unchanged or empty, the XML yielded no dataset and
                // null is returned. Parse errors propagate, and CanPaste and
                // GetClipboardAsExemlOrWarn catch them.
                ExemlDataSet result = null;
                var xml = GetClipboardAsExemlString();
                if (xml != null)
                {
                    result = new ExemlDataSet();
                    var oldId = result.Id;
                    var settings = new XmlReaderSettings
                    {
                        IgnoreComments = true,
                        IgnoreProcessingInstructions = true
                    };

                    result.ReadXml(XmlReader.Create(new StringReader(xml), settings));
                    if (result.Id == oldId || string.IsNullOrEmpty(result.Id))
                    {
                        result = null;
                    }
                }

                return result;
            }

            internal static ExemlDataSet GetClipboardAsExemlOrWarn(Window dialogOwner)
            {
                // Turns exceptions into a warning box and null. A clipboard without dataset data
                // returns null silently.
                ExemlDataSet data = null;
                try
                {
                    data = GetClipboardAsExeml();
                }
                catch (Exception ex)
                {
                    DyeEditorViewModel.ShowMessageBox(
                        dialogOwner,
                        ex.Message,
                        "Cannot paste.",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }

                return data;
            }

            private static string GetClipboardAsExemlString()
            {
                // Prefers the custom exeml clipboard format. Plain text is accepted only if, after
                // trimming, it starts with '<', so ordinary text is never handed to the XML
                // parser.
                if (Clipboard.ContainsData("http://purl.org/NET/exeml/1.0"))
                {
                    return Clipboard.GetData("http://purl.org/NET/exeml/1.0") as string;
                }

                var result = Clipboard.GetText();
                if (string.IsNullOrEmpty(result))
                {
                    result = null;
                }
                else
                {
                    result = result.Trim();
                    if (result[0] != '<')
                    {
                        result = null;
                    }
                }

                return result;
            }
        }

        private static class IoHelpers
        {
            /// <summary>
            /// Returns true only when the dialog was confirmed and writing succeeded. Errors are
            /// shown here and give false.
            /// </summary>
            internal static bool SaveAsFile(Window dialogOwner, ExemlCollection data, out bool exported)
            {
                exported = false;
                var dialog = new SaveFileDialog();
                // Every dialog here starts in the application data folder given by
                // ApplicationEnvironment.
                dialog.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData);
                dialog.Title = "Save Exeml Collection";
                dialog.Filter = "Exeml spectral data file|*.exeml|HTML file (Word, Excel)|*.html";
                dialog.CheckFileExists = false;
                dialog.CheckPathExists = false;
                var oldCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = null;
                var result = dialog.ShowDialog(dialogOwner) ?? false;
                Mouse.OverrideCursor = oldCursor;
                if (result)
                {
                    string sourceFile = dialog.FileName;
                    if (!string.IsNullOrEmpty(sourceFile))
                    {
                        // FilterIndex is 1-based: 1 is the .exeml entry, and anything else the
                        // .html entry. A missing extension is appended, so "dyes" with the HTML
                        // filter becomes "dyes.html", while "dyes.HTML" is kept.
                        var ext = dialog.FilterIndex == 1 ? ".exeml" : ".html";
                        if (!sourceFile.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                        {
                            sourceFile += ext;
                        }

                        try
                        {
                            switch (ext)
                            {
                                case ".exeml":
                                    var uri = new Uri(sourceFile);
                                    SaveTo(uri, data);
                                    break;
                                case ".html":
                                    // HTML output is an export through ConvertToHtml and bypasses
                                    // SaveTo, so it does not change the collection's SourceUri.
                                    data.ConvertToHtml(sourceFile);
                                    exported = true;
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            result = false;
                            DyeEditorViewModel.ShowMessageBox(
                            dialogOwner,
                            e.Message,
                            "Error saving exeml to " + sourceFile + ".",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        }
                    }
                }

                return result;
            }

            internal static bool SaveAsFolder(Window dialogOwner, ExemlCollection data)
            {
                string result = null;
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                dialog.SelectedPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData);
                dialog.Description = "Save spectral data to a directory";
                dialog.ShowNewFolderButton = true;
                var oldCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = null;
                if (dialog.OpenFolderDialog(dialogOwner) ?? false)
                {
                    result = dialog.SelectedPath;
                }

                Mouse.OverrideCursor = oldCursor;
                if (string.IsNullOrEmpty(result))
                {
                    return false;
                }

                // A non-empty folder needs an explicit Yes, because SaveTo overwrites files there
                // with no further prompt.
                if (Directory.Exists(result) && Directory.GetFileSystemEntries(result).Length > 0)
                {
                    var msgBoxTxt =
                        "The directory " + result
                        + " is not empty.\nSaving to this directory will overwrite existing files without warning.\nProceed?";

                    Mouse.OverrideCursor = null;
                    var msgBoxResults = DyeEditorViewModel.ShowMessageBox(
                        dialogOwner,
                        msgBoxTxt,
                        "Directory is not empty.",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);
                    Mouse.OverrideCursor = oldCursor;
                    if (msgBoxResults != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                }

                try
                {
                    // A missing folder is created first, so that SaveTo sees an existing directory
                    // and saves in the folder format.
                    if (!Directory.Exists(result))
                    {
                        Directory.CreateDirectory(result);
                    }

                    var uri = new Uri(result);
                    SaveTo(uri, data);
                    return true;
                }
                catch (Exception e)
                {
                    DyeEditorViewModel.ShowMessageBox(
                        dialogOwner,
                        e.Message,
                        "Error loading exeml from " + result + ".",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return false;
                }
            }

            internal static void SaveTo(Uri destination, ExemlCollection data)
            {
                if (destination == null)
                {
                    throw new ArgumentNullException("destination");
                }

                if (destination.IsFile)
                {
                    string localPath = destination.LocalPath;
                    if (Directory.Exists(localPath))
                    {
                        data.Save(new DirectoryInfo(localPath));
                    }
                    else if (File.Exists(localPath))
                    {
                        data.Save(new FileInfo(localPath));
                    }
                    else if (destination.ToString().EndsWith("/", StringComparison.OrdinalIgnoreCase))
                    {
                        var str = destination.ToString();
                        str = str.Substring(0, str.Length - 1);
                        localPath = new Uri(str).LocalPath;
                        Directory.CreateDirectory(localPath);
                        data.Save(new DirectoryInfo(localPath));
                    }
                    else
                    {
                        data.Save(new FileInfo(localPath));
                    }

                    // Both steps run only after a successful write; an exception skips them.
                    data.SourceUri = destination;
                    DyeManager.Instance.InvalidateUserDyes();
                }
                else
                {
                    throw new NotSupportedException("URI scheme " + destination.Scheme + " is not supported by Save.");
                }
            }

            internal static ExemlCollection OpenFileCore(Window dialogOwner)
            {
                // Returns null on cancel, a missing file or a load error, and load errors are
                // shown. The full local path becomes a file URI for Load.
                var dialog = new OpenFileDialog();
                dialog.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData);
                dialog.Title = "Open Exeml Collection";
                dialog.Multiselect = false;
                dialog.Filter = "Exeml spectral data file|*.exeml";
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;
                ExemlCollection result = null;
                var oldCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = null;
                var dialogResult = dialog.ShowDialog(dialogOwner);
                Mouse.OverrideCursor = oldCursor;
                if (dialogResult ?? false)
                {
                    var sourceFile = dialog.FileName;
                    if (!string.IsNullOrEmpty(sourceFile) && System.IO.File.Exists(sourceFile))
                    {
                        try
                        {
                            var uri = new Uri(Path.GetFullPath(sourceFile));
                            result = Load(uri);
                        }
                        catch (Exception e)
                        {
                            DyeEditorViewModel.ShowMessageBox(
                                dialogOwner,
                                e.Message,
                                "Error loading exeml file.",
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
                        }
                    }
                }

                return result;
            }

            internal static ExemlCollection OpenFolderCore(Window dialogOwner)
            {
                // The folder counterpart of OpenFileCore. The whole folder tree is loaded through
                // Load, which may ask the user to pick one of several collections.
                var dialog = new FolderBrowserDialog();
                dialog.SelectedPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData);
                dialog.Description = "Open multi-file ExEmL Collection";
                dialog.ShowNewFolderButton = false;
                ExemlCollection result = null;
                var oldCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = null;
                var dialogResult = dialog.OpenFolderDialog(dialogOwner);
                Mouse.OverrideCursor = oldCursor;
                if (dialogResult ?? false)
                {
                    var sourceFolder = dialog.SelectedPath;
                    if (!string.IsNullOrEmpty(sourceFolder) && Directory.Exists(sourceFolder))
                    {
                        try
                        {
                            var uri = new Uri(Path.GetFullPath(sourceFolder));
                            result = Load(uri);
                        }
                        catch (Exception e)
                        {
                            DyeEditorViewModel.ShowMessageBox(
                                dialogOwner,
                                e.Message,
                                "Error loading exeml.",
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
                        }
                    }
                }

                Mouse.OverrideCursor = oldCursor;
                return result;
            }

            internal static bool CanOpen(IDataObject obj)
            {
                bool result = false;
                // Accepts exactly one dropped path: either an existing file whose extension is
                // .exeml in any letter case, or an existing directory. && binds tighter than ||,
                // so the directory test stands on its own.
                if (obj.GetDataPresent(DataFormats.FileDrop, true))
                {
                    var files = obj.GetData(DataFormats.FileDrop, true) as string[];
                    if (files != null && files.Length == 1)
                    {
                        var sourceFile = files[0];
                        var fileExtension = System.IO.Path.GetExtension(sourceFile);
                        result =
                            (fileExtension != null) && (fileExtension.ToUpperInvariant() == ".EXEML")
                                && File.Exists(sourceFile)
                            || Directory.Exists(sourceFile);
                    }
                }

                return result;
            }

            internal static ExemlCollection OpenObjectCore(Window dialogOwner, IDataObject obj)
            {
                ExemlCollection result = null;
                // Applies the same test as CanOpen, then loads the dropped path. Load errors are
                // shown and give null.
                if (obj.GetDataPresent(DataFormats.FileDrop, true))
                {
                    var files = obj.GetData(DataFormats.FileDrop, true) as string[];
                    if (files != null && files.Length == 1)
                    {
                        var sourceFile = files[0];
                        var fileExtension = System.IO.Path.GetExtension(sourceFile);
                        if (((fileExtension != null) && (fileExtension.ToUpperInvariant() == ".EXEML")
                            && File.Exists(sourceFile)) || Directory.Exists(sourceFile))
                        {
                            var uri = new Uri(sourceFile);
                            try
                            {
                                result = Load(uri);
                            }
                            catch (Exception e)
                            {
                                DyeEditorViewModel.ShowMessageBox(
                                dialogOwner,
                                e.Message,
                                "Error loading exeml data from " + sourceFile,
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            }
                        }
                    }
                }

                return result;
            }

            internal static void HandleDuplicates(CollectingConflictResolver duplicates, Guid id)
            {
                // Writes the duplicates collected for one collection identifier to a temp folder
                // named after that Guid, deleting any earlier folder of that name first. Each
                // duplicate is saved as its own single-entry collection, by replacing the only
                // item of one reused temp collection.
                var toNote = duplicates[id];
                if (toNote.Length > 0)
                {
                    string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), id.ToString());
                    try
                    {
                        if (Directory.Exists(path))
                        {
                            Directory.Delete(path, true);
                        }

                        Directory.CreateDirectory(path);
                        var temp = new ExemlCollection();
                        temp.Add(toNote[0]);
                        temp.Metadata.Title = "Duplicates from " + id;
                        foreach (var ds in toNote)
                        {
                            temp[0] = ds;
                            var targetFile = new FileInfo(System.IO.Path.Combine(path, ds.Id + ".exeml"));
                            int count = 0;
                            // Duplicates with the same Id get numbered names: two duplicates with
                            // Id "FITC" become FITC.exeml and FITC-1.exeml.
                            while (targetFile.Exists)
                            {
                                targetFile = new FileInfo(System.IO.Path.Combine(path, ds.Id + "-" + (++count) + ".exeml"));
                            }

                            temp.Save(targetFile);
                        }

                        var oldCursor = Mouse.OverrideCursor;
                        Mouse.OverrideCursor = null;
                        ExtendedMessageBox.Show(
                            System.Windows.Application.Current.MainWindow,
                            toNote.Length.ToString(CultureInfo.CurrentUICulture) + " duplicates have been found and stored in " + path);
                        Mouse.OverrideCursor = oldCursor;
                    }
                    catch (Exception e)
                    {
                        DyeEditorViewModel.ShowMessageBox(
                            System.Windows.Application.Current.MainWindow,
                            e.Message,
                            "Error storing duplicates in " + path + ".",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                }
            }

            internal static ExemlCollection Load(Uri exemlResource)
            {
                var result = default(ExemlCollection);
                var duplicates = new CollectingConflictResolver();
                // Loads every collection found at a file or folder URI and collects duplicates
                // through a DeepEqualsConflictResolver.
                var collections = LoadAll(exemlResource, new DeepEqualsConflictResolver(duplicates));
                // No collection gives an empty collection and a message, and a single one is used
                // directly. Several are offered in a choice prompt with labels like "Title dated
                // Date (N entries)"; cancelling, or an answer not in the list, returns null.
                switch (collections.Length)
                {
                    case 0:
                        result = new ExemlCollection();
                        ExtendedMessageBox.Show(
                            System.Windows.Application.Current.MainWindow,
                            "No Exeml data found in " + exemlResource);
                        break;
                    case 1:
                        result = collections[0];
                        break;
                    default:
                        var choices = new string[collections.Length];
                        for (int i = 0; i < collections.Length; ++i)
                        {
                            choices[i] = collections[i].Metadata.Title + " dated "
                                + collections[i].Metadata.Date + " ("
                                + collections[i].Count
                                + " entries)";
                        }

                        var oldCursor = Mouse.OverrideCursor;
                        Mouse.OverrideCursor = null;
                        var chosen = Dialogs.ShowStringPrompt(
                            System.Windows.Application.Current.MainWindow,
                            "Choose collection",
                            "Several collections have been found at\n" + exemlResource
                            + "\n Please select one:",
                            choices[0],
                            choices);
                        Mouse.OverrideCursor = oldCursor;
                        var idx = chosen == null ? -1 : Array.IndexOf(choices, chosen);
                        if (idx >= 0)
                        {
                            result = collections[idx];
                        }

                        break;
                }

                // Duplicates are written out and SourceUri is set only for a non-empty result. An
                // empty result therefore carries no SourceUri and leaves the editor without a
                // backing store.
                if (result != null && result.Count > 0)
                {
                    HandleDuplicates(duplicates, result.Metadata.Identifier);
                    result.SourceUri = exemlResource;
                }

                return result;
            }

            private static ExemlCollection[] LoadAll(Uri exemlResource, IConflictResolver resolver)
            {
                var result = default(ExemlCollection[]);
                // Folders are searched recursively through all subdirectories, and a single file
                // yields a one-element array. A local path that is neither a file nor a folder
                // throws FileNotFoundException, and non-file schemes throw NotSupportedException.
                if (exemlResource.IsFile)
                {
                    var file = exemlResource.LocalPath;
                    if (Directory.Exists(file))
                    {
                        result = ExemlCollection.Load(new DirectoryInfo(file), SearchOption.AllDirectories, false, resolver);
                    }
                    else if (File.Exists(file))
                    {
                        result = new[] { ExemlCollection.Load(new FileInfo(file), false) };
                    }
                    else
                    {
                        throw new FileNotFoundException(file + " is neither a file nor a directory.");
                    }
                }
                else
                {
                    throw new NotSupportedException("Uri scheme " + exemlResource.Scheme + " is not supported.");
                }

                return result;
            }
        }

        /// <summary>
        /// Keyed by dataset Id, with the most recent entry at index 0 and never more than maxCount
        /// entries.
        /// </summary>
        private sealed class RecentlyEditedCollection : SimpleObservableKeyedCollection<string, ExemlDataSet>
        {
            private readonly int maxCount;

            public RecentlyEditedCollection(int maxCount)
                : base(d => d.Id)
            {
                this.maxCount = maxCount;
            }

            [PublicAPI]
            public int MaxCount
            {
                get
                {
                    return this.maxCount;
                }
            }

            protected override void InsertItem(int index, ExemlDataSet item)
            {
                // Indexes at or beyond maxCount throw; CurrentDataSet always inserts at 0.
                if (index >= this.maxCount)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                // Inserting an Id that is already present moves it: the old entry is removed
                // first, so no duplicate key arises. Otherwise a full list drops its last entry.
                // Example with a maximum of 10: inserting an eleventh new dataset at 0 removes
                // index 9, then inserts.
                if (this.Contains(item.Id))
                {
                    this.Remove(item.Id);
                }
                else if (this.Count == this.maxCount)
                {
                    this.RemoveAt(this.maxCount - 1);
                }

                base.InsertItem(index, item);
            }
        }
    }
}
