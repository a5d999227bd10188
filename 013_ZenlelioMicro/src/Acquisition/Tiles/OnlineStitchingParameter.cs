/*
 * The online stitching settings of a sample holder: which channel the tiles are stitched on, the
 * focus strategy's reference channel or a channel chosen by its channel setup id.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class OnlineStitchingParameter : IXPersistable
    {
        public OnlineStitchingParameter()
        {
            UseFocusReferenceChannel = true;
        }

        /// <summary>
        /// Whether the tiles are stitched on the focus strategy's reference channel.
        /// </summary>
        public bool UseFocusReferenceChannel { get; set; }

        /// <summary>
        /// The channel setup id of the channel the tiles are stitched on, when
        /// <see cref="UseFocusReferenceChannel"/> is false.
        /// </summary>
        public long ReferenceChannelId { get; set; }

        public void LoadFromXml(IXStorage st)
        {
            UseFocusReferenceChannel = st.GetElementValue("UseFocusReferenceChannel", true);
            ReferenceChannelId = st.GetElementValue("ReferenceChannelId", 0L);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("UseFocusReferenceChannel", UseFocusReferenceChannel);
            st.SetElementValue("ReferenceChannelId", ReferenceChannelId);
        }
    }
}
