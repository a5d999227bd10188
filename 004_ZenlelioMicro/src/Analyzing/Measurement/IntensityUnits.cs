/*
 * Collects a unit name for each image channel, keyed by channel name, from an image document's
 * display setting. Initialize fills the dictionary exposed by Units, not the entries of the
 * IntensityUnits object itself. A channel with no unit gets "Gray".
 */
using System.Collections.Generic;

using CyriTix;
using CyriTix.View;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public class IntensityUnits : Dictionary<string, string>
    {

        #region Constructor

        public IntensityUnits()
        {

        }

        public IntensityUnits(ImageDocument imageDocument)
        {
            Initialize(imageDocument);
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Returns silently at the first missing document, accessor, display setting or channel
        /// collection. If two channels share a name, the first one wins, and later calls add only
        /// names not yet present.
        /// </summary>
        public void Initialize(ImageDocument imageDocument)
        {
            if (imageDocument == null) return;

            ImageAccessor imageAccessor = imageDocument.CreateAccessor();
            if (imageAccessor == null) return;

            DisplaySetting settings = imageAccessor.Metadata.DisplaySetting;
            if (settings == null) return;

            ChannelSettingCollection channelSettings = settings.Channels;
            if (channelSettings == null) return;

            foreach(ChannelSetting channelSetting in channelSettings)
            {
                if (!units.ContainsKey(channelSetting.Name))
                {
                    string channelUnit = "Gray";
                    if (!string.IsNullOrEmpty(channelSetting.ChannelUnit))
                    {
                        channelUnit = channelSetting.ChannelUnit;
                    }
                    units[channelSetting.Name] = channelUnit;
                }
            }
        }

        #endregion

        #region Public Properties

        public Dictionary<string,string> Units
        {
            get
            {
                return units;
            }
        }

        #endregion

        #region Dictionary

        /// <summary>
        /// Created at declaration, so Units never returns null.
        /// </summary>
        private Dictionary<string, string> units = new Dictionary<string, string>();

        #endregion

    }
}
