/*
 * Backs the window where a measurement program is defined and the command that runs it. Each tool
 * in the program holds its own list of chosen features. The class keeps an editable working copy
 * of the active program's tools in SelectedElements and one CurrentSelection, which is either a
 * tool or one of its features. Opening the definition window fills the working copy with clones of
 * the program's tools, and a close with a true result writes it back after dropping tools that
 * have no features. Selection is kept in step with the shared FeatureSelectionViewModel by tool
 * name. Copy, paste, delete and move all act on CurrentSelection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.ComponentModel;

using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// The program list and the active program live in FeatureSelectionManager.Instance and are
    /// only passed through here; this class's own state is the working copy, the selections, the
    /// clipboard reference and the search text held in the fields at its end.
    /// </summary>
    [DataContextEntry("InteractiveMeasureProgramViewModel")]
    public class InteractiveMeasureProgramViewModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Subscribes to four sources so that bound flags follow outside changes: tool switches in
        /// the shared feature view model, document switches (IsProgramReadyToRun), changes to the
        /// program list (CanDeleteInteractiveMeasurePrograms) and the current item of the
        /// interactive measurement document category (ActiveMeasureProgram).
        /// </summary>
        public InteractiveMeasureProgramViewModel()
        {
            // Field initializers run before this body, so featureSelectionViewModel already exists
            // when the handler is attached.
            this.featureSelectionViewModel.PropertyChanged += this.OnFeatureSelectionViewModelPropertyChanged;
            DocumentContainerArea.Instance.PropertyChanged += this.OnDocumentContainerAreaPropertyChanged;
            this.InteractiveMeasurePrograms.CollectionChanged += this.OnInteractiveMeasureProgramsCollectionChanged;
            ((InteractiveMeasureProgramCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences]).CurrentChanged += this.OnInteractiveMeasureProgramCurrentChanged;
        }
        #endregion


        #region Public properties
        /// <summary>
        /// Not cached: each get reads the manager's collection, so this view model never owns the
        /// program list.
        /// </summary>
        public InteractiveMeasureProgramCollection InteractiveMeasurePrograms
        {
            get
            {
                return FeatureSelectionManager.Instance.InteractiveMeasurePrograms;
            }
        }

        /// <summary>
        /// The setter hands the value straight to the manager and raises nothing itself; change
        /// notification for this property comes from OnInteractiveMeasureProgramCurrentChanged when
        /// the category's current item moves.
        /// </summary>
        public InteractiveMeasureProgram ActiveMeasureProgram
        {
            get
            {
                return FeatureSelectionManager.Instance.ActiveMeasureProgram;
            }
            set
            {
                FeatureSelectionManager.Instance.ActiveMeasureProgram = value;
            }
        }

        public FeatureSelectionViewModel FeatureSelectionViewModel
        {
            get { return this.featureSelectionViewModel; }
        }

        /// <summary>
        /// True only when FindDataFiles returns more than one entry, so the last program file can't
        /// be deleted; for example one file gives false and two give true.
        /// </summary>
        public bool CanDeleteInteractiveMeasurePrograms
        {
            get
            {
                if (this.InteractiveMeasurePrograms != null)
                {
                    DocumentInfoCollection dataFiles = this.InteractiveMeasurePrograms.FindDataFiles();
                    if (dataFiles != null && dataFiles.Count > 1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// This is the working copy edited in the definition window.
        /// CopySelectedElementsFromActiveProgram fills it with clones, so edits stay apart from the
        /// active program until CopySelectedElementsToActiveProgram assigns it back.
        /// </summary>
        public ObservableCollection<GraphicElementInfo> SelectedElements
        {
            get { return this.selectedElements; }
            set
            {
                // When a new list is set, the selection is cleared after the notification because
                // the old selection belongs to the replaced list, and lookups such as
                // GetGraphicElementInfoFromSelectedFeature search only the current one.
                if (this.selectedElements != value)
                {
                    this.selectedElements = value;
                    this.OnPropertyChanged("SelectedElements");

                    //--Reset the current selection
                    this.CurrentSelection = null;
                }
            }
        }

        /// <summary>
        /// Set by the view to the tools picked from the available list. Each new list appends
        /// clones of those tools to SelectedElements through OnAvailableElementsSelectionChanged.
        /// Only a different list instance passes the inequality check, so assigning the same list
        /// again adds nothing.
        /// </summary>
        public IList AvailableElementsSelection
        {
            get { return this.availableElementsSelection; }
            set
            {
                if (this.availableElementsSelection != value)
                {
                    this.availableElementsSelection = value;
                    this.OnAvailableElementsSelectionChanged();
                    this.OnPropertyChanged("AvailableElementsSelection");
                }
            }
        }

        /// <summary>
        /// Each new list of picked features is added at once, through AddSelectedFeatures, to the
        /// tool that owns CurrentSelection; assigning the same list instance again does nothing.
        /// </summary>
        public IList ValidFeaturesSelection
        {
            get { return this.validFeaturesSelection; }
            set
            {
                if (this.validFeaturesSelection != value)
                {
                    this.validFeaturesSelection = value;
                    this.OnValidFeaturesSelectionChanged();
                    this.OnPropertyChanged("ValidFeaturesSelection");
                }
            }
        }

        /// <summary>
        /// Holds either a GraphicElementInfo from SelectedElements or a MeasurementFeatureInfo
        /// inside one of those tools, and most commands branch on which of the two it is.
        /// </summary>
        public object CurrentSelection
        {
            get
            {
                return this.currentSelection;
            }
            set
            {
                if (this.currentSelection != value)
                {
                    this.currentSelection = value;
                    // The sync runs before the notification, so the feature view model already
                    // shows the matching tool when bound views refresh. If that raises a
                    // CurrentElement change, OnFeatureSelectionViewModelPropertyChanged sees
                    // matching names and keeps this selection.
                    this.OnCurrentSelectionChanged();
                    this.OnPropertyChanged("CurrentSelection");
                }
            }
        }

        /// <summary>
        /// Filter text for the valid-features list. The empty-string default, like any empty or
        /// null value, installs a filter that passes every item.
        /// </summary>
        public string FeatureSearchText
        {
            get
            {
                return this.featureSearchText;
            }
            set
            {
                if (this.featureSearchText != value)
                {
                    this.featureSearchText = value;
                    this.OnFeatureSearchTextChanged();
                    this.OnPropertyChanged("FeatureSearchText");
                }
            }
        }

        /// <summary>
        /// True only when the current document's type is "Image" or "LiveImage" and the active
        /// program has at least one tool. It is re-raised on document switches, after the
        /// definition window closes and after the working copy is loaded.
        /// </summary>
        public bool IsProgramReadyToRun
        {
            get
            {
                if (DocumentContainerArea.Instance.CurrentDocumentContainer != null && DocumentContainerArea.Instance.CurrentDocumentContainer.Document != null)
                {
                    if (DocumentContainerArea.Instance.CurrentDocumentContainer.Document.DocumentType == "Image" || DocumentContainerArea.Instance.CurrentDocumentContainer.Document.DocumentType == "LiveImage")
                    {
                        if (this.ActiveMeasureProgram != null && this.ActiveMeasureProgram.MeasureTools != null && this.ActiveMeasureProgram.MeasureTools.Count > 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public bool CanDelete
        {
            get
            {
                // Delete is enabled exactly when a tool or feature is selected.
                return this.CanDeleteSelectedFeatures;
            }
        }

        // Copy-Paste Acceleration
        public bool CanDeleteSelectedFeatures
        {
            get
            {
                if (this.CurrentSelection != null)
                {
                    return true;
                }
                return false;
            }
        }

        public bool CanCopySelectedFeatures
        {
            get
            {
                if (this.CurrentSelection != null)
                {
                    return true;
                }
                return false;
            }
        }

        public bool CanPasteSelectedFeatures
        {
            get
            {
                // Paste needs a copied item, a current selection that is a different object, and
                // both resolving to tools with the same FeatureGroup. For example, copying feature
                // A of tool T and then selecting feature B of T passes, because the two selected
                // objects are compared and not their owning tools.
                if (this.CurrentSelection != null && this.CurrentSelection != this.cachedSelectedElement && this.cachedSelectedElement != null
                        && (this.HaveSameFeatureGroup(this.CurrentSelection, this.cachedSelectedElement)))
                {
                    return true;
                }
                return false;
            }
        }
        // Copy-Paste Acceleration

        public bool CanRemoveAllSelectedFeatures
        {
            get
            {
                // Enabled while the working copy has any tool, independent of the current
                // selection.
                if (this.SelectedElements != null && this.SelectedElements.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        // Move Up-Down Selection
        public bool CanMoveUpSelection
        {
            get
            {
                // IsCurrentSelectionOnTop returns false when a selected feature's tool can't be
                // found, so this can be true then, and MoveUpSelection then changes nothing.
                return this.CurrentSelection != null && !this.IsCurrentSelectionOnTop();
            }
        }

        public bool CanMoveDownSelection
        {
            get
            {
                return this.CurrentSelection != null && !this.IsCurrentSelectionOnBottom();
            }
        }
        // Move Up-Down Selection



        #endregion

        #region Public methods
        public void ShowInteractiveMeasureProgramDefinitionWindow()
        {
            // Returns silently when measurement isn't enabled by the licensing check.
            if (!ZENLicensor.Instance.IsEnabledMeasurement)
            {
                return;
            }

            InteractiveMeasureProgramDefinitionWindow window = WindowManager.GetWindow("InteractiveMeasureProgramDefinitionWindow") as InteractiveMeasureProgramDefinitionWindow;
            if (window == null)
            {
                // Thrown when the window manager returns nothing of the expected window type.
                throw new InvalidOperationException("no window");
            }

            // The working copy is reloaded from the active program before each opening, so edits
            // left from an earlier closed session are replaced.
            this.CopySelectedElementsFromActiveProgram();

            // Edits reach the active program only through this close handler.
            window.Closed += this.OnInteractiveMeasureProgramDefinitionWindowClosed;

            WindowManager.ShowWindow("InteractiveMeasureProgramDefinitionWindow");
        }

        // Copy-Paste Acceleration
        public void Delete()
        {
            this.DeleteSelectedFeatures();
        }
        /// <summary>
        /// Adds each picked feature to the tool that owns CurrentSelection, which is the selected
        /// tool itself or the owner of a selected feature. Picked features that are not valid for
        /// that tool are skipped, and so are names the tool already has. For example, picking A and
        /// B for a tool that already holds A adds only a new B. New entries take their display flag
        /// from FeatureSelectionViewModel.IsFeatureDisplayEnabled.
        /// </summary>
        public void AddSelectedFeatures()
        {
            if (ValidFeaturesSelection != null)
            {
                GraphicElementInfo selectedGraphicElementInfo = GetGraphicElementInfoFrom(this.CurrentSelection);
                if (selectedGraphicElementInfo != null)
                {
                    // * Same as Available Feature List
                    AvailableMeasurementFeatureInfoCollection validFeatures = FeatureSelectionManager.GetValidFeatures(selectedGraphicElementInfo);
                    if (validFeatures != null)
                    {
                        foreach (AvailableMeasurementFeatureInfo availableMeasurementFeatureInfo in ValidFeaturesSelection)
                        {
                            if (validFeatures.Contains(availableMeasurementFeatureInfo))
                            {
                                // check Feature already added ? under selected GraphicElementInfo
                                bool isExist = false;
                                foreach (MeasurementFeatureInfo featureInfo in selectedGraphicElementInfo.SelectedFeatures.Features)
                                { 
                                    // Duplicates are detected by Name, not by reference, so a
                                    // second feature with an already present name is never added.
                                    if (featureInfo.Name == availableMeasurementFeatureInfo.Name)
                                    { 
                                        isExist = true;
                                        break;
                                    }
                                }
                                if (isExist == false)
                                {
                                    // A new MeasurementFeatureInfo is built from the available
                                    // entry, so the tool's list holds its own feature objects.
                                    MeasurementFeatureInfo measurementFeatureInfo = new MeasurementFeatureInfo(availableMeasurementFeatureInfo);
                                    measurementFeatureInfo.IsDisplayEnabled = FeatureSelectionViewModel.IsFeatureDisplayEnabled;
                                    selectedGraphicElementInfo.SelectedFeatures.Features.Add(measurementFeatureInfo);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores a reference, not a copy. Paste clones at paste time, so changes made to the
        /// copied item before pasting appear in what is pasted.
        /// </summary>
        public void CopySelectedFeatures()
        {
            if (this.CurrentSelection != null)
            {
                this.cachedSelectedElement = this.CurrentSelection;
            }
        }

        /// <summary>
        /// A copied tool contributes all its features and a copied feature contributes only itself.
        /// Each one is cloned into the target tool unless that tool already has a feature with the
        /// same name.
        /// </summary>
        public void PasteSelectedFeatures()
        {
            if (this.cachedSelectedElement != this.CurrentSelection && this.cachedSelectedElement != null
                && (HaveSameFeatureGroup(this.CurrentSelection, this.cachedSelectedElement)))
            {
                GraphicElementInfo graphicElementInfoFromSelection = GetGraphicElementInfoFrom(this.CurrentSelection);
                MeasurementFeatureInfoCollection featureInfoFromClipboard = null;
                GraphicElementInfo graphicElementInfoFromClipboard = this.cachedSelectedElement as GraphicElementInfo;
                if (graphicElementInfoFromClipboard != null)
                {
                    featureInfoFromClipboard = graphicElementInfoFromClipboard.SelectedFeatures.Features;
                }
                else
                {
                    MeasurementFeatureInfo featureInfoInClipboard = this.cachedSelectedElement as MeasurementFeatureInfo;
                    if (featureInfoInClipboard != null)
                    {
                        // A single feature is wrapped in a one-item collection so that both cases
                        // share the loop below.
                        MeasurementFeatureInfoCollection featureInfoCollection = new MeasurementFeatureInfoCollection();
                        featureInfoCollection.Add(featureInfoInClipboard);

                        featureInfoFromClipboard = featureInfoCollection;
                    }
                }

                foreach (MeasurementFeatureInfo feature in featureInfoFromClipboard)
                {
                    // check Feature already added ? under selected GraphicElementInfo
                    bool isExist = false;
                    foreach (MeasurementFeatureInfo featureInfo in graphicElementInfoFromSelection.SelectedFeatures.Features)
                    {
                        if (featureInfo.Name == feature.Name)
                        {
                            isExist = true;
                            break;
                        }
                    }
                    if (isExist == false)
                    { 
                        // Cloning keeps the source and target tools from sharing feature objects,
                        // so later edits or deletes on one don't affect the other.
                        graphicElementInfoFromSelection.SelectedFeatures.Features.Add(feature.Clone() as MeasurementFeatureInfo);
                    }
                }
            }
        }

        /// <summary>
        /// A selected tool is removed from the working copy together with its features. A selected
        /// feature is removed only from the tool that holds it.
        /// </summary>
        public void DeleteSelectedFeatures()
        {
            if (this.CurrentSelection != null)
            {
                // GraphicElement Selection
                GraphicElementInfo graphicElementInfo = this.CurrentSelection as GraphicElementInfo;
                if (graphicElementInfo != null)
                {
                    if (this.SelectedElements.Contains(graphicElementInfo))
                    {
                        this.SelectedElements.Remove(graphicElementInfo);
                        this.CurrentSelection = null;
                    }
                }
                else
                {
                    // Feature Selection
                    MeasurementFeatureInfo featureInfo = this.CurrentSelection as MeasurementFeatureInfo;
                    if (featureInfo != null)
                    {
                        graphicElementInfo = GetGraphicElementInfoFromSelectedFeature(featureInfo);
                        if (graphicElementInfo != null)
                        {
                            graphicElementInfo.SelectedFeatures.Features.Remove(featureInfo);
                        }
                    }
                }
            }
        }

        // Remove all selected Elements and Features
        public void RemoveAllSelectedFeatures()
        {
            // Empties only the working copy; the active program keeps its tools unless the
            // definition window later closes with a true result.
            this.SelectedElements.Clear();
        }

        // Move Up-Down Selection
        public void MoveUpSelection()
        {
            // Swaps the selected tool with the one above it in SelectedElements, or the selected
            // feature with the one above it in its tool. Nothing changes at index 0. For example,
            // tools [A, B, C] with B selected become [B, A, C].
            if (this.CurrentSelection != null)
            {
                // Move element
                GraphicElementInfo graphicElementInfo = this.CurrentSelection as GraphicElementInfo;
                if (graphicElementInfo != null)
                {
                    int graphicElementInfoIndex = this.SelectedElements.IndexOf(graphicElementInfo);
                    int swapIndex = graphicElementInfoIndex - 1;
                    if (swapIndex >= 0)
                    {
                        // The two index assignments on the observable collection each raise a
                        // replace notification, so bound lists see both moved slots.
                        this.SelectedElements[graphicElementInfoIndex] = this.SelectedElements[swapIndex];
                        this.SelectedElements[swapIndex] = graphicElementInfo;
                        //Refresh current selection
                        this.currentSelection = null;
                        this.CurrentSelection = graphicElementInfo;
                        return;
                    }
                }
                else
                {
                    // Move Feature
                    MeasurementFeatureInfo featureInfo = this.CurrentSelection as MeasurementFeatureInfo;
                    graphicElementInfo = GetGraphicElementInfoFromSelectedFeature(featureInfo);
                    if (graphicElementInfo != null)
                    {
                        MeasurementFeatureInfoCollection features = graphicElementInfo.SelectedFeatures.Features;
                        int featureIndex = features.IndexOf(featureInfo);
                        int swapIndex = featureIndex - 1;
                        if (swapIndex >= 0)
                        {
                            features[featureIndex] = features[swapIndex];
                            features[swapIndex] = featureInfo;
                            //Refresh current selection
                            this.currentSelection = null;
                            this.CurrentSelection = featureInfo;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors MoveUpSelection by swapping with the next item, and nothing changes at the last
        /// index. For example, features [X, Y] with X selected become [Y, X].
        /// </summary>
        public void MoveDownSelection()
        {
            if (this.CurrentSelection != null)
            {
                // Move element
                GraphicElementInfo graphicElementInfo = this.CurrentSelection as GraphicElementInfo;
                if (graphicElementInfo != null)
                {
                    int graphicElementInfoIndex = this.SelectedElements.IndexOf(graphicElementInfo);
                    int swapIndex = graphicElementInfoIndex + 1;
                    if (swapIndex < this.SelectedElements.Count)
                    {
                        this.SelectedElements[graphicElementInfoIndex] = this.SelectedElements[swapIndex];
                        this.SelectedElements[swapIndex] = graphicElementInfo;
                        //Refresh current selection
                        this.currentSelection = null;
                        this.CurrentSelection = graphicElementInfo;
                        return;
                    }
                }
                else
                {
                    // Move Feature
                    MeasurementFeatureInfo featureInfo = this.CurrentSelection as MeasurementFeatureInfo;
                    graphicElementInfo = GetGraphicElementInfoFromSelectedFeature(featureInfo);
                    if (graphicElementInfo != null)
                    {
                        MeasurementFeatureInfoCollection features = graphicElementInfo.SelectedFeatures.Features;
                        int featureIndex = features.IndexOf(featureInfo);
                        int swapIndex = featureIndex + 1;
                        if (swapIndex < features.Count)
                        {
                            features[featureIndex] = features[swapIndex];
                            features[swapIndex] = featureInfo;
                            //Refresh current selection
                            this.currentSelection = null;
                            this.CurrentSelection = featureInfo;
                        }
                    }
                }
            }
        }

        // Copy-Paste Acceleration

        public void ShowInteractiveMeasureProgramExecutionWindow()
        {
            // Returns silently without the license or while IsProgramReadyToRun is false, so a run
            // starts only on an image document with at least one tool in the active program.
            if (!ZENLicensor.Instance.IsEnabledMeasurement)
            {
                return;
            }

            if (!this.IsProgramReadyToRun)
            {
                return;
            }

            InteractiveMeasureProgramExecutionWindow window = WindowManager.GetWindow("InteractiveMeasureProgramExecutionWindow") as InteractiveMeasureProgramExecutionWindow;
            if (window == null)
            {
                throw new InvalidOperationException("no window");
            }

            // The working copy is reloaded, then a new execution view model is built for the
            // current document, and the window is shown only when that model found a document
            // container.
            this.CopySelectedElementsFromActiveProgram();

            InteractiveMeasureProgramExecutionViewModel viewModel = new InteractiveMeasureProgramExecutionViewModel();
            viewModel.InitializeDocumentContainer();
            window.DataContext = viewModel;
            if (viewModel.DocumentContainer != null)
            {
                // While recording, the recorder is locked only around ShowWindow. After ShowWindow
                // returns, one InteractiveMeasure action carrying the active program is recorded
                // for later replay.
                Recorder recorder = Recorder.Instance;
                if (recorder.IsRecording)
                {
                    recorder.IsLocked = true;
                }
                WindowManager.ShowWindow("InteractiveMeasureProgramExecutionWindow");
                if (recorder.IsRecording)
                {
                    recorder.IsLocked = false;
                    RecordedAction recordAction = new RecordedAction("InteractiveMeasure", RecordedActionType.InteractiveMeasurementExecution, this.ActiveMeasureProgram);
                    recorder.TryRecordAction(recordAction);
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// True only when the selected tool is at index 0 of SelectedElements, or the selected
        /// feature is at index 0 of its tool's list. False when nothing is selected or a feature's
        /// tool isn't found.
        /// </summary>
        private bool IsCurrentSelectionOnTop()
        {
            if (this.CurrentSelection != null && this.SelectedElements != null)
            {
                GraphicElementInfo graphicElementInfo = this.CurrentSelection as GraphicElementInfo;
                if (graphicElementInfo != null)
                {
                    int graphicElementInfoIndex = this.SelectedElements.IndexOf(graphicElementInfo);
                    return graphicElementInfoIndex == 0;
                }
                else
                {
                    // Move Feature
                    MeasurementFeatureInfo featureInfo = this.CurrentSelection as MeasurementFeatureInfo;
                    graphicElementInfo = GetGraphicElementInfoFromSelectedFeature(featureInfo);
                    if (graphicElementInfo != null)
                    {
                        MeasurementFeatureInfoCollection features = graphicElementInfo.SelectedFeatures.Features;
                        int featureIndex = features.IndexOf(featureInfo);
                        return featureIndex == 0;
                    }
                }  
            }
            return false;
        }

        /// <summary>
        /// True only when the selection is at index Count - 1 of its list; for example, with three
        /// tools the bottom one is index 2.
        /// </summary>
        private bool IsCurrentSelectionOnBottom()
        {
            if (this.CurrentSelection != null)
            {
                GraphicElementInfo graphicElementInfo = this.CurrentSelection as GraphicElementInfo;
                if (graphicElementInfo != null && this.SelectedElements != null)
                {
                    int graphicElementInfoIndex = this.SelectedElements.IndexOf(graphicElementInfo);
                    return graphicElementInfoIndex == this.SelectedElements.Count - 1;
                }
                else
                {
                    // Move Feature
                    MeasurementFeatureInfo featureInfo = this.CurrentSelection as MeasurementFeatureInfo;
                    graphicElementInfo = GetGraphicElementInfoFromSelectedFeature(featureInfo);
                    if (graphicElementInfo != null)
                    {
                        MeasurementFeatureInfoCollection features = graphicElementInfo.SelectedFeatures.Features;
                        int featureIndex = features.IndexOf(featureInfo);
                        return featureIndex == features.Count - 1;
                    }
                }
            }
            return false;
        }
       
        /// <summary>
        /// Writes the working copy back and marks the program modified only when a program is
        /// active and the dialog result is true; any other close leaves the working copy unapplied.
        /// IsProgramReadyToRun is raised either way, since the tool count may have changed.
        /// </summary>
        private void OnInteractiveMeasureProgramDefinitionWindowClosed(object sender, EventArgs e)
        {
            if (this.ActiveMeasureProgram != null)
            {
                if ((sender as InteractiveMeasureProgramDefinitionWindow).DialogResult == true)
                {
                    this.CopySelectedElementsToActiveProgram();
                    this.ActiveMeasureProgram.IsModified = true;
                }
            }
            this.OnPropertyChanged("IsProgramReadyToRun");
        }

        private void OnDocumentContainerAreaPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentDocumentContainer")
            {
                this.OnPropertyChanged("IsProgramReadyToRun");
            }
        }

        private void OnInteractiveMeasureProgramsCollectionChanged(object sender, EventArgs e)
        {
            // Any change to the program list can cross the more-than-one-file threshold that
            // enables deleting programs.
            this.OnPropertyChanged("CanDeleteInteractiveMeasurePrograms");
        }

        private void OnInteractiveMeasureProgramCurrentChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("ActiveMeasureProgram");
        }


        /// <summary>
        /// Tools without any feature are dropped first. Looping over an array copy lets the loop
        /// remove items from SelectedElements without breaking its enumeration. For example, tools
        /// [A(2 features), B(0), C(1)] leave [A, C], and that working collection is then assigned
        /// to MeasureTools.
        /// </summary>
        private void CopySelectedElementsToActiveProgram()
        {
            GraphicElementInfo[] graphicElementInfoList = new GraphicElementInfo[this.SelectedElements.Count];
            this.SelectedElements.CopyTo(graphicElementInfoList, 0);

            foreach (GraphicElementInfo graphicElementInfo in graphicElementInfoList)
            {
                if (graphicElementInfo.SelectedFeatures == null ||
                    graphicElementInfo.SelectedFeatures.Features == null ||
                    graphicElementInfo.SelectedFeatures.Features.Count == 0)
                {
                    this.SelectedElements.Remove(graphicElementInfo);
                }
            }
            this.ActiveMeasureProgram.MeasureTools = this.SelectedElements;
        }

        /// <summary>
        /// Clones every tool of the active program into a new collection so that the window edits
        /// copies. The SelectedElements setter then clears CurrentSelection. With no active program
        /// the previous working copy stays.
        /// </summary>
        private void CopySelectedElementsFromActiveProgram()
        {
            if (this.ActiveMeasureProgram != null)
            {
                ObservableCollection<GraphicElementInfo> graphicElementInfos = new ObservableCollection<GraphicElementInfo>();
                foreach (GraphicElementInfo graphicElementInfo in this.ActiveMeasureProgram.MeasureTools)
                {
                    graphicElementInfos.Add(graphicElementInfo.Clone() as GraphicElementInfo);
                }
                this.SelectedElements = graphicElementInfos;
            }
            this.OnPropertyChanged("IsProgramReadyToRun");
        }

        /// <summary>
        /// Sorts the picked tools into group order in place, passing the field by ref, then appends
        /// a clone of each to SelectedElements and selects the first appended one. For example, 3
        /// existing tools plus 2 picked gives 5, and index 5 - 2 = 3 is selected.
        /// </summary>
        private void OnAvailableElementsSelectionChanged()
        {
            if (this.AvailableElementsSelection != null)
            {
                // Sort GraphicElements and ...
                FeatureSelectionManager.Instance.SortGraphicElementsInGroups(ref this.availableElementsSelection);
                // ... Add GraphicElement Template to SelectedElements
                foreach (GraphicElementInfo graphicElement in this.AvailableElementsSelection)
                {
                    SelectedElements.Add(graphicElement.Clone() as GraphicElementInfo);
                }
                // ... Select the first one
                if (this.AvailableElementsSelection.Count > 0)
                {
                    CurrentSelection = SelectedElements[this.SelectedElements.Count - this.AvailableElementsSelection.Count];
                }
            }
        }

        private void OnValidFeaturesSelectionChanged()
        {
            this.AddSelectedFeatures();
        }

        /// <summary>
        /// Points the feature view model at the available tool whose name matches the selected
        /// tool, or the owner of a selected feature, so its feature lists match. Nothing changes
        /// when no name matches or nothing resolves.
        /// </summary>
        private void OnCurrentSelectionChanged()
        {
            GraphicElementInfo graphicElementInfo = this.GetGraphicElementInfoFrom(this.CurrentSelection);
            if (graphicElementInfo != null)
            {
                IList availableGraphicElements = this.FeatureSelectionViewModel.AvailableGraphicElements;
                if (availableGraphicElements != null)
                {
                    foreach (GraphicElementInfo availableGraphicElementInfo in availableGraphicElements)
                    {
                        if (availableGraphicElementInfo.Name == graphicElementInfo.Name)
                        {
                            this.FeatureSelectionViewModel.CurrentElement = availableGraphicElementInfo;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the filter on ValidFeatures' default view with a case-insensitive substring
        /// match on NameLocalized. Both sides are upper-cased with the invariant culture, so "dia"
        /// matches "Max Diameter". The search text is captured when the filter is built, and items
        /// with no localized name are hidden while a search is active.
        /// </summary>
        private void OnFeatureSearchTextChanged()
        {
            string searchText = FeatureSearchText;
            if (!string.IsNullOrEmpty(FeatureSearchText))
            {
                searchText = FeatureSearchText.ToUpperInvariant();
            }
            // The filter goes on the shared default view, so every control bound directly to
            // ValidFeatures sees it, and assigning Filter refreshes that view.
            CollectionView groups = CollectionViewSource.GetDefaultView(this.FeatureSelectionViewModel.ValidFeatures) as CollectionView;

            if (groups != null)
            {
                groups.Filter = obj =>
                {
                    if (string.IsNullOrEmpty(searchText))
                    {
                        return true;
                    }

                    AvailableMeasurementFeatureInfo item = obj as AvailableMeasurementFeatureInfo;
                    string itemName = item != null ? item.NameLocalized : null;
                    if (!string.IsNullOrEmpty(itemName))
                    {
                        itemName = itemName.ToUpperInvariant();
                    }
                    if (item != null && itemName != null && itemName.Contains(searchText))
                    {
                        return true;
                    }

                    return false;
                };
            }

        }

        /// <summary>
        /// When the feature view model switches tools, the current selection survives only if it
        /// resolves to a tool of the same name; otherwise it is cleared.
        /// </summary>
        private void OnFeatureSelectionViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentElement")
            {
                bool isCurrentSelectedElementsAreTheSame = false;
                // Are both elements the same?
                //If not the reset to null ... .
                if (this.CurrentSelection != null)
                {
                    GraphicElementInfo currentSelectedElement = this.GetGraphicElementInfoFrom(this.CurrentSelection);
                    if (currentSelectedElement != null)
                    {
                        if (currentSelectedElement.Name == this.FeatureSelectionViewModel.CurrentElement.Name)
                        {
                            isCurrentSelectedElementsAreTheSame = true;
                        }
                    }
                }
                if (!isCurrentSelectedElementsAreTheSame)
                {
                    this.CurrentSelection = null;
                }
            }
        }

        /// <summary>
        /// Resolves a tool directly or through a feature's owner. The result is null for null, for
        /// other types, or for a feature that isn't in any tool of SelectedElements.
        /// </summary>
        private GraphicElementInfo GetGraphicElementInfoFrom(object element)
        {
            GraphicElementInfo graphicElementInfo = element as GraphicElementInfo;
            if (graphicElementInfo == null)
            {
                graphicElementInfo = GetGraphicElementInfoFromSelectedFeature(element as MeasurementFeatureInfo);
            }
            return graphicElementInfo;
        }

        /// <summary>
        /// Searches every tool in order and returns the first whose feature list contains this
        /// object, as decided by that collection's Contains.
        /// </summary>
        private GraphicElementInfo GetGraphicElementInfoFromSelectedFeature(MeasurementFeatureInfo selectedfeaturInfo)
        {
            foreach (GraphicElementInfo graphicElementInfo in SelectedElements)
            {
                if (graphicElementInfo.SelectedFeatures.Features.Contains(selectedfeaturInfo))
                { 
                    return graphicElementInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when both items resolve to tools whose FeatureGroup values are equal by ==;
        /// this decides whether paste is allowed.
        /// </summary>
        private bool HaveSameFeatureGroup(object element1, object element2)
        {
            GraphicElementInfo graphicElementInfo1 = this.GetGraphicElementInfoFrom(element1);
            GraphicElementInfo graphicElementInfo2 = this.GetGraphicElementInfoFrom(element2);
            if (graphicElementInfo1 != null && graphicElementInfo2 != null)
            {
                if (graphicElementInfo1.FeatureGroup == graphicElementInfo2.FeatureGroup)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Created with the instance and never replaced, so the subscription made in the
        /// constructor stays attached to the view model that bindings use.
        /// </summary>
        private FeatureSelectionViewModel featureSelectionViewModel = new FeatureSelectionViewModel();
        private ObservableCollection<GraphicElementInfo> selectedElements = new ObservableCollection<GraphicElementInfo>();
        private IList availableElementsSelection;
        private IList validFeaturesSelection;
        private object currentSelection;
        /// <summary>
        /// Holds the copied tool or feature by reference until the next copy. Paste doesn't clear
        /// it, so one copy can be pasted into several tools.
        /// </summary>
        private object cachedSelectedElement; // Copy/Paste
        private string featureSearchText = string.Empty;
        #endregion
    }
}
