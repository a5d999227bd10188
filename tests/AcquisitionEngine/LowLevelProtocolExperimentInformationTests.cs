using Xunit;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.LM.AcquisitionEngine;

namespace Tests.AcquisitionEngine
{
    /// <summary>
    /// An experiment's low-level protocol information takes the worst level of its components:
    /// warnings leave it free of errors, one component's error marks the whole experiment.
    /// </summary>
    public class LowLevelProtocolExperimentInformationTests
    {
        [Fact]
        public void TheWorstComponentLevelDecidesWhetherTheExperimentHasAnError()
        {
            var information = new LowLevelProtocolExperimentInformation();
            Assert.False(information.ContainsError);

            information.AddComponentInformation("MTBFocus", "Focus", UserInformationType.Warning, "slow");
            Assert.False(information.ContainsError);
            Assert.Equal(UserInformationType.Warning, information.Level);

            information.AddComponentInformation("Camera", "Camera", UserInformationType.Error, "no trigger");
            Assert.True(information.ContainsError);
            Assert.Equal(UserInformationType.Error, information.Level);
        }
    }
}
