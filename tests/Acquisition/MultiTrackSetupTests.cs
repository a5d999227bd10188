using Xunit;
using Zenlelio.Micro.Acquisition;

namespace Tests.Acquisition
{
    /// <summary>
    /// The tracks of a block: the channel range that an acquisition of them is expected to give.
    /// </summary>
    public class MultiTrackSetupTests
    {
        [Fact]
        public void TheExpectedChannelRangeCountsOnlyChannelsOfActivatedTracks()
        {
            var setup = new MultiTrackSetup();
            var on = new TrackSetup();
            on.Channels.Add(new ChannelSetup());
            var off = new TrackSetup { IsActivated = false };
            off.Channels.Add(new ChannelSetup());
            off.Channels.Add(new ChannelSetup());
            setup.Tracks.Add(on);
            setup.Tracks.Add(off);

            Assert.Equal(1, setup.GetExpectedRange().Size);
        }
    }
}
