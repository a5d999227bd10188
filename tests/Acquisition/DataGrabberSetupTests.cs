using Xunit;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Utilities;

namespace Tests.Acquisition
{
    /// <summary>
    /// A camera channel whose camera is missing is reported by name in the validation message.
    /// </summary>
    public class DataGrabberSetupTests
    {
        [Fact]
        public void AChannelNameWithBracesIsQuotedInTheMissingCameraMessage()
        {
            var channel = new ChannelSetup { Name = "GFP {488}" };

            ValidationResult result = new CameraFrameSetup().Validate(new HardwareExperiment(), new AcquisitionBlock(), channel);

            Assert.False(result.IsValid);
            Assert.Contains("\"GFP {488}\"", result.ErrorMessage);
        }
    }
}
