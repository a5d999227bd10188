/*
 * Computes tile positions for the current acquisition block's regions. Each camera's image frame
 * is scaled from pixels to distance, the frames are merged into one maximal tile dimension, and
 * the block's sample holder lays out the tiles from it. Results are cached per tile dimension, so
 * later calls with the same camera frames reuse earlier groups unless ForceTilesRecalculation is
 * set. Initialize must run first to fetch the scaling helper, and the current channel group must
 * already be applied to the cameras. CurrentPositionGroups holds the groups chosen by the most
 * recent calculation call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Components.Cameras;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
  /// <summary>
  /// Provides some methods for tile responsibility.
  /// </summary>
  /// <remarks>
  /// This class centralizes some tile calculations and provides tile calculation methods.
  /// The tile calculations will only done, if the experiment is a widefield experiment.
  /// </remarks>
  public class TilesHelper : ExperimentContextEntry
  {
    private static readonly ILog2 Log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(TilesHelper));
    private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(TilesHelper));

    /// <summary>
    /// The scaling helper.
    /// </summary>
    private ScalingHelper scalingHelper;

    /// <summary>
    /// The tile position groups (these position groups will be created and set by the function "CalculateTilePositionGroups").
    /// </summary>
    private Dictionary<TileDimension, TilePositionGroups> tilePositionGroups = new Dictionary<TileDimension, TilePositionGroups>();

    /// <summary>
    /// Initializes a new instance of the <see cref="TilesHelper"/> class.
    /// </summary>
    /// <param name="context">Experiment context.</param>
    public TilesHelper(Zenlelio.Micro.AcquisitionEngine.ExperimentContext context)
      : base(context)
    {
      this.CurrentPositionGroups = null;
      this.CurrentRegionIndex = 0;
      // Starts true, so the first CalculateTilePositionGroups call always computes instead of
      // searching an empty cache.
      this.ForceTilesRecalculation = true;
    }

    /// <summary>
    /// Gets the current tile position group.
    /// </summary>
    public TilePositionGroups CurrentPositionGroups { get; private set; }

    /// <summary>
    /// Gets or sets the index of the current region (position).
    /// </summary>
    public int CurrentRegionIndex { get; set; }

    /// <summary>
    /// Gets or sets the current tile position.
    /// </summary>
    public TilePosition CurrentTilePosition { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the tiles shall be recalculated.
    /// </summary>
    /// <value><c>true</c> if the tiles shall be recalculated, otherwise <c>false</c>.</value>
    /// <remarks>
    /// If this property is set to true and the function CalculateTilePositionGroups is called a new calculation of
    /// the tile positions will be done. Otherwise, the former calculated positions will be used.
    /// </remarks>
    public bool ForceTilesRecalculation { get; set; }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public override void Initialize()
    {
      // Must run before CalculateTilePositionGroups, because the dimension step reads this
      // helper's scaling informations.
      this.scalingHelper = this.Context.Get<ScalingHelper>();
    }

    /// <summary>
    /// Gets the scaled acquisition frame.
    /// </summary>
    /// <param name="scalingInformation">The scaling information.</param>
    /// <param name="totalMagnification">The total magnification.</param>
    /// <returns>Rectangle used for acquisition.</returns>
    public static Pair<Rect, Size> GetScaledAcquisitionFrame(DataGrabberScalingInformation scalingInformation, double totalMagnification)
    {
      var imageRectPixel = scalingInformation.ImageRectangle;
      
      var maxImageSizePixel = scalingInformation.MaxImageSize;

      // X and width use the horizontal pixel distance, Y and height the vertical one, each with
      // the same total magnification, so non-square pixels are scaled per axis.
      var imageRectDistance = new Rect(
        ScalingCalculator.ConvertPixelsToDistance(imageRectPixel.X, totalMagnification, scalingInformation.ImagePixelDistance.Width),
        ScalingCalculator.ConvertPixelsToDistance(imageRectPixel.Y, totalMagnification, scalingInformation.ImagePixelDistance.Height),
        ScalingCalculator.ConvertPixelsToDistance(imageRectPixel.Width, totalMagnification, scalingInformation.ImagePixelDistance.Width),
        ScalingCalculator.ConvertPixelsToDistance(imageRectPixel.Height, totalMagnification, scalingInformation.ImagePixelDistance.Height));

      // The camera's maximal image size is scaled the same way; the pair holds the current frame
      // and the largest possible frame, both in distance units.
      var maxImageSizeDistance = new Size(
        ScalingCalculator.ConvertPixelsToDistance(maxImageSizePixel.Width, totalMagnification, scalingInformation.ImagePixelDistance.Width),
        ScalingCalculator.ConvertPixelsToDistance(maxImageSizePixel.Height, totalMagnification, scalingInformation.ImagePixelDistance.Height));
      
      return new Pair<Rect, Size>(imageRectDistance, maxImageSizeDistance);
    }

    /// <summary>
    /// Creates/Calculates the tile positions for the current experiment.
    /// </summary>
    /// <remarks>
    /// Must be called after the current channel group has been set at the cameras.
    /// </remarks>
    public void CalculateTilePositionGroups()
    {
      Log.DebugFormat("CalculateTilePositionGroups(): this.ForceTilesRecalculation = {0}", this.ForceTilesRecalculation);
      
      var acquisitionBlock = this.Context.ExperimentBlock as AcquisitionBlockData;
      // The dimension is computed on every call, even when a cached result is used, because it is
      // the cache key.
      var maxTileDimension = this.GetMaximalTileDimension();
      if (!this.ForceTilesRecalculation)
      {
        foreach (var tileDimPosGroupKVPair in tilePositionGroups)
        {
          // A cached entry matches when height, width and both centre offsets are within 0.001.
          // For example, a cached width of 1000.0 matches 1000.0004 but not 1000.002.
          if (Math.Abs(tileDimPosGroupKVPair.Key.Height - maxTileDimension.Height) < 0.001
              && Math.Abs(tileDimPosGroupKVPair.Key.Width - maxTileDimension.Width) < 0.001
              && Math.Abs(tileDimPosGroupKVPair.Key.CenterOffsetX - maxTileDimension.CenterOffsetX) < 0.001
              && Math.Abs(tileDimPosGroupKVPair.Key.CenterOffsetY - maxTileDimension.CenterOffsetY) < 0.001)
          {
            this.CurrentPositionGroups = tileDimPosGroupKVPair.Value;

            return;
          }
        }
      }
      // An empty dimension only logs a warning for the user; positions are still calculated from
      // it.
      if (maxTileDimension.IsEmpty())
      {
        UserLog.Warn("No tile images will be acquired because the calculated tile size is empty. Please check that the camera is configured correctly in the MTB. The correct camera model has to be configured on the suitable camera adapter.");
      }

      // acquisitionBlock is dereferenced from here on, so the current experiment block must be an
      // AcquisitionBlockData.
      var focusStrategySetup = acquisitionBlock.FocusData().FocusStrategy;
      var focusSurfaceOption = Zenlelio.Micro.Acquisition.FocusHelper.GetFocusSurfaceOptions(focusStrategySetup.StrategyMode, focusStrategySetup.UseZPositionFromTilesSetup);

      // assign maximum tile dimensions
      acquisitionBlock.RegionsData().SampleHolder.TileDimension = maxTileDimension;
      
      // Positions are calculated after the sample holder has received the new dimension. The
      // result is cached under that dimension, replacing any entry the dictionary treats as the
      // same key.
      this.CurrentPositionGroups = acquisitionBlock.RegionsData().SampleHolder.CalculateTilePositions(focusSurfaceOption);
      this.tilePositionGroups[maxTileDimension] = this.CurrentPositionGroups;

      // Clearing the flag makes later calls reuse the cache until a caller sets it again or the
      // camera frames produce a different dimension.
      this.ForceTilesRecalculation = false;
    }

    public void ResetTilePositionGroups()
    {
      // Only the cache is emptied; CurrentPositionGroups and the flag stay as they are, and the
      // next call recomputes because no cached entry can match.
      this.tilePositionGroups.Clear();
    }

    /// <summary>
    /// Gets the maximal tile dimension (does not work for asynchronous omero).
    /// </summary>
    /// <returns>The maximal tile dimension.</returns>
    private TileDimension GetMaximalTileDimension()
    {
      Log.Debug("GetMaximalTileDimension()");

      var maxTileDimension = new TileDimension();

      List<Pair<Rect, Size>> cameraScaledFrames = new List<Pair<Rect, Size>>();
      double cameraTotalMagnification;
      // One scaled frame is built per data grabber, each with that grabber's own total
      // magnification.
      foreach (var scalingInformation in this.scalingHelper.DataGrabberScalingInformations)
      {
        cameraTotalMagnification = scalingInformation.DataGrabber.TotalMagnification;

        if (Log.IsDebugEnabled)
        {
          Log.DebugFormat("GetMaximalTileDimension(): totalMagnification = {0}, scalingInformation = {1}", cameraTotalMagnification, scalingInformation);
        }

        // The frames are then merged by Zenlelio.Micro.Acquisition.TilesHelper, a different class
        // despite the shared name.
        cameraScaledFrames.Add(GetScaledAcquisitionFrame(scalingInformation, cameraTotalMagnification));
      }

      // Maximum provokation for a tile frame;      
      maxTileDimension = Zenlelio.Micro.Acquisition.TilesHelper.CalculateMaximumTileDimensionFromRectSizeFrames(cameraScaledFrames);
      if (Log.IsDebugEnabled)
      {
        // @ temp output before Mtb creates a tile dimension of type "0x0 cent (0;0)"
        Log.DebugFormat("GetMaximalTileDimension(): Calculated maximal tile dimension = {0}", maxTileDimension);
      }

      return maxTileDimension;
    }
  }
}
