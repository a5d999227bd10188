using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriTix.ViewModels;
using Xunit;

namespace Tests.UIFramework
{
    /// <summary>
    /// A 2.5D series over time expands its first and last frame into one time point per output frame.
    /// </summary>
    public class Image2_5dOverTimeSeriesTests
    {
        private static List<int> TimePoints(int endFrame, int numberOfFrames)
        {
            var series = new Image2_5dOverTimeSeries("Time") { EndFrame = endFrame, NumberOfFrames = numberOfFrames };
            var read = Task.Run(() => series.ActualTimePoints);
            Assert.True(read.Wait(TimeSpan.FromSeconds(10)), "reading the time points does not end");
            return read.Result;
        }

        [Fact]
        public void TimePointsFillEveryOutputFrameWithFramesOfTheSeries()
        {
            // Fewer output frames than half the frames (3 of 1..10), and more than twice as many (24 of 1..10).
            foreach (var (endFrame, frames) in new[] { (10, 3), (10, 24) })
            {
                List<int> times = TimePoints(endFrame, frames);

                Assert.Equal(frames, times.Count);
                Assert.All(times, t => Assert.InRange(t, 1, endFrame));
                Assert.Equal(endFrame, times.Last());
            }
        }
    }
}
