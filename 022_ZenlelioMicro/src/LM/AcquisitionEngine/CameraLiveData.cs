/*
 * Live imaging setup that owns its own list of channels, loaded from the Channels element of the
 * stored experiment. After loading, InitializeAfterLoading forwards to each channel only when live
 * mode is activated, so an inactive live setup leaves its channels' camera parameters
 * uninitialised. It adds no hardware settings to either merge.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The camera live inmaging parameter set. 
    /// See MHscanIntManager::fetchLiveImaging for details.
    /// </summary>
    public sealed class CameraLiveData : Acquisition.LiveSetup, IAdditionalSetupInformation
    {
        public CameraLiveData()
        {
            Channels = new List<ChannelData>();
        }

        public List<ChannelData> Channels { get; private set; }

        public bool IsReallyExecuted { get; private set; }

        public bool IsReallyImageAcquired { get; private set; }

        public void RecalculateFlags()
        {
            IsReallyExecuted = IsActivated;
            IsReallyImageAcquired = false;
        }

        public void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool)
        {
            if (IsActivated)
            {
                Channels.ForEach(c => c.InitializeAfterLoading(block, pool));
            }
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

            // Cleared first so that loading twice does not append a second copy of the channels.
            Channels.Clear();
            var channels = st.GetElement("Channels");
            if (channels != null && channels.HasElements)
            {
                // Every child of Channels is read as a channel, whatever its element name, and
                // list order follows the stored order.
                var list = channels.GetElements();
                for (int i = 0; i < list.Length; ++i)
                {
                    // Created without a track, so Track stays null for live channels.
                    var c = new ChannelData();
                    Channels.Add(c);
                    list[i].LoadElementData(c);
                }
            }
        }
    }
}
