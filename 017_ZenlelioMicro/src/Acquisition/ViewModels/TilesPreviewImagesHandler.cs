/*
 * Builds and maintains overview images on a tiled stage view: single snapshots, overview files
 * imported from disk, and images that grow while an overview scan runs.
 * GenerateSampleHolderForPreviewScan derives a stripped-down, continuously scanned copy of the
 * enabled regions. While that scan runs, the caller calls PreparePreviewImagesUpdate once, then
 * UpdatePreviewScanImages repeatedly with the growing experiment document. Each scene is tracked
 * in a nested PreviewImageContainer, which owns an image document and a graphics element and
 * records the stage extent of its tiles. A single DisplaySetting instance is shared by every
 * snapshot, imported image and finished overview image.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
	/// <summary>
	/// This class handles adding snaps, importing preview images and managing preview scans for the Tiles Execution View Model.
	/// </summary>
	public class TilesPreviewImagesHandler
	{
		/// <summary>
		/// Shared logger for all instances; the debug-level messages below are only built when
		/// debug logging is enabled.
		/// </summary>
		private static readonly Diagnostics.ILog2 Log = Diagnostics.Log4NetWrapper.GetLogger(typeof(TilesPreviewImagesHandler));
		/// <summary>
		/// File dialog filter made of a localized label plus the "*.czi" pattern, so only CZI files
		/// are offered for import.
		/// </summary>
		private static readonly string ImportPreviewImageFilter = Localizer.Instance.GetString("TilesPreviewImagesHandler_ImportPreviewImageFilter", "Preview Image (CZI)") + "|*.czi";
		/// <summary>
		/// Prefix joined with "-" to the original names of the sample holder and of every copied
		/// region, so overview-scan objects can be told apart from the originals.
		/// </summary>
		private const string PreviewScanNamePrefix = "Preview-Scan";

		/// <summary>
		/// View model that supplies the overlay, tile dimension and interpolation flag, and
		/// receives rendering and snapshot notifications.
		/// </summary>
		private TilesViewModel tilesViewModel;
		/// <summary>
		/// One container per scene of the running overview scan; created by
		/// PreparePreviewImagesUpdate and set back to null when UpdatePreviewScanImages sees the
		/// finished flag.
		/// </summary>
		private List<PreviewImageContainer> previewImages;
		/// <summary>
		/// Memory mode used when cloning sub blocks into preview documents; read from the options
		/// at construction and again before every scan.
		/// </summary>
		private PreviewScanMemoryMode previewScanMemoryMode;
		/// <summary>
		/// Highest scene index that already has a container; -1 means none, so the next scene to
		/// create is always lastPreviewSceneIndex + 1.
		/// </summary>
		private int lastPreviewSceneIndex = -1;
		/// <summary>
		/// Display setting shared by reference between every snapshot, imported image and finished
		/// overview image, so one change applies to all of them; it is created lazily on first use.
		/// </summary>
		private DisplaySetting imagesDisplaySetting;
		/// <summary>
		/// Display setting copied from the experiment metadata once per running scan, and only when
		/// the scan has several scenes or tiles; it is null outside such a scan.
		/// </summary>
		private DisplaySetting currentPreviewScanDisplaySetting;
		/// <summary>
		/// Experiment image files of added snapshots, without duplicates, that Uninitialize
		/// deletes.
		/// </summary>
		private List<string> snapImageFilesToDelete = new List<string>();

		/// <summary>
		/// Initializes a new instance of the <see cref="TilesPreviewImagesHandler"/> class.
		/// </summary>
		/// <param name="tilesViewModel">The view model being driven by this instance (may not be null).</param>
		public TilesPreviewImagesHandler(TilesViewModel tilesViewModel)
		{
			// Registers this instance with ObjectObserver.Instance, the first step of
			// construction.
			ObjectObserver.Instance.Register(this);

			this.tilesViewModel = tilesViewModel;
			// Loads the memory mode now, so import and snapshots can use it before any overview
			// scan has been prepared.
			this.UpdatePreviewScanMemoryMode();
		}

		/// <summary>
		/// Generates a new Tiles sample holder from an existing one to be used for preview scans.
		/// </summary>
		/// <param name="sampleHolder">The original sample holder (may not be null).</param>
		/// <returns>The new sample holder for preview scans.</returns>
		internal static SampleHolder GenerateSampleHolderForPreviewScan(SampleHolder sampleHolder)
		{
			// Create the SampleHolder instance for preview scans.
			SampleHolder previewSampleHolder = new SampleHolder();

			// Add the tile regions.
			previewSampleHolder.DisableTileRegionsTilesCalculation();

			// Only the settings copied below carry over from the original holder; everything else
			// keeps the defaults of a new SampleHolder.
			previewSampleHolder.Name = PreviewScanNamePrefix + "-" + sampleHolder.Name;
			previewSampleHolder.TileRegionAnchorMode = sampleHolder.TileRegionAnchorMode;
			// The overview scan always runs in continuous mode and without backlash correction,
			// whatever the original holder uses; only the stage speed settings and the tile
			// dimension are taken over.
			previewSampleHolder.ScanMode = TilesScanMode.Continuous;
			previewSampleHolder.UseBacklashCorrection = false;
			previewSampleHolder.UseStageContinualSpeed = sampleHolder.UseStageContinualSpeed;
			previewSampleHolder.StageContinualSpeed = sampleHolder.StageContinualSpeed;
			previewSampleHolder.TileDimension = sampleHolder.TileDimension;

			// Regions are rebuilt from their top-left position and contour size rather than copied
			// as whole objects, so only geometry, anchor mode, contour type and Z reach the
			// overview scan.
			foreach (TileRegion tileRegion in sampleHolder.TileRegions)
			{
				// The preview scan is only executed on the enabled tile regions in the tiles module.
				if (tileRegion.IsUsedForAcquisition == true)
				{
					Point topLeftPosition = tileRegion.GetTopLeftPosition();
					Size tileRegionSize = tileRegion.ContourSize;
					TileRegion itemClone = new TileRegion();
					itemClone.Name = PreviewScanNamePrefix + "-" + tileRegion.Name;
					itemClone.AnchorMode = tileRegion.AnchorMode;
					// Every copied region gets a fixed overlap of 0.1, whatever overlap the
					// original region uses.
					itemClone.Overlap = 0.1;
					itemClone.ContourType = tileRegion.ContourType;
					// Polygon points are copied into a new list only for polygon contours; other
					// contour types pass null and rely on the rectangle alone.
					IList<Point> polygonPoints = (tileRegion.ContourType == TilesContourType.Polygon) ? new List<Point>(tileRegion.PolygonPoints) : null;
					// The rectangle spans from the top-left corner by the contour size, e.g.
					// top-left (100, 200) with size 300 x 150 gives a rectangle covering X 100 to
					// 400 and Y 200 to 350.
					itemClone.SetFullGeometry(new Rect(topLeftPosition.X, topLeftPosition.Y, tileRegionSize.Width, tileRegionSize.Height), polygonPoints);
					itemClone.Z = tileRegion.Z;
					previewSampleHolder.TileRegions.Add(itemClone);
				}
			}

			// Add the single tile regions.
			foreach (SingleTileRegion singleTileRegion in sampleHolder.SingleTileRegions)
			{
				// The preview scan is only executed on the enabled tile regions in the tiles module.
				if (singleTileRegion.IsUsedForAcquisition == true)
				{
					// Single tiles keep only name, position and Z (see
					// CreatePreviewScanSingleTileRegion).
					SingleTileRegion itemClone = CreatePreviewScanSingleTileRegion(singleTileRegion, PreviewScanNamePrefix);
					previewSampleHolder.SingleTileRegions.Add(itemClone);
				}
			}

			// Add the single tile region arrays.
			foreach (SingleTileRegionArray singleTileRegionArray in sampleHolder.SingleTileRegionArrays)
			{
				// The preview scan is only executed on the enabled tile regions in the tiles module.
				if (singleTileRegionArray.IsUsedForAcquisition == true)
				{
					// An array is copied whenever the array itself is enabled; it is added even if
					// none of its tiles is enabled, in which case it ends up with no tiles.
					SingleTileRegionArray arrayClone = new SingleTileRegionArray();
					arrayClone.Name = PreviewScanNamePrefix + "-" + singleTileRegionArray.Name;
					arrayClone.ContourType = singleTileRegionArray.ContourType;
					arrayClone.CenterX = singleTileRegionArray.CenterX;
					arrayClone.CenterY = singleTileRegionArray.CenterY;
					arrayClone.Width = singleTileRegionArray.Width;
					arrayClone.Height = singleTileRegionArray.Height;

					foreach (SingleTileRegion singleTileRegionFromArray in singleTileRegionArray.SingleTileRegions)
					{
						// The preview scan is only executed on the enabled tile regions in the tiles module.
						if (singleTileRegionFromArray.IsUsedForAcquisition == true)
						{
							SingleTileRegion itemClone = CreatePreviewScanSingleTileRegion(singleTileRegionFromArray, PreviewScanNamePrefix);
							arrayClone.SingleTileRegions.Add(itemClone);
						}
					}

					// The array is added after its enabled tiles have been filled in, so the
					// holder receives it complete.
					previewSampleHolder.SingleTileRegionArrays.Add(arrayClone);
				}
			}

			previewSampleHolder.EnableTileRegionsTilesCalculation(false); // No calculation is needed here because this sample holder is only used internally.
			return previewSampleHolder;
		}

		/// <summary>
		/// Prepares the images update for a new preview scan.
		/// </summary>
		internal void PreparePreviewImagesUpdate()
		{
			// Resets all per-scan state; this must run before the first UpdatePreviewScanImages of
			// a scan, because that method adds to the list created here and clears it again when
			// the scan finishes.
			this.lastPreviewSceneIndex = -1;
			this.previewImages = new List<PreviewImageContainer>();
			this.currentPreviewScanDisplaySetting = null;

			// Reloads the memory mode so an option changed since the last scan applies to this
			// one.
			this.UpdatePreviewScanMemoryMode();
			Log.DebugFormat("PreparePreviewImagesUpdate(): previewScanMemoryMode = {0}", this.previewScanMemoryMode);
		}

		/// <summary>
		/// Uninitializes this instance and performs clean-up routines.
		/// </summary>
		internal void Uninitialize()
		{
			// Deletes the experiment files collected by AddNewSnapImage; snapshots added
			// afterwards are not deleted by this call.
			TilesViewModelHelper.DeleteExperimentImageFiles(this.snapImageFilesToDelete);
		}

		/// <summary>
		/// Adds a new snap image.
		/// </summary>
		/// <param name="snapImageDocument">The image document containing the snap image (may not be null).</param>
		/// <param name="experimentImageFileName">The experiment image file name to delete later (can be null).</param>
		internal void AddNewSnapImage(ImageDocument snapImageDocument, string experimentImageFileName)
		{
			// Create the graphics, add it to the overlay and notify the viewer.
			TileImageGraphics graphics = TilesViewModelHelper.CreateTileImageGraphics("SnapImage", true, false);

			// The snapshot document is shown through an Image2dViewModel that inherits the current
			// interpolation flag of the tiles view.
			Image2dViewModel viewModel = new Image2dViewModel();
			viewModel.Data = snapImageDocument;
			viewModel.IsInterpolationEnabled = this.tilesViewModel.IsInterpolationEnabled;

			// Moves the sub blocks so the image starts at pixel 0, then recalculates the document
			// bounds to match.
			snapImageDocument.SubBlocks.AlignBoundsToZero(true);
			snapImageDocument.RecalculateBounds();

			// Save the original DisplaySetting here that is currently stored in the image. Channel Colors and Visibilities are stored in graphics.
			graphics.OriginalDisplaySetting = snapImageDocument.Metadata.DisplaySetting.Clone();

			// The images in the tile image graphics are displayed exactly as they have been snapped originally so that the initial display setting has to be overwritten.
			if (this.imagesDisplaySetting == null)
			{
				// Created on first use; later snapshots and imports reuse this same instance.
				this.imagesDisplaySetting = new DisplaySetting();
			}

			// The shared setting first takes the channel settings of this image, and then the
			// image's channel indices are mapped onto it, before the image is switched to the
			// shared setting.
			TilesViewModelHelper.AdaptDisplayChannelSettingsFromReference(this.imagesDisplaySetting, snapImageDocument.Metadata.DisplaySetting);
			TilesViewModelHelper.AdaptChannelIndexFromImage(snapImageDocument.Metadata.DisplaySetting, this.imagesDisplaySetting, snapImageDocument, snapImageDocument.SubBlocks);
			// From here on, the document refers to the shared setting, while its own earlier
			// setting survives only in graphics.OriginalDisplaySetting.
			snapImageDocument.Metadata.DisplaySetting = this.imagesDisplaySetting;
			snapImageDocument.RaisePropertyChanged("DisplaySetting");

			// Notify that single tile scan data has been changed; this will update the channels which are visible.
			snapImageDocument.RaiseDataChanged();

			graphics.Data = viewModel;

			// The graphics and the display setting have already been prepared at this point, but
			// with no sub blocks the method returns before anything is added to the overlay.
			ImageSubBlockCollection imageSubBlocks = snapImageDocument.SubBlocks;
			if (imageSubBlocks.Count == 0)
			{
				Log.Error("AddNewSnapImage(): The passed snap image document does not contain any sub blocks.");
				return;
			}

			// Retrieve the StagePosition of the snap image which is stored in the image metadata and set it as initial position for the graphics object and multiply the TileRegionSize with the ImageSize to get the new size.
			Point snapImageStagePosition;
			// A missing stage position is reported to the user as a warning and logged; the
			// snapshot is then dropped and never appears in the overlay.
			try
			{
				snapImageStagePosition = TilesViewModelHelper.GetStagePosition(imageSubBlocks[0]);
			}
			catch (InvalidOperationException e)
			{
				Zenlelio.Micro.Diagnostics.LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, "No Stage Position Available", String.Format(CultureInfo.InvariantCulture, "The stage position could not be retrieved: {0}", e.Message)));
				Log.ErrorFormat("AddNewSnapImage(): Could not retrieve stage position: {0}", e);
				return;
			}

			TileDimension tileDimension = this.tilesViewModel.TileDimension;
			// Centres one tile on the stage position, shifted by the centre offset: position
			// (1000, 500), tile 200 x 100 and offset (10, -5) give X = 1000 + 10 - 100 = 910, Y =
			// 500 - 5 - 50 = 445, size 200 x 100.
			Rect snapImageRect = new Rect(snapImageStagePosition.X + tileDimension.CenterOffsetX - (tileDimension.Width * 0.5),
										  snapImageStagePosition.Y + tileDimension.CenterOffsetY - (tileDimension.Height * 0.5),
										  tileDimension.Width, tileDimension.Height);
			graphics.SetRectangle(snapImageRect.X, snapImageRect.Y, snapImageRect.Width, snapImageRect.Height);
			// The graphics joins the overlay only after its rectangle is set, so it is never drawn
			// at the placeholder position.
			this.tilesViewModel.Overlay.ImagesLayer.Elements.Add(graphics);

			// Snapshot notification comes before the rendering request.
			this.tilesViewModel.OnSnapImageAdded(graphics);

			// Update the graphics in the viewer.
			this.tilesViewModel.OnImageGraphicsRenderingRequested(graphics);

			// Add the image file name to delete later.
			if (!String.IsNullOrEmpty(experimentImageFileName) && !this.snapImageFilesToDelete.Contains(experimentImageFileName))
			{
				// The file is only recorded once the snapshot is actually shown; early returns
				// above leave it off the deletion list.
				this.snapImageFilesToDelete.Add(experimentImageFileName);
			}
		}

		/// <summary>
		/// Imports a preview image to the module on user request via a file dialog.
		/// </summary>
		internal void ImportPreviewImage()
		{
			// Select image file to import.
			Microsoft.Win32.OpenFileDialog userDialog = new Microsoft.Win32.OpenFileDialog();
			// The dialog is shown modal to the application's main window; cancelling it does
			// nothing.
			userDialog.Title = Localizer.Instance.GetString("TilesPreviewImagesHandler_ImportPreviewImageTitle", "Import Preview Image");
			userDialog.Filter = new CommonFileDialogFilterCollection(ImportPreviewImageFilter).ToString();
			if (userDialog.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
			{
				// Path of the chosen file, also used in every user message below.
				string imagePath = userDialog.FileName;

				// Open image document.
				ImageDocument imageDocument = new ImageDocument();
				// Any exception while opening the file becomes a localized warning in the event
				// log, with the exception details, and ends the import.
				try
				{
					imageDocument.Open(imagePath);
				}
				catch (Exception e)
				{
					string entityName = Micro.Localizer.Instance.GetStringFormat("TilesPreviewImagesHandler_ImportPreviewImageErrorMessage", "The specified image file '{0}' could not be imported. Please check whether that this is a valid image file.", imagePath);
					String exceptionDetails = TilesViewModelHelper.GenerateDetailsExceptionMessage(entityName, e);
					Zenlelio.Micro.Diagnostics.LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetString("TilesPreviewImagesHandler_ImportPreviewImageErrorTitle", "Failed to Import Preview Image"), exceptionDetails));
					return;
				}

				// The finally block closes the source document whether the checks pass, fail or
				// return early, so all data kept from it must be cloned before then.
				try
				{
					// Perform checks to see if the image is suitable to serve as preview image.
					SubsetBounds bounds = imageDocument.Bounds;
					// A file without scenes is rejected silently, with no message.
					if (bounds.SizeS == 0)
					{
						return;
					}

					// Only scenes, channels and tiles may vary; any other dimension with more than
					// one entry rejects the file with a message box.
					if (bounds.SizeB > 1 || bounds.SizeH > 1 || bounds.SizeI > 1 || bounds.SizeR > 1 || bounds.SizeT > 1 || bounds.SizeV > 1 || bounds.SizeZ > 1)
					{
						ExtendedMessageBox.Show(
							Localizer.Instance.GetStringFormat("TilesPreviewImagesHandler_ImportPreviewImageUnallowedDimensionsMessage", "The selected image '{0}' cannot be imported as preview image because it contains dimensions which are not allowed for preview image. The preview image can only have scenes, channels and multiple tiles but no time points or z-stack slices for example.", imagePath),
							Localizer.Instance.GetString("TilesPreviewImagesHandler_ImportPreviewImageNotPossibleTitle", "Import Preview Image not Possible"));
						return;
					}

					// The tile count is read through DataSourceAccessor and compared against the
					// "MaxTilesForPreviewScans" option, 1000 if unset; e.g. 1200 tiles against the
					// default is rejected.
					int tilesCount = (int)DataSourceAccessor.GetData(imageDocument, "Image.TilesCount");
					// Same option and default as the tile limit used for overview scans.
					int maxTilesForPreviewScans = Options.Instance.GetValue("MaxTilesForPreviewScans", 1000);
					if (tilesCount > maxTilesForPreviewScans)
					{
						ExtendedMessageBox.Show(
							Localizer.Instance.GetStringFormat("TilesPreviewImagesHandler_ImportPreviewImageTooManyTilesMessage", "The selected image '{0}' cannot be imported as preview image because it contains more than {1} tiles.", imagePath, maxTilesForPreviewScans),
							Localizer.Instance.GetString("TilesPreviewImagesHandler_ImportPreviewImageNotPossibleTitle", "Import Preview Image not Possible"));
						return;
					}

					// Keep original metadata for later updates.
					ImageMetadataStore originalMetadata = imageDocument.Metadata.Clone(true);

					// Create a PreviewImageContainer for every scene.
					for (int sceneIndex = bounds.StartS; sceneIndex < bounds.StartS + bounds.SizeS; ++sceneIndex)
					{
						// Get all image sub blocks belonging to the current scene index.
						ImageSubBlockCollection sceneImageSubBlocks = imageDocument.SubBlocks.GetSubset(new SubsetBounds { StartS = sceneIndex });
						// Scenes without sub blocks get no graphics and no overlay entry.
						if (sceneImageSubBlocks.Count == 0)
						{
							continue;
						}

						// Create the graphics, add it to the overlay and notify the viewer.
						TileImageGraphics graphics = this.CreateNewPreviewImageGraphics(false);
						PreviewImageContainer previewImage = new PreviewImageContainer(sceneIndex, graphics);

						// Adjust the bounds of the sub blocks
						AlignXYBoundsToZero(sceneImageSubBlocks);

						// The sub blocks are cloned under the configured memory mode, because the
						// source document is closed in the finally block.
						IList<ImageSubBlock> clonedSceneImageSubBlocks = TilesViewModelHelper.CloneSubBlocksWithCheckedMemoryMode(sceneImageSubBlocks, this.previewScanMemoryMode);
                        // Each scene gets its own document, the empty one created along with its
                        // graphics.
                        ImageDocument sceneImageDocument = previewImage.GetImageDocument();
						foreach (ImageSubBlock sceneImageSubBlock in clonedSceneImageSubBlocks)
						{
							sceneImageDocument.SubBlocks.Add(sceneImageSubBlock);
							previewImage.UpdateMinMaxStagePositions(sceneImageSubBlock);
						}

						// Every scene document receives its own clone of the metadata taken before
						// the loop, not the live metadata of the source file.
						sceneImageDocument.SetMetadata(originalMetadata.Clone(true));
						// Sub blocks are sorted by scale before the bounds are recalculated,
						// matching the finalizing step of a running scan.
						sceneImageDocument.SubBlocks.SortByScale();
						sceneImageDocument.RecalculateBounds();

						// Save the original DisplaySetting here that is currently stored in the image. Channel Colors and Visibilities are stored in graphics.
						graphics.OriginalDisplaySetting = originalMetadata.DisplaySetting.Clone();

						// The images in the tile image graphics are displayed exactly as they have been snapped originally so that the initial display setting has to be overwritten.
						if (this.imagesDisplaySetting == null)
						{
							this.imagesDisplaySetting = new DisplaySetting();
						}

						TilesViewModelHelper.AdaptDisplayChannelSettingsFromReference(this.imagesDisplaySetting, sceneImageDocument.Metadata.DisplaySetting);
						TilesViewModelHelper.AdaptChannelIndexFromImage(sceneImageDocument.Metadata.DisplaySetting, this.imagesDisplaySetting, sceneImageDocument, sceneImageDocument.SubBlocks);

						// Trigger DataChanged notification so that e.g. the LineNumbers/FramesSettings are recalculated according to newly imported data.
						sceneImageDocument.RaiseDataChanged();
						// The shared setting replaces the document's own only after DataChanged
						// has been raised, as the comment above requires.
						sceneImageDocument.Metadata.DisplaySetting = this.imagesDisplaySetting;

						sceneImageDocument.RaisePropertyChanged("DisplaySetting");

						// Added to the overlay before the rectangle is set, so it briefly keeps
						// the 1 x 1 placeholder rectangle.
						this.tilesViewModel.Overlay.ImagesLayer.Elements.Add(graphics);

						// Update the Image Graphics rectangle and particularly the width and height from the whole scene min/max bounds and size and stage position and notify the viewer.
						previewImage.UpdateImageGraphicsRectangle(this.tilesViewModel.TileDimension);
						// Rendering is requested once per scene, after the scene rectangle is
						// known.
						this.tilesViewModel.OnImageGraphicsRenderingRequested(graphics);
					}
				}
				finally
				{
					// Close the image document.
					imageDocument.Close();
				}
			}
		}

		/// <summary>
		/// Updates the scene preview image for a running preview scan, using the available image data.
		/// </summary>
		/// <param name="experimentImageDocument">The experiment image document, a constant reference must be used as a start point to the preview scan acquisition.</param>
		/// <param name="isFinished">True, if execution has been finished or aborted, false otherwise.</param>
		/// <param name="currentExperimentScene">Current scene index being displayed.</param>
		internal void UpdatePreviewScanImages(ImageDocument experimentImageDocument, bool isFinished, int currentExperimentScene)
		{
			// The same experiment document is passed on every call and grows between calls; each
			// call works from its current contents.
			ImageSubBlockCollection subBlocks = experimentImageDocument.SubBlocks;

			// This situation really happens and seems to be something that needs to be handled.
			// It can only appear if the preview scan notification does not arrive before the experiment was cleaned up.
			if (subBlocks.Count == 0)
			{
				return;
			}

			ImageMetadataStore metadata = experimentImageDocument.Metadata;
			// Scene and tile counts decide below whether a preview display setting is taken at
			// all.
			int currentSceneCount = experimentImageDocument.Bounds.SizeS;
			int currentMosaicCount = experimentImageDocument.Bounds.SizeM;

            // Only scenes that appeared since the last call get containers: with
            // lastPreviewSceneIndex -1 and 3 scenes, scenes 0, 1 and 2 are created and the index
            // becomes 2, so a later call with 4 scenes creates only scene 3.
            int sceneIndex = this.lastPreviewSceneIndex + 1;
            for (int i = sceneIndex; i < currentSceneCount; ++i)
			{
				// Running-scan containers go into the overlay at once, so each scene is visible
				// while it is still being filled.
				TileImageGraphics graphics = this.CreateNewPreviewImageGraphics(true);
				this.previewImages.Add(new PreviewImageContainer(i, graphics));
				++this.lastPreviewSceneIndex;
			}

			// Determine the display settings that are currently used.
			// The static converter functions mapping to string representations will be called here
			// during the Gui-transformation of the metadata-changed event! This affects approx
			// > 20000 calls for long running experiments and may cause a tremendeous performance impact.
			// Therefore the PreviewScanDisplaySetting is now copied only once in the very first call
			// of UpdatePreviewScanImages.
			if(this.currentPreviewScanDisplaySetting == null)
			{
				// A scan with one scene and one tile never gets a preview setting, so its
				// containers keep their own metadata while running and no selection happens until
				// the scan finishes.
				if (currentSceneCount > 1 || currentMosaicCount > 1)
				{
					this.currentPreviewScanDisplaySetting = metadata.DisplaySetting.Clone();
				}
			}

            // Already finalized containers are skipped, but the last container is still considered
            // for selection on every call.
            for (int i = 0; i < this.previewImages.Count; ++i)
			{
				PreviewImageContainer container = this.previewImages[i];
				if (!container.IsFinalized)
				{
					this.UpdatePreviewImageContainer(container, subBlocks, metadata, isFinished, currentExperimentScene);
				}
				
				// The newest scene is selected only during a multi-scene or multi-tile scan.
				if (this.currentPreviewScanDisplaySetting != null && i == this.previewImages.Count - 1)
				{
					// Select the last Preview Image.
					GraphicElementCollection selectedGraphicElements = this.tilesViewModel.Overlay.SelectedElements; 
					// The selection is replaced only when it is not already exactly this one
					// element, so repeated calls don't reset an unchanged selection.
					if (selectedGraphicElements == null || selectedGraphicElements.Count != 1 || !selectedGraphicElements.Contains(container.ImageGraphics))
					{
						GraphicElementCollection graphicElements = new GraphicElementCollection();
						graphicElements.Add(container.ImageGraphics);
						this.tilesViewModel.Overlay.SelectedElements = graphicElements;
					}
				}
			}

			// When the scan finishes or is aborted, the final display setting is established
			// before all containers are finalized, because FinalizePreviewImageContainer assigns
			// it to every document.
			if (isFinished)
			{
				// The single tile scan has been finished, so the images shall be displayed dependent from the original display setting.
				if (this.imagesDisplaySetting == null)
                {
					// If no snapshot or import has created the shared setting, it starts as a copy
					// of the running scan's setting, or as a new empty setting for a single-tile
					// scan.
					if (this.currentPreviewScanDisplaySetting != null)
					{
						this.imagesDisplaySetting = this.currentPreviewScanDisplaySetting.Clone();
					}
					else
					{
						this.imagesDisplaySetting = new DisplaySetting();
					}
				}

				// The shared setting then takes the channel settings from the experiment metadata.
				TilesViewModelHelper.AdaptDisplayChannelSettingsFromReference(this.imagesDisplaySetting, metadata.DisplaySetting);
				// Cleared before finalizing, so GetCurrentImagesDisplaySetting now returns the
				// shared setting.
				this.currentPreviewScanDisplaySetting = null;

				// Every container is finalized here, including those already finalized during the
				// scan.
				for (int i = 0; i < this.previewImages.Count; ++i)
				{
					PreviewImageContainer container = this.previewImages[i];
					// Each document gets its own clone of the experiment metadata plus the shared
					// display setting.
					this.FinalizePreviewImageContainer(container, metadata);

					// The selection is reset to null before the last image is selected, so a new
					// selection is set even if it was already selected.
					if (i == this.previewImages.Count - 1)
					{
						// Select the last Preview Image.
						this.tilesViewModel.Overlay.SelectedElements = null;
						// Builds a new selection holding only the last scene's image.
						GraphicElementCollection graphicElements = new GraphicElementCollection();
						graphicElements.Add(container.ImageGraphics);
						this.tilesViewModel.Overlay.SelectedElements = graphicElements;
					}
				}

				// The list is dropped, so a new scan needs PreparePreviewImagesUpdate before it
				// can update images again.
				this.previewImages = null;

				Log.DebugFormat("UpdatePreviewScanImages(): Finished updating preview scan images: {0} scenes, {1} sub blocks", currentSceneCount, subBlocks.Count);
			}
		}

		/// <summary>
		/// Gets the DisplaySetting that are currently used to represent the preview scan images.
		/// </summary>
		/// <returns>The display setting.</returns>
		internal DisplaySetting GetCurrentImagesDisplaySetting()
		{
			// During a multi-scene or multi-tile scan the running scan's setting wins; otherwise
			// the shared setting is returned, which is null until a snapshot, import or finished
			// scan has created it.
			if (this.currentPreviewScanDisplaySetting != null)
			{
				return this.currentPreviewScanDisplaySetting;
			}
			else
			{
				return this.imagesDisplaySetting;
			}
		}

		/// <summary>
		/// Aligns the XY Bounds of the ImageSubBlocks in the passed collection to zero.
		/// </summary>
		/// <param name="subBlocks">A reference to the ImageSubBlocks of an, possible unfinished, ImageDocument (may not be null).</param>
		private static void AlignXYBoundsToZero(ImageSubBlockCollection subBlocks)
		{
			// Collects the union of all XY bounds to find the smallest start coordinates.
			SubsetBounds previewSubBounds = new SubsetBounds();
			foreach (ImageSubBlock subBlock in subBlocks)
			{
				previewSubBounds.Union(subBlock.Bounds);
			}

			// Nothing is moved when the union already starts at (0, 0).
			if (previewSubBounds.StartX != 0 || previewSubBounds.StartY != 0)
			{
				// All sub blocks have to be moved, so that the starting point of their next scene index has the x and y 0.
				int offsetX = -previewSubBounds.StartX;
				int offsetY = -previewSubBounds.StartY;

				previewSubBounds.Clear();
				// Every block is shifted by the negated start, e.g. a union starting at (3000,
				// -200) gives an offset of (-3000, 200), so the union then starts at (0, 0) and
				// relative positions stay the same.
				SubsetBounds offset = new SubsetBounds(offsetX, offsetY, 0, 0);
				foreach (ImageSubBlock subBlock in subBlocks)
				{
					subBlock.Bounds.Offset(offset);
					previewSubBounds.Union(subBlock.Bounds);
				}
			}
		}

		/// <summary>
		/// Gets the sub block from the passed image document matching the passed sub block regarding the StartC, StartM and the pixel X-Y-size.
		/// </summary>
		/// <param name="subBlock">The SubBlock of the image document which shall be compared.</param>
		/// <param name="imageDocument">The image document containing the SubBlocks where the SubBlock shall be searched (may not be null).</param>
		/// <returns>The found sub block or null instead.</returns>
		private static ImageSubBlock GetMatchingSubBlock(ImageSubBlock subBlock, ImageDocument imageDocument)
		{
			// Linear scan returning the first match; called once per scene block, so its cost
			// grows with the number of blocks already in the preview document.
			foreach (ImageSubBlock subBlockFromDocument in imageDocument.SubBlocks)
			{
				// A match needs equal channel, equal tile index and equal pixel size, so blocks
				// that differ only in pixel size count as different blocks.
				if (subBlockFromDocument.Bounds.StartC == subBlock.Bounds.StartC &&
					subBlockFromDocument.Bounds.StartM == subBlock.Bounds.StartM &&
					subBlockFromDocument.PixelBounds.SizeX == subBlock.PixelBounds.SizeX &&
					subBlockFromDocument.PixelBounds.SizeY == subBlock.PixelBounds.SizeY)
				{
					return subBlockFromDocument;
				}
			}

			return null;
		}

		/// <summary>
		/// Creates a preview scan single tile region.
		/// </summary>
		/// <param name="singleTileRegion">The original single tile region (may not be null).</param>
		/// <param name="namePrefix">The name prefix (may not be null).</param>
		/// <returns>The new single tile region.</returns>
		private static SingleTileRegion CreatePreviewScanSingleTileRegion(SingleTileRegion singleTileRegion, string namePrefix)
		{
			// Only name, X, Y and Z are copied; every other property keeps the default of a new
			// SingleTileRegion.
			return new SingleTileRegion { Name = namePrefix + "-" + singleTileRegion.Name, X = singleTileRegion.X, Y = singleTileRegion.Y, Z = singleTileRegion.Z };
		}

        /// <summary>
        /// Creates a new preview image and graphics.
        /// </summary>
        /// <param name="addToOverlay">True if the TileImageGraphics shall be added to the overlay.</param>
        /// <returns>The TileImageGraphics.</returns>
        private TileImageGraphics CreateNewPreviewImageGraphics(bool addToOverlay)
		{
			// Each graphics owns a new, empty document that the preview containers fill later.
			ImageDocument imageDocument = new ImageDocument();

			// Create Graphics and ViewModel for the new scene.
			TileImageGraphics graphics = TilesViewModelHelper.CreateTileImageGraphics("PreviewImage", true, false);
			// The document is shown through an Image2dViewModel using the current interpolation
			// flag.
			Image2dViewModel viewModel = new Image2dViewModel();
			viewModel.Data = imageDocument;
			viewModel.IsInterpolationEnabled = this.tilesViewModel.IsInterpolationEnabled;

			graphics.Data = viewModel;
			// Placeholder 1 x 1 rectangle at the origin until UpdateImageGraphicsRectangle sets
			// the real extent from the stage positions.
			graphics.SetRectangle(0, 0, 1, 1);

			// A running scan adds the graphics at once, while import adds it only after the
			// document has been filled.
			if (addToOverlay)
			{
				this.tilesViewModel.Overlay.ImagesLayer.Elements.Add(graphics);
			}

			return graphics;
		}

		/// <summary>
		/// Updates the image document of the passed image container using the passed experiment image sub blocks.
		/// </summary>
		/// <param name="previewImage">The preview image container to update (mat not be null).</param>
		/// <param name="experimentBlocks">The image sub blocks to update the container with (may not be null).</param>
		/// <param name="originalMetadata">The original metadata of the preview image (may not be null).</param>
		/// <param name="isFinished">True, if execution has been finished or aborted, false otherwise.</param>
		/// <param name="currentExperimentScene">The current scene being generated in the experiment image document.</param>
		private void UpdatePreviewImageContainer(PreviewImageContainer previewImage, ImageSubBlockCollection experimentBlocks, ImageMetadataStore originalMetadata, bool isFinished, int currentExperimentScene)
		{
			// Blocks of this scene only; an empty result leaves the container unchanged and skips
			// finalizing on this call as well.
			ImageSubBlockCollection sceneBlocks = experimentBlocks.GetSubset(new SubsetBounds { StartS = previewImage.SceneIndex });
			if (sceneBlocks.Count == 0)
			{
				return;
			}

			// The scene blocks are realigned on every call, because a newly arrived tile with a
			// smaller X or Y moves the start of the union and so shifts all blocks.
			AlignXYBoundsToZero(sceneBlocks);

			ImageDocument imageDocument = previewImage.GetImageDocument();
			// Blocks are cloned only when the experiment has more blocks for this scene than the
			// preview has; with equal counts only the finalizing logic below runs.
			if (imageDocument.SubBlocks.Count < sceneBlocks.Count)
			{
				// Some new sub blocks are there.
				List<ImageSubBlock> clonedBlocks = new List<ImageSubBlock>();
				foreach (ImageSubBlock originalSubBlock in sceneBlocks)
				{
					// A block that already exists only takes the new start coordinates produced by
					// the realignment above; it is not cloned again.
					ImageSubBlock previewSubBlock = GetMatchingSubBlock(originalSubBlock, imageDocument);
					if (previewSubBlock != null)
					{
						if (previewSubBlock.Bounds.StartX != originalSubBlock.Bounds.StartX)
						{
							previewSubBlock.Bounds.StartX = originalSubBlock.Bounds.StartX;
						}

						if (previewSubBlock.Bounds.StartY != originalSubBlock.Bounds.StartY)
						{
							previewSubBlock.Bounds.StartY = originalSubBlock.Bounds.StartY;
						}
					}
					else
					{
						// Blocks without a match are collected so they can all be cloned in one
						// call.
						clonedBlocks.Add(originalSubBlock);
					}
				}

				// The new blocks are cloned under the configured memory mode, and each clone also
				// widens the scene's stage extent.
				IList<ImageSubBlock> blockClones = TilesViewModelHelper.CloneSubBlocksWithCheckedMemoryMode(clonedBlocks, this.previewScanMemoryMode);
				foreach (ImageSubBlock subBlockClone in blockClones)
				{
					imageDocument.SubBlocks.Add(subBlockClone);
					previewImage.UpdateMinMaxStagePositions(subBlockClone);
				}

				imageDocument.RecalculateBounds();
				// Each container gets a metadata clone and the running scan's shared setting only
				// once; without a preview setting, as in a single-tile scan, its metadata is left
				// as it is until finalizing.
				if (!previewImage.HasUpdatedDisplaySetting && this.currentPreviewScanDisplaySetting != null)
				{
					imageDocument.SetMetadata(originalMetadata.Clone(true));
					imageDocument.Metadata.DisplaySetting = this.currentPreviewScanDisplaySetting;
					imageDocument.RaisePropertyChanged("DisplaySetting");
					previewImage.HasUpdatedDisplaySetting = true;
				}

				// Notify that preview scan data has been changed; this will also update the channels which are visible
				imageDocument.RaiseDataChanged();
				// The rectangle is recomputed from the widened stage extent before rendering is
				// requested.
				previewImage.UpdateImageGraphicsRectangle(this.tilesViewModel.TileDimension);
				this.tilesViewModel.OnImageGraphicsRenderingRequested(previewImage.ImageGraphics);
			}

			bool isFinalized = false;
			// A finished or aborted scan finalizes at once; otherwise a scene behind the current
			// one is finalized on its second such call, e.g. with current scene 2, scene 0 is
			// marked on one call and finalized on the next.
			if (isFinished)
			{
				isFinalized = true;
			}
			else if (previewImage.SceneIndex < currentExperimentScene)
			{
				// Scene index is less than current experiment scene index, so this image scene shouldn't be updated any more because future subblock updates are skipped then.
				// This prevents the following problem: Sometimes the notifications for sub block updates come with a special delay, which can result in the image subblocks
				// of the next scene to arrive in the preview subblock. Regarding the preview image display it is better to wait and finalize the image with one delay in the viewer as
				// image gap.
				if (previewImage.IsMarkedForFinalize)
				{
					// Last reminder before finalizing this preview image.
					isFinalized = true;
				}
				else
				{
					// Just mark this scene for finalizing. If there are further updates before, it must not always be finalized.
					previewImage.IsMarkedForFinalize = true;
				}
			}

			// Finalizing stops further block updates for this container, since
			// UpdatePreviewScanImages skips finalized containers.
			if (isFinalized)
			{
				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat("UpdatePreviewImageContainer(): Finalizing preview image (step 1): StartS = {0}, SizeM = {1}, sub blocks = {2}.", imageDocument.Bounds.StartS, imageDocument.Bounds.SizeM, imageDocument.SubBlocks.Count);
				}

				// These calls are needed that the preview image is displayed correctly and not too big.
				imageDocument.SubBlocks.SortByScale();
				// After the blocks are sorted by scale, they are realigned to zero and the bounds
				// recalculated, so the image is sized by its own blocks only.
				AlignXYBoundsToZero(imageDocument.SubBlocks);
				imageDocument.RecalculateBounds();

				// Stores the metadata display setting passed in as the original setting of the
				// graphics.
				previewImage.ImageGraphics.OriginalDisplaySetting = originalMetadata.DisplaySetting.Clone();
				imageDocument.RaiseDataChanged();

				// Marks the container so later running-scan calls skip it.
				previewImage.IsFinalized = true;
				this.tilesViewModel.OnImageGraphicsRenderingRequested(previewImage.ImageGraphics);
			}
		}

		/// <summary>
		/// Finalizes the preview image container.
		/// </summary>
		/// <param name="previewImage">The preview image container to finalize (mat not be null).</param>
		/// <param name="originalMetadata">The original metadata of the preview image (may not be null).</param>
		private void FinalizePreviewImageContainer(PreviewImageContainer previewImage, ImageMetadataStore originalMetadata)
		{
			// Runs only after the scan ends, when the caller has made sure the shared display
			// setting exists.
			ImageDocument imageDocument = previewImage.GetImageDocument();

			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat("FinalizePreviewImageContainer(): Finalizing preview image (step 2): StartS = {0}, SizeM = {1}, sub blocks = {2}.", imageDocument.Bounds.StartS, imageDocument.Bounds.SizeM, imageDocument.SubBlocks.Count);
			}

			// Set the original metadata.
			ImageMetadataStore metadata = originalMetadata.Clone(true);
			// Each document receives its own clone of the final experiment metadata, replacing any
			// running-scan metadata.
			imageDocument.SetMetadata(metadata);

			// The document's channel indices are mapped onto the shared setting before the
			// document is switched to it.
			TilesViewModelHelper.AdaptChannelIndexFromImage(originalMetadata.DisplaySetting, this.imagesDisplaySetting, imageDocument, imageDocument.SubBlocks);

			// Like snapshots and imports, the finished overview image now refers to the shared
			// setting.
			imageDocument.Metadata.DisplaySetting = this.imagesDisplaySetting;
			imageDocument.RaisePropertyChanged("DisplaySetting");

			// Notify that preview scan data has been changed; this will also update the channels which are visible
			imageDocument.RaiseDataChanged();

			// Check if scaling was done (for debugging purpose);
			TilesViewModelHelper.CheckScalingOfPreviewImage(imageDocument, previewImage.SceneIndex);
		}

        /// <summary>
        /// Updates the preview scan memory mode from the options.
        /// </summary>
        private void UpdatePreviewScanMemoryMode()
        {
            // The option string is parsed into the enum, with
            // MemoryMappedFilesForFullScaledSubBlocks as the fallback value passed in.
            this.previewScanMemoryMode = PropertyConverter.GetEnumFromString<PreviewScanMemoryMode>(Options.Instance.GetValue("PreviewScanMemoryMode", string.Empty), PreviewScanMemoryMode.MemoryMappedFilesForFullScaledSubBlocks);
        }

		/// <summary>
		/// This private help class keeps track of a preview image for a single scene.
		/// </summary>
		private class PreviewImageContainer
		{
			/// <summary>
			/// Scene index and graphics are fixed at construction; the graphics' view model holds
			/// the document returned by GetImageDocument.
			/// </summary>
			private int sceneIndex;
			private TileImageGraphics imageGraphics;

			/// <summary>
			/// The min/max values below mean nothing until the first stage position is recorded; if
			/// none ever is, they all stay 0.
			/// </summary>
			private bool minMaxStagePositionsInitialized = false;
			private double minStageX;
			private double maxStageX;
			private double minStageY;
			private double maxStageY;

			/// <summary>
			/// Initializes a new instance of the <see cref="PreviewImageContainer"/> class.
			/// </summary>
			/// <param name="sceneIndex">The scene index this image is associated with.</param>
			/// <param name="imageGraphics">The graphics element (may not be null).</param>
			public PreviewImageContainer(int sceneIndex, TileImageGraphics imageGraphics)
			{
				// The graphics must wrap an Image2dViewModel holding an ImageDocument, as
				// CreateNewPreviewImageGraphics builds it, or GetImageDocument cannot reach the
				// document.
				this.sceneIndex = sceneIndex;
				this.imageGraphics = imageGraphics;
			}

			/// <summary>
			/// Gets the scene index associated with this instance.
			/// </summary>
			public int SceneIndex
			{
				get { return this.sceneIndex; }
			}

			/// <summary>
			/// Gets the image graphics associated with this instance.
			/// </summary>
			public TileImageGraphics ImageGraphics
			{
				get { return this.imageGraphics; }
			}

			/// <summary>
			/// Gets or sets a value indicating whether this instance shall be finalized in next update (otherwise it first has to be marked for finalize).
			/// </summary>
			public bool IsMarkedForFinalize
			{
				get;
				set;
			}

			/// <summary>
			/// Gets or sets a value indicating whether this instance is finalized.
			/// </summary>
			public bool IsFinalized
			{
				get;
				set;
			}

			/// <summary>
			/// Gets or sets a value indicating whether this instance was already being updated with the preview scan display setting.
			/// </summary>
			public bool HasUpdatedDisplaySetting
			{
				get;
				set;
			}

			/// <summary>
			/// Gets the min stage x position.
			/// </summary>
			public double MinStageX
			{
				get
				{
					return this.minStageX;
				}
			}

			/// <summary>
			/// Gets the max stage x position.
			/// </summary>
			public double MaxStageX
			{
				get
				{
					return this.maxStageX;
				}
			}

			/// <summary>
			/// Gets the min stage y position.
			/// </summary>
			public double MinStageY
			{
				get
				{
					return this.minStageY;
				}
			}

			/// <summary>
			/// Gets the max stage y position.
			/// </summary>
			public double MaxStageY
			{
				get
				{
					return this.maxStageY;
				}
			}

			/// <summary>
			/// Gets the updated image document for this preview scene.
			/// </summary>
			/// <returns>The image document.</returns>
			public ImageDocument GetImageDocument()
			{
				// Reaches the document through the graphics' view model.
				return (this.imageGraphics.Data as Image2dViewModel).Data as ImageDocument;
			}

			/// <summary>
			/// Updates the min/max stage x and y positions based on the current subblocks's bounds
			/// </summary>
			/// <param name="subBlock">The sub block with the image information (may not be null).</param>
			/// <returns>True if the stage position could be determined, false if not.</returns>
			public bool UpdateMinMaxStagePositions(ImageSubBlock subBlock)
			{
				// Each sub block contributes its stage position; if none can be read, a warning is
				// posted, the error is logged and the extent stays unchanged.
				Point imageStagePosition;
				try
				{
					imageStagePosition = TilesViewModelHelper.GetStagePosition(subBlock);
				}
				catch (InvalidOperationException e)
				{
					Zenlelio.Micro.Diagnostics.LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, "No Stage Position Available", String.Format(CultureInfo.InvariantCulture, "The stage position could not be retrieved: {0}", e.Message)));
					Log.ErrorFormat("UpdateMinMaxStagePositions(): Could not retrieve stage position: {0}", e);
					return false;
				}

				// The else-if is enough because min never exceeds max, so one value can't be both
				// below min and above max.
				if (this.minMaxStagePositionsInitialized)
				{
					if (imageStagePosition.X < this.minStageX)
					{
						this.minStageX = imageStagePosition.X;
					}
					else if (imageStagePosition.X > this.maxStageX)
					{
						this.maxStageX = imageStagePosition.X;
					}

					if (imageStagePosition.Y < this.minStageY)
					{
						this.minStageY = imageStagePosition.Y;
					}
					else if (imageStagePosition.Y > this.maxStageY)
					{
						this.maxStageY = imageStagePosition.Y;
					}
				}
				else
				{
					// The first recorded position becomes both min and max, a zero-size extent.
					this.minStageX = imageStagePosition.X;
					this.maxStageX = this.minStageX;
					this.minStageY = imageStagePosition.Y;
					this.maxStageY = this.minStageY;

					this.minMaxStagePositionsInitialized = true;
				}

				return true;
			}

			/// <summary>
			/// Updates the image rectangle from the min/max stage positions.
			/// </summary>
			/// <param name="tileDimension">The tile dimension (may not be null).</param>
			public void UpdateImageGraphicsRectangle(TileDimension tileDimension)
			{
				// Spans from half a tile before the first tile centre to half a tile after the
				// last: centres from X 1000 to 1400 with width 200 and no offset give X = 900 and
				// width = 400 + 200 = 600, i.e. 900 to 1500.
				Rect previewSceneRect = new Rect(
					this.minStageX + tileDimension.CenterOffsetX - (tileDimension.Width * 0.5),
					this.minStageY + tileDimension.CenterOffsetY - (tileDimension.Height * 0.5),
					this.maxStageX - this.minStageX + tileDimension.Width,
					this.maxStageY - this.minStageY + tileDimension.Height);

				this.ImageGraphics.SetRectangle(previewSceneRect.X, previewSceneRect.Y, previewSceneRect.Width, previewSceneRect.Height);
			}
		}
	}
}
