using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Metadata;

namespace CyriTix.Codecs
{
  /// <summary>
  /// Helper class to simplify setting metadata.
  /// </summary>
  public class ToMetadataHelper2
  {
    private ImageMetadataStore metadata;

    public ToMetadataHelper2(
      ImageMetadataStore metadata
      )
    {
      // Every setter below dereferences this store without a null check, so a null store fails on
      // first use rather than here.
      this.metadata = metadata;
    }

    /// <summary>
    /// Keeps callers from building a helper with no metadata store.
    /// </summary>
    private ToMetadataHelper2()
    {
    }

    /// <summary>
    /// Sets the focus positions interval definition.
    /// </summary>
    /// <param name="startValue">The start value.</param>
    /// <param name="inc">The inc.</param>
    public void SetFocusPositionsIntervalDefinition(
      double startValue,
      double inc)
    {
      DimensionsZMetadata zMetadata
        = this.metadata.Information.Image.Dimensions.Z;
      zMetadata.Positions.Interval.Start = startValue;
      zMetadata.Positions.Interval.Increment = inc;
    }

    /// <summary>
    /// Call this method for each 'T' position. 
    /// </summary>
    /// <param name="startTime">The start time if it should be set.</param>
    /// <param name="offsets">The 'T'-Positions.</param>
    public void SetCoordinateTime(
      DateTime? startTime,
      IList<double> offsets)
    {
      DimensionsTMetadata tMetadata
        = this.metadata.Information.Image.Dimensions.T;

      if  (startTime.HasValue) 
      {
        tMetadata.StartTime = startTime.Value;
      }
      // Replaces the time offsets with this list; the start time is kept when none is passed.
      tMetadata.Positions.List.SetValues(offsets);
    }

    /// <summary>
    /// Sets pinhole size.
    /// </summary>
    /// <param name="channelNo">The channel no.</param>
    /// <param name="pinHoleSizeAiry">Size in Airy units.</param>
    public void SetPinholeSizeAiry(
      int channelNo, 
      double pinHoleSizeAiry)
    {
      DimensionChannelMetadata channelMetadata
        = this.GetChannelMetadata(channelNo);
      if (null != channelMetadata) 
      {
        channelMetadata.PinholeSizeAiry = pinHoleSizeAiry;
      }
    }

    /// <summary>
    /// Sets the size of the pinhole size diameter.
    /// </summary>
    /// <param name="channelNo">The channel no.</param>
    /// <param name="pinHoleSizeDiameter">The pin hole size diameter.</param>
    public void SetPinholeSizeDiameter(
      int channelNo, 
      double pinHoleSizeDiameter)
    {
      DimensionChannelMetadata channelMetadata
        = this.GetChannelMetadata(channelNo);
      if (null != channelMetadata)
      {
        channelMetadata.PinholeSize = pinHoleSizeDiameter;
      }
    }

    /// <summary>
    /// Sets the illumination type.
    /// </summary>
    /// <param name="channelNo">The channel no.</param>
    /// <param name="illuminationType">Type of the illumination.</param>
    public void SetIlluminationType(
      int channelNo,
      string illuminationType)
    {
      // Null or empty strings leave the existing value untouched instead of clearing it.
      if (!string.IsNullOrEmpty(illuminationType))
      {
        DimensionChannelMetadata channelMetadata
          = this.GetChannelMetadata(channelNo);
        if (null != channelMetadata)
        {
          channelMetadata.IlluminationType = illuminationType;
        }
      }
    }

    /// <summary>
    /// Sets the acquisition mode.
    /// </summary>
    /// <param name="channelNo">The channel no.</param>
    /// <param name="acqMode">The acq mode.</param>
    public void SetAcquisitionMode(
      int channelNo,
      string acqMode)
    {
      if (!string.IsNullOrEmpty(acqMode))
      {
        DimensionChannelMetadata channelMetadata
          = this.GetChannelMetadata(channelNo);
        if (null != channelMetadata)
        {
          channelMetadata.AcquisitionMode = acqMode;
        }
      }
    }

    /// <summary>
    /// Sets the type of the contrast method.
    /// </summary>
    /// <param name="channelNo">The channel no.</param>
    /// <param name="contrastMethod">The contrast method.</param>
    public void SetContrastMethod(
      int channelNo,
      string contrastMethod)
    {
      if (!string.IsNullOrEmpty(contrastMethod))
      {
        DimensionChannelMetadata channelMetadata
          = this.GetChannelMetadata(channelNo);
        if (null != channelMetadata)
        {
          channelMetadata.ContrastMethod = contrastMethod;
        }
      }
    }

    /// <summary>
    /// Adds the track.
    /// </summary>
    /// <param name="trackNo">The track no.</param>
    /// <param name="listOfChannels">The list of channels.</param>
    public void AddTrack(
      int trackNo, 
      IEnumerable<int> listOfChannels)
    {
      string trackId = string.Format("Track:{0}", trackNo);
      DimensionTrackMetadataCollection tracks
        = this.metadata.Information.Image.Dimensions.Tracks;
      // The id is built as "Track:" plus the number, so track 2 becomes "Track:2" and reopening
      // the same number reaches the same track.
      DimensionTrackMetadata track = tracks.Open(trackId);
      // Channels that do not exist yet are skipped, so channels must be created before their
      // tracks are added. Calling again with the same channel adds its id again.
      foreach (int channelNo in listOfChannels)
      {
        DimensionChannelMetadata channelMetadata
          = this.GetChannelMetadata(channelNo);
        if (null != channelMetadata)
        {
          track.ChannelRefs.Add(channelMetadata.Id);
        }
      }
    }

