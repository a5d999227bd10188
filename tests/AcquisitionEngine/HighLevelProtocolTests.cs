using Zenlelio.Micro;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.LM.AcquisitionEngine;
using Xunit;

namespace Tests.AcquisitionEngine
{
    /// <summary>
    /// Protocol entries as the low-level protocol hands them on: an event marker read back from
    /// the XML it saves, and a stage move whose text form is set again.
    /// </summary>
    public class HighLevelProtocolTests
    {
        [Fact]
        public void AnEventMarkerReadsBackTheTypeItSaved()
        {
            var saved = new HighLevelProtocolEventMarker(null, MarkerInformationData.MarkerType.MarkerBegin, XStorage.Parse("<Bleaching />"), 0.5);

            var loaded = new HighLevelProtocolEventMarker(null).LoadFromXmlString(saved.GetXmlString("EventMarker"));

            Assert.Equal(MarkerInformationData.MarkerType.MarkerBegin, loaded.EventMarkerType);
            Assert.Equal(0.5, loaded.Duration);
        }

        [Fact]
        public void AnAbsoluteZSetAfterARelativeOneStaysAbsolute()
        {
            var block = new AcquisitionBlockData();
            block.Context.Add(new HighLevelProtocolDescription(block.Context));
            var context = new ExperimentContext();
            typeof(ExperimentContext).GetProperty("ExperimentBlock").SetValue(context, block);
            var move = new HighLevelProtocolMoveXYZ(context);

            move.Data = "z_delta=1.50";
            move.Data = "z=120.50";

            Assert.Equal("z=120.50", move.Data.Trim());
        }
    }
}
