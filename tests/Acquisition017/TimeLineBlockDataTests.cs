using Xunit;
using Zenlelio.Micro.Acquisition.Controls.TimeLineEditor;

namespace Tests.Acquisition017
{
    public class TimeLineBlockDataTests
    {
        // A copied block that starts and stops on a condition keeps the conditions' texts.
        [Fact]
        public void ACopiedBlockKeepsItsStartAndStopConditions()
        {
            var block = new TimeLineBlockData { StartWithCondition = true, StartCondition = "Trigger In 1", StopWithCondition = true, StopCondition = "Temperature > 37" };

            var copy = (TimeLineBlockData)block.Clone();

            Assert.Equal("Trigger In 1", copy.StartCondition);
            Assert.Equal("Temperature > 37", copy.StopCondition);
        }
    }
}
