/*
 * Static helpers that the tile and panorama view models call to move the stage and focus, set up
 * overlay graphics, build warning texts, merge tile images into new documents and reorder list
 * items. A stage move builds a HardwareSetting with Position parameters for X, Y and, if asked,
 * focus, and then applies it to the service. Saving tiles first groups the TileImageGraphics by X
 * scaling, then merges each group into a new ImageDocument by offsetting, re-slotting and
 * channel-remapping their subblocks, and SaveAndOpenTileImages names the results and adds them to
 * the document area. Channel indices are remapped by dye name so that merged images share one
 * display setting. The process-wide MemoryManager.UseMemoryMappedFilesOnly flag is the only
 * outside state changed here; the cloning helper changes it for a while and always restores it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ViewModels;

/* ADDITIONAL USING DIRECTIVES - BEGIN */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using System.Windows.Controls;
using CyriTix.ViewModels;
using DimensionChannelMetadataCollection = Zenlelio.Micro.Metadata.DimensionChannelMetadataCollection;
using DimensionChannelMetadata = Zenlelio.Micro.Metadata.DimensionChannelMetadata;
/* ADDITIONAL USING DIRECTIVES - END */

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  /// <summary>
  /// Holds no instance state; apart from the constants, the static members are a logger and two
  /// brushes used for the overlay strokes.
  /// </summary>
  public static class TilesViewModelHelper
  {
    #region Constants

    /// <summary>
    /// Warning tolerance for the absolute stage X/Y position difference between expected and actual position.
    /// </summary>
    internal const double StagePositionTolerance = 5.0; // in micrometers

    /// <summary>
    /// Name of the live navigator
    /// </summary>
    internal const string LiveNavigatorName = "LiveNavigator";

    /// <summary>
    /// Scale threshold value above which a subblock is considered a full subblock, being downscaled but not further subsampled.
    /// </summary>
    private const double ImageSubBlockDownscaledThreshold = 0.5;

    #endregion

    #region Public Methods

    /// <summary>
    /// Moves the stage to the specified x and y position.
    /// </summary>
    /// <param name="x">The position of stage axis x in micrometers.</param>
    /// <param name="y">The position of stage axis y in micrometers.</param>
    public static void MoveStageToPosition(double x, double y)
    {
      // The z value 0 is ignored because includeZPosition is false, so no focus collection or
      // parameter is added and the focus drive is not addressed.
      MoveStageAndFocusToPosition(x, y, 0, false);
    }

    /// <summary>
    /// Moves the stage to the specified x and y position and focus to the specified z position
    /// </summary>
    /// <param name="x">The position of stage axis x in micrometers.</param>
    /// <param name="y">The position of stage axis y in micrometers.</param>
    /// <param name="z">The position of focus z in micrometers.</param>
    public static void MoveStageAndFocusToPosition(double x, double y, double z)
    {
      // Passes includeZPosition true, so z goes into the same HardwareSetting as x and y and all
      // three positions are applied in one call.
      MoveStageAndFocusToPosition(x, y, z, true);
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Builds the setting without applying it; the private MoveStageAndFocusToPosition applies it.
    /// Each collection is created before its parameter is added by the same component id, so the
    /// Position value lands in the matching axis collection. Values are passed through as given,
    /// with no range check.
    /// </summary>
    internal static HardwareSetting GetMoveStageAndFocusHardwareSetting(double x, double y, double z, bool includeZPosition)
    {
      HardwareSetting hardwareSetting = new HardwareSetting();
      // add the ParameterCollections for stage axes and focus
      hardwareSetting.Add(new ParameterCollection(ComponentIds.StageAxisX));
      hardwareSetting.Add(new ParameterCollection(ComponentIds.StageAxisY));
      if (includeZPosition)
      {
        hardwareSetting.Add(new ParameterCollection(ComponentIds.Focus));
      }

      // prepare position parameters
      Parameter positionX = new Parameter("Position", x);
      // Every axis uses the same parameter name "Position"; only the component id it is added
      // under tells them apart. Each one is activated before it is added.
      positionX.IsActivated = true;
      Parameter positionY = new Parameter("Position", y);
      positionY.IsActivated = true;
      // Stays null when focus is excluded; it is read only inside the matching includeZPosition
      // branch below.
      Parameter positionZ = null;
      if (includeZPosition)
      {
        positionZ = new Parameter("Position", z);
        positionZ.IsActivated = true;
      }

      // add position parameters to ParameterCollections
      hardwareSetting.Add(ComponentIds.StageAxisX, positionX);
      hardwareSetting.Add(ComponentIds.StageAxisY, positionY);
      if (includeZPosition)
      {
        hardwareSetting.Add(ComponentIds.Focus, positionZ);
      }

      return hardwareSetting;
    }

    /// <summary>
    /// Returns null when no TransactedExperimentViewModel is registered in the shared object
    /// namespace, so callers must check the result.
    /// </summary>
    internal static TilesViewModel GetTilesViewModelFromObjectNamespace()
    {
      TransactedExperimentViewModel transactedExperimentViewModel = GetTransactedExperimentViewModelFromObjectNamespace();
      if (transactedExperimentViewModel != null)
      {
        return transactedExperimentViewModel.TilesViewModel;
      }

      return null;
    }

    /// <summary>
    /// Same lookup as the tiles variant; null when the shared experiment view model is not
    /// available.
    /// </summary>
    internal static PanoramaViewModel GetPanoramaViewModelFromObjectNamespace()
    {
      TransactedExperimentViewModel transactedExperimentViewModel = GetTransactedExperimentViewModelFromObjectNamespace();
      if (transactedExperimentViewModel != null)
      {
        return transactedExperimentViewModel.PanoramaViewModel;
      }

      return null;
    }

    /// <summary>
    /// Configures the given graphic in place: it is named LiveNavigatorName, drawn as a rectangle
    /// with a 1.7 hairline in the frozen LiveNavigatorStroke brush, anchored upper left and redrawn
    /// whenever the viewport changes.
    /// </summary>
    internal static void InitializeLiveNavigator(ImageGraphics liveNavigator)
    {
      liveNavigator.Name = LiveNavigatorName;
      liveNavigator.IsRectangleRenderingEnabled = true;
      liveNavigator.Stroke = LiveNavigatorStroke;
      liveNavigator.StrokeThickness = 0; // show only hair lines
      liveNavigator.HairlineThickness = 1.7;
      liveNavigator.IsRenderingOnViewportChangeEnabled = true;
      liveNavigator.PictureAlignment = PictureAlignment.UpperLeft;
    }

    /// <summary>
    /// Returns a new graphic with a thinner 0.5 hairline in white; the caller decides whether its
    /// rectangle is drawn and whether selection changes its opacity.
    /// </summary>
    internal static TileImageGraphics CreateTileImageGraphics(string name, bool isRectangleRenderingEnabled, bool isSelectionOpacityEnabled)
    {
      TileImageGraphics tileImageGraphics = new TileImageGraphics();
      tileImageGraphics.Name = name;
      tileImageGraphics.Stroke = SnapImageStroke;
      tileImageGraphics.StrokeThickness = 0; // show only hair lines
      tileImageGraphics.HairlineThickness = 0.5;
      tileImageGraphics.PictureAlignment = PictureAlignment.UpperLeft;
      tileImageGraphics.IsRectangleRenderingEnabled = isRectangleRenderingEnabled;
      tileImageGraphics.IsRenderingOnViewportChangeEnabled = true;
      tileImageGraphics.IsSelectionOpacityEnabled = isSelectionOpacityEnabled;

      return tileImageGraphics;
    }

    /// <summary>
    /// Turns a floating rectangle into integer bounds: the origin is floored and the absolute size
    /// is rounded up. E.g. X 10.7, Y -3.2, Width 20.2, Height 5 gives start (10, -4) and size 21 x
    /// 5. RaiseDataChanged then notifies listeners of the new bounds.
    /// </summary>
    internal static void SetImageDocumentBounds(ImageDocument document, Rect bounds)
    {
      document.ChangeBounds(new SubsetBounds((int)Math.Floor(bounds.X), (int)Math.Floor(bounds.Y), (int)Math.Ceiling(Math.Abs(bounds.Width)), (int)Math.Ceiling(Math.Abs(bounds.Height))));
      document.RaiseDataChanged();
    }

    /// <summary>
    /// Replaces the document's scaling with 1 micrometer per pixel on X and Y; only the display
    /// unit varies. A current objective with magnification 10 or less (e.g. 10x or 5x) selects mm,
    /// while 20x, a null changer or a current item that is not an ObjectiveConfiguration keep um.
    /// </summary>
    internal static void UpdateImageDocumentScalingFromObjective(ImageDocument document, ObjectiveChanger objectiveChanger)
    {
      // Use default units always um, only if objective magnification is 10x or less and hence range in mm expected use mm.
      DistanceUnitItem scalingX = DistanceUnitItem.FromMicrometers(1.0);
      DistanceUnitItem scalingY = DistanceUnitItem.FromMicrometers(1.0);
      string usedDistanceUnit = "um";

      // A null changer, or a current item of another type, leaves objective null, so the unit
      // stays um.
      ObjectiveConfiguration objective = objectiveChanger != null ? objectiveChanger.CurrentChangerItem as ObjectiveConfiguration : null;
      if (objective != null && (objective.Magnification <= 10.0))
      {
        usedDistanceUnit = "mm";
      }

      scalingX.DefaultUnitFormat = usedDistanceUnit;
      scalingY.DefaultUnitFormat = usedDistanceUnit;

      Scaling scaling = new Scaling();
      scaling[ImageDimension.X] = scalingX;
      scaling[ImageDimension.Y] = scalingY;
      // A newly created Scaling holding only X and Y is assigned, so the document's previous
      // Scaling object is replaced as a whole.
      document.Metadata.Scaling = scaling;

      document.RaiseDataChanged();
    }

    /// <summary>
    /// Determines whether the imaging device dimensions are empty.
    /// </summary>
    /// <param name="imagingDevice">The imaging device.</param>
    /// <returns>True, if <see cref="ImagingDevice.ScaledImageRectangle"/> width or height is empty, false otherwise.</returns>
    internal static bool IsEmptyCameraFrame(Zenlelio.Micro.Devices.ImagingDevice imagingDevice)
    {
      // DoubleUtility.IsZero is used instead of an exact comparison, so a width or height that is
      // zero by that utility's test counts as an empty frame.
      Rect imageRectangle = imagingDevice.ScaledImageRectangle;
      return (DoubleUtility.IsZero(imageRectangle.Width) || DoubleUtility.IsZero(imagingDevice.ScaledImageRectangle.Height));
    }

    /// <summary>
    /// Returns a (warning, detail) pair of localized texts, both empty when neither flag is set. A
    /// camera problem takes precedence over an empty tile dimension. With an empty tile dimension
    /// and a null acquisitionBlock, channels are assumed to be activated, so the empty-frame-size
    /// texts are chosen.
    /// </summary>
    internal static Tuple<string, string> GetInvalidSettingsWarnings(bool isEmptyTileDimension, bool hasInvalidCamera, AcquisitionBlock acquisitionBlock)
    {
      string warning = string.Empty;
      string detail = string.Empty;
      if (hasInvalidCamera)
      {
        warning = Localizer.Instance.GetString("TilesViewModelHelper_WarningInvalidCamera", "Unmounted or broken camera");
        detail = Localizer.Instance.GetString("TilesViewModelHelper_DetailsInvalidCamera", "At least one of the used cameras is either broken, not mounted or configured correctly in the microscope light path.\nPlease check that the camera is working and configured correctly in the MTB Configuration.\nAlso check that the right camera model is specified.");
      }
      else if (isEmptyTileDimension)
      {
        // If the plane setup does not contain any single, activated track, there can be no activated channels.
        bool hasActivatedChannels = true;
        if (acquisitionBlock != null)
        {
          // Only a false result from LmTilesHelper selects the no-channels texts; otherwise the
          // cause is reported as an empty scaled frame size.
          hasActivatedChannels = LmTilesHelper.HasActivatedChannels(acquisitionBlock);
        }

        if (!hasActivatedChannels)
        {
          warning = Localizer.Instance.GetString("TilesViewModelHelper_WarningNoChannels", "No channels activated");
          detail = Localizer.Instance.GetString("TilesViewModelHelper_DetailsNoChannels", "There are no channels availabe or activated.\nPlease use the channels tool to add or activate one or more channels.\nAlso, the Smart Setup can be used to automatically configure the channels.");
        }
        else
        {
          warning = Localizer.Instance.GetString("TilesViewModelHelper_WarningEmptyFrameSize", "The scaled camera frame size is empty");
          detail = Localizer.Instance.GetString("TilesViewModelHelper_DetailsEmptyFrameSize", "The scaled frame size of the channel camera(s) is empty or not available. This may have one of the following reasons:\n- The camera is not mounted or configured correctly in the microscope light path (see MTB Configuration)\n- One of the magnifying devices, e.g. the objective, is not mounted or configured correctly\n- The camera acquisition ROI or its pixel size is empty");
        }
      }
      return new Tuple<string, string>(warning, detail);
    }

    /// <summary>
    /// Returns the document that currently shows live or continuous data, or null when the
    /// requested mode is not running. In live mode the live camera must be a Camera, otherwise
    /// InvalidOperationException is thrown. In continuous mode the first experiment document is
    /// returned only if at least one exists.
    /// </summary>
    internal static CyriTix.ImageDocument GetLiveOrContinuousDocument(LiveMode liveMode, TransactedExperimentViewModel transactedExperimentViewModel)
    {
      switch (liveMode)
      {
        case LiveMode.AcquisitionLive:
          if (transactedExperimentViewModel.IsLiveRunning)
          {
            var camera = transactedExperimentViewModel.LiveCamera as Zenlelio.Micro.Devices.Cameras.Camera;
            if (camera == null)
            {
              throw new InvalidOperationException("Could not retrieve the current live camera from the TransactedExperimentViewModel.");
            }

            return camera.LiveImageDocument;
          }
          break;
        case LiveMode.AcquisitionContinuous:
          if (transactedExperimentViewModel.IsContinuousRunning && transactedExperimentViewModel.ExperimentImageDocuments.Count > 0)
          {
            return transactedExperimentViewModel.ExperimentImageDocuments[0];
          }
          break;
      }

      return null;
    }

    /// <summary>
    /// Opens metadata access before reading. A NaN in either coordinate counts as a missing value
    /// and throws InvalidOperationException instead of returning a partial point.
    /// </summary>
    internal static Point GetStagePosition(ImageSubBlock subBlock)
    {
      subBlock.BeginImageMetadataAccess();
      double stageXPosition = subBlock.Metadata.StageXPosition;
      double stageYPosition = subBlock.Metadata.StageYPosition;
      if (double.IsNaN(stageXPosition) || double.IsNaN(stageYPosition))
      {
        throw new InvalidOperationException("The StageXPosition and/or StageYPosition parameter is not available in the acquisition metadata.");
      }

      return new Point(stageXPosition, stageYPosition);
    }

    /// <summary>
    /// Adapts the channel settings of the display setting to adapt from the reference display setting in the specified image such that the same channels are available for both display settings.
    /// Channels which are not available for the display setting with channels to adapt are added with the channels from the reference display setting.
    /// </summary>
    /// <param name="displaySettingToAdapt">The display setting with the channels to adapt.</param>
    /// <param name="referenceDisplaySetting">The reference display setting.</param>
    internal static void AdaptDisplayChannelSettingsFromReference(DisplaySetting displaySettingToAdapt, DisplaySetting referenceDisplaySetting)
    {
      // Matching is by dye name, ignoring case, through GetChannelIndexWithDyeName. Existing
      // channels are left as they are and missing ones are appended as clones in reference order.
      // E.g. target [DAPI] with reference [dapi, GFP] appends only a clone of GFP.
      foreach (ChannelSetting referenceChannelSetting in referenceDisplaySetting.Channels)
      {
        bool isChannelAvailable = GetChannelIndexWithDyeName(displaySettingToAdapt, referenceChannelSetting.DyeName) >= 0;
        if (!isChannelAvailable)
        {
          displaySettingToAdapt.Channels.Add(referenceChannelSetting.Clone());
        }
      }
    }

    /// <summary>
    /// Rewrites each subblock's StartC from its position in sourceDisplaySetting to the index of
    /// the same dye in targetDisplaySetting. Skipped when both settings have at most one channel,
    /// and the bounds are recalculated only if at least one subblock actually changed.
    /// </summary>
    internal static void AdaptChannelIndexFromImage(DisplaySetting sourceDisplaySetting, DisplaySetting targetDisplaySetting, ImageDocument imageToUpdate, IList<ImageSubBlock> subBlocksToUpdate)
    {
      bool hasSubBlocksToUpdate = false;
      if (targetDisplaySetting.Channels.Count > 1 || sourceDisplaySetting.Channels.Count > 1)
      {
        // only update if more than one channel is displayed
        foreach (ImageSubBlock subBlock in subBlocksToUpdate)
        {
          // The call both tests and changes the subblock, so every subblock is visited even after
          // the first change. E.g. StartC 1 naming GFP in the source becomes 0 when GFP is first
          // in the target.
          if (SynchronizeChannelIndexWithDisplaySetting(subBlock, sourceDisplaySetting, targetDisplaySetting))
          {
            hasSubBlocksToUpdate = true;
          }
        }
      }

      if (hasSubBlocksToUpdate)
      {
        // Display scale in the image graphics is controlled by the changing image bounds.
        imageToUpdate.RecalculateBounds();
      }
    }

    /// <summary>
    /// Counts activated channels only inside activated tracks; a null block or a missing
    /// MultiTrackSetup gives 0. E.g. track A activated with 2 of 3 channels activated, and track B
    /// deactivated with 1 activated channel, gives 2.
    /// </summary>
    internal static int GetActivatedChannelsCount(AcquisitionBlock acquisitionBlock)
    {
      int channelsCount = 0;
      if (acquisitionBlock == null)
      {
        return channelsCount;
      }

      // Count the activated channels of all activated tracks.
      MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
      if (multiTrackSetup != null)
      {
        foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)
        {
          if (trackSetup.IsActivated)
          {
            foreach (ChannelSetup channelSetup in trackSetup.Channels)
            {
              if (channelSetup.IsActivated)
              {
                ++channelsCount;
              }
            }
          }
        }
      }

      return channelsCount;
    }

    /// <summary>
    /// Every merged document is added to the document area. A single result takes the new indexed
    /// name as is; with several results, "-", counterPrefix and a counter starting at 1 are
    /// appended. E.g. base name B, prefix "S" and three results give B-S1, B-S2 and B-S3. A null or
    /// empty result adds nothing.
    /// </summary>
    internal static void SaveAndOpenTileImages(GraphicElementCollection imageGraphicsCollection, string counterPrefix)
    {
      IList<ImageDocument> imageDocuments = SaveTileImages(imageGraphicsCollection);
      if (imageDocuments != null && imageDocuments.Count > 0)
      {
        // The name is created once per call, so all documents from the same call share that base.
        string imageDocumentName = ApplicationInfo.Instance.IndexedNames["Image"].CreateNewName(string.Empty, string.Empty);
        int imageCounter = 0;
        foreach (ImageDocument imageDocument in imageDocuments)
        {
          imageCounter++;
          imageDocument.Name = imageDocuments.Count == 1 ? imageDocumentName : imageDocumentName + "-" + counterPrefix + imageCounter;
          DocumentContainerArea.Instance.Add(imageDocument);
        }
      }
    }

    /// <summary>
    /// Groups the tile graphics by X scaling, counting values within 0.0001 as equal, and merges
    /// each group into one document. Returns null for an empty collection and otherwise a list that
    /// may be empty. Elements that are not TileImageGraphics are skipped, and so are images whose X
    /// or Y scaling is not a distance unit; GetXYScaling reports those.
    /// </summary>
    internal static IList<ImageDocument> SaveTileImages(GraphicElementCollection imageGraphicsCollection)
    {
      if (imageGraphicsCollection.Count == 0)
      {
        return null;
      }

      // Collect the images with the same Z and T, Z or T position. Their metadata has to be checked for panorama images only.
      Dictionary<double, List<TileImageGraphics>> imagesDictionary = new Dictionary<double, List<TileImageGraphics>>();
      foreach (GraphicElement graphicElement in imageGraphicsCollection)
      {
        TileImageGraphics tileImageGraphics = graphicElement as TileImageGraphics;
        if (tileImageGraphics != null)
        {
          // Precondition: the graphic's Data must be an ImageViewModel whose Data is an
          // ImageDocument, otherwise the member access fails with a NullReferenceException.
          ImageDocument imageDocument = (tileImageGraphics.Data as ImageViewModel).Data as ImageDocument;
          Tuple<double, double> xyScaling = GetXYScaling(imageDocument.Metadata.Scaling, tileImageGraphics.Name, "SaveTileImages()");
          if (xyScaling != null)
          {
            double scalingX = xyScaling.Item1;
            bool addImageGraphicsToExistingList = false;
            foreach (KeyValuePair<double, List<TileImageGraphics>> tileImageGraphicsList in imagesDictionary)
            {
              // A linear search with a tolerance is used instead of a keyed lookup, because exact
              // double keys would split nearly equal scalings. The key is the first value seen for
              // the group: with key 0.6450, 0.64505 joins it, while 0.6452 starts a new group.
              if (Math.Abs(scalingX - tileImageGraphicsList.Key) < 0.0001)
              {
                addImageGraphicsToExistingList = true;
                tileImageGraphicsList.Value.Add(tileImageGraphics);
                break;
              }
            }

            if (!addImageGraphicsToExistingList)
            {
              List<TileImageGraphics> tileImageGraphicsList = new List<TileImageGraphics>();
              tileImageGraphicsList.Add(tileImageGraphics);
              imagesDictionary.Add(scalingX, tileImageGraphicsList);
            }
          }
        }
      }

      // Go through the list with the image graphics collections and save them.
      // All images of a list are either images for the same Z & T or Z or T position. This is checked for panorama preview images only.
      List<ImageDocument> imageDocumentsList = new List<ImageDocument>();
      // Each group yields at most one document; a group whose merge returns null gets no entry.
      foreach (KeyValuePair<double, List<TileImageGraphics>> tileImageGraphicsList in imagesDictionary)
      {
        ImageDocument savedImageDocument = SaveTileImageGraphics(tileImageGraphicsList.Value);
        if (savedImageDocument != null)
        {
          imageDocumentsList.Add(savedImageDocument);
        }
      }

      return imageDocumentsList;
    }

    /// <summary>
    /// Only an explicit Yes returns true; any other result of the Yes/No box counts as no.
    /// </summary>
    internal static bool AskToHideInfoTitle()
    {
      StringBuilder caption = new StringBuilder(Localizer.Instance.GetString("TilesViewModelHelper_HideInfoTitleQuestion", "Are you sure you want to hide the information title?"));
      caption.AppendLine();
      caption.AppendLine();
      caption.AppendLine(Localizer.Instance.GetString("TilesViewModelHelper_HideInfoTitleMessage", "The information title can be reactivated in the acquisition options at any time."));
      MessageBoxResult res = ExtendedMessageBox.Show(caption.ToString(), Localizer.Instance.GetString("TilesViewModelHelper_HideInfoTitleMessageTitle", "Hide Information Title"), MessageBoxButton.YesNo);
      return (res == MessageBoxResult.Yes);
    }

    /// <summary>
    /// Unifies the metadata of the specified container document with the one of the specified current document.
    /// </summary>
    /// <param name="containerDocument">The container document.</param>
    /// <param name="currentDocument">The current document.</param>
    internal static void UpdateMetadata(ImageDocument containerDocument, ImageDocument currentDocument)
    {
      // Copies the pixel type and component bit count of the current document into the container's
      // image information and into every channel entry, so all of them agree. Does nothing if
      // either document is null, and leaves all other metadata untouched.
      if (containerDocument == null || currentDocument == null)
      {
        return;
      }

      var currentInformation = currentDocument.Metadata.Information.Image;
      PixelType currentPixelType = currentInformation.PixelType;
      int currentComponentBitCount = currentInformation.ComponentBitCount;
      containerDocument.Metadata.Information.Image.PixelType = currentPixelType;
      containerDocument.Metadata.Information.Image.ComponentBitCount = currentComponentBitCount;
      if (containerDocument.Metadata.Information.Image.Dimensions.HasChannels)
      {
        DimensionChannelMetadataCollection channels = containerDocument.Metadata.Information.Image.Dimensions.Channels;
        foreach (DimensionChannelMetadata channel in channels)
        {
          channel.PixelType = currentPixelType;
          channel.ComponentBitCount = currentComponentBitCount;
        }
      }
    }

    /// <summary>
    /// The first file that fails to delete ends the loop, so the files after it are not tried. The
    /// failure goes to the local event log and the logger. The list is cleared in every case, even
    /// after a failure.
    /// </summary>
    internal static void DeleteExperimentImageFiles(IList<string> imageFilesToDelete)
    {
      if (imageFilesToDelete != null)
      {
        try
        {
          foreach (string imageFile in imageFilesToDelete)
          {
            File.Delete(imageFile);
          }
        }
        catch (Exception ex)
        {
          LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, "Could not Delete Temporary Experiment Files", string.Format(CultureInfo.InvariantCulture, "The temporary experiment files could not be deleted: {0}", ex.Message)));
          Log.ErrorFormat("DeleteExperimentImageFiles(): The temporary experiment files could not be deleted: {0}", ex);
        }

        imageFilesToDelete.Clear();
      }
    }

    /// <summary>
    /// Only logs a warning with the scene index when the X or Y scaling is not a DistanceUnitItem;
    /// it neither throws nor changes the document.
    /// </summary>
    internal static void CheckScalingOfPreviewImage(ImageDocument imageDocument, int sceneIndex)
    {
      DistanceUnitItem scalingX = imageDocument.Metadata.Scaling[ImageDimension.X] as DistanceUnitItem;
      DistanceUnitItem scalingY = imageDocument.Metadata.Scaling[ImageDimension.Y] as DistanceUnitItem;
      if (scalingX == null || scalingY == null)
      {
        string errortext = string.Format(CultureInfo.InvariantCulture, "CheckScalingOfPreviewImage(): The preview scan image does not contain a valid scaling. Scene index = '{0}' ScalingX = '{1}', ScalingY = '{2}'", sceneIndex, scalingX, scalingY);
        Log.Warn(errortext);
      }
    }

    /// <summary>
    /// Clears (resets) the flag for the specified experiment mode for the specified shape.
    /// </summary>
    /// <param name="shape">The shape where the specified experiment mode should be reset.</param>
    /// <param name="mode">The experiment mode that should be reset.</param>
    internal static void ClearExperimentModeFlag(SampleHolderShape shape, SampleHolderShapeExperimentModes mode)
    {
      // Clears just the given bits and keeps every other flag. E.g. modes 0b0110 with mode 0b0010
      // leaves 0b0100; clearing a flag that is not set changes nothing.
      shape.ExperimentModes &= ~(mode);
    }

    /// <summary>
    /// Returns new subblocks built by InitializeFrom with metadata, custom metadata and bound
    /// extension. The memory mode decides the global flag while each clone is made:
    /// MemoryMappedFilesForAllSubBlocks turns it on for the whole loop,
    /// MemoryMappedFilesForFullScaledSubBlocks turns it on per subblock only when its Scale is
    /// above ImageSubBlockDownscaledThreshold, and any other mode leaves the flag as it was.
    /// </summary>
    internal static IList<ImageSubBlock> CloneSubBlocksWithCheckedMemoryMode(IList<ImageSubBlock> subBlocks, PreviewScanMemoryMode memoryMode)
    {
      IList<ImageSubBlock> clonedSubBlocks = new List<ImageSubBlock>();

      // Remember memory mapped file mode.
      bool rememberMemoryMode = MemoryManager.UseMemoryMappedFilesOnly;
      // The value read before any change is restored in finally, so an exception during cloning
      // cannot leave the process-wide flag altered.
      try
      {
        if (memoryMode == PreviewScanMemoryMode.MemoryMappedFilesForAllSubBlocks)
        {
          // Use memory mapped files for all subblocks
          MemoryManager.UseMemoryMappedFilesOnly = true;
        }

        // Clone subblocks and use memory mapped files for tile images with scale larger than 0.5 only.
        foreach (ImageSubBlock subBlock in subBlocks)
        {
          // Clone subblock without PixelBlock.
          ImageSubBlock clonedSubBlock = new ImageSubBlock();
          // Scale is compared strictly: subblocks at 1.0 or 0.75 turn the flag on, while 0.5 or
          // 0.25 leave it at its previous value.
          if (memoryMode == PreviewScanMemoryMode.MemoryMappedFilesForFullScaledSubBlocks)
          {
            // Saved and restored for each subblock, so one large subblock does not keep the flag
            // on for the smaller subblocks that follow.
            bool originalMemoryMode = MemoryManager.UseMemoryMappedFilesOnly;
            try
            {
              if (subBlock.Scale > ImageSubBlockDownscaledThreshold)
              {
                // Use memory mapped file for larger images only.
                MemoryManager.UseMemoryMappedFilesOnly = true;
              }

              clonedSubBlock.InitializeFrom(subBlock, ImageSubBlockInitializeModes.Metadata | ImageSubBlockInitializeModes.Bounds);
            }
            finally
            {
              MemoryManager.UseMemoryMappedFilesOnly = originalMemoryMode;
            }
          }
          else
          {
            clonedSubBlock.InitializeFrom(subBlock, ImageSubBlockInitializeModes.Metadata | ImageSubBlockInitializeModes.Bounds);
          }

          clonedSubBlocks.Add(clonedSubBlock);
        }
      }
      finally
      {
        // Reset memory mapped mode to default.
        MemoryManager.UseMemoryMappedFilesOnly = rememberMemoryMode;
      }

      return clonedSubBlocks;
    }

    /// <summary>
    /// Moves each selected item one place down, except items already packed at the bottom. Returns
    /// early for a null or empty subset, or when the subset has as many items as the collection.
    /// Subset items not found in allItems are dropped by GetSortedIndicesList.
    /// </summary>
    internal static void MoveDownSubsetOfItems<T>(IList subsetItems, ObservableCollection<T> allItems)
    {
      if (subsetItems == null || subsetItems.Count == 0 || subsetItems.Count == allItems.Count)
      {
        return;
      }

      // Get indices of focus position items that should be moved from all collection items sorted in ascending order.
      IList<int> indices = GetSortedIndicesList(subsetItems, allItems);
      if (indices.Count > 0)
      {
        // Get indices lists with in consecutively ascending order that build compact subsets so that
        // we do not move down an item that is already at the bottom where it is compacted to the corresponding subset.
        // Note: collection items that are compacted still can be at arbitrary positions inside another subset.
        List<int> indicesNotToMove = new List<int>();
        // Detects the block of selected items packed at the bottom by walking from the back. E.g.
        // 6 items with indices [2, 4, 5] give lastIndex 3: 5 equals 3+2 and 4 equals 3+1, so both
        // stay, while 2 differs and stops the scan; only index 2 moves to 3.
        int lastIndex = allItems.Count - indices.Count; // initial last index should be less than the last possible compacted index in the collection of all items
        for (int i = indices.Count - 1; i >= 0; i--)
        {
          if (indices[i] != lastIndex + i)
          {
            break;
          }

          indicesNotToMove.Add(i);
        }

        if (indices.Count > indicesNotToMove.Count)
        {
          // We have items to move, restore order from back to the point from which we cannot move them.
          for (int i = indices.Count - 1; i >= 0; i--)
          {
            // Working from the back keeps the indices valid: with selected items at 2 and 3, item
            // 3 moves to 4 first and then item 2 to 3; the other order would push item 3 back up.
            if (!indicesNotToMove.Contains(i))
            {
              int oldIndex = indices[i];
              allItems.Move(oldIndex, oldIndex + 1);
            }
          }
        }
      }
    }

    /// <summary>
    /// Mirror of MoveDownSubsetOfItems: each selected item moves one place up unless it belongs to
    /// the block already packed at the top, with the same early returns.
    /// </summary>
    internal static void MoveUpSubsetOfItems<T>(IList subsetItems, ObservableCollection<T> allItems)
    {
      if (subsetItems == null || subsetItems.Count == 0 || subsetItems.Count == allItems.Count)
      {
        return;
      }

      // Get indices of focus position items that should be moved from all collection items sorted in ascending order.
      IList<int> indices = GetSortedIndicesList(subsetItems, allItems);
      if (indices.Count > 0)
      {
        // Get indices lists with in consecutively ascending order that build compact subsets so that
        // we do not move up an item that is already at the top where it is compacted to the corresponding subset.
        // Note: collection items that are compacted still can be at arbitrary positions inside another subset.
        List<int> indicesNotToMove = new List<int>();
        // Detects the block packed at the top, meaning index i equals i. E.g. indices [0, 1, 3]
        // keep 0 and 1, and only 3 moves to 2.
        for (int i = 0; i < indices.Count; i++)
        {
          if (indices[i] != i)
          {
            break;
          }

          indicesNotToMove.Add(i);
        }

        if (indices.Count > indicesNotToMove.Count)
        {
          // We have items to move, restore order from front to the point from which we cannot move them.
          for (int i = 0; i < indices.Count; i++)
          {
            // Working from the front keeps the indices valid: with selected items at 2 and 3, item
            // 2 moves to 1 first and then item 3 to 2.
            if (!indicesNotToMove.Contains(i))
            {
              int oldIndex = indices[i];
              allItems.Move(oldIndex, oldIndex - 1);
            }
          }
        }
      }
    }

    /// <summary>
    /// Result: the base message, a blank line, the localized "Details:" label and then only the
    /// exception's Message, without stack trace or inner exceptions.
    /// </summary>
    internal static string GenerateDetailsExceptionMessage(string baseMessage, Exception exception)
    {
      StringBuilder messageText = new StringBuilder(baseMessage);
      messageText.AppendLine();
      messageText.AppendLine();
      messageText.AppendLine(Localizer.Instance.GetString("TilesViewModel_ErrorMessageDetails", "Details:"));
      messageText.Append(exception.Message);

      return messageText.ToString();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Looks up the "TransactedExperimentViewModel" key in the shared object namespace. Returns
    /// null when the entry is not an ObjectDataProvider or its Data is of another type.
    /// </summary>
    private static TransactedExperimentViewModel GetTransactedExperimentViewModelFromObjectNamespace()
    {
      ObjectDataProvider transactedExperimentObjectDataProvider = ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"] as ObjectDataProvider;
      if (transactedExperimentObjectDataProvider != null)
      {
        return transactedExperimentObjectDataProvider.Data as TransactedExperimentViewModel;
      }

      return null;
    }

    /// <summary>
    /// Gets the channel index which is assigned with a channel with specified dye name in the specified display setting or -1 if no channel with this dye name exists.
    /// </summary>
    /// <param name="displaySetting">The display setting that contains the number of channels.</param>
    /// <param name="dyeName">The dye name for which the display setting index is determined.</param>
    /// <returns>The channel index which is assigned with a channel with specified dye name in the specified display setting or -1 if no channel with this dye name exists.</returns>
    private static int GetChannelIndexWithDyeName(DisplaySetting displaySetting, string dyeName)
    {
      // The first match wins, so duplicate dye names resolve to the lowest index.
      for (int index = 0; index < displaySetting.Channels.Count; index++)
      {
        if (displaySetting.Channels[index].DyeName.Equals(dyeName, StringComparison.OrdinalIgnoreCase))
        {
          return index;
        }
      }

      return -1;
    }

    /// <summary>
    /// Uses the subblock's StartC as an index into the source channels to find its dye, then sets
    /// StartC to that dye's index in the target. Returns true only when it changes something; a dye
    /// missing from the target leaves StartC as it is. E.g. source [DAPI, GFP], target [GFP, DAPI,
    /// Cy5] and StartC 1 give GFP, so StartC becomes 0. StartC must be a valid source index.
    /// </summary>
    private static bool SynchronizeChannelIndexWithDisplaySetting(ImageSubBlock subBlock, DisplaySetting sourceDisplaySetting, DisplaySetting targetDisplaySetting)
    {
      bool hasChanged = false;

      // Get the dye name of the current channel.
      string channelDyeName = sourceDisplaySetting.Channels[subBlock.Bounds.StartC].DyeName;

      // Get the channel index which is assigned with this dye name in the current document.
      int actualChannelIndex = GetChannelIndexWithDyeName(targetDisplaySetting, channelDyeName);
      if (actualChannelIndex >= 0 && actualChannelIndex != subBlock.Bounds.StartC)
      {
        subBlock.Bounds.StartC = actualChannelIndex;
        hasChanged = true;
      }

      return hasChanged;
    }

    /// <summary>
    /// Saves the selected snap or preview scan images, while the saved image will have the maximum channel count of all images.
    /// </summary>
    /// <param name="imageGraphicsCollection">The collection of the image graphics in the canvas.</param>
    private static CyriTix.ImageDocument SaveTileImageGraphics(IList<TileImageGraphics> imageGraphicsCollection)
    {
      // Works in two passes. The first takes the scaling from the first graphic, keeps the
      // document with the most channels as a template, builds a combined display setting and notes
      // whether images with several Z planes and single-plane images occur. The second pass
      // offsets, re-slots and channel-remaps every subblock into the new document.
      if (imageGraphicsCollection.Count == 0)
      {
        return null;
      }

      ImageDocument imageDocumentWithHighestChannelCount = null;
      int maximumTrackChannelCount = 0;
      DisplaySetting resultingDisplaySetting = new DisplaySetting();
      Scaling resultingScaling = null;
      bool hasZPlanes = false;
      bool hasMultiTimePoints = false;
      foreach (TileImageGraphics tileImageGraphics in imageGraphicsCollection)
      {
        ImageDocument currentDocument = (tileImageGraphics.Data as ImageViewModel).Data as ImageDocument;
        if (resultingScaling == null)
        {
          resultingScaling = currentDocument.Metadata.Scaling.Clone();
        }

        // The comparison is strict, so ties keep the earlier document. A document with SizeC 0
        // never qualifies, which is how the null check below can be reached.
        if (currentDocument.Bounds.SizeC > maximumTrackChannelCount)
        {
          imageDocumentWithHighestChannelCount = currentDocument;
          maximumTrackChannelCount = currentDocument.Bounds.SizeC;
        }

        AdaptDisplayChannelSettingsFromReference(resultingDisplaySetting, tileImageGraphics.OriginalDisplaySetting);

        // Each image counts either as Z data (SizeM above 1) or as one time point, so a mix of
        // both sets both flags.
        if (currentDocument.Bounds.SizeM > 1)
        {
          hasZPlanes = true;
        }
        else
        {
          hasMultiTimePoints = true;
        }
      }

      if (imageDocumentWithHighestChannelCount == null)
      {
        Log.Error("SaveTileImageGraphics(): Could not determine the image with the highest channel count.");
        return null;
      }

      ImageDocument resultingImageDocument = new ImageDocument();
      // The template provides metadata and document information; its scaling is then replaced by
      // the one taken from the first graphic.
      resultingImageDocument.InitializeFrom(imageDocumentWithHighestChannelCount, ImageInitializeModes.Metadata | ImageInitializeModes.MetadataNodes | ImageInitializeModes.Bounds);
      resultingImageDocument.Metadata.Scaling = resultingScaling;

      Tuple<double, double> xyScaling = GetXYScaling(resultingImageDocument.Metadata.Scaling, null, "SaveTileImageGraphics()");
      if (xyScaling == null)
      {
        return null;
      }

      double scalingX = xyScaling.Item1;
      double scalingY = xyScaling.Item2;
      int startM = 0;
      // Slot layout: with Z and single-plane images mixed, single-plane images share S 0 and Z
      // images start at S 1. E.g. A (Z), B (single), C (Z) give A at S 1, B at S 0 and M 0, and C
      // at S 2. With only Z images, S runs 0, 1, 2; with only single-plane images, M runs 0, 1, 2.
      int startZ = (hasZPlanes && hasMultiTimePoints) ? 1 : 0;

      foreach (TileImageGraphics tileImageGraphics in imageGraphicsCollection)
      {
        ImageDocument image = (tileImageGraphics.Data as ImageViewModel).Data as ImageDocument;
        ImageSubBlockCollection subBlocks = image.SubBlocks;

        bool synchronizeChannelIndex = resultingDisplaySetting.Channels.Count > 1 || image.Metadata.DisplaySetting.Channels.Count > 1;
        bool hasZData = image.Bounds.SizeM > 1;

        foreach (ImageSubBlock subBlock in subBlocks)
        {
          // The graphic's Left and Top are divided by the micrometers-per-pixel scaling and added
          // to the subblock's own start. E.g. Left 1290 with scalingX 0.645 adds 2000, so StartX
          // 100 becomes 2100. Convert.ToInt32 rounds to the nearest integer, and halves go to the
          // even neighbour. The source image's subblocks are changed in place before they are
          // added.
          subBlock.Bounds.StartX = Convert.ToInt32(tileImageGraphics.Left / scalingX + subBlock.Bounds.StartX);
          subBlock.Bounds.StartY = Convert.ToInt32(tileImageGraphics.Top / scalingY + subBlock.Bounds.StartY);
          if (hasZData)
          {
            subBlock.Bounds.StartS = startZ; // the position of the Z plane (maximum one - see GetValidTempDocumentFromImageGraphics())
          }
          else
          {
            if (hasZPlanes)
            {
              // A panorama image with only time points, we need an axis for Z anyway to represent the time point (see GetValidTempDocumentFromImageGraphics())
              subBlock.Bounds.StartS = 0;
            }

            subBlock.Bounds.StartM = startM; // the position of the time point
          }

          if (synchronizeChannelIndex)
          {
            // Remaps the channel by dye into the combined display setting, so the same dye ends up
            // on one C index across all merged tiles.
            SynchronizeChannelIndexWithDisplaySetting(subBlock, image.Metadata.DisplaySetting, resultingDisplaySetting);
          }

          resultingImageDocument.SubBlocks.Add(subBlock);
        }

        // Advances the slot once per image, after all of its subblocks have been placed.
        if (hasZData)
        {
          startZ++;
        }
        else
        {
          startM++;
        }
      }

      // The combined display setting is applied, and the subblocks are aligned before
      // RecalculateBounds so that the recalculated bounds use the aligned positions.
      resultingImageDocument.Metadata.DisplaySetting = resultingDisplaySetting;
      resultingImageDocument.SubBlocks.SortByScale();
      resultingImageDocument.SubBlocks.AlignBoundsToZero(true);
      resultingImageDocument.RecalculateBounds();

      // Trigger Visualizer.UpdateImages() via ToolWindow.DocumentDataChargedOrChanged().
      resultingImageDocument.IsModified = true;
      return resultingImageDocument;
    }

    /// <summary>
    /// Builds the setting and applies it in one step; nothing is returned or checked afterwards.
    /// </summary>
    private static void MoveStageAndFocusToPosition(double x, double y, double z, bool includeZPosition)
    {
      // Get the HardwareSetting containing etc. the stage axes which should be moved and their target positions.
      HardwareSetting hardwareSetting = GetMoveStageAndFocusHardwareSetting(x, y, z, includeZPosition);

      // Apply the HardwareSetting, i.e. set the stage axes positions in order to start moving.
      hardwareSetting.ApplyToService();
    }

    /// <summary>
    /// Returns (X, Y) as TotalMicrometers, or null when either axis is not a DistanceUnitItem.
    /// Before returning null it adds a user-visible error, naming the image when a name is given,
    /// and logs both values under methodName.
    /// </summary>
    private static Tuple<double, double> GetXYScaling(Scaling scaling, string imageName, string methodName)
    {
      DistanceUnitItem scalingX = scaling[ImageDimension.X] as DistanceUnitItem;
      DistanceUnitItem scalingY = scaling[ImageDimension.Y] as DistanceUnitItem;
      if (scalingX == null || scalingY == null)
      {
        StringBuilder text = new StringBuilder("The snap or preview scan image does not contain a valid scaling. The corresponding image could not be saved.");
        if (!string.IsNullOrEmpty(imageName))
        {
          text.Append("(Image name '");
          text.Append(imageName);
          text.Append("')");
        }

        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, "Invalid Scaling", text.ToString()));
        Log.ErrorFormat("{0}: {1} ScalingX = '{2}', ScalingY = '{3}'", methodName, text.ToString(), scalingX, scalingY);
        return null;
      }

      return new Tuple<double, double>(scalingX.TotalMicrometers, scalingY.TotalMicrometers);
    }

    /// <summary>
    /// Subset items absent from allItems are dropped. IndexOf returns the first equal item, so an
    /// item that appears twice in allItems always maps to its first position, and duplicates in the
    /// subset give duplicate indices.
    /// </summary>
    private static IList<int> GetSortedIndicesList(IList subsetItems, IList allItems)
    {
      List<int> indices = new List<int>();
      foreach (object item in subsetItems)
      {
        int index = allItems.IndexOf(item);
        if (index != -1)
        {
          indices.Add(index);
        }
      }

      indices.Sort();
      return indices;
    }

    #endregion

    #region Private Class Members

    private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(TilesViewModelHelper));
    /// <summary>
    /// Frozen so that the single static brush can be shared, including across threads.
    /// </summary>
    private static readonly Brush LiveNavigatorStroke = (Brush)new SolidColorBrush(Color.FromRgb(0x3B, 0x77, 0xFF)).GetAsFrozen(); // new DarkBlue
    private static readonly Brush SnapImageStroke = Brushes.White;

    #endregion

    #region Internal enums

    /// <summary>
    /// Selects which document GetLiveOrContinuousDocument returns: the live camera's document, or
    /// the first experiment document of a continuous acquisition.
    /// </summary>
    internal enum LiveMode
    {
      AcquisitionLive,
      AcquisitionContinuous
    }

    #endregion
  }
}
