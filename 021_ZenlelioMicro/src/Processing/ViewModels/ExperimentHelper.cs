/*
 * Answers questions about the hardware experiment that ExperimentManager.Instance exposes,
 * relative to an image document, and creates ROI layers. IsExperimentRunning ties a document to
 * the running experiment by comparing full file names, and the other document checks build on it.
 * GetCurrentAcquisitionBlock is the shared entry point for the running experiment's current
 * acquisition block. The channel, ROI-setup, setup-count and activation queries all go through it,
 * so they return null, zero or false whenever no experiment is running.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  using System.Collections.Generic;

  using Zenlelio.Micro.Acquisition;
  using Zenlelio.Micro.Graphics;
  using CyriTix;
  using Zenlelio.Micro.ViewModels;

  /// <summary>
  /// Helper class that provides access to the running experiment.
  /// </summary>
  public static class ExperimentHelper
  {
    /// <summary>
    /// Determines whether [is experiment running] [the specified image document].
    /// </summary>
    /// <param name="imageDocument">The image document.</param>
    /// <returns>
    ///   <c>true</c> if [is experiment running] [the specified image document]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsExperimentRunning(ImageDocument imageDocument)
    {
      // All four must hold, and the null checks come before FullName is read, so a null document
      // or FileInfo gives false instead of throwing. The names are compared with plain string
      // equality, so paths that differ only in letter case do not match.
      return ExperimentManager.Instance.IsExperimentRunning &&
        imageDocument != null &&
        imageDocument.FileInfo != null &&
        ExperimentManager.Instance.FullImageName == imageDocument.FileInfo.FullName;
    }

    /// <summary>
    /// Determines whether the specified image document is used for physiology setup.
    /// </summary>
    /// <param name="imageDocument">The image document.</param>
    /// <returns>
    ///   <c>true</c> if [is used for physiology setup] [the specified image document]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsUsedForPhysiologySetup(ImageDocument imageDocument)
    {
      if (imageDocument != null)
      {
        // document must not be time lapse and must not be running experiment
        if (!imageDocument.Bounds.IsTimeLapse && !IsExperimentRunning(imageDocument))
        {
          // True only for a single-time-point image that is not the file the running experiment is
          // writing.
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Gets the channel count.
    /// </summary>
    /// <param name="imageDocument">The image document.</param>
    /// <returns>Returns zero on error</returns>
    public static int GetChannelCount(ImageDocument imageDocument)
    {
      if(imageDocument == null)
      {
        return 0;
      }

      // While this document is being acquired, activated channels are counted from the live setup;
      // ChannelCount is used only when that list cannot be built. For example, with two tracks
      // whose activated channels are A, B and B, C, the result is 3, because shared channels count
      // once.
      if (IsExperimentRunning(imageDocument) && (ExperimentManager.Instance.ChannelCount > 0))
      {
        List<ChannelSetup> availableChannels = GetAvailableChannels();
        if(availableChannels != null)
        {
          return availableChannels.Count;
        }

        // This is reached when GetAvailableChannels returns null, that is when there is no current
        // acquisition block or it has no MultiTrackSetup.
        return ExperimentManager.Instance.ChannelCount;
      }

      // A document that is not being acquired takes its count from its display setting, and gives
      // 0 when it has none.
      if(imageDocument.Metadata.HasDisplaySetting)
      {
        return imageDocument.Metadata.DisplaySetting.Channels.Count;
      }

      return 0;
    }

    /// <summary>
    /// Creates a ROI layer if it doesn't exist already.
    /// </summary>
    /// <param name="imageDocument">The ImageDocument.</param>
    /// <param name="overlay">The layers view model. Can be null</param>
    /// <param name="layerUsage">The layer usage.</param>
    /// <returns>The ROI layer. Returns null on error</returns>
    public static GraphicLayer CreateRoiLayer(ImageDocument imageDocument, LayersViewModel overlay, string layerUsage)
    {
      if (imageDocument != null)
      {
        // The name is written on every call, so an existing layer for this usage is renamed to the
        // usage string as well.
        GraphicLayer roiLayer = imageDocument.Metadata.Layers.EnsureLayer(layerUsage);

        roiLayer.Name = layerUsage;
        
        if(overlay != null)
        {
          // The containment check keeps repeated calls from adding the same layer to the overlay
          // twice.
          if(!overlay.Layers.Contains(roiLayer))
          {
            overlay.Layers.Add(roiLayer);
          }

          // Automatic selection is switched off before the active layer is assigned, so the ROI
          // layer stays active.
          overlay.IsActiveLayerAutomaticSet = false;
          overlay.ActiveLayer = roiLayer;
        }

        return roiLayer;
      }

      return null;
    }

    /// <summary>
    /// Gets the time series setup from attached experiment.
    /// </summary>
    /// <returns>The first found TimeSeriesSetup within the active experiment. The method returns NULL if no time lapse or no experiment is defined</returns>
    public static TimeSeriesSetup GetTimeSeriesSetupFromActiveExperiment()
    {
      // Unlike GetCurrentAcquisitionBlock, this does not require the experiment to be running; an
      // active experiment is enough.
      if (ExperimentManager.Instance.ActiveExperiment == null)
      {
        return null;
      }

      // The as-cast yields null when the current block is not an AcquisitionBlock, and the method
      // then returns null.
      AcquisitionBlock currentBlock = ExperimentManager.Instance.ActiveExperiment.CurrentExperimentBlock as AcquisitionBlock;
      if (currentBlock == null)
      {
        return null;
      }

      return currentBlock.GetDimensionSetup<TimeSeriesSetup>();
    }

    public static AcquisitionBlock GetCurrentAcquisitionBlock()
    {
      // The running check comes first, so an active experiment that is not running still gives
      // null.
      if (!ExperimentManager.Instance.IsExperimentRunning)
      {
        return null;
      }

      HardwareExperiment experiment = ExperimentManager.Instance.ActiveExperiment;
      if (experiment == null)
      {
        return null;
      }

      return experiment.CurrentExperimentBlock as AcquisitionBlock;
    }

    public static List<ChannelSetup> GetAvailableChannels()
    {
      AcquisitionBlock acquisitionBlock = GetCurrentAcquisitionBlock();
      if (acquisitionBlock == null)
      {
        return null;
      }

      // The GetDimensionSetup result is cast with as, so null is returned both when the setup is
      // absent and when it has another type.
      MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
      if (multiTrackSetup == null)
      {
        return null;
      }

      List<ChannelSetup> availableChannels = new List<ChannelSetup>();
      foreach (TrackSetup track in multiTrackSetup.Tracks)
      {
        foreach (ChannelSetup channel in track.Channels)
        {
          // Channels can appear in several tracks; Contains keeps only the first occurrence, which
          // preserves track order. Deactivated channels are skipped, so the list can be empty but
          // not null.
          if (channel.IsActivated && !availableChannels.Contains(channel))
          {
            availableChannels.Add(channel);
          }
        }
      }

      return availableChannels;
    }

    public static PhysiologyROISetup GetPhysiologyRoiSetupFromActiveExperiment()
    {
      AcquisitionBlock currentBlock = GetCurrentAcquisitionBlock();
      if (currentBlock == null)
      {
        return null;
      }

      return currentBlock.GetHelperSetup(typeof(PhysiologyROISetup)) as PhysiologyROISetup;
    }

    /// <summary>
    /// Gets the active acquisition setups count.
    /// </summary>
    /// <returns>Returns the count of activated experiment setups except time series and physiology roi setups</returns>
    public static int GetActiveAcquisitionSetupsCount()
    {
      AcquisitionBlock currentBlock = GetCurrentAcquisitionBlock();
      if (currentBlock == null)
      {
        return 0;
      }

      int count = 0;

      foreach (DimensionSetup dimensionSetup in currentBlock.SubDimensionSetups)
      {
        // Time series dimensions are not counted as acquisition setups.
        if (dimensionSetup.IsActivated && !(dimensionSetup is TimeSeriesSetup))
        {
          count++;
        }
      }

      foreach (HelperSetup helperSetup in currentBlock.HelperSetups)
      {
        // Null entries in HelperSetups are tolerated and skipped.
        if (helperSetup != null)
        {
          // Ratio and physiology ROI helpers are excluded, so the result counts only the remaining
          // activated setups.
          if (helperSetup.IsActivated && !(helperSetup is RatioSetup) && !(helperSetup is PhysiologyROISetup))
          {
            count++;
          }
        }
      }

      return count;
    }

    public static bool IsPhysiologySetupActivated()
    {
      AcquisitionBlock currentBlock = GetCurrentAcquisitionBlock();
      if (currentBlock == null)
      {
        return false;
      }

      PhysiologyROISetup physiologyRoiSetup = currentBlock.GetHelperSetup(typeof(PhysiologyROISetup)) as PhysiologyROISetup;
      RatioSetup ratioSetup = currentBlock.GetHelperSetup(typeof(RatioSetup)) as RatioSetup;

      // Either an activated physiology ROI setup or an activated ratio setup is enough; a missing
      // setup counts as not activated.
      return (physiologyRoiSetup != null && physiologyRoiSetup.IsActivated) || (ratioSetup != null && ratioSetup.IsActivated);
    }
  }
}
