/*
 * Pairs a track setup with a channel setup so both travel together as one object; the pair is
 * fixed at construction because both properties have private setters.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class TrackChannelContainer
    {
        //--------------------------------------------------------------------
        public TrackChannelContainer(TrackSetup track, ChannelSetup channel)
        {
            Track = track;
            Channel = channel;
        }

        //--------------------------------------------------------------------
        public TrackSetup Track { get; private set; }

        //--------------------------------------------------------------------
        public ChannelSetup Channel { get; private set; }
    }
}
