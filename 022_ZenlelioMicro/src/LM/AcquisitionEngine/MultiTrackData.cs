/*
 * Track dimension setup owning the list of tracks loaded from its Track elements, with each
 * TrackData given this setup as parent. InitializeAfterLoading forwards to every track, and
 * GetChannelData maps a running channel index to a channel across all tracks. It adds no hardware
 * settings.
 */
using System.Collections.Generic;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The track dimension parameter set. 
    /// Do not confuse with <c>ExperimentTrackData</c>!
    /// See MHscanIntManager::fetchTrackInfo() for details.
    /// </summary>
    [DimensionSetup("MultiTrackSetup", ExperimentBlockAttribute.ContextMode.Acquisition, DimensionSetupAttribute.DimensionIndex.Master)]
    public class MultiTrackData : Acquisition.MultiTrackSetup, IAdditionalSetupInformation
    {
        // Track _channel_ setups counted seqentially in {track0, channel0;
        //                                                 track0, channel1;
        //                                                 track1, channel0; ...}, i.e.
        // first course by track, then channel.
        public List<TrackData> Tracks { get; private set; }

        public MultiTrackData()
        {
            Tracks = new List<TrackData>();
        }

        public bool IsReallyExecuted { get; private set; }

        public bool IsReallyImageAcquired { get; private set; }

        /// <summary>
        /// The index counts only activated channels inside activated tracks. Example: track 0 is
        /// active with channels A active, B inactive and C active, track 1 is inactive, and track 2
        /// is active with D active. Index 0 gives A, 1 gives C and 2 gives D, while 3 or any
        /// negative index gives null.
        /// </summary>
        public ChannelData GetChannelData(int channelCount)
        {
            int counter = 0;
            foreach (var track in Tracks)
            {
                if (track.IsActivated == true)
                {
                    foreach (var channel in track.Channels)
                    {
                        if (channel.IsActivated == true)
                        {
                            if (counter == channelCount)
                            {
                                return channel;
                            }

                            counter++;
                        }
                    }
                }
            }

            return null;
        }

        public void RecalculateFlags()
        {
            IsReallyExecuted = IsActivated;
            IsReallyImageAcquired = false;
        }

        public void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool)
        {
            // Every track is forwarded, whether activated or not.
            Tracks.ForEach(t => t.InitializeAfterLoading(block, pool));
        }

        public ParameterCollectionGroup MergeIntoBeforeSetting(HardwareSettingCollection pool)
        {
            return null;
        }

        public ParameterCollectionGroup MergeIntoAfterSetting(HardwareSettingCollection pool)
        {
            return null;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // Cleared first so that a reload does not keep earlier tracks; only child elements
            // named Track are read, in stored order.
            Tracks.Clear();
            var xmlTracks = st.GetElements("Track");
            for (int i = 0; i < xmlTracks.Length; ++i)
            {
                // Constructed with this setup as its parent before its data is loaded.
                var track = new TrackData(this);
                Tracks.Add(track);
                xmlTracks[i].LoadElementData(track);
            }
        }
    }
}
