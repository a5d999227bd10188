using System;
using Xunit;
using Zenlelio.Micro.Cameras;

namespace Tests.Cameras
{
    /// <summary>
    /// The progress a camera task reports: a time window, and its XML form.
    /// </summary>
    public class TaskProgressTests
    {
        // A window of no length (a run time of 0 ms) is over as soon as it starts.
        [Fact]
        public void AnEmptyTimeWindowThatHasStartedReportsFullProgress()
        {
            DateTime start = DateTime.UtcNow.AddSeconds(-1);

            Assert.Equal(100, new TaskProgressTimer(start, start).Progress);
        }

        // XML with a declaration before the root element loads like the root alone.
        [Fact]
        public void ProgressXmlWithADeclarationLoads()
        {
            ITaskProgress progress = TaskProgressHelper.CreateTaskProgressFromXml(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><TaskProgressPercent Value=\"3\" MaxValue=\"8\" />");

            Assert.Equal(38, progress.Progress);
        }
    }
}
