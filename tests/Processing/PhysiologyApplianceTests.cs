/*
 * Saves physiology view settings through ApplianceData's XML and loads them into a new instance,
 * and separately checks the average time interval computed from a document's time positions.
 */
using System;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;

namespace Tests.Processing
{
    /// <summary>
    /// The acquisition stores the physiology view settings in the image's "Physiology:1" appliance;
    /// the physiology view reads them back when the image is opened again, after it went through XML.
    /// </summary>
    public class PhysiologyApplianceTests
    {
        [Fact]
        public void PhysiologySettingsComeBackFromTheSavedAppliance()
        {
            var settings = new AppliancesPhysiologyMetadata();
            settings.ViewMode.Mode = "ChartViewMode";
            settings.ChartSettings.XAxisScalingType = "Fixed";
            var data = new ApplianceData { PhysiologyMetadata = settings };

            // The saved storage is turned into XML text and parsed anew, so the loaded instance
            // shares no objects with the saved one.
            var st = new XStorage("Data");
            data.SaveToXml(st);
            var loaded = new ApplianceData();
            loaded.LoadFromXml(XStorage.Parse(st.Xml));

            // After loading, the instance must report that it has physiology metadata, and both
            // string settings must come back unchanged.
            Assert.True(loaded.HasPhysiologyMetadata);
            Assert.Equal("ChartViewMode", loaded.PhysiologyMetadata.ViewMode.Mode);
            Assert.Equal("Fixed", loaded.PhysiologyMetadata.ChartSettings.XAxisScalingType);
        }

        [Fact]
        public void TwoTimePointsTenSecondsApartAreTenSecondsApartOnAverage()
        {
            var document = new ImageDocument();
            // The document has two time points, starting at index 0.
            document.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, 2, 2) { StartT = 0, SizeT = 2 });
            var times = document.Metadata.Information.Image.Dimensions.T;
            times.StartTime = new DateTime(2020, 1, 1, 10, 0, 0);
            // Positions 0 and 10 give a single interval of 10, and the start time only anchors the
            // axis.
            times.Positions.SetListTryToCompact(new[] { 0.0, 10.0 });

            // Asked in seconds, the average of that one 10 s interval is 10.
            Assert.Equal(10.0, PhysiologyHelper.GetAverageTimeInterval(document, TimeUnit.s), 6);
        }
    }
}
