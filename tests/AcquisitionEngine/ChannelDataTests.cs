/*
 * Checks that a channel loaded from an XML string keeps the fractional peak wavelengths given in
 * its AdditionalDyeInformation element.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.LM.AcquisitionEngine;
using Xunit;

namespace Tests.AcquisitionEngine
{
    /// <summary>
    /// A channel of a stored experiment, as the acquisition loads it.
    /// </summary>
    public class ChannelDataTests
    {
        [Fact]
        public void DyePeakWavelengthsKeepTheirDecimals()
        {
            var channel = new ChannelData().LoadFromXmlString(
                "<Channel Name=\"EGFP\"><AdditionalDyeInformation><ShortName>EGFP</ShortName>" +
                "<DyeMaxEmission>507.5</DyeMaxEmission><DyeMaxExcitation>488.2</DyeMaxExcitation></AdditionalDyeInformation></Channel>");

            // Exact comparison: any rounding of 507.5 or 488.2 to whole nanometres fails it.
            Assert.Equal(507.5, channel.DyeMaxEmission);
            Assert.Equal(488.2, channel.DyeMaxExcitation);
        }
    }
}
