/*
 * Lists an image's channels with a colour flag for each, optionally followed by extra
 * caller-supplied channels, and offers a comparer that treats two channel entries as equal when
 * their names match. GetImageChannelInformations reads the channel settings from the image's
 * display metadata. It pairs each setting with a per-channel image accessor to learn the pixel
 * type, and hence whether the channel is colour. ImageChannelInformation itself only holds a name
 * and a colour flag, both of which stay settable after construction.
 */
using System.Collections.Generic;
using CyriTix;
using CyriTix.View;

namespace Zenlelio.Micro.Analyzing.Regions
{
    using System.Diagnostics;
    using Zenlelio.Micro.Metadata;

    /// <summary>
    /// {D1246077-7F57-4D6C-81DC-C5CEE52E9901}
    /// </summary>
    public class ImageChannelInformationComparer : IEqualityComparer<ImageChannelInformation>
    {
        /// <summary>
        /// Initializes a new instance of the ImageChannelInformationComparer class.
        /// </summary>
        public ImageChannelInformationComparer()
        {
        }

        #region IEqualityComparer<ImageChannelInformation> Members

        /// <summary>
        /// Determines whether two ImageChannelInformation objects are equal.
        /// </summary>
        /// <param name="item1">A ImageChannelInformation object.</param>
        /// <param name="item2">A ImageChannelInformation object.</param>
        /// <returns>true if item1 and item2 are equal; otherwise false.</returns>
        public bool Equals(ImageChannelInformation item1, ImageChannelInformation item2)
        {
            // Only the channel name decides equality, so two entries with the same name but
            // different IsColor values count as equal. The comparison is ordinal string equality,
            // and two null names are equal.
            if (item1.ChannelName != item2.ChannelName)
                return false;

            return true;
        }

        /// <summary>
        /// Gets the hashcode of a ImageChannelInformation object.
        /// </summary>
        /// <param name="item">A ImageChannelInformation object.</param>
        /// <returns>The hashcode for a specified ImageChannelInformation object. The hashcode is a 32-bit signed integer.</returns>
        public int GetHashCode(ImageChannelInformation item)
        {
            // A null name hashes to 0, which keeps the hash consistent with Equals: two null names
            // are equal and get the same hash.
            return item.ChannelName == null ? 0 : item.ChannelName.GetHashCode();
        }

        #endregion
    }

    /// <summary>
    /// Gets the list of image channels.
    /// {76E7FC84-24DF-491b-8AE7-A991E9895FE2}
    /// </summary>
    [DebuggerDisplay("ImageChannelInformation: ChannelName({ChannelName}) IsColor({IsColor})")]
    public class ImageChannelInformation
    {
        /// <summary>
        /// Set from the pixel type of the channel's accessor when built by
        /// GetImageChannelInformations, or as supplied for additional channels.
        /// </summary>
        private bool isColor;
        private string channelName;

        /// <summary>
        /// Initializes a new instances of the IamgeChannelInformation class.
        /// </summary>
        /// <param name="channelName">The channel name.</param>
        /// <param name="isColor">true if this channel is color, false grayscale.</param>
        public ImageChannelInformation(string channelName, bool isColor)
        {
            this.channelName = channelName;
            this.isColor = isColor;
        }

        /// <summary>
        /// Gets the channel name.
        /// </summary>
        public string ChannelName
        {
            get { return channelName; }
            set { channelName = value; }
        }

        /// <summary>
        /// Indicates whether the channel is color scale.
        /// </summary>
        public bool IsColor
        {
            get { return isColor; }
            set { isColor = value; }
        }

        /// <summary>
        /// This method gets the list of channel information of the input image.
        /// 
        /// The neary settings of result images of analyzing includes the collection of channel information.
        /// </summary>
        /// <param name="imageDocument">The input image.</param>
        /// <param name="additionChannels">Some additional channels if you wants to include them to the result image.
        /// If it is null, no addtional channel will be added.</param>
        /// <returns>The list of image channel information of all channels.</returns>
        public static List<ImageChannelInformation> GetImageChannelInformations(ImageDocument imageDocument,
            List<ImageChannelInformation> additionChannels)
        {
            List<ImageChannelInformation> list = new List<ImageChannelInformation>();
            if (imageDocument == null)
                return list;

            DisplaySetting dp = imageDocument.Metadata.DisplaySetting;
            if (dp == null)
                return list;

            ChannelSettingCollection cold = dp.Channels;
            if (cold == null)
                return list;

            // Only the first entry of this split is used below, so the pixel types of every
            // channel are read from that one accessor's 2D split.
            ImageAccessorCollection accessorCol = imageDocument.CreateAccessor().Split3d(ImageDimension.T | ImageDimension.Z);

            // With no accessors there is nothing to read pixel types from, so the result is empty
            // and even additionChannels are not appended.
            if (accessorCol.Count <= 0)
                return list;

            // The channel accessors are indexed in the same order as the channel settings, which
            // lets a setting's index pick its accessor.
            ImageAccessorCollection channelCol = accessorCol[0].Split2d();
            int nI;
            ImageAccessor accessor;
            ImageChannelInformation channelInfo;
            foreach (ChannelSetting channel in cold)
            {
                // find if the current channel is valid for prcessing.
                nI = cold.IndexOf(channel.Name);
                // Settings whose index has no matching accessor are skipped, so the list can hold
                // fewer entries than the channel settings.
                if (nI < 0 || channelCol.Count <= nI)
                    continue;

                accessor = channelCol[nI];

                // Insert the new channel information to the table.
                channelInfo = new ImageChannelInformation(channel.Name, PixelHelper.GetIsColor(accessor.PixelType));
                list.Add(channelInfo);
            }

            // Insert the addition channels.
            if (additionChannels != null)
            {
                // Extra channels are appended after the image's own channels, in their given order
                // and without any check for duplicate names.
                foreach (ImageChannelInformation addChannel in additionChannels)
                {
                    list.Add(addChannel);
                }
            }

            return list;
        }
    }
}
