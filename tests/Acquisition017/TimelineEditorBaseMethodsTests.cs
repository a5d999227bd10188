using System;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.Controls.TimeLineEditor;

namespace Tests.Acquisition017
{
    public class TimelineEditorBaseMethodsTests
    {
        // The time-line editor places a phase by its duration and reads a dragged distance back
        // as a duration: at every view level the two conversions are inverse, cycles counting in
        // the cycle time.
        [Theory]
        [InlineData(TimeUnitExtended.ms)]
        [InlineData(TimeUnitExtended.s)]
        [InlineData(TimeUnitExtended.min)]
        [InlineData(TimeUnitExtended.h)]
        [InlineData(TimeUnitExtended.days)]
        [InlineData(TimeUnitExtended.Cycles)]
        public void ADurationPlacedOnTheTimeLineReadsBackAsTheSameDuration(TimeUnitExtended level)
        {
            const double cycleMs = 250.0;
            const double unitSize = 20.0;
            TimeSpan duration = TimeSpan.FromSeconds(90);

            double distance = TimelineEditorBaseMethods.ConvertTimeToDistance(duration, level, unitSize, cycleMs);
            double backMs = TimelineEditorBaseMethods.ConvertDistanceToMS(distance, level, unitSize, cycleMs);

            Assert.Equal(90000.0, backMs, 6);
        }

        // A count typed in the editor never gives a negative duration, and a cycle time of zero
        // counts as 1 ms instead of dividing by zero.
        [Fact]
        public void NegativeCountsClampToZeroAndAZeroCycleTimeCountsAsOneMillisecond()
        {
            Assert.Equal(0.0, TimelineEditorBaseMethods.GetTimeSpanInMs(TimeUnitExtended.min, -2, 100));
            Assert.Equal(150000.0, TimelineEditorBaseMethods.GetTimeSpanInMs(TimeUnitExtended.min, 2.5, 100));
            Assert.Equal(40.0, TimelineEditorBaseMethods.ConvertMsToOtherTimeType(40, TimeUnitExtended.Cycles, 0));
        }

        // A dragged distance whose duration has a fraction of a millisecond keeps that fraction:
        // at the ms level with 20 per unit, 24690 is 1234.5 ms.
        [Fact]
        public void ADistanceReadsBackAsATimeWithItsFractionOfAMillisecond()
        {
            TimeSpan time = new TimelineEditorBaseMethods().ConvertDistanceToTime(24690, TimeUnitExtended.ms, 20, 250);

            Assert.Equal(TimeSpan.FromTicks(12345000), time);
        }
    }
}