    /// <summary>
    /// Sets the dye excitation wavelength.
    /// </summary>
    /// <param name="channelNo">The channel no.</param>
    /// <param name="waveLength">Length of the wave.</param>
    public void SetDyeExcitationWavelength(
      int channelNo,
      double waveLength)
    {
      DimensionChannelMetadata channelMetadata
        = this.GetChannelMetadata(channelNo);
      if (null != channelMetadata)
      {
        channelMetadata.ExcitationWavelength = waveLength;
      }
    }

    /// <summary>
    /// Sets the dye emission wavelength.
    /// </summary>
    /// <param name="channelNo">The channel no.</param>
    /// <param name="waveLength">Length of the wave.</param>
    public void SetDyeEmissionWavelength(
      int channelNo,
      double waveLength)
    {
      DimensionChannelMetadata channelMetadata 
        = this.GetChannelMetadata(channelNo);
      if (null != channelMetadata)
      {
        channelMetadata.EmissionWavelength = waveLength;
      }
    }

    /// <summary>
    /// Sets the instrument micorscope.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <param name="manufacturer">The manufacturer.</param>
    /// <param name="model">The model.</param>
    public void SetInstrumentMicroscope(
      string id,
      string manufacturer,
      string model)
    {
      InstrumentMicroscopeMetadata microscope
        = this.metadata.Information.Instrument.Microscopes.Open(id);
      if (null != microscope)
      {
        // A null manufacturer or model leaves the stored value unchanged, so a partial update is
        // possible.
        if (null != manufacturer)
        {
          microscope.Manufacturer.Manufacturer = manufacturer;
        }
        if (null != model)
        {
          microscope.Manufacturer.Model = model;
        }
      }
    }

    /// <summary>
    /// Sets the instrument objective.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <param name="objectiveName">Name of the objective.</param>
    /// <param name="lensNA">The LENS NA.</param>
    /// <param name="manification">The manification.</param>
    /// <param name="immersionRI">The immersion refractive index.</param>
    /// <param name="immersionName">Name of the immersion.</param>
    public void SetInstrumentObjective(
      string id,
      string objectiveName,
      double lensNA,
      double manification,
      double immersionRI,
      string immersionName)
    {
      InstrumentObjectiveMetadata objective
        = this.metadata.Information.Instrument.Objectives.Open(id);
      if (null != objective)
      {
        if (null != objectiveName)
        {
          objective.Manufacturer.Model = objectiveName;
        }
        // NaN or negative numbers mean "not known" and leave the stored value unchanged; zero is
        // still written.
        if (!double.IsNaN(lensNA) && lensNA >= 0)
        {
          objective.LensNA = lensNA;
        }
        if (!double.IsNaN(manification) && manification >= 0)
        {
          objective.NominalMagnification = manification;
        }
        if (!double.IsNaN(immersionRI) && immersionRI >= 0)
        {
          objective.ImmersionRefractiveIndex = immersionRI;
        }
        if (!string.IsNullOrEmpty(immersionName))
        {
          objective.Immersion = immersionName;
        }
      }
    }

    /// <summary>
    /// Sets the microscope reference.
    /// </summary>
    /// <param name="id">The id.</param>
    public void SetMicroscopeRef(
      string id)
    {
      ObjectReference mri = this.metadata.Information.Image.MicroscopeRef;
      if (null != mri)
      {
        mri.Id = id;
      }
    }

    /// <summary>
    /// Sets the objective settings.
    /// </summary>
    /// <param name="id">The id.</param>
    public void SetObjectiveSettings(
      string id)
    {
      InstrumentObjectiveSettingsMetadata 
        objectiveSettings = this.metadata.Information.Image.ObjectiveSettings;
      if (null != objectiveSettings)
      {
        objectiveSettings.ObjectiveRef.Id = id;
      }
    }

    /// <summary>
    /// Sets the laser scan infomration in all channels.
    /// </summary>
    /// <param name="pixelTime">The pixel time.</param>
    /// <param name="zoomX">The zoom X.</param>
    /// <param name="zoomY">The zoom Y.</param>
    /// <param name="rotation">The rotation.</param>
    /// <param name="scanningMode">The scanning mode.</param>
    public void SetLaserScanInfoInAllChannels(
      double pixelTime,
      double zoomX,
      double zoomY,
      double rotation,
      string scanningMode)
    {
      // Only channels that already exist get the settings; with no channels, nothing is stored.
      foreach (DimensionChannelMetadata channelMetadata in 
        this.metadata.Information.Image.Dimensions.Channels)
      {
        if (!double.IsNaN(pixelTime) && pixelTime >= 0)
        {
          channelMetadata.LaserScanInfo.PixelTime = pixelTime;
        }
        if (!double.IsNaN(zoomX) && zoomX >= 0)
        {
          channelMetadata.LaserScanInfo.ZoomX = zoomX;
        }
        if (!double.IsNaN(zoomY) && zoomY >= 0)
        {
          channelMetadata.LaserScanInfo.ZoomY = zoomY;
        }
        // Rotation may be negative, so only NaN is treated as "not known".
        if (!double.IsNaN(rotation))
        {
          channelMetadata.LaserScanInfo.SampleRotation = rotation;
        }
        if (!string.IsNullOrEmpty(scanningMode))
        {
          channelMetadata.LaserScanInfo.ScanningMode = scanningMode;
        }
      }
    }

    private DimensionChannelMetadata GetChannelMetadata(
      int channelNo)
    {
      // Returns null for an index past the end or a missing collection, which makes every
      // per-channel setter a silent no-op for unknown channels. A negative index is not checked
      // and reaches the indexer.
      DimensionChannelMetadataCollection channelMetadatas
        = this.metadata.Information.Image.Dimensions.Channels;
      if (null == channelMetadatas ||
        channelNo >= channelMetadatas.Count)
      {
        return null;
      }
      return channelMetadatas[channelNo];
    }
  }
}
