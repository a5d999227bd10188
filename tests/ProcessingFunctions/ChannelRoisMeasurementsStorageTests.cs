using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The physiology measurement stores each ROI's feature values by time point; a value that
    /// arrives after a gap lands at its own time point, the gap holding the last stored value.
    /// </summary>
    public class ChannelRoisMeasurementsStorageTests
    {
        [Fact]
        public void AValueAfterAGapInAOneValueSeriesLandsAtItsTimePoint()
        {
            var storage = new ChannelRoisMeasurementsStorage();
            storage.AddMeasurementValue(1.0, 0, "Roi1", "Mean", 0);

            storage.AddMeasurementValue(3.0, 0, "Roi1", "Mean", 2);

            Assert.Equal(1.0, storage.GetMeasurementValue(0, "Roi1", "Mean", 1));
            Assert.Equal(3.0, storage.GetMeasurementValue(0, "Roi1", "Mean", 2));
        }
    }
}
