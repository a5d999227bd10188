using Xunit;
using Zenlelio.Micro.Acquisition;

namespace Tests.Acquisition
{
    /// <summary>
    /// The factory derives special-purpose experiments from the user's experiment; each works on a
    /// copy, so the user's experiment stays as it was.
    /// </summary>
    public class HardwareExperimentFactoryTests
    {
        [Fact]
        public void TheIntervalValidationExperimentDropsContinuousModeOnlyFromItsCopy()
        {
            var experiment = new HardwareExperiment { RunMode = ExperimentRunMode.ContinuousMode };
            experiment.ExperimentBlocks.Add(new AcquisitionBlock());

            HardwareExperiment validation = HardwareExperimentFactory.GetTimeSeriesMinimumIntervalValidationExperiment(experiment);

            Assert.Equal(ExperimentRunMode.ContinuousMode, experiment.RunMode);
            Assert.Equal(ExperimentRunMode.ContinuousMode, validation.OriginalRunMode);
            Assert.Equal(ExperimentRunMode.None, validation.RunMode);
        }
    }
}
