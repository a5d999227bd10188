/*
 * Drives interactive measurement on a 2D image. The user's choice of data origin (current view,
 * all views, all z-planes or all time points) and display mode (table or list) picks and
 * configures a MeasurementsDocumentCreator, and that creator builds the result document the data
 * grid shows. Row selection in the grid and element selection in the overlay are mirrored in both
 * directions through the creator's row-to-element mapping. Two flags stop each direction from
 * re-triggering the other. Custom features typed by the user are attached to the selected elements
 * through FeatureMeasurer. Full result documents are run through a MeasurementsDocumentWorker,
 * which is handed callbacks that clear and set CanCreateMeasurementsDocument.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;
using CyriTix.ViewModels;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// View model for the interactive measurement of 2D images.
    /// </summary>
    [DataContextEntry("Image2dMeasureViewModel")]
    public class Image2dMeasureViewModel : Image2dViewModel
    {
        /// <summary>
        /// Created lazily by the DataGridViewModel getter, so reading it through the property never
        /// yields null.
        /// </summary>
        private Data.Views.DataGridViewModel dataGridViewModel;

        /// <summary>
        /// The creator behind the interactive table. The property setter moves the PropertyChanged
        /// subscription, so only this creator's MeasurementsDocument changes reach the view model.
        /// The selection sync methods read this field directly.
        /// </summary>
        private MeasurementsDocumentCreator measurementsDocumentCreator;

        /// <summary>
        /// Set while grid-row selection is being pushed to the overlay. While it is set, both
        /// row-sync methods return early, so the overlay selection change they cause does not come
        /// back into the grid.
        /// </summary>
        private bool rowSelectionStarted = false;
        /// <summary>
        /// The mirror guard, set while the overlay selection is being pushed to the grid. While it
        /// is set, SelectElementsFromDataTableRowsSelection returns early, so grid selection
        /// changes made here do not rewrite the overlay.
        /// </summary>
        private bool elementSelectionStarted = false;
        /// <summary>
        /// The z-plane and time flags are independent of each other and of the view pair. Only the
        /// current-view and all-views flags are kept opposite by their setters.
        /// </summary>
        private bool isDataInAllZstacksDisplayed = false;
        private bool isDataInAllTimeDisplayed = false;
        private bool isDataInAllViewsDisplayed = false;
        /// <summary>
        /// Holds the origin chosen by whichever flag setter last selected one. It keeps the default
        /// DataOrigin value until one of them runs, and it is passed to every document creation and
        /// to the worker.
        /// </summary>
        private DataOrigin dataOrigin;

        /// <summary>
        /// Stored as a DisplayMode name string. GetMeasurementsDocumentCreator compares it with
        /// DisplayMode.Table and DisplayMode.List, so any other text yields no creator.
        /// </summary>
        private string dataDisplayMode = DisplayMode.Table.ToString();
        private bool isDataInCurrentViewDisplayed = true;

        /// <summary>
        /// Starts true. It is switched off and on only by the callbacks given to each
        /// MeasurementsDocumentWorker.
        /// </summary>
        private bool canCreateMeasurementsDocument = true;
        /// <summary>
        /// Holds only the most recently started worker. Each call to CreateMeasurementsDocument
        /// replaces it, so StopMeasurementsDocumentCreation can reach only that one.
        /// </summary>
        private MeasurementsDocumentWorker documentWorker;

        private bool isMainTableIncluded = true;
        /// <summary>
        /// Initializes a new instance of the <see cref="Image2dMeasureViewModel"/> class.
        /// </summary>
        public Image2dMeasureViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the data display mode.
        /// </summary>
        /// <value>The data display mode.</value>		
        public string DataDisplayMode
        {
            get
            {
                return this.dataDisplayMode;
            }
            set
            {
                // Only a real change does work: the old creator is uninitialized, a new one for
                // the mode is built, and a document is started, all before bindings are notified.
                if (this.dataDisplayMode != value)
                {
                    this.dataDisplayMode = value;
                    this.OnDataDisplayModeChanged();
                    this.OnPropertyChanged("DataDisplayMode");
                }
            }
        }
        /// <summary>
        /// Gets a boolean value indicating if the last document is multidimensional
        /// </summary>
        /// <value><c>True</c> if the image document is zstack, multiscene, multichannel, multirotation or timelapse; otherwise <c>False</c></value>	
        public bool IsDataMultidimensional
        {
            get
            {
                Imaging.ImageDocument id = this.Data as Imaging.ImageDocument;
                // A null Data or a non-image document fails the type test and gives false.
                // Otherwise a single true dimension flag is enough, e.g. a z-stack with one
                // channel still counts as multidimensional.
                if (id is Imaging.ImageDocument)
                {
                    return id.Bounds.IsZStack | id.Bounds.IsTimeLapse | id.Bounds.IsMultiChannel | id.Bounds.IsMultiRotation | id.Bounds.IsMultiScene;
                }

                return false;
            }
        }
        /// <summary>
        /// Gets or sets a boolean value indicating if the measures are done on the z-stacks visible in the current panel view.
        /// </summary>
        /// <value><c>True</c> measure all z-stacks in the current view layout; otherwise <c>false</c>.</value>		
        public bool IsDataInCurrentViewDisplayed
        {
            get
            {
                return this.isDataInCurrentViewDisplayed;
            }
            set
            {
                if (this.isDataInCurrentViewDisplayed != value)
                {
                    this.isDataInCurrentViewDisplayed = value;
                    // The current-view and all-views flags are always opposite. This setter writes
                    // the inverse straight into the other field and raises both notifications, so
                    // the other setter never runs. For example, setting this to false makes
                    // IsDataInAllViewsDisplayed true and dataOrigin AllViews.
                    this.isDataInAllViewsDisplayed = !value;

                    if (value)
                    {
                        this.dataOrigin = DataOrigin.CurrentView;
                    }
                    else
                    {
                        this.dataOrigin = DataOrigin.AllViews;
                    }

                    // The origin is pushed to the existing creator, or a creator is built, before
                    // bindings hear of the change.
                    this.OnDataOriginChanged();
                    this.OnPropertyChanged("IsDataInCurrentViewDisplayed");
                    this.OnPropertyChanged("IsDataInAllViewsDisplayed");
                }
            }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating if the measures are done on the z-stacks visible in all panel views.
        /// </summary>
        /// <value><c>True</c> measure all z-stacks in all views; otherwise <c>false</c>.</value>		
        public bool IsDataInAllViewsDisplayed
        {
            get
            {
                return this.isDataInAllViewsDisplayed;
            }
            set
            {
                if (this.isDataInAllViewsDisplayed != value)
                {
                    this.isDataInAllViewsDisplayed = value;
                    // This mirrors IsDataInCurrentViewDisplayed: the paired field is set directly
                    // to the inverse, and dataOrigin follows whichever of the two is now true.
                    this.isDataInCurrentViewDisplayed = !value;

                    if (value)
                    {
                        this.dataOrigin = DataOrigin.AllViews;
                    }
                    else
                    {
                        this.dataOrigin = DataOrigin.CurrentView;
                    }

                    this.OnDataOriginChanged();
                    this.OnPropertyChanged("IsDataInAllViewsDisplayed");
                    this.OnPropertyChanged("IsDataInCurrentViewDisplayed");
                }
            }
        }
        /// <summary>
        /// Gets or sets a boolean value indicating if the measures are done on all Z stacks..
        /// </summary>
        /// <value><c>True</c> measure all z-stacks; otherwise <c>false</c>.</value>		
        public bool IsDataInAllZstacksDisplayed
        {
            get
            {
                return isDataInAllZstacksDisplayed;
            }
            set
            {
                if (isDataInAllZstacksDisplayed != value)
                {
                    isDataInAllZstacksDisplayed = value;
                    // Only turning the flag on selects AllZstacks and informs the creator.
                    // Clearing it leaves dataOrigin and the creator as they were.
                    if (value)
                    {
                        this.dataOrigin = DataOrigin.AllZstacks;
                        this.OnDataOriginChanged();
                    }
                    this.OnPropertyChanged("IsDataInAllZstacksDisplayed");
                }
            }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating if the measures are done on all time stacks..
        /// </summary>
        /// <value><c>True</c> measure all time-stacks; otherwise <c>false</c>.</value>		
        public bool IsDataInAllTimeDisplayed
        {
            get
            {
                return this.isDataInAllTimeDisplayed;
            }
            set
            {
                if (this.isDataInAllTimeDisplayed != value)
                {
                    this.isDataInAllTimeDisplayed = value;
                    // As with the z-plane flag, only turning this on selects AllTime. Clearing it
                    // changes nothing but the flag and its notification.
                    if (value)
                    {
                        this.dataOrigin = DataOrigin.AllTime;
                        this.OnDataOriginChanged();
                    }
                    this.OnPropertyChanged("IsDataInAllTimeDisplayed");
                }
            }
        }

        #region Custom features functionality
        //new custom feature dialog
        public string NewFeatureName { get; set; }
        /// <summary>
        /// The dialog fills these raw. AddCustomFeature and RemoveCustomFeature trim them and turn
        /// spaces in the name into underscores.
        /// </summary>
        public string NewFeatureValue { get; set; }
        public string NewFeatureUnit { get; set; }
        #endregion Custom features functionality

        /// <summary>
        /// Gets or sets the data grid view model.
        /// </summary>
        /// <value>The data grid view model.</value>
        public Data.Views.DataGridViewModel DataGridViewModel
        {
            get
            {
                // Built on first read, so bindings and the sync code can use the property without
                // a null check.
                if (dataGridViewModel == null)
                {
                    dataGridViewModel = new Data.Views.DataGridViewModel();
                }

                return dataGridViewModel;
            }
            set
            {
                if (dataGridViewModel != value)
                {
                    dataGridViewModel = value;
                    OnPropertyChanged("DataGridViewModel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the MeasurementsDocumentCreator.
        /// </summary>
        /// <value>The MeasurementsDocumentCreator.</value>
        public MeasurementsDocumentCreator MeasurementsDocumentCreator
        {
            get
            {
                return measurementsDocumentCreator;
            }
            set
            {
                if (measurementsDocumentCreator != value)
                {
                    // The handler is detached from the outgoing creator before the swap, so a
                    // replaced creator can no longer move the table's DataChanged subscription.
                    // This setter raises no PropertyChanged of its own.
                    if (measurementsDocumentCreator != null)
                    {
                        measurementsDocumentCreator.PropertyChanged -= OnMeasurementsDocumentCreatorPropertyChanged;
                    }

                    measurementsDocumentCreator = value;

                    if (measurementsDocumentCreator != null)
                    {
                        measurementsDocumentCreator.PropertyChanged += OnMeasurementsDocumentCreatorPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// The flag which controls if the "Create Measurements Document" button can be launched.
        /// </summary>
        public bool CanCreateMeasurementsDocument
        {
            get
            {
                return this.canCreateMeasurementsDocument;
            }
            set
            {
                if (this.canCreateMeasurementsDocument != value)
                {
                    this.canCreateMeasurementsDocument = value;
                    this.OnPropertyChanged("CanCreateMeasurementsDocument");
                }
            }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating if the table document with Channel Name, Class Name, Class Value, Area and Calculated If columns is displayed
        /// </summary>
        public bool IsMainTableIncluded
        {
            get
            {
                return this.isMainTableIncluded;
            }
            set
            {
                if (this.isMainTableIncluded != value)
                {
                    this.isMainTableIncluded = value;
                    this.OnPropertyChanged("IsMainTableIncluded");
                }
            }
        }

        /// <summary>
        /// Queries if a document is supported by this view component
        /// </summary>
        /// <param name="document">document to query</param>
        /// <returns>true if the document has an image</returns>
        public static bool SupportsDocument(Document.DocumentBase document)
        {
            Imaging.ImageDocument id = document as Imaging.ImageDocument;
            if (id == null)
            {
                return false;
            }

            // A document needs at least one sub-block, and it must not have updates for tiles
            // suppressed.
            if (id.SubBlocks.Count < 1 || id.SuppressUpdateForTiles)
            {
                return false;
            }

            // Gray48 and Gray32Float pixel types are turned away. Every other pixel type of an
            // image document with sub-blocks is accepted.
            if (id.PixelType == Imaging.PixelType.Gray48 || id.PixelType == Imaging.PixelType.Gray32Float)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the data document from the current data
        /// </summary>
        /// <returns>Returns the resulting document</returns>		
        public TableDocument CreateDataDocument()
        {
            // When no creator exists yet, the table creator is used, whatever DataDisplayMode
            // holds.
            if (this.MeasurementsDocumentCreator == null)
            {
                this.MeasurementsDocumentCreator = new MeasurementsTableCreator();
            }

            // The returned document is read from the creator right after
            // CreateMeasurementsDocumentAsync has been called.
            this.CreateDataDocument(this.MeasurementsDocumentCreator);
            return this.MeasurementsDocumentCreator.MeasurementsDocument;
        }

        /// <summary>
        /// Handle the row selection and try to set the corresponding selection for elements
        /// </summary>
        /// <param name="dataGridViewModel">The data grid view model.</param>
        public void SelectElementsFromDataTableRowsSelection(Data.Views.DataGridViewModel dataGridViewModel)
        {
            // Nothing happens while either sync direction is already running. This keeps an
            // overlay selection change from re-selecting rows in the middle of this method.
            if (dataGridViewModel == null || rowSelectionStarted || elementSelectionStarted || measurementsDocumentCreator == null)
            {
                return;
            }

            this.rowSelectionStarted = true;

            // Makes sure the interactive-measurement layer exists before the creator maps rows to
            // its elements.
            this.Overlay.Layers.EnsureLayer(Zenlelio.Micro.Graphics.GraphicLayerUsage.Measurement);
            GraphicElementCollection graphicElements = new GraphicElementCollection();

            // Only whole-row selections count. The creator fills graphicElements with the elements
            // behind those row indexes.
            List<int> selectedRows = dataGridViewModel.WholeRowsSelected();
            measurementsDocumentCreator.GetSelectedElementsFromTableRowSelection(selectedRows, graphicElements);

            // If this raises a SelectedElements change synchronously,
            // SelectDataTableRowsFromElementsSelection sees rowSelectionStarted and returns
            // without touching the grid.
            this.Overlay.SelectedElements = graphicElements;

            this.rowSelectionStarted = false;
        }

        /// <summary>
        /// Registers the property changed events.
        /// </summary>
        public void RegisterPropertyChangedEvents()
        {
            // Both the overlay and the current creator are given this view model.
            // UnregisterPropertyChangedEvents reaches whichever creator is current when it runs.
            Overlay.RegisterViewPropertyChangedEvents(this);
            if (measurementsDocumentCreator != null)
            {
                measurementsDocumentCreator.RegisterPropertyChangedEvents(this);
            }
        }

        /// <summary>
        /// Unregisters the property changed events.
        /// </summary>
        public void UnregisterPropertyChangedEvents()
        {
            Overlay.UnregisterViewPropertyChangedEvents(this);
            if (measurementsDocumentCreator != null)
            {
                measurementsDocumentCreator.UnregisterPropertyChangedEvents(this);
            }
        }

        /// <summary>
        /// Add a custom feature to the selected elements
        /// </summary>
        public void AddCustomFeature()
        {
            // A selection, a name and a value are required. The unit may be empty and then becomes
            // an empty string.
            if ((this.Overlay.SelectedElements != null) && !string.IsNullOrEmpty(NewFeatureValue) && !string.IsNullOrEmpty(NewFeatureName))
            {
                string featureHeaderName = NewFeatureName.Trim();
                string featureValue = NewFeatureValue.Trim();
                string featureUnit = string.IsNullOrEmpty(NewFeatureUnit) ? string.Empty : NewFeatureUnit.Trim();

                // Spaces become underscores for the internal name, e.g. header "Mean Ratio" gives
                // internal name "Mean_Ratio". The trimmed header keeps its spaces for display.
                string internalFeatureName = featureHeaderName.Replace(" ", "_");
                bool internalFeature = false;
                AvailableMeasurementFeatureInfoDictionary features = FeatureManager.Instance.AvailableFeaturesDictionary;
                if (features != null)
                {
                    // The internal name is compared with every available feature key, exact and
                    // case-sensitive. A clash shows a localized message and adds nothing to any
                    // element.
                    foreach (string key in features.Keys)
                    {
                        if (key.Equals(internalFeatureName))
                        {
                            internalFeature = true;
                            break;
                        }
                    }
                }

                if (internalFeature)
                {
                    string s = "The new feature has the same name as an internal feature, please choose another one.";
                    string m1 = Localizer.Instance.GetString("Image2dMeasureOptionsControl_InvalidFeatureNameMessage", s);
                    MessageBox.Show(m1);
                    return;
                }

                // Each element whose measurement list lacks the name gets its own copy of this
                // MeasureResult. Elements that already have the name get its fields
                // copied instead.
                MeasureResult newFeature = new MeasureResult(internalFeatureName, featureHeaderName, featureValue, featureUnit);
                newFeature.IsUserDefined = true;
                newFeature.IsDisplayEnabled = true;

                //add new feature to all selected elements
                foreach (GraphicElement el in this.Overlay.SelectedElements)
                {
                    // Elements without ElementInfo get neither a feature definition nor a
                    // measurement.
                    if (el.Metadata.ElementInfo != null)
                    {
                        Collection<FeatureItem> availableFeatures = el.Metadata.ElementInfo.SelectedFeatures;
                        bool featureIsAvailable = false;
                        bool featureIsUserDefined = false;
                        if (availableFeatures != null)
                        {
                            foreach (FeatureItem featureItem in availableFeatures)
                            {
                                // The internal name is matched against both Name and LocalizedName
                                // of each selected feature. The first match decides whether the
                                // feature exists and whether it is user-defined.
                                if (featureItem.Name.Equals(internalFeatureName) || featureItem.LocalizedName.Equals(internalFeatureName))
                                {
                                    featureIsAvailable = true;
                                    if (featureItem.IsUserDefined)
                                    {
                                        featureIsUserDefined = true;
                                    }
                                    break;
                                }
                            }
                        }

                        // A custom feature definition is registered only when the element has no
                        // feature of that name yet.
                        if (!featureIsAvailable)
                        {
                            MeasurementFeatureInfo newFeatureInfo = new MeasurementFeatureInfo
                            {
                                Name = internalFeatureName,
                                NameLocalized = featureHeaderName,
                                Expression = featureValue,
                                Hierarchy = FeatureHierarchy.User,
                                IsUserDefined = true,
                                IsDisplayEnabled = true,
                                MeasureUnitType = MeasureUnitType.User,
                                HelpID = HelpIDConverter.GetHelpID<FeatureHelpID>("Custom")
                            };

                            FeatureMeasurer.AddCustomFeature(el, newFeatureInfo);
                        }

                        // Values are written when the feature is new or already user-defined. A
                        // built-in feature that shares the name keeps its measured value.
                        if (!featureIsAvailable || featureIsUserDefined)
                        {
                            IList<MeasureResult> currentMeasurements = FeatureMeasurer.GetMeasurements(el);
                            // An element with no measurements yet starts with an empty list, which
                            // receives the new result.
                            if (currentMeasurements == null)
                            {
                                currentMeasurements = new List<MeasureResult>();
                            }

                            bool featureReplaced = false;
                            foreach (MeasureResult result in currentMeasurements)
                            {
                                // An existing result with the same internal name is updated in
                                // place, not duplicated. For example, re-adding "Mean Ratio" with
                                // value 2 overwrites the earlier value and unit.
                                if (result.Name == newFeature.Name)
                                {
                                    result.LocalizedName = newFeature.LocalizedName;
                                    result.Value = newFeature.Value;
                                    result.Unit = newFeature.Unit;
                                    featureReplaced = true;
                                    break;
                                }
                            }

                            if (!featureReplaced)
                            {
                                currentMeasurements.Add(newFeature.Clone());
                            }

                            // The list is written back even when only existing entries changed, so
                            // the element stores the updated result.
                            FeatureMeasurer.SetMeasurements(el, currentMeasurements);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove a custom feature from the selected elements
        /// </summary>
        public void RemoveCustomFeature()
        {
            // Only the name is needed. It is normalized the same way as in AddCustomFeature, so
            // typing "Mean Ratio" finds "Mean_Ratio".
            if ((this.Overlay.SelectedElements != null) && !string.IsNullOrEmpty(NewFeatureName))
            {
                string customFeatureName = NewFeatureName.Trim().Replace(" ", "_");

                //remove custom feature from all selected elements
                foreach (GraphicElement el in this.Overlay.SelectedElements)
                {
                    if (el.Metadata.ElementInfo != null)
                    {
                        Collection<FeatureItem> availableFeatures = el.Metadata.ElementInfo.SelectedFeatures;
                        if (availableFeatures != null)
                        {
                            foreach (FeatureItem featureItem in availableFeatures)
                            {
                                // Only user-defined features are removed; a built-in feature with
                                // the same name stays. The break right after Remove ends the loop
                                // before the changed collection is enumerated again.
                                if (featureItem.IsUserDefined)
                                {
                                    if (featureItem.Name.Equals(customFeatureName) || featureItem.LocalizedName.Equals(customFeatureName))
                                    {
                                        availableFeatures.Remove(featureItem);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Measurements are checked for every selected element, including those without
                    // ElementInfo.
                    IList<MeasureResult> currentMeasurements = FeatureMeasurer.GetMeasurements(el);
                    if (currentMeasurements != null)
                    {
                        bool featureRemoved = false;
                        foreach (MeasureResult result in currentMeasurements)
                        {
                            if (result.IsUserDefined)
                            {
                                // Only a user-defined result with the exact internal name is
                                // removed, and only the first such one per element.
                                if (result.Name == customFeatureName)
                                {
                                    currentMeasurements.Remove(result);
                                    featureRemoved = true;
                                    break;
                                }
                            }
                        }

                        // The list is written back only when a result was actually removed.
                        if (featureRemoved)
                        {
                            FeatureMeasurer.SetMeasurements(el, currentMeasurements);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create the Measurements Document
        /// </summary>
        public void CreateMeasurementsDocument()
        {
            // A fresh creator for the current mode is used here. It is separate from the
            // MeasurementsDocumentCreator property, so the interactive table and its row sync are
            // not touched. A mode other than Table or List hands null to the worker.
            MeasurementsDocumentCreator measurementsDocumentCreator = this.GetMeasurementsDocumentCreator();
            this.CreateMeasurementsDocumentWithBackgroundWorker(this, measurementsDocumentCreator);
        }

        /// <summary>
        /// Stop the creation of the Measurements Document.
        /// </summary>
        public void StopMeasurementsDocumentCreation()
        {
            // Only the most recently started worker can be stopped. Without a started worker this
            // does nothing.
            if (documentWorker != null)
            {
                documentWorker.Stop();
            }
        }

        /// <summary>
        /// Handle the elements selection and try to set the corresponding selection for rows in the data grid
        /// </summary>
        public void SelectDataTableRowsFromElementsSelection()
        {
            // Returns while either sync direction is running, or before any creator exists.
            if (rowSelectionStarted || elementSelectionStarted || measurementsDocumentCreator == null)
            {
                return;
            }

            // Set before the grid is changed, so grid selection events raised from here do not
            // push rows back to the overlay.
            elementSelectionStarted = true;

            // An empty grid, with no rows or no columns, has nothing to select.
            if ((this.DataGridViewModel != null) && (this.DataGridViewModel.RowsCount > 0) && (this.DataGridViewModel.ColumnCount > 0))
            {
                List<int> rowIndexes = new List<int>();
                // The creator maps the overlay's selected elements to the table row indexes they
                // appear in.
                measurementsDocumentCreator.GetTableRowIndexFromSelectedElements(Overlay.SelectedElements, rowIndexes);

                List<int> selectedRows = DataGridViewModel.WholeRowsSelected();
                bool isDifferent = false;
                // The two lists are compared as sets in both directions, so order does not matter.
                // For example, mapped {2,5} against selected {5,2} is equal, and the grid is left
                // alone. Mapped {2,2} against {2,3} has equal counts but differs at 3.
                if (rowIndexes.Count != selectedRows.Count)
                {
                    isDifferent = true;
                }
                else
                {
                    foreach (int index in rowIndexes)
                    {
                        if (!selectedRows.Contains(index))
                        {
                            isDifferent = true;
                            break;
                        }
                    }

                    if (!isDifferent)
                    {
                        foreach (int index in selectedRows)
                        {
                            if (!rowIndexes.Contains(index))
                            {
                                isDifferent = true;
                                break;
                            }
                        }
                    }
                }

                if (isDifferent)
                {
                    // An empty mapping deselects everything before SelectRows is called with the
                    // empty list.
                    if (rowIndexes.Count < 1)
                    {
                        this.DataGridViewModel.DeselectAll();
                    }

                    this.DataGridViewModel.SelectRows(-1, rowIndexes, null);
                }
            }

            elementSelectionStarted = false;
        }

        /// <summary>
        /// Called when an observed object property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnObservedObjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Overlay changes arrive here because OnOverlayChanged starts listening to each new
            // LayersViewModel.
            base.OnObservedObjectPropertyChanged(sender, e);
            if (sender is LayersViewModel)
            {
                this.OnOverlayPropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// Handling this updates the status bar of the panel view.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // When the current image accessor changes, the grid rows are re-synced to the overlay
            // selection.
            if (e.PropertyName == "CurrentImageAccessor")
            {
                this.SelectDataTableRowsFromElementsSelection();
            }
        }

        /// <summary>
        /// Handle update of Overlay property.
        /// Stop listening last overlay changes and start listening new overlay changes
        /// </summary>
        /// <param name="oldOverlay">Previous overlay.</param>
        protected override void OnOverlayChanged(LayersViewModel oldOverlay)
        {
            base.OnOverlayChanged(oldOverlay);
            // The old overlay is released before the new one is observed, so a replaced overlay's
            // events no longer reach this view model.
            this.StopListening(oldOverlay);
            this.StartListening(this.Overlay);
        }

        private void CreateDataDocument(MeasurementsDocumentCreator measurementsDocumentCreator)
        {
            if (measurementsDocumentCreator != null)
            {
                // Always targets the interactive-measurement layer by its enum name, with the
                // current dataOrigin. A null creator, from an unknown display mode, starts
                // nothing.
                measurementsDocumentCreator.CreateMeasurementsDocumentAsync(this, Zenlelio.Micro.Graphics.GraphicLayerUsage.Measurement.ToString(), this.dataOrigin, true);
            }
        }

        private void UpdateDataDocument(TableDocument newTableDocument)
        {
            // The handler is removed from the document the grid currently shows, so the grid's
            // Data is expected to be the previous table when this runs. The new table is only
            // subscribed here, not assigned to the grid.
            if (this.DataGridViewModel.Data != null)
            {
                Document.DocumentBase documentBase = this.DataGridViewModel.Data as Document.DocumentBase;
                if (documentBase != null)
                {
                    documentBase.DataChanged -= OnDocumentDataChanged;
                }
            }

            if (newTableDocument != null)
            {
                newTableDocument.DataChanged += OnDocumentDataChanged;
            }
        }

        /// <summary>
        /// Unlike SelectDataTableRowsFromElementsSelection, this always clears and reselects
        /// without comparing first, and it honours only the row-selection guard.
        /// </summary>
        private void SelectDataTableRowsFromElements(GraphicElementCollection elements)
        {
            if (!rowSelectionStarted && measurementsDocumentCreator != null && (this.DataGridViewModel != null) &&
                (this.DataGridViewModel.RowsCount > 0) && (DataGridViewModel.ColumnCount > 0))
            {
                DataGridViewModel.DeselectAll();

                List<int> rowIndexes = new List<int>();
                measurementsDocumentCreator.GetTableRowIndexFromSelectedElements(elements, rowIndexes);
                DataGridViewModel.SelectRows(-1, rowIndexes, null);
            }
        }

        /// <summary>
        /// Each call builds a new creator for the current mode string, and null for any string
        /// other than Table or List.
        /// </summary>
        private MeasurementsDocumentCreator GetMeasurementsDocumentCreator()
        {
            if (DataDisplayMode == DisplayMode.Table.ToString())
            {
                return new MeasurementsTableCreator();
            }
            if (DataDisplayMode == DisplayMode.List.ToString())
            {
                return new MeasurementsListCreator();
            }

            return null;
        }

        /// <summary>
        /// Event listener for property changed event of measurements document creator.
        /// </summary>
        /// <param name="sender">Sender which is a <see cref="MeasurementsDocumentCreator"/> instance.</param>
        /// <param name="e">Event argument.</param>
        private void OnMeasurementsDocumentCreatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a replaced MeasurementsDocument matters. DataChanged is moved to it, then a
            // TableDocument change is raised for bindings.
            if (e.PropertyName == "MeasurementsDocument")
            {
                MeasurementsDocumentCreator measurementsDocumentCreator = sender as MeasurementsDocumentCreator;
                this.UpdateDataDocument(measurementsDocumentCreator.MeasurementsDocument);
                this.OnPropertyChanged("TableDocument");
            }
        }

        private void OnOverlayPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedElements":
                    {
                        this.SelectDataTableRowsFromElementsSelection();
                        break;
                    }

                case "Layers":
                    {
                        // After the layers change, the selection is re-pointed at elements of the
                        // interactive-measurement layer that share a ClassId with an old selected
                        // element. For example, if the old selection had ClassIds 3 and 7, every
                        // layer element with ClassId 3 or 7 becomes selected, so one ClassId can
                        // select several elements.
                        if (this.Overlay.SelectedElements != null)
                        {
                            // First step : get the interaction measurement GraphicLayer
                            GraphicLayer measureLayer = this.Overlay.Layers.EnsureLayer(Zenlelio.Micro.Graphics.GraphicLayerUsage.Measurement);

                            // Second step : create a new collection 
                            GraphicElementCollection newElements = new GraphicElementCollection();
                            foreach (GraphicElement el in measureLayer.Elements)
                            {
                                foreach (GraphicElement selectedEl in this.Overlay.SelectedElements)
                                {
                                    if (el.ClassId == selectedEl.ClassId)
                                    {
                                        newElements.Add(el);
                                        break;
                                    }
                                }
                            }

                            // Last step : update selected elements
                            this.Overlay.SelectedElements = newElements;
                        }

                        break;
                    }
            }
        }

        private void OnDataDisplayModeChanged()
        {
            if (this.measurementsDocumentCreator != null)
            {
                // The outgoing creator is uninitialized against the overlay before the property
                // switches to the new mode's creator.
                this.measurementsDocumentCreator.Uninitialize(this.Overlay);
            }

            this.MeasurementsDocumentCreator = this.GetMeasurementsDocumentCreator();
            // A document is started at once for the new mode, using the current dataOrigin.
            this.CreateDataDocument(this.MeasurementsDocumentCreator);
        }

        private void OnDocumentDataChanged(object sender, EventArgs e)
        {
            // Any change to the table's data re-syncs the grid rows to the overlay selection.
            this.SelectDataTableRowsFromElementsSelection();
        }

        private void OnDataOriginChanged()
        {
            // With no creator yet, one is built and a document started with the new origin.
            // Otherwise only the creator's DataOrigin is updated, and no document is started here.
            if (this.measurementsDocumentCreator == null)
            {
                this.MeasurementsDocumentCreator = this.GetMeasurementsDocumentCreator();
                this.CreateDataDocument(this.MeasurementsDocumentCreator);
            }
            else
            {
                measurementsDocumentCreator.DataOrigin = dataOrigin;
            }
        }

        private void CreateMeasurementsDocumentWithBackgroundWorker(Imaging.ViewModels.ImageViewModel view, MeasurementsDocumentCreator measurementsDocumentCreator)
        {
            // A new worker is made for each run. The first action switches
            // CanCreateMeasurementsDocument off and the second switches it back on, and the create
            // button's enablement follows that flag.
            this.documentWorker = new MeasurementsDocumentWorker(new Action(() => DisableCreation()), new Action(() => EnableCreation()));
            this.documentWorker.Run(view, measurementsDocumentCreator, this.dataOrigin);
        }

        private void EnableCreation()
        {
            this.CanCreateMeasurementsDocument = true;
        }

        private void DisableCreation()
        {
            this.CanCreateMeasurementsDocument = false;
        }
    }
}
