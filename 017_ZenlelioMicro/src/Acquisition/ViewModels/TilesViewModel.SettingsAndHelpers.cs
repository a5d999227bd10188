/*
 * Persists the tile setup defaults, reacts to option and license changes, and keeps the sample
 * holder's tile regions, single tile regions, arrays and support points in step with their overlay
 * graphics. The data model is always updated, but overlay graphics are only touched while
 * IsTilesDefinitionOpen is true. Two template view models, one for selecting shapes and one for
 * visualizing them, are built around one shared selected-shapes collection, so a selection made
 * through either is seen by both. Selection changes are wrapped in BeginSelectedElementsOperation
 * and EndSelectedElementsOperation. The live camera listener follows the running live or
 * acquisition state, and calibration and invalid-settings warnings are derived from the current
 * experiment.
 */
using System;
using System.Text;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Represents the view model to project a <see cref="HardwareExperiment"/> instance
    /// to particular tiles module aspects.
    /// </summary>
    public partial class TilesViewModel : SetupViewModelBase
    {
        #region Section: Initialization

        /// <summary>
        /// Reads every remembered tile setting from the tiles initialization section, using the
        /// literal defaults when a key is absent. Values are written straight into the backing
        /// fields, so no property change notification is raised here. The key names must match
        /// those written by SaveInitializationSettings one for one, or a saved value is never read
        /// back.
        /// </summary>
        void LoadInitializationSettings()
        {
            var initSettings = InitializationSettings.Instance;
            var sectionName = TilesAcquisitionInitializationSectionName;
            supportPointColumns = initSettings.GetValue(sectionName, "SupportPointColumns", 2);
            supportPointRows = initSettings.GetValue(sectionName, "SupportPointRows", 2);
            predefinedTileRegionColumns = initSettings.GetValue(sectionName, "PredefinedTileRegionColumns", 3);
            predefinedTileRegionRows = initSettings.GetValue(sectionName, "PredefinedTileRegionRows", 3);
            predefinedTileRegionWidth = initSettings.GetValue(sectionName, "PredefinedTileRegionWidth", 2000d);
            predefinedTileRegionHeight = initSettings.GetValue(sectionName, "PredefinedTileRegionHeight", 2000d);
            // Enum settings are stored as strings; an empty string is read when the key is
            // missing, and the converter is given each enum's default next to it.
            predefinedTileRegionContourType = PropertyConverter.GetEnumFromString<TilesContourType>(initSettings.GetValue(sectionName, "PredefinedTileRegionContourType", string.Empty), TilesContourType.Rectangle);
            predefinedTileRegionDefinitionMode = PropertyConverter.GetEnumFromString<PredefinedTileRegionDefinitionMode>(initSettings.GetValue(sectionName, "PredefinedTileRegionDefinitionMode", string.Empty), PredefinedTileRegionDefinitionMode.Tiles);
            tileRegionSetupMode = PropertyConverter.GetEnumFromString<TileRegionSetupMode>(initSettings.GetValue(sectionName, "TileRegionSetupMode", string.Empty), TileRegionSetupMode.Contour);
            singleTileRegionSetupMode = PropertyConverter.GetEnumFromString<SingleTileRegionSetupMode>(initSettings.GetValue(sectionName, "SingleTileRegionSetupMode", string.Empty), SingleTileRegionSetupMode.Location);
            ArrayDistributionInfo.Bias = initSettings.GetValue(sectionName, "ArrayDistributionInfo_Bias", 0d);
            // The count is read as an int with default 10 and cast to uint;
            // SaveInitializationSettings writes it as a long.
            ArrayDistributionInfo.Count = (uint)initSettings.GetValue(sectionName, "ArrayDistributionInfo_Count", 10);
            ArrayDistributionInfo.Coverage = initSettings.GetValue(sectionName, "ArrayDistributionInfo_Coverage", 0.1);
            ArrayDistributionInfo.IsRandom = initSettings.GetValue(sectionName, "ArrayDistributionInfo_IsRandom", false);
            showLiveInSeparateContainer = initSettings.GetValue(sectionName, "ShowLiveInSeparateContainer", false);
        }

        /// <summary>
        /// Writes the same keys that LoadInitializationSettings reads. Enums are written through
        /// the invariant enum converter and the two ArrayDistributionInfo doubles through the
        /// invariant double converter with an argument of 2, while the other numbers and flags are
        /// passed to SetValue directly.
        /// </summary>
        void SaveInitializationSettings()
        {
            var initSettings = InitializationSettings.Instance;
            var sectionName = TilesAcquisitionInitializationSectionName;
            initSettings.SetValue(sectionName, "SupportPointColumns", supportPointColumns);
            initSettings.SetValue(sectionName, "SupportPointRows", supportPointRows);
            initSettings.SetValue(sectionName, "PredefinedTileRegionColumns", predefinedTileRegionColumns);
            initSettings.SetValue(sectionName, "PredefinedTileRegionRows", predefinedTileRegionRows);
            initSettings.SetValue(sectionName, "PredefinedTileRegionWidth", predefinedTileRegionWidth);
            initSettings.SetValue(sectionName, "PredefinedTileRegionHeight", predefinedTileRegionHeight);
            initSettings.SetValue(sectionName, "PredefinedTileRegionContourType", PropertyConverter.GetInvariantStringFromEnum(predefinedTileRegionContourType));
            initSettings.SetValue(sectionName, "PredefinedTileRegionDefinitionMode", PropertyConverter.GetInvariantStringFromEnum(predefinedTileRegionDefinitionMode));
            initSettings.SetValue(sectionName, "TileRegionSetupMode", PropertyConverter.GetInvariantStringFromEnum(tileRegionSetupMode));
            initSettings.SetValue(sectionName, "SingleTileRegionSetupMode", PropertyConverter.GetInvariantStringFromEnum(singleTileRegionSetupMode));
            initSettings.SetValue(sectionName, "ArrayDistributionInfo_Bias", PropertyConverter.GetInvariantStringFromDouble(ArrayDistributionInfo.Bias, 2));
            initSettings.SetValue(sectionName, "ArrayDistributionInfo_Count", ArrayDistributionInfo.Count);
            initSettings.SetValue(sectionName, "ArrayDistributionInfo_Coverage", PropertyConverter.GetInvariantStringFromDouble(ArrayDistributionInfo.Coverage, 2));
            initSettings.SetValue(sectionName, "ArrayDistributionInfo_IsRandom", ArrayDistributionInfo.IsRandom);
            // This key is written from the property, while loading assigns the backing field.
            initSettings.SetValue(sectionName, "ShowLiveInSeparateContainer", ShowLiveInSeparateContainer);
        }

        /// <summary>
        /// Forwards the option changes this screen depends on. Other option names are ignored.
        /// </summary>
        void Options_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ShowTilesAdvancedSetupInfoTitle":
                    OnPropertyChanged(e.PropertyName);
                    break;

                case "AreInternalsVisibleInTilesSetup":
                    // The option name differs from the property the view binds to, so the change
                    // is raised under AreInternalsVisible.
                    OnPropertyChanged("AreInternalsVisible");
                    break;

                case "ShowSampleHolderTemplateShapeLabels":
                    // Shape labels are pushed only to a live visualizer while the definition is
                    // open; otherwise the current option is picked up when
                    // ReinitializeTemplateViewModels next builds the visualizer.
                    if (IsTilesDefinitionOpen && visualizerTemplateViewModel != null)
                    {
                        visualizerTemplateViewModel.IsShapeLabelVisible = AcquisitionOptions.ShowSampleHolderTemplateShapeLabels;
                        if (templateGraphics != null)
                        {
                            // Marks the template graphics as modified after the label visibility
                            // change.
                            templateGraphics.SetModified();
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Reacts when the tiles license flag changes: raises IsTilesModuleEnabled and refreshes
        /// the global tiles flags. When the module becomes disabled, arrays are hidden, both setup
        /// modes fall back to Contour and Location, and an open tiles definition is closed.
        /// </summary>
        void Licensor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsEnabledTiles":
                    OnPropertyChanged("IsTilesModuleEnabled");
                    UpdateGlobalTilesViewModelProperties();

                    if (!IsTilesModuleEnabled)
                    {
                        AreSingleTileRegionArraysDisplayed = false;
                        TileRegionSetupMode = TileRegionSetupMode.Contour;
                        SingleTileRegionSetupMode = SingleTileRegionSetupMode.Location;
                        if (IsTilesDefinitionOpen)
                        {
                            CloseTilesDefinition();
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        #endregion

        #region Section: Internal Tools
        
        /// <exclude />
        void ResetCalibration()
        {
            // Clears the calibrated flag and sets the stage reference point to the default point
            // (0, 0).
            IsCalibrated = false;
            SampleHolder.StageReferencePoint = new System.Windows.Point();
        }

        /// <summary>
        /// Rebuilds the shared category set from TileRegionCategories in their current order,
        /// skipping NoneCategory, then saves it. Clearing first means categories removed from the
        /// view model also disappear from the saved set.
        /// </summary>
        void SaveTileRegionCategories()
        {
            var categorySet = TileRegionCategorySet.Instance;
            categorySet.Categories.Clear();
            foreach (var category in TileRegionCategories)
            {
                if (category != NoneCategory)
                {
                    categorySet.Categories.Add(category);
                }
            }

            TileRegionCategorySet.Instance.Save();
        }

        /// <summary>
        /// Returns the first free name of the form "&lt;base&gt; &lt;n&gt;", counting n up from 1,
        /// with the base name taken from the localizer. For example, with only "Category 2" present
        /// it returns "Category 1"; with "Category 1" and "Category 2" present it returns "Category
        /// 3".
        /// </summary>
        string GenerateNewTileRegionCategoryName()
        {
            int baseNameCount = 1;
            var baseName = Localizer.Instance.GetString("TilesViewModel_CategoryBaseName", "Category");
            while (true)
            {
                var nameCandidate = baseName + " " + baseNameCount;
                if (GetTileRegionCategoryWithName(nameCandidate) == null)
                {
                    return nameCandidate;
                }
                baseNameCount++;
            }
        }
        
        /// <exclude />
        void SampleHolder_TileRegionSupportPointsRemoved(object sender, TileRegionModifiedEventArgs e)
        {
            if (IsTilesDefinitionOpen)
            {
                Overlay.AdaptRemovedSupportPointGraphicsForTileRegion(e.TileRegion);
            }
        }

        /// <exclude />
        void SampleHolder_SingleTileRegionArrayFilled(object sender, SingleTileRegionArrayModifiedEventArgs e)
        {
            if (IsTilesDefinitionOpen)
            {
                foreach (var region in e.Array.SingleTileRegions)
                {
                    Overlay.CreateAndAddSingleTileRegionGraphics(region);
                }
            }
        }

        /// <exclude />
        void SampleHolder_SingleTileRegionArrayItemsRemoved(object sender, SingleTileRegionArrayModifiedEventArgs e)
        {
            if (IsTilesDefinitionOpen)
            {
                Overlay.AdaptRemovedSingleTileRegionGraphicsForArray(e.Array);
            }
        }

        /// <summary>
        /// Clears positions after a template was assigned. With forceClearPositions every tile
        /// region, single tile region and array is removed. Otherwise only the tile regions are
        /// cleared in sample-carrier tile region mode, and only the arrays in sample-carrier single
        /// tile region mode; single tile regions are kept.
        /// </summary>
        void AdaptPositionsAfterTemplateAssignment(bool forceClearPositions)
        {
            // This will implicitly cause adaption of the template graphics.
            if (forceClearPositions)
            {
                if (SampleHolder.TileRegions.Count > 0)
                {
                    SampleHolder.TileRegions.Clear();
                }

                if (SampleHolder.SingleTileRegions.Count > 0)
                {
                    SampleHolder.SingleTileRegions.Clear();
                }

                if (SampleHolder.SingleTileRegionArrays.Count > 0)
                {
                    SampleHolder.SingleTileRegionArrays.Clear();
                }
            }
            else
            {
                if (SampleHolder.TileRegions.Count > 0 && this.IsSampleCarrierTileRegionSetupMode)
                {
                    SampleHolder.TileRegions.Clear();
                }

                if (SampleHolder.SingleTileRegionArrays.Count > 0 && this.IsSampleCarrierSingleTileRegionSetupMode)
                {
                    SampleHolder.SingleTileRegionArrays.Clear();
                }
            }
        }

        /// <exclude />
        void DeleteAllSupportPointsFromTileRegion(TileRegion tileRegion)
        {
            if (tileRegion != null && tileRegion.SupportPoints.Count > 0)
            {
                if (IsTilesDefinitionOpen)
                {
                    foreach (var supportPoint in tileRegion.SupportPoints)
                    {
                        Overlay.RemoveGraphicsForSupportPoint(supportPoint);
                    }
                }

                tileRegion.SupportPoints.Clear();
            }
        }

        /// <exclude />
        void UnprotectTileRegion(TileRegion tileRegion)
        {
            if (tileRegion.IsProtected)
            {
                // Remove the flag from the corresponding template shape.
                var matchingTemplateShape = GetMatchingTemplateShape(tileRegion);
                if (matchingTemplateShape != null)
                {
                    TilesViewModelHelper.ClearExperimentModeFlag(matchingTemplateShape, SampleHolderShapeExperimentModes.TileRegion);
                }

                tileRegion.IsProtected = false;
                tileRegion.TemplateShapeId = string.Empty;
            }
        }

        /// <summary>
        /// Same steps as UnprotectTileRegion for an array, clearing the SingleTileRegion flag
        /// on the matching shape.
        /// </summary>
        void UnprotectSingleTileRegionArray(SingleTileRegionArray array)
        {
            if (array.IsProtected)
            {
                // Remove the flag from the corresponding template shape.
                var matchingTemplateShape = GetMatchingTemplateShape(array);
                if (matchingTemplateShape != null)
                {
                    TilesViewModelHelper.ClearExperimentModeFlag(matchingTemplateShape, SampleHolderShapeExperimentModes.SingleTileRegion);
                }

                array.IsProtected = false;
                array.TemplateShapeId = string.Empty;
            }
        }

        /// <exclude />
        void DistributeSupportPoints(int columns, int rows)
        {
            if (SelectedTileRegions == null || SelectedTileRegions.Count == 0 || this.Stage == null || this.Focus == null)
            {
                return;
            }

            bool doesOneRegionContainSupportPoints = false;
            foreach (var tileRegion in SelectedTileRegions)
            {
                if (tileRegion.SupportPoints.Count > 0)
                {
                    doesOneRegionContainSupportPoints = true;
                    break;
                }
            }

            if (doesOneRegionContainSupportPoints)
            {
                var question = new StringBuilder(Localizer.Instance.GetString("TilesViewModel_ConfirmSupportPointsDeletionMessage", "All existing support points will be deleted before the new support points will be created."));
                question.AppendLine();
                question.AppendLine();
                question.AppendLine(Localizer.Instance.GetString("TilesViewModel_ConfirmContinueCommon", "Are you sure you want to continue?"));
                var result = ExtendedMessageBox.Show(question.ToString(), Localizer.Instance.GetString("TilesViewModel_ConfirmSupportPointsDeletionTitle", "Confirm Support Points Deletion"), System.Windows.MessageBoxButton.YesNo
                    );
                if (result != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // Focus position is read once, before the loop, so all regions share the same value
            // when the option below is on.
            double globalZPosition = Focus.ActualPosition;
            bool useUserSettingForDistributionZPos = Options.Instance.GetValue("UseCurrentZInsteadRegionsZForSupportPoints", false);
            foreach (var tileRegion in SelectedTileRegions)
            {
                DeleteAllSupportPointsFromTileRegion(tileRegion);

                // Z is either the single focus position or the region's own Z, rounded to three
                // decimals, for example 12.34567 becomes 12.346.
                double z = Math.Round(useUserSettingForDistributionZPos ? globalZPosition : tileRegion.Z, 3);
                var centerPosition = tileRegion.CenterPosition;
                var contourSize = tileRegion.ContourSize;

                // delta is the same between 2 support point columns and rows
                double columnDelta = contourSize.Width / (columns + 1);
                double rowDelta = contourSize.Height / (rows + 1);
                // either row or column delta is equal 0 for the corner case columns==1 or rows==1
                double columnDeltaBetweenFirstAndLast = 0;
                double rowDeltaBetweenFirstAndLast = 0;
                // store start x, y for the evaluation of each support point (here the lower left corner in the region)
                double startX = 0;
                double startY = 0;
                // store start x, y for each line
                double currentX = 0;
                double currentY = 0;

                // With one column the point sits on the center. Otherwise the first point is half
                // a delta inside the left edge and the last half a delta inside the right edge,
                // evenly spaced and symmetric about the center. For width 900 and 3 columns: delta
                // 225, first at center − 337.5, step 337.5, giving center − 337.5, center and
                // center + 337.5.
                if (columns == 1)
                {
                    currentX = centerPosition.X;
                }
                else
                {
                    columnDeltaBetweenFirstAndLast = (contourSize.Width - columnDelta) / (columns - 1);
                    currentX = centerPosition.X - contourSize.Width * 0.5 + columnDelta * 0.5;
                }

                if (rows == 1)
                {
                    currentY = centerPosition.Y;
                }
                else
                {
                    // Same layout as the columns, along the height. For height 600 and 2 rows:
                    // delta 200, first at center − 200, step 400, giving center − 200 and center +
                    // 200.
                    rowDeltaBetweenFirstAndLast = (contourSize.Height - rowDelta) / (rows - 1);
                    currentY = centerPosition.Y - contourSize.Height * 0.5 + rowDelta * 0.5;
                }

                startX = currentX;
                startY = currentY;

                for (int row = 0; row < rows; row++)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        // Only grid points for which IntersectsContour is true are added, so a
                        // region can receive fewer than columns × rows points.
                        if (tileRegion.IntersectsContour(currentX, currentY))
                        {
                            var supportPoint = new SupportPoint(Math.Round(currentX, 3), Math.Round(currentY, 3), z);
                            tileRegion.SupportPoints.Add(supportPoint);
                            if (IsTilesDefinitionOpen)
                            {
                                Overlay.CreateAndAddSupportPointGraphics(supportPoint);
                            }
                        }
                        currentX += columnDeltaBetweenFirstAndLast;
                    }
                    // Each row restarts at the first column position and moves one row step on.
                    currentX = startX;
                    currentY += rowDeltaBetweenFirstAndLast;
                }
            }
        }

        /// <summary>
        /// Drops the old template view models and, if the sample holder has a template, builds new
        /// ones. Both receive the same new selectedTemplateShapes instance, which is how a
        /// selection made in one shows in the other. The template graphics are kept by the
        /// uninitialize call and reinitialized here with the new visualizer, if they exist. The
        /// visualizer update request is raised even when there is no template.
        /// </summary>
        void ReinitializeTemplateViewModels()
        {
            UninitializeTemplateViewModels(false);

            if (this.SampleHolder.Template != null)
            {
                selectedTemplateShapes = new System.Collections.ObjectModel.ObservableCollection<SampleHolderShape>();

                var selectionTemplateVM = new TilesSampleHolderTemplateViewModel(selectedTemplateShapes);
                selectionTemplateVM.Initialize();
                // The fill options of the selection view follow the current sample-carrier setup
                // modes.
                selectionTemplateVM.IsTileRegionFillEnabled = IsSampleCarrierTileRegionSetupMode;
                selectionTemplateVM.IsSingleTileRegionFillEnabled = IsSampleCarrierSingleTileRegionSetupMode;
                selectionTemplateVM.RepresentationMode = SampleHolderTemplateRepresentationMode.ShapesOnly;
                selectionTemplateVM.IsSupportPointsModificationEnabled = false;
                selectionTemplateVM.Template = this.SampleHolder.Template;
                selectionTemplateVM.BulkSelectionChanged += SelectionTemplateViewModel_BulkSelectionChanged;
                SelectionTemplateViewModel = selectionTemplateVM;

                // Order matters. First, we need a new SelectionTemplateViewModel because its 
                // size calculations are also necessary for the visualizerTemplateViewModel below.
                RecalculateTemplateControlSizes();

                var visualizerTemplateVM = new TilesSampleHolderTemplateViewModel(selectedTemplateShapes);
                visualizerTemplateViewModel = visualizerTemplateVM;
                visualizerTemplateVM.Initialize();
                visualizerTemplateVM.IsStrokeThicknessScaled = true;
                visualizerTemplateVM.IsReferencePointVisible = true;
                visualizerTemplateVM.IsShapeLabelVisible = AcquisitionOptions.ShowSampleHolderTemplateShapeLabels;
                // Rotation is only respected for a template whose rotation is not zero.
                visualizerTemplateVM.IsRotationRespected = Template.Rotation != 0;
                visualizerTemplateVM.IsSupportPointsModificationEnabled = false;
                visualizerTemplateVM.BulkSelectionChanged += VisualizerTemplateViewModel_BulkSelectionChanged;
                // Gives the visualizer the current focus Z on demand; it yields null when there is
                // no focus device.
                visualizerTemplateVM.ProvideCurrentZPosition = ProvideCurrentZPosition;
                visualizerTemplateVM.Template = this.SampleHolder.Template;
                if (templateGraphics != null)
                {
                    templateGraphics.Initialize(visualizerTemplateVM, this.SampleHolder.Template);
                }

                replicateRegionsViewModel.UpdateIsReplicationAllowed();
            }

            OnUpdateTemplateVisualizerRequested();
        }

        /// <summary>
        /// Detaches the event handlers, clears the templates and drops both template view models
        /// and the shared selection collection. The template graphics are uninitialized only when a
        /// visualizer existed, and are discarded only when resetTemplateGraphics is true.
        /// Replication availability is refreshed afterwards, since it follows the template view
        /// models.
        /// </summary>
        void UninitializeTemplateViewModels(bool resetTemplateGraphics)
        {
            if (selectionTemplateViewModel != null)
            {
                selectionTemplateViewModel.Uninitialize();
                selectionTemplateViewModel.BulkSelectionChanged -= SelectionTemplateViewModel_BulkSelectionChanged;
                selectionTemplateViewModel.Template = null;
                selectionTemplateViewModel = null;
            }

            if (visualizerTemplateViewModel != null)
            {
                if (templateGraphics != null)
                {
                    templateGraphics.Uninitialize();
                    if (resetTemplateGraphics)
                    {
                        // At app context changes, we don't want the old Template Graphics to 
                        // be maintained, because they might refer to an outdated Template.
                        templateGraphics = null;
                    }
                }

                visualizerTemplateViewModel.ProvideCurrentZPosition = null;
                visualizerTemplateViewModel.Uninitialize();
                visualizerTemplateViewModel.BulkSelectionChanged -= VisualizerTemplateViewModel_BulkSelectionChanged;
                visualizerTemplateViewModel.Template = null;
                visualizerTemplateViewModel = null;
            }

            selectedTemplateShapes = null;

            if (replicateRegionsViewModel != null)
            {
                replicateRegionsViewModel.UpdateIsReplicationAllowed();
            }
        }

        /// <summary>
        /// Uninitializes and drops the standalone template view model, then raises
        /// TemplateSupportPointsViewModel so bindings read it again.
        /// </summary>
        void InvalidateTemplateSupportPointsViewModel()
        {
            if (standaloneTemplateViewModel != null)
            {
                standaloneTemplateViewModel.ProvideCurrentZPosition = null;
                standaloneTemplateViewModel.Uninitialize();
                standaloneTemplateViewModel.Template = null;
                standaloneTemplateViewModel = null;
            }
            OnPropertyChanged("TemplateSupportPointsViewModel");
        }

        /// <summary>
        /// A bulk selection in the selection view is copied into the selected tile regions and
        /// arrays inside one selected-elements operation, after marking the template graphics as
        /// modified.
        /// </summary>
        void SelectionTemplateViewModel_BulkSelectionChanged(object sender, System.EventArgs e)
        {
            if (templateGraphics != null)
            {
                templateGraphics.SetModified();
            }

            BeginSelectedElementsOperation();
            SynchronizeSelectedTemplateShapesWithSelectedRegions(TemplateShapesSynchronizationMode.ShapesToTileRegionsAndArrays);
            EndSelectedElementsOperation();
        }

        /// <summary>
        /// Only redraws the selection view. The selection itself lives in the shared collection, so
        /// no copying is needed.
        /// </summary>
        void VisualizerTemplateViewModel_BulkSelectionChanged(object sender, System.EventArgs e)
        {
            if (SelectionTemplateViewModel != null)
            {
                SelectionTemplateViewModel.InvalidateVisual();
            }
        }

        /// <summary>
        /// Redraws the selection view unless invalidation has been switched off through
        /// isTemplateVisualInvalidationEnabled.
        /// </summary>
        void InvalidateTemplateVisual()
        {
            if (SelectionTemplateViewModel != null && isTemplateVisualInvalidationEnabled)
            {
                SelectionTemplateViewModel.InvalidateVisual();
            }
        }

        /// <summary>
        /// Computes minimum template control sizes so the smallest shape is at least 14 units on
        /// screen. Requires SampleHolder.Template to be set. Example: bounding box 19000 × 9750
        /// gives scale min(0.02, 0.02) = 0.02; smallest shape side 500 gives 14 / 500 = 0.028,
        /// which is larger, so the minimums become 532 × 273. When the fitting scale already
        /// suffices, both minimums stay 0.
        /// </summary>
        void RecalculateTemplateControlSizes()
        {
            double minWidth = 0;
            double minHeight = 0;
            var template = this.SampleHolder.Template;
            var templateBoundingRect = template.GetShapesBoundingRectangle();
            // The scale factor represents the size limits of the white paper shape (see UserControl SampleHolderTemplate.xaml).
            double scaleFactor = Math.Min(380 / templateBoundingRect.Width, 195 / templateBoundingRect.Height);
            var minimumShapeSize = template.GetMinimumShapeSize();
            // The smaller side of the smallest shape decides the scale needed to reach the 14-unit
            // minimum.
            double scaleFactorForMinShapeSize = 14 / Math.Min(minimumShapeSize.Width, minimumShapeSize.Height);
            if (scaleFactorForMinShapeSize > scaleFactor)
            {
                scaleFactor = scaleFactorForMinShapeSize;

                minWidth = scaleFactor * templateBoundingRect.Width;
                minHeight = scaleFactor * templateBoundingRect.Height;
            }

            MinTemplateControlWidth = minWidth;
            MinTemplateControlHeight = minHeight;
        }
        
        /// <summary>
        /// Clears all four selections inside one selected-elements operation.
        /// </summary>
        void ResetAllSelectedElements()
        {
            BeginSelectedElementsOperation();
            SelectedTileRegions = null;
            SelectedSingleTileRegions = null;
            SelectedSingleTileRegionArrays = null;
            SelectedSupportPoints = null;
            EndSelectedElementsOperation();
        }

        /// <summary>
        /// Logs the calibration warning at most once per instance, and not in the slide scan
        /// application. Besides this screen's own activation, any acquisition block of a segmented
        /// experiment with an activated RegionsSetup counts as position tiles use. The shown flag
        /// is set only when the warning is logged, so a later call can still warn once tiles are
        /// activated.
        /// </summary>
        void CheckToShowCalibrationWarning()
        {
            // Check it on the first opening of Tiles Dialog.
            if (!isCalibrationWarningShown && HardwareExperiment != null && transactedExperimentViewModel.IsInitialized && !(ApplicationTypeManager.Instance.EnabledApplication is SlideScanApplication))
            {
                bool isPositionTilesActivated = IsActivated;
                if (!isPositionTilesActivated && HardwareExperiment.IsSegmented)
                {
                    foreach (var experimentBlock in HardwareExperiment.ExperimentBlocks)
                    {
                        var acquisitionBlock = experimentBlock as AcquisitionBlock;
                        if (acquisitionBlock != null)
                        {
                            var regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
                            if (regionsSetup != null && regionsSetup.IsActivated)
                            {
                                isPositionTilesActivated = true;
                                break;
                            }
                        }
                    }
                }

                if (isPositionTilesActivated)
                {
                    // Show warning.
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, 
                        Localizer.Instance.GetStringFormat("TilesViewModel_EnsureCalibrationWarningTitle", "Ensure Stage, Focus and Sample Carrier Calibration"), 
                        Localizer.Instance.GetStringFormat("TilesViewModel_EnsureCalibrationWarningMessage", "Please ensure that the stage, focus and the sample carrier is calibrated before you set up or execute a Tiles or Position experiment. Otherwise, your system might be damaged.")));
                    isCalibrationWarningShown = true;
                }
            }
        }

        /// <summary>
        /// Builds the warning text and its details from the empty tile dimension, the imaging
        /// device flag and the current acquisition block; Item1 is the warning and Item2 the
        /// details. Requires HardwareExperiment to be set.
        /// </summary>
        void UpdateInvalidSettingsWarnings()
        {
            var result = TilesViewModelHelper.GetInvalidSettingsWarnings(
                this.SampleHolder.TileDimension.IsEmpty(),
                hasInvalidImagingDevice,
                HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock
                );

            InvalidSettingsWarning = result.Item1;
            InvalidSettingsDetails = result.Item2;
        }

        /// <summary>
        /// Copies metadata from the live navigator's image document into the tiles definition
        /// document once, then raises a metadata-updated data change so listeners refresh.
        /// </summary>
        void CheckMetadataInitialized()
        {
            if (!isMetadataInitialized)
            {
                TilesViewModelHelper.UpdateMetadata(tilesDefinitionDocument, ((liveNavigator.Data as CyriTix.ViewModels.Image2dViewModel).Data as ImageDocument));
                tilesDefinitionDocument.RaiseDataChanged(new Zenlelio.Micro.Document.DataChangedEventArgs(Zenlelio.Micro.Document.DataChangeHints.Metadata));
                isMetadataInitialized = true;
            }
        }

        /// <summary>
        /// Replaces the contents of the shared selection collection in place instead of assigning a
        /// new one, because both template view models hold this instance. A null list clears the
        /// selection; with no template, so no collection, nothing happens. Both views are redrawn
        /// afterwards.
        /// </summary>
        void UpdateAndRefreshSelectedTemplateShapes(System.Collections.Generic.IList<SampleHolderShape> newSelectedTemplateShapes)
        {
            if (selectedTemplateShapes != null)
            {
                selectedTemplateShapes.Clear();
                if (newSelectedTemplateShapes != null)
                {
                    foreach (var shape in newSelectedTemplateShapes)
                    {
                        selectedTemplateShapes.Add(shape);
                    }
                }

                if (SelectionTemplateViewModel != null)
                {
                    SelectionTemplateViewModel.InvalidateVisual();
                }

                if (this.templateGraphics != null)
                {
                    templateGraphics.SetModified();
                }
            }
        }

        /// <summary>
        /// Ellipse selects ellipse drawing; any other contour type selects rectangle drawing.
        /// </summary>
        void SetOverlayCommandForPredefinedTileRegionContourType()
        {
            if (this.PredefinedTileRegionContourType == TilesContourType.Ellipse)
            {
                Overlay.Command.SetModeDrawOverlayTileRegionEllipse();
            }
            else
            {
                Overlay.Command.SetModeDrawOverlayTileRegionRectangle();
            }
        }

        /// <summary>
        /// Assigns the field and raises CurrentDrawingElement.
        /// </summary>
        void SetAndRefreshCurrentDrawingElement(TilesDrawingElement newCurrentDrawingElement)
        {
            currentDrawingElement = newCurrentDrawingElement;
            OnPropertyChanged("CurrentDrawingElement");
        }

        /// <summary>
        /// Stops listening to the current live device and forgets it.
        /// </summary>
        void UninitializeCurrentLiveImagingDevice()
        {
            if (currentLiveImagingDevice != null)
            {
                StopListening(currentLiveImagingDevice);
                currentLiveImagingDevice = null;
            }
        }

        /// <summary>
        /// Chooses the device to listen to: none while the definition is closed; the live camera
        /// while live runs; none during continuous acquisition; otherwise the acquisition live
        /// camera for the device of the live channel, logging an error when no such channel exists.
        /// Listening is switched only when the device changes, so the same device is never
        /// subscribed twice.
        /// </summary>
        void ReinitializeCurrentLiveImagingDevice()
        {
            Zenlelio.Micro.Devices.ImagingDevice newCurrentLiveImagingDevice = null;
            if (IsTilesDefinitionOpen)
            {
                if (transactedExperimentViewModel.IsLiveRunning)
                {
                    newCurrentLiveImagingDevice = transactedExperimentViewModel.LiveCamera;
                }
                else if(!transactedExperimentViewModel.IsContinuousRunning)
                {
                    var currentLiveChannelSetup = transactedExperimentViewModel.MultiTrackViewModel.GetLiveCameraChannel();
                    if (currentLiveChannelSetup == null)
                    {
                        Log.Error("ReinitializeCurrentLiveImagingDevice(): Could not determine a channel with a suitable imaging device.");
                    }
                    else
                    {
                        newCurrentLiveImagingDevice = transactedExperimentViewModel.AcquisitionModeViewModel.GetAcquisitionLiveCamera(currentLiveChannelSetup.SelectedImagingDevice);
                    }
                }
            }

            if (currentLiveImagingDevice != newCurrentLiveImagingDevice)
            {
                if (currentLiveImagingDevice != null)
                {
                    StopListening(currentLiveImagingDevice);
                }
                currentLiveImagingDevice = newCurrentLiveImagingDevice;
                if (currentLiveImagingDevice != null)
                {
                    StartListening(currentLiveImagingDevice);
                }
            }
        }

        /// <summary>
        /// Tiles count as available only when activated and the feature is available; the second
        /// flag also requires the licensed module.
        /// </summary>
        void UpdateGlobalTilesViewModelProperties()
        {
            var available = IsActivated && IsFeatureAvailable;

            globalTilesViewModel.IsTilesAvailable = available;
            globalTilesViewModel.IsTilesAvailableAndModuleEnabled = available && IsTilesModuleEnabled;
        }

        /// <summary>
        /// Copies this setup's activation onto the block's tiles setup while experiment
        /// modification is deactivated. The finally block reactivates it with the same key even if
        /// the assignment throws. Nothing happens without a Setup or when the block has no tiles
        /// setup.
        /// </summary>
        void SynchronizeTilesSetupIsActivated(AcquisitionBlock acquisitionBlock)
        {
            if (Setup != null)
            {
                var tilesSetup = (TilesSetup)acquisitionBlock.GetDimensionSetup(typeof(TilesSetup));
                if (tilesSetup != null)
                {
                    try
                    {
                        DeactivateExperimentModification("TilesViewModel.SynchronizeTilesSetupIsActivated");
                        tilesSetup.IsActivated = Setup.IsActivated;
                    }
                    finally
                    {
                        ActivateExperimentModification("TilesViewModel.SynchronizeTilesSetupIsActivated");
                    }
                }
            }
        }
        
        /// <exclude />
        double? ProvideCurrentZPosition()
        {
            return (Focus != null) ? Focus.ActualPosition : null;
        }
        
        /// <exclude />
        void CalculateTilePositions()
        {
            var resultGroups = CalculateTilePositionsFromFocusStrategy();

            if (resultGroups != null)
            {
                var info = TilesHelper.GenerateInfoStringFromPositionsGroup(resultGroups);
                Log.Info(info);
            }
        }
        
        /// <exclude />
        void LogFocusSurfaceInfoAsTable()
        {
            var tilePositionsGroups = CalculateTilePositionsFromFocusStrategy();
            TilesHelper.LogDetailedFocusSurfaceInfoAsTable(tilePositionsGroups, this.SampleHolder, Log, true);
        }
        
        /// <exclude />
        TilePositionGroups CalculateTilePositionsFromFocusStrategy()
        {
            TilePositionGroups resultGroups = null;

            if (this.SampleHolder != null)
            {
                var acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

                if (acquisitionBlock != null)
                {
                    var focusOptions = FocusHelper.GetFocusSurfaceOptions(acquisitionBlock);
                    focusOptions.PreferLocalOptions = true;
                    resultGroups = this.SampleHolder.CalculateTilePositions(focusOptions);
                }
            }
            return resultGroups;
        }

        #endregion
    }
}
