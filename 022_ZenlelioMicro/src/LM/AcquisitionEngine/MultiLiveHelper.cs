/*
 * Keeps the acquisition document's channel metadata, its channel display selection and a list of
 * per-channel image sub-blocks in step with the active acquisition block. Initialize must run
 * first, because both other methods read the storage helper it caches. InitializeSubBlocks builds
 * the list fresh, with one entry per activated channel. UpdateSubBlocks later compares the
 * previous block with the current one. When channels were added or reordered, it appends metadata
 * for the new channels, inserts matching sub-blocks, and re-selects display channels. It then
 * writes and flushes the metadata, notifies listeners and updates the channel counters in the
 * experiment state.
 */
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Diagnostics;
using CyriTix;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
	/// <summary>
	/// Holds one ImageSubBlock per activated channel, in track order, while a document is being
	/// created.
	/// </summary>
	public class MultiLiveHelper : ExperimentContextEntry
	{
		public MultiLiveHelper(ExperimentContext context) : base(context)
        {
            ImageSubBlocks = new List<ImageSubBlock>();
        }

       private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(MultiLiveHelper));
       
       /// <summary>
       /// Cached from the context by Initialize, and null until then; both sub-block methods
       /// dereference it.
       /// </summary>
       private StorageHelper storageHelper;

        public List<ImageSubBlock> ImageSubBlocks { get; set; }
       
        public override void Initialize()
        {
            Log.Debug("Initialize()");
            this.storageHelper = this.Context.StorageHelper;
        }

        /// <summary>
        /// Does nothing unless a file and document exist, the current block is an acquisition block
        /// and the run mode includes CreateDocument. A null previous block is treated as a first
        /// run, so the update always happens.
        /// </summary>
        internal void UpdateSubBlocks(AcquisitionBlockData oldAcquistionBlock)
        {
            Log.Debug("UpdateSubBlocks()");
            var newAcquistionBlock = this.Context.ExperimentBlock as AcquisitionBlockData;
            if (this.storageHelper.File == null || this.storageHelper.Document == null)
            {
                return;
            }

            if (newAcquistionBlock == null)
            {
                return;
            }

            if (this.Context.Experiment.RunMode.HasFlag(ExperimentRunMode.CreateDocument))
            {
                // Step - 1: Find out whether there are any channel setups (NOT CHANNEL GROUPS!) with a different order

                bool channelsOrderChanged = false;

                // The comparison uses ChannelSetupId of activated channels, in track order. For
                // example, old [3,5] and new [5,3] have equal counts but differ at index 0, so the
                // order counts as changed; old [3] and new [3,5] differ in count.
                if (oldAcquistionBlock != null)
                {
                    // collect ordered channel ids of old and new block
                    var tempOldChannelSetupList = new List<long>();
                    var newChannelSetupList = new List<long>();
                    
                    foreach (var track in oldAcquistionBlock.MultiTrackData().Tracks)
                    {
                        foreach (var channel in track.Channels)
                        {
                            if (channel.IsActivated)
                            {
                                tempOldChannelSetupList.Add(channel.ChannelSetupId);
                            }
                        }
                    }
                    
                    foreach (var track in newAcquistionBlock.MultiTrackData().Tracks)
                    {
                        foreach (var channel in track.Channels)
                        {
                            if (channel.IsActivated)
                            {
                                newChannelSetupList.Add(channel.ChannelSetupId);
                            }
                        }
                    }
                    
                    // should not happen if experiment and acquisition block setting was correct
                    if (tempOldChannelSetupList.Count != newChannelSetupList.Count)
                    {
                        channelsOrderChanged = true;
                    }
                    else
                    {
                        // The loop stops at the first mismatch because the flag is part of its
                        // condition.
                        for (var i = 0; i < newChannelSetupList.Count && !channelsOrderChanged; i++)
                        {
                            if (newChannelSetupList[i] != tempOldChannelSetupList[i])
                            {
                                channelsOrderChanged = true;
                            }
                        }
                    }
                }

                // Step - 2: Check for new channels
                if (oldAcquistionBlock == null || channelsOrderChanged)
                {
                    Log.Debug("UpdateSubBlocks() -> something changed");
                    // Only activated channels of activated tracks are collected here, so an index i
                    // below is a position among those channels, matching the sub-block list.
                    List<ChannelData> channels = new List<ChannelData>();
                    foreach (var track in newAcquistionBlock.MultiTrackData().Tracks)
                    {
                        foreach (var channel in track.Channels)
                        {
                            if (track.IsActivated && channel.IsActivated)
                            {
                                channels.Add(channel);
                            }
                        }
                    }

                    var newChannels = new List<Pair<ChannelData, int>>();
                    // see if channel is already in channel metadata
                    for (int i = 0; i < channels.Count; i++)
                    {
                        if (channels[i].IsActivated)
                        {
                            var foundChannelInMetadata = false;
                            // Matching is by ordinal, case-sensitive name, so a renamed channel
                            // counts as new even if its setup id is unchanged.
                            foreach (var channelMetadata in this.storageHelper.Document.Metadata.Information.Image.Dimensions.Channels)
                            {
                                if (string.Compare(channelMetadata.Name, channels[i].Name, System.StringComparison.Ordinal) == 0)
                                {
                                    foundChannelInMetadata = true;
                                }
                            }

                            if (!foundChannelInMetadata)
                            {
                                newChannels.Add(new Pair<ChannelData, int>(channels[i], i));
                            }
                        }
                    }

                    // insert new channels metadata in right place
                    foreach (var pair in newChannels)
                    {
                        // The index is read again for each new channel. If Open adds an entry, two
                        // new channels on a two-channel document get the keys Channel:2 and
                        // Channel:3.
                        var index = this.storageHelper.Document.Metadata.Information.Image.Dimensions.Channels.Count;
                        var key = string.Format(CultureInfo.InvariantCulture, "Channel:{0}", index);
                        var channelMetadata = this.storageHelper.Document.Metadata.Information.Image.Dimensions.Channels.Open(key);

                        var instrumentMetadata = this.storageHelper.Document.Metadata.Information.Instrument;
                        MetadataManager.Instance.FillChannelMetadata(this.Context, channelMetadata, instrumentMetadata, pair.First, new ParameterCollectionGroup());
                        // Each sub-block is inserted at the channel's position from the collected
                        // list. The list is walked in ascending order, so earlier insertions come
                        // before later positions.
                        this.ImageSubBlocks.Insert(pair.Second, new ImageSubBlock());
                    }

                    // just writing changes to metadata, everything else should stay untouched
                    foreach (var track in newAcquistionBlock.MultiTrackData().Tracks)
                    {
                        // Only activated channels in activated tracks select their display
                        // setting. A display setting with no such match is cleared in the loop
                        // that follows.
                        if (track.IsActivated)
                        {
                            foreach (var channel in track.Channels)
                            {
                                if (channel.IsActivated)
                                {
                                    foreach (var channelSetting in this.storageHelper.Document.Metadata.DisplaySetting.Channels)
                                    {
                                        if (string.Compare(channelSetting.Name, channel.Name, System.StringComparison.Ordinal) == 0)
                                        {
                                            channelSetting.IsSelected = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    foreach (var channelSetting in this.storageHelper.Document.Metadata.DisplaySetting.Channels)
                    {
                        var foundChannelSetting = false;
                        foreach (var track in newAcquistionBlock.MultiTrackData().Tracks)
                        {
                            if (track.IsActivated)
                            {
                                foreach (var channel in track.Channels)
                                {
                                    if (channel.IsActivated && string.Compare(channelSetting.Name, channel.Name, System.StringComparison.Ordinal) == 0)
                                    {
                                        foundChannelSetting = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!foundChannelSetting)
                        {
                            channelSetting.IsSelected = false;
                        }
                    }

                    // write all meta data to document
                    this.storageHelper.Document.Metadata.Information.Image.SizeC = this.storageHelper.Document.Metadata.Information.Image.Dimensions.Channels.Count;

                    // The metadata is written and flushed before the structure-change notification
                    // is raised.
                    this.storageHelper.File.WriteMetadata(this.storageHelper.Document.Metadata);
                    this.storageHelper.File.Flush();

                    this.storageHelper.SharedImageInformation.NotifyImageStructureChanged();

                    // Both counters are set to the number of display-setting channels, including
                    // unselected ones.
                    this.Context.ExperimentState.TracksCount = this.storageHelper.Document.Metadata.DisplaySetting.Channels.Count;
                    this.Context.ExperimentState.ChannelsCount = this.storageHelper.Document.Metadata.DisplaySetting.Channels.Count;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch. The list stays empty when no file or document exists, or
        /// when the run mode lacks CreateDocument.
        /// </summary>
        internal void InitializeSubBlocks()
        {
            var acquistionBlock = this.Context.ExperimentBlock as AcquisitionBlockData;
            this.ImageSubBlocks.Clear();
            if (this.storageHelper.File != null && this.storageHelper.Document != null)
            {
                foreach (var track in acquistionBlock.MultiTrackData().Tracks)
                {
                    if (track.IsActivated)
                    {
                        foreach (var channel in track.Channels)
                        {
                            if (channel.IsActivated && this.Context.Experiment.RunMode.HasFlag(ExperimentRunMode.CreateDocument))
                            {
                                this.ImageSubBlocks.Add(new ImageSubBlock());
                            }
                        }
                    }
                }
            }
        }
    }
}
