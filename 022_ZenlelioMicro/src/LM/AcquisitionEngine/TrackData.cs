/*
 * Holds one track of a multitrack setup with its channels and its before and after hardware
 * settings. Loading from XML rebuilds the channel list from stored elements.
 * InitializeAfterLoading then resolves the settings by name from the pool and adds ApoTomeIsActive
 * switching when the block's ApoTome phase is activated. For an activated track it also forwards
 * initialization to each channel.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
  public class TrackData : TrackSetup, IAdditionalSetupInformation
  {
    public TrackData()
    {
      // Starts with empty collections so the properties are non-null before loading;
      // InitializeAfterLoading replaces both settings with pool lookups.
      Channels = new List<ChannelData>();
      BeforeSetting = new ParameterCollectionGroup();
      AfterSetting = new ParameterCollectionGroup();
    }

    public TrackData(MultiTrackData multiTrackData) : this()
    {
      MultiTrack = multiTrackData;
    }

    #region Setup properties

    public MultiTrackData MultiTrack { get; private set; }

    public List<ChannelData> Channels { get; private set; }

    public ParameterCollectionGroup BeforeSetting { get; internal set; }
    public ParameterCollectionGroup AfterSetting { get; internal set; }


    public bool IsReallyExecuted { get; private set; }

    public bool IsReallyImageAcquired { get; private set; }

    #endregion

    #region IAdditionalSettupInformation


    /// <summary>
    /// Allows acquisition engine to take over responsibility for setup
    /// </summary>
    public void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool)
    {
      // Requires a non-null block, because the ApoTome check below dereferences it.
      BeforeSetting = pool.GetParameterCollectionsByName(BeforeHardwareSettingName);
      AfterSetting = pool.GetParameterCollectionsByName(AfterHardwareSettingName);

      if (block.ApoTomePhaseData() != null && block.ApoTomePhaseData().IsActivated)
      {
        // Before the track, ApoTomeIsActive is true unless the track is disabled for it; after the
        // track it is always false. This runs whether or not the track is activated.
        var isApotomeActive = IsDisabledForApoTome ? false : true;

        BeforeSetting.Add(Devices.ComponentIds.ApoTome, new Parameter(@"ApoTomeIsActive", isApotomeActive));
        AfterSetting.Add(Devices.ComponentIds.ApoTome, new Parameter(@"ApoTomeIsActive", false));
      }

      if (IsActivated)
      {
        // forward actual information to children
        Channels.ForEach(c => c.InitializeAfterLoading(block, pool));
      }
    }


    /// <summary>
    /// Recalculate all information owned by acquisition engine
    /// </summary>
    public void RecalculateFlags()
    {
      IsReallyExecuted = IsActivated;
      IsReallyImageAcquired = false;
    }
    /// <summary>
    /// Generates hardware setting consisting of all parameters to be set at start of sequence
    /// </summary>
    public ParameterCollectionGroup MergeIntoBeforeSetting(HardwareSettingCollection pool)
    {
      return null;
    }

    /// <summary>
    /// Generates hardware setting consisting of all parameters to be set at end of sequence
    /// </summary>
    public ParameterCollectionGroup MergeIntoAfterSetting(HardwareSettingCollection pool)
    {
      return null;
    }



    #endregion


    #region IXPersistable

    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      // Clearing first makes a reload replace the channel list instead of appending to it.
      Channels.Clear();
      var pc = st.GetElement("Channels");
      if (pc != null && pc.HasElements)
      {
        foreach (var ch in pc.GetElements())
        {
          // Each channel gets this track as its parent and is added to the list before its element
          // data is loaded.
          var channelData = new ChannelData(this);
          Channels.Add(channelData);
          ch.LoadElementData(channelData);
        }
      }
    }

    #endregion
  }
}
