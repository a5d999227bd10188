/*
 * Manages tile region categories, region naming, carrier template copies, preview image import and
 * the mirroring of selection between template shapes and regions for the tiles setup. Category
 * deletion clears the category from every top-level region and every array-held single tile region
 * before the category list is saved. The name generators probe the matching Get...WithName lookup
 * with a counter until a free name is found. Template-shape selection is mirrored in either
 * direction, gated by isSelectedTemplateShapesSynchronizationEnabled and
 * isVisualizerTemplateSelectionEnabled, and BeginSelectedElementsOperation and
 * EndSelectedElementsOperation bracket batched selection changes. The overrides react to live,
 * continuous and initialization flags of the owner, to hardware experiment and setup replacement,
 * and to setup activation. They re-resolve the RegionsSetup from the current AcquisitionBlock and
 * rebuild graphics only while the tiles definition is open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.ViewModels;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// View model for the Tiles module.
    /// </summary>
    public partial class TilesViewModel : SetupViewModelBase
    {
        /// <summary>
        /// Deletes the given tile region category. Tile regions assigned
        /// to this category are marked as 'no category'.
        /// </summary>
        ///
        /// <param name="category">
        /// The tile region category to delete.
        /// </param>
        public void DeleteTileRegionCategory(TileRegionCategory category)
        {
            // Null, the NoneCategory placeholder and read-only categories are never deleted, and
            // no confirmation is shown for them. The method just returns with the list unchanged.
            if (category == null || (category == NoneCategory) || category.IsReadOnly)
            {
                return;
            }

            // The category name is formatted into the localized prompt. Any answer other than Yes,
            // including closing the box, returns before any region is touched, so the deletion is
            // all or nothing from the user's side.
            MessageBoxResult result = ExtendedMessageBox.Show(Localizer.Instance.GetStringFormat("TilesViewModel_ConfirmCategoryDeletionMessage", "Are you sure you want to delete the category '{0}'?", category.Name), Localizer.Instance.GetString("TilesViewModel_ConfirmCategoryDeletionTitle", "Confirm Deletion"), MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // There is only one category a TileRegion can belong to. Therefore it is sufficient here to find and mark any regions to not belonging to
            // any category when a category is removed.
            foreach (TileRegion tileRegion in TileRegions)
            {
                // Regions that carried this category get null, which is how the code represents
                // "no category". Regions with other categories or already null are left as they
                // are.
                if (tileRegion.Category == category)
                {
                    tileRegion.Category = null;
                }
            }

            // Stand-alone single tile regions sit in their own SingleTileRegions collection, so
            // they are cleared in a separate pass from the tile regions.
            foreach (SingleTileRegion singleTileRegion in SingleTileRegions)
            {
                if (singleTileRegion.Category == category)
                {
                    singleTileRegion.Category = null;
                }
            }

            // Single tile regions that belong to arrays are reached only through each array's own
            // SingleTileRegions on the sample holder, so this nested pass is needed to leave no
            // array member pointing at the deleted category.
            foreach (SingleTileRegionArray singleTileRegionArray in SampleHolder.SingleTileRegionArrays)
            {
                foreach (SingleTileRegion singleTileRegion in singleTileRegionArray.SingleTileRegions)
                {
                    if (singleTileRegion.Category == category)
                    {
                        singleTileRegion.Category = null;
                    }
                }
            }

            // The category is removed only after every reference to it has been cleared.
            // SaveTileRegionCategories then persists the shortened list; without it the category
            // would come back on the next load of the stored categories.
            TileRegionCategories.Remove(category);
            SaveTileRegionCategories();
        }

        /// <summary>
        /// Validates the settings for a tile region category.
        /// </summary>
        ///
        /// <param name="categoryToValidate">
        /// The category to validate.
        /// </param>
        ///
        /// <param name="originalCategory">
        /// If this parameter is specified the given categoryToValidate is
        /// an edited copy of this originalCategory. If a rename occurred the
        /// original category would be present in the list of existing categories.
        /// The repspective name of that original instance would be accepted.
        /// </param>
        ///
        /// <returns>
        /// A non empty localized error message if validation fails.
        /// Otherwise null.
        /// </returns>
        public string ValidateTileRegionCategory(TileRegionCategory categoryToValidate, TileRegionCategory originalCategory)
        {
            // Only null and the empty string are rejected here. A name made only of spaces passes
            // this check and goes on to the duplicate test.
            if (string.IsNullOrEmpty(categoryToValidate.Name))
            {
                return Localizer.Instance.GetString("TilesViewModel_ValidateCategoryInvalidName", "The category name has to be a least one character long.");
            }

            // Duplicates are found with string ==, which is an ordinal, case-sensitive comparison,
            // so "Nuclei" and "nuclei" count as different names. Skipping originalCategory lets an
            // edited copy keep its own unchanged name; with originalCategory null every existing
            // category is compared.
            foreach (TileRegionCategory category in TileRegionCategories)
            {
                if (category != originalCategory)
                {
                    if (category.Name == categoryToValidate.Name)
                    {
                        return Localizer.Instance.GetString("TilesViewModel_ValidateCategoryExists", "A category with this name already exists. Please specify a different name.");
                    }
                }
            }

            // A null return is the success signal; callers must treat any non-null string as a
            // message to show.
            return null;
        }

        /// <summary>
        /// Selects all shapes of the current sample holder template.
        /// </summary>
        public void SelectAllSampleHolderTemplateShapes()
        {
            // selectionTemplateViewModel can be absent, for example before a template view model
            // has been created, and the call is then silently ignored.
            if (selectionTemplateViewModel != null)
            {
                selectionTemplateViewModel.SelectAllShapes();
            }
        }

        /// <summary>
        /// Opens the extract sample holder template window to create a new
        /// template (consisting of a copy of the current template) and allow the user
        /// to enter a template name. Then tries to save the new template.
        /// If the save fails, i.e. if the template name is invalid or already
        /// exists this process is restarted.
        /// </summary>
        public void ExtractSampleHolderTemplate()
        {
            // Bails out through the same CanExtractSampleHolderTemplate flag that command bindings
            // read, so invoking the method directly cannot bypass it.
            if (!CanExtractSampleHolderTemplate)
            {
                return;
            }

            // Get the dialog
            ExtractSampleHolderTemplateWindow dialog = WindowManager.GetWindow("ExtractSampleHolderTemplate") as ExtractSampleHolderTemplateWindow;
            // The window manager lookup is cast with as, so a missing window or one of another
            // type both end here without any message.
            if (dialog == null)
            {
                return;
            }

            // Get the template provider view model
            SampleHolderTemplatesViewModel sampleHolderTemplatesViewModel = null;
            // The templates view model is found through the ObjectNamespaceDictionary entry keyed
            // "SampleHolderTemplatesViewModel". The pattern match requires that entry to be an
            // ObjectDataProvider, and its Data must in turn be a SampleHolderTemplatesViewModel.
            if (ObjectNamespaceDictionary.Instance["SampleHolderTemplatesViewModel"] is ObjectDataProvider templatesViewModelProvider)
            {
                sampleHolderTemplatesViewModel = templatesViewModelProvider.Data as SampleHolderTemplatesViewModel;
            }

            if (sampleHolderTemplatesViewModel == null)
            {
                return;
            }

            // Select matching instrument in the template panel if it hasn't already been done
            if (sampleHolderTemplatesViewModel.SelectedEditProvider == null)
            {
                // Only when no edit provider has been chosen yet is one looked up by
                // SampleHolderTypeName; an earlier choice made in the template panel is kept.
                sampleHolderTemplatesViewModel.SelectedEditProvider = sampleHolderTemplatesViewModel.FindMatchingEditProvider(SampleHolderTypeName);
            }

            // The dialog receives the existing templates of the selected provider, so the list it
            // works with matches the instrument the copy will be saved for.
            dialog.TemplatesCollection = sampleHolderTemplatesViewModel.SelectedEditProvider.TemplatesCollection;

            SampleHolderTemplate currentTemplate = SampleHolder.Template;

            // The suggested name is the current display name plus a localized postfix. For
            // example, a template shown as "Plate 96" is offered as "Plate 96 - Copy" with the
            // default English text.
            dialog.TemplateName = currentTemplate.DisplayName + " - " + Localizer.Instance.GetString("TilesViewModel_TemplateCopyPostfix", "Copy");

            // Disable the main window because the dialog has to be modal.
            System.Windows.Application.Current.MainWindow.IsEnabled = false;
            // ShowDialog blocks until the dialog closes. The main window is disabled just before
            // and re-enabled just after, whatever the dialog returns.
            bool? result = dialog.ShowDialog();
            System.Windows.Application.Current.MainWindow.IsEnabled = true;

            // ShowDialog yields null or false when the user cancels, and nothing is cloned or
            // saved then.
            if (result != true)
            {
                return;
            }

            // The copy is made by XML round-trip of the live template, so later edits to the copy
            // do not reach SampleHolder.Template.
            SampleHolderTemplate templateCopy = this.SampleHolder.Template.CloneViaXml();
            // The new template exactly has to match the geometry of the tiles definition. Perform the
            // following assignments to achieve this.
            templateCopy.Rotation = 0;
            // Together with the zero rotation above, the anchor at (0, 0) places the copy in its
            // own unrotated frame before it is saved.
            templateCopy.AnchorPoint = new Point(0, 0);

            // Saving uses the name as typed into the dialog, not the suggested default, through
            // the templates view model found above.
            sampleHolderTemplatesViewModel.SaveAsNewTemplate(templateCopy, dialog.TemplateName);
        }

        /// <summary>
        /// Imports and adds a user defined background image (i.e. a background image taken
        /// from some image file) to the current sample holder template PositionedImage collection.
        /// If necessary a downsized image is automatically generated.
        /// </summary>
        public void ImportPreviewImage()
        {
            // The CanImportPreviewImage gate is applied here; the actual file import and any
            // downsizing are done by previewImagesHandler.
            if (!CanImportPreviewImage)
            {
                return;
            }

            previewImagesHandler.ImportPreviewImage();
        }

        /// <summary>
        /// Copies the selected positioned regions into a clipboard  data object and stores a
        /// reference of it as replication source for the call of ReplicatePositionedRegion.
        /// </summary>
        public void CopyPositionedRegionsForReplication()
        {
            // No availability check is made here; replicateRegionsViewModel holds the copied
            // source that the two paste methods below read, so this must run before either paste
            // has something to paste.
            replicateRegionsViewModel.CopyPositionedRegionsForReplication();
        }

        /// <summary>
        /// Pastes the positioned regions, which have been copied in the ReplicatePositionedRegion
        /// Command, into the selected positioned regions and replaces those with the clipboard entries.
        /// </summary>
        public void PasteReplicatedPositionedRegionsToSelected()
        {
            // Delegates to the same replicateRegionsViewModel that holds the copied source, so it
            // only pastes what CopyPositionedRegionsForReplication stored.
            replicateRegionsViewModel.PasteReplicatedPositionedRegionsToSelected();
        }

        /// <summary>
        /// Pastes the positioned regions, which have been copied in the ReplicatePositionedRegion
        /// Command, into all positioned regions and replaces those with the clipboard entries.
        /// </summary>
        public void PasteReplicatedPositionedRegionsToAll()
        {
            // Same source as the selected-only paste, but the target is every positioned region
            // rather than the current selection.
            replicateRegionsViewModel.PasteReplicatedPositionedRegionsToAll();
        }

        /// <summary>
        /// Opens the convert tile region to positions dialog such that the user can
        /// specify how positions should be generated for the selected tile regions.
        /// </summary>
        public void ConvertSelectedTileRegionsToPositions()
        {
            // CanConvertSelectedTileRegionsToPositions blocks the call, for example when nothing
            // suitable is selected, before any helper is created.
            if (!CanConvertSelectedTileRegionsToPositions)
            {
                return;
            }

            // A fresh ConvertTileRegionsPositionsViewModel is created on each call with this view
            // model as its owner, so no state of an earlier conversion is held in it.
            ConvertTileRegionsPositionsViewModel convertTileRegionsPositionsViewModel = new ConvertTileRegionsPositionsViewModel(this);
            convertTileRegionsPositionsViewModel.ConvertSelectedTileRegionsToPositions();
        }

        #region Internal Methods

        /// <summary>
        /// Updates the image graphics selection of the navigator and a currently selected region.
        /// </summary>
        ///
        /// <param name="isNavigatorSelected">
        /// True to select the navigator.
        /// False to select the region given via the newSelectedImageGraphics parameter.
        /// </param>
        ///
        /// <param name="newSelectedImageGraphics">
        /// The image graphics that will be selected if the first parameter is false.
        /// </param>
        internal void UpdateImageGraphicsSelection(bool isNavigatorSelected, ImageGraphics newSelectedImageGraphics)
        {
            // Without an open tiles definition tilesDefinitionDocument has no graphics to update,
            // so the call does nothing.
            if (!IsTilesDefinitionOpen)
            {
                return;
            }

            // The live navigator is selected, i.e. use the display setting of the imaging device
            // (only if it is different from the initial one)
            if (isNavigatorSelected || newSelectedImageGraphics == null)
            {
                // A null newSelectedImageGraphics is handled like selecting the navigator.
                // Document metadata is refreshed from the live image document only when a live
                // display setting exists and differs from the one currently assigned.
                if (liveImageDisplaySetting != null && tilesDefinitionDocument.Metadata.DisplaySetting != liveImageDisplaySetting)
                {
                    Image2dViewModel image2dViewModel = liveNavigator.Data as Image2dViewModel;
                    if (image2dViewModel != null)
                    {
                        TilesViewModelHelper.UpdateMetadata(tilesDefinitionDocument, image2dViewModel.Data as ImageDocument);
                    }
                }

                // Assigned and announced on every call in this branch, even when
                // liveImageDisplaySetting is null or already current, so listeners always receive
                // a DisplaySetting notification when the navigator becomes selected.
                tilesDefinitionDocument.Metadata.DisplaySetting = liveImageDisplaySetting;
                tilesDefinitionDocument.RaisePropertyChanged("DisplaySetting");
            }
            // The live navigator is not selected, i.e. use one of the preview image's display settings
            // (only if it is different from the previously assigned one)
            else
            {
                // The display setting comes from the preview images handler. A null result leaves
                // the document, the histogram and lastSelectedImageGraphics untouched.
                DisplaySetting displaySetting = previewImagesHandler.GetCurrentImagesDisplaySetting();
                if (displaySetting != null)
                {
                    // The notification is raised only when the setting object actually changes, so
                    // repeatedly selecting preview images that share a setting does not trigger
                    // redundant refreshes.
                    if (tilesDefinitionDocument.Metadata.DisplaySetting != displaySetting)
                    {
                        tilesDefinitionDocument.Metadata.DisplaySetting = displaySetting;
                        tilesDefinitionDocument.RaisePropertyChanged("DisplaySetting");
                    }

                    Image2dViewModel image2dViewModel = newSelectedImageGraphics.Data as Image2dViewModel;
                    // lastSelectedImageGraphics remembers the previous preview selection, so the
                    // metadata copy from the image document runs only when the selection moves to
                    // different graphics. Selecting the same graphics again skips it.
                    if (lastSelectedImageGraphics != newSelectedImageGraphics)
                    {
                        lastSelectedImageGraphics = newSelectedImageGraphics;

                        TilesViewModelHelper.UpdateMetadata(tilesDefinitionDocument, image2dViewModel.Data as ImageDocument);
                    }

                    // The image accessor is rebound on every call, even for an unchanged
                    // selection. The HistogramAppearanceModificationId notification then prompts
                    // histogram views to redraw for that image.
                    displaySetting.SetCurrentImageAccessor(image2dViewModel.CurrentImageAccessor);
                    displaySetting.RaisePropertyChanged("HistogramAppearanceModificationId");
                }
            }
        }

        /// <summary>
        /// Generate a new unique tile region name.
        /// </summary>
        internal string GenerateNewTileRegionName()
        {
            // Numbering starts at 1 and reuses the lowest free number. With a prefix of "P" and
            // regions "P1" and "P3" present, the loop tests "P1", then "P2", finds it free and
            // returns "P2".
            int counter = 1;
            string name = TileRegionNameDefaultPrefix;
            String newName;
            do
            {
                newName = name + counter;
                counter++;
            }
            while (GetTileRegionWithName(newName) != null);

            return newName;
        }

        /// <summary>
        /// Generate a new unique single tile region name.
        /// </summary>
        internal string GenerateNewSingleTileRegionName()
        {
            // Same lowest-free-number search as for tile regions, but checked only against single
            // tile region names, so a tile region and a single tile region may end up with the
            // same name.
            int counter = 1;
            string name = SingleTileRegionNameDefaultPrefix;
            String newName;
            do
            {
                newName = name + counter;
                counter++;
            }
            while (GetSingleTileRegionWithName(newName) != null);

            return newName;
        }

        /// <summary>
        /// Generate a new unique single tile region array name.
        /// </summary>
        internal string GenerateNewSingleTileRegionArrayName()
        {
            // Same search again, checked only against array names through
            // GetSingleTileRegionArrayWithName.
            int counter = 1;
            string name = SingleTileRegionArrayNameDefaultPrefix;
            String newName;
            do
            {
                newName = name + counter;
                counter++;
            }
            while (GetSingleTileRegionArrayWithName(newName) != null);

            return newName;
        }

        /// <summary>
        /// Generates a new unique tile region name based on the
        /// specified original name.
        /// </summary>
        internal string GenerateTileRegionNameFromOriginal(string originalName)
        {
            // A free original name is returned unchanged. Otherwise suffixes "(1)", "(2)" and so
            // on are tried on the original, never on the previous candidate. For example, with
            // "Well A1" and "Well A1(1)" taken, "Well A1(2)" is returned, never "Well A1(1)(1)".
            // The invariant culture keeps the format independent of user locale.
            int counter = 0;
            string newName = originalName;
            while (GetTileRegionWithName(newName) != null)
            {
                counter++;
                newName = string.Format(CultureInfo.InvariantCulture, "{0}({1})", originalName, counter);
            }

            return newName;
        }

        /// <summary>
        /// Generates a new unique single tile region name based on the
        /// specified original name.
        /// </summary>
        internal string GenerateSingleTileRegionNameFromOriginal(string originalName)
        {
            // Same suffix scheme as for tile regions, checked against single tile region names.
            int counter = 0;
            string newName = originalName;
            while (GetSingleTileRegionWithName(newName) != null)
            {
                counter++;
                newName = string.Format(CultureInfo.InvariantCulture, "{0}({1})", originalName, counter);
            }

            return newName;
        }

        /// <summary>
        /// Generates a new unique single tile region array name based on the
        /// specified original name.
        /// </summary>
        internal string GenerateSingleTileRegionArrayNameFromOriginal(string originalName)
        {
            // Same suffix scheme again, checked against single tile region array names.
            int counter = 0;
            string newName = originalName;
            while (GetSingleTileRegionArrayWithName(newName) != null)
            {
                counter++;
                newName = string.Format(CultureInfo.InvariantCulture, "{0}({1})", originalName, counter);
            }

            return newName;
        }


        /// <summary>
        /// Asks the the user if all regions, positions and images should be deleted
        /// if the sample carrier template gets assigned/removed.
        /// </summary>
        ///
        /// <returns>
        /// Returns the user's choice.
        /// </returns>
        ///
        /// <remarks>
        /// The return value could be <see cref="MessageBoxResult.Yes"/> even
        /// if no regions, positions or images were present.
        /// </remarks>
        internal MessageBoxResult AskToClearRegionsAndImages()
        {
            // Any tile region, single tile region or single tile region array on the sample holder
            // counts, so one array is already enough to trigger the question.
            bool alreadyThereAreRegionsAndOrPositions = (SampleHolder.TileRegions.Count > 0 ||
                                                         SampleHolder.SingleTileRegions.Count > 0 ||
                                                         SampleHolder.SingleTileRegionArrays.Count > 0);
            // Images are counted only while the tiles definition is open, because only then is the
            // Overlay image layer consulted. With the definition closed, images are treated as
            // absent.
            bool alreadyThereAreImages = IsTilesDefinitionOpen ? Overlay.ImagesLayer.Elements.Count > 0 : false;
            // With nothing present the user is not asked and No is returned.
            if (alreadyThereAreRegionsAndOrPositions || alreadyThereAreImages)
            {
                // The two AppendLine calls end the first sentence and add an empty line, so the
                // question appears as a separate paragraph under the explanation.
                StringBuilder sb = new StringBuilder(Localizer.Instance.GetString("TilesViewModel_ClearExistingTileRegionsMessage", "The tiles experiment already contains tile regions, positions or images which might not be valid anymore when the sample carrier template is assigned or removed."));
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine(Localizer.Instance.GetString("TilesViewModel_ClearExistingTileRegionsQuestion", "Should those be deleted when the sample carrier template is assigned or removed?"));

                // YesNoCancel passes Cancel through to the caller unchanged; this method does not
                // act on any answer itself.
                return ExtendedMessageBox.Show(sb.ToString(), Localizer.Instance.GetString("TilesViewModel_ClearExistingTileRegionsTitle", "Clear Existing Tile Regions, Positions or Images"), MessageBoxButton.YesNoCancel);
            }
            return MessageBoxResult.No;
        }

        /// <summary>
        /// Gets the effective width and height of the predefined tile region shape.
        /// </summary>
        ///
        /// <returns>
        /// The effective width and height of the predefined tile region shape.
        /// </returns>
        ///
        /// <remarks>
        /// Deals with the case that the tile region is an ellipse and displays the
        /// tile grid constantly. In that case the predefined tile region width is the
        /// only setting that defines the grid. This means that the height is determined
        /// to match the exact grid coverage.
        /// If the tile region is just a rectangle and displays a constant tile grid, once
        /// the width changes, the height changes as well in order to match the requested grid coverage.
        /// </remarks>
        internal Size GetEffectivePredefinedSize()
        {
            // The width is always taken as configured; only the height is derived, and only for
            // ellipses.
            double newWidth = PredefinedTileRegionWidth;
            double newHeight = 0;
            if (PredefinedTileRegionContourType == TilesContourType.Ellipse)
            {
                // With constant tiles the height follows from the width. The tile count is
                // computed from the width with the tile height and overlap, then turned back into
                // a size, so the height snaps to a whole number of tiles.
                if (IsConstantTiles)
                {
                    // Compute effective height depending on new predefined tile region width.
                    int tileCount = TilesHelper.GetTileCountFromSize(newWidth, this.TileDimension.Height, this.Overlap);
                    newHeight = TilesHelper.GetSizeFromTileCount(tileCount, this.TileDimension.Height, this.Overlap);
                }
                else
                {
                    // Without a constant grid an ellipse is treated as a circle: the height simply
                    // copies the width.
                    newHeight = newWidth;
                }
            }
            else
            {
                // Rectangles and polygons both keep the configured predefined height unchanged.
                newHeight = PredefinedTileRegionHeight;
            }

            return new Size(newWidth, newHeight);
        }

        /// <summary>
        /// Gets the contour type that corresponds to the current drawing tool element.
        /// </summary>
        internal TilesContourType GetTilesContourTypeFromCurrentDrawingElement()
        {
            // Tile region and array tools share their rectangle and ellipse contours. Only tile
            // regions offer a polygon, and any other drawing element falls back to Rectangle.
            switch (CurrentDrawingElement)
            {
                case TilesDrawingElement.TileRegionRectangle:
                case TilesDrawingElement.SingleTileRegionArrayRectangle:
                    return TilesContourType.Rectangle;

                case TilesDrawingElement.TileRegionEllipse:
                case TilesDrawingElement.SingleTileRegionArrayEllipse:
                    return TilesContourType.Ellipse;
                case TilesDrawingElement.TileRegionPolygon:
                    return TilesContourType.Polygon;
                default:
                    return TilesContourType.Rectangle;
            }
        }

        /// <summary>
        /// Requests a minimum viewport, i.e. a viewport change that doesn't change the current zoom factor
        /// and only moves the viewport if necessary to fit completely into the viewport.
        /// </summary>
        internal void RequestMinimumViewportChange()
        {
            OnMoveViewportRequested(new Point(), MoveViewportEventArgs.ViewportPositionMode.MinimumViewportChange, false);
        }

        /// <summary>
        /// Copies the selection in one direction chosen by synchronizationMode: from selected tile
        /// regions, arrays or both onto template shapes, or from selected template shapes back onto
        /// tile regions and arrays.
        /// </summary>
        internal void SynchronizeSelectedTemplateShapesWithSelectedRegions(TemplateShapesSynchronizationMode synchronizationMode)
        {
            // Nothing is synchronized without an open definition, a template with at least one
            // shape and the synchronization flag set, so selection made on an empty template never
            // propagates.
            if (!IsTilesDefinitionOpen || Template == null || Template.Shapes.Count == 0 || !isSelectedTemplateShapesSynchronizationEnabled)
            {
                return;
            }

            switch (synchronizationMode)
            {
                // The new shape list is built only from selected tile regions and replaces the
                // previous shape selection rather than extending it. Regions without a matching
                // shape are skipped, and a null SelectedTileRegions passes an empty list.
                case TemplateShapesSynchronizationMode.TileRegionsToShapes:
                    {
                        IList<SampleHolderShape> newSelectedShapes = new List<SampleHolderShape>();

                        if (SelectedTileRegions != null)
                        {
                            foreach (TileRegion tileRegion in SelectedTileRegions)
                            {
                                SampleHolderShape matchingShape = GetMatchingTemplateShape(tileRegion);
                                if (matchingShape != null)
                                {
                                    newSelectedShapes.Add(matchingShape);
                                }
                            }
                        }

                        UpdateAndRefreshSelectedTemplateShapes(newSelectedShapes);
                    }
                    break;
                // The same replacement as for tile regions, but driven by the selected single tile
                // region arrays.
                case TemplateShapesSynchronizationMode.ArraysToShapes:
                    {
                        IList<SampleHolderShape> newSelectedShapes = new List<SampleHolderShape>();

                        if (SelectedSingleTileRegionArrays != null)
                        {
                            foreach (SingleTileRegionArray singleTileRegionArray in SelectedSingleTileRegionArrays)
                            {
                                SampleHolderShape matchingShape = GetMatchingTemplateShape(singleTileRegionArray);
                                if (matchingShape != null)
                                {
                                    newSelectedShapes.Add(matchingShape);
                                }
                            }
                        }

                        UpdateAndRefreshSelectedTemplateShapes(newSelectedShapes);
                    }
                    break;
                case TemplateShapesSynchronizationMode.TileRegionsAndArraysToShapes:
                    {
                        // Runs only when a shape selection exists and not every shape is already
                        // selected. After all shapes have been selected, this mode leaves the
                        // selection alone.
                        if (selectedTemplateShapes != null && selectedTemplateShapes.Count < Template.Shapes.Count)
                        {
                            // The flag is read once so both loops and the final merge use the same
                            // value even if it changes during the call.
                            bool isVisualizerSelectionEnabled = isVisualizerTemplateSelectionEnabled;
                            IList<SampleHolderShape> newSelectedShapes = new List<SampleHolderShape>();

                            // For the visualized sample holder we need to keep the corresponding original (see 'else' branch below).
                            IList<SampleHolderShape> matchingOriginalTemplateShapes = new List<SampleHolderShape>();

                            if (SelectedTileRegions != null)
                            {
                                // In visualizer mode, shapes already selected are skipped because
                                // the whole existing selection is added back further down; this
                                // keeps duplicates out.
                                if (isVisualizerSelectionEnabled)
                                {
                                    foreach (TileRegion tileRegion in SelectedTileRegions)
                                    {
                                        SampleHolderShape matchingShape = GetMatchingTemplateShape(tileRegion);
                                        if (matchingShape != null && !selectedTemplateShapes.Contains(matchingShape))
                                        {
                                            matchingOriginalTemplateShapes.Add(matchingShape);
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (TileRegion tileRegion in SelectedTileRegions)
                                    {
                                        SampleHolderShape matchingShape = GetMatchingTemplateShape(tileRegion);
                                        if (matchingShape != null)
                                        {
                                            matchingOriginalTemplateShapes.Add(matchingShape);
                                        }
                                    }
                                }
                            }

                            IList<SampleHolderShape> newSelectedArrayShapes = new List<SampleHolderShape>();
                            if (SelectedSingleTileRegionArrays != null)
                            {
                                if (isVisualizerSelectionEnabled)
                                {
                                    foreach (SingleTileRegionArray singleTileRegionArray in SelectedSingleTileRegionArrays)
                                    {
                                        SampleHolderShape matchingShape = GetMatchingTemplateShape(singleTileRegionArray);
                                        // Array shapes also skip any shape already matched by a
                                        // selected tile region, so a shape matched by both is
                                        // added only once.
                                        if (matchingShape != null && !matchingOriginalTemplateShapes.Contains(matchingShape) &&
                                            !selectedTemplateShapes.Contains(matchingShape))
                                        {
                                            newSelectedArrayShapes.Add(matchingShape);
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (SingleTileRegionArray singleTileRegionArray in SelectedSingleTileRegionArrays)
                                    {
                                        SampleHolderShape matchingShape = GetMatchingTemplateShape(singleTileRegionArray);
                                        if (matchingShape != null && !matchingOriginalTemplateShapes.Contains(matchingShape))
                                        {
                                            newSelectedArrayShapes.Add(matchingShape);
                                        }
                                    }
                                }
                            }

                            // In visualizer mode the existing selection comes first, then region
                            // shapes, then array shapes; otherwise the list is built only from
                            // regions and arrays. Example: shapes {A} selected and a region
                            // matching B gives {A, B} in visualizer mode but {B} otherwise.
                            if (isVisualizerSelectionEnabled)
                            {
                                foreach (SampleHolderShape selectedShape in selectedTemplateShapes)
                                {
                                    newSelectedShapes.Add(selectedShape);
                                }
                            }

                            foreach (SampleHolderShape sampleHolderShape in matchingOriginalTemplateShapes)
                            {
                                newSelectedShapes.Add(sampleHolderShape);
                            }

                            foreach (SampleHolderShape sampleHolderShape in newSelectedArrayShapes)
                            {
                                newSelectedShapes.Add(sampleHolderShape);
                            }

                            UpdateAndRefreshSelectedTemplateShapes(newSelectedShapes);
                        }
                    }
                    break;
                // The reverse direction: each selected shape may yield both a tile region and an
                // array. A null selectedTemplateShapes produces two empty collections and clears
                // both selections.
                case TemplateShapesSynchronizationMode.ShapesToTileRegionsAndArrays:
                    {
                        ObservableCollection<TileRegion> selectedTileRegions = new ObservableCollection<TileRegion>();
                        ObservableCollection<SingleTileRegionArray> selectedSingleTileRegionArrays = new ObservableCollection<SingleTileRegionArray>();

                        if (selectedTemplateShapes != null)
                        {
                            foreach (SampleHolderShape selectedShape in selectedTemplateShapes)
                            {
                                TileRegion matchingTileRegion = GetMatchingTileRegion(selectedShape);
                                if (matchingTileRegion != null)
                                {
                                    selectedTileRegions.Add(matchingTileRegion);
                                }

                                SingleTileRegionArray matchingArray = GetMatchingSingleTileRegionArray(selectedShape);
                                if (matchingArray != null)
                                {
                                    selectedSingleTileRegionArrays.Add(matchingArray);
                                }
                            }
                        }

                        // Both selections are replaced with new collection instances; the old
                        // selection collections are not modified.
                        SelectedTileRegions = selectedTileRegions;
                        SelectedSingleTileRegionArrays = selectedSingleTileRegionArrays;
                    }
                    break;
            }
        }

        /// <summary>
        /// Marks the start of a selected elements operation, i.e. an operation where
        /// the selected tile regions, single tile regions and single tile region arrays
        /// have to remain the same because some specialized elements are changed but should
        /// not cause an immediate reassignment of the selection.
        /// </summary>
        /// <remarks>
        /// This method has to be called before each call to <see cref="EndSelectedElementsOperation"/>.
        /// The sequence of both can be used to reassign the current selection in a Tiles definition.
        /// </remarks>
        internal void BeginSelectedElementsOperation()
        {
            // Only clears a plain flag, so calls don't nest. Begin, Begin, End leaves
            // synchronization enabled again after the first End.
            isSelectedElementsSynchronizationEnabled = false;
        }

        /// <summary>
        /// Marks the end of a selected elements operation, i.e. reassigns the selection
        /// of the view model and triggers a notification that the operation has finished.
        /// </summary>
        /// <remarks>
        /// This method has to be called after each call to <see cref="BeginSelectedElementsOperation"/>.
        /// The sequence of both can be used to reassign the current selection in a Tiles definition.
        /// </remarks>
        internal void EndSelectedElementsOperation()
        {
            // Re-enables synchronization before notifying, so handlers of
            // SelectedElementsOperationFinished already run with synchronization active.
            isSelectedElementsSynchronizationEnabled = true;

            OnPropertyChanged("SelectedElementsOperationFinished");
        }

        /// <summary>
        /// Sets whether visualizer template selection is enabled or not.
        /// </summary>
        ///
        /// <param name="newIsVisualizerTemplateSelectionEnabled">
        /// A flag indicating whether visualizer template that is enabled or not.
        /// </param>
        internal void SetIsVisualizerTemplateSelectionEnabled(bool newIsVisualizerTemplateSelectionEnabled)
        {
            // The flag is only stored here. It is read in the TileRegionsAndArraysToShapes branch
            // of SynchronizeSelectedTemplateShapesWithSelectedRegions.
            isVisualizerTemplateSelectionEnabled = newIsVisualizerTemplateSelectionEnabled;
        }

        /// <summary>
        /// Removes the specified tile region and its associated visualization graphics
        /// (if graphics are currently available, i.e. the tiles definition is open).
        /// </summary>
        internal void RemoveTileRegionAndGraphics(TileRegion tileRegion)
        {
            // The model entry is removed whether or not the definition is open; the overlay
            // graphics are touched only while it is open.
            TileRegions.Remove(tileRegion);

            if (IsTilesDefinitionOpen)
            {
                Overlay.RemoveGraphicsForTileRegion(tileRegion);
            }
        }

        /// <summary>
        /// Removes the specified single tile region and its associated visualization graphics
        /// (if graphics are currently available, i.e. the tiles definition is open).
        /// </summary>
        internal void RemoveSingleTileRegionAndGraphics(SingleTileRegion singleTileRegion)
        {
            // Same order as for tile regions: the collection entry first, overlay graphics only
            // for an open definition.
            SingleTileRegions.Remove(singleTileRegion);

            if (IsTilesDefinitionOpen)
            {
                Overlay.RemoveGraphicsForSingleTileRegion(singleTileRegion);
            }
        }

        /// <summary>
        /// Removes the specified single tile region array and its associated visualization graphics
        /// (if graphics are currently available, i.e. the tiles definition is open).
        /// </summary>
        internal void RemoveSingleTileRegionArrayAndGraphics(SingleTileRegionArray array)
        {
            // Arrays are removed directly from SampleHolder.SingleTileRegionArrays, the same
            // collection that category deletion and the name lookups iterate.
            SampleHolder.SingleTileRegionArrays.Remove(array);

            if (IsTilesDefinitionOpen)
            {
                Overlay.RemoveGraphicsForSingleTileRegionArray(array);
            }
        }

        /// <summary>
        /// Raise an event to request that the specified image graphics instance is re-rendered.
        /// </summary>
        ///
        /// <param name="imageGraphics">
        /// The specific image graphics that must be re-rendered.
        /// </param>
        internal void OnImageGraphicsRenderingRequested(ImageGraphics imageGraphics)
        {
            // A null graphics argument raises nothing. The handler is copied to a local before the
            // check, so an unsubscribe between check and call cannot leave a null delegate being
            // invoked.
            if (imageGraphics != null)
            {
                EventHandler<ImageGraphicsRenderingEventArgs> handler = this.ImageGraphicsRenderingRequested;
                if (handler != null)
                {
                    handler(this, new ImageGraphicsRenderingEventArgs(imageGraphics));
                }
            }
        }

        /// <summary>
        /// Called when the specified snap image graphics gets added to the image layer.
        /// </summary>
        internal void OnSnapImageAdded(TileImageGraphics snapImageGraphics)
        {
            // Immediately move the stage to the next imaging frame position if desired; this is needed to be able
            // to start a new snap at the beginning of the next imaging frame (otherwise the live navigator would
            // still move in its own animation)
            if (moveStageToNextImagingFrameAfterSnap)
            {
                // Moves along the navigator's current direction. The one-shot flag is reset right
                // after, so only the snap that requested it moves the stage, and no animation runs
                // for that snap.
                MoveStageToNextImagingDeviceFrame(liveNavigator.CurrentNavigationDirection);

                // Reset flag to false, i.e. do not move again when the next snap image graphics get added.
                moveStageToNextImagingFrameAfterSnap = false;
            }
            else
            {
                // Only run animation on live navigator if it is currently selected
                if (AcquisitionOptions.IsTilesSnapAnimation && liveNavigator != null)
                {
                    // The animation needs both the snap animation option and a live navigator, and
                    // it never runs on a snap that just triggered a stage move.
                    SnapAnimation.RunAnimation(snapImageGraphics, liveNavigator);
                }
            }
        }
        #endregion

        #region Protected and Private Methods

        /// <summary>
        /// Called when a property of the owner has been changed and updates property
        /// change notification for the wrapped observed object
        /// if it inherits from <see cref="Device"/>.
        /// </summary>
        protected override void OwnerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler runs first, so its own property handling is done before the live,
            // initialization and availability reactions below.
            base.OwnerViewModel_PropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "IsLiveRunning":
                    {
                        // If the flag has been set to true we have to reinitialize the live image
                        if (IsTilesDefinitionOpen && liveNavigator != null)
                        {
                            // Starting live reinitializes the navigator in AcquisitionLive mode.
                            // Stopping tears the live image down only if continuous mode is not
                            // also running, then rebuilds it for the current imaging device and
                            // refreshes the navigator bounds.
                            if (transactedExperimentViewModel.IsLiveRunning)
                            {
                                ReinitializeLiveImage(TilesViewModelHelper.LiveMode.AcquisitionLive);
                            }
                            else if (!transactedExperimentViewModel.IsContinuousRunning)
                            {
                                // Uninitialize live image only if live or continuous mode no longer runs.
                                UninitializeLiveImage();

                                // Re-initialize live image
                                ReinitializeCurrentLiveImagingDevice();

                                // Update navigator bounds
                                UpdateLiveNavigatorBounds();
                            }
                        }
                    }
                    break;
                case "IsContinuousRunning":
                    {
                        // If the flag has been set to true we have to reinitialize the live image
                        if (IsTilesDefinitionOpen && liveNavigator != null)
                        {
                            // Mirror of the live case: starting continuous reinitializes in
                            // AcquisitionContinuous mode, and stopping tears down only once live
                            // mode is also off.
                            if (transactedExperimentViewModel.IsContinuousRunning)
                            {
                                ReinitializeLiveImage(TilesViewModelHelper.LiveMode.AcquisitionContinuous);
                            }
                            else if (!transactedExperimentViewModel.IsLiveRunning)
                            {
                                // Uninitialize live image only if live or continuous mode no longer runs.
                                UninitializeLiveImage();

                                // Re-initialize live image
                                ReinitializeCurrentLiveImagingDevice();

                                // Update navigator bounds
                                UpdateLiveNavigatorBounds();
                            }
                        }
                    }
                    break;
                case "IsInitialized":
                    {
                        // The cached flag follows the owner on both true and false; the
                        // resynchronization below runs only on true.
                        isHardwareInitialized = transactedExperimentViewModel.IsInitialized;
                        if (isHardwareInitialized)
                        {
                            // Handling of ActualStagePositionX/ActualStagePositionY is handled within Stage_PropertyChanged,
                            // i.e. unregister it first
                            Stage.PropertyChanged -= Stage_PropertyChanged;

                            // Stage_PropertyChanged is detached around Resynchronize so the
                            // position updates during resync bypass it; the position notifications
                            // are raised explicitly below instead. Removing before adding also
                            // leaves exactly one subscription if there was at most one before.
                            Stage.Resynchronize();

                            Stage.PropertyChanged += Stage_PropertyChanged;

                            // Resynchronize
                            Focus.Resynchronize();

                            // Re-synchronize turret so fluorescence filter is re-synchronized.
                            ObjectiveChanger.Resynchronize();

                            // The calibration check runs only after stage, focus and objective
                            // changer have been resynchronized.
                            CheckToShowCalibrationWarning();
                        }

                        // Update ActualStagePositionX/ActualStagePositionY once a synchronize has been completed.
                        OnPropertyChanged("ActualStagePositionX");
                        // Position and speed notifications are raised on every IsInitialized
                        // change, so bound views also refresh when hardware becomes uninitialized.
                        OnPropertyChanged("ActualStagePositionY");

                        OnPropertyChanged("MinStageContinualSpeed");
                        OnPropertyChanged("MaxStageContinualSpeed");
                    }
                    break;
                case "IsTilesAvailable":
                    {
                        // Tiles availability affects both the feature and the tool window
                        // availability properties, which are raised before the global flags are
                        // recomputed.
                        OnPropertyChanged("IsFeatureAvailable");
                        OnPropertyChanged("IsToolWindowAvailable");

                        // Tiles availability has changed - update global Tiles flags and big image size.
                        UpdateGlobalTilesViewModelProperties();
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when the instance of the call derived from <see cref="DataWrapperViewModel{T}"/>
        /// has changed.
        /// </summary>
        protected override void OnHardwareExperimentChanged()
        {
            // With no hardware experiment nothing is resolved and no calibration check runs.
            if (this.HardwareExperiment != null)
            {
                // Setup changed - update IsTilesSetupActivated property, this is needed
                // since this method is not called if IsTilesSetupActivated has changed.
                Zenlelio.Micro.Acquisition.AcquisitionBlock newAcquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as Zenlelio.Micro.Acquisition.AcquisitionBlock;
                if (newAcquisitionBlock != null)
                {
                    // The RegionsSetup dimension setup of the new block becomes Setup, and
                    // SynchronizeTilesSetupIsActivated runs only after that replacement.
                    Setup = (Zenlelio.Micro.Acquisition.RegionsSetup)newAcquisitionBlock.GetDimensionSetup(typeof(Zenlelio.Micro.Acquisition.RegionsSetup));
                    SynchronizeTilesSetupIsActivated(newAcquisitionBlock);
                }

                // The calibration check runs even when the current block is not an
                // AcquisitionBlock.
                CheckToShowCalibrationWarning();
            }
        }

        /// <summary>
        /// Called when Hardwareexperiment has changed and updates the Tiles
        /// Setup, so IsSegmentationSetEnabled and IsSegmentationSetIncluded
        /// are updated, if the business rules are resolved.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event.</param>
        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A block switch and a RegionsSetup change are resolved the same way as in
                // OnHardwareExperimentChanged. A current block that is not an AcquisitionBlock
                // leaves Setup as it was.
                case "CurrentExperimentBlock":
                case "RegionsSetup":
                    {
                        Zenlelio.Micro.Acquisition.AcquisitionBlock newAcquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as Zenlelio.Micro.Acquisition.AcquisitionBlock;
                        if (newAcquisitionBlock != null)
                        {
                            Setup = (Zenlelio.Micro.Acquisition.RegionsSetup)newAcquisitionBlock.GetDimensionSetup(typeof(Zenlelio.Micro.Acquisition.RegionsSetup));
                            SynchronizeTilesSetupIsActivated(newAcquisitionBlock);
                        }
                    }
                    break;

                case "IsSegmented":
                    {
                        // Only switching segmentation on triggers the calibration check; switching
                        // it off does nothing here.
                        if (HardwareExperiment.IsSegmented == true)
                        {
                            CheckToShowCalibrationWarning();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when the setup is about to be cleared or reused.
        /// </summary>
        protected override void OnSetupChanging()
        {
            // Base handling runs first. The unregistration below is paired with
            // RegisterSampleHolderEvents in OnSetupChanged, so events are not registered twice
            // when the setup is reused.
            base.OnSetupChanging();

            // If we didn't received the SetupUnloaded event but OnSetupChanging is called, we have to assume that the
            // setup has been changed after a synchronization. Thus we have to unregister the sample holder events here.
            if (Setup != null)
            {
                UnregisterSampleHolderEvents();
            }
        }

        /// <summary>
        /// Called when the Setup has changed and updates the Tiles
        /// Setup, so IsSegmentationSetEnabled and IsSegmentationSetIncluded
        /// are updated, if the business rules are resolved.
        /// </summary>
        protected override void OnSetupChanged()
        {
            // With a null setup only the base handler runs, and sample holder events stay
            // unregistered.
            if (Setup != null)
            {
                // Register again
                RegisterSampleHolderEvents();

                // Uninitialize and reset the layout graphics with new sample holder size and shapes.
                if (IsTilesDefinitionOpen)
                {
                    // An activated setup gets its layer graphics torn down and rebuilt for the new
                    // sample holder. A deactivated one closes the definition and deletes its
                    // documents and setup.
                    if (Setup.IsActivated)
                    {
                        UninitializeLayerGraphcis();
                        ReinitializeLayerGraphics(false);

                        // Reinitialize wizard view models because they contain general purpose
                        // things that depend on the selected carrier template and the currently
                        // selected instrument that hosts the final Tiles definition experiment.
                        ReinitializeTemplateViewModels();
                    }
                    else
                    {
                        // Close Tiles definition without asking to save its images (the setup is gone).
                        CloseTilesDefinition(askToSaveSnapImages: false, closeDocumentContainer: true, isCancelEnabled: false);
                    }
                }

                // Setup's template hast to be re-assigned
                InvalidateTemplateSupportPointsViewModel();

                // Invalid-settings warnings are recomputed for every non-null setup, whether or
                // not the definition is open.
                UpdateInvalidSettingsWarnings();
            }

            // The base handler runs last, after events are re-registered and graphics are rebuilt.
            base.OnSetupChanged();
        }

        /// <summary>
        /// Called when a property of the object wrapped by the view model has been changed.
        /// </summary>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler runs first; only the two imaging device size properties are acted
            // on here, and only while the definition is open.
            base.OnObservedObjectPropertyChanged(sender, e);

            // Update things that need to be changed if the device size changes (e.g. change the max. size of the live
            // navigator or refresh everything if the size has been cleared due to inconsistent values, etc.).
            if (IsTilesDefinitionOpen && sender is ImagingDevice)
            {
                // Bounds are updated before the navigator is re-rendered, so the redraw uses the
                // new bounds.
                if (e.PropertyName == "ScaledImageRectangle" || e.PropertyName == "ScaledMaxImageSize")
                {
                    UpdateLiveNavigatorBounds();
                    OnImageGraphicsRenderingRequested(liveNavigator);
                }
            }
        }

        /// <summary>
        /// Provides the option to generate PredefinedTileRegionContourType or PredefinedTileRegionDefinitionMode
        /// change notifications when the PropertyChanged event is raised.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Can not be null.")]
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The base raises the notification first; the predefined size is adapted afterwards.
            base.OnPropertyChanged(e);

            switch (e.PropertyName)
            {
                // Width or columns are adapted before height or rows for all four properties; the
                // same pair runs whichever of them changed.
                case "PredefinedTileRegionContourType":
                case "PredefinedTileRegionDefinitionMode":
                case "TileDimension":
                case "Overlap":
                    // Adapt the predefined tile region width/height when one of these properties has changed.
                    AdaptPredefinedTileRegionWidthOrColumns();
                    AdaptPredefinedTileRegionHeightOrRows();
                    break;
            }
        }

        /// <summary>
        /// Called when a property of the setup has changed.
        /// </summary>
        ///
        /// <param name="sender">
        /// The setup whose property has been changed.
        /// </param>
        ///
        /// <param name="e">
        /// A reference to RoutedPropertyChangedEventArgs instance containing information
        /// on the changed property.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Can not be null.")]
        protected override void Setup_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Ignore bubble-up property change messages from child objects
            RoutedPropertyChangedEventArgs routedPropertyChangedEventArgs = e as RoutedPropertyChangedEventArgs;
            // Routed notifications from child objects are ignored. Plain PropertyChangedEventArgs,
            // and routed ones whose original source is the setup, pass through.
            if (routedPropertyChangedEventArgs != null && routedPropertyChangedEventArgs.OriginalSource != Setup)
            {
                return;
            }

            // The base handler is reached only by notifications that came from the setup itself.
            base.Setup_PropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "IsActivated":
                    {
                        // Update property PropertyIsTilesSetupActivated (needed because this property is not part of the setup
                        // itself and thus an additional event has to be raised).
                        if (IsActivated)
                        {
                            // Only activation triggers the calibration check; deactivation skips
                            // it.
                            CheckToShowCalibrationWarning();
                        }

                        // Activation is synchronized with the acquisition block only when the
                        // hardware experiment's current block is an AcquisitionBlock.
                        if (HardwareExperiment != null)
                        {
                            Zenlelio.Micro.Acquisition.AcquisitionBlock acquisitionBlock = HardwareExperiment.CurrentExperimentBlock as Zenlelio.Micro.Acquisition.AcquisitionBlock;
                            if (acquisitionBlock != null)
                            {
                                SynchronizeTilesSetupIsActivated(acquisitionBlock);
                            }
                        }

                        // The tool window availability and global tiles flags are updated for both
                        // activation and deactivation.
                        OnPropertyChanged("IsToolWindowAvailable");
                        // TilesSetup changed - update availability states.
                        UpdateGlobalTilesViewModelProperties();
                    }
                    break;
            }
        }

        /// <summary>
        /// Provides the option to prohibit the acceptance of a setup activation/deactivation.
        /// </summary>
        ///
        /// <param name="newIsActivated">
        /// The new suggested value of the IsActivated flag.
        /// </param>
        ///
        /// <returns>
        /// A flag indicating whether the coercion of the Acivated flag has to be prohibited or not.
        /// A value of true indicates that the assignment of the new value to IsActivated has not to be performed.
        /// A value of false indicates that there is (up to now) no hindrance why the new IsActivated value has to be prohibited.
        /// </returns>
        protected override bool CoerceSetupActivation(bool newIsActivated)
        {
            // A true result from the base already blocks the change. CloseTilesDefinition is
            // called only if the base allows it and the definition is open, and a false return
            // from it blocks the change. newIsActivated is not consulted at this level.
            bool result = base.CoerceSetupActivation(newIsActivated);

            // Prohibit the deactivation of the Tiles setup if the Tiles definition is currently open and
            // the user decides not to close it.
            if (!result && IsTilesDefinitionOpen && !CloseTilesDefinition())
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Both axes are checked separately with an inclusive tolerance, so the match area is a
        /// square. The first match in collection order wins, and null means no match; for example,
        /// tolerance 0.5 and a region at (10, 20) match a query of (10.5, 19.6).
        /// </summary>
        private static SingleTileRegion GetSingleTileRegionWithPositionFromCollection(double positionX, double positionY, double tolerance, SingleTileRegionCollection singleTileRegions)
        {
            foreach (SingleTileRegion singleTileRegion in singleTileRegions)
            {
                if (Math.Abs(singleTileRegion.X - positionX) <= tolerance &&
                    Math.Abs(singleTileRegion.Y - positionY) <= tolerance)
                {
                    return singleTileRegion;
                }
            }

            return null;
        }
        #endregion

    }
}
