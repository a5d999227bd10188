/*
 * Two tests drive the feedback layer directly. One registers a watched value on the shared manager
 * instance and removes it afterwards; the other builds a block with one track of two channels and
 * has the feedback actions set one channel's exposure time.
 */
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.AcquisitionFeedback;
using Zenlelio.Micro.LM.AcquisitionEngine;

namespace Tests.Acquisition
{
    /// <summary>
    /// What an experiment feedback script sees and does: the change of a watched value, and the
    /// exposure time it sets on a channel of the running block.
    /// </summary>
    public class ExperimentFeedbackTests
    {
        [Fact]
        public void AValueSetAgainUnchangedCountsAsNoChange()
        {
            const string id = "Environment.TestValue";
            // The manager is a shared instance, so the entry is removed in finally to keep it from
            // other tests.
            ExperimentFeedbackManager.Instance.Observables[id] = new FeedbackObservable(id);
            try
            {
                Assert.True(ExperimentFeedbackManager.Instance.SetObservableValue(id, 42));
                // Returns true only when the value differs from the stored one: 42 is new, 42
                // again is not, 43 is.
                Assert.False(ExperimentFeedbackManager.Instance.SetObservableValue(id, 42));
                Assert.True(ExperimentFeedbackManager.Instance.SetObservableValue(id, 43));
            }
            finally
            {
                ExperimentFeedbackManager.Instance.Observables.Remove(id);
            }
        }

        [Fact]
        public void ExposureTimeByChannelIndexGoesToThatChannelOfTheFirstTrack()
        {
            var track = new TrackData();
            for (int i = 0; i < 2; i++)
            {
                var channel = new ChannelData();
                // Set by reflection; each channel starts with exposure time 10.
                typeof(ChannelData).GetProperty("ValidatedCameraParameters").SetValue(channel, new ParameterCollection { new Parameter("ExposureTime", "10") });
                track.Channels.Add(channel);
            }
            var tracks = new MultiTrackData();
            tracks.Tracks.Add(track);
            var block = new AcquisitionBlockData();
            block.SubDimensionSetups.Add(tracks);
            var context = new ExperimentContext();
            // The block is set by reflection, giving the actions a context whose first track has
            // two channels.
            typeof(ExperimentContext).GetProperty("ExperimentBlock").SetValue(context, block);

            // Index 2 lands on Channels[1], so the asserts show the index counting from one.
            new FeedbackActions(context).SetExposureTime(2, 200);

            // The first channel keeps 10 and the second holds 200, both stored as text.
            Assert.Equal("10", track.Channels[0].ValidatedCameraParameters.Find("ExposureTime").Value);
            Assert.Equal("200", track.Channels[1].ValidatedCameraParameters.Find("ExposureTime").Value);
        }
    }
}
