/*
 * Checks that an AcquisitionTimeStorage survives a round trip through XStorage text keyed by
 * time-point index, and that mismatched index and time attributes load no dictionary.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The physiology measurement keeps the acquisition time of each time point in an
    /// AcquisitionTimeStorage, saved with the measurement as two parallel attributes.
    /// </summary>
    public class AcquisitionTimeStorageTests
    {
        [Fact]
        public void TheAcquisitionTimesComeBackFromTheirXmlByIndex()
        {
            var t0 = new DateTime(2024, 3, 1, 10, 15, 30, 250, DateTimeKind.Utc);
            // Indices 0 and 7 are not consecutive, so the loaded keys must come from the stored
            // index list rather than from positions.
            var source = new AcquisitionTimeStorage
            {
                AcquisitionTimeDir = new Dictionary<int, DateTime> { { 0, t0 }, { 7, t0.AddSeconds(1.5) } }
            };
            var st = new XStorage("AcquisitionTimeStorage");
            source.SaveToXml(st);

            var loaded = new AcquisitionTimeStorage();
            // Parsing the Xml string checks the text form, not the in-memory storage.
            loaded.LoadFromXml(XStorage.Parse(st.Xml));

            Assert.Equal(2, loaded.AcquisitionTimeDir.Count);
            Assert.Equal(t0, loaded.AcquisitionTimeDir[0]);
            Assert.Equal(t0.AddSeconds(1.5), loaded.AcquisitionTimeDir[7]);
        }

        [Fact]
        public void IndexAndTimeListsOfDifferentLengthLoadNothing()
        {
            var st = new XStorage("AcquisitionTimeStorage");
            // Two indices against one time value.
            st.SetAttributeValue("Index", "0 1");
            st.SetAttributeValue("DateTime", "2024-03-01T10:15:30.0000000Z");

            var loaded = new AcquisitionTimeStorage();
            loaded.LoadFromXml(XStorage.Parse(st.Xml));

            // The mismatch leaves the dictionary null rather than partly filled.
            Assert.Null(loaded.AcquisitionTimeDir);
        }
    }
}
